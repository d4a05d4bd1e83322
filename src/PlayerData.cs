/*
 * Keeps the player's session state in static fields: sector, money, checkpoints, part and
 * ship-template inventories, active quests and jobs, and navigation targets. Init fills the parts
 * inventory with a zero-count entry for each placeable ship object in Assets, and adds a template
 * entry for each ship template, computing room and hull hit points when none are set. Clear
 * returns the statics to defaults but leaves both path finders null, and Init is what creates them
 * again. Money changes copy the balance into GameData.intConditions[1]. Quest methods copy
 * definitions from GameData.quests into activeQuests, set objective flags, unload objective
 * destinations, post notifications and quest-update events, and stop tracking a quest in the
 * journal once it completes.
 */
using System;
using System.Collections.Generic;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A named route made of star IDs plus a destination ID; [Serializable] lets Unity serialize its
/// public fields.
/// </summary>
[Serializable]
public class WaypointStarPath
{
    public string pathName;
    public int destination;
    public int[] starIDs;
    public WaypointStarPath() { }

}
    
public class PlayerData
{
    public static InputPlayer player;
    public static List<WaypointStarPath> WaypointPaths = new List<WaypointStarPath>();
    public static Dictionary<int, Quest> activeQuests = new Dictionary<int, Quest>();
    public static List<Job> activeJobs = new List<Job>();
    /// <summary>
    /// -1 means the sector is not yet known; the SectorID getter then works it out from the active
    /// scene name.
    /// </summary>
    private static int sectorID = -1;
    public static bool isFemale = true;
    public static FactionInstance faction;
    public static Vector3 characterCheckpoint;
    public static float characterCheckpointRot = 0;
    public static Vector3 shipCheckpoint;
    public static float shipCheckpointRot = 0;
    /// <summary>
    /// Private so that the balance changes only through GiveMoney, TakeMoney, ResetMoney and Clear,
    /// which keep GameData.intConditions[1] in step (ResetMoney and Clear do not).
    /// </summary>
    private static int money = 0;
    public static EngineObject.BoostType boostType = EngineObject.BoostType.Normal;

    public static float currentThreat, currentEnemys, currentNeutral, currentFriendlys, currentHazerds;
    public static List<Part> partsInventory = new List<Part>();
    public static List<Template> templatesInventory = new List<Template>();
    public static int selectedHull = 0;
    public static SceneObjectData currentStation;
    public static GlobalPathFinder questDestination;
    public static GlobalPathFinder customDestination;
    public static KeyValuePair<string, Quest> pair;

    /// <summary>
    /// Each new instance replaces the shared static faction with a fresh "Player" faction, because
    /// the field is static.
    /// </summary>
    public PlayerData()
    {
        faction = new FactionInstance("Player");
    }

    /// <summary>
    /// Resets session state to defaults; boostType, selectedHull and pair keep their values, and
    /// faction and both path finders become null until the constructor and Init run again.
    /// </summary>
    public static void Clear()
    {
        player = null;
        activeQuests = new Dictionary<int, Quest>();
        activeJobs = new List<Job>();
        sectorID = -1;
        faction = null;
        isFemale = true;
        characterCheckpoint = Vector3.zero;
        characterCheckpointRot = 0;
        shipCheckpoint = Vector3.zero;
        shipCheckpointRot = 0;
        money = 0;
        currentThreat = 0;
        currentEnemys = 0;
        currentNeutral = 0;
        currentFriendlys = 0;
        currentHazerds = 0;
        currentStation = null;
        questDestination = null;
        customDestination = null;
        partsInventory = new List<Part>();
        templatesInventory = new List<Template>();
        WaypointPaths = new List<WaypointStarPath>();
    }

    public static int SectorID
    {
        get
        {
            // Lazy lookup: a scene named "12" gives 12, which is cached; a non-numeric name makes
            // Convert throw, so -1 is returned without caching, and every later read tries the
            // parse again.
            if (sectorID < 0)
            {
                try
                {
                    sectorID = Convert.ToInt32(SceneManager.GetActiveScene().name);
                }
                catch
                {
                    return -1;
                }
            }
            return sectorID;
        }
        set
        {
            sectorID = value;
            // Reads back through the getter, so a negative value is replaced by the scene-name
            // lookup before it indexes sectors, and the result must be a valid sector index.
            GameData.universeData.sectors[SectorID].Visible = true;
        }
    }

    public static int Money
    {
        get { return money; }
    } 


