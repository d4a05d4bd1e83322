using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 1 and 2 through the objects the start creates: the boot scene loads the loader scene,
/// LoadAssets fills the game's data from Assets/, and the main menu starts the open world.
/// </summary>
public class BootTests : GameTest
{
    public BootTests()
    {
        // GamePath's Documents folder must exist, or the settings land outside the temporary home.
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
    }

    /// <summary>Boots from the start until LoadAssets is done; the quest and tree readers run on worker threads.</summary>
    static MainMenu Boot()
    {
        BootScenes.Start();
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
    }

    [Fact]
    public void MainMenuStartsTheOpenWorldOrTheQuickStartAndQuits()
    {
        MainMenu menu = Boot();
        menu.ToggleFemale(false);
        Assert.False(PlayerData.isFemale);
        menu.ToggleFemale(true);
        menu.ToggleTutorial(true);
        menu.LoadOpenWorld();
        Host.Run(300);

        Assert.True(SceneManager.GetSceneByName("1").isLoaded);
        Assert.False(SceneManager.GetSceneByName("Menu").isLoaded);
        Assert.Equal("1", SceneManager.GetActiveScene().name);
        Assert.Equal(1, PlayerData.SectorID);
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/OpenWorldSpawn"));
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/Tutorial"));
        Assert.True(Condition("Scene 1 - OpenWorldSpawn part1/Female"));
        Assert.False(Condition("Scene 1 - Quick Start/QuickStart"));

        menu = Boot();
        menu.LoadQuickStart(true);
        menu.LoadOpenWorld();
        Host.Run(300);
        Assert.True(SceneManager.GetSceneByName("1").isLoaded);
        Assert.True(Condition("Scene 1 - Quick Start/QuickStart"));
        Assert.False(Condition("Scene 1 - OpenWorldSpawn part1/OpenWorldSpawn"));

        menu.Quit();
        Assert.True(Host.QuitRequested);
    }

    [Fact]
    public void SettingsPanelOpensFromTheMenuAndClosingRevertsToTheSavedOptions()
    {
        MainMenu menu = Boot();
        GraphicOptionsMenu graphics = menu.graphicsOptions;
        void Click(string name) => menu.GetComponentsInChildren<Button>(true).First(b => b.name == name).onClick.Invoke();
        // Each click swipes the screens; the outgoing one is hidden when the swipe ends (40 frames).
        Click("Settings");
        Host.Run(60);
        graphics.fps.value = 144;
        graphics.AO.value = 1;
        graphics.save.onClick.Invoke();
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
        void Click(string name, GameObject parent) => parent.GetComponentsInChildren<Button>(true).First(b => b.name == name).onClick.Invoke();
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
