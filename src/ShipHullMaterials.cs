/*
 * Five hull material choices with explicit values 0 to 4.
 */
using UnityEngine;

public enum ShipHullMaterials
{
    Blue = 0,
    Mardo = 1,
    Pirate = 2,
    KJL = 3,
    Prison = 4,
}
