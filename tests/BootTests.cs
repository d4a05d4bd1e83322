using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using EventTreeSystem;
using Xunit;

/// <summary>
/// Boot and the main menu through the objects the start creates: the boot scene loads the loader scene,
/// LoadAssets fills the game's data from Assets/, and the main menu starts the open world; its auto
/// saves hold across a load and a return to the main menu.
/// </summary>
public class BootTests : GameTest
{
    public BootTests()
    {
        // GamePath's Documents folder must exist, or the settings land outside the temporary home.
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
    }

    /// <summary>Boots from the start until LoadAssets is done; the quest and tree readers run on worker threads.</summary>
    static MainMenu Boot(bool start = true)
    {
        if (start) BootScenes.Start();
        Stopwatch clock = Stopwatch.StartNew();
        do Host.Step(); while (!(LoadAssets.instance != null && LoadAssets.Loaded) && clock.Elapsed.TotalSeconds < 60);
        Host.Step();
        Assert.True(LoadAssets.Loaded);
        return MainMenu.instance;
    }

    static bool Condition(string name) => GameData.conditions[StringToID.IDofName(GameData.conditionsNames, name)].conditionValue;

    [Fact]
    public void BootFillsGameDataAndAssetsFromTheFiles()
    {
        MainMenu menu = Boot();

        Assert.True(menu.menu.activeSelf);
        Assert.True(SceneManager.GetSceneByName("GameLoader").isLoaded);
        Assert.Contains(GameData.starNames, s => s.name == "1_Haven");
        Sector haven = GameData.universeData.sectors[1];
        Assert.Single(haven.gateNames, g => g.name == "HavenGate");
        Assert.Contains(haven.stationNames, s => s.name == "HavenStation" && s.persistentID == 20);
        Assert.Contains(GameData.factionNames, f => f.name == "Player" && f.persistentID == 1);
        Assert.Equal(GameData.itemData.items.Count, GameData.itemNames.Count);
        Assert.Contains(GameData.pilots, p => p.pilotName == "Jax");
        Assert.Contains("Scout", GameData.shipNames);

        Assert.Contains(Assets.templatePaths, t => t.name == "Alpha/Scout");
        Assert.StartsWith("<ShipGrid>", Assets.shipTemplates[1].text.text);
        Assert.Equal(8, Assets.shipHullObjects.Count);
        Assert.IsType<CockpitObject>(Assets.GetShipObjectPlaceable(1101));
        Assert.Contains(Assets.partPaths, p => p.name == "Avionics/cockpit");

        Assert.Equal(Directory.GetFiles(GamePath.GetGenericPath(GenericPaths.EventTrees), "*.et").Length, GameData.eventTrees.Count);
        Assert.Equal(Directory.GetFiles(GamePath.GetGenericPath(GenericPaths.Quests), "*.q").Length, GameData.quests.Count);
        Assert.Equal(GameData.quests.Count, GameData.questNames.Count);
        Assert.Same(GameData.quests[1], GameData.quests[1].objectives[0].quest);
        Assert.Contains(GameData.conditionsNames, c => c.name == "Scene 1 - OpenWorldSpawn part1/Tutorial");

        // The loader scene loaded once more: its second LoadAssets goes and the data stays loaded.
        SceneManager.LoadScene("GameLoader", LoadSceneMode.Additive);
        Host.Run(2);
        Assert.Single(Object.FindObjectsOfType<LoadAssets>());
        Assert.True(LoadAssets.Loaded);
    }

