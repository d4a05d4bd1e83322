/*
 * Serializable group of weapons that sums up their readiness per ship side. UpdateCoolDown
 * rebuilds, on each call, the average heat or fire cooldown of the weapons on the middle (forward,
 * back, omni), left and right sides, clamps each to the group's cooldown ceiling, and sets
 * per-side cooldown and overheat flags; a side with no weapons gets -1. XML serialization skips
 * the weapon objects, so only the part group names in contains are written.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections.Generic;

[System.Serializable]
public class WeaponGroup
{
    public bool active = false;
    public bool ready = true;
    public string name = string.Empty;
    [XmlIgnoreAttribute]
    public List<WeaponObject> weapons = new List<WeaponObject>();
    public List<string> contains = new List<string>();

    public float coolDown;
    public float currentCooldownMid;
    public float currentCooldownLeft;
    public float currentCooldownRight;
    public bool midIsOnCooldown;
    public bool leftIsOnCooldown;
    public bool rightIsOnCooldown;
    public bool midIsOverheated;
    public bool leftIsOverheated;
    public bool rightIsOverheated;
    private int left;
    private int right;
    private int mid;
    public bool usesHeat;

    public WeaponGroup()
    {
    }

    public WeaponGroup(WeaponObject weapon)
    {
        contains.Add(weapon.partGroupName);
        weapons.Add(weapon);
    }

    public void UpdateCoolDown()
    {
        // Totals and counts reset so each call starts fresh, but coolDown does not, so a heat
        // ceiling only rises across calls unless an ammo weapon overwrites it.
        currentCooldownMid = 0;
        currentCooldownLeft = 0;
        currentCooldownRight = 0;
        mid = 0;
        left = 0;
        right = 0;
        for (int i = 0; i < weapons.Count; i++)
        {
            // usesHeat follows the last weapon processed; an ammo weapon sets coolDown to its rate
            // of fire, and a heat weapon raises it to its maxHeat when that is larger.
            if (weapons[i].weapontype == WeaponType.Ammo)
            {
                usesHeat = false;
                coolDown = weapons[i].rateOfFire;
            }
            else
            {
                usesHeat = true;
                if (coolDown < weapons[i].maxHeat)
                {
                    coolDown = weapons[i].maxHeat;
                }
            }

            ShipBasic.ShipGunsSide tempSide = weapons[i].side;
            // overideSide takes precedence over side unless it is None.
            if (weapons[i].overideSide != ShipBasic.ShipGunsSide.None)
            {
                tempSide = weapons[i].overideSide;
            }

            switch (tempSide)
            {
                case ShipBasic.ShipGunsSide.Forward:
                case ShipBasic.ShipGunsSide.Back:
                case ShipBasic.ShipGunsSide.Omni:
                    if (usesHeat)
                    {
                        currentCooldownMid += weapons[i].Heat;
                        // The overheated flag reflects the last heat weapon on this side, not
                        // whether any of them is overheated.
                        midIsOverheated = weapons[i].overheated;
                    }
                    else
                    {
                        currentCooldownMid += weapons[i].fireCooldown;
                    }
                    mid++;
                    break;
                case ShipBasic.ShipGunsSide.Right:
                    if (usesHeat)
                    {
                        currentCooldownRight += weapons[i].Heat;
                        rightIsOverheated = weapons[i].overheated;
                    }
                    else
                    {
                        currentCooldownRight += weapons[i].fireCooldown;
                    }
                    right++;
                    break;
                case ShipBasic.ShipGunsSide.Left:
                    if (usesHeat)
                    {
                        currentCooldownLeft += weapons[i].Heat;
                        leftIsOverheated = weapons[i].overheated;
                    }
                    else
                    {
                        currentCooldownLeft += weapons[i].fireCooldown;
                    }
                    left++;
                    break;
            }
        }
        
        if (mid > 0)
        {
            // Average, then clamp; e.g. two middle weapons with heat 20 and 60 under coolDown 100
            // give 40, so midIsOnCooldown is true, and only a value exactly equal to coolDown
            // counts as off cooldown.
            currentCooldownMid = currentCooldownMid / mid;
            currentCooldownMid = Mathf.Clamp(currentCooldownMid, 0, coolDown);
            midIsOnCooldown = (currentCooldownMid != coolDown) ? true : false;
        }
        else
        {
            // -1 marks a side without weapons, and that side's flags keep their previous values.
            currentCooldownMid = -1;
        }

        if (left > 0)
        {
            currentCooldownLeft = currentCooldownLeft / left;
            currentCooldownLeft = Mathf.Clamp(currentCooldownLeft, 0, coolDown);
            leftIsOnCooldown = (currentCooldownLeft != coolDown) ? true : false;
        }
        else
        {
            currentCooldownLeft = -1;
        }

        if (right > 0)
        {
            currentCooldownRight = currentCooldownRight / right;
            currentCooldownRight = Mathf.Clamp(currentCooldownRight, 0, coolDown);
            rightIsOnCooldown = (currentCooldownRight != coolDown) ? true : false;
        }
        else
        {
            currentCooldownRight = -1;
        }
    }
}
