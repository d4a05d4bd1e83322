/*
 * Defines a cover spot relative to a rotated transform. SetShipLocalPos converts it into ship grid
 * coordinates and clears the occupied flag, and PathFinder turns it back into ship positions.
 */
using UnityEngine;


[System.Serializable]
public class CoverPoint
{
    public Vector3 pos;
    public Vector2 localShipPos;
    public Vector3 localPos;
    public Vector3 stepDirection;
    public bool ocupided;

    public void SetShipLocalPos(Transform t, Transform sT, Vector2 size)
    {

        // Rotates the stored stepDirection itself, so each call applies the rotation again.
        stepDirection = PathFinder.RotatePointAroundPivot(stepDirection, Vector3.zero, t.eulerAngles);


        localPos = PathFinder.RotatePointAroundPivot(pos, Vector3.zero, t.eulerAngles) + t.transform.localPosition + t.transform.parent.localPosition;
        // The pivot adds 1.5 times size on x and z; size (10,20) adds (15,0,30).
        Vector3 position = GetPos(t.transform.position - sT.position + new Vector3(size.x,0,size.y) * 3 / 2, t.eulerAngles.y);

        localShipPos = new Vector2(position.x, position.z);

        ocupided = false;
    }

    public Vector3 GetShipPos(ShipBase ship)
    {
        return PathFinder.pathToShipPos(localShipPos+ new Vector2(-0.5f,-0.5f), ship);
    }

    public Vector3 GetShipPosStepCorection(ShipBase ship)
    {
        return PathFinder.pathToShipPos(localShipPos + new Vector2(-0.5f + stepDirection.x, -0.5f + stepDirection.z), ship);
    }

    public Vector3 GetPos(Vector3 pivot, float rot)
    {
        return PathFinder.RotatePointAroundPivot(pos + pivot, pivot, new Vector3(0, rot, 0));
    }
}
