using System.Collections.Generic;
using System.Reflection;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 5 to 8: event trees read from Assets/StreamingAssets/EventTrees run their parts.
/// </summary>
public class StoryTests : GameTest
{
    public StoryTests()
    {
        GameData.ClearData();
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        GameData.UpdateConditionNameIndexes();
        // The loader scene's LoadAssets runs the trees' waits; its own load is not started here.
        LoadAssets loader = new GameObject("GameLoader").AddComponent<LoadAssets>();
        loader.enabled = false;
        typeof(LoadAssets).GetField("loadAssets", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, loader);
    }

    /// <summary>Reads a tree file the way LoadAssets does and links its parts.</summary>
    static EventTree LoadTree(string file)
    {
        EventTree et = XmlParser.LoadData<EventTree>(GamePath.GetGenericPath(GenericPaths.EventTrees) + file);
        et.LoadConditions();
        GameData.eventTrees.Add(et);
        et.InitEventTree();
        return et;
    }

    /// <summary>Reads a quest file the way LoadAssets.LoadQuests does.</summary>
    static Quest LoadQuest(string file)
    {
        Quest quest = XmlParser.LoadData<Quest>(GamePath.GetGenericPath(GenericPaths.Quests) + file);
        GameData.quests.Add(quest.persistentID, quest);
        foreach (Quest.QuestObjective objective in quest.objectives)
        {
            objective.quest = quest;
            quest.objectiveNames.Add(new StringToID(objective.persistentID, objective.name));
        }
        return quest;
    }

    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static T NotePrefab<T>() where T : Notification
    {
        T note = Ui<T>("note");
        Image body = Ui<Image>("body", note.transform);
        note.rectTransform = (RectTransform)body.transform;
        note.icon = note.backGround = body;
        note.text = body.gameObject.AddComponent<Text>();
        if (note is QuestNotification qn) qn.button = body.gameObject.AddComponent<Button>();
        return note;
    }

    /// <summary>The player's UI with its notification panel, as the player's prefab holds it.</summary>
    static PlayerUIManager PlayerUI()
    {
        new PlayerData().Init();
        PlayerUIManager ui = Ui<PlayerUIManager>("PlayerUI");
        GameObject panel = new GameObject("Notifications");
        panel.SetActive(false);
        panel.transform.SetParent(ui.transform, false);
        Notifications notes = panel.AddComponent<Notifications>();
        notes.uiManager = ui;
        notes.shipModeIcons = new List<Sprite> { null, null, null, null };
        notes.notificationPrefab = NotePrefab<Notification>();
        notes.notificationQuestPrefab = NotePrefab<QuestNotification>();
        panel.SetActive(true);
        return ui;
    }

    /// <summary>The player as InputPlayer holds it, in sector 0; its scripts are not woken.</summary>
    static InputPlayer Player(PlayerUIManager ui)
    {
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        InputPlayer player = new InputPlayer();
        player.character = go.AddComponent<Character>();
        player.playerUIManager = ui;
        ui.inputplayer = player;
        PlayerData.player = player;
        PlayerData.SectorID = 0;
        return player;
    }

    static QuestToggle QuestToggle(Transform parent)
    {
        QuestToggle entry = Ui<QuestToggle>("entry", parent);
        entry.toggle = entry.gameObject.AddComponent<Toggle>();
        entry.statusMark = entry.tracking = entry.gameObject.AddComponent<Image>();
        entry.label = entry.gameObject.AddComponent<Text>();
        entry.removeButton = Ui<Button>("remove", entry.transform);
        return entry;
    }

    static Journal OpenJournal(PlayerUIManager ui)
    {
        Journal journal = Ui<Journal>("Journal", ui.transform);
        journal.gameObject.SetActive(false);
        Transform t = journal.transform;
        journal.quests = Ui<RectTransform>("main", t);
        journal.sideQuests = Ui<RectTransform>("side", t);
        journal.completed = Ui<RectTransform>("done", t);
        journal.objectives = Ui<RectTransform>("objectives", t);
        journal.titel = Ui<Text>("title", t);
        journal.discription = Ui<Text>("text", t);
        journal.objectiveDiscription = Ui<Text>("objective", t);
        journal.toggleGroup = Ui<ToggleGroup>("group", t);
        journal.objectivetoggleGroup = Ui<ToggleGroup>("objectiveGroup", t);
        journal.trackdQuestButton = Ui<Button>("track", t);
        journal.missions = new[] { Ui<Toggle>("Main", t), Ui<Toggle>("Side", t), Ui<Toggle>("Done", t) };
        journal.prefab = Ui<RectTransform>("questPrefab").gameObject;
        QuestToggle(journal.prefab.transform);
        journal.objectivePrefab = QuestToggle(null).gameObject;
        return journal;
    }

