/*
 * Extends Ship with a private target ship and two distance fields.
 */
using Rewired;
using UnityEngine;

public class ShipAi : Ship
{
    Ship target;

    public float distance = 0f;
    public float minDistance = 100f;
}
