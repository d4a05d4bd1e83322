/*
 * Spawns a fleet of a given faction, level and ship count at a point in a system, marked as
 * already arrived, with wreckable ships at a 30 chance. Each update it runs the base logic and
 * then moves.
 */
using UnityEngine;

public class EncounterFleet : Fleet
{
    public EncounterFleet(Vector3 position, int system, FactionInstance faction, int lvl, int amount)
    {
        this.faction = faction;
        // Set before GenerateShips, which reads it as the ship count.
        fleetSize = amount;

        // Faction name followed directly by a number from 9 to 998, with no separator.
        name = StringToID.NameOfID(GameData.factionNames, faction.factionID) + UnityEngine.Random.Range(9, 999);

        currentStar = system;
        currentPosition = position;
        destination = position;
        starDestination = system;

        randomSpawn = true;
        GenerateShips(lvl, fleetSize, faction.factionID);
        destinationReached = true;

        localPath.Add(new LocalSystemPathfinder.Waypoint(this.currentPosition, SceneObject.Types.SceneObject));

        spawnDist = 5000;
        useTransportLanes = false;
    }

    public override void OnShipComplete(Ship ship, bool isGate = false)
    {
        if (ship == null)
            return;

        base.OnShipComplete(ship, isGate);
        ship.canBeWracked = true;
        ship.wrackChance = 30;
    }

    public override void UpdateFleet()
    {
        base.UpdateFleet();
        MoveToDestination();
    }

}
