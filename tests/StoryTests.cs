using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 5 to 8: event trees read from Assets/StreamingAssets/EventTrees run their parts.
/// </summary>
public class StoryTests : GameTest
{
    /// <summary>
    /// Boots from the start: LoadAssets reads every tree and quest under StreamingAssets; then
    /// GameData.ActivateEventTriggers starts their active parts.
    /// </summary>
    public StoryTests()
    {
        BootScenes.Start();
        Stopwatch clock = Stopwatch.StartNew();
        do Host.Step(); while (!(LoadAssets.instance != null && LoadAssets.Loaded) && clock.Elapsed.TotalSeconds < 60);
        Assert.True(LoadAssets.Loaded);
        // The sounds the game scene gives the loader's AudioController.
        AudioController audio = AudioController.instance;
        audio.notification = audio.gameObject.AddComponent<AudioSource>();
        audio.popup = audio.gameObject.AddComponent<AudioSource>();
        audio.male_1_h = new[] { new AudioClip() };
        // As MainMenu.LoadScene does once the sector scene is in.
        GameData.ActivateEventTriggers();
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
        PlayerUIManager ui = PlayerUIManager.playerUIManager;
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

    /// <summary>The player as InputPlayer holds it, in a sector; its scripts are not woken.</summary>
    static InputPlayer Player(PlayerUIManager ui, int sector = 0)
    {
        GameObject go = new GameObject("Player");
        go.SetActive(false);
        InputPlayer player = new InputPlayer();
        player.playerUIManager = ui;
        go.AddComponent<Character>().CharacterInput = player;
        ui.inputplayer = player;
        PlayerData.player = player;
        PlayerData.SectorID = sector;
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

    static T Screen<T>(string name, PlayerUIManager ui) where T : Component
    {
        T screen = Ui<T>(name, ui.transform);
        screen.gameObject.SetActive(false);
        return screen;
    }

    static global::DialogButton ButtonPrefab()
    {
        global::DialogButton prefab = Ui<global::DialogButton>("DialogButton");
        prefab.button = prefab.gameObject.AddComponent<Button>();
        prefab.ButtonName = prefab.gameObject.AddComponent<Text>();
        prefab.ButtonHotkey = Ui<Text>("hotkey", prefab.transform);
        prefab.typeImage = prefab.gameObject.AddComponent<Image>();
        prefab.sprites = new Sprite[4];
        return prefab;
    }

    /// <summary>The dialog screens of the player's UI, as its prefab holds them.</summary>
    static void DialogScreens(PlayerUIManager ui)
    {
        DialogUI dialog = ui.dialogUI = Screen<DialogUI>("Dialog", ui);
        dialog.dialogText = Ui<Text>("text", dialog.transform);
        dialog.NPCHead = Ui<Image>("head", dialog.transform);
        dialog.NPCName = Ui<Text>("name", dialog.transform);
        dialog.DialogButtonsRect = Ui<RectTransform>("buttons", dialog.transform);
        dialog.DialogButtonPrefab = ButtonPrefab();
        ShipDialogUI ship = ui.shipDialogUI = Screen<ShipDialogUI>("ShipDialog", ui);
        ship.gameObject.SetActive(true);
        ship.dialogText = Ui<Text>("text", ship.transform);
        ship.NPCHead = Ui<Image>("head", ship.transform);
        ship.NPCName = Ui<Text>("name", ship.transform);
        ship.DialogButtonsRect = Ui<RectTransform>("buttons", ship.transform);
        ship.DialogButtonPrefab = dialog.DialogButtonPrefab;
        ship.powerUpWeaponsButton = Ui<Button>("fight", ship.transform);
        ship.threatenButton = Ui<Button>("threaten", ship.transform);
        ship.tradeButton = Ui<Button>("trade", ship.transform);
        PopUpDialogUI popUp = ui.popUpDialogUI = Screen<PopUpDialogUI>("PopUp", ui);
        popUp.rectTransfrom = (RectTransform)popUp.transform;
        popUp.dialogText = Ui<Text>("text", popUp.transform);
        popUp.NPCHead = Ui<Image>("head", popUp.transform);
        popUp.NPCName = Ui<Text>("name", popUp.transform);
        ui.characterUI = Screen<CharacterUI>("Character", ui);
    }

    static string[] Buttons(List<Button> buttons) => buttons.ConvertAll(b => b.GetComponent<Text>().text + (b.interactable ? "" : " (off)")).ToArray();

    static bool Cond(int id) => GameData.conditions[id].conditionValue;

    [Fact]
    public void StoryTreeRunsSwitchesIfsDelaysAndWaits()
    {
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

        Player(PlayerUI()).character.gameObject.SetActive(true);
        GameData.conditions[508].conditionValue = true;
        Host.Run(2);
        Assert.Equal((false, true), (Cond(509), Cond(510)));
    }

    [Fact]
    public void QuestTreeActivatesAdvancesAndCompletesTheQuest()
    {
        PlayerUI();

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
        PlayerUIManager ui = PlayerUI();
        Player(ui);
        Journal journal = OpenJournal(ui);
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

    [Fact]
    public void TalkingToTheNpcMovesTheDialogOnAndPays()
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui);
        DialogScreens(ui);
        NPC npc = new GameObject("Greeter").AddComponent<NPC>();
        npc.gameObject.SetActive(false);
        npc.npcDataObject = GameData.GetNpc(2005);
        npc.voiceType = NPC.VoiceType.No_voice;
        Assert.True(npc.npcDataObject.Intractable);

        npc.Trigger(player);
        Assert.Equal(PlayerUIManager.ActiveUI.DialogUI, ui.currentUI);
        Assert.True(ui.dialogUI.gameObject.activeSelf);
        Assert.Equal("Hello, pilot.", ui.dialogUI.dialogText.text);
        Assert.Equal(npc.npcDataObject.name, ui.dialogUI.NPCName.text);
        Assert.Equal(new[] { "Tell me more", "Bye" }, Buttons(ui.dialogUI.currentButtons));
        Assert.True(Cond(530));
        Assert.False(npc.npcDataObject.Intractable);

        ui.dialogUI.currentButtons[0].onClick.Invoke();
        Assert.Equal("I pay 50 for a hand.", ui.dialogUI.dialogText.text);
        Assert.Equal(new[] { "Take the job", "Pay 500 (off)", "Hand over electronics (off)", "Back" }, Buttons(ui.dialogUI.currentButtons));

        ui.dialogUI.currentButtons[0].onClick.Invoke();
        Assert.Equal(50, PlayerData.Money);
        Assert.Equal(50, GameData.intConditions[1].value);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Assert.False(ui.dialogUI.gameObject.activeSelf);
    }

    static T Npc<T>(int id) where T : NPC
    {
        T npc = new GameObject("Npc" + id).AddComponent<T>();
        npc.npcDataObject = GameData.GetNpc(id);
        npc.voiceType = NPC.VoiceType.No_voice;
        return npc;
    }

    /// <summary>
    /// The walk-through: a player spawned from the prefabs talks to the greeter, whose
    /// answer pays, then opens each screen of its UI through the game's handlers.
    /// </summary>
    [Fact]
    public void SpawnedPlayerTalksToTheGreeterAndOpensEveryScreen()
    {
        PlayerData.SectorID = 1;
        // AI traffic (job 27) is not part of this walk-through.
        FleetManager.Instance.enabled = false;
        PlayerUIManager ui = SpawnPlayer();
        InputPlayer player = PlayerData.player;
        NPC greeter = Npc<NPC>(2005);
        Host.Step();

        greeter.Trigger(player);
        Assert.True(ui.dialogUI.gameObject.activeSelf);
        Assert.Equal("Hello, pilot.", ui.dialogUI.dialogText.text);
        ui.dialogUI.currentButtons[0].onClick.Invoke();
        ui.dialogUI.currentButtons[0].onClick.Invoke();
        Assert.Equal(50, PlayerData.Money);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);

        // The player's ship, built from its design, waits beside the station.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, new Vector3(0, 0, 100), Quaternion.identity, s => player.ownedShip = s));
        for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
        Ship ship = player.ownedShip;

        PlayerData.GiveMoney(1000);
        Npc<NPCShop>(2001).Trigger(player);
        ui.shopUI.inventoryButtons.First(b => b.ID == 101 && b.transform.parent == ui.shopUI.traderContent).toggle.isOn = true;
        ui.shopUI.amountSlider.value = 1;
        ui.shopUI.Buy();
        Assert.Equal(1050 - 495, PlayerData.Money);
        ui.shopUI.CloseShop();
        NPCPartShop parts = Npc<NPCPartShop>(2003);
        Host.Step();
        parts.Trigger(player);
        Assert.Equal(2, ui.partShopUI.traderSubGroup[2].toggles.Find(t => t.id == 1201).amount);
        ui.partShopUI.CloseShop();
        NPCShop utility = Npc<NPCShop>(2002);
        utility.type = ShopType.utility;
        utility.Trigger(player);
        Host.Step();
        Assert.True(ui.utilityShopUI.gameObject.activeSelf);
        ui.utilityShopUI.closeShop();
        JobBoard board = Npc<JobBoard>(2004);
        board.ResetJobs();
        board.Trigger(player);
        Host.Step();
        Assert.Equal(3, ui.jobBoardUI.jobsContent.childCount);
        ui.jobBoardUI.Close();

        ship.shipHealth.hp = ship.shipHealth.maxHP / 2;
        ui.repairUI.currentShip = ship;
        ui.SwitchToUI(PlayerUIManager.ActiveUI.Repair);
        Assert.Equal(((int)(ship.shipHealth.maxHP / 2) / 2).ToString(), ui.repairUI.cost.text);
        var hull = new GameObject("Wreck");
        hull.SetActive(false);
        Ship wreck = hull.AddComponent<Ship>();
        wreck.shipGrid = new ShipGrid { templateID = 1 };
        wreck.keyFragments = 1;
        DeadPilot pilot = new GameObject("Pilot").AddComponent<DeadPilot>();
        pilot.triggerCol = pilot.gameObject.AddComponent<BoxCollider>();
        pilot.Init(wreck);
        pilot.Trigger(player);
        Assert.Equal(PlayerUIManager.ActiveUI.DeadPilotUI, ui.currentUI);
        ui.deadPilotUI.OnClick();
        CockpitObject cockpit = new GameObject("Cockpit").AddComponent<CockpitObject>();
        cockpit.triggerCol = cockpit.gameObject.AddComponent<BoxCollider>();
        cockpit.parentShip = wreck;
        cockpit.TriggerWracked(player);
        Assert.Equal(PlayerUIManager.ActiveUI.hackShipUI, ui.currentUI);
        ui.hackShipUI.OnClose();

        PlayerData.UnlockTemplate(1);
        ui.SwitchToUI(PlayerUIManager.ActiveUI.ShipBuilderUI);
        Host.Step();
        Assert.True(ui.saveLoadShip.templates.templateButtons[0].gameObject.activeSelf);
        ui.saveLoadShip.ship = ship;
        ui.saveLoadShip.SubmitFileName("Mine");
        ui.saveLoadShip.SaveShipAs();
        ui.saveLoadShip.LoadShipPathData();
        Assert.Contains("Mine", ui.saveLoadShip.contentLoadScreen.GetComponentsInChildren<Text>().Select(t => t.text));

        player.SwitchMap(true);
        ui.SwitchToUI(PlayerUIManager.ActiveUI.Starmap);
        Host.Run(2);
        Assert.Equal(3, ui.starmapUI.starInds.Count);
        player.SwitchMap(false);
        ui.OpenMenu(true, 3);
        Host.Step();
        Assert.Equal("Haven", ui.ingameMenu.tabs[3].GetComponentInChildren<LocalMap>().sectorName.text);
        ui.OpenMenu(true, 0);
        SaveUI save = ui.ingameMenu.tabs[0].GetComponentInChildren<SaveUI>();
        save.inputField.text = "Slot";
        save.Save(false);
        for (int i = 0; i < 500 && LoadAssets.somthingIsLoading.Contains("Save"); i++)
        {
            System.Threading.Thread.Sleep(1);
            Host.Step();
        }
        ui.OpenMenu(false);
        ui.OpenMenu(true, 0);
        Assert.Equal("Slot", ui.ingameMenu.tabs[0].GetComponentInChildren<LoadUI>().toggles[0].text.text);
        ui.OpenMenu(false);

        // At the cockpit the ship screen shows; the raider ahead is listed and picked as the target.
        Ship raider = null;
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(new FactionInstance(2), false, "Starter", GenericPaths.PlayerShipData, new Vector3(0, 0, 400), Quaternion.identity, s => raider = s));
        for (int i = 0; i < 600 && raider == null; i++) Host.Step();
        player.SwitchTo(ship);
        Host.Run(90);
        SignatureGraphic target = Assert.Single(ui.shipUI.activeSensorToggles, t => t.id == raider.persistentID);
        target.toggle.isOn = true;
        Host.Run(30);
        Assert.Equal(raider.shipName, ui.shipUI.targetShipLayout.shipName.text);
        ui.SwitchToUI(PlayerUIManager.ActiveUI.InventoryUI);
        Assert.Equal(101, ui.inventoryUI.contentObject.GetComponentInChildren<InventoryButton>().ID);
        Host.Run(10);
        NoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PopUpShowsThenOpensThePilotsDialogOnFootOrInTheShip(bool inShip)
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui);
        DialogScreens(ui);
        if (inShip) ui.SwitchToUI(PlayerUIManager.ActiveUI.ShipUI);

        GameData.conditions[531].conditionValue = true;
        Host.Run(2);
        Assert.True(ui.popUpDialogUI.gameObject.activeSelf);
        Assert.Equal("Your pilot is calling.", ui.popUpDialogUI.dialogText.text);
        Assert.Equal(GameData.GetNpc(2005).name, ui.popUpDialogUI.NPCName.text);

        Host.Run(60);
        Assert.False(ui.popUpDialogUI.gameObject.activeSelf);
        var screen = inShip ? (ui.shipDialogUI.dialogText, ui.shipDialogUI.NPCName, ui.shipDialogUI.currentButtons) : (ui.dialogUI.dialogText, ui.dialogUI.NPCName, ui.dialogUI.currentButtons);
        Assert.Equal("Jax here. Welcome aboard.", screen.Item1.text);
        Assert.Equal(GameData.GetPilot(1).name, screen.Item2.text);
        Assert.Equal(inShip ? InputObject.ShipMode.Coms : InputObject.ShipMode.Default, player.currentMode);

        screen.Item3[0].onClick.Invoke();
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
    }

    [Fact]
    public void WorldTreeGivesUnlocksPaysClosesTheGateMovesTheNpcLocksThePlayerAndFades()
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui);
        NPCScriptableObject npc = GameData.GetNpc(2005);
        Assert.True(GameData.eventTreeTriggerSystem.ContainsKey(2005));

        GameData.conditions[540].conditionValue = true;
        Host.Run(2);
        Assert.Equal(2, PlayerData.AmountOfParts(1101));
        Assert.True(PlayerData.HasTemplate(1));
        Assert.True(PlayerData.GetTempalte(1).build);
        Assert.Equal(120, PlayerData.Money);
        Assert.Equal(GateControll.GateState.Off, GameData.universeData.sectors[1].Gates.Find(g => g.persistentID == 11).GateState);
        Assert.Equal((false, true, new Vector3(2000, 0, 30), 90f), (npc.Active, npc.Intractable, npc.Pos, npc.Rot));
        Assert.False(GameData.eventTreeTriggerSystem.ContainsKey(2005));
        Assert.Equal(new[] { "Safe travels." }, npc.WelcomeMessages);
        Assert.True(player.character.stunded);

        Assert.False(Cond(541));
        Host.Run(62);
        Assert.Equal(1f, ui.amountOfFade);
        Assert.True(Cond(541));
        Assert.False(Cond(542));
        Host.Run(60);
        Assert.True(Cond(542));
        Host.Run(61);
        Assert.Equal(0f, ui.amountOfFade);
    }

    [Fact]
    public void ShipsTreeCreatesFleetsMovesOneAndFiresItsTrigger()
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui, 1);
        GameData.conditions[550].conditionValue = true;
        Host.Run(2);
        EventTree tree = GameData.eventTrees.Find(t => t.name == "Ships");
        CreateFleet escort = (CreateFleet)tree.GetPart(6);
        Assert.Contains(escort.fleet, FleetManager.Instance.fleets);
        Assert.Equal(new Vector3(0, 0, 3000), escort.fleet.currentPosition);
        SpawnInteractableShip drifter = (SpawnInteractableShip)tree.GetPart(7);
        Assert.IsType<InteractableFleet>(drifter.fleet);
        Assert.Equal(new Vector3(0, 0, -3000), drifter.fleet.currentPosition);

        GameData.conditions[552].conditionValue = true;
        Host.Run(2);
        Assert.Equal(new Vector3(1000, 0, 3000), escort.fleet.destination);
        Assert.Equal(0, ((CreateFleet.FleetSaveData)escort.Serialize()).currentDest);

        Trigger area = Object.FindObjectOfType<Trigger>();
        Assert.Equal(new Vector3(0, 0, 20), area.transform.position);
        Assert.True(area.sphereCollider.enabled);
        Assert.False(Cond(553));
        area.OnTriggerEnter(player.character.gameObject.AddComponent<CapsuleCollider>());
        Assert.True(Cond(553));
    }

    [Fact]
    public void PlayerShipTreeSpawnsAHailableShipDamagesThePlayersShipDropsACrateAndEndsTheGame()
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui, 1);
        DialogScreens(ui);
        ui.DeathWindow = Screen<RectTransform>("Death", ui).gameObject;
        ui.fadeText = Ui<Text>("Fade", ui.transform);
        // The player's ship, built from its design as the sector's spawner queues it.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, Vector3.zero, Quaternion.identity, s => player.ownedShip = s));
        for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
        Ship ship = player.ownedShip;
        RoomHealth room = ship.shipGrid.rooms[0].roomHealth;
        ui.SwitchToUI(PlayerUIManager.ActiveUI.ShipUI);

        GameData.conditions[570].conditionValue = true;
        Host.Run(2);
        Assert.Equal((ship.shipHealth.maxHP / 2, room.maxHP / 4, true), (ship.shipHealth.hp, room.hp, room.broken));
        Crate crate = Object.FindObjectOfType<Crate>();
        Assert.Equal((101, new Vector3(0, 0, 60)), (crate.ID, crate.transform.position));
        for (int i = 0; i < 600 && !Cond(571); i++) Host.Step();
        Host.Run(120);
        ShipTarget scout = ship.targets.Find(t => t.ship != null && t.ship.shipName == "Scout");
        Assert.Equal((3, false, true), (scout.ship.faction.factionID, scout.ship.shipHealth.isPlayerShip, scout.canBeHailed));

        // The ship screen's hail button calls the target that the player's sensors list.
        scout.OnHail();
        Assert.Same(scout.ship, ShipDialogUI.hailedShip);
        Assert.Equal("Scout here. State your business.", ui.shipDialogUI.dialogText.text);
        Assert.Equal(InputObject.ShipMode.Coms, player.currentMode);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));

        GameData.conditions[572].conditionValue = true;
        Host.Run(2);
        Assert.True(ship.stunned);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Host.Run(300);
        Assert.Equal(("Lost in the void.", 1f), (ui.fadeText.text, ui.amountOfFade));
        Assert.False(ui.DeathWindow.activeSelf);
        Host.Run(200);
        Assert.True(ui.DeathWindow.activeSelf);
    }

    [Fact]
    public void MapTreeSetsAWaypointAndTogglesEncounters()
    {
        PlayerUIManager ui = PlayerUI();
        InputPlayer player = Player(ui, 1);
        ui.starmapUI = Screen<StarmapUI>("Starmap", ui);
        EncounterController encounters = new GameObject("Encounters").AddComponent<EncounterController>();
        Host.Step();
        encounters.enabled = false;

        GameData.conditions[560].conditionValue = true;
        Host.Run(2);
        Assert.Equal(new[] { 1, 2 }, PlayerData.customDestination.completePath.ConvertAll(p => p.sector));
        Assert.True(encounters.canUpdate);

        GameData.conditions[561].conditionValue = true;
        Host.Run(2);
        Assert.False(encounters.canUpdate);
        Assert.Empty(EncounterController.staticActiveEncounters);
    }

    [Fact]
    public void ObjectiveChangesStartTheQuestAFailStaysAndAllSettledCompletesIt()
    {
        PlayerUI();
        PlayerData.ModifyObjective(Quest.ModifyObjective.Failed, 500, 0);
        Quest quest = PlayerData.activeQuests[500];
        Assert.True(quest.objectives[0].failed);
        Assert.Same(quest, Journal.TrackedQuest);

        PlayerData.ModifyObjective(Quest.ModifyObjective.Complete, 500, 0);
        Assert.False(quest.objectives[0].completed);
        Assert.False(quest.completed);

        PlayerData.ModifyObjective(Quest.ModifyObjective.Complete, 500, 1);
        Assert.True(quest.completed);
        Assert.Null(Journal.TrackedQuest);
        Assert.False(GameData.quests[500].objectives[1].completed);
    }
}

