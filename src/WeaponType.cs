/*
 * Two weapon kinds: Heat has value 0, Ammo has value 1.
 */
using UnityEngine;

public enum WeaponType
{
    Heat,
    Ammo,
}
