using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The star map, sector maps, warp, traffic, encounters and factions on
/// Assets/Resources/UniverseData (Outskirts 0 - Haven 1 - Frontier 2, one gate
/// each way, two transport lanes and a station in Haven, a trade hub and a waypoint at each end,
/// encounter cells in Frontier) and FactionManager (Player 1, Pirates 19372, Traders 3, KJL 94233).
/// </summary>
public class UniverseTests : GameTest
{
    public UniverseTests()
    {
        Host.BuildScenes.Clear();
        LoadAssets.LoadData();
        new PlayerData();
    }

    public override void Dispose()
    {
        Host.BuildScenes.Clear();
        base.Dispose();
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

    /// <summary>Runs frames until the route's leg through sector index `leg` is planned (the search is sliced by time).</summary>
    static void Routed(int leg)
    {
        for (int i = 0; i < 600 && !(PlayerData.customDestination.completePath.Count > leg && PlayerData.customDestination.completePath[leg].waypoints.Count > 0); i++)
        {
            Host.Step();
        }
        Host.Step();
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.01f, expected + " != " + actual);

    static Material Mat() => (Material)System.Activator.CreateInstance(typeof(Material), true);

    /// <summary>The player's UI from its prefab, as the character spawner hands it to the player.</summary>
    static PlayerUIManager PlayerUI(InputPlayer player)
    {
        if (player.playerUIManager == null)
        {
            player.playerUIManager = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/PlayerUI")).GetComponent<PlayerUIManager>();
            player.playerUIManager.inputplayer = player;
        }
        return player.playerUIManager;
    }

    /// <summary>The star map root from its prefab, and the star map screen of the player's UI showing.</summary>
    static StarmapUI StarMap(InputPlayer player)
    {
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/StarMap"));
        PlayerUIManager ui = PlayerUI(player);
        ui.SwitchToUI(PlayerUIManager.ActiveUI.Starmap);
        Host.Step();
        return ui.starmapUI;
    }

    /// <summary>The sector map in the map tab of the player's pause menu, opened.</summary>
    static LocalMap SectorMap(InputPlayer player)
    {
        PlayerUIManager ui = PlayerUI(player);
        ui.OpenMenu(true, 3);
        return ui.ingameMenu.tabs[3].GetComponentInChildren<LocalMap>();
    }

    /// <summary>A ship owned by the player, placed in space (not flown: no frames reach it).</summary>
    static Ship OwnedShip(InputPlayer player, Vector3 pos)
    {
        var go = new GameObject("PlayerShip");
        go.SetActive(false);
        go.transform.position = pos;
        player.ownedShip = go.AddComponent<Ship>();
        return player.ownedShip;
    }

    static void AssetsLoaded() => typeof(LoadAssets).GetField("loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);

    /// <summary>The GameLoader scene's managers that AI traffic and encounters use (kept across scene loads), with the crate pool's prefabs.</summary>
    static void Managers()
    {
        Object.DontDestroyOnLoad(new GameObject("FleetManager").AddComponent<FleetManager>().gameObject);
        new GameObject("ShipPool").AddComponent<ShipPool>();
        var holder = new GameObject("CratePool");
        holder.SetActive(false);
        var pool = holder.AddComponent<CratePool>();
        var crate = new GameObject("Crate");
        crate.transform.SetParent(holder.transform);
        crate.SetActive(false);
        var c = crate.AddComponent<Crate>();
        c.rigid = crate.AddComponent<Rigidbody>();
        c.indicateCrate = crate.AddComponent<IndicateCrate>();
        pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { c } });
        pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new List<Crate>()));
        var box = new GameObject("Container");
        box.transform.SetParent(holder.transform);
        box.SetActive(false);
        var con = box.AddComponent<EjectableContainer>();
        con.rigid = box.AddComponent<Rigidbody>();
        con.indicator = box.AddComponent<IndicatorContainer>();
        con.ren = box.AddComponent<MeshRenderer>();
        con.ren.sharedMaterials = new Material[1];
        con.inventorySize = 4;
        pool.containerPrefab = con;
        pool.containerMaterials = new[] { Mat() };
        holder.SetActive(true);
    }

    /// <summary>World centre of a sector grid cell, as the encounter spawners place it.</summary>
    static Vector3 CellToWorld(Vector3 cell) => new Vector3((cell.x - 20) * 1000 + 500, 0, (20 - cell.z) * 1000 - 500);

    /// <summary>
    /// The player's ship parked in space with the character at its helm: hull, shield and physics body,
    /// kept across scene loads as InputPlayer.SwitchTo keeps a piloted ship.
    /// </summary>
    static Ship PilotedShip(InputPlayer player, Vector3 pos)
    {
        var ship = new GameObject("PlayerShip").AddComponent<Ship>();
        ship.enabled = false;
        ship.shipGrid = new ShipGrid(3, 3, ship);
        ship.faction = PlayerData.faction;
        var body = new GameObject("PhysicsShip");
        body.transform.position = pos;
        ship.rigid = body.AddComponent<Rigidbody>();
        ship.rigid.useGravity = false;
        body.AddComponent<BoxCollider>().size = new Vector3(20, 10, 20);
        ship.physicsShip = body.AddComponent<PhysicsShip>();
        ship.physicsShip.enabled = false;
        ship.physicsShip.ship = ship;
        ship.physicsShip.rigid = ship.rigid;
        ship.shipHealth = body.AddComponent<ShipHealth>();
        ship.shipHealth.ship = ship;
        ship.shipHealth.isPlayerShip = true;
        ship.shipHealth.maxHP = ship.shipHealth.hp = 500;
        var shield = new GameObject("Shield");
        shield.SetActive(false);
        ship.shield = shield.AddComponent<ShipShield>();
        shield.transform.SetParent(ship.transform);
        player.character.transform.SetParent(ship.transform);
        player.character.items.Add(player.character.gameObject.AddComponent<CharacterItem>());
        player.ship = player.ownedShip = ship;
        Object.DontDestroyOnLoad(ship.gameObject);
        Object.DontDestroyOnLoad(body);
        return ship;
    }

    /// <summary>The warp's objects: WarpSequence with its effects and sounds, and the player's screen with its save game.</summary>
    static WarpSequence Warp(InputPlayer player)
    {
        var go = new GameObject("WarpSequence");
        go.SetActive(false);
        var warp = go.AddComponent<WarpSequence>();
        warp.warpFx = go.AddComponent<ParticleSystem>();
        warp.warpFx2 = new GameObject("Fx2").AddComponent<ParticleSystem>();
        warp.warpFx2.transform.SetParent(go.transform);
        warp.fxPos = new GameObject("FxPos").transform;
        warp.fxPos.SetParent(go.transform);
        warp.warpWind = go.AddComponent<AudioSource>();
        warp.warpGateIn = go.AddComponent<AudioSource>();
        warp.warpGateOut = go.AddComponent<AudioSource>();
        go.SetActive(true);
        var loader = new GameObject("GameLoader");
        // The loader's LoadAssets (its load long done) runs the event trees' delays.
        var assets = loader.AddComponent<LoadAssets>();
        assets.enabled = false;
        typeof(LoadAssets).GetField("loadAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, assets);
        Object.DontDestroyOnLoad(loader);
        // The player's screens are kept across scene loads.
        Object.DontDestroyOnLoad(PlayerUI(player).gameObject);
        return warp;
    }

    /// <summary>
    /// The player's ship under way: one room with an engine, flown from its helm with the ship
    /// screen showing; input comes from Rewired.
    /// </summary>
    static Rewired.Player Fly(InputPlayer player, Vector3 pos)
    {
        var ship = new GameObject("PlayerShip").AddComponent<Ship>();
        ship.enabled = false;
        ship.persistentID = RandomID.GetRandomID();
        ship.shipGrid = new ShipGrid(3, 3, ship);
        ship.shipClass = GameData.shipClasses.shipClasses[0];
        var body = new GameObject("PhysicsShip");
        body.transform.position = pos;
        ship.rigid = body.AddComponent<Rigidbody>();
        ship.rigid.useGravity = false;
        ship.rigid.mass = 5000;
        ship.physicsShip = body.AddComponent<PhysicsShip>();
        ship.physicsShip.ship = ship;
        ship.physicsShip.rigid = ship.rigid;
        ship.physicsShip.speed = 1;
        ship.shipHealth = body.AddComponent<ShipHealth>();
        ship.shipHealth.ship = ship;
        ship.shipHealth.isPlayerShip = true;
        ship.shipHealth.maxHP = ship.shipHealth.hp = 1000;
        var room = new Room();
        room.roomHealth = new GameObject("Room").AddComponent<RoomHealth>();
        room.roomHealth.room = room;
        room.roomHealth.shipHP = ship.shipHealth;
        room.roomObject = new RoomObject { parent = room.roomHealth.gameObject, light = room.roomHealth.gameObject.AddComponent<Light>() };
        ship.shipGrid.rooms.Add(room);
        var shield = new GameObject("Shield");
        shield.AddComponent<MeshRenderer>();
        shield.AddComponent<MeshFilter>();
        shield.AddComponent<AudioSource>();
        ship.shield = shield.AddComponent<ShipShield>();
        ship.shield.parentShip = ship;
        ship.shield.shieldCollider = shield.AddComponent<MeshCollider>();
        ship.shield.physicsShieldCollider = shield.AddComponent<MeshCollider>();
        Engine(ship, room);
        ship.turboFuelRecharge = 10;
        ship.currentDockingPorts = new List<DockingPortObject>();
        ship.sensor = ship.gameObject.AddComponent<Sensors>();
        ship.sensor.ship = ship;
        ship.sensor.range = 1000;
        ship.enabled = true;
        player.character.transform.SetParent(body.transform);
        player.character.flashLight = player.character.gameObject.AddComponent<Light>();

        PlayerUI(player);
        player.SwitchTo(ship);
        CameraController.camTransform = new GameObject("Camera").transform;
        return Rewired.ReInput.players.GetPlayer(0);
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
        var ui = StarMap(player);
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
        Click(ui.subMenu, "SetWaypoint");
        for (int leg = 0; leg < 3; leg++)
            Routed(leg);

        List<GlobalPathFinder.Path> route = PlayerData.customDestination.completePath;
        Assert.Equal(new[] { 0, 1, 2 }, route.ConvertAll(p => p.sector));
        // Every sector's leg has waypoints: Outskirts and Frontier from their waypoint, Haven from its lanes.
        Assert.All(route, p => Assert.NotEmpty(p.waypoints));
        // Haven is crossed from its entry beside the Outskirts gate, along both lanes, to the Frontier gate.
        Near(new Vector3(290, 0, -5000), route[1].waypoints[0].position);
        Assert.Equal(new Vector3(0, 0, -4000), route[1].waypoints[1].position);
        Assert.Equal(new Vector3(0, 0, 5000), route[1].waypoints[3].position);
        Assert.Equal(4, ui.lrCustom.positionCount);
    }

    [Fact]
    public void RoutesRunBothWaysAndSkipLanesThatAreSlowerThanFlyingStraight()
    {
        var finder = new StarMapPathFinder();
        Assert.Equal(new List<int> { 1, 0 }, finder.FindPath(2, 0));
        Assert.Empty(finder.FindPath(1, 1));

        var ui = StarMap(Player(new Vector3(0, 0, 0), 2));
        // The SetWaypoint event node calls setWaypoint(star).
        ui.setWaypoint(1);
        Routed(1);
        List<GlobalPathFinder.Path> route = PlayerData.customDestination.completePath;
        Assert.Equal(new[] { 2, 1 }, route.ConvertAll(p => p.sector));
        Assert.Equal(1, PlayerData.customDestination.CurrentDestination.destinationSector);
        // From beside the Frontier gate to Haven's centre the lanes lose to the straight line.
        Assert.Equal(2, route[1].waypoints.Count);
        Near(new Vector3(-290, 0, 5000), route[1].waypoints[0].position);
        Near(Vector3.zero, route[1].waypoints[1].position);

        // The threaded search gives the same answer, and the lanes where they win.
        var threaded = new LocalSystemPathfinder(GameData.universeData.sectors[1].GetSceneObject(SceneObject.Types.AllPathfinder));
        var path = new List<LocalSystemPathfinder.Waypoint>();
        for (int i = 0; i < 500 && !threaded.FindPath(new Vector3(300, 0, -4800), new Vector3(0, 0, 5000), ref path); i++)
        {
            System.Threading.Thread.Sleep(1);
        }
        Assert.Equal(new[] { -4800f, -4000f, 4000f, 5000f }, path.ConvertAll(w => w.position.z));
        Assert.Equal(SceneObject.Types.TransportLane, path[1].type);
    }

    // ---------------------------------------------------------------- 25 sector and station maps, autopilot

    [Fact]
    public void SectorMapShowsHavenAndSetsAPathAlongTheLanes()
    {
        var player = Player(new Vector3(300, 0, -4800), 1);
        OwnedShip(player, new Vector3(300, 0, -4800));
        var map = SectorMap(player);

        Assert.Equal("Haven", map.sectorName.text);
        Assert.Equal(5, map.locations.FindAll(l => l.image.enabled).Count);
        // Haven Lane South sits at z -4000: at zoom 0.5 the map scale is 0.03.
        Near(new Vector2(0, -120), map.locations.Find(l => l.toolTip.DescriptionToShow == "HavenLaneSouth").image.rectTransform.anchoredPosition);
        Near(new Vector2(9, -144), map.playerShip.rectTransform.anchoredPosition);

        RightClick(map.mapImage, new Vector2(0, 150));
        Click(map.mapMenu, "SetPath");
        Routed(0);
        List<LocalSystemPathfinderCoroutine.Waypoint> path = PlayerData.customDestination.completePath[0].waypoints;
        Assert.Equal(new[] { -4800f, -4000f, 4000f, 5000f }, path.ConvertAll(w => w.position.z));
        Assert.Equal(4, map.lineRendererCustom.Points.Length);
        // A lane point is drawn 100 units beside the lane, on the right of the direction of travel.
        Near(new Vector2(3, -120), map.lineRendererCustom.Points[1]);
    }

    [Fact]
    public void AutoPilotSteersTheShipAlongThePlannedPath()
    {
        var player = Player(new Vector3(300, 0, -4800), 1);
        var pad = Fly(player, new Vector3(300, 0, -4800));
        Ship ship = player.ownedShip;
        // The ship starts facing east, across the route.
        ship.physicsShip.transform.rotation = Quaternion.Euler(0, 90, 0);
        Host.Run(2);
        var map = SectorMap(player);
        RightClick(map.mapImage, new Vector2(0, 150));
        Click(map.mapMenu, "SetPath");
        Routed(0);

        pad.SetButton("AutoPilot", true);
        Host.Step();
        pad.SetButton("AutoPilot", false);
        Assert.True(player.autoPilot);
        // The point beside the south lane lies behind the ship's heading and is dropped: it aims
        // between the points beside the north lane and the destination.
        Near(new Vector3(50, 0, 4500), player.customTargetPos);
        Host.Run(600);
        Vector3 heading = (player.customTargetPos - ship.physicsShip.transform.position).normalized;
        Assert.True(Vector3.Dot(ship.physicsShip.transform.forward, heading) > 0.95f, ship.physicsShip.transform.forward.ToString());
        Assert.True(ship.physicsShip.transform.position.z > -4400, ship.physicsShip.transform.position.ToString());
    }

    [Fact]
    public void StationMapProbesTheFloorAtTheStationAndSetsAWalkingTarget()
    {
        var player = Player(new Vector3(2000, 1, 0), 1);
        OwnedShip(player, new Vector3(2050, 0, 0));
        PlayerData.currentStation = GameData.universeData.sectors[1].GetSceneObject(SceneObject.Types.Stations)[0];
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.transform.position = new Vector3(2000, 0, 0);
        floor.size = new Vector3(100, 1, 100);

        // Docked, the map tab's station toggle shows the station map.
        PlayerUIManager ui = PlayerUI(player);
        ui.OpenMenu(true, 3);
        var map = ui.ingameMenu.tabs[3].GetComponentInChildren<StationMap>();

        Assert.Equal("HavenStation", map.sectorName.text);
        // The ship icon sits 50 units east of the station, at zoom 0.75 (scale 0.04).
        Near(new Vector2(2, 0), map.shipIcon.image.rectTransform.anchoredPosition);
        Assert.True(map.shipBuilderIcon.image.enabled);

        RightClick(map.mapImage, new Vector2(0.4f, 0.8f));
        Click(map.mapMenu, "SetPath");
        Destination dest = PlayerData.customDestination.CurrentDestination;
        Assert.NotNull(dest);
        Assert.True(dest.inStation);
        Assert.Equal(20, dest.stationID);
        Near(new Vector3(10, 0.5f, 20), dest.destination);
    }

    // ---------------------------------------------------------------- 26 warp

    [Fact]
    public void FlyingIntoTheFrontierGateWarpSavesLoadsTheWarpSceneThenFrontierAndPlacesTheShip()
    {
        Host.BuildScenes.AddRange(BootScenes.Scenes);
        AssetsLoaded();
        var player = Player(new Vector3(0, 0, 4000), 1);
        Managers();
        Object.DontDestroyOnLoad(new GameObject("EncounterController").AddComponent<EncounterController>().gameObject);
        Warp(player);
        Ship ship = PilotedShip(player, new Vector3(0, 0, 4000));
        var gate = new GameObject("Gate to Frontier");
        gate.transform.position = new Vector3(0, 0, 5000);
        gate.AddComponent<BoxCollider>().isTrigger = true;
        gate.GetComponent<BoxCollider>().size = new Vector3(200, 200, 200);
        gate.AddComponent<Stargate>().sceneObjectData = GameData.universeData.sectors[1].Gates[1];
        ship.rigid.velocity = new Vector3(0, 0, 300);
        Host.Run(2);
        PlayerData.customDestination.GetPath(new Destination { destinationSector = 0, hasDestination = true }, 1, player.character);

        // A fleet still spawning its ships holds the warp scene back.
        var spawning = new Fleet { shipsLoading = true };
        FleetManager.Instance.fleets.Add(spawning);

        for (int i = 0; i < 300 && !WarpSequence.inWarp; i++) Host.Step();
        Assert.True(WarpSequence.inWarp);
        Assert.Equal(3, WarpSequence.destination);
        // The warp save is written on a worker thread while the frames go on.
        for (int i = 0; i < 5000 && LoadAssets.somthingIsLoading.Contains("Save"); i++)
        {
            System.Threading.Thread.Sleep(1);
            Host.Step();
        }
        Assert.True(System.IO.File.Exists(GamePath.GetGenericPath(GenericPaths.Savegame, "AutoSave_Warp")));
        Host.Run(4 * 60);
        Assert.NotEqual("warpScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        spawning.shipsLoading = false;
        Host.Run(2);
        Assert.Equal("warpScene", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        // The fleet wait is taken off this warp's 7 s in the warp scene.
        Assert.InRange(WarpSequence.warpCaller.delayTimer, 1, 6.5f);

        for (int i = 0; i < 1200 && WarpSequence.inWarp; i++) Host.Step();
        Assert.False(WarpSequence.inWarp);
        Assert.Equal("2", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(2, PlayerData.SectorID);
        // The ship comes out 319.2 units beside Frontier's gate back to Haven, flying out of the gate at 60.
        Near(new Vector3(-319.2f, 0, -5000), ship.physicsShip.transform.position);
        Near(new Vector3(0, 0, -60), ship.rigid.velocity);
        Near(ship.physicsShip.transform.position, PlayerData.shipCheckpoint);
        Assert.DoesNotContain("Warp", LoadAssets.somthingIsLoading);
        // The next warp starts from the full 7 s again.
        Assert.Equal(7, WarpSequence.warpCaller.delayTimer);
        // The route is planned again from the new sector.
        Assert.Equal(new[] { 2, 1, 0 }, PlayerData.customDestination.completePath.ConvertAll(p => p.sector));
    }

    [Fact]
    public void SectorMapMovesTheShipInItsOwnSectorAndWarpsToAnotherWithoutAFleetManager()
    {
        Host.BuildScenes.AddRange(BootScenes.Scenes);
        AssetsLoaded();
        var player = Player(new Vector3(0, 0, 0), 1);
        var warp = Warp(player);
        new GameObject("ShipPool").AddComponent<ShipPool>();
        Object.DontDestroyOnLoad(new GameObject("CratePool").AddComponent<CratePool>().gameObject);
        Object.DontDestroyOnLoad(new GameObject("EncounterController").AddComponent<EncounterController>().gameObject);
        Ship ship = PilotedShip(player, Vector3.zero);
        var map = SectorMap(player);
        Host.Step();
        // The menu's Warp button shows in debug mode only (the debug console's password).
        DebugConsole.debugMode = true;

        RightClick(map.mapImage, new Vector2(30, 0));
        Click(map.mapMenu, "WarpTo");
        Near(new Vector3(1000, 0, 0), ship.physicsShip.transform.position);
        Assert.False(WarpSequence.inWarp);

        // The star map's sub menu opens the Outskirts' sector map.
        map.SetMapID(0);
        RightClick(map.mapImage, new Vector2(0, -60));
        Click(map.mapMenu, "WarpTo");
        Assert.True(WarpSequence.inWarp);
        for (int i = 0; i < 2000 && WarpSequence.inWarp; i++) Host.Step();
        Assert.False(WarpSequence.inWarp);
        Assert.Equal("0", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(0, PlayerData.SectorID);
        Near(new Vector3(0, 0, -2000), ship.physicsShip.transform.position);
    }

    // ---------------------------------------------------------------- 27 AI traffic

    [Fact]
    public void TradeFleetsTravelFromHubToHubThroughTheGatesWhileThePlayerIsAway()
    {
        AssetsLoaded();
        Player(new Vector3(20000, 0, 0), 1);
        Managers();
        new GameObject("EncounterController").AddComponent<EncounterController>();
        Host.Step();
        for (int i = 0; i < 400 && FleetManager.Instance.fleets.FindAll(f => f is TradeFleet).Count < 45; i++) Host.Step();
        List<Fleet> trade = FleetManager.Instance.fleets.FindAll(f => f is TradeFleet);
        Assert.Equal(45, trade.Count);
        Assert.True(FleetManager.Instance.fleets.Exists(f => f is PatrollFleet && f.currentStar == 1));

        // Follow one that leaves the Outskirts hub for Frontier's: Outskirts, Haven, then Frontier.
        Fleet fleet = trade.Find(f => f.currentStar == 0 && f.starDestination == 2);
        var stars = new List<int> { 0 };
        for (int i = 0; i < 12000 && fleet.currentStar != 2; i++)
        {
            if (i % 10 == 0) System.Threading.Thread.Sleep(0);
            Host.Step();
            if (fleet.currentStar != stars[stars.Count - 1]) stars.Add(fleet.currentStar);
        }
        Assert.Equal(new List<int> { 0, 1, 2 }, stars);
        Assert.Empty(fleet.ships);
        // It comes out beside Frontier's gate back to Haven and heads for the hub's dock lane.
        Assert.True(Vector3.Distance(fleet.currentPosition, new Vector3(0, 0, -5000)) < 400, fleet.currentPosition.ToString());
        Assert.Equal(GameData.universeData.sectors[2].GetSceneObject(SceneObject.Types.TradeHub)[0], fleet.targetSceneObject);
    }

    // ---------------------------------------------------------------- 28 encounters

    [Fact]
    public void EncountersSpawnAtTheirGridCellsWhenThePlayerArrivesAndFliesNearAFreeCell()
    {
        AssetsLoaded();
        var player = Player(new Vector3(0, 0, 0), 2);
        Managers();
        new GameObject("EncounterController").AddComponent<EncounterController>();
        Host.Step();

        // Frontier's grid is one row of 26 cells with encounter cells every fourth cell from 1.
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlayerSpawn);
        List<Encounter> placed = EncounterController.staticActiveEncounters;
        Assert.Equal(6, placed.Count);
        foreach (Encounter e in placed)
        {
            Assert.Equal(1, (int)e.pos.z % 4);
            Vector3 world = CellToWorld(e.pos);
            Assert.Equal(world, e.type.worldPos);
            switch (e.type)
            {
                case EncounterSpawnCrates _:
                    Assert.Contains(CratePool.instance.cratesInScene.Values, k => Vector3.Distance(k.transform.position, world) < 20);
                    break;
                case EncounterSpawnContainer _:
                    Assert.Contains(CratePool.instance.containersInScene.Values, k => k.transform.position == world);
                    break;
                default:
                    Assert.Equal(2, FleetManager.Instance.fleets.FindAll(f => f is EncounterFleet && f.currentPosition == world).Count);
                    break;
            }
        }

        // The seventh encounter cell stays free; flying two cells beside it starts a pirate encounter there.
        int free = 1;
        while (placed.Exists(e => e.pos.z == free)) free += 4;
        player.character.transform.position = CellToWorld(new Vector3(2, 0, free));
        Host.Step();
        Encounter pirates = EncounterController.instance.dynamicActiveEncounters[0];
        Assert.Equal(new Vector3(0, 0, free), pirates.pos);
        Assert.Contains(FleetManager.Instance.fleets, f => f is EncounterFleet && f.faction.factionID == 19372 && f.currentPosition == CellToWorld(pirates.pos));
        Assert.Equal(200, EncounterController.cooldown);

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnWarpEnter);
        Assert.Empty(EncounterController.staticActiveEncounters);
        Assert.False(EncounterController.instance.canUpdate);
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
        // Traders and Pirates call each other hostile.
        Assert.Equal(Faction.Status.Hostile, pirates.GetFactionStatusCompared(traders));
        // Pirates that call Traders neutral disagree with them: hostile wins either way.
        pirates.SetFactionStatus(3, Faction.Status.Neutral);
        Assert.Equal(Faction.Status.Hostile, traders.GetFactionStatusCompared(pirates));
        Assert.Equal(Faction.Status.Hostile, pirates.GetFactionStatusCompared(traders));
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
