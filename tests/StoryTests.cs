using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Event trees read from Assets/StreamingAssets/EventTrees run their parts.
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

    /// <summary>The player as the game spawns it, in a sector, with its UI.</summary>
    static InputPlayer Player(int sector = 0)
    {
        new PlayerData().Init();
        PlayerData.SectorID = sector;
        // Patrol traffic stays out of the story: the fleet manager turns it on a frame
        // after loading.
        Host.Step();
        FleetManager.Instance.spawnPatrollShips = false;
        SpawnPlayer();
        // The spawner fades the screen in six seconds after the spawn; the story's own fades come
        // after it.
        Host.Run(340);
        return PlayerData.player;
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

        Player();
        GameData.conditions[508].conditionValue = true;
        Host.Run(2);
        Assert.Equal((false, true), (Cond(509), Cond(510)));
    }

    [Fact]
    public void QuestTreeActivatesAdvancesAndCompletesTheQuest()
    {
        Player();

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
        PlayerUIManager ui = Player().playerUIManager;
        Journal journal = ui.ingameMenu.tabs[4].GetComponent<Journal>();
        // Another mission is tracked when this one comes in, so its notification's button can
        // track it (for the first mission it is off: that one is tracked at once).
        PlayerData.ActivateQuest(1, 1);
        GameData.conditions[520].conditionValue = true;
        GameData.conditions[521].conditionValue = true;
        Host.Run(3);
        Quest quest = PlayerData.activeQuests[500];
        Assert.Same(PlayerData.activeQuests[1], Journal.TrackedQuest);
        Assert.Equal(-1, Journal.trackedObjectiveID);
        Assert.Empty(PlayerData.questDestination.completePath);

        Click(Notifications.instance.GetQuestNotification("newQuest '500'").GetComponentInChildren<Button>());
        Assert.Same(quest, Journal.TrackedQuest);
        Assert.Equal(1, Journal.trackedObjectiveID);
        Assert.Equal(0, PlayerData.questDestination.completePath[0].sector);

        Press("OpenJournal");
        QuestToggle entry = Assert.Single(journal.quests.GetComponentsInChildren<QuestToggle>(), t => t.label.text == "First Steps");
        Assert.True(entry.tracking.enabled);
        Assert.Equal("First Steps", journal.titel.text);
        Assert.Equal("Report back.", journal.objectiveDiscription.text);
        Assert.False(journal.trackdQuestButton.interactable);

        // The other mission is picked and tracked; then this one is picked again and the journal's
        // Track button tracks its next objective and plots its route.
        QuestToggle other = Assert.Single(journal.GetComponentsInChildren<QuestToggle>(), t => t.questID == 1 && t != entry);
        Click(other.toggle);
        Click(journal.trackdQuestButton);
        Assert.Same(PlayerData.activeQuests[1], Journal.TrackedQuest);
        Click(entry.toggle);
        Click(journal.trackdQuestButton);
        Assert.Same(quest, Journal.TrackedQuest);
        Assert.Equal(1, Journal.trackedObjectiveID);
        Assert.Equal(0, PlayerData.questDestination.completePath[0].sector);
    }

    /// <summary>A station NPC of the scene, with its trigger tagged NPC.</summary>
    static T Npc<T>(int id) where T : NPC
    {
        T npc = new GameObject("Npc" + id) { tag = "NPC" }.AddComponent<T>();
        npc.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        npc.npcDataObject = GameData.GetNpc(id);
        npc.voiceType = NPC.VoiceType.No_voice;
        // The scene's serializer leaves a string field empty, not null.
        npc.speech = string.Empty;
        return npc;
    }

    /// <summary>
    /// A walk-through: a player spawned from the prefabs talks to the greeter, whose
    /// answer pays, then opens each screen of its UI through the game's handlers.
    /// </summary>
    [Fact]
    public void SpawnedPlayerTalksToTheGreeterAndOpensEveryScreen()
    {
        InputPlayer player = Player(1);
        PlayerUIManager ui = player.playerUIManager;
        NPC greeter = Npc<NPC>(2005);
        Assert.True(greeter.npcDataObject.Intractable);

        // Coming up to him, the player is seen by the greeter, who greets him in a balloon.
        player.character.transform.position = greeter.npcDataObject.Pos + Vector3.back * 3;
        Host.Run(2);
        Assert.Contains(WorldPopUp.instance.GetComponentsInChildren<Text>(), t => t.text == "Welcome to Haven.");
        UseAt(greeter);
        Assert.Equal(PlayerUIManager.ActiveUI.DialogUI, ui.currentUI);
        Assert.True(ui.dialogUI.gameObject.activeSelf);
        Assert.Equal("Hello, pilot.", ui.dialogUI.dialogText.text);
        Assert.Equal(greeter.npcDataObject.name, ui.dialogUI.NPCName.text);
        Assert.Equal(new[] { "Tell me more", "Bye" }, Buttons(ui.dialogUI.currentButtons));
        Assert.True(Cond(530));
        Assert.False(greeter.npcDataObject.Intractable);
        Click(ui.dialogUI.currentButtons[0]);
        Assert.Equal("I pay 50 for a hand.", ui.dialogUI.dialogText.text);
        Assert.Equal(new[] { "Take the job", "Pay 500 (off)", "Hand over electronics (off)", "Back" }, Buttons(ui.dialogUI.currentButtons));
        Click(ui.dialogUI.currentButtons[0]);
        Assert.Equal(50, PlayerData.Money);
        Assert.Equal(50, GameData.intConditions[1].value);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Assert.False(ui.dialogUI.gameObject.activeSelf);

        // The player's ship, built from its design, waits beside the station.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, new Vector3(0, 0, 100), Quaternion.identity, s => player.ownedShip = s));
        for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
        Ship ship = player.ownedShip;

        PlayerData.GiveMoney(1000);
        UseAt(Npc<NPCShop>(2001));
        Click(ui.shopUI.inventoryButtons.First(b => b.ID == 101 && b.transform.parent == ui.shopUI.traderContent).toggle);
        ui.shopUI.amountSlider.value = 1;
        Click(ui.shopUI.buy);
        Assert.Equal(1050 - 495, PlayerData.Money);
        Click(ui.shopUI, "close");
        NPCPartShop parts = Npc<NPCPartShop>(2003);
        Host.Step();
        UseAt(parts);
        Assert.Equal(2, ui.partShopUI.traderSubGroup[2].toggles.Find(t => t.id == 1201).amount);
        Click(ui.partShopUI, "close");
        NPCShop utility = Npc<NPCShop>(2002);
        utility.type = ShopType.utility;
        UseAt(utility);
        Host.Step();
        Assert.True(ui.utilityShopUI.gameObject.activeSelf);
        Click(ui.utilityShopUI, "close");
        JobBoard board = Npc<JobBoard>(2004);
        board.ResetJobs();
        UseAt(board);
        Host.Step();
        Assert.Equal(3, ui.jobBoardUI.jobsContent.childCount);
        Click(ui.jobBoardUI, "closeButton");
        UseAt(ship.GetComponentInChildren<ContainerClampObject>());
        Assert.Equal(PlayerUIManager.ActiveUI.InventoryUI, ui.currentUI);
        InventoryButton bought = Assert.Single(ui.inventoryUI.GetComponentsInChildren<InventoryButton>(), b => b.ID == 101);
        Assert.Equal("Electronics", bought.title.text);
        Assert.Equal("Quantity: 1", bought.amountText.text);
        // Its row's Eject sends the crate out through the clamp: it leaves the hold and the list.
        Crate crate = ship.containers.SelectMany(c => c.crateInventory).Single(c => c.ID == 101);
        int rows = ui.inventoryUI.GetComponentsInChildren<InventoryButton>().Length;
        Click(bought.eject);
        Host.Step();
        Assert.False(crate.transform.IsChildOf(ship.transform));
        Assert.DoesNotContain(101, ship.containers.SelectMany(c => c.inventory));
        Assert.Equal(rows - 1, ui.inventoryUI.GetComponentsInChildren<InventoryButton>().Length);

        // A pirate Scout is beaten beside the station and stays a wreck with its dead pilots, from
        // the pool the sector scene holds.
        new GameObject("PropPool").AddComponent<PropPool>();
        Ship wreck = null;
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(new FactionInstance(19372), true, "Scout", GenericPaths.AIShipData, new Vector3(0, 0, -100), Quaternion.identity, s => wreck = s));
        for (int i = 0; i < 600 && wreck == null; i++) Host.Step();
        Host.Run(2);
        wreck.canBeWracked = true;
        wreck.wrackChance = 100;
        wreck.shipHealth.ApplyDamage(new Damage(Vector3.zero, 100000, new RaycastHit(), new List<DamageType> { DamageType.Ap }, 0, null));
        Host.Run(2);
        Assert.True(wreck.Wracked);
        UseAt(wreck.shipGrid.rooms[0].roomHealth.deadPilots);
        Assert.Equal(PlayerUIManager.ActiveUI.DeadPilotUI, ui.currentUI);
        Click(ui.deadPilotUI, "lootButton");
        // At the wreck's cockpit, with a hacking chance of 100%, the hack unlocks its template
        // and gives a part.
        GameData.intConditions[14].value = 100;
        CockpitObject cockpit = wreck.GetComponentInChildren<CockpitObject>();
        // The wreck drifts and turns, so a spot half a unit south of the cockpit may lie within
        // reach of the engine beside it, whose trigger then takes the Use; he stands at the
        // cockpit itself, a unit clear of the engine however the wreck has turned.
        Host.Run(60);
        player.character.transform.position = cockpit.transform.position;
        Press("Use");
        Assert.Equal(PlayerUIManager.ActiveUI.hackShipUI, ui.currentUI);
        Click(ui.hackShipUI.hackButton);
        for (int i = 0; i < 6000 && ui.hackShipUI.hack; i++) Host.Step();
        Assert.True(ui.hackShipUI.hackSucces.activeSelf);
        Assert.True(PlayerData.HasTemplate(1));
        // Its reward shows the template and the part the hack gave, whose icons go back on close.
        PartButtonBuilder part = Assert.Single(ui.hackShipUI.reward.GetComponentsInChildren<PartButtonBuilder>());
        TemplateButton template = Assert.Single(ui.hackShipUI.reward.GetComponentsInChildren<TemplateButton>());
        Assert.Equal((1, 1), (PlayerData.AmountOfParts(part.id), template.id));
        Click(ui.hackShipUI, "closeButton");
        Assert.Same(ui.partIconPool.transform, part.transform.parent);
        Assert.Same(ui.partIconPool.transform, template.transform.parent);
        Assert.Equal(PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
        Assert.False(cockpit.triggerCol.enabled);
        Assert.Empty(player.character.shipTriggerObjects);
        // UseAt set the player down on the wreck without boarding it through a portal, so its floor
        // stays off (Ship.ToggleRoof) and the drifting wreck does not carry him: he would fall. He
        // steps back onto the station's deck.
        player.character.transform.position = Vector3.zero;

        // The player walks into the station, which writes its auto save. The map key opens the
        // pause menu's sector map; Dash switches to the star map and back; the menu's Game tab
        // saves the game.
        Station();
        Walk(true);
        Press("OpenMap");
        Assert.Equal("Haven", ui.ingameMenu.tabs[3].GetComponentInChildren<LocalMap>().sectorName.text);
        Press("Dash");
        Assert.Equal(3, ui.starmapUI.starInds.Count);
        Press("Dash");
        Click(ui.ingameMenu, "Tabs/Game");
        Host.Step();
        SaveUI save = ui.ingameMenu.tabs[0].GetComponentInChildren<SaveUI>();
        save.inputField.text = "Slot";
        int money = PlayerData.Money;
        Click(save.transform.parent, "SaveButton");
        AwaitSave();
        Press("Escape");
        Press("Escape");
        LoadUI load = ui.ingameMenu.tabs[0].GetComponentInChildren<LoadUI>();
        Assert.Equal("Slot", load.toggles[0].text.text);
        Press("Escape");

        // At the cockpit the ship screen shows; the raider ahead is listed and picked as the target.
        Ship raider = null;
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(new FactionInstance(19372), false, "Starter", GenericPaths.PlayerShipData, new Vector3(0, 0, 400), Quaternion.identity, s => raider = s));
        for (int i = 0; i < 600 && raider == null; i++) Host.Step();
        UseAt(ship.GetComponentInChildren<CockpitObject>());
        Assert.Same(ship, player.ship);
        Assert.Equal(PlayerUIManager.ActiveUI.ShipUI, ui.currentUI);
        Host.Run(90);
        SignatureGraphic target = Assert.Single(ui.shipUI.activeSensorToggles, t => t.id == raider.persistentID);
        Click(target.toggle);
        Host.Run(30);
        Assert.Equal(raider.shipName, ui.shipUI.targetShipLayout.shipName.text);
        Host.Run(10);

        // Loading from another sector loads the saved sector's scene; the player's UI, its
        // notifications and pop-ups stay.
        PlayerData.SectorID = 0;
        PlayerData.GiveMoney(100);
        Press("Escape");
        Click(load.toggles[0].toggle);
        Click(load.loadButton);
        for (int i = 0; i < 2000 && LoadAssets.somthingIsLoading.Contains("Load"); i++)
        {
            System.Threading.Thread.Sleep(1);
            Host.Step();
        }
        Assert.Equal("1", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(money, PlayerData.Money);
        Assert.Same(ui, PlayerData.player.playerUIManager);
        Assert.True(ui != null && Notifications.instance != null && WorldPopUp.instance != null);
        NoErrors();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PopUpShowsThenOpensThePilotsDialogOnFootOrInTheShip(bool inShip)
    {
        InputPlayer player = Player();
        PlayerUIManager ui = player.playerUIManager;
        if (inShip)
        {
            // The player takes the controls of his ship, built from its design beside the station.
            ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, new Vector3(0, 0, 100), Quaternion.identity, s => player.ownedShip = s));
            for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
            UseAt(player.ownedShip.GetComponentInChildren<CockpitObject>());
            Assert.Equal(PlayerUIManager.ActiveUI.ShipUI, ui.currentUI);
        }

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

        Click(screen.Item3[0]);
        Assert.Equal(inShip ? PlayerUIManager.ActiveUI.ShipUI : PlayerUIManager.ActiveUI.CharacterUI, ui.currentUI);
    }

    [Fact]
    public void WorldTreeGivesUnlocksPaysClosesTheGateMovesTheNpcLocksThePlayerAndFades()
    {
        InputPlayer player = Player();
        PlayerUIManager ui = player.playerUIManager;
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
        InputPlayer player = Player(1);
        PlayerUIManager ui = player.playerUIManager;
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
        InputPlayer player = Player(1);
        PlayerUIManager ui = player.playerUIManager;
        // The player's ship, built from its design as the sector's spawner queues it.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, Vector3.zero, Quaternion.identity, s => player.ownedShip = s));
        for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
        Ship ship = player.ownedShip;
        RoomHealth room = ship.shipGrid.rooms[0].roomHealth;
        player.SwitchTo(ship);

        GameData.conditions[570].conditionValue = true;
        Host.Run(2);
        Assert.Equal((ship.shipHealth.maxHP / 2, room.maxHP / 4, true), (ship.shipHealth.hp, room.hp, room.broken));
        Crate crate = Object.FindObjectOfType<Crate>();
        Assert.Equal((101, new Vector3(0, 0, 60)), (crate.ID, crate.transform.position));
        for (int i = 0; i < 600 && !Cond(571); i++) Host.Step();
        Host.Run(120);
        ShipTarget scout = ship.targets.Find(t => t.ship != null && t.ship.shipName == "Scout");
        Assert.Equal((3, false, true), (scout.ship.faction.factionID, scout.ship.shipHealth.isPlayerShip, scout.canBeHailed));

        // The player picks the scout in his sensors and clicks the ship screen's hail button.
        Click(Assert.Single(ui.shipUI.activeSensorToggles, t => t.label.text == scout.name).toggle);
        Host.Run(30);
        Click(ui.shipUI.targetShipLayout.hailButton);
        Assert.Same(scout.ship, ShipDialogUI.hailedShip);
        Assert.Equal("Scout here. State your business.", ui.shipDialogUI.dialogText.text);
        Assert.Equal(InputObject.ShipMode.Coms, player.currentMode);
        NoErrors();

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
        InputPlayer player = Player(1);
        PlayerUIManager ui = player.playerUIManager;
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
        Player();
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

    // A bounty taken at Haven's job board waits at A1, the one mission square of Haven. The
    // player warps his ship there from the sector map; the fleet's Raiders come out of their pool
    // around him; his missiles, fired at each Raider as it closes in, destroy them, and the job pays.
    [Fact]
    public void ABountyFromTheBoardSpawnsItsRaidersAtItsSquareAndPaysWhenHisMissilesDestroyThem()
    {
        InputPlayer player = Player(1);
        PlayerUIManager ui = player.playerUIManager;
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Carrier", GenericPaths.PlayerShipData, new Vector3(0, 0, 100), Quaternion.identity, s => player.ownedShip = s));
        for (int i = 0; i < 600 && player.ownedShip == null; i++) Host.Step();
        Ship ship = player.ownedShip;
        JobBoard board = Npc<JobBoard>(2004);
        board.ResetJobs();
        UseAt(board);
        Click(ui.jobBoardUI.jobsContent.GetChild(0).GetComponent<Toggle>());
        Click(ui.jobBoardUI.acceptButton);
        Click(ui.jobBoardUI, "closeButton");
        Job job = PlayerData.activeJobs.Single();
        Assert.Equal("A1", job.gridLocation);
        (int money, int parts) = (PlayerData.Money, PlayerData.AmountOfParts(job.partReward));

        // At the helm, the Warp of the sector map's menu (debug mode) takes the ship to A1, 19500
        // units west and north.
        UseAt(ship.GetComponentInChildren<CockpitObject>());
        DebugConsole.debugMode = true;
        Press("OpenMap");
        LocalMap map = ui.ingameMenu.tabs[3].GetComponentInChildren<LocalMap>();
        RightClick(map.mapImage, new Vector2(-585, 585));
        Click(map.mapMenu, "WarpTo");
        Press("OpenMap");
        BountyFleet fleet = job.fleet;
        for (int i = 0; i < 1200 && fleet.ships.Count < fleet.shipStats.Count; i++) Host.Step();
        List<Ship> raiders = fleet.ships.ToList();
        Assert.InRange(raiders.Count, 2, 3);
        Assert.All(raiders, r => Assert.True(r.name == "Raider" && r.faction.factionID == 19372 && Vector3.Distance(r.physicsShip.transform.position, ship.physicsShip.transform.position) < 750));

        // In combat mode he keeps the mouse on the nearest Raider and fires as it closes in from 750
        // to 850 units, so that the missile has dived to its height when they meet. He presses
        // Shield Boost (debug mode) while his shield is below full, else the Raiders may destroy
        // his Carrier first.
        Rewired.Player pad = Rewired.ReInput.players.GetPlayer(0);
        Press("CombatMode");
        Ship target = null;
        for (int i = 0; i < 21600 && !job.completed; i++)
        {
            if (!fleet.ships.Contains(target)) target = fleet.ships.OrderBy(r => Vector3.Distance(r.physicsShip.transform.position, ship.physicsShip.transform.position)).First();
            Vector3 to = ship.physicsShip.transform.position - target.physicsShip.transform.position;
            CameraController.lateMousePos = target.shipGrid.rooms[0].roomHealth.transform.position;
            pad.SetButton("ShipFireAll", Vector3.Dot(target.rigid.velocity, to) > 0 && to.magnitude > 750 && to.magnitude < 850);
            pad.SetButton("ShieldBoost", i % 2 == 0 && ship.shield.hp < ship.shield.currentMaxHP);
            Host.Step();
        }
        pad.SetButton("ShipFireAll", false);
        pad.SetButton("ShieldBoost", false);
        Assert.True(job.completed && fleet.destroy);
        Assert.Equal(money + job.reward, PlayerData.Money);
        Assert.Equal(parts + 1, PlayerData.AmountOfParts(job.partReward));
        Assert.True(PlayerData.HasTemplate(job.templateReward));
        Assert.True(job.quest.objectives[0].completed);
        Assert.Equal((1, 1), (GameData.intConditions[2].value, GameData.intConditions[3].value));
        // Each Raider goes back to its pool once it has exploded, unless it stays as a wreck.
        Host.Run(6 * 60);
        ShipSubPool pool = ShipPool.instance.GetShipSubPool(0, "Raider").shipSubPool;
        Assert.All(raiders, r => Assert.True(r.Wracked || r.transform.parent == pool.transform && !r.gameObject.activeSelf));
        NoErrors();
    }
}

