/*
 * Names eleven path categories, from Savegame (0) to LootTable (10).
 */
using UnityEngine;

public enum GenericPaths
{
    Savegame,
    LevelData,
    AIShipData,
    Settings,
    StationData,
    PlayerShipData,
    EventTrees,
    Quests,
    TemplatesAsset,
    TemplatesXML,
    LootTable,
}
