/*
 * Loads the game's data and prefabs into the static GameData and Assets stores. It does this
 * either spread over frames by the coroutine that Start launches, or in one synchronous pass
 * through ReloadData, LoadAssats and LoadData. The data phase clears the stores, reads Resources
 * assets, parses quest (.q) and event tree (.et) files from disk, initialises the event trees and
 * rebuilds condition name indexes. The prefab phase caches enum value arrays and uses their names
 * as Resources folder paths for templates, hulls, rooms, placeables and misc prefabs. The static
 * flags dataLoading and assatsLoading stop a second load from starting while one runs, and Loaded
 * tells scripts such as PlayerSpawner when the work is done.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MEC;

public class LoadAssets : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Start; any later copy destroys itself, so this keeps pointing at
    /// the surviving object.
    /// </summary>
    private static LoadAssets loadAssets;

    /// <summary>
    /// Set while a prefab phase runs; LoadAssats and AsyncLoad both return early when it is already
    /// set.
    /// </summary>
    private static bool assatsLoading = false; 
    /// <summary>
    /// Set while a data phase runs; LoadData and AsyncLoad both return early when it is already
    /// set.
    /// </summary>
    private static bool dataLoading = false;
    /// <summary>
    /// Cleared by ClearData, Start and ResetGame and set again when their work ends, so Loaded is
    /// false during any load or reset.
    /// </summary>
    private static bool loaded = false;
    /// <summary>
    /// Read only by AsyncLoad, which calls GameData.ActivateEventTriggers when this is true;
    /// LoadData and ResetGame never activate triggers.
    /// </summary>
    public static bool activateEventsOnStart = true;
    /// <summary>
    /// Step counter for AsyncLoad only. It is reset to 0 at the start and raised once per step, so
    /// a full run ends at 25: 16 data steps, 4 enum steps and 5 prefab steps.
    /// </summary>
    public static int progress;
    /// <summary>
    /// Parameterless callback type run by the Delay and WaitCondition coroutines once their wait
    /// ends.
    /// </summary>
    public delegate void EventTriggerDelegate();

    public static LoadAssets instance
    {
        get
        {
            return loadAssets;
        }
    }

    public static bool Loaded
    {
        get
        {
            return loaded;
        }
    }

    /// <summary>
    /// Every value of each enum. These are filled before the prefab loaders run, because those
    /// loaders build Resources folder paths from the enum names and iterate these arrays.
    /// </summary>
    private static ShipRoomObjectType[] shipRoomObjectTypes;
    private static RoomBiomeType[] roomBiomeTypes;
    private static ShipPlaceableObjectType[] shipPlaceableObjectTypes;
    public static MiscPrefabs[] miscPrefabTypes;

    /// <summary>
    /// Names of loads in progress; AsyncLoad adds "Load" before its work and removes it after
    /// loaded is set.
    /// </summary>
    public static List<string> somthingIsLoading = new List<string>();
    /// <summary>
    /// Job form of LoadEventTrees used by AsyncLoad. LoadEventTreesAsync reads the folder path and
    /// the editor and debug flags on the calling side and hands them over in fields, so
    /// ThreadFunction reads no Application or Debug state itself.
    /// </summary>
    private class LoadEvents : ThreadedJob
    {
        public string path;
        public bool isEditor;
        public bool isDebug;
        protected override void ThreadFunction()
        {
            string[] eventTreeFiles = GamePath.GetFilesInFolder(path, "*.et");

            for (int j = 0; j < eventTreeFiles.Length; j++)
            {
                EventTreeSystem.EventTree et = XmlParser.LoadData<EventTreeSystem.EventTree>(eventTreeFiles[j], false);
                et.LoadConditions();

                if (isEditor)
                {
                    // In the editor a tree is kept unless the universe is not in dev mode and the
                    // tree is. For example, universe devMode false with a dev-mode tree goes to
                    // the else branch, while universe devMode true keeps every tree.
                    if ((!GameData.universeData.devMode) && !et.devMode || GameData.universeData.devMode)
                    {
                        GameData.eventTrees.Add(et);
                    }
                    else
                    {
                        // For a dropped tree, each NPC named by one of its active NPCTriggerd
                        // parts that is present in GameData.npcIDs is marked not interactable.
                        for (int i = 0; i < et.eventTreeParts.Count; i++)
                        {
                            if (et.eventTreeParts[i].GetType() == typeof(EventTreeSystem.NPCTriggerd))
                            {
                                if (et.eventTreeParts[i].isActive)
                                {
                                    float npcId = ((EventTreeSystem.NPCTriggerd)et.eventTreeParts[i]).npcID;
                                    if (GameData.npcIDs.ContainsKey(npcId))
                                    {
                                        GameData.npcIDs[npcId].Intractable = false;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Outside the editor isEditor is false here, so the test reduces to
                    // !et.devMode || isDebug. Development builds keep dev-mode trees and other
                    // builds drop them.
                    if (!et.devMode || (isDebug && !isEditor))
                    {
                        GameData.eventTrees.Add(et);
                    }
                    else
                    {
                        for (int i = 0; i < et.eventTreeParts.Count; i++)
                        {
                            if (et.eventTreeParts[i].GetType() == typeof(EventTreeSystem.NPCTriggerd))
                            {
                                if (et.eventTreeParts[i].isActive)
                                {
                                    float npcId = ((EventTreeSystem.NPCTriggerd)et.eventTreeParts[i]).npcID;
                                    if (GameData.npcIDs.ContainsKey(npcId))
                                    {
                                        GameData.npcIDs[npcId].Intractable = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        protected override void OnFinished()
        {
            
        }
    }
    /// <summary>
    /// Parses one quest file in ThreadFunction. Only OnFinished adds the result to GameData.quests,
    /// keyed by the quest's persistentID, and LoadQuestsAsync waits on that through Update.
    /// </summary>
    private class LoadQuest : ThreadedJob
    {
        public EventTreeSystem.Quest data;
        public string path;
        protected override void ThreadFunction()
        {
            data = XmlParser.LoadData<EventTreeSystem.Quest>(path, true);
        }
        protected override void OnFinished()
        {
            GameData.quests.Add(data.persistentID, data);
        }
    }

    void Start()
    {
        // A second copy, for example from reloading the startup scene, destroys itself so only the
        // first instance keeps running, and leaves the loaded flag as the first one set it.
        if (loadAssets != null)
        {
            Destroy(gameObject);
            return;
        }
        // Cleared before the load starts, so anything polling Loaded waits for this instance's
        // AsyncLoad.
        loaded = false;

        loadAssets = this;
        // Keeps this object across scene loads, so the load coroutine and the instance-only
        // DelayTimer and WaitForCondition helpers keep working after the startup scene is left.
        DontDestroyOnLoad(gameObject);
        
        Timing.RunCoroutine(AsyncLoad());
    }
    public IEnumerator<float> AsyncLoad()
    {
        progress = 0;

        // Each guard either claims its flag or ends this run. The data flag is released when the
        // data phase ends and the asset flag when the prefab phase ends.
        if(!dataLoading)
        {
            dataLoading = true;
        }
        else
        {
            yield break;
        }

        if (!assatsLoading)
        {
           assatsLoading = true;
        }
        else
        {
            yield break;
        }

        somthingIsLoading.Add("Load");

        yield return Timing.WaitForSeconds(4f);
        
        // Empties both GameData and Assets, so every lookup table filled below starts empty and
        // Add calls start from nothing.
        ClearData();

        // Each step is followed by a one-frame yield (0f in MEC) and a progress bump, so the steps
        // are spread over frames.
        yield return 0f;
        progress++;
        GameData.shipClasses = Resources.Load<ShipClasses>("ShipClasses/ShipClasses");
        yield return 0f;
        progress++;
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        yield return 0f;
        progress++;
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            GameData.universeData.sectors[i].sectorGrid.ResetBlocked();
        }

        yield return 0f;
        progress++;
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        yield return 0f;
        progress++;
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        yield return 0f;
        progress++;
        GameData.lootTable = Resources.Load<LootTable>("LootTable/LootTable");
        yield return 0f;
        progress++;
        LoadPilots();
        yield return 0f;
        progress++;
        GameData.UpdateNameIndexes();
        yield return 0f;
        progress++;
        LoadShipPoolData();
        yield return 0f;
        progress++;
        LoadEditorPrefabs();
        yield return 0f;
        progress++;
        // The quest and event tree loads run as nested coroutines awaited with WaitUntilDone, so
        // InitEvents only runs once every parsed tree is in GameData.eventTrees.
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(LoadQuestsAsync()));
        progress++;
        yield return Timing.WaitUntilDone(Timing.RunCoroutine(LoadEventTreesAsync()));
        progress++;
        InitEvents();
        yield return 0f;
        progress++;
        // Condition name indexes are rebuilt after InitEvents and after the trees' LoadConditions
        // calls have run.
        GameData.UpdateConditionNameIndexes();
        yield return 0f;
        progress++;
        GameData.UpdateConditionNames();
        yield return 0f;
        progress++;

        Debug.Log("Data Loaded!");
        // The data flag is released before the prefab phase, so LoadData can start while prefabs
        // are still loading.
        dataLoading = false;

        // The enum arrays must be filled before the loaders below, which read them.
        shipRoomObjectTypes = System.Enum.GetValues(typeof(ShipRoomObjectType)) as ShipRoomObjectType[];
        yield return 0f;
        progress++;
        roomBiomeTypes = System.Enum.GetValues(typeof(RoomBiomeType)) as RoomBiomeType[];
        yield return 0f;
        progress++;
        shipPlaceableObjectTypes = System.Enum.GetValues(typeof(ShipPlaceableObjectType)) as ShipPlaceableObjectType[];
        yield return 0f;
        progress++;
        miscPrefabTypes = System.Enum.GetValues(typeof(MiscPrefabs)) as MiscPrefabs[];
        yield return 0f;
        progress++;

        LoadTemplateAssets();
        yield return 0f;
        progress++;
        LoadHullAssets();
        yield return 0f;
        progress++;
        LoadRoomAssets();
        yield return 0f;
        progress++;
        LoadPlaceablesAssets();
        yield return 0f;
        progress++;
        LoadFXAssets();
        yield return 0f;
        progress++;

        Debug.Log("Assets Loaded!");
        assatsLoading = false;
        
        // Triggers are activated before loaded is set, so scripts waiting on Loaded start after
        // activation.
        if(activateEventsOnStart)
        {
            GameData.ActivateEventTriggers();
        }

        loaded = true;
        somthingIsLoading.Remove("Load");
    }
    /// <summary>
    /// Editor-time reload that does nothing while the game is playing. It clears both guard flags
    /// so neither LoadAssats nor LoadData returns early, and clears GameData and Assets through
    /// ClearData. It then loads prefabs before data; because LoadData clears only GameData, the
    /// prefab tables survive.
    /// </summary>
    public static void ReloadData()
    {
        if(!Application.isPlaying)
        {
            loaded = false;
            dataLoading = false;
            assatsLoading = false;
            ClearData();
            LoadAssats();
            LoadData();
            loaded = true;
        }
    }

    /// <summary>
    /// Resets game state through GameData.ResetData, then re-reads event trees and quests from
    /// disk, rebuilds the condition names and initialises the trees. All the work happens in the
    /// first step, before the single yield. Resources assets and prefabs are not reloaded.
    /// </summary>
    public static IEnumerator ResetGame()
    {
        loaded = false;

        GameData.ResetData();

        LoadEventTrees();
        LoadQuests();

        GameData.UpdateConditionNameIndexes();
        GameData.UpdateConditionNames();

        InitEvents();

        loaded = true;
        yield return null;
    }

    /// <summary>
    /// Synchronous form of AsyncLoad's data phase, plus LoadAIShipStats, which only this path runs.
    /// It clears only GameData, not Assets. Here ShipClasses is read as a component of a prefab
    /// rather than as an asset.
    /// </summary>
    public static void LoadData()
    {
        if(dataLoading)
        {
            return;
        }
        else
        {
            dataLoading = true;
        }

        GameData.ClearData();

        GameData.shipClasses = Resources.Load<GameObject>("ShipClasses/ShipClasses").GetComponent<ShipClasses>();
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            GameData.universeData.sectors[i].sectorGrid.ResetBlocked();
        }
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        GameData.lootTable = Resources.Load<LootTable>("LootTable/LootTable");

        LoadPilots();
        GameData.UpdateNameIndexes();

        LoadEditorPrefabs();
        LoadQuests();
        LoadEventTrees();
        InitEvents();
        LoadShipPoolData();
        GameData.UpdateConditionNameIndexes();
        GameData.UpdateConditionNames();
        // Runs last, after the faction asset and GameData.UpdateNameIndexes, because it matches
        // folder names against GameData.factionNames.
        LoadAIShipStats();
        Debug.Log("Data Loaded!");
        dataLoading = false;
    }

    /// <summary>
    /// StartCoroutine needs an instance, so these helpers are reached through LoadAssets.instance;
    /// their coroutines stop if this object is destroyed.
    /// </summary>
    public void DelayTimer(float timer, LoadAssets.EventTriggerDelegate t)
    {
        StartCoroutine(Delay(timer, t));
    }
    /// <summary>
    /// inv selects waiting for the condition to become false instead of true.
    /// </summary>
    public void WaitForCondition(int condition, LoadAssets.EventTriggerDelegate t, bool inv)
    {
        if (inv)
        {
            StartCoroutine(InvWaitCondition(condition, t));
        }
        else
        {
            StartCoroutine(WaitCondition(condition, t));
        }
    }
    public void WaitIntForCondition(int conditionID, LoadAssets.EventTriggerDelegate t,EventTreeSystem.EventTree.IntCondition.type type,int wantedValue)
    {
        StartCoroutine(IntWaitCondition(conditionID, t, type, wantedValue));
    }

    /// <summary>
    /// Adds Time.deltaTime each frame until the total reaches timer, then calls t. For example,
    /// timer 0.5 at 60 fps calls t after about 30 frames; a timer of 0 or less calls t at once,
    /// inside StartCoroutine.
    /// </summary>
    static IEnumerator Delay(float timer, LoadAssets.EventTriggerDelegate t)
    {
        
        float delay = 0;
        while (delay < timer)
        {
            delay += Time.deltaTime;
            yield return null;
        }
        t();
    }
    /// <summary>
    /// Gives up without calling t when the id is unknown at the start. While waiting, the entry's
    /// condition member is listed in GameData.activeWaitsForCondition, and it is removed after t
    /// runs.
    /// </summary>
    static IEnumerator WaitCondition(int condition, LoadAssets.EventTriggerDelegate t)
    {
        if (GameData.conditions.ContainsKey(condition) == false )
        {
            yield break;
        }

        GameData.activeWaitsForCondition.Add(GameData.conditions[condition].condition);

        // Checked once per frame; t runs in the first frame where the value is seen true.
        while (GameData.conditions.ContainsKey(condition) == false || GameData.conditions[condition].conditionValue == false)
        {
            yield return null;
        }
        t();

        GameData.activeWaitsForCondition.Remove(GameData.conditions[condition].condition);
    }
    static IEnumerator InvWaitCondition(int condition, LoadAssets.EventTriggerDelegate t)
    {
        if (GameData.conditions.ContainsKey(condition) == false)
        {
            yield break;
        }

        GameData.activeWaitsForCondition.Add(GameData.conditions[condition].condition);

        // Mirror of WaitCondition: the loop ends in the first frame the value is seen false.
        while (GameData.conditions.ContainsKey(condition) == false || GameData.conditions[condition].conditionValue == true)
        {
            yield return null;
        }
        t();

        GameData.activeWaitsForCondition.Remove(GameData.conditions[condition].condition);
    }
    /// <summary>
    /// Unknown ids end at once without calling t. The wait is listed in activeWaitsForCondition as
    /// the condition name, a space and the wanted value, so name "fuel" with 5 gives "fuel 5"; the
    /// same text is removed after t.
    /// </summary>
    static IEnumerator IntWaitCondition(int conditionID, LoadAssets.EventTriggerDelegate t, EventTreeSystem.EventTree.IntCondition.type type, int wantedValue)
    {
        if (GameData.intConditions.ContainsKey(conditionID))
        {
            EventTreeSystem.EventTree.IntCondition condition = GameData.intConditions[conditionID];

            GameData.activeWaitsForCondition.Add(condition.name+" "+ wantedValue);

            bool notDone = true;

            while (notDone)
            {
                // Compares condition.value against wantedValue according to type. For example,
                // GreaterThanOrEqual with wantedValue 3 finishes once the value is 3 or more.
                switch (type)
                {
                    case EventTreeSystem.EventTree.IntCondition.type.Equal:
                        if (wantedValue == condition.value)
                        {
                            notDone = false;
                        }

                        break;
                    case EventTreeSystem.EventTree.IntCondition.type.LessThan:
                        if (condition.value < wantedValue)
                        {
                            notDone = false;
                        }

                        break;
                    case EventTreeSystem.EventTree.IntCondition.type.GreaterThan:
                        if (condition.value > wantedValue)
                        {
                            notDone = false;
                        }

                        break;
                    case EventTreeSystem.EventTree.IntCondition.type.LessThanOrEqual:
                        if (condition.value <= wantedValue)
                        {
                            notDone = false;
                        }

                        break;
                    case EventTreeSystem.EventTree.IntCondition.type.GreaterThanOrEqual:
                        if (condition.value >= wantedValue)
                        {
                            notDone = false;
                        }

                        break;
                }
                // The yield follows the check even when it succeeds, so t runs one frame after the
                // comparison first holds.
                yield return null;
            }

            t();

            GameData.activeWaitsForCondition.Remove(condition.name + " " + wantedValue);
        }
    }

    /// <summary>
    /// Synchronous form of AsyncLoad's prefab phase. It does not clear Assets itself; ReloadData
    /// clears it beforehand through ClearData.
    /// </summary>
    public static void LoadAssats()
    {
        if(assatsLoading)
        {
            return;
        }
        else
        {
            assatsLoading = true;
        }

        // Filled first, because every loader below iterates these arrays.
        shipRoomObjectTypes = System.Enum.GetValues(typeof(ShipRoomObjectType)) as ShipRoomObjectType[];
        roomBiomeTypes = System.Enum.GetValues(typeof(RoomBiomeType)) as RoomBiomeType[];
        shipPlaceableObjectTypes = System.Enum.GetValues(typeof(ShipPlaceableObjectType)) as ShipPlaceableObjectType[];
        miscPrefabTypes = System.Enum.GetValues(typeof(MiscPrefabs)) as MiscPrefabs[];

        LoadTemplateAssets();
        LoadHullAssets();
        LoadRoomAssets();
        LoadPlaceablesAssets();
        LoadFXAssets();

        Debug.Log("Assets Loaded!");
        assatsLoading = false;
    }

    /// <summary>
    /// Resets loaded and empties both stores. GameData.ClearData alone is what LoadData uses.
    /// </summary>
    private static void ClearData()
    {
        loaded = false;
        
        GameData.ClearData();
        Assets.ClearData();
    }

    private static void LoadPilots()
    {
        // Copies every PilotNPCScriptableObject under Resources/Pilots into a new list, replacing
        // any earlier list.
        GameData.pilots = new List<PilotNPCScriptableObject>(Resources.LoadAll<PilotNPCScriptableObject>("Pilots/"));
    }
    private static void LoadEditorPrefabs()
    {
        // Editor prefabs are keyed by their prefab name.
        GameObject[] editorPrefabs = Resources.LoadAll<GameObject>("Prefabs/EditorPrefabs");

        for (int i = 0; i < editorPrefabs.Length; i++)
        {
            Assets.editorPrefabs.Add(editorPrefabs[i].name, editorPrefabs[i]);
        }
    }

    /// <summary>
    /// Synchronous counterpart of LoadEvents. It reads Application.isEditor and Debug.isDebugBuild
    /// directly, and its keep-or-drop rules match the job's.
    /// </summary>
    private static void LoadEventTrees()
    {
        string[] eventTreeFiles = GamePath.GetFilesInFolder(GamePath.GetGenericPath(GenericPaths.EventTrees), "*.et");

        for (int i = 0; i < eventTreeFiles.Length; i++)
        {
            EventTreeSystem.EventTree et = XmlParser.LoadData<EventTreeSystem.EventTree>(eventTreeFiles[i],false);
            et.LoadConditions();

            if (Application.isEditor)
            {
                if ((!GameData.universeData.devMode) && !et.devMode || GameData.universeData.devMode)
                {
                    GameData.eventTrees.Add(et);
                }
                else
                {
                    for (int j = 0; j < et.eventTreeParts.Count; j++)
                    {
                        if (et.eventTreeParts[j].GetType() == typeof(EventTreeSystem.NPCTriggerd))
                        {
                            if (et.eventTreeParts[j].isActive)
                            {
                                float npcId = ((EventTreeSystem.NPCTriggerd)et.eventTreeParts[j]).npcID;
                                if(GameData.npcIDs.ContainsKey(npcId))
                                {
                                    GameData.npcIDs[npcId].Intractable = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (!et.devMode || (Debug.isDebugBuild && !Application.isEditor))
                {
                    GameData.eventTrees.Add(et);
                }
                else
                {
                    for (int j = 0; j < et.eventTreeParts.Count; j++)
                    {
                        if (et.eventTreeParts[j].GetType() == typeof(EventTreeSystem.NPCTriggerd))
                        {
                            if (et.eventTreeParts[j].isActive)
                            {
                                float npcId = ((EventTreeSystem.NPCTriggerd)et.eventTreeParts[j]).npcID;
                                if (GameData.npcIDs.ContainsKey(npcId))
                                {
                                    GameData.npcIDs[npcId].Intractable = false;
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Runs one job for the whole folder and yields a frame until Update() returns true.
    /// </summary>
    private static IEnumerator<float> LoadEventTreesAsync()
    {
        var jobHandle = new LoadEvents();
        jobHandle.path = GamePath.GetGenericPath(GenericPaths.EventTrees);
		jobHandle.isDebug = Debug.isDebugBuild;
		jobHandle.isEditor = Application.isEditor;
        jobHandle.Start();
        while (!jobHandle.Update())
        {
            yield return 0f;
        }
    }

    public static void InitEvents()
    {
        for (int i = 0; i < GameData.eventTrees.Count; i++)
        {
            GameData.eventTrees[i].InitEventTree();
        }
    }

    /// <summary>
    /// Adds each parsed quest by persistentID. A second pass then walks every entry of
    /// GameData.quests to add its name entry, set each objective's quest back-reference and list
    /// objective names.
    /// </summary>
    private static void LoadQuests()
    {
        string[] eventTreeFiles = GamePath.GetFilesInFolder(GamePath.GetGenericPath(GenericPaths.Quests), "*.q");

        for (int i = 0; i < eventTreeFiles.Length; i++)
        {
            EventTreeSystem.Quest quest = XmlParser.LoadData<EventTreeSystem.Quest>(eventTreeFiles[i], false);
            GameData.quests.Add(quest.persistentID, quest);
        }

        foreach (var item in GameData.quests)
        {
            GameData.questNames.Add(new StringToID(item.Key, item.Value.name));

            for (int i = 0; i < item.Value.objectives.Count; i++)
            {
                item.Value.objectives[i].quest = item.Value;
                GameData.quests[item.Key].objectiveNames.Add(new StringToID(item.Value.objectives[i].persistentID, item.Value.objectives[i].name));
            }
        }
    }
    /// <summary>
    /// Starts one LoadQuest job per file. It yields a frame whenever more than 12 ms have passed
    /// since the stopwatch was last restarted; if each start took 5 ms, it would yield after the
    /// third job (15 ms) and restart the watch.
    /// </summary>
    private static IEnumerator<float> LoadQuestsAsync()
    {
        System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
        sw.Start();


        string[] eventTreeFiles = GamePath.GetFilesInFolder(GamePath.GetGenericPath(GenericPaths.Quests), "*.q");

        List<LoadQuest> loadQuestJobs = new List<LoadQuest>();

        for (int i = 0; i < eventTreeFiles.Length; i++)
        {
            LoadQuest jobHandle = new LoadQuest();
            jobHandle.path = eventTreeFiles[i];
            jobHandle.Start();
            loadQuestJobs.Add(jobHandle);

            if (sw.ElapsedMilliseconds > 12L)
            {
                sw.Stop();
                sw.Reset();
                sw.Start();
                yield return 0f;
            }
        }

        // Polls the remaining jobs each frame and drops each one whose Update returns true. The
        // list empties only after every job has reported done.
        while (loadQuestJobs.Count > 0)
        {
            for (int i = 0; i < loadQuestJobs.Count; i++)
            {
                if(loadQuestJobs[i].Update())
                {
                    loadQuestJobs.RemoveAt(i);
                    yield return 0f;
                }
            }
            yield return 0f;
        }
        sw = null;
        // Same name and back-reference pass as in LoadQuests, run after the quests have been
        // added.
        foreach (var item in GameData.quests)
        {
            GameData.questNames.Add(new StringToID(item.Key, item.Value.name));

            for (int i = 0; i < item.Value.objectives.Count; i++)
            {
                item.Value.objectives[i].quest = item.Value;
                GameData.quests[item.Key].objectiveNames.Add(new StringToID(item.Value.objectives[i].persistentID, item.Value.objectives[i].name));
            }
        }
    }

    /// <summary>
    /// Reads AIShipData laid out as one folder per faction, each holding level folders named by
    /// number, with ship XML files inside. It fills GameData.ShipPoolFiles[factionID][level] with
    /// those file names.
    /// </summary>
    private static void LoadAIShipStats()
    {
        string[] ShipLevelFiles = System.IO.Directory.GetDirectories(GamePath.GetGenericPath(GenericPaths.AIShipData));

        for (int i = 0; i < ShipLevelFiles.Length; i++)
        {
            // Level folders 0 to 10 are probed by name; missing ones are skipped.
            for (int j = 0; j < 11; j++)
            {
                if(System.IO.Directory.Exists(ShipLevelFiles[i]+"/"+j))
                {
                    string[] ShipFiles = GamePath.GetFilesInFolder(ShipLevelFiles[i] + "/" + j, "*.xml");
                    string factionString = System.IO.Path.GetFileName(ShipLevelFiles[i]);
                    if (ShipFiles != null)
                    {
                        for (int k = 0; k < ShipFiles.Length; k++)
                        {
                            int factionID = 0;
                            // Faction names are compared with their dots removed, so a faction
                            // named A.B matches a folder named AB. With several matches the last
                            // one wins, and 0 stays as the no-match value.
                            for (int l = 0; l < GameData.factionNames.Count; l++)
                            {
                                if (factionString == GameData.factionNames[l].name.Replace(".",string.Empty))
                                {
                                    factionID = GameData.factionNames[l].persistentID;
                                }
                            }

                            if (factionID == 0)
                            {
                                Debug.LogError("Faction by the name: " + factionString + "dos not exist!");
                            }
                            else
                            {
                                // Appends to an existing level list; otherwise it creates the
                                // faction's level table or the level's list, holding this first
                                // file.
                                if (GameData.ShipPoolFiles.ContainsKey(factionID) && GameData.ShipPoolFiles[factionID].ContainsKey(j))
                                {
                                    GameData.ShipPoolFiles[factionID][j].Add(GamePath.GetFileName(ShipFiles[k]));
                                }
                                else
                                {
                                    if (!GameData.ShipPoolFiles.ContainsKey(factionID))
                                    {
                                        Dictionary<int, List<string>> eachLvl = new Dictionary<int, List<string>>();
                                        eachLvl.Add(j, new List<string>() { GamePath.GetFileName(ShipFiles[k]) });
                                        GameData.ShipPoolFiles.Add(factionID, eachLvl);
                                    }
                                    else if (!GameData.ShipPoolFiles[factionID].ContainsKey(j))
                                    {
                                        GameData.ShipPoolFiles[factionID].Add(j, new List<string>() { GamePath.GetFileName(ShipFiles[k]) });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each room type, loads the prefabs in Prefabs/Hull/&lt;type&gt;, stamps that type into
    /// their data, and registers the lowercase prefab name against the object's ID.
    /// </summary>
    private static void LoadHullAssets()
    {
        for (int i = 0; i < shipRoomObjectTypes.Length; i++)
        {
            GameObject[] shipObjects = Resources.LoadAll<GameObject>("Prefabs/Hull/" + shipRoomObjectTypes[i]);

            for (int j = 0; j < shipObjects.Length; j++)
            {
                ShipObject shipObject = shipObjects[j].GetComponent<ShipObject>();
                shipObject.shipObjectData.objectRoomType = shipRoomObjectTypes[i];
                Assets.shipObjectNameIds.Add(shipObjects[j].name.ToLower(), shipObject.ID);
                Assets.SetShipHullObject(shipRoomObjectTypes[i], shipObject);
            }
        }
    }
    /// <summary>
    /// Reads one folder per biome and room type pair, e.g.
    /// Prefabs/Rooms/&lt;biome&gt;/&lt;type&gt;, and stamps both values into each object's data.
    /// </summary>
    private static void LoadRoomAssets()
    {
        for (int i = 0; i < roomBiomeTypes.Length; i++)
        {
            for (int j = 0; j < shipRoomObjectTypes.Length; j++)
            {
                GameObject[] shipObjects = Resources.LoadAll<GameObject>("Prefabs/Rooms/" + roomBiomeTypes[i] + "/" + shipRoomObjectTypes[j]);

                for (int l = 0; l < shipObjects.Length; l++)
                {
                    ShipObject shipObject = shipObjects[l].GetComponent<ShipObject>();
                    shipObject.shipObjectData.roomBiomeType = roomBiomeTypes[i];
                    shipObject.shipObjectData.objectRoomType = shipRoomObjectTypes[j];
                    Assets.shipObjectNameIds.Add(shipObjects[l].name.ToLower(), shipObject.ID);
                    Assets.SetShipRoomObject(roomBiomeTypes[i], shipRoomObjectTypes[j], shipObject);
                }
            }
        }
    }
    private static void LoadPlaceablesAssets()
    {
        for (int i = 0; i < shipPlaceableObjectTypes.Length; i++)
        {
            // The All type has no prefab folder and gets no table.
            if (shipPlaceableObjectTypes[i] != ShipPlaceableObjectType.All)
            {
                // The table is registered before its folder is read, so a type with no prefabs
                // still gets an empty table.
                Dictionary<int, ShipObjectPlaceable> placeblesObjects = new Dictionary<int, ShipObjectPlaceable>();
                Assets.shipPlacebleObjects.Add(shipPlaceableObjectTypes[i], placeblesObjects);

                GameObject[] shipObjects = Resources.LoadAll<GameObject>("Prefabs/Placeable/" + shipPlaceableObjectTypes[i]);

                for (int j = 0; j < shipObjects.Length; j++)
                {
                    ShipObjectPlaceable shipObject = shipObjects[j].GetComponent<ShipObjectPlaceable>();
                    if (shipObject == null)
                    {
                        Debug.Log((shipObjects[j]).name);
                    }
                    shipObject.inPool = false;
                    // Each part is indexed by ID four ways: a "<type>/<lowercase name>" path, the
                    // name-to-ID map, its type table, and an ID-to-type entry.
                    Assets.partPaths.Add(new StringToID(shipObject.ID, shipPlaceableObjectTypes[i].ToString() + "/" + shipObjects[j].name.ToLower()));
                    Assets.shipObjectNameIds.Add(shipObjects[j].name.ToLower(), shipObject.ID);
                    Assets.shipPlacebleObjects[shipPlaceableObjectTypes[i]].Add(shipObject.ID, shipObject);
                    Assets.shipPlacebleObjectsIndex.Add(shipObject.ID, new Assets.ShipPlacebleObjectsIndex(shipPlaceableObjectTypes[i], shipObject.ID));
                }
            }
        }
    }
    /// <summary>
    /// Templates are keyed by ID, and their paths are stored as "&lt;type&gt;/&lt;name&gt;".
    /// </summary>
    private static void LoadTemplateAssets()
    {
        ShipTemplate[] shipTemplates = Resources.LoadAll<ShipTemplate>("Templates/");

        for (int i = 0; i < shipTemplates.Length; i++)
        {
            Assets.shipTemplates.Add(shipTemplates[i].ID, shipTemplates[i]);
            Assets.templatePaths.Add(new StringToID(shipTemplates[i].ID, shipTemplates[i].type + "/" + shipTemplates[i].name));
        }
    }
    private static void LoadFXAssets()
    {
        for (int i = 0; i < miscPrefabTypes.Length; i++)
        {
            // Assigned through the indexer, so each type's entry holds the full prefab array of
            // its folder.
            Assets.miscPrefabs[miscPrefabTypes[i]] = Resources.LoadAll<GameObject>("Prefabs/Misc/" + miscPrefabTypes[i]);
        }
    }
    /// <summary>
    /// Flattens the ship pool manifest into GameData.shipPoolData (ID to scene name) and
    /// shipPoolDataLvl (ID to level index).
    /// </summary>
    private static void LoadShipPoolData()
    {
        GameData.shipPool = Resources.Load<ShipPool>("ShipPool/ShipPool");

        foreach (ShipPool.ShipSubPoolmanifest poolManifest in GameData.shipPool.shipSubPools)
        {
            // Level index within this sub-pool, restarting at 0 for each manifest.
            int lvl = 0;
            foreach (ShipPool.ShipSubPoolmanifest.Level level in poolManifest.levels)
            {
                foreach (ShipPool.ShipSubPoolmanifest.shipScene ship in level.ships)
                {
                    // The first listing of a persistent ID wins. A ship listed at levels[0] of one
                    // manifest and again at levels[2] of another keeps level 0.
                    bool posses = false;
                    for (int i = 0; i < GameData.shipPoolData.Count; i++)
                    {
                        if (GameData.shipPoolData[i].persistentID == ship.persitendID)
                        {
                            posses = true;
                        }
                    }
                    if (!posses)
                    {
                        GameData.shipPoolData.Add(new StringToID(ship.persitendID, ship.sceneName));
                        GameData.shipPoolDataLvl.Add(ship.persitendID, lvl);
                    }
                }
                lvl++;
            }
        }
    }
}
