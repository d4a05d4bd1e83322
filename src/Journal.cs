/*
 * Runs the quest journal screen. Each frame it grows a reusable pool of quest rows to match
 * PlayerData.activeQuests, files each row under the completed, main or side list, and fills the
 * detail panel and objective rows for the selected quest. Rows are hidden and reused rather than
 * destroyed. Checking a quest row resets the objective rows, and checking an objective row
 * re-routes the quest destination when the selected quest is the tracked one. The tracked quest
 * and tracked objective are static, so other UI such as LocalMap reads them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using EventTreeSystem;

public class Journal : MonoBehaviour {
    public Transform quests;
    public Transform objectives;
    public Text objectiveDiscription;

    public Text titel;
    public Text discription;

    public Transform completed;
    public Transform sideQuests;

    public GameObject prefab;
    public GameObject objectivePrefab;

    public ToggleGroup toggleGroup;
    public ToggleGroup objectivetoggleGroup;
    public Quest selectedQuest;
    static Quest trackedQuest;

    public Toggle[] missions;

    public static Journal instance;
    /// <summary>
    /// -1 means no objective is tracked; otherwise this holds an objective's persistentID, which is
    /// matched by ID rather than by list index.
    /// </summary>
    public static int trackedObjectiveID;

    /// <summary>
    /// Pooled rows: questToggles[i] is bound to the i-th entry enumerated from activeQuests, and
    /// objectiveToggles[i] to selectedQuest.objectives[i].
    /// </summary>
    private List<QuestToggle> questToggles = new List<QuestToggle>();
    private List<QuestToggle> objectiveToggles = new List<QuestToggle>();
    /// <summary>
    /// Row index last taken as the selection. Automatic selection sets it to -1, so on the next
    /// frame that checked row counts as new, becomes selectedQuest and clears the objective rows.
    /// </summary>
    private int lastSelection = 10;

    public Button trackdQuestButton;

    /// <summary>
    /// Setting a quest resets trackedObjectiveID. For a non-null quest it also clears the quest
    /// destination and routes to the first objective whose cantTrack() is true. If none qualifies,
    /// the destination stays cleared; setting null leaves the destination untouched.
    /// </summary>
    public static Quest TrackedQuest {
        get {
            return trackedQuest;
        }
        set {
            trackedQuest = value;
            trackedObjectiveID = -1;
            if(trackedQuest != null) {
                PlayerData.questDestination.Clear();
                for(int i = 0; i < trackedQuest.objectives.Count; i++) {
                    if(trackedQuest.objectives[i].cantTrack()) {
                        trackedObjectiveID = trackedQuest.objectives[i].persistentID;
                        PlayerData.questDestination.GetPath(trackedQuest.objectives[i].destiantion, PlayerData.SectorID, PlayerData.player.character);
                        break;
                    }
                }
            }
        }
    }

    void Start() {

    }

    /// <summary>
    /// Hides and unchecks every pooled row; the next Update shows again those that still have a
    /// quest or an active objective.
    /// </summary>
    public void OnEnable() {
        instance = this;
        ResetObjectiveToggles();
        ResetQuestToggles();
    }

    /// <summary>
    /// Runs when a quest row changes. On true it unchecks every objective row, then re-checks the
    /// row of the tracked objective if the selected quest has it and a row exists for it.
    /// </summary>
    public void ResetToggles(bool value) {
        if (value) {
            for (int i = 0; i < objectiveToggles.Count; i++) {
                objectiveToggles[i].toggle.isOn = false;
            }
            if (selectedQuest != null) {
                for (int i = 0; i < selectedQuest.objectives.Count; i++) {
                    if (selectedQuest.objectives[i].persistentID == trackedObjectiveID && i < objectiveToggles.Count) {
                        objectiveToggles[i].toggle.isOn = true;
                    }
                }
            }
        }
    }

    void Update() {

        // Stays true only when no mission tab is on, in which case tab 0 is turned back on.
        bool anyToggleOn = true;
        for (int i = 0; i < missions.Length; i++) {
            if (missions[i].isOn) {
                anyToggleOn = false;
                break;
            }
        }

        if (anyToggleOn) {
            missions[0].isOn = true;
        }

        // Quests are updated first, so selectedQuest is settled before its objectives are drawn.
        UpdateQuests();
        UpdateObjectives();

        trackdQuestButton.interactable = selectedQuest != null && TrackedQuest != selectedQuest;
    }

    /// <summary>
    /// The setter picks the first trackable objective; growing the objective pool first lets
    /// ResetToggles check that objective's row.
    /// </summary>
    public void TrackCurrentSelection() {
        TrackedQuest = selectedQuest;
        CheckObjectiveButtonCount();
        ResetToggles(true);
    }

    /// <summary>
    /// Adds rows until there is one per active quest and never removes any; UpdateQuests hides the
    /// surplus. The QuestToggle sits under a parent object, and that parent is what gets moved and
    /// shown.
    /// </summary>
    public void CheckQuestButtonCount() {
        while (questToggles.Count < PlayerData.activeQuests.Keys.Count) {

            QuestToggle newToggle = Instantiate(prefab).GetComponentInChildren<QuestToggle>();
            newToggle.toggle.transform.parent.SetParent(quests, false);
            newToggle.toggle.group = toggleGroup;

            newToggle.toggle.onValueChanged.AddListener((bool value) => {
                ResetToggles(newToggle.toggle.isOn);
            });

            questToggles.Add(newToggle);
        }
    }

    /// <summary>
    /// Here the QuestToggle is on the prefab root. Without a selected quest, nothing is added.
    /// </summary>
    public void CheckObjectiveButtonCount() {
        if (selectedQuest == null) return;
        while (objectiveToggles.Count < selectedQuest.objectives.Count) {

            QuestToggle newToggle = Instantiate(objectivePrefab).GetComponent<QuestToggle>();
            newToggle.transform.SetParent(objectives, false);
            newToggle.toggle.group = objectivetoggleGroup;

            newToggle.toggle.onValueChanged.AddListener((bool value) => {
                TrackObjective(newToggle.toggle.isOn);
            });
            objectiveToggles.Add(newToggle);
        }
    }

    public void ResetQuestToggles() {
        for (int i = 0; i < questToggles.Count; i++) {
            questToggles[i].toggle.transform.parent.gameObject.SetActive(false);
            questToggles[i].toggle.isOn = false;
        }
    }

    public void ResetObjectiveToggles() {
        for (int i = 0; i < objectiveToggles.Count; i++) {
            objectiveToggles[i].gameObject.SetActive(false);
            objectiveToggles[i].toggle.isOn = false;
        }
    }

    /// <summary>
    /// Row i is bound to the i-th entry of activeQuests (the counter quest always equals i), so
    /// that collection must enumerate in the same order every frame for a row to keep its quest.
    /// </summary>
    public void UpdateQuests() {

        CheckQuestButtonCount();
        int quest = 0;
        for (int i = 0; i < PlayerData.activeQuests.Count; i++) {
            KeyValuePair<int, Quest> currentSelection = PlayerData.activeQuests.ElementAt(i);
            // Example: lastSelection is 0 and the user checks row 2, so selectedQuest becomes that
            // quest, lastSelection becomes 2 and the objective rows are unchecked. On later frames
            // row 2 matches and nothing resets.
            if (questToggles[quest].toggle.isOn && (lastSelection != quest || selectedQuest != currentSelection.Value)) {
                selectedQuest = currentSelection.Value;
                lastSelection = quest;
                for (int ii = 0; ii < objectiveToggles.Count; ii++) {
                    objectiveToggles[ii].toggle.isOn = false;
                }
            }

            if (!questToggles[i].toggle.transform.parent.gameObject.activeSelf) {
                questToggles[i].toggle.transform.parent.gameObject.SetActive(true);
            }
            // The persistentID lets the automatic selection below find the tracked quest's row.
            questToggles[quest].questID = currentSelection.Value.persistentID;

            if (currentSelection.Value.isBounty && !questToggles[quest].removeButton.gameObject.activeSelf) {
                questToggles[quest].removeButton.gameObject.SetActive(true);
            } else if (!currentSelection.Value.isBounty && questToggles[quest].removeButton.gameObject.activeSelf) {
                questToggles[quest].removeButton.gameObject.SetActive(false);
            }

            questToggles[quest].tracking.enabled = TrackedQuest == currentSelection.Value;
            questToggles[quest].tracking.color = GameData.uiColor.WaypointMission;

            // Unranked quests show only the name and keep whatever label color the row already
            // had.
            if (currentSelection.Value.rank >= 0) {
                questToggles[quest].label.text = "[R: " + currentSelection.Value.rank + "] " + currentSelection.Value.Name;
                // The label is colored Hard when the quest rank is more than 2 above
                // intConditions[-3], medium when it is 1 or 2 above.
                if((GameData.intConditions[-3].value+2) < currentSelection.Value.rank) {
                    // Example with intConditions[-3] at 3: rank 6 is Hard, rank 4 or 5 is medium,
                    // rank 3 or less is normal.
                    questToggles[quest].label.color = GameData.uiColor.Hard;
                } else if(GameData.intConditions[-3].value < currentSelection.Value.rank) {
                    questToggles[quest].label.color = GameData.uiColor.medium;
                } else {
                    questToggles[quest].label.color = GameData.uiColor.normal;
                }
            } else {
                questToggles[quest].label.text = currentSelection.Value.Name;
            }

            // A row is unchecked when the tab for its list is off (2 completed, 0 main, 1 side),
            // so the selection is dropped while another list is viewed. Completed takes precedence
            // over main.
            if (currentSelection.Value.completed) {
                if (!missions[2].isOn) {
                    questToggles[quest].toggle.isOn = false;
                }
                questToggles[quest].toggle.transform.parent.SetParent(completed.transform, false);
            } else if (currentSelection.Value.isMainQuest) {
                if (!missions[0].isOn) {
                    questToggles[quest].toggle.isOn = false;
                }
                questToggles[quest].toggle.transform.parent.SetParent(quests.transform, false);
            } else {
                if (!missions[1].isOn) {
                    questToggles[quest].toggle.isOn = false;
                }
                questToggles[quest].toggle.transform.parent.SetParent(sideQuests.transform, false);
            }

            quest++;
        }

        // Surplus rows beyond the quest count are hidden and unchecked.
        for (int i = PlayerData.activeQuests.Count; i < questToggles.Count; i++) {
            if (questToggles[i].toggle.transform.parent.gameObject.activeSelf) {
                questToggles[i].toggle.transform.parent.gameObject.SetActive(false);
                questToggles[i].toggle.isOn = false;
            }
        }

        // With nothing checked, pick the tracked quest's row; with no tracked quest, pick the
        // first incomplete main quest, then the first incomplete side quest. A tracked quest with
        // no matching row picks nothing. Each pick returns at once, so only one row is checked.
        if (!toggleGroup.AnyTogglesOn() && questToggles.Count > 0) {
            if (trackedQuest != null) {
                for (int i = 0; i < questToggles.Count; i++) {
                    if (questToggles[i].questID == trackedQuest.persistentID) {
                        questToggles[i].toggle.isOn = true;
                        lastSelection = -1;
                        return;
                    }
                }
            } else {

                for (int i = 0; i < PlayerData.activeQuests.Count; i++) {
                    KeyValuePair<int, Quest> currentSelection = PlayerData.activeQuests.ElementAt(i);
                    if (!currentSelection.Value.completed && currentSelection.Value.isMainQuest) {
                        questToggles[i].toggle.isOn = true;
                        lastSelection = -1;
                        return;
                    }
                }

                for (int i = 0; i < PlayerData.activeQuests.Count; i++) {
                    KeyValuePair<int, Quest> currentSelection = PlayerData.activeQuests.ElementAt(i);
                    if (!currentSelection.Value.completed && !currentSelection.Value.isMainQuest) {
                        questToggles[i].toggle.isOn = true;
                        lastSelection = -1;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// With no objective row checked, the fallback order is the tracked objective, then the first
    /// active objective that is neither completed nor failed, then row 0. Only active objectives
    /// get a visible row, and the objective description comes from the visible checked row.
    /// </summary>
    public void UpdateObjectives() {
        if (selectedQuest != null) {
            titel.text = selectedQuest.Name;
            if (selectedQuest.rank >= 0) {
                // For example, rank 2 gives Rank 2 Mission, a blank line, then the description.
                discription.text = "Rank " + selectedQuest.rank + " Mission\n\n";
                discription.text += selectedQuest.Discription;
            }
            else {
                discription.text = selectedQuest.Discription;
            }
            CheckObjectiveButtonCount();
            if (!objectivetoggleGroup.AnyTogglesOn()) {
                for (int i = 0; i < selectedQuest.objectives.Count; i++) {
                    if (selectedQuest.objectives[i].persistentID == trackedObjectiveID && i < objectiveToggles.Count) {
                        objectiveToggles[i].toggle.isOn = true;
                    }
                }
                if (!objectivetoggleGroup.AnyTogglesOn()) {
                    for (int i = 0; i < selectedQuest.objectives.Count; i++) {
                        if (selectedQuest.objectives[i].isActive && i < objectiveToggles.Count) {
                            if(!selectedQuest.objectives[i].completed && !selectedQuest.objectives[i].failed) {
                                objectiveToggles[i].toggle.isOn = true;
                                break;
                            }
                        }
                    }
                }

                if (!objectivetoggleGroup.AnyTogglesOn() && objectiveToggles.Count > 0) {
                    objectiveToggles[0].toggle.isOn = true;
                }
            }
            for (int ii = 0; ii < objectiveToggles.Count; ii++) {
                if (ii < selectedQuest.objectives.Count && selectedQuest.objectives[ii].isActive) {
                    if (objectiveToggles[ii].toggle.isOn) {
                        objectiveDiscription.text = selectedQuest.objectives[ii].Discription;
                    }
                    objectiveToggles[ii].gameObject.SetActive(true);
                    objectiveToggles[ii].UpdateStatus(selectedQuest.objectives[ii].completed, selectedQuest.objectives[ii].failed);
                    objectiveToggles[ii].label.text = selectedQuest.objectives[ii].Name;
                    // Tracking icons show only on trackable objectives of the tracked quest, and
                    // only the checked row uses the active waypoint color.
                    if (TrackedQuest == selectedQuest && selectedQuest.objectives[ii].cantTrack()) {
                        objectiveToggles[ii].tracking.enabled = true;
                        if (objectiveToggles[ii].toggle.isOn) {
                            objectiveToggles[ii].tracking.color = GameData.uiColor.WaypointMission;
                        } else {
                            objectiveToggles[ii].tracking.color = GameData.uiColor.WaypointMissionNotTracking;
                        }
                    } else {
                        objectiveToggles[ii].tracking.enabled = false;
                    }
                } else {
                    objectiveToggles[ii].gameObject.SetActive(false);
                }
            }
        } else {
            for (int i = 0; i < objectiveToggles.Count; i++) {
                objectiveToggles[i].gameObject.SetActive(false);
            }
            objectiveDiscription.text = string.Empty;
            titel.text = string.Empty;
            discription.text = string.Empty;
        }
    }

    /// <summary>
    /// Acts only on true and only when the selected quest is the tracked one. The checked objective
    /// becomes the destination if its cantTrack() is true; otherwise tracking is cleared. The pools
    /// are grown first so objectiveToggles[i] is in range.
    /// </summary>
    public void TrackObjective(bool value) {
        if (value) {
            CheckQuestButtonCount();
            CheckObjectiveButtonCount();

            for (int i = 0; i < selectedQuest.objectives.Count; i++) {
                if (objectiveToggles[i].toggle.isOn && selectedQuest == TrackedQuest) {
                    if (selectedQuest.objectives[i].cantTrack()) {
                        trackedObjectiveID = selectedQuest.objectives[i].persistentID;
                        PlayerData.questDestination.GetPath(selectedQuest.objectives[i].destiantion, PlayerData.SectorID, PlayerData.player.character);
                    } else {
                        trackedObjectiveID = -1;
                        PlayerData.questDestination.Clear();
                    }
                }
            }
        }
    }
}
