/*
 * Prices a ship part by the cost of the ship placeable with the same itemID, or 0 when none
 * exists.
 */
using UnityEngine;

[System.Serializable]
public class NpcPartStandardItem : NpcStandardItem
{
    public int lvl;
    public ShipPlaceableObjectType type;

    public override float baseValue
    {
        get
        {
            ShipObjectPlaceable part = Assets.GetShipObjectPlaceable(itemID);
            if (part != null)
            {
                return part.cost;
            }
            return 0;
        }
    }
}
