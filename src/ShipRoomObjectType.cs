/*
 * Eight kinds of room building pieces, such as walls, floors, corners.
 */
using UnityEngine;

public enum ShipRoomObjectType
{
    Walls,
    Floors,
    Corners,
    Roofs,
    SmallCorners,
    SmallWalls,
    LargeCorners,
    InnerCorner
}
