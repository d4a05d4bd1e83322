/*
 * Three rarity tiers in order: Common 0, Rare 1, Epic 2.
 */
using UnityEngine;

public enum PartRarity
{
    Common,
    Rare,
    Epic
}
