/*
 * Five room biome kinds; Generic is 0, the default value.
 */
using UnityEngine;

public enum RoomBiomeType
{
    Generic,
    Engineering,
    Hangar,
    Medical,
    Station
}
