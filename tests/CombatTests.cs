using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 19 to 23 (flight, weapons and damage, sensors, cargo, fighters) and the damage and
/// targeting rules they rest on.
/// </summary>
public class CombatTests : GameTest
{
    public CombatTests()
    {
        GameData.ClearData();
        GameData.shipClasses = Resources.Load<GameObject>("ShipClasses/ShipClasses").GetComponent<ShipClasses>();
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        PlayerData.faction = new FactionInstance(1);
        Sensors.allShipsInScene.Clear();
        Sensors.allSceneObjects.Clear();
    }

    // A ship as the fly-mode prefab holds it: logic object with rooms, a physics body with the hull
    // health, and a shield. The Ship itself is left disabled so only the parts under test run.
    static Ship MakeShip(bool player, float hullHP = 1000, float roomHP = 500, int rooms = 1, int shields = 0)
    {
        var ship = new GameObject(player ? "Player" : "AI").AddComponent<Ship>();
        ship.enabled = false;
        ship.persistentID = RandomID.GetRandomID();
        ship.shipGrid = new ShipGrid();
        ship.faction = player ? new FactionInstance(1) : new FactionInstance { factionID = 3, otherFactionStatus = { new FactionStatus(1) } };
        var body = new GameObject("Body");
        ship.rigid = body.AddComponent<Rigidbody>();
        var hull = ship.shipHealth = body.AddComponent<ShipHealth>();
        hull.ship = ship;
        hull.isPlayerShip = player;
        hull.maxHP = hull.hp = hullHP;
        hull.surfaceType = SurfaceType.Armor;
        for (int i = 0; i < rooms; i++)
        {
            var room = new Room();
            var rh = room.roomHealth = new GameObject("Room" + i).AddComponent<RoomHealth>();
            rh.room = room;
            rh.shipHP = hull;
            rh.isPlayerShip = player;
            rh.maxHP = rh.hp = roomHP;
            rh.surfaceType = SurfaceType.Armor;
            ship.shipGrid.rooms.Add(room);
            hull.roomsHealth.Add(rh);
        }
        var sh = new GameObject("Shield");
        sh.AddComponent<MeshRenderer>();
        sh.AddComponent<MeshFilter>();
        sh.AddComponent<AudioSource>();
        var shield = ship.shield = sh.AddComponent<ShipShield>();
        shield.parentShip = ship;
        shield.surfaceType = SurfaceType.Shield;
        shield.shieldCollider = sh.AddComponent<MeshCollider>();
        shield.physicsShieldCollider = sh.AddComponent<MeshCollider>();
        shield.shieldImpacts = new AudioClip[1];
        if (shields > 0)
        {
            var group = new Room.RoomShipObject { type = Room.shipObjectType.Shields };
            for (int i = 0; i < shields; i++)
            {
                var so = new GameObject("ShieldPart").AddComponent<ShieldObject>();
                so.level = 1;
                group.shipObjects.Add(so);
            }
            ship.shipGrid.rooms[0].roomShipObjects.Add(group);
            shield.Init();
        }
        Host.Run(2);
        return ship;
    }

    static Damage Hit(float amount, FactionInstance from = null, params DamageType[] types)
    {
        var d = new Damage(Vector3.zero, amount, new RaycastHit(), new List<DamageType>(types.Length > 0 ? types : new[] { DamageType.Ap }), 1, null);
        d.faction = from;
        return d;
    }

    [Fact]
    public void Damage_AddsEveryTypeAndPercentOfMaxHP()
    {
        var health = new GameObject("Rock").AddComponent<Health>();
        health.maxHP = health.hp = 400;
        health.surfaceType = SurfaceType.Rock;

        health.ApplyDamage(Hit(5, null, DamageType.Ap, DamageType.Frag, DamageType.Percentage));

        Assert.Equal(400 - 5 - 5 - 20, health.hp);
        health.ApplyDamage(Hit(1000));
        Assert.Equal(0, health.hp);
    }

