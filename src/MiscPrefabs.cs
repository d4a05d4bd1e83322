/*
 * Three miscellaneous prefab kinds: ship fire, dead pilots and ship debris.
 */
using UnityEngine;

public enum MiscPrefabs
{
    ShipFire,
    DeadPilots,
    ShipDebris,
}
