/*
 * Tile claim states: Empty is 0 and the default, then Multy, Claimed.
 */
using UnityEngine;

public enum TileClaim
{
    Empty,
    Multy,
    Claimed
}
