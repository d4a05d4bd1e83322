/*
 * Holds the game's shared static registries: NPCs by persistent ID, pilots, ID-to-name lists,
 * event trees with their conditions, quests and triggers, and the loaded universe and item data.
 * UpdateNameIndexes rebuilds the NPC index and the name lists from universeData, factions and
 * itemData, so all three must be assigned before it runs. ResetData clears per-run event and quest
 * state and resets NPCs, sectors and scene objects for a new game, but keeps the loaded
 * definitions. ClearData drops most state on close and nulls universeData, shipClasses and
 * itemData. Triggers are keyed by an NPC ID and set that NPC's Intractable and Active flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameData
{
    /// <summary>
    /// Callback stored per key in eventTreeTriggerSystem and invoked at most once by
    /// ActivateTrigger with the caller's InputObject.
    /// </summary>
    public delegate void trigger(InputObject input);

    /// <summary>
    /// Rebuilt by UpdateNameIndexes from the NPCs, shops, part shops and job boards of every
    /// station; the first object seen for a persistentID keeps the slot, and later duplicates are
    /// only logged.
    /// </summary>
    public static Dictionary<float, NPCScriptableObject> npcIDs = new Dictionary<float, NPCScriptableObject>();
    /// <summary>
    /// npcNames receives only the generic station NPCs, while npcNamesAll also receives shops, part
    /// shops and job boards; each display string reads sector name, " id:", sector id, station
    /// name, category and NPC name, separated by slashes.
    /// </summary>
    public static List<StringToID> npcNames = new List<StringToID>();
    public static List<StringToID> npcNamesAll = new List<StringToID>();

    public static List<PilotNPCScriptableObject> pilots = new List<PilotNPCScriptableObject>();
    public static List<StringToID> pilotNames = new List<StringToID>();

    public static List<StringToID> starNames = new List<StringToID>();
    /// <summary>
    /// Replaced with a new list, not cleared, each time UpdateNameIndexes runs.
    /// </summary>
    public static List<string> shipNames = new List<string>();
    public static List<StringToID> factionNames = new List<StringToID>();
    public static List<StringToID> itemNames = new List<StringToID>();


    public static List<EventTreeSystem.EventTree> eventTrees = new List<EventTreeSystem.EventTree>();
    public static Dictionary<int, EventTreeSystem.EventTree.Condition> conditions = new Dictionary<int, EventTreeSystem.EventTree.Condition>();
    public static List<StringToID> conditionsNames = new List<StringToID>();

    public static Dictionary<int, EventTreeSystem.EventTree.IntCondition> intConditions = new Dictionary<int, EventTreeSystem.EventTree.IntCondition>();
    public static List<StringToID> intConditionsNames = new List<StringToID>();

    public static Dictionary<int, EventTreeSystem.Quest> quests = new Dictionary<int, EventTreeSystem.Quest>();
    public static List<StringToID> questNames = new List<StringToID>();

    public static List<string> activeWaitsForCondition = new List<string>();

    public static List<StringToID> shipPoolData = new List<StringToID>();
    public static Dictionary<int, int> shipPoolDataLvl = new Dictionary<int, int>();

    public static Dictionary<int, Dictionary<int, List<string>>> ShipPoolFiles = new Dictionary<int, Dictionary<int, List<string>>>(); //[ShipPool ID][Level][Path]

    public static UniverseData universeData;
    public static ShipClasses shipClasses;
    public static UIColor uiColor;
    public static TradeItemData itemData;
    public static Factions factions;
    public static LootTable lootTable;
    public static ShipPool shipPool;

    /// <summary>
    /// Refreshed from PlayerData.SectorID on every GetLocalSceneObjects call, so it holds the
    /// sector of the most recent lookup.
    /// </summary>
    private static int currentScene = 0;

    /// <summary>
    /// Holds at most one trigger per key, because AddTrigger ignores a second registration for a
    /// key that is already present.
    /// </summary>
    public static Dictionary<int, GameData.trigger> eventTreeTriggerSystem = new Dictionary<int, GameData.trigger>();

    /// <summary>
    /// Returns null for an unknown ID instead of letting the indexer throw KeyNotFoundException.
    /// </summary>
    public static NPCScriptableObject GetNpc(float id)
    {
        if (npcIDs.ContainsKey(id))
        {
            return npcIDs[id];
        }

        return null;
    }

    /// <summary>
    /// Linear scan that returns the first pilot whose persistentID matches, or null when none does.
    /// </summary>
    public static PilotNPCScriptableObject GetPilot(int id)
    {
        for (int i = 0; i < pilots.Count; i++)
        {
            if (pilots[i].persistentID == id)
            {
                return pilots[i];
            }
        }

        return null;
    }

    /// <summary>
    /// PlayerData.SectorID is used directly as a list index, so a sector's ID must equal its
    /// position in universeData.sectors; an out-of-range value throws ArgumentOutOfRangeException.
    /// </summary>
    public static List<SceneObjectData> GetLocalSceneObjects()
    {
        currentScene = PlayerData.SectorID;
        return universeData.sectors[currentScene].GetSceneObject(SceneObject.Types.All);
    }

    /// <summary>
    /// Called on each new game
    /// </summary>
    public static void ResetData()
    {
        // Unlike ClearData, this keeps universeData, pilots and the star, faction, NPC and item
        // name lists, so loaded definitions stay in place and only per-run state is cleared or
        // reset.
        Sensors.allThreatsInScene.Clear();
        GameEvents.ClearAllGameEventTreeEvents();

        eventTrees.Clear();
        conditions.Clear();
        intConditions.Clear();
        activeWaitsForCondition.Clear();
        eventTreeTriggerSystem.Clear();
        quests.Clear();
        questNames.Clear();

        // Only NPCs that the last UpdateNameIndexes placed in npcIDs are reset here.
        foreach (KeyValuePair<float, NPCScriptableObject> npc in npcIDs)
        {
            npc.Value.Reset();
        }

        // Each sector clears its blocked grid cells, resets itself and then resets every scene
        // object of Types.All; universeData must be non-null, so calling this after ClearData
        // throws NullReferenceException.
        for (int i = 0; i < universeData.sectors.Count; i++)
        {
            universeData.sectors[i].sectorGrid.ResetBlocked();
            universeData.sectors[i].Reset();

            List<SceneObjectData> sector = universeData.sectors[i].GetSceneObject(SceneObject.Types.All);

            for (int j = 0; j < sector.Count; j++)
            {
                sector[j].Reset();
            }
        }
    }

    /// <summary>
    /// Called on game close
    /// </summary>
    public static void ClearData()
    {
        // Tears down cross-scene state; npcIDs and the star, faction, NPC and item name lists are
        // left for UpdateNameIndexes to clear on the next load, and factions, lootTable, shipPool
        // and uiColor keep their references.
        Sensors.allThreatsInScene.Clear();
        GameEvents.ClearAllGameEvents();
        GameEvents.ClearAllGameEventTreeEvents();

        Assets.editorPrefabs.Clear();

        PlayerData.Clear();

        // The crate pool is checked first because its instance can be null when no pool exists in
        // the current scene.
        if (CratePool.instance != null)
        {
            CratePool.instance.cratesInScene.Clear();
            CratePool.instance.containersInScene.Clear();
        }

        pilots.Clear();
        pilotNames.Clear();

        // Until universeData is assigned again, ResetData, GetLocalSceneObjects and
        // UpdateNameIndexes would dereference null.
        universeData = null;
        shipClasses = null;
        itemData = null;

        eventTrees.Clear();
        quests.Clear();
        questNames.Clear();
        conditions.Clear();
        conditionsNames.Clear();
        intConditions.Clear();
        intConditionsNames.Clear();

        activeWaitsForCondition.Clear();
        ShipPoolFiles.Clear();

        eventTreeTriggerSystem.Clear();
    }

    /// <summary>
    /// used at game load
    /// </summary>
    public static void UpdateNameIndexes()
    {
        // Clearing first keeps repeated loads from appending duplicate entries; the condition and
        // quest lists are not touched here.
        starNames.Clear();
        factionNames.Clear();
        npcNames.Clear();
		npcIDs.Clear ();
        npcNamesAll.Clear();
        itemNames.Clear();

        for (int j = 0; j < universeData.sectors.Count; j++)
        {
            // The list position j becomes the star ID, not the sector's own id; a sector at
            // position 2 whose id is 7 yields ID 2 with a name that begins "7_".
            starNames.Add(new StringToID(j, universeData.sectors[j].id + "_" + universeData.sectors[j].sectorName));
            universeData.sectors[j].stationNames.Clear();
            universeData.sectors[j].gateNames.Clear();
            // The sector and all its scene objects are reset before gate and station names are
            // read from them.
            universeData.sectors[j].Reset();
            for (int i = 0; i < universeData.sectors[j].GetSceneObject(SceneObject.Types.All).Count; i++)
            {
                universeData.sectors[j].GetSceneObject(SceneObject.Types.All)[i].Reset();
            }
            //=======================================================================================================Gates
            for (int i = 0; i < universeData.sectors[j].GetSceneObject(SceneObject.Types.Gates).Count; i++)
            {
                // Gate entries pair each gate's persistentID with its object name.
                universeData.sectors[j].gateNames.Add(new StringToID(universeData.sectors[j].GetSceneObject(SceneObject.Types.Gates)[i].persistentID, universeData.sectors[j].GetSceneObject(SceneObject.Types.Gates)[i].name));
            }
            //=================================================================================================================Station
            for (int i = 0; i < universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations).Count; i++)
            {
                universeData.sectors[j].stationNames.Add(new StringToID(universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].persistentID, universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name));
                for (int k = 0; k < universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].NPCsData.Count; k++)
                {
                    NPCScriptableObject npc = universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].NPCsData[k];

                    if (npc != null)
                    {
                        // Same first-wins rule as for npcIDs: a duplicate ID is logged and the
                        // earlier object stays in the index.
                        if (!npcIDs.ContainsKey(npc.persistentID))
                        {
                            npcIDs.Add(npc.persistentID, npc);
                        }
                        else
                        {
                            Debug.Log("NPC ID: " + npc.persistentID + "NPC Name: " + npc.name + " in scene: " + j + " already exsists! Other NPC name: " + npcIDs[npc.persistentID].name);
                        }
                        // Both name entries are added even when the ID was a duplicate, so the
                        // name lists can hold two entries with the same ID.
                        npcNames.Add(new StringToID(npc.persistentID, universeData.sectors[j].name + " id:" + universeData.sectors[j].id + "/" + universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name + "/generic/" + npc.name));
                        npcNamesAll.Add(new StringToID(npc.persistentID, universeData.sectors[j].name + " id:" + universeData.sectors[j].id + "/" + universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name + "/generic/" + npc.name));
                    }
                }
                //===============================================================================================Weapon Shops

                foreach (NPCShopScriptableObject npc in universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].NPCShops)
                {
                    if (npc != null)
                    {
                        if (!npcIDs.ContainsKey(npc.persistentID))
                        {
                            npcIDs.Add(npc.persistentID, npc);
                        }
                        else
                        {
                            Debug.Log("NPC ID:" + npc.persistentID + " in scene: " + j + " already exsists " + npcIDs[npc.persistentID].name + " " + npcIDs[npc.persistentID].sceneID);
                        }
                        npcNamesAll.Add(new StringToID(npc.persistentID, universeData.sectors[j].name + " id:" + universeData.sectors[j].id + "/" + universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name + "/Shop/" + npc.name));
                    }
                }
                //=============================================================================================================Part Shops
                foreach (NPCPartShopScriptableObject npc in universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].NPCPartShops)
                {
                    if (npc != null)
                    {
                        if (!npcIDs.ContainsKey(npc.persistentID))
                        {
                            npcIDs.Add(npc.persistentID, npc);
                        }
                        else
                        {
                            Debug.Log("NPC ID:" + npc.persistentID + " in scene: " + j + " already exsists " + npcIDs[npc.persistentID].name + " " + npcIDs[npc.persistentID].sceneID);
                        }
                        npcNamesAll.Add(new StringToID(npc.persistentID, universeData.sectors[j].name + " id:" + universeData.sectors[j].id + "/" + universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name + "/PartShop/" + npc.name));
                    }
                }
                //=================================================================================================================Job Boards
                foreach (JobBoardDataObject npc in universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].jobBoards)
                {
                    if (npc != null)
                    {
                        if (!npcIDs.ContainsKey(npc.persistentID))
                        {
                            npcIDs.Add(npc.persistentID, npc);
                        }
                        else
                        {
                            Debug.Log("NPC ID:" + npc.persistentID + " in scene: " + j + " already exsists " + npcIDs[npc.persistentID].name + " " + npcIDs[npc.persistentID].sceneID);
                        }
                        npcNamesAll.Add(new StringToID(npc.persistentID, universeData.sectors[j].name + " id:" + universeData.sectors[j].id + "/" + universeData.sectors[j].GetSceneObject(SceneObject.Types.Stations)[i].name + "/JobBoards/" + npc.name));
                    }
                }
            }
        }

        // Paths come from the AI ship data folder through SaveLoadShip.LoadShipPathData.
        shipNames = new List<string>(SaveLoadShip.LoadShipPathData(GenericPaths.AIShipData));

        // factions and itemData must be assigned before this point, or these loops throw
        // NullReferenceException.
        foreach (Faction faction in factions.exsitingFactions)
        {
            factionNames.Add(new StringToID(faction.factionID, faction.name));
        }

        // Resets every NPC just placed in the index, including shops and job boards.
        foreach (KeyValuePair<float, NPCScriptableObject> npc in GameData.npcIDs)
        {
            npc.Value.Reset();
        }

        foreach (TradeItem item in itemData.items)
        {
            itemNames.Add(new StringToID(item.ID, item.ItemName));
        }
    }

    /// <summary>
    /// Appends without clearing, so a second call adds every condition again; ClearData is what
    /// empties conditionsNames.
    /// </summary>
    public static void UpdateConditionNames()
    {
        foreach (KeyValuePair<int, EventTreeSystem.EventTree.Condition> condition in conditions)
        {
            conditionsNames.Add(new StringToID(condition.Key, condition.Value.condition));
        }
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on an existing key, so intConditions must be empty
    /// first, as ResetData and ClearData leave it; the keys used are -3, -2 and 0 through 14.
    /// </summary>
    public static void UpdateConditionNameIndexes()
    {
        intConditions.Add(-3, new EventTreeSystem.EventTree.IntCondition("Ship Rank", "Generic", -3));
        intConditions.Add(-2, new EventTreeSystem.EventTree.IntCondition("Offensive Rank", "Generic", -2));
        intConditions.Add(0, new EventTreeSystem.EventTree.IntCondition("Defensive Rank", "Generic", 0));
        intConditions.Add(1, new EventTreeSystem.EventTree.IntCondition("Money", "Generic", 1));
        intConditions.Add(2, new EventTreeSystem.EventTree.IntCondition("Total Jobs Completed", "Generic", 2));
        intConditions.Add(3, new EventTreeSystem.EventTree.IntCondition("Rank 1 Jobs Completed", "Generic", 3));
        intConditions.Add(4, new EventTreeSystem.EventTree.IntCondition("Rank 2 Jobs Completed", "Generic", 4));
        intConditions.Add(5, new EventTreeSystem.EventTree.IntCondition("Rank 3 Jobs Completed", "Generic", 5));
        intConditions.Add(6, new EventTreeSystem.EventTree.IntCondition("Rank 4 Jobs Completed", "Generic", 6));
        intConditions.Add(7, new EventTreeSystem.EventTree.IntCondition("Rank 5 Jobs Completed", "Generic", 7));
        intConditions.Add(8, new EventTreeSystem.EventTree.IntCondition("Rank 6 Jobs Completed", "Generic", 8));
        intConditions.Add(9, new EventTreeSystem.EventTree.IntCondition("Rank 7 Jobs Completed", "Generic", 9));
        intConditions.Add(10, new EventTreeSystem.EventTree.IntCondition("Rank 8 Jobs Completed", "Generic", 10));
        intConditions.Add(11, new EventTreeSystem.EventTree.IntCondition("Rank 9 Jobs Completed", "Generic", 11));
        intConditions.Add(12, new EventTreeSystem.EventTree.IntCondition("Rank 10 Jobs Completed", "Generic", 12));
        intConditions.Add(13, new EventTreeSystem.EventTree.IntCondition("Repair Gun", "Generic", 13, 30));
        intConditions.Add(14, new EventTreeSystem.EventTree.IntCondition("Hacking Skill", "Generic", 14, 30));

        foreach (KeyValuePair<int, EventTreeSystem.EventTree.IntCondition> condition_Int in intConditions)
        {
            // Each entry is named "category/name", so key 1 becomes "Generic/Money".
            intConditionsNames.Add(new StringToID(condition_Int.Key, condition_Int.Value.category + "/" + condition_Int.Value.name));
        }
    }

    #region Trigger
    /// <summary>
    /// The key must be an ID already in npcIDs; otherwise the indexer throws after the trigger has
    /// been stored.
    /// </summary>
    public static void AddTrigger(int key, trigger trigger)
    {
        if (!eventTreeTriggerSystem.ContainsKey(key))
        {
            eventTreeTriggerSystem.Add(key, trigger);
            npcIDs[key].Intractable = true;
            npcIDs[key].Active = true;
        }
    }

    /// <summary>
    /// Removes only the callback and leaves the NPC's Intractable and Active flags as they are.
    /// </summary>
    public static void RemoveTrigger(int key)
    {
        if (eventTreeTriggerSystem.ContainsKey(key))
        {
            eventTreeTriggerSystem.Remove(key);
        }
    }

    /// <summary>
    /// Runs the callback first, then clears Intractable and removes the entry, leaving Active set,
    /// so the trigger fires once; if the callback throws, the entry stays registered.
    /// </summary>
    public static void ActivateTrigger(int key, InputObject input)
    {
        if (eventTreeTriggerSystem.ContainsKey(key))
        {
            eventTreeTriggerSystem[key](input);
            npcIDs[key].Intractable = false;
            eventTreeTriggerSystem.Remove(key);
        }
    }
    #endregion
    #region EventTrees
    /// <summary>
    /// Visits every part of every tree and activates only the parts whose isActive is set.
    /// </summary>
    public static void ActivateEventTriggers()
    {
        for (int i = 0; i < eventTrees.Count; i++)
        {
            for (int j = 0; j < eventTrees[i].eventTreeParts.Count; j++)
            {
                if (eventTrees[i].eventTreeParts[j].isActive)
                {
                    eventTrees[i].eventTreeParts[j].Activate();
                }
            }
        }
    }

    /// <summary>
    /// For each active part, GetAllAnchors runs before ActivateFromLoad.
    /// </summary>
    public static void ActivateEventTriggersFromLoad()
    {
        for (int i = 0; i < eventTrees.Count; i++)
        {
            for (int j = 0; j < eventTrees[i].eventTreeParts.Count; j++)
            {
                if (eventTrees[i].eventTreeParts[j].isActive)
                {
                    eventTrees[i].eventTreeParts[j].GetAllAnchors();
                    eventTrees[i].eventTreeParts[j].ActivateFromLoad();
                }
            }
        }
    }
    #endregion
}
