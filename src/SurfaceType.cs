/*
 * Four surface kinds: Flesh 0, Shield 1, Armor 2, Rock 3.
 */
using UnityEngine;

public enum SurfaceType
{
    Flesh,
    Shield,
    Armor,
    Rock
}
