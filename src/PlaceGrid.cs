/*
 * Groups four Vector3 values; as a struct, assignment copies every field.
 */
using UnityEngine;

public struct PlaceGrid
{
    public Vector3 startPos;
    public Vector3 endPos;
    public Vector3 gridSize;
    public Vector3 gridDir;
}
