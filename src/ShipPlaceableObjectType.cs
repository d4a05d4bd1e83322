/*
 * Categories of placeable ship objects; All is 0, the default value.
 */
using UnityEngine;

public enum ShipPlaceableObjectType
{
    All,
    Combat,
    Avionics,
    Auxiliary
}
