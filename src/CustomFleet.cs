using UnityEngine;

public class CustomFleet : Fleet
{
    EventTreeSystem.CreateFleet fleetEvent;

    public CustomFleet(int diff, int shipSize, int factionID, Vector3 position, int sectorID, EventTreeSystem.CreateFleet fleetEvent)
    {
        faction = new FactionInstance(factionID);

        name = "Fleet: " + UnityEngine.Random.Range(9, 999);

        this.fleetEvent = fleetEvent;
        // fleetEvent must not be null, because it is dereferenced here and in every callback.
        fleetEvent.fleet = this; //assign this fleet to the event so we can share information both ways

        currentStar = sectorID;
        currentPosition = position;
        destination = position;
        starDestination = sectorID;

        randomSpawn = true;
        GenerateShips(diff, shipSize, factionID);
        destinationReached = true;

        localPath.Add(new LocalSystemPathfinder.Waypoint(this.currentPosition, SceneObject.Types.SceneObject));

        spawnDist = 5000;
        useTransportLanes = false;
        fleetSize = shipSize;
    }

    public override void OnShipDestroyed(Ship ship)
    {
        fleetEvent.OnShipDestroyed(shipStats.Count - 1); //counting the ship that is about to die, so '- 1' will get the correct ship count
        base.OnShipDestroyed(ship);
    }

    /// <summary>
    /// Only the event is notified. The base handling is not called.
    /// </summary>
    public override void OnAllShipsDestroyed()
    {
        fleetEvent.OnAllShipsDestroyed();
    }

    public override void UpdateFleet()
    {
        base.UpdateFleet();
        MoveToDestination();
    }

    public override void OnShipComplete(Ship ship, bool isGate = false)
    {
        if (ship == null)
            return;

        base.OnShipComplete(ship, isGate);
        // Wreck settings come from the event rather than the fixed 30 used by the other fleets.
        ship.canBeWracked = fleetEvent.canBeWracked;
        ship.wrackChance = fleetEvent.wrackChance;
    }

    /// <summary>
    /// Overridden empty, so this fleet is kept when the player warps.
    /// </summary>
    public override void OnPlayerWarp()
    {
        //do not destroy this fleet
    }
}
