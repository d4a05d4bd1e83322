using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Jobs 24 to 29 on Assets/Resources/UniverseData (Outskirts 0 - Haven 1 - Frontier 2, one gate
/// each way, two transport lanes in Haven) and FactionManager (Player 1, Pirates 2, Traders 3).
/// </summary>
public class UniverseTests : GameTest
{
    public UniverseTests()
    {
        // The data steps of LoadAssets.LoadData that these jobs read.
        GameData.ClearData();
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        for (int i = 0; i < GameData.universeData.sectors.Count; i++)
        {
            GameData.universeData.sectors[i].sectorGrid.ResetBlocked();
        }
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        GameData.UpdateNameIndexes();
        Sensors.allShipsInScene.Clear();
        new PlayerData();
    }

    /// <summary>The player as the character spawner leaves it: a Character with an InputPlayer, started.</summary>
    static InputPlayer Player(Vector3 pos, int sector)
    {
        var body = new GameObject("Player");
        body.SetActive(false);
        body.transform.position = pos;
        var input = new InputPlayer { character = body.AddComponent<Character>() };
        input.Start();
        PlayerData.SectorID = sector;
        return input;
    }

    static T Ui<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    static Material Mat() => (Material)System.Activator.CreateInstance(typeof(Material), true);

    /// <summary>The star map scene objects: the map root with StarSystem, and the player's StarmapUI.</summary>
    static StarmapUI StarMap()
    {
        var root = new GameObject("StarMap");
        root.SetActive(false);
        var system = root.AddComponent<StarSystem>();
        system.map = root;
        system.starSystemParent = new GameObject("Stars").transform;
        system.starSystemParent.SetParent(root.transform);
        system.starPrefab = new GameObject("Star");
        system.starPrefab.SetActive(false);
        system.starPrefab.AddComponent<LineRenderer>();
        system.starmapCamera = new GameObject("StarmapCamera").AddComponent<Starmap_Camera>();
        system.starmapCamera.gameObject.AddComponent<Camera>();
        system.starmapCamera.starSystem = system;
        root.SetActive(true);

        var ui = Ui<StarmapUI>("StarmapUI");
        ui.gameObject.SetActive(false);
        var ind = Ui<StarMapIndicator>("StarInd");
        ind.gameObject.SetActive(false);
        ind.starMapButton = ind.gameObject.AddComponent<StarmapButton>();
        ind.nameText = Ui<Text>("Name", ind.transform);
        ind.icons.Add(Ui<Image>("Station", ind.transform));
        ui.starInd = ind.gameObject;
        var info = Ui<FleetInfoUI>("FleetInfo");
        info.gameObject.SetActive(false);
        info.fleetName = Ui<Text>("Title", info.transform);
        info.prefab = new GameObject("Row", typeof(RectTransform));
        Ui<Text>("Text", info.prefab.transform);
        Ui<Image>("Icon", info.prefab.transform);
        ui.prefab = info.gameObject;
        ui.content = Ui<RectTransform>("Content", ui.transform);
        ui.starIndicators = Ui<RectTransform>("Indicators", ui.transform);
        ui.subMenu = Ui<RectTransform>("SubMenu", ui.transform);
        ui.playerPosInd = Ui<RectTransform>("PlayerPos", ui.transform);
        ui.playerPosStarNameText = Ui<Text>("PlayerStar", ui.transform);
        ui.starNameText = Ui<Text>("StarName", ui.transform);
        ui.discription = Ui<Text>("Description", ui.transform);
        ui.localMapObject = new GameObject("LocalMap");
        ui.lineRenMat = Mat();
        ui.gameObject.SetActive(true);
        Host.Step();
        return ui;
    }

    static void Click(StarmapUI ui, int star, PointerEventData.InputButton button)
    {
        ui.starInds[star].starMapButton.OnPointerClick(new PointerEventData(null) { button = button });
    }

    // ---------------------------------------------------------------- 24 star map and routes

    [Fact]
    public void StarMapShowsSectorsAndPlansARouteThroughTheMiddleSector()
    {
        var player = Player(new Vector3(0, 0, 0), 0);
        var ui = StarMap();
        Assert.False(StarSystem.starsystem.map.activeSelf);

        player.SwitchMap(true);
        Host.Run(2);
        Assert.Equal(3, ui.starInds.Count);
        Assert.Equal(new Vector3(2, 0, 0), StarSystem.starsystem.starSystemParent.GetChild(2).position);
        // Haven draws one segment per gate: to Outskirts and to Frontier.
        LineRenderer haven = GameData.universeData.sectors[1].lineRender;
        Assert.Equal(4, haven.positionCount);

        Click(ui, 1, PointerEventData.InputButton.Left);
        Assert.Equal("Haven", ui.starNameText.text);
        Assert.Equal(" HavenStation", ui.fleetInfos[0].infos[0].text.text);
        Assert.True(ui.fleetInfos[0].infos[0].root.activeSelf);
        Click(ui, 2, PointerEventData.InputButton.Left);
        Assert.False(ui.fleetInfos[0].infos[0].root.activeSelf);

        Click(ui, 2, PointerEventData.InputButton.Right);
        Assert.True(ui.subMenu.gameObject.activeSelf);
        ui.setWaypoint();
        Host.Run(3);

        List<GlobalPathFinder.Path> route = PlayerData.customDestination.completePath;
        Assert.Equal(new[] { 0, 1, 2 }, route.ConvertAll(p => p.sector));
        // Haven is crossed from its entry beside the Outskirts gate, along both lanes, to the Frontier gate.
        Near(new Vector3(290, 0, -5000), route[1].waypoints[0].position);
        Assert.Equal(new Vector3(0, 0, -4000), route[1].waypoints[1].position);
        Assert.Equal(new Vector3(0, 0, 5000), route[1].waypoints[3].position);
        Assert.Equal(4, ui.lrCustom.positionCount);
    }

    // ---------------------------------------------------------------- 29 factions

    [Fact]
    public void PlayerDamageTurnsATurretPlatformHostileForAMinute()
    {
        var go = new GameObject("Platform");
        var platform = go.AddComponent<TurretPlatform>();
        var health = go.AddComponent<TurretPlatformHealth>();
        health.turretPlatform = platform;
        health.maxHP = 100;
        platform.shipHealth = health;
        platform.faction = new FactionInstance("Traders");
        platform.targets.Add(new ShipTarget { persistentID = 7 });
        Host.Step();

        var hit = new Damage(Vector3.zero, 10, new RaycastHit(), new List<DamageType> { DamageType.Ap }, 1, null) { faction = PlayerData.faction, fromObjectID = 7 };
        health.ApplyDamage(hit);
        Assert.Equal(Faction.Status.Neutral, platform.faction.GetFactionStatusCompared(PlayerData.faction));
        health.ApplyDamage(hit);
        Assert.Equal(Faction.Status.Hostile, platform.faction.GetFactionStatusCompared(PlayerData.faction));
        Assert.Equal(80, health.hp);
        // The shared faction data keeps its own copy.
        Assert.Equal(Faction.Status.Neutral, GameData.factions.GetFaction(3).GetFactionStatus(1));

        Host.Run(59 * 60);
        Assert.Equal(Faction.Status.Hostile, platform.faction.GetFactionStatus(1));
        Host.Run(2 * 60);
        Assert.Equal(Faction.Status.Neutral, platform.faction.GetFactionStatus(1));
        Assert.False(platform.faction.triggerd);
    }

    [Fact]
    public void ComparedStatusLetsHostileWinAndSurrenderCalmOnlyDisagreement()
    {
        var traders = new FactionInstance("Traders");
        var pirates = new FactionInstance("Pirates");
        // Traders call Pirates hostile, Pirates list no Traders (neutral): hostile wins either way.
        Assert.Equal(Faction.Status.Hostile, traders.GetFactionStatusCompared(pirates));
        Assert.Equal(Faction.Status.Neutral, pirates.GetFactionStatusCompared(traders));
        Assert.Equal(Faction.Status.Hostile, GameData.factions.GetFaction(3).GetFactionStatusCompared(pirates));

        var ship = new GameObject("Ship").AddComponent<ShipBasic>();
        ship.shipHealth = ship.gameObject.AddComponent<ShipHealth>();
        ship.shipHealth.surrendered = true;
        Assert.Equal(Faction.Status.Neutral, traders.GetFactionStatusCompared(pirates, ship));
        // Agreed hostility stays hostile after a surrender.
        Assert.Equal(Faction.Status.Hostile, PlayerData.faction.GetFactionStatusCompared(pirates, ship));

        traders.SetFactionStatus(1, Faction.Status.Friendly);
        traders.SetFactionStatus(99, Faction.Status.Hostile);
        Assert.Equal(Faction.Status.Friendly, traders.GetFactionStatusCompared(PlayerData.faction));
        Assert.Equal(2, traders.otherFactionStatus.Count);
        Assert.Equal(3, pirates.GetRandomEnemyFaction().factionID);
    }
}
