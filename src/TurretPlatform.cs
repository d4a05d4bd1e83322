/*
 * Stationary turret platform built on ShipBasic. After base setup it waits for assets to load, for
 * a valid sector and for three more seconds, then sizes its sensors to its range, takes its level
 * from the sector's challenge rating and pushes health, regeneration and level onto its turrets.
 * Each frame it gives every turret the first hostile, targetable target it has line of sight to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TurretPlatform : ShipBasic
{
    public float range;
    [HideInInspector]
    public FactionParent factionParent;
    public List<TurretWeapon> turrets = new List<TurretWeapon>();

    protected override void Start()
    {
        shipSizeX = 12;
        shipSizeZ = 0;
        shipName = name;

        base.Start();

        if (factionParent != null)
        {
            faction = factionParent.faction;
        }

        StartCoroutine(DelayedStart());
    }

    IEnumerator DelayedStart()
    {
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }

        while (PlayerData.SectorID < 0)
        {
            yield return null;
        }

        yield return new WaitForSeconds(3);

        sensor.range = range;
        sensor.hazardDetectionRange = range;

        lvl = GameData.universeData.sectors[PlayerData.SectorID].chalangeRatingTo;
        shipHealth.maxHP = GameData.shipClasses.GetStat(lvl, ShipClasses.StatModType.turretHP);
        shipHealth.hp = shipHealth.maxHP;
        (shipHealth as TurretPlatformHealth).hpRegen = shipHealth.maxHP * 0.01f;

        for (int i = 0; i < turrets.Count; i++)
        {
            turrets[i].level = lvl;
            turrets[i].range = range;
            turrets[i].parentShip = this;
        }
    }

    protected override void Update()
    {
        GetTarget();
    }

    public void GetTarget()
    {
        for (int i = 0; i < turrets.Count; i++)
        {
            // The target is cleared first, so a turret with no valid candidate ends up with none.
            turrets[i].target = null;

            for (int j = 0; j < targets.Count; j++)
            {
                if (targets[j].inUse && targets[j].targetable && faction.GetFactionStatusCompared(targets[j].faction, targets[j].ship) == Faction.Status.Hostile) 
                {
                    turrets[i].target = targets[j];
                
                    if (turrets[i].CheckLos(turrets[i].target, range))
                    {
                        break;
                    }

                    turrets[i].target = null;
                }
            }
        }
    }
}