    [Fact]
    public void MainMenuStartsTheOpenWorldOrTheQuickStartAndQuits()
    {
        MainMenu menu = Boot();
        // A click on the main menu's control of that name.
        void Choose(string name) => Click(MainMenu.instance.GetComponentsInChildren<Selectable>().First(b => b.name == name));
        Choose("Female");
        Choose("Female");
        Assert.False(PlayerData.isFemale);
        Choose("Female");
        Choose("Tutorial");
        Choose("Play");
        Host.Run(300);

        Assert.True(SceneManager.GetSceneByName("1").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Menu").isLoaded);
        Assert.Equal("1", SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerData.SectorID);
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/OpenWorldSpawn"));
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/Tutorial"));
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/Female"));
        Assert.False(Condition("Scene 1 - Quick Start/QuickStart"));

        // The new game's spawn: stepping from the dock into the station writes AutoSave_1, stepping
        // back aboard moves it to AutoSave_2 and writes a new AutoSave_1.
        string saves = GamePath.GetGenericPath(GenericPaths.Savegame);
        int[] money = { Dock(true), Dock(false) };
        Assert.Equal(new[] { "AutoSave_1.save", "AutoSave_2.save" }, Directory.GetFiles(saves).Select(Path.GetFileName).OrderBy(n => n));
        Assert.Equal(money.Reverse(), new[] { 1, 2 }.Select(i => SaveLoadTests.Read(saves + "AutoSave_" + i + ".save").money));
        // Aboard the Starter through its docking port, a ship not his yet, he takes the cockpit: the
        // ship becomes his and undocks. He docks by flight 25 units from the station, walks the ramp
        // into the station and back aboard, whose auto save now holds the ship; at the cockpit he
        // undocks, docks again, undocks and flies 1,000 units on the throttle: the ship carries him.
        Ship ship = starter;
        Transform character = PlayerData.player.character.transform;
        Assert.Null(PlayerData.currentStation);
        Assert.Same(ship.transform, character.parent);
        Assert.Null(PlayerData.player.ownedShip);
        CockpitObject cockpit = ship.GetComponentInChildren<CockpitObject>();
        UseAt(cockpit);
        Assert.Same(ship, PlayerData.player.ownedShip);
        Assert.False(ship.docked);
        DockByFlight(25);
        Press("Use");
        float hp = PlayerData.player.character.health.hp;
        Dock(true);
        Assert.Equal(hp, PlayerData.player.character.health.hp);
        int aboard = Dock(false);
        Assert.Equal(ship.transform.position, (Vector3)SaveLoadTests.Read(saves + "AutoSave_1.save").shipCheckpoint);
        UseAt(cockpit);
        Assert.False(ship.docked);
        DockByFlight(25);
        Press("DockingMode");
        Assert.False(ship.docked);
        Vector3 start = ship.transform.position;
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Throttle", 1);
        for (int i = 0; i < 1500 && Vector3.Distance(start, ship.transform.position) < 1000; i++) Host.Step();
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Throttle", 0);
        Assert.True(Vector3.Distance(start, ship.transform.position) >= 1000);
        Assert.True(Vector3.Distance(ship.transform.position, character.position) < 5);
        // The pause menu loads AutoSave_1 back.
        PlayerUIManager ui = PlayerData.player.playerUIManager;
        PlayerData.GiveMoney(500);
        Press("Escape");
        LoadUI load = ui.ingameMenu.tabs[0].GetComponentInChildren<LoadUI>();
        Click(load.toggles.Single(t => t.text.text == "AutoSave_1").toggle);
        Click(load.loadButton);
        for (int i = 0; i < 2000 && SaveLoadGame.loading; i++) Step();
        Assert.False(SaveLoadGame.loading);
        Assert.Equal(aboard, PlayerData.Money);
        Assert.True(PlayerData.player.ownedShip != null);
        Assert.Same(PlayerData.player.ownedShip.transform, PlayerData.player.character.transform.parent);

        // The pause menu goes to the main menu, which starts a game again; its spawn's dock, undock
        // and dock again each rotate the saves once. (The player's data is cleared while its
        // objects live out that frame, whose updates log null references; left as the game has it.)
        NoErrors();
        Press("Escape");
        Click(ui.ingameMenu, "Pages/Game/MainMenuButton");
        Host.Run(2);
        int menuFrame = Host.Log.Count;
        Assert.True(ui == null && PlayerData.player == null);
        menu = Boot(false);
        Choose("Quick Start");
        Choose("Play");
        Host.Run(300);
        Assert.True(SceneManager.GetSceneByName("1").isLoaded);
        Assert.True(Condition("Scene 1 - Quick Start/QuickStart"));
        Assert.False(Condition("Scene 1 - OpenWorldSpawn part1/OpenWorldSpawn"));
        // Aboard, he takes the cockpit, docks by flight again where the ship spawned, 10 units out,
        // and walks the ramp into the station.
        money = new[] { Dock(true), Dock(false) };
        UseAt(starter.GetComponentInChildren<CockpitObject>());
        DockByFlight(10);
        Press("Use");
        money = new[] { money[0], money[1], Dock(true) };
        Assert.Equal(money.Reverse(), new[] { 1, 2, 3 }.Select(i => SaveLoadTests.Read(saves + "AutoSave_" + i + ".save").money));
        // A warp from the sector map in the pause menu writes AutoSave_Warp.
        Wire(new GameObject("WarpSequence").AddComponent<WarpSequence>());
        PlayerData.GiveMoney(1);
        Host.Step();
        Press("OpenMap");
        LocalMap map = PlayerData.player.playerUIManager.ingameMenu.tabs[3].GetComponentInChildren<LocalMap>();
        Host.Step();
        map.SetMapID(0);
        // The menu's Warp button shows in debug mode only (the debug console's password).
        DebugConsole.debugMode = true;
        RightClick(map.mapImage, Vector2.zero);
        Click(map.mapMenu, "WarpTo");
        Assert.True(WarpSequence.inWarp);
        AwaitSave();
        DataSaveLoad warped = SaveLoadTests.Read(saves + "AutoSave_Warp.save");
        Assert.True(warped.warpSave && warped.money == PlayerData.Money);
        Assert.DoesNotContain(Host.Log.Skip(menuFrame), l => l.Contains("Exception"));

        // The pause menu quits.
        Press("Escape");
        Click(PlayerData.player.playerUIManager.ingameMenu, "Pages/Game/QuitButton");
        Assert.True(Host.QuitRequested);
    }

    /// <summary>The Starter that the last new game's spawn docked at the station.</summary>
    static Ship starter;

    /// <summary>
    /// A new game's spawn on the station's dock, the Starter spawned docked behind it, not his; then
    /// the player walks through the station's portal ahead (dock) or the ship's docking port behind
    /// (undock) with more money each time, and the auto save it triggers is written. Returns the
    /// money it holds.
    /// </summary>
    static int Dock(bool dock)
    {
        if (PlayerData.player == null)
        {
            // As the scene's own load does, a load entry holds the patrols back until the Starter
            // has docked, so that none spawns across its docking ray.
            LoadAssets.somthingIsLoading.Add("Starter");
            SpawnPlayer();
            // The station's docking port at the deck's edge behind the player, its doorway in his
            // path; the Starter spawns docked to it, its own port 10 units away.
            Transform port = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Placeable/Avionics/DockingPort"), Station()).transform;
            port.position = new Vector3(1.5f, 0, -18);
            port.eulerAngles = new Vector3(0, 180, 0);
            var spawn = new GameObject("ShipSpawn").AddComponent<SpawnShip>();
            spawn.transform.position = new Vector3(-1.5f, 0, -34);
            spawn.transform.eulerAngles = new Vector3(0, 90, 0);
            spawn.dockWithHanger = true;
            spawn.shipNames = new[] { "Starter" };
            spawn.templateID = 1;
            spawn.faction = PlayerData.faction;
            for (int i = 0; i < 3000 && !(spawn.ship != null && spawn.ship.docked); i++) Host.Step();
            LoadAssets.somthingIsLoading.Remove("Starter");
            starter = spawn.ship;
        }
        PlayerData.GiveMoney(1);
        // He steps across to the doorways' line (Rewired's Horizontal axis), then walks.
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetAxis("Horizontal", 1);
        for (int i = 0; i < 300 && PlayerData.player.character.transform.position.x < 0; i++) Host.Step();
        rewired.SetAxis("Horizontal", 0);
        Walk(dock);
        Assert.Equal(dock, PlayerData.currentStation != null);
        return PlayerData.Money;
    }

    /// <summary>
    /// At the cockpit of his undocked Starter, the player strafes until its docking port is distance
    /// from the station's, and docks by DockingMode: the ship aligns, its ramp runs out and both
    /// doors open.
    /// </summary>
    static void DockByFlight(float distance)
    {
        DockingPortObject port = starter.GetComponentInChildren<DockingPortObject>(), station = port.targetDockingPort;
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetAxis("Strafe", 1);
        for (int i = 0; i < 600 && Vector3.Distance(port.transform.position, station.transform.position) < distance; i++) Host.Step();
        rewired.SetAxis("Strafe", 0);
        Press("DockingMode");
        for (int i = 0; i < 1500 && !(port.door.isOpen && station.door.isOpen); i++) Host.Step();
        Assert.True(starter.docked && port.door.isOpen && station.door.isOpen);
        Assert.InRange(port.distance, distance, distance + 3);
        // Use's 1 s cooldown from taking the cockpit passes.
        Host.Run(60);
    }

    [Fact]
    public void SettingsPanelOpensFromTheMenuAndClosingRevertsToTheSavedOptions()
    {
        MainMenu menu = Boot();
        GraphicOptionsMenu graphics = menu.graphicsOptions;
        void Click(string name) => GameTest.Click(menu.GetComponentsInChildren<Button>().First(b => b.name == name));
        // Each click swipes the screens; the outgoing one is hidden when the swipe ends (40 frames).
        Click("Settings");
        Host.Run(60);
        graphics.fps.value = 144;
        graphics.AO.value = 1;
        GameTest.Click(graphics.save);
        graphics.fps.value = 30;
        Click("Back");
        Host.Run(60);
        Click("Settings");
        Host.Run(60);

        Assert.Equal(144, GraphicOptionsMenu.options.fps);
        Assert.Equal("144", graphics.fpsText.text);
        Assert.Equal(GraphicOptions.AOSettings.Low, GraphicOptionsMenu.options.aoSettings);
        Assert.False(graphics.save.interactable);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
    }

    [Fact]
    public void MenuSwipesToTheCreditsWhichScrollAndBackAndOpensLinks()
    {
        MainMenu menu = Boot();
        MenuMask swipe = menu.GetComponent<MenuMask>();
        GameObject main = swipe._0_mainScreens[0], credits = swipe._4_subCreditsScreens[0];
        void Click(string name, GameObject parent) => GameTest.Click(parent.GetComponentsInChildren<Button>().First(b => b.name == name));
        Click("Credits", menu.menu);
        Host.Step();
        Assert.True(swipe.menuClickThroughShield.activeSelf);
        Assert.True(main.activeSelf && credits.activeSelf);
        Assert.False(MenuMask.transitionComplete);

        Host.Run(59);
        Assert.True(MenuMask.transitionComplete);
        Assert.False(main.activeSelf);
        Assert.Same(menu.transform, main.transform.parent);
        Assert.True(credits.activeSelf);
        Assert.False(swipe.menuClickThroughShield.activeSelf);
        Assert.Equal(0, swipe.mask2.transform.position.x, 3);
        // Shown for 60 frames of 1/60 s: 1 of 20 seconds from -500 to 1500.
        Assert.Equal(-400, credits.GetComponent<CreditsScroll>().content.anchoredPosition.y, 2);

        Click("Back", credits);
        Host.Run(60);
        Assert.True(main.activeSelf);
        Assert.False(credits.activeSelf);
        Assert.Same(menu.transform, credits.transform.parent);
        Assert.Equal(0, swipe.mask1.transform.position.x, 3);

        Click("Discord", menu.menu);
        Assert.Equal("https://discord.gg/example", Application.lastOpenedURL);
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
    }
}