    [Fact]
    public void ShieldHit_ByPlayerOnAIShipIsRaisedAndShieldDropsAtZero()
    {
        var ai = MakeShip(false, shields: 1);
        Assert.Equal(300, ai.shield.hp);

        ai.shield.ApplyDamage(Hit(100, PlayerData.faction));
        Assert.Equal(300 - 130, ai.shield.hp, 3);
        ai.shield.ApplyDamage(Hit(100, new FactionInstance(2)));
        Assert.Equal(70, ai.shield.hp, 3);
        Assert.True(ai.shield.hasHP);

        ai.shield.ApplyDamage(Hit(100, new FactionInstance(2)));
        Assert.False(ai.shield.hasHP);
        Assert.False(ai.shield.isActive);
    }

    [Fact]
    public void ShieldInit_OnReuseKeepsItsBoostValues()
    {
        var ship = MakeShip(false, shields: 2);
        ship.shield.Init();

        Assert.Equal(600, ship.shield.maxHP);
        Assert.Equal(2 * 300 * 0.25f, ship.shield.shieldBoostEffect);
        Assert.Equal(2 * 300 * 0.025f, ship.shield.rechargeSpeed, 3);
    }

    static InputPlayer PlayerIn(Ship ship)
    {
        PlayerData.player = new InputPlayer { ship = ship, ownedShip = ship };
        return PlayerData.player;
    }

