/*
 * Defines a one-ship patrol fleet that stays in the player's current sector, wandering between
 * random encounter points. Two statics are shared by every instance: amount counts constructed
 * fleets, and currentActiveFleets counts completed ships and gates spawning, which is refused
 * while more than two are active. Despawn and destruction decrement both counters, pooling
 * decrements only currentActiveFleets, and each is clamped into 0..1000 so it never goes negative.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PatrollFleet : Fleet
{
    public static int amount = 0;
    public static int currentActiveFleets = 0;

    public PatrollFleet()
    {
        Sector s = GameData.universeData.sectors[PlayerData.SectorID];
        amount++;
        faction = new FactionInstance(s.faction.factionID);
        name = "PatrollFleet: " + Random.Range(9, 999);
        fleetSize = 1;
        currentStar = PlayerData.SectorID;
        currentPosition = GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.GetRandomEncounterPoint(false, true);
        destination = GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.GetRandomEncounterPoint(false, true);
        starDestination = PlayerData.SectorID;
        randomSpawn = false;
        destinationReached = false;
        GenerateShips(Random.Range(s.chalangeRatingFrom, s.chalangeRatingTo), fleetSize, s.faction.factionID);
        spawnDist = 5000;
        // Half the time the fleet uses transport lanes; otherwise a single direct waypoint to
        // destination is queued.
        useTransportLanes = Random.Range(0, 2) > 0;
        if (!useTransportLanes)
        {
            localPath.Add(new LocalSystemPathfinder.Waypoint(destination, SceneObject.Types.SceneObject));
        }
    }

    public override void OnAllShipsDestroyed()
    {
        // While ships are still loading the call is dropped, so the counters are not decremented
        // for a fleet whose ships are still loading.
        if (shipsLoading)
        {
            return;
        }
        base.OnAllShipsDestroyed();

        amount--;
        amount = Mathf.Clamp(amount, 0, 1000);
        currentActiveFleets--;
        currentActiveFleets = Mathf.Clamp(currentActiveFleets, 0, 1000);
    }
    public override void DespawnFleet()
    {
        if (shipsLoading)
        {
            return;
        }        
        
        base.DespawnFleet();
        amount--;
        amount = Mathf.Clamp(amount, 0, 1000);
        currentActiveFleets--;
        currentActiveFleets = Mathf.Clamp(currentActiveFleets, 0, 1000);
    }
    public override void UpdateFleet()
    {
        base.UpdateFleet();
        MoveToDestination();

        // When no waypoints remain after moving, a new random point and a fresh lane choice are
        // picked.
        if (localPath.Count == 0)
        {
            destination = GameData.universeData.sectors[PlayerData.SectorID].sectorGrid.GetRandomEncounterPoint(false, true);
            useTransportLanes = Random.Range(0, 2) > 0;
            if (!useTransportLanes)
            {
                localPath.Add(new LocalSystemPathfinder.Waypoint(destination, SceneObject.Types.SceneObject));
            }
        }
    }
    public override void SetInPool(bool allShips = true)
    {
        currentActiveFleets--;
        currentActiveFleets = Mathf.Clamp(currentActiveFleets, 0, 1000);
        base.SetInPool(allShips);
    }
    public override void OnShipComplete(Ship ship, bool isGate = false)
    {
        if(ship == null)
        {
            return;
        }
        base.OnShipComplete(ship, isGate);
        currentActiveFleets++;
        ship.canBeWracked = true;
        ship.wrackChance = 30;
    }
    public override IEnumerator SpawnFleet(Vector3 spawnPos, bool isGate)
    {
        // With three or more active, the spawn coroutine ends without spawning; the matching
        // increment happens later, in OnShipComplete.
        if(currentActiveFleets > 2 || !EncounterController.instance.canUpdate)
        {
            yield break;
        }
        yield return base.SpawnFleet(spawnPos, isGate);
    }
}
