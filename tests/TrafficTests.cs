using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using EventTreeSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// AI traffic. The data: Assets/Resources/ShipPool/ShipPool.xml lists the ship scenes, "Raider"
/// (Pirates, level 0), "Guard" (Player, level 0) and the KJL traders "Hauler", "Freighter" and "Bulker"
/// (levels 2, 5, 9), each built from its design StreamingAssets/AIShips/Faction/level/Name.xml; the Traders
/// draw on the Guard and KJL scenes at their levels. The game
/// boots from the start (example/BootScenes.cs), whose host's part makes the GameLoader's managers and,
/// when the pool loads a ship scene, its ShipSubPool and ships.
/// </summary>
public class TrafficTests : GameTest
{
    public TrafficTests()
    {
        BootScenes.Start();
        Stopwatch clock = Stopwatch.StartNew();
        do Host.Step(); while (!(LoadAssets.instance != null && LoadAssets.Loaded) && clock.Elapsed.TotalSeconds < 60);
        Assert.True(LoadAssets.Loaded);
        new PlayerData();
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

    // An event's CreateFleet puts a pirate fleet 1000 units from the player; the FleetManager
    // finds it near him, loads its ship scene and takes the built ships from the pool around it.
    [Fact]
    public void AFleetNearThePlayerSpawnsItsPooledShipsAroundHim()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = 2, factionID = 19372, shipLevel = 1 };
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
            Assert.Equal(19372, ship.faction.factionID);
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

    // A pirate Raider (a Brawler with a laser turret ahead) sees the player's ship with its
    // sensors; its pilot turns on it, closes in and fires the weapon group AIShipModules picks.
    [Fact]
    public void AHostileRaiderTurnsOnThePlayersShipClosesInAndFires()
    {
        Vector3 home = new Vector3(30000, 0, 30000);
        InputPlayer player = Player(home, 2);
        // The player's ship, parked at his position.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(PlayerData.faction, false, "Starter", GenericPaths.PlayerShipData, home, Quaternion.identity, s => { }));
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = 2, factionID = 19372, shipLevel = 1 };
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

    // Once the player spawns in Haven the FleetManager's own fleets near him, a patrol of
    // the sector's faction and a trader between the hubs, take their ships from the ship scenes the
    // pool lists for their faction and level.
    [Fact]
    public void ThePatrolAndTraderNearASpawnedPlayerTakeTheirShipsFromThePool()
    {
        Player(Vector3.zero, 1);
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlayerSpawn);
        List<Ship> spawned = new List<Ship>();
        for (int i = 0; i < 1200 && spawned.Count < 2; i++)
        {
            Host.Step();
            spawned = FleetManager.instance.fleets.Where(f => f is PatrollFleet || f is TradeFleet).SelectMany(f => f.ships).ToList();
        }
        Assert.Contains(spawned, s => s.name == "Guard" && s.faction.factionID == 1);
        Assert.Contains(spawned, s => s.name == "Hauler" && s.faction.factionID == 94233);

