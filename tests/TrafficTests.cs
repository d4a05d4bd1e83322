using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Job 27, AI traffic. The data: Assets/Resources/ShipPool/ShipPool.xml lists one ship scene, "Raider"
/// (Pirates, level 0), built from the design StreamingAssets/AIShips/Pirates/0/Raider.xml. The
/// GameLoader's managers (LoadAssets, ShipBuildController, ShipPool, FleetManager) are made as its
/// scene holds them.
/// </summary>
public class TrafficTests : GameTest
{
    /// <summary>How many ships a ship scene holds.</summary>
    const int ShipsPerScene = 2;

    public TrafficTests()
    {
        Host.BuildScenes.Clear();
        SceneManager.sceneLoaded += ShipScene;
        LoadAssets.activateEventsOnStart = false;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController"));
        Object.Instantiate(Resources.Load<GameObject>("ShipPool/ShipPool"));
        new GameObject("FleetManager").AddComponent<FleetManager>();
        Stopwatch clock = Stopwatch.StartNew();
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);
        Assert.True(LoadAssets.Loaded);
        new PlayerData();
    }

    public override void Dispose()
    {
        SceneManager.sceneLoaded -= ShipScene;
        base.Dispose();
    }

    /// <summary>
    /// The host's part for a ship scene of the pool's manifest: its ShipSubPool, and its ships, which
    /// the ShipBuildController builds from the design (PoolLoad) into that sub pool. The load is done
    /// once they are built, as a scene's load is done once its objects are there.
    /// </summary>
    static void ShipScene(Scene scene, LoadSceneMode mode)
    {
        foreach (ShipPool.ShipSubPoolmanifest faction in ShipPool.instance.shipSubPools)
            for (int lvl = 0; lvl < faction.levels.Count; lvl++)
                foreach (ShipPool.ShipSubPoolmanifest.shipScene entry in faction.levels[lvl].ships)
                {
                    if (entry.sceneName != scene.name) continue;
                    var root = new GameObject(scene.name);
                    SceneManager.MoveGameObjectToScene(root, scene);
                    var sub = root.AddComponent<ShipSubPool>();
                    sub.lvl = lvl;
                    sub.shipName = entry.sceneName;
                    sub.persistendID = entry.persitendID;
                    int built = 0;
                    for (int i = 0; i < ShipsPerScene; i++)
                        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderPoolLoad(entry.sceneName, GenericPaths.AIShipData, faction.factionID, lvl, s => built++));
                    Host.HoldLoad(scene, () => built == ShipsPerScene);
                    return;
                }
    }

    /// <summary>The player on foot in a sector, as the character spawner leaves him.</summary>
    static InputPlayer Player(Vector3 pos, int sector)
    {
        var body = new GameObject("Player");
        body.SetActive(false);
        body.transform.position = pos;
        PlayerData.player = new InputPlayer { character = body.AddComponent<Character>() };
        PlayerData.SectorID = sector;
        return PlayerData.player;
    }


    // Job 27: an event's CreateFleet puts a pirate fleet 1000 units from the player; the FleetManager
    // finds it near him, loads its ship scene and takes the built ships from the pool around it.
    [Fact]
    public void AFleetNearThePlayerSpawnsItsPooledShipsAroundHim()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = 2, factionID = 2, shipLevel = 1 };
        node.selection.Add(new CreateFleet.ShipSelection());
        node.selection.Add(new CreateFleet.ShipSelection());
        node.Trigger(player);
        Fleet fleet = node.fleet;
        Assert.Contains(fleet, FleetManager.instance.fleets);
        Assert.Equal(1000, Vector3.Distance(home, fleet.currentPosition), 2);
        Assert.All(fleet.shipStats, s => Assert.Equal(("Raider", 0), (s.name, s.lvl)));

        for (int i = 0; i < 1200 && fleet.ships.Count < 2; i++) Host.Step();
        Assert.Equal(2, fleet.ships.Count);
        Assert.True(SceneManager.GetSceneByName("Raider").isLoaded);
        Assert.Equal(0, ShipPool.instance.GetShipSubPool(0, "Raider").shipSubPool.Available);
        foreach (Ship ship in fleet.ships)
        {
            Assert.True(ship.gameObject.activeSelf && ship.physicsShip.gameObject.activeSelf);
            Assert.Null(ship.transform.parent);
            Assert.Equal("Lvl 1 Pirates", ship.shipName);
            Assert.Equal(2, ship.faction.factionID);
            Assert.Same(ship, ((InputAI)ship.input).ship);
            Assert.Contains(ship, Sensors.allShipsInScene);
            Assert.NotEqual(0, ship.persistentID);
            Vector3 offset = ship.rigid.transform.position - node.pos;
            Assert.True(Mathf.Abs(offset.x) <= 500 && Mathf.Abs(offset.z) <= 500, offset.ToString());
        }
        Assert.NotSame(fleet.ships[0], fleet.ships[1]);
        Host.Run(120);
        Assert.Equal(2, fleet.ships.Count);
        NoErrors();
    }

    // Job 27: a pirate Raider (a Brawler with a laser turret ahead) sees the player's ship with its
    // sensors; its pilot turns on it, closes in and fires the weapon group AIShipModules picks.
    [Fact]
    public void AHostileRaiderTurnsOnThePlayersShipClosesInAndFires()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        // The player's ship, parked at his position.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, home, Quaternion.identity, s => { }));
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = 2, factionID = 2, shipLevel = 1 };
        node.selection.Add(new CreateFleet.ShipSelection());
        node.Trigger(player);
        Fleet fleet = node.fleet;
        for (int i = 0; i < 1200 && fleet.ships.Count < 1; i++) Host.Step();
        Ship raider = fleet.ships.Single();
        WeaponObject turret = raider.GetComponentInChildren<WeaponObject>();
        float start = Vector3.Distance(home, raider.transform.position);

        for (int i = 0; i < 1200 && turret.projectiles.Count == 0; i++) Host.Step();
        Host.Step();
        Assert.IsType<PilotBehavior>(((InputAI)raider.input).currentBehavior);
        Assert.Equal(InputObject.ShipMode.Combat, raider.input.currentMode);
        Assert.Equal(home, raider.aimPos);
        Assert.True(raider.shipGrid.weaponGroups.Single().active);
        Projectile bolt = Assert.Single(turret.projectiles);
        Assert.True(bolt.enabled);
        Assert.Same(raider, bolt.fromShip);
        Assert.True(Vector3.Distance(home, raider.transform.position) < start);
        // The bolt flies at the player's ship.
        float far = Vector3.Distance(home, bolt.transform.position);
        Host.Run(30);
        Assert.True(Vector3.Distance(home, bolt.transform.position) < far - 150);
        NoErrors();
    }

    static Fleet CreateFleet(InputPlayer player, int ships)
    {
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = 2, factionID = 2, shipLevel = 1 };
        for (int i = 0; i < ships; i++) node.selection.Add(new CreateFleet.ShipSelection());
        node.Trigger(player);
        return node.fleet;
    }

    // The pool's rules: ships go back into their sub pool when the player leaves the fleet, and come
    // out again when he returns, without loading the ship scene again.
    [Fact]
    public void ShipsGoBackToThePoolWhenThePlayerLeavesAndComeOutAgainWhenHeReturns()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        Fleet fleet = CreateFleet(player, 2);
        for (int i = 0; i < 1200 && fleet.ships.Count < 2; i++) Host.Step();
        List<Ship> spawned = fleet.ships.ToList();
        ShipSubPool sub = ShipPool.instance.GetShipSubPool(0, "Raider").shipSubPool;
        int scenes = SceneManager.sceneCount;

        player.character.transform.position = home + new Vector3(10000, 0, 0);
        Host.Step();
        Assert.Empty(fleet.ships);
        Assert.Equal(2, sub.Available);
        foreach (Ship ship in spawned)
        {
            Assert.False(ship.gameObject.activeSelf || ship.physicsShip.gameObject.activeSelf);
            Assert.Same(sub.transform, ship.transform.parent);
            Assert.Equal(0, ship.persistentID);
            Assert.DoesNotContain(ship, Sensors.allShipsInScene);
        }

        player.character.transform.position = home;
        for (int i = 0; i < 120 && fleet.ships.Count < 2; i++) Host.Step();
        Assert.Equal(spawned.OrderBy(s => s.GetInstanceID()), fleet.ships.OrderBy(s => s.GetInstanceID()));
        Assert.Equal(scenes, SceneManager.sceneCount);
        Assert.Equal(0, sub.Available);
        NoErrors();
    }

    // When the pool has too few ships the scene is loaded again; the new load's sub pool merges into
    // the first and its ships join it.
    [Fact]
    public void ASecondFleetLoadsTheShipSceneAgainAndItsShipsJoinTheFirstSubPool()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        Fleet first = CreateFleet(player, 2);
        for (int i = 0; i < 1200 && first.ships.Count < 2; i++) Host.Step();
        Fleet second = CreateFleet(player, 2);
        for (int i = 0; i < 1200 && second.ships.Count < 2; i++) Host.Step();

        Assert.Equal(2, first.ships.Count);
        Assert.Equal(2, second.ships.Count);
        Assert.Empty(first.ships.Intersect(second.ships));
        Assert.Single(Object.FindObjectsOfType<ShipSubPool>());
        Assert.Equal(3, SceneManager.sceneCount);
        NoErrors();
    }
}
