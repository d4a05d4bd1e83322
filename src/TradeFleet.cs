/*
 * Defines a one-ship trade fleet that shuttles between random trade hubs. It starts on the exit
 * lane of one hub and retargets to another random hub whenever it comes within 200 units of its
 * destination in the same star. The static currentActiveFleets is raised when a spawn begins and
 * lowered on despawn, destruction or pooling, and spawning stops while more than five are active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TradeFleet : Fleet
{
    public static int currentActiveFleets = 0;
    public TradeFleet(int lvl)
    {
        RandomTradeHubStart();
        RandomTradeHubDestination();
        faction = new FactionInstance("KJL");
        name = "Trade Fleet: " + Random.Range(9, 999);
        GenerateShips(lvl, 1, 94233);
        randomSpawn = false;
        spawnDist = 4000;
        useTransportLanes = true;
        fleetSize = 1;
    }

    void RandomTradeHubStart()
    {
        int r = Random.Range(0, GameData.universeData.TradeHubs.Count);
        currentStar = GameData.universeData.TradeHubs[r].starID;
        currentPosition = GameData.universeData.TradeHubs[r].position;
        // Only the first dock lane of the hub is used; a hub with no dock lanes gives no path.
        if (GameData.universeData.TradeHubs[r].dockLanes.Count > 0)
        {
            for (int i = 0; i < GameData.universeData.TradeHubs[r].dockLanes[0].laneExit.Count; i++)
            {
                localPath.Add(new LocalSystemPathfinder.Waypoint(GameData.universeData.TradeHubs[r].dockLanes[0].laneExit[i], SceneObject.Types.TradeHub));
            }
        }
    }

    void RandomTradeHubDestination()
    {
        // The pick is independent of the starting hub, so start and destination can be the same
        // hub.
        int r = Random.Range(0, GameData.universeData.TradeHubs.Count);
        starDestination = GameData.universeData.TradeHubs[r].starID;
        destination = GameData.universeData.TradeHubs[r].position;
        targetSceneObject = GameData.universeData.tradeHubs[r];
    }

    public override void UpdateFleet()
    {
        base.UpdateFleet();
        MoveToDestination();

        // At 150 units from the destination hub, in the destination star, a new hub is chosen, and
        // it can be the same one.
        if (currentStar == starDestination && Vector3.Distance(currentPosition,destination) < 200)
        {
            RandomTradeHubDestination();
        }

    }
    /// <summary>
    /// The empty body means the base Fleet's OnPlayerWarp is not run.
    /// </summary>
    public override void OnPlayerWarp()
    {
    }

    public override void DespawnFleet()
    {
        currentActiveFleets--;
        base.DespawnFleet();
    }

    public override void OnAllShipsDestroyed()
    {
        currentActiveFleets--;
        base.OnAllShipsDestroyed();
    }
    public override void SetInPool(bool allShips = true)
    {
        currentActiveFleets--;
        base.SetInPool(allShips);
    }
    public override void OnShipComplete(Ship ship, bool isGate = false)
    {
        if (ship == null)
        {
            return;
        }
        base.OnShipComplete(ship, isGate);
        ship.canBeWracked = true;
        ship.wrackChance = 30;
    }
    public override IEnumerator SpawnFleet(Vector3 spawnPos, bool isGate)
    {
        // Unlike the patrol fleet, the counter is raised here as a spawn starts, so a spawn that
        // never completes a ship still counts.
        if(currentActiveFleets > 5 || !EncounterController.instance.canUpdate)
        {
            yield break;
        }
        currentActiveFleets++;
        yield return base.SpawnFleet(spawnPos, isGate);
    }
}
