/*
 * Pirate-faction fleet that plans a route from startStar to a point in starDestination and travels
 * along transport lanes on every fleet update.
 */
using UnityEngine;
public class InvasionFleet : Fleet
{    
    public InvasionFleet(int startStar, int starDestination, Vector3 destination, int value)
    {
        currentStar = startStar;
        this.starDestination = starDestination;
        this.destination = destination;
        faction = new FactionInstance("Pirate");
        name = "Fleet: " + UnityEngine.Random.Range(9,999);
        useTransportLanes = true;
    }    

    public override void UpdateFleet()
    {
        base.UpdateFleet();

        MoveToDestination();
    }
}
