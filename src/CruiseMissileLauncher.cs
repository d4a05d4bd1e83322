/*
 * A weapon that AI uses only beyond 500 units. Activate decides whether one shot starts.
 */
using System.Collections.Generic;
using UnityEngine;

public class CruiseMissileLauncher : WeaponObject
{
    public override float minimalAIRange { get { return 500; } }

    public override void Activate(List<WeaponGroup> activeGroups, Vector3 clickPos)
    {
        // Group 0 fires regardless; other groups are 1-based indices into activeGroups and must be
        // active.
        if (weaponGroup != 0 && activeGroups != null && !activeGroups[weaponGroup - 1].active)
        {
            return;
        }

        if (!this.enabled)
        {
            this.enabled = true;
        }

        // With aiming enabled, the launcher waits until it is within 2 of its target angle.
        if (currentAngle > 2f && aimSpeed > 0)
        {
            return;
        }

        switch (weapontype)
        {
            case WeaponType.Ammo:

                if (ammo > 0 && fireCooldown >= rateOfFire && canFire == true)
                {
                    mouseClickPos = clickPos;
                    fireCooldown = 0;

                    parentShip.StartCoroutine(FireWeapon());

                    ammo--;
                }

                break;

            case WeaponType.Heat:

                if (fireCooldown >= rateOfFire && canFire == true && overheated == false)
                {
                    // Heat added per shot is HeatGeneration multiplied by rateOfFire.
                    Heat += HeatGeneration * rateOfFire;
                    mouseClickPos = clickPos;
                    fireCooldown = 0;

                    parentShip.StartCoroutine(FireWeapon());
                }

                break;
        }
    }
}
