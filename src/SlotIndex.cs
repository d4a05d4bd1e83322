/*
 * Four slot identifiers, Slot0 to Slot3, whose values match their numbers.
 */
using UnityEngine;

public enum SlotIndex
{
    Slot0,
    Slot1,
    Slot2,
    Slot3
}
