/*
 * Holds one scene's pooled ships and hands out the oldest first. On Start it registers with
 * ShipPool, which may absorb its ships and destroy it.
 */
using UnityEngine;

public class ShipSubPool : MonoBehaviour
{
    public int persistendID;
    public int lvl;
    public string shipName;
    public ShipPool.ShipPoolObject ships = new ShipPool.ShipPoolObject();
    private Ship s;

    /// <summary>
    /// ShipPool's loaders compare this count with the number of ships requested.
    /// </summary>
    public int Available
    {
        get { return ships.shipObjectData.Count; }
    }

    public void Start()
    {
        ShipPool.instance.SetShipSubPool(this);
    }

    public void AddToShips(int lvl, Ship ship)
    {
        ships.shipObjectData.Add(ship);
    }

    public Ship GetFromShips()
    {
        if (ships.shipObjectData.Count > 0)
        {
            s = ships.shipObjectData[0];
            ships.shipObjectData.RemoveAt(0);
            return s;
        }

        return null;
    }
}
