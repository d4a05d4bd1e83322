/*
 * Stationary fleet created by an event: it sits at a given position in one sector and spawns its
 * ships at random clear points once the player is within 5000 units. Both constructors start with
 * destinationReached set and a single waypoint at its own position, so MoveShips holds the ships
 * in place. Each spawned ship is handed to the event for its delegates and wreck settings, and the
 * fleet ignores player warps.
 */
using UnityEngine;
public class InteractableFleet : Fleet
{
    EventTreeSystem.SpawnInteractableShip fleetEvent;

    //Generate fleet
    public InteractableFleet(int diff, int shipSize, int factionID, Vector3 position, int sectorID, EventTreeSystem.SpawnInteractableShip fleetEvent)
    {
        faction = new FactionInstance(factionID);
        name = "Fleet: " + UnityEngine.Random.Range(9, 999);
        this.fleetEvent = fleetEvent;
        currentStar = sectorID;
        currentPosition = position;
        destination = position;
        starDestination = sectorID;
        randomSpawn = true;
        GenerateShips(diff, shipSize, factionID);
        destinationReached = true;
        localPath.Add(new LocalSystemPathfinder.Waypoint(currentPosition, SceneObject.Types.SceneObject));
        spawnDist = 5000;
        useTransportLanes = false;
        // The event keeps a link back to this fleet.
        fleetEvent.fleet = this;
        this.fleetSize = shipSize;
    }

    //Predetermined fleet
    public InteractableFleet(int sceneID, int factionID, Vector3 position, int sectorID, EventTreeSystem.SpawnInteractableShip fleetEvent)
    {
        faction = new FactionInstance(factionID);
        name = "Fleet: " + UnityEngine.Random.Range(9, 999);
        this.fleetEvent = fleetEvent;
        currentStar = sectorID;
        currentPosition = position;
        destination = position;
        starDestination = sectorID;
        randomSpawn = true;
        // A single stats entry built from the scene ID, paired with one steering entry to keep the
        // lists aligned.
        ShipPool.AIshipStats newShip = new ShipPool.AIshipStats();
        newShip.name = StringToID.NameOfID(GameData.shipPoolData, sceneID);
        newShip.lvl = GameData.shipPoolDataLvl[sceneID];
        this.shipStats.Add(newShip);
        fleetShipsData.Add(new FleetShipData(this));
        destinationReached = true;
        localPath.Add(new LocalSystemPathfinder.Waypoint(currentPosition, SceneObject.Types.SceneObject));
        spawnDist = 5000;
        useTransportLanes = false;
        fleetEvent.fleet = this;
        this.fleetSize = 1;
    }

    public override void OnShipDestroyed(Ship ship)
    {
        base.OnShipDestroyed(ship);
    }

    public override void OnAllShipsDestroyed()
    {
    }

    public override void UpdateFleet()
    {
        base.UpdateFleet();

        MoveToDestination();
    }

    public override void OnShipComplete(Ship ship, bool isGate=false)
    {
        base.OnShipComplete(ship, isGate);
        fleetEvent.SetShipDelegates(ship);
        ship.canBeWracked = fleetEvent.canBeWracked;
        ship.wrackChance = fleetEvent.wrackChance;
    }

    public override void OnShipDespawn(Ship ship)
    {
        base.OnShipDespawn(ship);
    }

    /// <summary>
    /// Left empty so this fleet is not despawned when the player warps.
    /// </summary>
    public override void OnPlayerWarp()
    {

    }
}
