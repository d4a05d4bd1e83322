/*
 * Health for a turret platform, added to the shared scene ship list at start. Damage clamps hp to
 * 0..maxHP; at zero the platform is either disabled, which stops its turrets and plays effects
 * until hp regenerates to full, or removed from the list and deactivated. Damage also adds to the
 * attacker's threat, and past 15% of maxHP a player attack makes the platform's faction hostile to
 * the player and starts its reset coroutine.
 */
using UnityEngine;
using System.Collections.Generic;

public class TurretPlatformHealth : ShipHealth
{
    public bool disable;
    public bool disabled;
    public TurretPlatform turretPlatform;
    public float hpRegen = 1;
    public List<ParticleSystem> disabledEffects = new List<ParticleSystem>();
    public List<ParticleSystem> destroyEffects = new List<ParticleSystem>();


    public override void Start()
    {
        Init();
        Sensors.allShipsInScene.Add(turretPlatform);
    }

    public override void Update()
    {
        // Regeneration runs only while disabled; e.g. maxHP 500 with hpRegen 5 takes 100 seconds
        // to go from zero to enabled again.
        if (disabled)
        {
            hp += hpRegen * Time.deltaTime;
            hp = Mathf.Clamp(hp, 0, maxHP);

            if (hp == maxHP)
            {
                ToggleDisable(false);
            }
        }
    }

    public override void ApplyDamage(Damage damage)
    {
        float tempDamageApplied = damage.CalculateDamage(surfaceType, this);
        hp -= tempDamageApplied;
        hp = Mathf.Clamp(hp, 0, maxHP);

        if (hp == 0)
        {
            if (disable)
            {
                ToggleDisable(true);
            }
            else
            {
                Destroy();
            }
        }

        // The damage source's ID is matched against the platform's targets, and threat grows by
        // the calculated damage, even the part beyond the remaining hp.
        for (int i = 0; i < turretPlatform.targets.Count; i++)
        {
            if (damage.fromObjectID == turretPlatform.targets[i].persistentID)
            {
                turretPlatform.targets[i].threat += tempDamageApplied;

                // E.g. at maxHP 1000 this fires once the accumulated threat passes 150.
                if (turretPlatform.targets[i].threat > maxHP * 0.15f)
                {
                    if (damage.faction != null && turretPlatform.faction.GetFactionStatusCompared(damage.faction, null) != Faction.Status.Hostile)
                    {
                        if (damage.faction.factionID == PlayerData.faction.factionID)
                        {
                            turretPlatform.faction.SetFactionStatus(PlayerData.faction.factionID, Faction.Status.Hostile);
                            StartCoroutine(turretPlatform.faction.ResetStatusOverTime());
                        }
                    }
                }
            }
        }
    }

    public void ToggleDisable(bool value)
    {
        // Repeated calls with the same value do nothing, so effects are not restarted.
        if (disabled == value)
        {
            return;
        }

        disabled = value;

        for (int i = 0; i < turretPlatform.turrets.Count; i++)
        {
            turretPlatform.turrets[i].enabled = !value;
        }

        for (int i = 0; i < disabledEffects.Count; i++)
        {
            if (value)
            {
                disabledEffects[i].Play();
            }
            else
            {
                disabledEffects[i].Stop();
            }
        }
    }

    public void Destroy()
    {
        Sensors.allShipsInScene.Remove(turretPlatform);

        for (int i = 0; i < destroyEffects.Count; i++)
        {
            // Effects are unparented so they keep playing after the platform object is
            // deactivated.
            destroyEffects[i].transform.SetParent(null);
            destroyEffects[i].Play();
        }

        gameObject.SetActive(false);
    }
}