    /// <summary>
    /// Rebuilds both inventories from Assets, then clears quests and waypoints and creates new path
    /// finders, so earlier counts and unlock flags are lost.
    /// </summary>
    public void Init()
    {
        partsInventory.Clear();
        templatesInventory.Clear();



        foreach (KeyValuePair<ShipPlaceableObjectType, Dictionary<int, ShipObjectPlaceable>> PART in Assets.shipPlacebleObjects)
        {
            foreach (KeyValuePair<int, ShipObjectPlaceable> p in PART.Value)
            {
                // Each placeable object becomes an inventory entry with count 0, so GivePart and
                // TakePart find a slot for any known ID.
                partsInventory.Add(new Part(p.Key, 0));
            }
        }

        foreach (KeyValuePair<int, ShipTemplate> ST in Assets.shipTemplates)
        {
            Template t = new Template(ST.Key);

			// Hit points are computed only when the new Template has no shipStats already.
			if (t.shipStats == null)
			{
				t.shipStats = new Template.ShipHP ();
				for (int i = 0; i < ST.Value.Rooms.Count; i++)
				{
					// Room HP = Rooms[i] × shipTileHp × the shipHP stat for the level derived from
					// the template's tiles; for example 4 × 10 × 1.5 gives 60, which also fills
					// the current HP list.
					t.shipStats.maxHpRooms.Add(ST.Value.Rooms[i] * GameData.shipClasses.shipTileHp * GameData.shipClasses.GetStat((float)GameData.shipClasses.GetShipLevel(ST.Value.tiles), ShipClasses.StatModType.shipHP));
					t.shipStats.hpRooms.Add(t.shipStats.maxHpRooms[i]);
					// Hull HP is the sum over rooms of room HP × shipHullHpMod, cut to an int per
					// room; for example, with mod 0.5, rooms of 60 and 45 add 30 + 22 = 52.
					t.shipStats.maxHpHull += (int)(t.shipStats.maxHpRooms[i] * GameData.shipClasses.shipHullHpMod);
                    t.shipStats.brokenRooms.Add(false);
				}
				t.shipStats.hpHull = t.shipStats.maxHpHull;
			}
            templatesInventory.Add(t);
        }
        activeQuests.Clear();
        WaypointPaths.Clear();
        Journal.TrackedQuest = null;
        questDestination = new GlobalPathFinder();
        customDestination = new GlobalPathFinder();
    }

    public static void UnlockTemplate(int ID)
    {
        // Sets the flag on every entry with this ID; an unknown ID changes nothing.
        for (int inventorySlot = 0; inventorySlot < templatesInventory.Count; inventorySlot++)
        {
            if (templatesInventory[inventorySlot].ID == ID)
            {
                templatesInventory[inventorySlot].unlocked = true;
            }
        }
    }

    public static void ToggleTemplateBuild(int ID,bool value)
    {
        for (int inventorySlot = 0; inventorySlot < templatesInventory.Count; inventorySlot++)
        {
            if (templatesInventory[inventorySlot].ID == ID)
            {
                templatesInventory[inventorySlot].build = value;
            }
        }
    }

    /// <summary>
    /// Returns the first entry with this ID, or null when there is none.
    /// </summary>
    public static Template GetTempalte(int ID)
    {
        for (int inventorySlot = 0; inventorySlot < templatesInventory.Count; inventorySlot++)
        {
            if (templatesInventory[inventorySlot].ID == ID)
            {
                return templatesInventory[inventorySlot];
            }
        }
        return null;
    }

	/// <summary>
	/// True only if some entry with this ID is unlocked; an entry that exists but is locked gives
	/// false.
	/// </summary>
	public static bool HasTemplate(int value)
	{
		for (int inventorySlot = 0; inventorySlot < templatesInventory.Count; inventorySlot++)
		{
			if (templatesInventory[inventorySlot].ID == value)
			{
                if (templatesInventory[inventorySlot].unlocked)
                {
                    return true;
                }
			}
		}
		return false;
	}

    public static void GivePart(int ID, int amount){
		
		
		// The amount is held to 0..100 per call: 250 adds 100 and -5 adds 0. Every matching slot
		// gets it, and an unknown ID is ignored without notice.
		amount = Mathf.Clamp (amount, 0, 100);
		
		for (int inventorySlot = 0; inventorySlot < partsInventory.Count; inventorySlot++) {
			if (partsInventory [inventorySlot].ID == ID) {
				partsInventory [inventorySlot].amount += amount;
			}
		}
	}

	/// <summary>
	/// Only the first slot with this ID is checked: with 3 in stock, asking for 5 returns false and
	/// leaves the stock as it is, and an unknown ID also returns false.
	/// </summary>
	public static bool TakePart(int ID, int amount){
		
		for (int inventorySlot = 0; inventorySlot < partsInventory.Count; inventorySlot++) {
			if (partsInventory [inventorySlot].ID == ID) {
                if (partsInventory[inventorySlot].amount >= amount)
                {
                    // The slot is decremented in place and then held to 0..9999; a negative amount
                    // always passes the check above and so raises the stock, capped at 9999.
                    partsInventory[inventorySlot].amount = Mathf.Clamp(partsInventory[inventorySlot].amount -= amount, 0, 9999);
                    return true;
                }
                return false;
			}
		}
		return false;
	}

