using UnityEngine;

/// <summary>
/// Position helpers for paths inside a ship. A path cell is a point in the ship's corner frame:
/// world units measured from the ship's (-x, -z) corner, so the ship centre is shipSize * tileSize / 2.
/// </summary>
public static class PathFinder
{
    public static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        return AIShipModules.RotatePointAroundPivot(point, pivot, angles);
    }

    /// <summary>
    /// Turns a path cell into a world position on the ship: the cell is moved from the corner frame
    /// to the ship centre, then placed and turned with the ship.
    /// </summary>
    public static Vector3 pathToShipPos(Vector2 cell, ShipBase ship)
    {
        Vector3 local = new Vector3(cell.x, 0, cell.y) - new Vector3(ship.shipSizeX, 0, ship.shipSizeZ) * GlobalGrid.tileSize / 2f;

        return ship.GetLocalToWorldPos(local);
    }

    public static Vector2 roundV2(Vector2 v)
    {
        return StarMapPathFinder.roundV2(v);
    }
}
