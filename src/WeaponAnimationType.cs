/*
 * Explicit values, not listing order, fix each type: Hands 1, Util 6.
 */
using UnityEngine;

public enum WeaponAnimationType
{
    Grenade = 5,
    Rifle = 4,
    Pistol = 3,
    Sword = 2,
    Hands = 1,
    Util = 6
}
