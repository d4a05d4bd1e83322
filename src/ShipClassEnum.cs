/*
 * Ship classes numbered explicitly 0 to 5, Fighter through Station.
 */
using UnityEngine;


public enum ShipClassEnum
{
    Fighter = 0,
    Shuttle = 1,
    Corvette = 2,
    Frigate = 3,
    Cruiser = 4,
    Station = 5
}
