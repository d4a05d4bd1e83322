/*
 * Adds a heat-sink part's dissipation, looked up from its level, to the parent ship when placed,
 * and subtracts it again when destroyed.
 */
using UnityEngine;

public class HeatObject : ShipObjectPlaceable
{

    public float heatDissipationMod
    {
        get
        {
            return GameData.shipClasses.GetStat(level, ShipClasses.StatModType.Heatsink);
        }
    }

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);
        parentShip.heatDissipation += heatDissipationMod;
        this.parentShip = parentShip;
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        // The amount is recomputed from the current level, so it cancels what OnPlace added only
        // while level is unchanged.
        parentShip.heatDissipation -= heatDissipationMod;
        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }


}