    static bool Cond(int id) => GameData.conditions[id].conditionValue;

    [Fact]
    public void StoryTreeRunsSwitchesIfsDelaysAndWaits()
    {
        LoadTree("Story.et");

        GameData.ActivateEventTriggers();

        Assert.False(Cond(500));
        Assert.True(Cond(501));
        Assert.Equal(new[] { false, true, false }, new[] { Cond(502), Cond(503), Cond(504) });
        Assert.Equal("Story/delayed", GameData.conditions[505].condition);
        Host.Run(30);
        Assert.False(Cond(505));
        Host.Run(40);
        Assert.True(Cond(505));

        Assert.Equal(0, GameData.intConditions[500].value);
        GameData.conditions[506].conditionValue = true;
        Host.Run(2);
        Assert.Equal(5, GameData.intConditions[500].value);

        Assert.False(Cond(507));
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnDock);
        Assert.True(Cond(507));
    }

    [Fact]
    public void QuestTreeActivatesAdvancesAndCompletesTheQuest()
    {
        LoadQuest("FirstSteps.q");
        LoadTree("StoryQuest.et");
        PlayerUI();
        GameData.ActivateEventTriggers();

        GameData.conditions[520].conditionValue = true;
        Host.Run(2);
        Quest quest = PlayerData.activeQuests[500];
        Assert.Same(quest, Journal.TrackedQuest);
        Assert.True(quest.objectives[0].isActive);
        Assert.False(GameData.quests[500].objectives[0].isActive);
        QuestNotification note = (QuestNotification)Notifications.instance.GetQuestNotification("newQuest '500'");
        Assert.Equal("New Mission: First Steps", note.text.text);

        GameData.conditions[521].conditionValue = true;
        Host.Run(2);
        Assert.True(quest.objectives[0].completed);
        Assert.True(quest.objectives[1].isActive);
        Assert.Equal(100f, quest.objectives[1].destiantion.destination.x);
        Assert.False(quest.completed);

        GameData.conditions[522].conditionValue = true;
        Host.Run(2);
        Assert.True(quest.completed);
        Assert.Null(Journal.TrackedQuest);
        Assert.Null(quest.objectives[1].destiantion);
    }

    [Fact]
    public void JournalListsTheQuestAndItsNotificationTracksAPath()
    {
        LoadQuest("FirstSteps.q");
        LoadTree("StoryQuest.et");
        PlayerUIManager ui = PlayerUI();
        Player(ui);
        Journal journal = OpenJournal(ui);
        GameData.ActivateEventTriggers();
        GameData.conditions[520].conditionValue = true;
        GameData.conditions[521].conditionValue = true;
        Host.Run(3);
        Quest quest = PlayerData.activeQuests[500];
        Assert.Equal(-1, Journal.trackedObjectiveID);
        Assert.Empty(PlayerData.questDestination.completePath);

        Journal.TrackedQuest = null;
        Notifications.instance.GetQuestNotification("newQuest '500'").GetComponentInChildren<Button>().onClick.Invoke();
        Assert.Same(quest, Journal.TrackedQuest);
        Assert.Equal(1, Journal.trackedObjectiveID);
        Assert.Equal(0, PlayerData.questDestination.completePath[0].sector);

        journal.gameObject.SetActive(true);
        Host.Run(2);
        QuestToggle entry = journal.quests.GetComponentInChildren<QuestToggle>();
        Assert.Equal("First Steps", entry.label.text);
        Assert.True(entry.tracking.enabled);
        Assert.Equal("First Steps", journal.titel.text);
        Assert.Equal("Report back.", journal.objectiveDiscription.text);
        Assert.False(journal.trackdQuestButton.interactable);
    }
}