    /// <summary>
    /// Returns 0 both for an unknown ID and for a known part with none held.
    /// </summary>
    public static int AmountOfParts(int ID)
    {
        for (int inventorySlot = 0; inventorySlot < partsInventory.Count; inventorySlot++)
        {
            if (partsInventory[inventorySlot].ID == ID)
            {
                return partsInventory[inventorySlot].amount;
            }
        }
        return 0;
    }

    public static void ResetMoney()
    {
        money = 0;
    }

    /// <summary>
    /// No bounds check here: the amount is added as given, and the new balance is copied into
    /// condition 1.
    /// </summary>
    public static void GiveMoney(int amount, bool showNotification = false)
    {
        money += amount;
        GameData.intConditions[1].value = money;
        if (showNotification)
        {
            Notifications.instance.CreateNewNotification("moneygot", null, "Credits: +" + amount, 3f);
        }
    }

    public static void TakeMoney(int amount)
    {
        TakeMoney(amount, false);
    }

    public static void TakeMoney(int amount, bool showNotification)
    {
        // Caps the charge at the balance so this method cannot take money below zero; with 50
        // held, taking 80 takes 50, and the notification reads "Credits: -50".
        if (money < amount)
        {
            amount = money;
        }
        money -= amount;
        GameData.intConditions[1].value = money;
        if (showNotification)
        {
            Notifications.instance.CreateNewNotification("moneyspend", null, "Credits: -" + amount, 3f);
        }
    }

    /// <summary>
    /// Stores the given quest object itself rather than a clone and marks its first objective
    /// active, so the quest needs at least one objective; unlike ActivateQuest it raises no
    /// OnQuestUpdate event.
    /// </summary>
    public static void AddQuest(EventTreeSystem.Quest quest, int id)
    {

        if (!activeQuests.ContainsKey(id))
        {
            quest.objectives[0].isActive = true;
            activeQuests.Add(id, quest);
            if (Journal.TrackedQuest == null)
            {
                Journal.TrackedQuest = quest;
            }
            Notifications.instance.CreateNewNotification("newQuest '" + quest.name + "'", null, "New Mission: " + quest.Name, 10f, quest);
        }
        else
        {
            Debug.LogWarning(quest.name + " already active!");
        }   
    }