    // Ship health runs its stun and death timers on the loader, as the booted game does.
    static void Loader()
    {
        var loader = new GameObject("Loader").AddComponent<LoadAssets>();
        loader.enabled = false;
        typeof(LoadAssets).GetField("loadAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, loader);
    }

    [Fact]
    public void RoomHit_FromPlayerFeedsHullOnceAndTurnsShipHostile()
    {
        PlayerIn(MakeShip(true));
        var ai = MakeShip(false, 1000, 500, rooms: 2);
        var target = new ShipTarget { persistentID = 77, inUse = true };
        ai.targets.Add(target);
        var hit = Hit(100, PlayerData.faction);
        hit.fromObjectID = 77;

        ai.shipGrid.rooms[0].roomHealth.ApplyDamage(hit);
        Assert.Equal(Faction.Status.Neutral, ai.faction.GetFactionStatus(1));
        ai.shipGrid.rooms[1].roomHealth.ApplyDamage(hit);

        Assert.Equal(370, ai.shipGrid.rooms[0].roomHealth.hp, 3);
        Assert.Equal(370, ai.shipGrid.rooms[1].roomHealth.hp, 3);
        Assert.Equal(870, ai.shipHealth.hp, 3);
        Assert.Equal(260, target.threat, 3);
        Assert.Equal(Faction.Status.Hostile, ai.faction.GetFactionStatus(1));
    }

    [Fact]
    public void RoomAtZero_BreaksBurnsAndCostsHullTenPercent_FiresGoOutWhenExtinguished()
    {
        var ai = MakeShip(false, 1000, 100);
        var room = ai.shipGrid.rooms[0].roomHealth;
        var fireGo = new GameObject("Fire");
        var fire = fireGo.AddComponent<RoomFireController>();
        fire.insideFire = fireGo.AddComponent<ParticleSystem>();
        fire.col = fireGo.AddComponent<SphereCollider>();
        fire.damageCol = fireGo.AddComponent<BoxCollider>();
        fire.fireSrc = fire.sparkSrc = fireGo.AddComponent<AudioSource>();
        fire.col.enabled = false;
        room.fires.Add(fire);

        room.ApplyDamage(Hit(100, new FactionInstance(2)));
        Assert.Equal(900, ai.shipHealth.hp, 3);
        Assert.True(room.onFire);
        Host.Step();
        Assert.True(room.broken);
        Assert.Equal(890, ai.shipHealth.hp, 3);
        Assert.True(fire.col.enabled);

        fire.Extinguish(4);
        Host.Step();
        Assert.True(room.onFire);
        fire.Extinguish(6);
        Host.Step();
        Assert.False(fire.col.enabled);
        Assert.False(room.onFire);
        Host.Step();
        Assert.Equal(fire.maxHp, fire.hp);
    }

    [Fact]
    public void HullHit_PlayerIsReducedAndCappedAtAQuarter_AIIsRaised()
    {
        var player = MakeShip(true, 400);
        PlayerIn(player);
        player.shipHealth.ApplyDamage(Hit(100));
        Assert.Equal(370, player.shipHealth.hp, 3);
        player.shipHealth.ApplyDamage(Hit(1000));
        Assert.Equal(270, player.shipHealth.hp, 3);

        var ai = MakeShip(false, 400);
        ai.shipHealth.ApplyDamage(Hit(100));
        Assert.Equal(270, ai.shipHealth.hp, 3);
    }

    [Theory]
    [InlineData(DamageType.StunShort, 1f)]
    [InlineData(DamageType.StunMedium, 5f)]
    [InlineData(DamageType.StunLong, 10f)]
    public void Stun_LastsAsLongAsItsType(DamageType type, float seconds)
    {
        Loader();
        var ai = MakeShip(false);
        ai.shipHealth.ApplyDamage(Hit(0, null, type));
        Assert.True(ai.stunned);
        Host.Run((int)(seconds * 60) - 6);
        Assert.True(ai.stunned);
        Host.Run(12);
        Assert.False(ai.stunned);
    }

    [Fact]
    public void AIBelowThirtyPercent_SurrendersThenAsksOnceThePlayerLeavesCombat()
    {
        var player = PlayerIn(MakeShip(true));
        player.currentMode = InputObject.ShipMode.Combat;
        var ai = MakeShip(false, 100);
        int surrenders = 0, dialogs = 0;
        ai.onSurrender = s => surrenders++;
        ai.onSurrenderDialog = s => dialogs++;

        ai.shipHealth.ApplyDamage(Hit(50));
        Host.Run(2);
        Assert.Equal(0, surrenders);
        ai.shipHealth.ApplyDamage(Hit(10));
        Host.Run(2);
        Assert.Equal(1, surrenders);
        Assert.True(ai.shipHealth.surrendered);
        Assert.Equal(0, dialogs);

        player.currentMode = InputObject.ShipMode.Default;
        Host.Run(2);
        Assert.Equal(1, dialogs);
        Assert.Equal(1, surrenders);
    }

    static Crate MakeCrate(int id)
    {
        var go = new GameObject("Crate" + id);
        go.SetActive(false);
        var crate = go.AddComponent<Crate>();
        crate.indicateCrate = go.AddComponent<IndicateCrate>();
        crate.ID = id;
        crate.persistendID = RandomID.GetRandomID();
        go.SetActive(true);
        return crate;
    }

    static CratePool MakeCratePool()
    {
        var pool = new GameObject("CratePool").AddComponent<CratePool>();
        Host.Step();
        return pool;
    }

    static EjectableContainer MakeEjectable()
    {
        var go = new GameObject("Container");
        var con = go.AddComponent<EjectableContainer>();
        con.rigid = go.AddComponent<Rigidbody>();
        con.indicator = go.AddComponent<IndicatorContainer>();
        con.inventorySize = 20;
        con.ejectForce = 10;
        return con;
    }

    [Fact]
    public void ClampInBrokenRoom_EjectsEveryCrate()
    {
        MakeCratePool();
        var ai = MakeShip(false, 1000, 100);
        var clamp = new GameObject("Clamp").AddComponent<ContainerClampObject>();
        clamp.parentShip = ai;
        clamp.container = clamp.gameObject.AddComponent<Container>();
        clamp.container.inventorySize = 4;
        var crates = new List<Crate>();
        for (int i = 1; i <= 4; i++)
        {
            crates.Add(MakeCrate(i));
            clamp.container.AddCrate(crates[i - 1]);
        }
        var room = ai.shipGrid.rooms[0];
        room.roomShipObjects.Add(new Room.RoomShipObject(Room.shipObjectType.Container, clamp));

        room.roomHealth.ApplyDamage(Hit(100));
        Host.Step();

        Assert.True(room.roomHealth.broken);
        Assert.Empty(clamp.container.inventory);
        Assert.All(crates, c => Assert.Null(c.transform.parent));
        Assert.Equal(4, CratePool.instance.cratesInScene.Count);
    }

    [Fact]
    public void EjectableClamp_TakesAPooledContainerWithoutOldLootAndEjectsToItsSide()
    {
        var pool = MakeCratePool();
        GameData.lootTable = ScriptableObject.CreateInstance<LootTable>();
        GameData.lootTable.itemLoot.Add(new LootTable.TierdLoot { loot = { new Loot { id = 3, chance = 100 } } });
        var old = MakeEjectable();
        old.inventory.AddRange(new[] { 999, 999 });
        pool.setInPool(old);

        var ai = MakeShip(false);
        var clamp = new GameObject("Clamp").AddComponent<ContainerClampObject>();
        clamp.transform.SetParent(ai.transform);
        clamp.transform.localEulerAngles = new Vector3(0, 90, 0);
        clamp.clampPos = clamp.transform;
        clamp.parentShip = ai;
        clamp.ejectableContainer = true;

        clamp.FillInventory(true);

        Assert.Same(old, clamp.container);
        Assert.Contains(old, ai.containers);
        Assert.True(old.ejectRight);
        Assert.DoesNotContain(999, old.inventory);

        clamp.OnRoomDestroyed();
        Host.Step();
        Assert.Null(clamp.container);
        Assert.DoesNotContain(old, ai.containers);
        Assert.True(Vector3.Dot(old.rigid.velocity, clamp.transform.right) > 0);
    }

    [Fact]
    public void DroneAtZeroHealth_DiesOnce()
    {
        var ai = MakeShip(false);
        var port = new GameObject("Port").AddComponent<DronePort>();
        port.enabled = false;
        port.ship = ai;
        var go = new GameObject("Drone");
        var health = go.AddComponent<DroneHealth>();
        var drone = go.AddComponent<Drone>();
        drone.enabled = false;
        drone.home = port;
        port.drones.Add(drone);
        health.health = 10;
        health.explosion = new GameObject("Boom");
        health.explosion.AddComponent<Light>();
        Host.Step();

        health.ApplyDamage(Hit(15));
        Host.Run(3);

        Assert.True(health.broken);
        Assert.Empty(port.drones);
        Assert.Equal(2, Object.FindObjectsOfType<Light>().Length);
    }

    // The loaded game in a sector: data read, sector 0 current.
    static void InSector()
    {
        typeof(LoadAssets).GetField("loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        PlayerData.SectorID = 0;
    }

    [Fact]
    public void Sensors_FindShipsInRangeAndHostileHazardsAndRaiseThreat()
    {
        InSector();
        var player = MakeShip(true);
        PlayerIn(player);
        var sensors = player.gameObject.AddComponent<Sensors>();
        sensors.ship = player;
        sensors.range = 1000;
        sensors.hazardDetectionRange = 500;
        var raider = MakeShip(false);
        raider.faction = new FactionInstance(2);
        raider.shipName = "Raider";
        raider.transform.position = new Vector3(300, 0, 0);
        var far = MakeShip(false);
        far.transform.position = new Vector3(5000, 0, 0);
        Sensors.allShipsInScene.AddRange(new ShipBasic[] { player, raider, far });
        var mine = new GameObject("Mine").AddComponent<Threat>();
        mine.ship = raider;
        mine.dangerous = true;
        mine.transform.position = new Vector3(100, 0, 0);

        Host.Run(150);

        var seen = Assert.Single(player.targets, t => t.inUse && t.ship != null);
        Assert.Same(raider, seen.ship);
        Assert.Equal("Raider", seen.name);
        Assert.Equal(300, seen.distance, 1);
        Assert.Same(mine, Assert.Single(player.hazards).hazard);
        Assert.Equal(1, PlayerData.currentEnemys);
        Assert.True(PlayerData.currentThreat > 1.5f);

        raider.transform.position = new Vector3(3000, 0, 0);
        Host.Run(10);
        Assert.DoesNotContain(player.targets, t => t.inUse && t.ship != null);
    }
}
