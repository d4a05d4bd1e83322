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
/// Jobs 16 to 18: design a ship in the builder, save and load designs, build a ship into fly mode.
/// The loader's LoadAssets reads the hull, room and part prefabs; the ShipBuildController is the
/// scene object from Prefabs/Ships/ShipBuildController.
/// </summary>
public class ShipsTests : GameTest
{
    readonly ShipBuildController controller;
    readonly string shipsFolder = GamePath.GetGenericPath(GenericPaths.PlayerShipData);

    public ShipsTests()
    {
        LoadAssets.activateEventsOnStart = false;
        // The pool lives as long as the process; a fresh host starts with none of its pieces.
        Assets.assetPool.Clear();
        ShipBuildController.buildOrders.Clear();
        ShipBuildController.complete = true;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        controller = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController")).GetComponent<ShipBuildController>();
        Stopwatch clock = Stopwatch.StartNew();
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);
        Assert.True(LoadAssets.Loaded);
    }

    public override void Dispose()
    {
        foreach (GenericPaths path in new[] { GenericPaths.PlayerShipData, GenericPaths.StationData })
            if (File.Exists(GamePath.GetGenericPath(path, "Test Design"))) File.Delete(GamePath.GetGenericPath(path, "Test Design"));
        PlayerData.player = null;
        LoadAssets.activateEventsOnStart = true;
        base.Dispose();
    }

    static void NoErrors() => Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));

    /// <summary>The player, on foot and outside any station.</summary>
    static InputPlayer Player()
    {
        GameObject body = new GameObject("Player");
        body.SetActive(false);
        PlayerData.player = new InputPlayer { character = body.AddComponent<Character>() };
        return PlayerData.player;
    }


    static T Add<T>(Transform parent, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    /// <summary>Gives each control a script holds (buttons, texts, sliders, audio, plain objects) a child object, as its scene does.</summary>
    static T Wire<T>(T script) where T : Component
    {
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (f.GetValue(script) as UnityEngine.Object != null) continue;
            if (f.FieldType == typeof(GameObject)) f.SetValue(script, new GameObject(f.Name));
            else if (typeof(Selectable).IsAssignableFrom(f.FieldType) || typeof(Graphic).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(AudioSource) || f.FieldType == typeof(ToggleGroup) || f.FieldType == typeof(RectTransform))
                f.SetValue(script, new GameObject(f.Name, f.FieldType == typeof(RectTransform) ? new[] { typeof(RectTransform) } : new[] { f.FieldType }).GetComponent(f.FieldType));
            else continue;
            Component c = f.GetValue(script) as Component;
            (c != null ? c.transform : ((GameObject)f.GetValue(script)).transform).SetParent(script.transform, false);
        }
        return script;
    }

    /// <summary>
    /// The station editor's scene: a camera over the build plane (layer 14), the tooltip, the builder,
    /// its menu with one tab per part group, the save screen and the StationBuilder that starts them.
    /// </summary>
    StationBuilder Editor(int sizeX, int sizeZ)
    {
        Add<EventSystem>(null, "EventSystem");
        GameObject point = new GameObject("Camera Point");
        Camera cam = Add<Camera>(point.transform, "Main Camera");
        cam.tag = "MainCamera";
        cam.gameObject.AddComponent<HighlightsFX>();
        CameraController cc = cam.gameObject.AddComponent<CameraController>();
        cc.audioListenerObj = new GameObject("Listener");
        cam.transform.position = new Vector3(sizeX * 1.5f, 100, sizeZ * 1.5f);
        cam.transform.eulerAngles = new Vector3(90, 0, 0);
        BoxCollider plane = Add<BoxCollider>(null, "Build Plane");
        plane.gameObject.layer = 14;
        plane.size = new Vector3(1000, 0.1f, 1000);

        ToolTipController tips = Add<ToolTipController>(null, "ToolTip");
        tips.toolTip = Add<Text>(Add<RectTransform>(tips.transform, "Box"), "Text");
        tips.partStats = Add<PartStats>(tips.transform, "Part");
        tips.templateStats = Add<TemplateStats>(tips.transform, "Template");

        GameObject root = new GameObject("Station Editor");
        root.SetActive(false);
        ShipBuilderMenu menu = Add<ShipBuilderMenu>(root.transform, "Menu");
        menu.isStationEditor = true;
        menu.layout = Add<ShipLayout>(menu.transform, "Layout");
        menu.repairUI = Wire(Add<RepairUI>(menu.transform, "Repair"));
        menu.repairUI.amount.maxValue = 100;
        menu.mainGroup = Add<ToggleGroup>(menu.transform, "Tabs");
        foreach (ShipPlaceableObjectType type in new[] { ShipPlaceableObjectType.Avionics, ShipPlaceableObjectType.Combat, ShipPlaceableObjectType.Auxiliary })
        {
            Toggle tab = Add<Toggle>(menu.mainGroup.transform, type.ToString());
            tab.group = menu.mainGroup;
            menu.mainToggles.Add(tab);
            ToggleSubGroup group = new ToggleSubGroup(Add<ToggleGroup>(menu.transform, type + " Parts"));
            if (type == ShipPlaceableObjectType.Avionics)
                foreach (RoomBiomeType biome in new[] { RoomBiomeType.Generic, RoomBiomeType.Engineering })
                    group.AddToggle(Wire(Add<PartButtonBuilder>(group.box.transform, biome.ToString())));
            foreach (ShipObjectPlaceable part in Assets.shipPlacebleObjects[type].Values)
            {
                PartButtonBuilder button = Wire(Add<PartButtonBuilder>(group.box.transform, part.partName));
                button.id = part.ID;
                button.isCockPit = part is CockpitObject;
                button.isPowerCore = part is PowerObject power && power.isPowerCore;
                group.AddToggle(button);
            }
            menu.subGroup.Add(group);
        }
        for (int i = 0; i < 9; i++)
        {
            menu.checks.Add(false);
            menu.toggles.Add(new CheckToggle { toggle = new GameObject("Check " + i).transform });
        }
        menu.scrollViewPort = Add<RectTransform>(menu.transform, "Viewport");
        Wire(menu);

        SaveLoadShip save = Wire(Add<SaveLoadShip>(root.transform, "Save Load"));
        save.togglePrefab = new GameObject("Design", typeof(Toggle));
        Add<Text>(save.togglePrefab.transform, "Label");
        save.saveOverride.SetActive(false);
        menu.saveLoadShip = save;
        save.templates = Wire(Add<Templates>(save.transform, "Templates"));
        save.templates.templateInfo = Wire(Add<TemplateInfo>(save.templates.transform, "Info"));
        save.templates.toggleGroup = Add<ToggleGroup>(save.templates.transform, "Layouts");
        save.templates.templateButtons = new System.Collections.Generic.List<TemplateButton>();
        foreach (ShipTemplate layout in Assets.shipTemplates.Values)
        {
            TemplateButton button = Wire(Add<TemplateButton>(save.templates.toggleGroup.transform, layout.shipName));
            button.id = layout.ID;
            button.toggle.group = save.templates.toggleGroup;
            save.templates.templateButtons.Add(button);
        }

        ShipBuilder builder = Add<ShipBuilder>(root.transform, "Builder");
        builder.shipPrefab = Resources.Load<GameObject>("Prefabs/Ships/Ship").transform;
        builder.selectionBox = Add<SelectionBoxTile>(null, "Selection Box");
        builder.selectionMaterial = new Material(controller.hullMaterials[0]);
        builder.shipBuilderMenu = menu;
        save.shipBuilder = builder;

        StationBuilder station = root.AddComponent<StationBuilder>();
        station.shipSize = new Vector2(sizeX, sizeZ);
        station.shipBuilder = builder;
        station.saveLoadShip = save;
        station.playerSpawn = Add<CharacterSpawner>(root.transform, "Spawn");
        station.playerSpawn.gameObject.SetActive(false);
        root.SetActive(true);
        Await(() => save.ship);
        CameraController.CamControleMode = CameraControleMode.BuildMode;
        return station;
    }

    static Ship Await(Func<Ship> built)
    {
        for (int i = 0; i < 600 && built() == null; i++) Host.Step();
        Assert.True(built() != null);
        return built();
    }

    // Job 18: a scene's SpawnShip queues its design on Start; the controller builds it into fly mode.
    [Fact]
    public void SpawnShip_BuildsTheDesignIntoAFlyingShip()
    {
        Player();
        GameObject go = new GameObject("Spawn");
        go.SetActive(false);
        go.transform.position = new Vector3(300, 0, -120);
        SpawnShip spawn = go.AddComponent<SpawnShip>();
        spawn.shipNames = new[] { "Starter" };
        spawn.templateID = 1;
        go.SetActive(true);

        Ship ship = Await(() => spawn.ship);
        Host.Run(30);

        Assert.True(spawn.loaded);
        Assert.True(ship.enabled && ship.gameObject.activeSelf);
        Assert.Equal("Starter", ship.shipName);
        Assert.Equal(1, ship.shipGrid.TemplateID);
        Assert.Equal(new Vector3(300, 0, -120), ship.rigid.transform.position);
        Assert.True(ship.shipHealth.isPlayerShip);
        Assert.Single(ship.shipGrid.rooms);
        Assert.Equal(9 * 75 * 1.1f, ship.shipHealth.maxHP, 3);
        Assert.Equal(ship.shipHealth.maxHP, ship.shipHealth.hp);
        Assert.Equal(ship.shipGrid.GetShipMass(), ship.rigid.mass);
        Assert.Equal(9, ship.stats.tiles);
        Assert.Equal(60, ship.stats.topSpeed);
        Assert.True(ship.HasEngine() && ship.hasCockpit && ship.hasPowerCore);
        Assert.NotEmpty(ship.shield.mesh.sharedMesh.triangles);
        Assert.Same(ship.shield.mesh.sharedMesh, ship.shield.physicsShieldCollider.sharedMesh);
        MeshCollider[] colliders = ship.physicsShip.GetComponentsInChildren<MeshCollider>();
        Assert.Equal(2, colliders.Length);
        Assert.All(colliders, c => Assert.True(c.convex));
        Assert.Contains(ship, Sensors.allShipsInScene);
        Assert.Equal(0, GameData.intConditions[(int)ConditionKeys.AIShipDPS].value);
        NoErrors();
    }

    static Vector3 Grid(EventTreeSystem.ShipObjectData d) => d.gridPosition;

    // Job 17: the save screen writes the builder's ship as design XML, lists it and builds it back.
    [Fact]
    public void SaveShipAs_WritesTheDesignTheLoadScreenListsItAndLoadShipBuildsItBack()
    {
        new PlayerData().Init();
        PlayerData.GivePart(1101, 1);
        StationBuilder station = Editor(8, 8);
        SaveLoadShip save = station.saveLoadShip;
        Ship ship = ShipBuilder.currentShip;
        Assert.Same(ship, save.ship);
        ship.shipGrid.CreateTileObject(Assets.GetShipObjectPlaceable(1101), new Vector3(9, 0, 12), Quaternion.identity, ShipPlaceableObjectType.Avionics);
        ship.shipGrid.CreateTileObject(Assets.GetShipObjectPlaceable(1102), new Vector3(6, 0, 6), Quaternion.Euler(0, 180, 0), ShipPlaceableObjectType.Avionics);

        save.SubmitFileName("Test Design");
        Assert.True(save.saveAs2Button.interactable);
        save.SaveShipAs();
        string file = GamePath.GetGenericPath(GenericPaths.PlayerShipData, "Test Design");
        Assert.True(File.Exists(file));
        Assert.StartsWith("<?xml", File.ReadAllText(file).TrimStart('\uFEFF'));
        Assert.False(save.saveOverride.activeSelf);

        save.LoadShipPathData();
        Toggle listed = save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Test Design");
        listed.isOn = true;
        save.LoadShip();
        Assert.Equal(2, PlayerData.AmountOfParts(1101));
        Assert.Equal(1, PlayerData.AmountOfParts(1102));
        Host.Run(2);
        Assert.True(ship == null);

        Ship loaded = Await(() => ShipBuilder.currentShip);
        Assert.Same(loaded, save.ship);
        Assert.Equal("Test Design", save.saveText.text);
        Assert.Equal("Test Design", loaded.shipGrid.saveName);
        Assert.Equal(new[] { 1101, 1102 }, loaded.shipGrid.shipObjects.Select(o => o.ID));
        Assert.Equal(new Vector3(3, 0, 4), Grid(loaded.shipGrid.shipObjects[0]));
        Assert.Equal(180, loaded.shipGrid.shipObjects[1].rotiation);
        Assert.Equal(9, loaded.shipGrid.rooms[0].tiles.Count);
        Assert.True(loaded.hasCockpit && loaded.HasEngine());
        Assert.True(save.saveButton.interactable);
        Assert.Equal(100, save.shipBuilder.shipBuilderMenu.repairUI.amount.value);
        NoErrors();
    }

    static ShipGrid Read(GenericPaths path, string name) => XmlParser.LoadData<ShipGrid>(GamePath.GetGenericPath(path, name));

    [Fact]
    public void SaveShipAs_AsksBeforeOverwriting_SaveShipAndQuickSaveWriteUnderTheName()
    {
        new PlayerData().Init();
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        ShipGrid grid = save.ship.shipGrid;
        save.SubmitFileName("Test Design");
        save.SaveShipAs();
        grid.CreateTileObject(Assets.GetShipObjectPlaceable(1101), new Vector3(9, 0, 9), Quaternion.identity, ShipPlaceableObjectType.Avionics);

        save.SaveShipAs();
        Assert.True(save.saveOverride.activeSelf);
        Assert.Empty(Read(GenericPaths.PlayerShipData, "Test Design").shipObjects);
        save.SaveShip();
        Assert.Single(Read(GenericPaths.PlayerShipData, "Test Design").shipObjects);

        grid.CreateTileObject(Assets.GetShipObjectPlaceable(1103), new Vector3(6, 0, 6), Quaternion.identity, ShipPlaceableObjectType.Avionics);
        save.QuickSaveShip();
        Assert.Equal(2, Read(GenericPaths.PlayerShipData, "Test Design").shipObjects.Count);

        save.SwitchPath(1);
        save.SaveShip();
        Assert.Contains("Test Design", SaveLoadShip.LoadShipPathData(GenericPaths.StationData));
        Assert.Equal(2, Read(GenericPaths.StationData, "Test Design").shipObjects.Count);
        Assert.Contains("Scout", SaveLoadShip.LoadShipPathData(GenericPaths.AIShipData));
    }

    [Fact]
    public void Templates_ShowUnlockedLayouts_LoadTemplateChargesOnceAndTakesItsParts()
    {
        new PlayerData().Init();
        PlayerData.GiveMoney(150);
        PlayerData.GivePart(1101, 1);
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        Templates templates = save.templates;
        TemplateButton scout = templates.templateButtons.Single();
        Assert.False(scout.gameObject.activeSelf);

        PlayerData.UnlockTemplate(1);
        templates.UpdateInventoryAmount();
        Assert.True(scout.gameObject.activeSelf);
        scout.toggle.isOn = true;
        Host.Step();
        Assert.Equal(1, templates.templateInfo.ID);
        Assert.Equal("Scout", templates.templateInfo.titel.text);
        Assert.True(templates.buildTemplate.interactable);
        Assert.Equal("Unlock for: 100", templates.buildTemplateText.text);

        Ship empty = save.ship;
        save.LoadTemplate();
        Assert.Equal(50, PlayerData.Money);
        Assert.True(PlayerData.GetTempalte(1).build);
        Ship layout = Await(() => save.ship != empty ? save.ship : null);
        Assert.Equal(1, layout.shipGrid.TemplateID);
        Assert.Equal(new[] { 1101 }, layout.shipGrid.shipObjects.Where(o => o.shipObject != null).Select(o => o.ID));
        Assert.Equal(0, PlayerData.AmountOfParts(1101));

        save.LoadTemplate();
        Ship again = Await(() => save.ship != layout ? save.ship : null);
        Assert.Equal(50, PlayerData.Money);
        Assert.Equal(new[] { 1101 }, again.shipGrid.shipObjects.Where(o => o.shipObject != null).Select(o => o.ID));
        Assert.Equal(0, PlayerData.AmountOfParts(1101));
        NoErrors();
    }

    [Fact]
    public void LoadShip_KeepsTheTemplateIdTheDesignWasSavedWith()
    {
        new PlayerData().Init();
        PlayerData.UnlockTemplate(1);
        PlayerData.ToggleTemplateBuild(1, true);
        SaveLoadShip save = Editor(8, 8).saveLoadShip;
        save.templates.templateInfo.ID = 1;
        Ship empty = save.ship;
        save.LoadTemplate();
        Ship layout = Await(() => save.ship != empty ? save.ship : null);
        Assert.Equal(1, layout.shipGrid.TemplateID);

        save.LoadShipPathData();
        save.contentLoadScreen.GetComponentsInChildren<Toggle>().Single(t => t.GetComponentInChildren<Text>().text == "Starter").isOn = true;
        save.LoadShip();
        Ship starter = Await(() => save.ship != layout ? save.ship : null);
        Assert.Equal("Starter", starter.shipGrid.saveName);
        Assert.Equal(0, starter.shipGrid.TemplateID);
    }
}