    public static void ActivateQuest(int questID, int objectiveID)
    {
        if (!activeQuests.ContainsKey(questID))
        {
            // Cloned so that progress on the player's copy leaves the definition in
            // GameData.quests unchanged; GetObjective must find objectiveID or the next line
            // fails.
            EventTreeSystem.Quest quest = GameData.quests[questID].Clone(); ;
            quest.GetObjective(objectiveID).isActive = true;
            activeQuests.Add(questID, quest);
            if (Journal.TrackedQuest == null)
            {
                Journal.TrackedQuest = quest;
            }
            Notifications.instance.CreateNewNotification("newQuest '" + questID + "'", null, "New Mission: " + quest.Name, 10f, quest);
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnQuestUpdate);
        }
        else
        {
            Debug.LogWarning(questID + " already active!");
            // For an already active quest the request becomes an Active change on that objective;
            // ModifyObjective calls back here only for inactive quests, so the two methods cannot
            // loop.
            ModifyObjective(EventTreeSystem.Quest.ModifyObjective.Active, questID, objectiveID);
        }
    }

    /// <summary>
    /// The player's copy of a quest once it is active, else its definition in GameData.quests.
    /// </summary>
    public static Quest GetQuest(int questID)
    {
        return activeQuests.ContainsKey(questID) ? activeQuests[questID] : GameData.quests[questID];
    }

    /// <summary>
    /// Does nothing for a quest already completed; otherwise it fires the update event and
    /// notification before setting the flag, then runs onQuestComplete and unloads destinations.
    /// </summary>
    public static void CompleteQuest(int questID)
    {
        if (activeQuests.ContainsKey(questID))
        {
            if (!activeQuests[questID].completed)
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnQuestUpdate);
                Notifications.instance.CreateNewNotification("questComplete '" + activeQuests[questID].name + "'", null, "Mission complete: " + activeQuests[questID].Name, 10f);

                activeQuests[questID].completed = true;

                if (activeQuests[questID].onQuestComplete != null)
                {
                    activeQuests[questID].onQuestComplete.Invoke();
                }

                for (int i = 0; i < activeQuests[questID].objectives.Count; i++)
                {
                    // A destination is cleared only when it has an unload callback; one without a
                    // callback stays attached.
                    if (activeQuests[questID].objectives[i].destiantion != null)
                    {
                        if (activeQuests[questID].objectives[i].destiantion.unload != null)
                        {
                            activeQuests[questID].objectives[i].destiantion.unload.Invoke();
                            activeQuests[questID].objectives[i].destiantion = null;
                        }
                    }
                }


                UpdateselectionQuest();
            }

        }
        else
        {
            Debug.LogWarning(questID + " is not active!");
        }
    }

    public static void ModifyObjective(EventTreeSystem.Quest.ModifyObjective type,int questID, int objectiveID)
    {
        // An inactive quest is activated first with this objective, so a Complete on a quest that
        // was never started shows the new-mission and new-objective steps before completing.
        if (!activeQuests.ContainsKey(questID))
        {
            ActivateQuest(questID, objectiveID);
        }

        if (activeQuests.ContainsKey(questID))
        {
            EventTreeSystem.Quest.QuestObjective objective = activeQuests[questID].GetObjective(objectiveID);
            if (objective != null)
            {
                switch (type)
                {
                    case EventTreeSystem.Quest.ModifyObjective.Active:
                    objective.isActive = true;
                        Notifications.instance.CreateNewNotification("nextObjective '" + activeQuests[questID].name + "'", null, "New Objective: " + objective.Name, 10f);
                    break;
                    case EventTreeSystem.Quest.ModifyObjective.Complete:
                        // A failed objective cannot later be completed, and a completed one cannot
                        // fail, in the case below; both still mark the objective active.
                        if (!objective.failed)
                        {
                            objective.isActive = true;
                            objective.completed = true;
                            if (objective.destiantion != null)
                            {
                                if (objective.destiantion.unload != null)
                                {
                                    objective.destiantion.unload.Invoke();
                                    objective.destiantion = null;
                                }
                            }

                            Notifications.instance.CreateNewNotification("objectiveComplete '" + activeQuests[questID].name + "'", null, "Objective complete: " + objective.Name, 10f);

                        }
                    break;
                    case EventTreeSystem.Quest.ModifyObjective.Failed:
                        if (!objective.completed)
                        {
                            objective.isActive = true;
                            objective.failed = true;
                            if (objective.destiantion != null)
                            {
                                if (objective.destiantion.unload != null)
                                {
                                    objective.destiantion.unload.Invoke();
                                    objective.destiantion = null;
                                }
                            }

                            Notifications.instance.CreateNewNotification("objectiveFailed '" + activeQuests[questID].name + "'", null, "Objective failed: " + objective.Name, 10f);
                        }
                    break;
                }

                // The quest counts as done once every objective is completed or failed: complete,
                // failed and active gives false, and a quest with no objectives gives true.
                bool questCompleted = true;

                for (int i = 0; i < activeQuests[questID].objectives.Count; i++)
                {
                    if (questCompleted)
                        questCompleted = (activeQuests[questID].objectives[i].completed || activeQuests[questID].objectives[i].failed);
                }

                // Unlike CompleteQuest, destinations are unloaded here before onQuestComplete
                // runs, and the update event is raised after the tracking check below.
                if (questCompleted && !activeQuests[questID].completed)
                {
                    Notifications.instance.CreateNewNotification("questComplete '" + activeQuests[questID].name + "'", null, "Mission complete: " + activeQuests[questID].Name, 10f);
                    activeQuests[questID].completed = true;

                    for (int i = 0; i < activeQuests[questID].objectives.Count; i++)
                    {
                        if (activeQuests[questID].objectives[i].destiantion != null)
                        {
                            if (activeQuests[questID].objectives[i].destiantion.unload != null)
                            {
                                activeQuests[questID].objectives[i].destiantion.unload.Invoke();
                                activeQuests[questID].objectives[i].destiantion = null;
                            }
                        }
                    }
                    if (activeQuests[questID].onQuestComplete != null)
                    {
                        activeQuests[questID].onQuestComplete.Invoke();
                    }
                }

                UpdateselectionQuest();
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnQuestUpdate);

            }
            else
            {
                // A missing objective only logs a warning: no flags, notifications or events
                // change.
                Debug.LogWarning(activeQuests[questID].name + " no objective with ID: " + objectiveID + " found");
            }
        }
        else
        {
            Debug.LogWarning(questID + " is not active!");
        }
    }


    /// <summary>
    /// Stops tracking a completed tracked quest and clears its path, but picks no new quest to
    /// track; questDestination must exist, which Init makes sure of.
    /// </summary>
    public static void UpdateselectionQuest()
    {
        if (Journal.TrackedQuest != null)
        {
            if (Journal.TrackedQuest.completed)
            {
                Journal.TrackedQuest = null;
                questDestination.Clear();
            }
        }
    }
}
