/*
 * Two hull biome kinds with explicit values: Alpha 0, Beta 1.
 */
using UnityEngine;

public enum HullBiomeType
{
    Alpha = 0,
    Beta = 1,
}
