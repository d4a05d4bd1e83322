/*
 * Drives the game's save and load paths end to end inside the test host. The constructor boots a
 * loader object with the base data and the managers that saving and loading use, then spawns the
 * player and a Starter ship. Most tests then walk the player into a station, change game state,
 * save through the pause menu's save screen and read the written file back with Read. Saves are
 * awaited through RunUntilSaved. Loads are awaited by stepping until "Load" leaves
 * LoadAssets.somthingIsLoading. All tests share the static PlayerData and GameData state and the
 * save folder held in saves.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveLoadTests : GameTest
{
    /// <summary>
    /// The player's SaveLoadGame, called directly for warp saves and for auto saves with a chosen
    /// name.
    /// </summary>
    readonly SaveLoadGame saveLoad;
    /// <summary>
    /// The Starter ship owned at the start; after a load it is destroyed and compares equal to
    /// null.
    /// </summary>
    readonly Ship ship;
    /// <summary>
    /// The save folder; file names are appended to it directly, as in saves + "Slot.save".
    /// </summary>
    readonly string saves;

    // The loader scene's root (kept across scene loads), booting the base data, with the managers
    // a save and a load use; then the player, spawned with its UI, and the Starter ship.
    public SaveLoadTests()
    {
        var loader = new GameObject("GameLoader");
        loader.AddComponent<LoadAssets>();
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController"), loader.transform);
        Step();
        // The first step starts the asset load. The loop then allows up to 2000 frames, and the
        // assert stops the test rather than letting it run on half-loaded data.
        for (int i = 0; i < 2000 && !LoadAssets.Loaded; i++)
            Step();
        Assert.True(LoadAssets.Loaded);
        // A crate pool with one inactive Generic crate prefab and an empty Generic group, so that
        // Cargo can take crates from it.
        var pool = loader.AddComponent<CratePool>();
        var crate = Child<Crate>("Crate", loader, false);
        crate.indicateCrate = crate.gameObject.AddComponent<IndicateCrate>();
        pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { crate } });
        pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new List<Crate>()));
        loader.AddComponent<EncounterController>();
        loader.AddComponent<FleetManager>();
        // The objects a reset keeps, as the scene's MenuController lists them.
        loader.AddComponent<MenuController>().ignoreDestroy = new[] { "GameLoader", "Asset Pool", "Character", "CamPoint", "Listener", "Player(Clone)", "PlayerUI(Clone)" };
        // AI traffic stays out of these tests: the fleet manager keeps its fleets but does
        // not run them, nor add its trade fleets 2 s on (this loader has no ship pool).
        Step();
        FleetManager.Instance.enabled = false;
        FleetManager.Instance.StopAllCoroutines();
        // The sector is set before the player spawns. The load test later expects sector 0 and
        // scene "0" back.
        PlayerData.SectorID = 0;
        saveLoad = SpawnPlayer().GetComponent<SaveLoadGame>();
        var spawn = new GameObject("ShipSpawn").AddComponent<SpawnShip>();
        spawn.shipNames = new[] { "Starter" };
        spawn.templateID = 1;
        spawn.faction = PlayerData.faction;
        // SpawnShip fills spawn.ship only after some frames, so up to 600 steps are spent waiting
        // for it.
        for (int i = 0; i < 600 && spawn.ship == null; i++)
            Host.Step();
        ship = PlayerData.player.ownedShip = spawn.ship;
        Host.Step();
        saves = GamePath.GetGenericPath(GenericPaths.Savegame);
    }

    /// <summary>
    /// The active state is set before AddComponent, so an inactive object's component does not wake
    /// yet. A null parent leaves the object at the scene root.
    /// </summary>
    static T Child<T>(string name, GameObject parent, bool active = true) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(active);
        go.transform.SetParent(parent?.transform);
        return go.AddComponent<T>();
    }

    void RunUntilSaved()
    {
        // One step lets the save start before AwaitSave. The assert then fails with the host log
        // if the "Save" marker is still set.
        Host.Step();
        AwaitSave();
        Assert.True(!LoadAssets.somthingIsLoading.Contains("Save"), string.Join("\n", Host.Log));
    }

    /// <summary>
    /// Runs the game's LoadGame job outside the frame loop, polling Update every 2 ms with no time
    /// limit until it reports done, then returns the parsed data.
    /// </summary>
    internal static DataSaveLoad Read(string path)
    {
        var job = new LoadGame { path = path };
        job.Start();
        while (!job.Update())
            System.Threading.Thread.Sleep(2);
        return job.data;
    }

    /// <summary>
    /// The crate comes from the pool and goes into the ship's cargo in call order, so Cargo(2) then
    /// Cargo(3) saves as [2, 3].
    /// </summary>
    void Cargo(int id) => ship.AddItem(CratePool.instance.GetFromPool(GameData.itemData.GetItemData(id)));

    // A screen of the pause menu's first page, the menu opened afresh with Escape so it lists the
    // saves on disk.
    static T Menu<T>() where T : Component
    {
        PlayerUIManager ui = PlayerData.player.playerUIManager;
        // If the menu is already open, this first Escape closes it, so the next one always opens
        // it afresh.
        if (ui.ingameMenu.root.activeSelf)
            Press("Escape");
        Press("Escape");
        return ui.ingameMenu.tabs[0].GetComponentInChildren<T>();
    }

    // The name typed into the open save menu and its Save button clicked (it works in a station only).
    void SaveAs(SaveUI ui, string name)
    {
        // The Save button is looked up on the save screen's parent, not on the screen itself.
        ui.inputField.text = name;
        Click(ui.transform.parent, "SaveButton");
        RunUntilSaved();
    }

    [Fact]
    public void SaveUISave_WritesMoneyPartsCargoQuestsAndConditions()
    {
        // The player walks into the station, which writes the auto save AutoSave_1.
        Station();
        Walk(true);
        // The menu is opened before the state changes below, so the save picks up that state at
        // the moment of the click.
        var ui = Menu<SaveUI>();
        PlayerData.GiveMoney(1234);
        PlayerData.GivePart(1001, 3);
        PlayerData.UnlockTemplate(1);
        Cargo(2);
        Cargo(3);
        var quest = GameData.quests[500].Clone();
        quest.objectives[0].completed = true;
        quest.objectives[1].isActive = true;
        PlayerData.activeQuests.Add(500, quest);
        GameData.conditions[506].conditionValue = true;
        GameData.conditions[507].conditionValue = false;
        GameData.intConditions[3].value = 17;

        SaveAs(ui, "Slot");

        var data = Read(saves + "Slot.save");
        Assert.Equal(1234, data.money);
        // Each part becomes "ID:amount": three of part 1001 gives "1001:3".
        Assert.Equal("1001:3", string.Join(",", data.partsInventory.Select(p => p.ID + ":" + p.amount)));
        Assert.Equal(1, Assert.Single(data.templatesInventory).ID);
        Assert.Equal(new List<int> { 2, 3 }, data.shipStats.cargo);
        var q = Assert.Single(data.quests);
        Assert.Equal(500, q.ID);
        // Each objective becomes "ID:completed:isActive"; objective 0 was completed and objective
        // 1 made active.
        Assert.Equal(new[] { "0:True:False", "1:False:True" }, q.objectives.Select(o => o.ID + ":" + o.completed + ":" + o.isActive));
        Assert.Contains(506, data.conditions.Select(c => c.persistentID));
        // Condition 507 was set false and is absent from the stored list, while 506, set true, is
        // present.
        Assert.DoesNotContain(507, data.conditions.Select(c => c.persistentID));
        // The story tree sets int 500 to 5 in the frame of the click, once 506 holds.
        Assert.Equal(new[] { "500:5", "1:1234", "3:17", "13:30", "14:30" }, data.intCondition.ConvertAll(c => c.persistentID + ":" + c.value));
        // The same version the death-load test rewrites to 1 to bring up the version check.
        Assert.Equal(2, data.version);
    }

    [Fact]
    public void SaveUI_ListsNewestFirstAndAsksBeforeOverwriting()
    {
        Station();
        Walk(true);
        SaveAs(Menu<SaveUI>(), "Old");
        SaveAs(Menu<SaveUI>(), "New");
        // Old is dated a day back, so by time it sorts after AutoSave_1, which was written on
        // entering the station.
        File.SetLastWriteTime(saves + "Old.save", System.DateTime.Now.AddDays(-1));
        PlayerData.GiveMoney(50);
        var ui = Menu<SaveUI>();
        Assert.Equal(new[] { "New", "AutoSave_1", "Old" }, ui.toggles.Select(t => t.text.text));
        Click(ui.toggles[2].toggle);
        // Clicking a list entry copies its name into the input field.
        Assert.Equal("Old", ui.inputField.text);
        Click(ui.transform.parent, "SaveButton");
        RunUntilSaved();
        // Saving under an existing name opens the overwrite window and leaves the file as it was,
        // still with money 0.
        Assert.True(ui.overrideWindow.activeSelf);
        Assert.Equal(0, Read(saves + "Old.save").money);
        Click(ui.overrideWindow.transform, "Yes");
        // Only Yes writes the file, now holding the 50 given since.
        RunUntilSaved();
        Assert.Equal(50, Read(saves + "Old.save").money);
    }

    [Fact]
    public void SaveQuitAndSaveMain_SaveUnderATimestampThenLeave()
    {
        // No station is entered here. Save and quit still writes a file named SaveGame_ plus a
        // timestamp and sets the host's quit request.
        var ui = Menu<SaveUI>();
        Click(ui.transform.parent, "SaveQuitButton");
        RunUntilSaved();
        Assert.True(Host.QuitRequested);
        // Single also proves nothing else was written: no station was entered, so no auto save
        // exists.
        Assert.StartsWith("SaveGame_", Path.GetFileName(Assert.Single(Directory.GetFiles(saves))));
        Click(ui.transform.parent, "SaveMainButton");
        RunUntilSaved();
        // Two frames after the save to main menu, the Menu scene is active and the player is gone.
        Host.Run(2);
        Assert.Equal("Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Null(PlayerData.player);
    }

    [Fact]
    public void WarpSave_PutsTheShipCheckpoint400BackFromTheGate()
    {
        ship.transform.position = new Vector3(100, 0, 50);
        WarpSequence.lastGateDir = Vector3.forward;
        saveLoad.WarpSave();
        RunUntilSaved();
        var data = Read(saves + "AutoSave_Warp.save");
        Assert.True(data.warpSave);
        // The checkpoint is the ship position minus 400 along lastGateDir: (100, 0, 50) − (0, 0,
        // 400) gives (100, 0, −350).
        Assert.Equal(new Vector3(100, 0, -350), (Vector3)data.shipCheckpoint);
    }

    [Fact]
    public void LoadOnDeath_OldVersionCancelled_LeavesTheGameAsItWas()
    {
        Station();
        Walk(true);
        SaveAs(Menu<SaveUI>(), "Old");
        // The version tag is edited in the file text from 2 to 1.
        File.WriteAllText(saves + "Old.save", File.ReadAllText(saves + "Old.save").Replace("<version>2</version>", "<version>1</version>"));
        // Money is changed after the save; 70 must still hold after the load is cancelled.
        PlayerData.GiveMoney(70);
        // The death window's load button shows its load list.
        GameObject death = PlayerData.player.playerUIManager.DeathWindow;
        death.SetActive(true);
        var ui = death.GetComponentInChildren<LoadUI>(true);
        ui.deathLoadPopup.SetActive(true);
        // The load button stays off until an entry is selected.
        Assert.False(ui.loadButton.interactable);
        Click(ui.toggles[0].toggle);
        Assert.True(ui.loadButton.interactable);
        Click(ui.loadButton);
        // The version window is awaited for up to 200 frames; loading is flagged while it shows.
        for (int i = 0; i < 200 && !ui.VersionChekWindow.activeSelf; i++)
            Host.Step();
        Assert.True(SaveLoadGame.loading);
        Click(ui.VersionChekWindow.transform, "Cancel");
        // Two frames after Cancel, the loading flag and the "Load" marker are clear, money is
        // untouched and the death window is back on its load popup.
        Host.Run(2);
        Assert.False(SaveLoadGame.loading);
        Assert.DoesNotContain("Load", LoadAssets.somthingIsLoading);
        Assert.Equal(70, PlayerData.Money);
        Assert.True(ui.deathLoadPopup.activeSelf && ui.deathRoot.activeSelf && !ui.deathPopup.activeSelf);
    }

    [Fact]
    public void AutoSave_AfterARestart_RotatesTheSavesFoundOnDisk()
    {
        // An earlier run's auto saves, as the game wrote them.
        foreach (int slot in new[] { 3, 2, 1 })
        {
            // One more unit of money before each save: AutoSave_3 holds 1, AutoSave_2 holds 2 and
            // AutoSave_1 holds 3.
            PlayerData.GiveMoney(1);
            saveLoad.Save("AutoSave_" + slot);
            RunUntilSaved();
        }
        PlayerData.GiveMoney(1);
        Station();
        Walk(true);
        // The station's auto save at money 4 takes slot 1, and the older saves shift down one
        // slot: 3 goes to slot 2 and 2 goes to slot 3. The save holding 1 is no longer in any
        // slot.
        Assert.Equal(new[] { 4, 3, 2 }, new[] { 1, 2, 3 }.Select(i => Read(saves + "AutoSave_" + i + ".save").money));
    }

    /// <summary>A point defence turret (ID 1009, 10 rounds at most) at the tile (x, z) of a design.</summary>
    static string Turret(int x, int z) => "<ShipObjectData><ID>1009</ID><gridPosition><x>" + x + "</x><y>0</y><z>" + z + "</z></gridPosition><rotiation>0</rotiation><objectRoomType>Walls</objectRoomType><roomBiomeType>Generic</roomBiomeType></ShipObjectData>";

    [Fact]
    public void Load_GivesEachAmmoWeaponItsOwnSavedAmmo()
    {
        // The Starter with two point defence turrets, as a design the player owns.
        string design = GamePath.GetGenericPath(GenericPaths.PlayerShipData, "Two Turrets");
        // Two turret entries at tiles (4, 3) and (4, 4) are spliced in right after the opening
        // shipObjects tag of the Starter design.
        File.WriteAllText(design, File.ReadAllText(GamePath.GetGenericPath(GenericPaths.PlayerShipData, "Starter")).Replace("<shipObjects>", "<shipObjects>" + Turret(4, 3) + Turret(4, 4)));
        var spawn = new GameObject("TurretShipSpawn").AddComponent<SpawnShip>();
        spawn.shipNames = new[] { "Two Turrets" };
        spawn.faction = PlayerData.faction;
        for (int i = 0; i < 600 && spawn.ship == null; i++)
            Host.Step();
        // The design file is removed as soon as the ship exists.
        File.Delete(design);
        PlayerData.player.ownedShip = spawn.ship;
        Host.Step();
        // The turrets are looked up on each call, because after the load the owned ship is a new
        // object.
        WeaponObject[] Turrets() => PlayerData.player.ownedShip.GetComponentsInChildren<WeaponObject>().Where(w => w.ID == 1009).ToArray();
        Assert.Equal(2, Turrets().Length);
        // The first turret is full, the second has fired six rounds.
        Turrets()[1].ammo = 4;
        Station();
        Walk(true);
        SaveAs(Menu<SaveUI>(), "Slot");

        var ui = Menu<LoadUI>();
        Click(ui.toggles[0].toggle);
        Click(ui.loadButton);
        // The load is awaited for up to 2000 frames until its marker clears.
        for (int i = 0; i < 2000 && LoadAssets.somthingIsLoading.Contains("Load"); i++)
            Step();
        Assert.False(SaveLoadGame.loading);
        // In child order, the full turret keeps 10 rounds and the fired one keeps 4.
        Assert.Equal(new[] { 10, 4 }, Turrets().Select(w => w.ammo));
    }

    [Fact]
    public void Load_RestoresMoneyShipCargoQuestsConditionsAndSectorScene()
    {
        Station();
        Walk(true);
        var save = Menu<SaveUI>();
        // Sector 0 is what gets saved. It is moved to 1 afterwards, so restoring it shows the load
        // worked.
        PlayerData.SectorID = 0;
        PlayerData.GiveMoney(1234);
        PlayerData.GivePart(1001, 3);
        PlayerData.UnlockTemplate(1);
        Cargo(2);
        ship.shipHealth.hp = 300;
        var quest = GameData.quests[500].Clone();
        quest.objectives[1].isActive = true;
        PlayerData.activeQuests.Add(500, quest);
        GameData.conditions[506].conditionValue = true;
        GameData.universeData.sectors[1].Visible = true;
        SaveAs(save, "Slot");
        // The active event tree parts as "tree:part" pairs, captured right after the save so they
        // can be compared after the load.
        string active = string.Join(",", GameData.eventTrees.SelectMany(t => t.eventTreeParts.Where(p => p.isActive).Select(p => t.persistentID + ":" + p.persistentID)));
        PlayerData.SectorID = 1;
        PlayerData.TakeMoney(1000);
        PlayerData.TakePart(1001, 2);
        PlayerData.activeQuests.Clear();
        // Each of these changes made after the save must be undone by the load.
        GameData.conditions[506].conditionValue = false;

        var ui = Menu<LoadUI>();
        Click(ui.toggles[0].toggle);
        Click(ui.loadButton);
        for (int i = 0; i < 2000 && LoadAssets.somthingIsLoading.Contains("Load"); i++)
            Step();
        Assert.True(!SaveLoadGame.loading, string.Join("\n", Host.Log.Distinct()));
        Assert.True(!Host.Log.Any(l => l.Contains("Exception")), string.Join("\n", Host.Log));
        // The active scene carries the saved sector's ID as its name.
        Assert.Equal("0", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(0, PlayerData.SectorID);
        Ship loaded = PlayerData.player.ownedShip;
        // The old ship is destroyed and the load builds a new owned ship that keeps the saved hp
        // and cargo.
        Assert.True(ship == null && loaded != null);
        Assert.Equal(300, loaded.shipHealth.hp);
        Assert.Equal(new[] { 2 }, loaded.getInventory().Select(c => c.ID));
        Assert.Equal(1234, PlayerData.Money);
        Assert.Equal(3, PlayerData.AmountOfParts(1001));
        Assert.True(PlayerData.HasTemplate(1));
        Assert.True(PlayerData.activeQuests[500].objectives[1].isActive);
        Assert.True(GameData.conditions[506].conditionValue);
        Assert.True(GameData.universeData.sectors[1].Visible);
        Assert.Equal(active, string.Join(",", GameData.eventTrees.SelectMany(t => t.eventTreeParts.Where(p => p.isActive).Select(p => t.persistentID + ":" + p.persistentID))));
    }
}