        // A pirate Raider and a Traders' Hauler come up beside them: for a minute at least the AIs keep acting,
        // the armed Guard and Hauler fire on the pirate and the pirate, later in the AI list, fires back. The
        // fleets spawn in random directions, and the Guard and Hauler fight only within 1000 units; two Raiders
        // could destroy the Guard before it fired and keep clear of the Hauler, so one comes. Each side counts
        // once any of its guns has fired.
        Fleet pirates = CreateFleet(PlayerData.player, 1, 1, 19372, 1);
        Fleet traders = CreateFleet(PlayerData.player, 1, 1, 3, 3);
        for (int i = 0; i < 1200 && (pirates.ships.Count < 1 || traders.ships.Count < 1); i++) Host.Step();
        Assert.Equal("Hauler", traders.ships.Single().name);
        Ship guard = spawned.First(s => s.name == "Guard");
        List<WeaponObject> pirateGuns = pirates.ships.SelectMany(s => s.GetComponentsInChildren<WeaponObject>()).ToList();
        List<WeaponObject> theirGuns = traders.ships.Append(guard).SelectMany(s => s.GetComponentsInChildren<WeaponObject>()).ToList();
        Assert.Equal((1, 2), (pirateGuns.Count, theirGuns.Count));
        bool piratesFired = false, theyFired = false;
        for (int i = 0; i < 10800 && (i < 3600 || !(piratesFired && theyFired)); i++)
        {
            Host.Step();
            piratesFired |= pirateGuns.Exists(g => g.projectiles.Count > 0);
            theyFired |= theirGuns.Exists(g => g.projectiles.Count > 0);
        }
        Assert.True(piratesFired);
        Assert.True(theyFired);
        NoErrors();
    }

    // Encounters: in Frontier, the Pirates' sector, a conflict encounter sets a Pirate fleet against one of
    // their enemies, the Traders; flying to it spawns both sides from the ship scenes the pool lists,
    // and each side, with its faction's statuses, turns its guns on the other.
    [Fact]
    public void TheFrontierConflictEncounterSpawnsBothSidesFromThePool()
    {
        InputPlayer player = Player(Vector3.zero, 2);
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnPlayerSpawn);
        Vector3 at = EncounterController.staticActiveEncounters.First(e => e.type is EncounterSpawnConflictFleets).type.worldPos;
        List<Fleet> sides = FleetManager.instance.fleets.Where(f => f is EncounterFleet && f.currentPosition == at).ToList();
        // He stands 4000 units off it, where no other encounter cell is within the fleets' 5000 spawn range.
        player.character.transform.position = at + new Vector3(-4000, 0, 0);
        for (int i = 0; i < 1200 && sides.Exists(f => f.ships.Count < f.shipStats.Count); i++) Host.Step();

        Assert.Equal(new[] { 3, 19372 }, sides.Select(f => f.faction.factionID).OrderBy(id => id));
        Assert.All(sides, f => Assert.Equal(f.shipStats.Count, f.ships.Count));
        Assert.All(sides, f => Assert.All(f.ships, s => Assert.Equal(f.faction.factionID, s.faction.factionID)));

        // Each side's pilots turn on the other side and fire their guns at it.
        List<(int side, WeaponObject gun)> guns = sides.SelectMany(f => f.ships.SelectMany(s => s.GetComponentsInChildren<WeaponObject>()).Select(g => (f.faction.factionID, g))).ToList();
        HashSet<int> firing = new HashSet<int>();
        for (int i = 0; i < 3600 && firing.Count < 2; i++)
        {
            Host.Step();
            firing.UnionWith(guns.Where(g => g.gun.projectiles.Count > 0).Select(g => g.side));
        }
        Assert.Equal(new[] { 3, 19372 }, firing.OrderBy(id => id));
        NoErrors();
    }

    internal static Fleet CreateFleet(InputPlayer player, int ships, int sector = 2, int faction = 19372, int level = 1)
    {
        var node = new CreateFleet { eventTree = new EventTree(), spawnNearPlayer = true, sectorID = sector, factionID = faction, shipLevel = level };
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
        int scenes = SceneManager.sceneCount;
        Fleet first = CreateFleet(player, 2);
        for (int i = 0; i < 1200 && first.ships.Count < 2; i++) Host.Step();
        Fleet second = CreateFleet(player, 2);
        for (int i = 0; i < 1200 && second.ships.Count < 2; i++) Host.Step();

        Assert.Equal(2, first.ships.Count);
        Assert.Equal(2, second.ships.Count);
        Assert.Empty(first.ships.Intersect(second.ships));
        Assert.Single(Object.FindObjectsOfType<ShipSubPool>());
        Assert.Equal(scenes + 2, SceneManager.sceneCount);
        NoErrors();
    }
}
