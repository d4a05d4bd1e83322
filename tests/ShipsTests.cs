/*
 * Drives the ship design flow end to end inside a stepped Unity host. The constructor loads the
 * game's assets and the build controller. Helpers then assemble builder, station editor and hangar
 * scenes out of bare GameObjects, and each fact drives them through UI clicks, simulated mouse and
 * key input, or direct grid calls. It then checks the resulting ship, tiles, inventory, money and
 * saved files. Builder wires the menu, save screen and builder under an inactive root before
 * activating it, and Editor and Hangar build on top of it. Static state such as PlayerData.player,
 * ShipBuilder.currentShip and ShipBuildController.buildOrders is shared between helpers and facts,
 * and Dispose deletes the "Test Design" files the facts write.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Design a ship in the builder, save and load designs, build a ship into fly mode.
/// The loader's LoadAssets reads the hull, room and part prefabs; the ShipBuildController is the
/// scene object from Prefabs/Ships/ShipBuildController.
/// </summary>
public class ShipsTests : GameTest
{
    /// <summary>
    /// Instantiated from the prefab by the constructor. Builder copies its first hull material for
    /// the selection box, and the checklist fact reads and edits its hull materials, so every scene
    /// helper needs it in place.
    /// </summary>
    readonly ShipBuildController controller;

    public ShipsTests()
    {
        // The flag is cleared before the LoadAssets component exists, so the instance added on the
        // next line is created with it already off.
        LoadAssets.activateEventsOnStart = false;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        // Created in the same frame as LoadAssets and before any host step, so it exists while the
        // loop below waits for loading.
        controller = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController")).GetComponent<ShipBuildController>();
        Stopwatch clock = Stopwatch.StartNew();
        // The do-while steps at least one frame even if loading is already done. The 60 second cap
        // is on wall time, not on a frame count, and the assert below fails construction if the
        // assets never finished loading.
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);
        Assert.True(LoadAssets.Loaded);
    }

    public override void Dispose()
    {
        // Both paths are cleaned because the save fact quick-saves "Test Design" once as a player
        // ship and once, after switching the path dropdown, as a station. A file that is not there
        // is skipped.
        foreach (GenericPaths path in new[] { GenericPaths.PlayerShipData, GenericPaths.StationData })
            if (File.Exists(GamePath.GetGenericPath(path, "Test Design"))) File.Delete(GamePath.GetGenericPath(path, "Test Design"));
        // The design files are removed first, then the base cleanup runs.
        base.Dispose();
    }


    /// <summary>The player, on foot and outside any station.</summary>
    static InputPlayer Player()
    {
        GameObject body = new GameObject("Player");
        // The body is inactive when Character is added, so Unity defers the component's Awake
        // until the object is activated.
        body.SetActive(false);
        // The static PlayerData.player is replaced outright, so each call discards whatever player
        // an earlier setup left there. The same instance is also returned for callers that keep
        // it.
        PlayerData.player = new InputPlayer { character = body.AddComponent<Character>() };
        return PlayerData.player;
    }


    static T Add<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        // worldPositionStays false keeps the child's local position, rotation and scale at their
        // defaults under the parent. A null parent leaves the object at the scene root.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// The station editor's scene: a camera over the build plane (layer 14), the tooltip, the builder,
    /// its menu with one tab per part group, the save screen and the StationBuilder that starts them.
    /// </summary>
    StationBuilder Editor(int sizeX, int sizeZ)
    {
        // Builder has already activated its root, so the root is switched off again. That way the
        // StationBuilder and all its fields are set before Unity runs the component's Awake when
        // the root is reactivated.
        ShipBuilder builder = Builder(sizeX, sizeZ);
        GameObject root = builder.transform.parent.gameObject;
        root.SetActive(false);
        StationBuilder station = root.AddComponent<StationBuilder>();
        station.shipSize = new Vector2(sizeX, sizeZ);
        station.shipBuilder = builder;
        // The station shares the builder menu's own save screen, so facts reach the same
        // SaveLoadShip through either object.
        station.saveLoadShip = builder.shipBuilderMenu.saveLoadShip;
        station.playerSpawn = Add<CharacterSpawner>(root.transform, "Spawn");
        station.playerSpawn.gameObject.SetActive(false);
        root.SetActive(true);
        // Blocks up to 600 frames until the save screen holds a ship. Await's assert fails the
        // fact if none appears, and the ship itself is not needed here.
        Await(() => station.saveLoadShip.ship);
        CameraController.CamControleMode = CameraControleMode.BuildMode;
        return station;
    }

    /// <summary>The builder, its menu and save screen under one root, with the camera, build plane and tooltip.</summary>
    ShipBuilder Builder(int sizeX, int sizeZ)
    {
        // Without an EventSystem in the scene, the UI controls would not receive the clicks the
        // facts send.
        Add<EventSystem>(null, "EventSystem");
        GameObject point = new GameObject("Camera Point");
        Camera cam = Add<Camera>(point.transform, "Main Camera");
        // The MainCamera tag makes Camera.main return this camera, which the pointer helper
        // projects world points through.
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<HighlightsFX>();
        CameraController cc = cam.gameObject.AddComponent<CameraController>();
        cc.audioListenerObj = new GameObject("Listener");
        cc.zoomDist = cc.zoomWantedDist = 0.1f;
        // The camera point sits over the middle of the grid at 1.5 units per tile index, half the
        // 3-unit tile spacing. For an 8 by 8 grid that is (12, 0, 12), the centre of the 24-unit
        // square.
        point.transform.position = new Vector3(sizeX * 1.5f, 0, sizeZ * 1.5f);
        // Looking along (0, -500, 183) points the camera mostly straight down with a slight tilt
        // toward +z.
        cam.transform.localRotation = Quaternion.LookRotation(new Vector3(0, -500, 183));
        BoxCollider plane = Add<BoxCollider>(null, "Build Plane");
        // A 1000 by 1000 slab on layer 14 reaches well past any grid used here; even a 20 by 20
        // hangar design spans only 60 units.
        plane.gameObject.layer = 14;
        plane.size = new Vector3(1000, 0.1f, 1000);

        ToolTipController tips = Add<ToolTipController>(null, "ToolTip");
        tips.toolTip = Add<Text>(Add<RectTransform>(tips.transform, "Box"), "Text");
        tips.partStats = Add<PartStats>(tips.transform, "Part");
        tips.templateStats = Add<TemplateStats>(tips.transform, "Template");

        // The root stays inactive while every child is added and wired, so their Awake calls all
        // run together when it is activated at the end.
        GameObject root = new GameObject("Station Editor");
        root.SetActive(false);
        ShipBuilderMenu menu = Add<ShipBuilderMenu>(root.transform, "Menu");
        menu.isStationEditor = true;
        menu.layout = Add<ShipLayout>(menu.transform, "Layout");
        // A range of 100 lets the walk-through fact assert that the repair amount reads 100 after
        // a design is loaded.
        menu.repairUI = Wire(Add<RepairUI>(menu.transform, "Repair"));
        menu.repairUI.amount.maxValue = 100;
        // The stats rows (power, fuel, combat slots, then the flight figures): two bars and a label each.
        for (int i = 0; i < 7; i++)
            menu.shipInfoStats.Add(new ShipBuilderMenu.ShipInfoStats { slider1 = Ui<Slider>("Bar", menu.transform), slider2 = Ui<Slider>("Overflow", menu.transform), stat = Ui<Text>("Stat", menu.transform) });
        menu.mainGroup = Add<ToggleGroup>(menu.transform, "Tabs");
        // allowSwitchOff lets every tab be off at once, which is why Pick checks a tab's state
        // before clicking it.
        menu.mainGroup.allowSwitchOff = true;
        // The tab order is Avionics, Combat, Auxiliary. Tab index 0 in Pick therefore means the
        // Avionics group, which is also the one holding the room buttons.
        foreach (ShipPlaceableObjectType type in new[] { ShipPlaceableObjectType.Avionics, ShipPlaceableObjectType.Combat, ShipPlaceableObjectType.Auxiliary })
        {
            Toggle tab = Add<Toggle>(menu.mainGroup.transform, type.ToString());
            tab.group = menu.mainGroup;
            menu.mainToggles.Add(tab);
            // Each type gets its own part toggle group, kept in menu.subGroup at the same index as
            // its tab in mainToggles.
            ToggleSubGroup group = new ToggleSubGroup(Add<ToggleGroup>(menu.transform, type + " Parts"));
            group.toggleGroup.allowSwitchOff = true;
            // Only the Avionics group gets the two room buttons, named after their biome and added
            // ahead of the part buttons. The station editor fact picks one of them by the name
            // "Generic".
            if (type == ShipPlaceableObjectType.Avionics)
                foreach (RoomBiomeType biome in new[] { RoomBiomeType.Generic, RoomBiomeType.Engineering })
                    group.AddToggle(Wire(Add<PartButtonBuilder>(group.box.transform, biome.ToString())));
            // One button is made per placeable asset of this type, carrying its ID and whether it
            // is a cockpit or a power core. Pick finds buttons by these IDs.
            foreach (ShipObjectPlaceable part in Assets.shipPlacebleObjects[type].Values)
            {
                PartButtonBuilder button = Wire(Add<PartButtonBuilder>(group.box.transform, part.partName));
                button.id = part.ID;
                button.isCockPit = part is CockpitObject;
                // The pattern match is false for any part that is not a PowerObject, so only power
                // objects flagged as cores get true.
                button.isPowerCore = part is PowerObject power && power.isPowerCore;
                group.AddToggle(button);
            }
            menu.subGroup.Add(group);
        }
        // Nine checklist slots start false. The checklist fact expects every entry to be true once
        // the design has what it needs, and index 8 to be false again after a container filter is
        // set.
        for (int i = 0; i < 9; i++)
        {
            menu.checks.Add(false);
            // The check toggles are bare transforms with no UI component; the checklist fact only
            // reads whether the first one's object is active.
            menu.toggles.Add(new CheckToggle { toggle = new GameObject("Check " + i).transform });
        }
        menu.scrollViewPort = Add<RectTransform>(menu.transform, "Viewport");
        Wire(menu);

        SaveLoadShip save = Wire(Add<SaveLoadShip>(root.transform, "Save Load"));
        // Load-list entries are later found by the Text of their child label, so the prefab
        // carries a "Label" Text under its Toggle.
        save.togglePrefab = new GameObject("Design", typeof(Toggle));
        Add<Text>(save.togglePrefab.transform, "Label");
        // The overwrite prompt starts hidden; the save facts assert it shows when an existing name
        // is saved again.
        save.saveOverride.SetActive(false);
        menu.saveLoadShip = save;
        save.templates = Wire(Add<Templates>(save.transform, "Templates"));
        save.templates.templateInfo = Wire(Add<TemplateInfo>(save.templates.transform, "Info"));
        save.templates.toggleGroup = Add<ToggleGroup>(save.templates.transform, "Layouts");
        save.templates.toggleGroup.allowSwitchOff = true;
        // One button is made per ship template asset. The template facts call Single on this list,
        // so they rely on exactly one template being loaded.
        save.templates.templateButtons = new System.Collections.Generic.List<TemplateButton>();
        foreach (ShipTemplate layout in Assets.shipTemplates.Values)
        {
            TemplateButton button = Wire(Add<TemplateButton>(save.templates.toggleGroup.transform, layout.shipName));
            button.id = layout.ID;
            // All template buttons share one toggle group, so picking a layout turns the previous
            // choice off.
            button.toggle.group = save.templates.toggleGroup;
            save.templates.templateButtons.Add(button);
        }
        // The editor scene's controls call their screens' handlers.
        menu.deleteRoomToggle.onValueChanged.AddListener(menu.DeleteRoomTool);
        menu.hullsDropDown.onValueChanged.AddListener(menu.OnHullSelected);
        Toggle pointDefence = Add<Toggle>(menu.transform, "PointDefence");
        // Starting on without notifying means the first click turns it off and calls
        // TogglePointDefence with false, which the checklist fact checks through showPointDefence.
        pointDefence.SetIsOnWithoutNotify(true);
        pointDefence.onValueChanged.AddListener(menu.TogglePointDefence);
        save.saveText.onValueChanged.AddListener(save.SubmitFileName);
        save.saveAs2Button.onClick.AddListener(save.SaveShipAs);
        save.saveButton.onClick.AddListener(save.QuickSaveShip);
        save.loadButton.onClick.AddListener(save.LoadShip);
        save.templates.buildTemplate.onClick.AddListener(save.LoadTemplate);
        // The Yes button lives under saveOverride and is clicked by name once the prompt is shown.
        Add<Button>(save.saveOverride.transform, "Yes").onClick.AddListener(save.SaveShip);
        Add<Button>(save.transform, "LoadList").onClick.AddListener(save.LoadShipPathData);
        Dropdown path = Add<Dropdown>(save.transform, "Path");
        // Option index 0 is player ships, 1 is stations and 2 is AI ships; the save fact sets
        // value 1 to write under the station path.
        path.AddOptions(new System.Collections.Generic.List<string> { "Player ships", "Stations", "AI ships" });
        path.onValueChanged.AddListener(save.SwitchPath);

        ShipBuilder builder = Add<ShipBuilder>(root.transform, "Builder");
        builder.shipPrefab = Resources.Load<GameObject>("Prefabs/Ships/Ship").transform;
        builder.selectionBox = Add<SelectionBoxTile>(null, "Selection Box");
        // The selection box gets its own Material built from the controller's first hull material
        // rather than that material itself.
        builder.selectionMaterial = new Material(controller.hullMaterials[0]);
        builder.shipBuilderMenu = menu;
        save.shipBuilder = builder;
        // Activating the root runs Awake on the menu, save screen and builder with all their
        // fields already set.
        root.SetActive(true);
        return builder;
    }

    static Ship Await(Func<Ship> built)
    {
        // Polls up to 600 frames, stopping as soon as the function returns a ship. Lambdas such as
        // save.ship != old ? save.ship : null make it wait for a different ship rather than any
        // ship.
        for (int i = 0; i < 600 && built() == null; i++) Host.Step();
        // The function is evaluated again for the assert and once more for the result, so it must
        // give the same answer on each call.
        Assert.True(built() != null);
        return built();
    }

    // A scene's SpawnShip queues its design on Start; the controller builds it into fly mode.
    [Fact]
    public void SpawnShip_BuildsTheDesignIntoAFlyingShip()
    {
        Player();
        GameObject go = new GameObject("Spawn");
        // The spawner's fields are set while the object is inactive, so its Start, which queues
        // the design, already sees the name and template ID.
        go.SetActive(false);
        go.transform.position = new Vector3(300, 0, -120);
        SpawnShip spawn = go.AddComponent<SpawnShip>();
        spawn.shipNames = new[] { "Starter" };
        spawn.templateID = 1;
        go.SetActive(true);

        Ship ship = Await(() => spawn.ship);
        // Extra frames let the controller finish building before the flying state is checked.
        Host.Run(30);

        Assert.True(spawn.loaded);
        Assert.True(ship.enabled && ship.gameObject.activeSelf);
        Assert.Equal("Starter", ship.shipName);
        Assert.Equal(1, ship.shipGrid.TemplateID);
        Assert.Equal(new Vector3(300, 0, -120), ship.rigid.transform.position);
        Assert.True(ship.shipHealth.isPlayerShip);
        Assert.Single(ship.shipGrid.rooms);
        // Nine tiles at 75 hit points each, times 1.1, gives 742.5. The tile count matches the
        // nine asserted for stats.tiles below.
        Assert.Equal(9 * 75 * 1.1f, ship.shipHealth.maxHP, 3);
        Assert.Equal(ship.shipHealth.maxHP, ship.shipHealth.hp);
        Assert.Equal(ship.shipGrid.GetShipMass(), ship.rigid.mass);
        Assert.Equal(9, ship.stats.tiles);
        Assert.Equal(60, ship.stats.topSpeed);
        Assert.True(ship.HasEngine() && ship.hasCockpit && ship.hasPowerCore);
        Assert.NotEmpty(ship.shield.mesh.sharedMesh.triangles);
        Assert.Same(ship.shield.mesh.sharedMesh, ship.shield.physicsShieldCollider.sharedMesh);
        MeshCollider[] colliders = ship.physicsShip.GetComponentsInChildren<MeshCollider>();
        // The physics ship carries exactly two mesh colliders, and each must be convex.
        Assert.Equal(2, colliders.Length);
        Assert.All(colliders, c => Assert.True(c.convex));
        Assert.Contains(ship, Sensors.allShipsInScene);
        // The AI DPS condition stays at zero after a player ship is built.
        Assert.Equal(0, GameData.intConditions[(int)ConditionKeys.AIShipDPS].value);
        NoErrors();
    }

    /// <summary>
    /// Reads a saved design straight from disk under the given path and name, without going through
    /// the save screen.
    /// </summary>
    static ShipGrid Read(GenericPaths path, string name) => XmlParser.LoadData<ShipGrid>(GamePath.GetGenericPath(path, name));

    /// <summary>
    /// The first save-as writes an empty design. The second, under a name that now exists, only
    /// raises the prompt, so the file still holds no parts until Yes is clicked.
    /// </summary>
    [Fact]
    public void SaveShipAs_AsksBeforeOverwriting_SaveShipAndQuickSaveWriteUnderTheName()
    {
        new PlayerData().Init();
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        ShipGrid grid = save.ship.shipGrid;
        save.saveText.text = "Test Design";
        // The grid is still empty at this point, which the file read below confirms.
        Click(save.saveAs2Button);
        // World position (9, 0, 9) is tile (3, 3) at 3 units per tile.
        grid.CreateTileObject(Assets.GetShipObjectPlaceable(1101), new Vector3(9, 0, 9), Quaternion.identity, ShipPlaceableObjectType.Avionics);

        Click(save.saveAs2Button);
        Assert.True(save.saveOverride.activeSelf);
        Assert.Empty(Read(GenericPaths.PlayerShipData, "Test Design").shipObjects);
        Click(save.saveOverride.transform, "Yes");
        Assert.Single(Read(GenericPaths.PlayerShipData, "Test Design").shipObjects);

        grid.CreateTileObject(Assets.GetShipObjectPlaceable(1103), new Vector3(6, 0, 6), Quaternion.identity, ShipPlaceableObjectType.Avionics);
        // Quick save writes under the current name without asking, so the file now holds both
        // parts.
        Click(save.saveButton);
        Assert.Equal(2, Read(GenericPaths.PlayerShipData, "Test Design").shipObjects.Count);

        // The path dropdown is the only Dropdown under the save screen. Switching it to index 1
        // makes the next quick save go to the station folder.
        save.GetComponentInChildren<Dropdown>().value = 1;
        Click(save.saveButton);
        Assert.Contains("Test Design", SaveLoadShip.LoadShipPathData(GenericPaths.StationData));
        Assert.Equal(2, Read(GenericPaths.StationData, "Test Design").shipObjects.Count);
        // The AI ship folder is only read here and already lists a Scout design.
        Assert.Contains("Scout", SaveLoadShip.LoadShipPathData(GenericPaths.AIShipData));
    }

    /// <summary>
    /// With 150 money and a template costing 100, the first build leaves 50. A second build of the
    /// same template costs nothing and takes no extra parts from stock.
    /// </summary>
    [Fact]
    public void Templates_ShowUnlockedLayouts_LoadTemplateChargesOnceAndTakesItsParts()
    {
        new PlayerData().Init();
        PlayerData.GiveMoney(150);
        PlayerData.GivePart(1101, 1);
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        Templates templates = save.templates;
        TemplateButton scout = templates.templateButtons.Single();
        // The only template button stays hidden until the template is unlocked and the inventory
        // view is refreshed.
        Assert.False(scout.gameObject.activeSelf);

        PlayerData.UnlockTemplate(1);
        templates.UpdateInventoryAmount();
        Assert.True(scout.gameObject.activeSelf);
        Click(scout.toggle);
        // One frame lets the info panel pick up the selected template before its title and price
        // are read.
        Host.Step();
        Assert.Equal(1, templates.templateInfo.ID);
        Assert.Equal("Scout", templates.templateInfo.titel.text);
        Assert.True(templates.buildTemplate.interactable);
        Assert.Equal("Unlock for: 100", templates.buildTemplateText.text);

        Ship empty = save.ship;
        Click(templates.buildTemplate);
        // 150 minus the 100 shown on the button leaves 50, and the template is now flagged as
        // built.
        Assert.Equal(50, PlayerData.Money);
        Assert.True(PlayerData.GetTempalte(1).build);
        Ship layout = Await(() => save.ship != empty ? save.ship : null);
        Assert.Equal(1, layout.shipGrid.TemplateID);
        // The layout holds the one cockpit, and the single 1101 in the inventory has been used for
        // it, leaving zero.
        Assert.Equal(new[] { 1101 }, layout.shipGrid.shipObjects.Where(o => o.shipObject != null).Select(o => o.ID));
        Assert.Equal(0, PlayerData.AmountOfParts(1101));

        Click(templates.buildTemplate);
        Ship again = Await(() => save.ship != layout ? save.ship : null);
        // Money stays at 50 on the rebuild, and the cockpit is still filled even though no 1101 is
        // left in stock.
        Assert.Equal(50, PlayerData.Money);
        Assert.Equal(new[] { 1101 }, again.shipGrid.shipObjects.Where(o => o.shipObject != null).Select(o => o.ID));
        Assert.Equal(0, PlayerData.AmountOfParts(1101));
        NoErrors();
    }

    /// <summary>
    /// The template is unlocked and flagged as built first, so the layout is built here without any
    /// money being given.
    /// </summary>
    [Fact]
    public void LoadShip_KeepsTheTemplateIdTheDesignWasSavedWith()
    {
        new PlayerData().Init();
        PlayerData.UnlockTemplate(1);
        PlayerData.ToggleTemplateBuild(1, true);
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        Ship empty = save.ship;
        Click(save.templates.templateButtons.Single().toggle);
        Click(save.templates.buildTemplate);
        Ship layout = Await(() => save.ship != empty ? save.ship : null);
        Assert.Equal(1, layout.shipGrid.TemplateID);

        // Clicks the save screen's child named LoadList, whose listener fills the load list before
        // an entry is picked by its label.
        Click(save, "LoadList");
        Click(save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Starter"));
        Click(save.loadButton);
        Ship starter = Await(() => save.ship != layout ? save.ship : null);
        Assert.Equal("Starter", starter.shipGrid.saveName);
        // The Starter design loads with its own template ID of 0 rather than the 1 of the layout
        // it replaced.
        Assert.Equal(0, starter.shipGrid.TemplateID);
    }

    // ---- The builder, driven by the mouse and keys over the build plane ----

    static void Point(int x, int z) => Input.SetMousePosition(Camera.main.WorldToScreenPoint(new Vector3(x * 3, 0, z * 3)));

    static void Press(KeyCode key)
    {
        // The key is held for one frame and released on the next, so the builder sees one press
        // and one release.
        Input.SetKey(key, true);
        Host.Step();
        Input.SetKey(key, false);
        Host.Step();
    }

    static void Click(int button)
    {
        // KeyCode.Mouse0 plus the button index gives Mouse0 for 0, used to place, and Mouse1 for
        // 1, used below to remove or deselect. An extra frame follows the release.
        Press(KeyCode.Mouse0 + button);
        Host.Step();
    }

    static void Pick(ShipBuilderMenu menu, int tab, Func<PartButtonBuilder, bool> which)
    {
        // Tabs allow switch-off, so clicking a tab that is already on would close it; it is only
        // clicked when off.
        if (!menu.mainToggles[tab].isOn)
            Click(menu.mainToggles[tab]);
        Click(menu.subGroup[tab].toggles.First(which).toggle);
        // Two frames give the builder time to take up the picked part before the facts move the
        // pointer.
        Host.Run(2);
    }

    /// <summary>With Shift held, the picked part turned once (E) is placed at (x1, z), then at (x2, z).</summary>
    static void PlaceTurned(int x1, int x2, int z)
    {
        // The pointer is aimed at the world point of the tile at 3 units per index, so tile (2, 4)
        // is projected from (6, 0, 12).
        Point(x1, z);
        // E is pressed once before any click, and the facts read the placed parts back with a
        // rotation of 90.
        Press(KeyCode.E);
        // Shift is held across both clicks, and the facts then find a placed part at both tiles.
        Input.SetKey(KeyCode.LeftShift, true);
        Click(0);
        Point(x2, z);
        // One frame lets the builder follow the pointer to the second tile before the click.
        Host.Step();
        Click(0);
        Input.SetKey(KeyCode.LeftShift, false);
    }

    static Tile TileAt(int x, int z) => ShipBuilder.currentShip.shipGrid.tiles[x, z];

    /// <summary>
    /// SingleOrDefault returns null for an empty tile and throws if a tile holds more than one
    /// object.
    /// </summary>
    static EventTreeSystem.ShipObjectData PartAt(int x, int z) => TileAt(x, z).ShipObjects.SingleOrDefault();

    /// <summary>
    /// After the cockpit is placed, both the inventory and its button show none left. Two engines
    /// placed from three leave one. A right-click on an empty tile only clears the selection, while
    /// a right-click on an engine removes it and returns it to stock.
    /// </summary>
    [Fact]
    public void ShipBuilder_PlacesRotatesAndDeletesPartsWithTheMouse()
    {
        new PlayerData().Init();
        PlayerData.GivePart(1101, 1);
        PlayerData.GivePart(1102, 3);
        ShipBuilderMenu menu = Editor(8, 8).shipBuilder.shipBuilderMenu;
        Ship ship = ShipBuilder.currentShip;

        Pick(menu, 0, t => t.id == 1101);
        Point(3, 3);
        Host.Step();
        Click(0);
        Assert.IsType<CockpitObject>(PartAt(3, 3).shipObject);
        Assert.True(ship.hasCockpit);
        Assert.Equal(0, PlayerData.AmountOfParts(1101));
        Assert.False(menu.subGroup[0].toggles.Single(t => t.id == 1101).toggle.interactable);
        Assert.True(menu.checks[0]);

        Pick(menu, 0, t => t.id == 1102);
        PlaceTurned(2, 4, 4);
        Assert.Equal(90, PartAt(2, 4).rotiation);
        Assert.Equal(90, PartAt(4, 4).rotiation);
        Assert.Equal(1, PlayerData.AmountOfParts(1102));
        Assert.True(ship.HasEngine() && menu.checks[2]);
        // The two engines at (2, 4) and (4, 4) both count as Normal boost engines.
        Assert.Equal(2, ship.hasEngine[(int)EngineObject.BoostType.Normal]);

        Point(2, 2);
        Host.Step();
        // Nothing stands at (2, 2), so the right-click only drops the picked part and the selected
        // type, giving no part back.
        Click(1);
        Host.Run(2);
        Assert.Null(PartAt(2, 2));
        Assert.False(menu.subGroup[0].toggleGroup.AnyTogglesOn());
        Assert.Equal(BuildableTypes.None, menu.selectedBuildableType);
        Assert.Equal(1, PlayerData.AmountOfParts(1102));

        Point(4, 4);
        Host.Run(2);
        // The engine is kept before removal so it can be destroyed a second time below.
        ShipObject engine = PartAt(4, 4).shipObject;
        Click(1);
        Host.Run(2);
        Assert.Null(PartAt(4, 4));
        Assert.Equal(2, PlayerData.AmountOfParts(1102));
        // Removing one engine raises stock from 1 to 2 and lowers the Normal engine count from 2
        // to 1.
        Assert.Equal(1, ship.hasEngine[(int)EngineObject.BoostType.Normal]);
        // A part already destroyed gives nothing back when it is destroyed again.
        engine.DestroyObject(ref ship.shipGrid, true, true);
        Assert.Equal(2, PlayerData.AmountOfParts(1102));
        NoErrors();
    }

    /// <summary>
    /// Dragging from tile (5, 2) to (6, 4) covers a 2 by 3 block of six tiles, forming room number
    /// 2. The auxiliary part at world (15, 0, 6), which is tile (5, 2), is taken off and returned,
    /// raising stock from 1 to 2.
    /// </summary>
    [Fact]
    public void StationEditor_DragsARoomAndTheDeleteToolReturnsItsTilesToTheHull()
    {
        new PlayerData().Init();
        PlayerData.GivePart(1202, 1);
        ShipBuilderMenu menu = Editor(8, 8).shipBuilder.shipBuilderMenu;
        ShipGrid grid = ShipBuilder.currentShip.shipGrid;
        grid.CreateTileObject(Assets.GetShipObjectPlaceable(1202), new Vector3(15, 0, 6), Quaternion.identity, ShipPlaceableObjectType.Auxiliary);

        Pick(menu, 0, t => t.name == "Generic");
        Assert.Equal(BuildableTypes.Rooms, menu.selectedBuildableType);
        Point(5, 2);
        Host.Step();
        // The button is held down across frames instead of clicked, so the builder sees a drag
        // from the first tile to the second.
        Input.SetMouseButton(0, true);
        Host.Step();
        Point(6, 4);
        Host.Run(2);
        Input.SetMouseButton(0, false);
        Host.Run(2);

        Assert.Equal(2, grid.rooms.Count);
        Assert.Equal(6, grid.rooms[1].tiles.Count);
        Assert.All(grid.rooms[1].tiles, t => Assert.Equal(RoomBiomeType.Generic, t.roomBiomeType));
        Assert.Equal(2, TileAt(6, 3).roomNumber);
        Assert.NotNull(TileAt(4, 3).Walls[1]);
        Assert.Null(PartAt(5, 2));
        Assert.Equal(2, PlayerData.AmountOfParts(1202));

        // Clicking the delete toggle switches the selected buildable type to Tools.
        Click(menu.deleteRoomToggle);
        Assert.Equal(BuildableTypes.Tools, menu.selectedBuildableType);
        Point(3, 2);
        Host.Step();
        Input.SetMouseButton(0, true);
        Host.Step();
        // Dragging along x = 3 from z 2 to z 4 covers three tiles. After it, (3, 3) belongs to no
        // room and the rooms hold 12 tiles in all.
        Point(3, 4);
        Host.Step();
        Input.SetMouseButton(0, false);
        Host.Run(2);
        Assert.Equal(0, TileAt(3, 3).roomNumber);
        Assert.Equal(12, grid.rooms.Sum(r => r.tiles.Count));
        NoErrors();
    }

    static ShipObjectPlaceable Place(ShipGrid grid, int id, int x, int z, float rot = 0)
    {
        // Tile (x, z) maps to world (x * 3, 0, z * 3) with the given turn about the y axis, and
        // the part type is looked up from the asset index.
        grid.CreateTileObject(Assets.GetShipObjectPlaceable(id), new Vector3(x * 3, 0, z * 3), Quaternion.Euler(0, rot, 0), Assets.shipPlacebleObjectsIndex[id].type);
        // The new part is taken as the last entry in shipObjects, so this relies on
        // CreateTileObject appending it.
        return (ShipObjectPlaceable)grid.shipObjects.Last().shipObject;
    }

    static ShipObjectPlaceable Preview(int id, int x, int z, float rot = 0)
    {
        // A separate instance of the asset, not added to the grid, used only to ask whether it
        // would fit.
        ShipObjectPlaceable preview = UnityEngine.Object.Instantiate(Assets.GetShipObjectPlaceable(id));
        preview.transform.position = new Vector3(x * 3, 0, z * 3);
        preview.transform.eulerAngles = new Vector3(0, rot, 0);
        return preview;
    }

    /// <summary>
    /// Checks the preview against the current builder ship's grid and discards the out value.
    /// </summary>
    static bool Fits(ShipObjectPlaceable preview) => preview.CanPlace(out _, ShipBuilder.currentShip.shipGrid);

    static void Remove(ShipObjectPlaceable part)
    {
        // DestroyObject takes the grid by ref, so a local variable holding the grid is passed.
        ShipGrid grid = ShipBuilder.currentShip.shipGrid;
        part.DestroyObject(ref grid, true, true);
    }

    /// <summary>
    /// The six parts placed directly on the grid together tick all nine checks. The menu then shows
    /// power as used out of available, and the stats text lists the class, tile count and mass.
    /// </summary>
    [Fact]
    public void Checklist_TicksEachNeedAndTheMenuShowsStatsHullRoofAndPointDefence()
    {
        new PlayerData().Init();
        PlayerData.GiveMoney(500);
        ShipBuilder builder = Editor(8, 8).shipBuilder;
        ShipBuilderMenu menu = builder.shipBuilderMenu;
        Ship ship = ShipBuilder.currentShip;
        // The player is given the builder's ship as the owned ship before the menu's next frame.
        PlayerData.player = new InputPlayer { ownedShip = ship };
        Host.Step();
        // An empty design cannot be built, and the first check toggle's object is still shown.
        Assert.False(menu.canBuild);
        Assert.True(menu.toggles[0].toggle.gameObject.activeSelf);

        Place(ship.shipGrid, 1101, 3, 3);
        Place(ship.shipGrid, 1103, 2, 2);
        Place(ship.shipGrid, 1102, 2, 4, 180);
        Place(ship.shipGrid, 1104, 4, 4);
        Place(ship.shipGrid, 1202, 4, 2);
        Place(ship.shipGrid, 1203, 3, 2);
        Host.Step();
        // The power bar shows the 3 used of 4 from the first frame, as its label reads; the turning
        // bar its figure within its fixed range.
        Assert.Equal("3\\4", menu.shipInfoStats[0].stat.text);
        // The power row's first slider carries the 3 units used, matching the "3\4" label.
        Assert.Equal(3, menu.shipInfoStats[0].slider1.value);
        // The last stats row reads -0.8 in its second slider.
        Assert.Equal(-0.8f, menu.shipInfoStats[6].slider2.value);
        Host.Step();
        // The checks are read only after a second frame.
        Assert.All(menu.checks, Assert.True);
        Assert.True(menu.canBuild && menu.buildShipButton.interactable);
        Assert.False(menu.toggles[0].toggle.gameObject.activeSelf);
        Assert.Equal("500", menu.wallet.text);
        string[] stats = menu.shipStats.text.Split('\n');
        // The first seven lines of the stats text are the class, the nine tiles, the grid's mass
        // and the figures 0, 0, 0 and 600. The last line reads 6.
        Assert.Equal(new[] { "Fighter", "9", ship.shipGrid.GetShipMass().ToString(), "0", "0", "0", "600" }, stats.Take(7));
        Assert.Equal("6", stats.Last());

        // Setting a filter on the first container unticks check 8 and with it canBuild.
        ship.containers[0].crateFilter = CrateType.Generic;
        Host.Step();
        Assert.False(menu.checks[8]);
        Assert.False(menu.canBuild);

        // Choosing hull 1 copies glossiness from shipHulls[1]'s second and third materials into
        // hullMaterials[1] and [2], which the asserts below read.
        controller.shipHulls[1].materials[1].SetFloat("_Glossiness", 0.25f);
        controller.shipHulls[1].materials[2].SetFloat("_Glossiness", 0.75f);
        menu.hullsDropDown.value = 1;
        Assert.Equal(1, PlayerData.selectedHull);
        Assert.Equal(0.25f, controller.hullMaterials[1].GetFloat("_Glossiness"));
        Assert.Equal(0.75f, controller.hullMaterials[2].GetFloat("_Glossiness"));
        // Hull type 1 maps to Beta, and AI type 2 to Brawler.
        builder.SetShipHullType(1);
        Assert.Equal(HullBiomeType.Beta, ship.shipGrid.hullBiomeType);
        builder.SetShipAI(2);
        Assert.Equal(PilotBehavior.PilotType.Brawler, ship.shipGrid.pilotType);

        // ToggleRoof(false) hides the roof on tile (3, 3), and true shows it again.
        menu.ToggleRoof(false);
        Assert.False(ship.roofActive);
        Assert.False(TileAt(3, 3).roof.shipObject.gameObject.activeSelf);
        menu.ToggleRoof(true);
        Assert.True(TileAt(3, 3).roof.shipObject.gameObject.activeSelf);
        // The PointDefence toggle was set on without notifying, so this click turns it off.
        Click(menu, "PointDefence");
        Assert.False(ShipBuilderMenu.showPointDefence);
        NoErrors();
    }

    /// <summary>
    /// Cockpit 1101 and core 1103 both fit on an empty grid, neither fits once one of each is
    /// placed, and both fit again after removal. Two heat sinks give 12 dissipation; one gives 6.
    /// </summary>
    [Fact]
    public void CockpitAndPowerCore_AShipTakesOneOfEach_HeatSinksAddUp()
    {
        new PlayerData().Init();
        Editor(8, 8);
        Ship ship = ShipBuilder.currentShip;
        ShipObjectPlaceable cockpitPreview = Preview(1101, 3, 3), corePreview = Preview(1103, 3, 3);
        Assert.True(Fits(cockpitPreview) && Fits(corePreview));

        ShipObjectPlaceable cockpit = Place(ship.shipGrid, 1101, 2, 2);
        ShipObjectPlaceable core = Place(ship.shipGrid, 1103, 4, 4);
        Assert.False(Fits(cockpitPreview));
        Assert.False(Fits(corePreview));
        // Cockpit and core together give two combat slots, dropping to zero when both are removed.
        Assert.Equal(2, ship.combatSlots);
        // Heat sink 1203 fits neither on the cockpit's tile (2, 2) nor at (1, 3).
        Assert.False(Fits(Preview(1203, 2, 2)));
        Assert.False(Fits(Preview(1203, 1, 3)));

        Remove(cockpit);
        Remove(core);
        Assert.True(Fits(cockpitPreview) && Fits(corePreview));
        Assert.Equal(0, ship.combatSlots);
        // Removing the cockpit returns it to stock.
        Assert.Equal(1, PlayerData.AmountOfParts(1101));

        ShipObjectPlaceable sink = Place(ship.shipGrid, 1203, 2, 3);
        Place(ship.shipGrid, 1203, 3, 3);
        // Two sinks give 12, so each adds 6, as removing one confirms.
        Assert.Equal(12, ship.heatDissipation);
        Remove(sink);
        Assert.Equal(6, ship.heatDissipation);
    }

    /// <summary>
    /// Extension 1004 fits only on the tile claimed behind the head or the last extension. Removing
    /// the back extension unlinks it, and removing the head removes the whole chain and returns
    /// every part.
    /// </summary>
    [Fact]
    public void RailgunChain_GrowsBehindTheHeadAndComesOffFromTheBack()
    {
        new PlayerData().Init();
        Editor(8, 8);
        ShipGrid grid = ShipBuilder.currentShip.shipGrid;
        // With no railgun head on the grid, the extension fits nowhere.
        Assert.False(Fits(Preview(1004, 3, 3)));

        RailgunPart head = (RailgunPart)Place(grid, 1003, 3, 4);
        Host.Step();
        // The head at (3, 4) has claimed (3, 3) one frame later.
        Assert.Equal(TileClaim.Claimed, TileAt(3, 3).claim);
        Assert.False(Fits(Preview(1004, 2, 3)));
        // Only the claimed tile behind the head takes an extension; (2, 3) beside it does not.
        Assert.True(Fits(Preview(1004, 3, 3)));
        RailgunExtension first = (RailgunExtension)Place(grid, 1004, 3, 3);
        Host.Step();
        Assert.Same(first, head.firstPart);
        Assert.False(Fits(Preview(1004, 3, 3)));
        RailgunExtension second = (RailgunExtension)Place(grid, 1004, 3, 2);
        Host.Step();
        Assert.Same(second, first.backwardPart);
        Assert.Same(head, second.parent);
        Assert.Equal(2, head.extentions);
        // With two extensions, the claim has moved to (3, 1), behind the second one.
        Assert.Equal(TileClaim.Claimed, TileAt(3, 1).claim);

        Remove(second);
        // ReferenceEquals tests for a real null reference rather than Unity's destroyed-object
        // equality, so this shows the link itself was cleared.
        Assert.True(ReferenceEquals(first.backwardPart, null));
        // The remaining chain counts one part from the first extension.
        Assert.Equal(1, head.firstPart.Count(0));
        Host.Step();
        // The head's extension count has dropped by the next frame.
        Assert.Equal(1, head.extentions);

        second = (RailgunExtension)Place(grid, 1004, 3, 2);
        Remove(head);
        Host.Step();
        // Unity's == reports destroyed objects as null, so both extensions were destroyed along
        // with the head.
        Assert.True(first == null && second == null);
        Assert.Equal(1, PlayerData.AmountOfParts(1003));
        // The three extensions placed over the fact, counting the second one twice, all return to
        // stock.
        Assert.Equal(3, PlayerData.AmountOfParts(1004));
        Assert.DoesNotContain(grid.shipObjects, o => o.shipObject != null);
    }

    /// <summary>
    /// The laser caster at (2, 2) sets a direction of (0, 1) on tiles in its path, such as (2, 4).
    /// A bender placed in that beam at 180 degrees turns the beam to (1, 0) along z = 4.
    /// </summary>
    [Fact]
    public void LaserBender_SitsOnlyInTheCastersBeamAndTurnsIt()
    {
        new PlayerData().Init();
        Editor(8, 8);
        ShipGrid grid = ShipBuilder.currentShip.shipGrid;
        Place(grid, 1005, 2, 2);
        Host.Step();
        Assert.Equal(new Vector2(0, 1), TileAt(2, 4).laserDir);
        // Tile (3, 4) lies outside the caster's beam, so the bender does not fit there.
        Assert.False(Fits(Preview(1006, 3, 4, 180)));

        ShipObjectPlaceable preview = Preview(1006, 2, 4, 90);
        Assert.True(Fits(preview));
        // CanPlace turns the 90 degree preview to 270 when it fits at (2, 4).
        Assert.Equal(270, (int)preview.transform.eulerAngles.y);
        Place(grid, 1006, 2, 4, 180);
        Host.Step();
        Assert.Equal(new Vector2(1, 0), TileAt(3, 4).laserDir);
        Assert.Equal(new Vector2(1, 0), TileAt(4, 4).laserDir);
        // Tile (3, 3) lies off both the original and the turned beam, so it holds no direction.
        Assert.Equal(Vector2.zero, TileAt(3, 3).laserDir);
    }

    // The design round trip: a part that keeps the tiles in front of it free claims the same strip once loaded.
    [Fact]
    public void DesignRoundTrip_APartThatBlocksTheTilesInFrontClaimsTheSameTilesWhenLoaded()
    {
        new PlayerData().Init();
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        // The flag is set on the object Assets returns for 1104 before the part is placed.
        Assets.GetShipObjectPlaceable(1104).BlockBuildebleForward = true;
        Place(save.ship.shipGrid, 1104, 4, 3, 90);
        // Turned 90 degrees at (4, 3), the part claims the tiles in front of it, (5, 3) and (6,
        // 3).
        Assert.Equal(TileClaim.Claimed, TileAt(5, 3).claim);
        Assert.Equal(TileClaim.Claimed, TileAt(6, 3).claim);
        save.saveText.text = "Test Design";
        Click(save.saveAs2Button);

        Click(save, "LoadList");
        Click(save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Test Design"));
        Ship old = save.ship;
        Click(save.loadButton);
        Await(() => save.ship != old ? save.ship : null);
        // After loading, the same two tiles are claimed, and (2, 3) on the other side of the part
        // is still empty.
        Assert.Equal(new[] { TileClaim.Claimed, TileClaim.Claimed, TileClaim.Empty }, new[] { 5, 6, 2 }.Select(x => TileAt(x, 3).claim));
        Assert.Equal(90, PartAt(4, 3).rotiation);
    }

    // ---- The hangar: the player's ship is copied into the builder and rebuilt ----

    /// <summary>
    /// The hangar: the builder scene, the spawned player on foot with its UI, and the hangar console
    /// with the trigger a character uses it by, as the station's scene holds it.
    /// </summary>
    HangerObject Hangar(Ship owned)
    {
        // The builder scene here is 8 by 8, but the hangar's own shipSize of 20 by 20 is what a
        // new design uses.
        ShipBuilder builder = Builder(8, 8);
        SpawnPlayer();
        // Null here means a player with no ship, which the hangar facts use to get a fresh design.
        PlayerData.player.ownedShip = owned;
        PlayerData.SectorID = 0;

        HangerObject hangar = Add<HangerObject>(null, "Hangar");
        // The trigger tagged CharacterTrigger, 4 by 2 by 4, is the area a character stands in to
        // use the console.
        BoxCollider trigger = hangar.gameObject.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.tag = "CharacterTrigger";
        trigger.size = new Vector3(4, 2, 4);
        hangar.shipBuilder = builder;
        // A new design's 400 tiles take InitShip more than one frame's budget.
        hangar.shipSize = new Vector2(20, 20);
        hangar.shipSpawnPos = new GameObject("Dry Dock").transform;
        // The dry dock point at (500, 0, 500) is where the rebuilt ship appears.
        hangar.shipSpawnPos.position = new Vector3(500, 0, 500);
        hangar.tableObject = new GameObject("Table");
        Host.Run(2);
        return hangar;
    }

    /// <summary>
    /// The console copies the owned ship into the builder, keeping its template ID and parts.
    /// Building then destroys the old ship and makes the copy the player's ship at the dry dock.
    /// </summary>
    [Fact]
    public void HangerObject_CopiesTheShipIntoTheBuilderAndRebuildsItForThePlayer()
    {
        new PlayerData().Init();
        Player();
        Ship owned = null;
        // A build order for the Starter player design whose callback stores the spawned ship.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(new FactionInstance("Player"), false, "Starter", GenericPaths.PlayerShipData, Vector3.zero, Quaternion.identity, s => owned = s));
        Await(() => owned);
        // A template ID is set so the copy can be checked for keeping it.
        owned.shipGrid.TemplateID = 1;
        HangerObject hangar = Hangar(owned);
        InputPlayer player = PlayerData.player;

        UseAt(hangar);
        Assert.True(ShipBuilder.inBuilder);
        Assert.Same(hangar, player.controllable);
        Ship copy = Await(() => ShipBuilder.currentShip);
        Assert.NotSame(owned, copy);
        Assert.Equal(1, copy.shipGrid.TemplateID);
        Assert.Equal(owned.shipGrid.shipObjects.Select(o => o.ID), copy.shipGrid.shipObjects.Select(o => o.ID));
        Assert.True(hangar.shipBuilder.enabled && hangar.tableObject.activeSelf);
        Assert.Equal(PlayerUIManager.ActiveUI.ShipBuilderUI, player.playerUIManager.currentUI);

        Place(copy.shipGrid, 1203, 3, 2);
        // Building leaves the builder and releases the player's controllable.
        Click(hangar.shipBuilder.shipBuilderMenu.buildShipButton);
        Assert.False(ShipBuilder.inBuilder);
        Assert.Null(player.controllable);
        Ship rebuilt = Await(() => player.ownedShip != owned ? player.ownedShip : null);
        Host.Run(12);

        Assert.Same(copy, rebuilt);
        // == null holds because the old ship was destroyed.
        Assert.True(owned == null);
        Assert.True(rebuilt.shipHealth.isPlayerShip && rebuilt.rigid.isKinematic);
        Assert.Equal(new Vector3(500, 0, 500), rebuilt.rigid.transform.position);
        // The one heat sink added in the builder gives 6, the same per-sink figure as in the
        // cockpit fact.
        Assert.Equal(6, rebuilt.heatDissipation);
        Assert.Equal(1, rebuilt.shipGrid.TemplateID);
        Assert.Same(hangar, rebuilt.hangerObject);
        NoErrors();
    }

    /// <summary>
    /// With no owned ship, the console starts a 20 by 20 design with one room. Leaving drops that
    /// design, and using the console again starts another one.
    /// </summary>
    [Fact]
    public void HangerObject_StartsANewShipForAPlayerWithoutOne()
    {
        new PlayerData().Init();
        HangerObject hangar = Hangar(null);
        UseAt(hangar);
        Ship ship = Await(() => ShipBuilder.currentShip);
        Host.Run(2);
        // The hangar's shipSize sets the new design's width of 20 tiles.
        Assert.Equal(20, ship.shipSizeX);
        Assert.Single(ship.shipGrid.rooms);
        Assert.True(hangar.shipBuilder.enabled);
        // Leaving the editor drops the design; the console opens a new one again.
        Click(hangar.shipBuilder.shipBuilderMenu.exitButton);
        Host.Step();
        Assert.False(ShipBuilder.inBuilder);
        // The player steps away from the console and back before using it again.
        PlayerData.player.character.transform.position += Vector3.back * 10;
        // Moving 10 units back takes the character well outside the 4 by 2 by 4 trigger before the
        // console is used again.
        Host.Step();
        UseAt(hangar);
        Ship design = Await(() => ShipBuilder.currentShip);
        Assert.Single(design.shipGrid.rooms);
        // The first design was destroyed on exit.
        Assert.True(ship == null && hangar.shipBuilder.enabled);
        // The saved starter design, loaded and built, becomes the player's first ship.
        SaveLoadShip save = hangar.shipBuilder.shipBuilderMenu.saveLoadShip;
        // Here the load list is opened through the child named "loadListButton".
        Click(save, "loadListButton");
        Click(save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Starter"));
        Click(save.loadButton);
        Ship starter = Await(() => ShipBuilder.currentShip != design ? ShipBuilder.currentShip : null);
        Host.Run(2);
        Click(hangar.shipBuilder.shipBuilderMenu.buildShipButton);
        // The Starter design built from the console becomes the player's owned ship.
        Assert.Same(starter, Await(() => PlayerData.player.ownedShip));
        NoErrors();
    }

    // A walk-through in the hangar, with clicks on the player UI's builder screen only:
    // a part picked from its tab is placed, rotated and removed; the design is saved under a new
    // name (not under an empty one), loaded back from the load list, and a template is bought.
    [Fact]
    public void HangarBuilderScreen_ClicksPlaceSaveLoadAndBuyATemplate()
    {
        new PlayerData().Init();
        HangerObject hangar = Hangar(null);
        // Two engines, one docking port, 150 money and an unlocked template are given before the
        // console is used.
        PlayerData.GivePart(1102, 2);
        PlayerData.GivePart(1104, 1);
        PlayerData.GiveMoney(150);
        PlayerData.UnlockTemplate(1);
        UseAt(hangar);
        Ship ship = Await(() => ShipBuilder.currentShip);
        ShipBuilderMenu menu = hangar.shipBuilder.shipBuilderMenu;
        SaveLoadShip save = menu.saveLoadShip;
        Host.Run(2);

        // The picked docking port's preview, with its portal, passes over the player at the console.
        Transform character = PlayerData.player.character.transform, parent = character.parent;
        SceneObjectData station = PlayerData.currentStation;
        Pick(menu, 0, t => t.id == 1104);
        Point(0, 0);
        Host.Run(2);
        // Moving the port's preview over the console leaves the character's parent and current
        // station unchanged.
        Assert.Same(parent, character.parent);
        Assert.Same(station, PlayerData.currentStation);

        // The engine's preview takes the port's place a frame after the port's is gone.
        Pick(menu, 0, t => t.id == 1102);
        Host.Step();
        // The two clicks each place an engine, using both engines in stock.
        PlaceTurned(8, 10, 10);
        Assert.Equal(90, PartAt(8, 10).rotiation);
        Assert.Equal(0, PlayerData.AmountOfParts(1102));
        // The pointer still rests on (10, 10), so the right-click removes that engine and returns
        // one to stock.
        Click(1);
        Host.Run(2);
        Assert.Null(PartAt(10, 10));
        Assert.Equal(1, PlayerData.AmountOfParts(1102));

        Click(save.saveAsButton);
        // With the name field empty, save-as writes no entry with an empty name.
        Click(save.saveAs2Button);
        Assert.DoesNotContain("", SaveLoadShip.LoadShipPathData(GenericPaths.PlayerShipData));
        save.saveText.text = "Test Design";
        Click(save.saveAs2Button);
        Assert.True(File.Exists(GamePath.GetGenericPath(GenericPaths.PlayerShipData, "Test Design")));
        Assert.True(save.loadButton.interactable);
        // Saved as the same name again, the overwrite prompt's No gives the buttons back.
        Click(save.saveAsButton);
        Click(save.saveAs2Button);
        // No closes the prompt and leaves the save-as and load buttons usable again.
        Click(save.saveOverride.transform, "No");
        Assert.False(save.saveOverride.activeSelf);
        Assert.True(save.saveAsButton.interactable && save.loadButton.interactable);

        Click(save, "loadListButton");
        Click(save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Test Design"));
        Click(save.loadButton);
        Ship loaded = Await(() => ShipBuilder.currentShip != ship ? ShipBuilder.currentShip : null);
        Assert.Same(loaded, save.ship);
        Assert.Equal(("Test Design", "Test Design"), (save.saveText.text, loaded.shipGrid.saveName));
        // The loaded design holds the one engine that stayed at (8, 10), still turned 90 degrees.
        Assert.Equal(90, Assert.Single(loaded.shipGrid.shipObjects).rotiation);
        Assert.True(save.saveButton.interactable);
        // After loading, two engines are in stock and the repair amount reads its maximum of 100.
        Assert.Equal((2, 100f), (PlayerData.AmountOfParts(1102), menu.repairUI.amount.value));

        Click(save.templates.templateButtons.Single().toggle);
        Click(save.templates.buildTemplate);
        Ship scout = Await(() => ShipBuilder.currentShip != loaded ? ShipBuilder.currentShip : null);
        Assert.Equal(1, scout.shipGrid.TemplateID);
        // 150 minus the template's price of 100 leaves 50, as in the editor fact.
        Assert.Equal(50, PlayerData.Money);
        NoErrors();
    }

    // The order a game load queues: the saved grid becomes the player's flying ship at the checkpoint.
    [Fact]
    public void LoadGameOrder_RebuildsTheSavedGridIntoTheFlyingPlayerShip()
    {
        Player();
        ShipGrid saved = Read(GenericPaths.PlayerShipData, "Starter");
        Ship ship = null;
        // A load-game order builds directly from the grid read from disk, at (40, 0, 40) turned 90
        // degrees.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderLoadGame(saved, new FactionInstance("Player"), new Vector3(40, 0, 40), Quaternion.Euler(0, 90, 0), s => ship = s));
        Await(() => ship);
        Host.Run(5);
        // The ship uses the very grid object that was passed in.
        Assert.Same(saved, ship.shipGrid);
        Assert.Equal(1, ship.faction.factionID);
        Assert.True(ship.shipHealth.isPlayerShip && ship.gameObject.activeSelf);
        Assert.Equal(90, ship.rigid.transform.eulerAngles.y, 3);
        // The Starter file holds five ship objects.
        Assert.Equal(5, ship.shipGrid.shipObjects.Count);
        Assert.NotEmpty(ship.shield.mesh.sharedMesh.triangles);
        NoErrors();
    }
}
