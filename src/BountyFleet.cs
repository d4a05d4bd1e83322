/*
 * Builds a pirate-faction fleet for an event-tree job, spawned at a given point in a system and
 * already marked as arrived there. Its ships can be wrecked at a 30 chance. The job is notified
 * once the fleet has no ships left.
 */
using UnityEngine;

public class BountyFleet : Fleet
{
    EventTreeSystem.Job currentJob;

    public BountyFleet(int value, Vector3 position, int system, EventTreeSystem.Job job)
    {
        currentJob = job;

        faction = new FactionInstance("Pirates");

        name = "Pirate Fleet: " + UnityEngine.Random.Range(9, 999);

        currentStar = system;
        currentPosition = position;
        // Destination equals the spawn point, so the fleet starts with nowhere to travel.
        destination = position;
        starDestination = system;

        randomSpawn = true;
        GenerateShips(currentJob.difficulty, Random.Range(2, 4), 19372);
        destinationReached = true;


        localPath.Add(new LocalSystemPathfinder.Waypoint(this.currentPosition, SceneObject.Types.SceneObject));

        spawnDist = 5000;
        useTransportLanes = false;
    }

    public override void OnShipDestroyed(Ship ship)
    {
        base.OnShipDestroyed(ship); 
        
        // Checked after the base call, so the count is read once the base has handled the
        // destroyed ship.
        if(shipStats.Count == 0)
        {
            currentJob.OnShipDestroyed();
        }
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
