/*
 * A placeable ship object that adds no behaviour of its own.
 */
using UnityEngine;
public class SensorObject : ShipObjectPlaceable
{
}
