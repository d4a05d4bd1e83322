/*
 * Tests the game's combat code with xUnit: each test builds Unity objects by hand, or loads the
 * game and builds ships from designs, then advances play with Host.Step and Host.Run and checks
 * HP, modes and positions. Timing checks count 60 steps as one second. The constructor resets the
 * shared static data before every test. The builders stack on each other: MakeShip gives hull,
 * rooms and shield; Fly and Pilot add physics, engine, UI and Rewired input; Gun, Round and Target
 * add a weapon, its round and something to hit; Boot, SpawnDesign and BuildStarter load the real
 * game and build ships from designs. Many damage checks are 1.3 times the hit, and these land on
 * AI ships.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Flight, weapons and damage, sensors, cargo and fighters, and the damage and
/// targeting rules they rest on.
/// </summary>
public class CombatTests : GameTest
{
    /// <summary>
    /// xUnit makes a new instance for each test, so this constructor runs before every test. It
    /// resets every static the tests share: game data, ship classes, factions, the player's faction
    /// (ID 1), the wreck count and the three sensor lists. Without it, ships and targets from one
    /// test would stay in the static lists for the next.
    /// </summary>
    public CombatTests()
    {
        GameData.ClearData();
        GameData.shipClasses = Resources.Load<GameObject>("ShipClasses/ShipClasses").GetComponent<ShipClasses>();
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        PlayerData.faction = new FactionInstance(1);
        // The Wreck test expects this static count to read exactly 1 after one wreck, which holds
        // only because it starts at 0 here.
        ShipHealth.amountOfWracks = 0;
        Sensors.allShipsInScene.Clear();
        Sensors.allSceneObjects.Clear();
        Sensors.characters.Clear();
    }

    // A ship as the fly-mode prefab holds it: logic object with rooms, a physics body with the hull
    // health, and a shield. The Ship itself is left disabled so only the parts under test run.
    static Ship MakeShip(bool player, float hullHP = 1000, float roomHP = 500, int rooms = 1, int shields = 0)
    {
        var ship = new GameObject(player ? "Player" : "AI").AddComponent<Ship>();
        ship.enabled = false;
        // Each ship gets a fresh random persistent ID; the HUD test finds the raider's signature
        // toggle by this ID.
        ship.persistentID = RandomID.GetRandomID();
        ship.shipGrid = new ShipGrid(3, 3, ship);
        // Player ships take faction 1, the same ID as PlayerData.faction. AI ships take faction 3
        // with one status entry for faction 1. The tests read that entry as Neutral before an
        // attack and as Hostile once enough player damage lands.
        ship.faction = player ? new FactionInstance(1) : new FactionInstance { factionID = 3, otherFactionStatus = { new FactionStatus(1) } };
        // The body is not parented to the ship, so its position is separate. Target and the
        // platform test therefore set both the ship's transform and the body's.
        var body = new GameObject("Body");
        ship.rigid = body.AddComponent<Rigidbody>();
        // Gravity is off so the body does not fall while frames run.
        ship.rigid.useGravity = false;
        var hull = ship.shipHealth = body.AddComponent<ShipHealth>();
        hull.ship = ship;
        hull.isPlayerShip = player;
        // maxHP and hp start equal, so every ship starts at full health, for example 1000 hull by
        // default.
        hull.maxHP = hull.hp = hullHP;
        hull.surfaceType = SurfaceType.Armor;
        var boom = new GameObject("Explosion");
        boom.transform.SetParent(body.transform);
        hull.explosion = boom.AddComponent<ExplosionSequence>();
        // Each room gets its own RoomHealth on a loose GameObject, linked both ways. The room
        // points at its health, the health points at the room and at the hull, and the hull lists
        // every room's health. The room tests show damage to a room reaching the hull through
        // these links.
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
        // The renderer, filter and audio source are added before ShipShield, so they already exist
        // on the object when the shield component arrives.
        sh.AddComponent<MeshRenderer>();
        sh.AddComponent<MeshFilter>();
        sh.AddComponent<AudioSource>();
        var shield = ship.shield = sh.AddComponent<ShipShield>();
        shield.parentShip = ship;
        shield.surfaceType = SurfaceType.Shield;
        // There are two separate MeshColliders. The laser test later gives shieldCollider a mesh;
        // physicsShieldCollider keeps none.
        shield.shieldCollider = sh.AddComponent<MeshCollider>();
        shield.physicsShieldCollider = sh.AddComponent<MeshCollider>();
        // The shield gets a one-slot array of impact sounds, with that slot left unset.
        shield.shieldImpacts = new AudioClip[1];
        if (player)
        {
            // The pilot character stays inactive, so its own start-up never runs. It only gives
            // PlayerData.player a character to point at, and Pilot later adds a flashlight to it.
            var pilot = new GameObject("Character");
            pilot.SetActive(false);
            // PlayerData.player is static, so each MakeShip(true) replaces the previous player.
            // Tests that need both ships call MakeShip(true) first and keep the ship it returns.
            PlayerData.player = new InputPlayer { ship = ship, ownedShip = ship, character = pilot.AddComponent<Character>() };
        }
        if (shields > 0)
        {
            // All shield parts form one Shields group in the first room, so shields above 0 needs
            // at least one room. Each level-1 part is worth 300: one part gives a 300 HP shield,
            // two give 600.
            var group = new Room.RoomShipObject { type = Room.shipObjectType.Shields };
            for (int i = 0; i < shields; i++)
            {
                var so = new GameObject("ShieldPart").AddComponent<ShieldObject>();
                so.level = 1;
                group.shipObjects.Add(so);
            }
            ship.shipGrid.rooms[0].roomShipObjects.Add(group);
            // Init runs only after the group is in the room, so it finds the parts. The ShieldInit
            // test calls it a second time to show the totals stay the same.
            shield.Init();
        }
        // Two steps let the new components run their first-frame start-up before the caller acts
        // on the ship.
        Host.Run(2);
        return ship;
    }

    /// <summary>
    /// Builds a damage of the given size at the origin with an empty RaycastHit. Ap is the only
    /// type when no types are passed. The source faction is set after construction. The tests pass
    /// null for no source, PlayerData.faction for the player, and faction 19372 for a third party.
    /// </summary>
    static Damage Hit(float amount, FactionInstance from = null, params DamageType[] types)
    {
        var d = new Damage(Vector3.zero, amount, new RaycastHit(), new List<DamageType>(types.Length > 0 ? types : new[] { DamageType.Ap }), 1, null);
        d.faction = from;
        return d;
    }

    [Fact]
    public void Damage_AddsEveryTypeAndPercentOfMaxHP()
    {
        // A plain Health with no ship behind it, hit with no faction, so only the way types add up
        // is checked.
        var health = new GameObject("Rock").AddComponent<Health>();
        health.maxHP = health.hp = 400;
        health.surfaceType = SurfaceType.Rock;

        // One hit of 5 with three types: Ap takes 5, Frag another 5, and Percentage takes the
        // amount as a percent of the 400 max HP, which is 20. So hp goes 400 → 370.
        health.ApplyDamage(Hit(5, null, DamageType.Ap, DamageType.Frag, DamageType.Percentage));

        Assert.Equal(400 - 5 - 5 - 20, health.hp);
        // A hit larger than what remains stops at 0; hp does not go negative.
        health.ApplyDamage(Hit(1000));
        Assert.Equal(0, health.hp);
    }

    [Fact]
    public void ShieldHit_ByPlayerOnAIShipIsRaisedAndShieldDropsAtZero()
    {
        // One level-1 shield part gives the AI ship a 300 HP shield.
        var ai = MakeShip(false, shields: 1);
        Assert.Equal(300, ai.shield.hp);

        // A player hit of 100 on an AI shield is raised by 1.3 to 130: 300 → 170.
        ai.shield.ApplyDamage(Hit(100, PlayerData.faction));
        Assert.Equal(300 - 130, ai.shield.hp, 3);
        // The same 100 from faction 19372, not the player, is taken as it is: 170 → 70.
        ai.shield.ApplyDamage(Hit(100, new FactionInstance(19372)));
        Assert.Equal(70, ai.shield.hp, 3);
        Assert.True(ai.shield.hasHP);

        // A third hit of 100 against the remaining 70 takes the shield below zero. It then reports
        // no HP and is no longer active.
        ai.shield.ApplyDamage(Hit(100, new FactionInstance(19372)));
        Assert.False(ai.shield.hasHP);
        Assert.False(ai.shield.isActive);
    }

    [Fact]
    public void ShieldInit_OnReuseKeepsItsBoostValues()
    {
        var ship = MakeShip(false, shields: 2);
        // This is Init's second run on the same shield. The totals must still come from the two
        // parts, not pile onto the first run's values.
        ship.shield.Init();

        // Two parts of 300 give max 600, boost effect 600 × 0.25 = 150 and recharge speed 600 ×
        // 0.025 = 15.
        Assert.Equal(600, ship.shield.maxHP);
        Assert.Equal(2 * 300 * 0.25f, ship.shield.shieldBoostEffect);
        Assert.Equal(2 * 300 * 0.025f, ship.shield.rechargeSpeed, 3);
    }

    // Ship health runs its stun and death timers on the loader, as the booted game does.
    static void Loader()
    {
        // The component is disabled, so Unity calls neither its Start nor its Update. It exists
        // only to be installed as the loader instance below.
        var loader = new GameObject("Loader").AddComponent<LoadAssets>();
        loader.enabled = false;
        // loadAssets is a non-public static field, so it is set by reflection. SetValue takes null
        // as its target because the field is static.
        typeof(LoadAssets).GetField("loadAssets", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, loader);
    }

    [Fact]
    public void RoomHit_FromPlayerFeedsHullOnceAndTurnsShipHostile()
    {
        // The player ship is made first, so PlayerData.player and the player faction exist before
        // the AI ship is hit.
        MakeShip(true);
        var ai = MakeShip(false, 1000, 500, rooms: 2);
        // The AI's target list gets an entry with ID 77. The hit's fromObjectID is set to 77 so
        // the threat it causes lands on this entry.
        var target = new ShipTarget { persistentID = 77, inUse = true };
        ai.targets.Add(target);
        var hit = Hit(100, PlayerData.faction);
        hit.fromObjectID = 77;

        // The same Damage object hits room 0 and then room 1. After the first hit alone, the AI is
        // still Neutral toward faction 1.
        ai.shipGrid.rooms[0].roomHealth.ApplyDamage(hit);
        Assert.Equal(Faction.Status.Neutral, ai.faction.GetFactionStatus(1));
        ai.shipGrid.rooms[1].roomHealth.ApplyDamage(hit);

        // Each room takes 100 × 1.3 = 130 (500 → 370), but the hull loses only 130 in all (1000 →
        // 870), so it counts this one Damage once. Threat collects 130 per room hit, 260 in total,
        // and the AI turns Hostile only after the second hit.
        Assert.Equal(370, ai.shipGrid.rooms[0].roomHealth.hp, 3);
        Assert.Equal(370, ai.shipGrid.rooms[1].roomHealth.hp, 3);
        Assert.Equal(870, ai.shipHealth.hp, 3);
        Assert.Equal(260, target.threat, 3);
        Assert.Equal(Faction.Status.Hostile, ai.faction.GetFactionStatus(1));
    }

    [Fact]
    public void RoomAtZero_BreaksBurnsAndCostsHullTenPercent_FiresGoOutWhenExtinguished()
    {
        // A 100 HP room on a 1000 HP hull, so one hit of 100 empties it.
        var ai = MakeShip(false, 1000, 100);
        var room = ai.shipGrid.rooms[0].roomHealth;
        // The fire's collider is switched off beforehand so the test can see the room's break
        // switch it on.
        var fireGo = new GameObject("Fire");
        var fire = fireGo.AddComponent<RoomFireController>();
        fire.insideFire = fireGo.AddComponent<ParticleSystem>();
        fire.col = fireGo.AddComponent<SphereCollider>();
        fire.damageCol = fireGo.AddComponent<BoxCollider>();
        fire.fireSrc = fire.sparkSrc = fireGo.AddComponent<AudioSource>();
        fire.col.enabled = false;
        room.fires.Add(fire);

        // A hit of 100 from faction 19372 is not raised. It empties the room and takes 100 from
        // the hull (1000 → 900), and the room is on fire at once.
        room.ApplyDamage(Hit(100, new FactionInstance(19372)));
        Assert.Equal(900, ai.shipHealth.hp, 3);
        Assert.True(room.onFire);
        // One step later the room counts as broken, the hull loses a further 10 (900 → 890), and
        // the fire's collider is on.
        Host.Step();
        Assert.True(room.broken);
        Assert.Equal(890, ai.shipHealth.hp, 3);
        Assert.True(fire.col.enabled);

        // Extinguishing by 4 leaves it burning. Another 6 puts it out, which turns its collider
        // off and clears the room's onFire. A step later the fire's hp is back at its max.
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
        // A player ship with a 400 hull and one shield part; the shield is checked to be active
        // before the hits.
        var player = MakeShip(true, 400, shields: 1);
        Assert.True(player.shield.isActive);
        // On the player's hull, 100 becomes 30 (400 → 370). A hit of 1000 is cut to 100, a quarter
        // of the 400 max HP (370 → 270).
        player.shipHealth.ApplyDamage(Hit(100));
        Assert.Equal(370, player.shipHealth.hp, 3);
        player.shipHealth.ApplyDamage(Hit(1000));
        Assert.Equal(270, player.shipHealth.hp, 3);

        var ai = MakeShip(false, 400);
        // On an AI hull, the same 100 with no faction becomes 130 (400 → 270).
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
        // A zero-size hit that carries only the stun type, so the stun comes from the type and not
        // from the amount.
        ai.shipHealth.ApplyDamage(Hit(0, null, type));
        Assert.True(ai.stunned);
        // Run counts are frames. For StunMedium, 5 s × 60 = 300: the ship is still stunned after
        // 294 frames and free after 306, six frames either side.
        Host.Run((int)(seconds * 60) - 6);
        Assert.True(ai.stunned);
        Host.Run(12);
        Assert.False(ai.stunned);
    }

    [Fact]
    public void AIBelowThirtyPercent_SurrendersThenAsksOnceThePlayerLeavesCombat()
    {
        MakeShip(true);
        var player = PlayerData.player;
        // The player stays in combat mode for now; the test shows this holds back the surrender
        // dialog.
        player.currentMode = InputObject.ShipMode.Combat;
        var ai = MakeShip(false, 100);
        int surrenders = 0, dialogs = 0;
        ai.onSurrender = s => surrenders++;
        ai.onSurrenderDialog = s => dialogs++;

        // 50 raised to 65 leaves 35 of the 100 hull, still above 30 percent, so there is no
        // surrender.
        ai.shipHealth.ApplyDamage(Hit(50));
        Host.Run(2);
        Assert.Equal(0, surrenders);
        // 10 raised to 13 leaves 22, below 30 percent. The ship surrenders once, but no dialog
        // appears while the player is in combat.
        ai.shipHealth.ApplyDamage(Hit(10));
        Host.Run(2);
        Assert.Equal(1, surrenders);
        Assert.True(ai.shipHealth.surrendered);
        Assert.Equal(0, dialogs);

        // Leaving combat mode brings the dialog up once, and the surrender does not fire a second
        // time.
        player.currentMode = InputObject.ShipMode.Default;
        Host.Run(2);
        Assert.Equal(1, dialogs);
        Assert.Equal(1, surrenders);
    }

    static Crate MakeCrate(int id)
    {
        var go = new GameObject("Crate" + id);
        // The object is inactive while components are added and fields set, so Unity holds back
        // Awake and OnEnable until SetActive(true). By then the ID and persistent ID are already
        // set.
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
        // One step runs the pool's first-frame start-up. Tests use the returned pool and also
        // reach it through CratePool.instance.
        Host.Step();
        return pool;
    }

    static EjectableContainer MakeEjectable()
    {
        var go = new GameObject("Container");
        var con = go.AddComponent<EjectableContainer>();
        con.rigid = go.AddComponent<Rigidbody>();
        con.indicator = go.AddComponent<IndicatorContainer>();
        // An ejectable container with room for 20 items and an eject force of 10.
        con.inventorySize = 20;
        con.ejectForce = 10;
        return con;
    }

    [Fact]
    public void ClampInBrokenRoom_EjectsEveryCrate()
    {
        // The crate pool has to exist: the ejected crates are checked in its cratesInScene.
        MakeCratePool();
        var ai = MakeShip(false, 1000, 100);
        var clamp = new GameObject("Clamp").AddComponent<ContainerClampObject>();
        clamp.parentShip = ai;
        clamp.container = clamp.gameObject.AddComponent<Container>();
        // Four slots, filled below with four crates.
        clamp.container.inventorySize = 4;
        var crates = new List<Crate>();
        for (int i = 1; i <= 4; i++)
        {
            crates.Add(MakeCrate(i));
            clamp.container.AddCrate(crates[i - 1]);
        }
        var room = ai.shipGrid.rooms[0];
        // Listing the clamp among the room's Container objects ties it to the room's break.
        room.roomShipObjects.Add(new Room.RoomShipObject(Room.shipObjectType.Container, clamp));

        // A hit of 100 empties the 100 HP room. One step later the clamp's inventory is empty,
        // every crate is unparented, and the pool lists all four.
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
        // A loot table with a single tier whose only entry is item 3 at chance 100.
        GameData.lootTable = ScriptableObject.CreateInstance<LootTable>();
        GameData.lootTable.itemLoot.Add(new LootTable.TierdLoot { loot = { new Loot { id = 3, chance = 100 } } });
        var old = MakeEjectable();
        // The pooled container still holds two 999 entries; the clamp must not pass them on.
        old.inventory.AddRange(new[] { 999, 999 });
        pool.setInPool(old);

        var ai = MakeShip(false);
        var clamp = new GameObject("Clamp").AddComponent<ContainerClampObject>();
        clamp.transform.SetParent(ai.transform);
        // The clamp is turned 90° about y, so its right points along world −z.
        clamp.transform.localEulerAngles = new Vector3(0, 90, 0);
        clamp.clampPos = clamp.transform;
        clamp.parentShip = ai;
        clamp.ejectableContainer = true;

        // FillInventory(true) takes the pooled container, the same object, adds it to the ship's
        // containers, sets it to eject to the right, and drops the old 999 entries.
        clamp.FillInventory(true);

        Assert.Same(old, clamp.container);
        Assert.Contains(old, ai.containers);
        Assert.True(old.ejectRight);
        Assert.DoesNotContain(999, old.inventory);

        // Destroying the clamp's room lets the container go. The clamp drops it, the ship no
        // longer lists it, and after a step it moves along the clamp's right.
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
        // The port and drone are disabled so their per-frame logic stays out; only the drone's
        // health is under test.
        var port = new GameObject("Port").AddComponent<DronePort>();
        port.enabled = false;
        port.ship = ai;
        var go = new GameObject("Drone");
        var health = go.AddComponent<DroneHealth>();
        var drone = go.AddComponent<Drone>();
        drone.enabled = false;
        drone.home = port;
        port.drones.Add(drone);
        // The drone has 10 HP. The explosion template carries a Light so the spawned explosions
        // can be counted.
        health.health = 10;
        health.explosion = new GameObject("Boom");
        health.explosion.AddComponent<Light>();
        Host.Step();

        // 15 exceeds the 10 HP. Over three frames the drone breaks and leaves its port's list.
        // Exactly two Lights exist, the template's and one copy, so only one explosion was
        // spawned.
        health.ApplyDamage(Hit(15));
        Host.Run(3);

        Assert.True(health.broken);
        Assert.Empty(port.drones);
        Assert.Equal(2, Object.FindObjectsOfType<Light>().Length);
    }

    // The loaded game in a sector: data read, sector 0 current.
    static void InSector()
    {
        // loaded is a non-public static flag on LoadAssets. Setting it by reflection makes the
        // game act as loaded without running the loader.
        typeof(LoadAssets).GetField("loaded", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        // Sector 0 of the loaded universe data becomes the player's current sector.
        PlayerData.SectorID = 0;
    }

    [Fact]
    public void Sensors_FindShipsInRangeAndHostileHazardsAndRaiseThreat()
    {
        InSector();
        var player = MakeShip(true);
        var sensors = player.gameObject.AddComponent<Sensors>();
        sensors.ship = player;
        sensors.range = 1000;
        // Ships count within 1000 and hazards within 500.
        sensors.hazardDetectionRange = 500;
        var raider = MakeShip(false);
        raider.faction = new FactionInstance(19372);
        raider.shipName = "Raider";
        // The raider, of faction 19372, sits 300 away, inside the 1000 range; the second AI ship
        // sits 5000 away, beyond it.
        raider.transform.position = new Vector3(300, 0, 0);
        var far = MakeShip(false);
        far.transform.position = new Vector3(5000, 0, 0);
        // The sensors scan this static list, so the three ships are added to it by hand.
        Sensors.allShipsInScene.AddRange(new ShipBasic[] { player, raider, far });
        var mine = new GameObject("Mine").AddComponent<Threat>();
        mine.ship = raider;
        mine.dangerous = true;
        // A dangerous hazard owned by the raider, 100 away and inside the 500 hazard range.
        mine.transform.position = new Vector3(100, 0, 0);

        Host.Run(150);

        // Only the raider is an in-use ship target: the far ship is out of range and the player's
        // own ship is not listed. The target carries the raider's name and its distance of 300.
        var seen = Assert.Single(player.targets, t => t.inUse && t.ship != null);
        Assert.Same(raider, seen.ship);
        Assert.Equal("Raider", seen.name);
        Assert.Equal(300, seen.distance, 1);
        Assert.Same(mine, Assert.Single(player.hazards).hazard);
        Assert.Equal(1, PlayerData.currentEnemys);
        // One hostile ship and its hazard count as one enemy and push the player's threat above
        // 1.5.
        Assert.True(PlayerData.currentThreat > 1.5f);

        // Moved to 3000, past the 1000 range, the raider drops out of the targets within 10
        // frames.
        raider.transform.position = new Vector3(3000, 0, 0);
        Host.Run(10);
        Assert.DoesNotContain(player.targets, t => t.inUse && t.ship != null);
        NoErrors();
    }

    // What ConvertToFlyMode leaves: the Ship running, its body moved by physics, rooms lit, and an
    // engine in the first room.
    static EngineObject Fly(Ship ship)
    {
        var body = ship.rigid.gameObject;
        ship.rigid.mass = 5000;
        ship.physicsShip = body.AddComponent<PhysicsShip>();
        ship.physicsShip.ship = ship;
        ship.physicsShip.rigid = ship.rigid;
        ship.physicsShip.speed = 1;
        ship.shipClass = GameData.shipClasses.shipClasses[0];
        // Every room, not just the first, gets a RoomObject whose parent carries a Light.
        foreach (var room in ship.shipGrid.rooms)
        {
            var lit = new GameObject("RoomMesh");
            room.roomObject = new RoomObject { parent = lit, light = lit.AddComponent<Light>() };
        }
        var engine = Engine(ship, ship.shipGrid.rooms[0]);
        engine.boostType = EngineObject.BoostType.Normal;
        // Turbo fuel refills at 10; docking moves at 20 and turns at 90.
        ship.turboFuelRecharge = 10;
        ship.dockingSpeed = 20;
        ship.dockingRotSpeed = 90;
        ship.currentDockingPorts = new List<DockingPortObject>();
        // The Ship is enabled last, after all the parts above are set.
        ship.enabled = true;
        return engine;
    }

    // The player takes the ship's controls (as at its cockpit) with the ship screen of its UI
    // prefab showing; input comes from Rewired.
    static Player Pilot(Ship ship)
    {
        InSector();
        // Faction 1, the player's, gets the name "Player" in the name list.
        GameData.factionNames.Add(new StringToID(1, "Player"));
        GameData.uiColor = Resources.Load<UIColor>("UIColor/UIColor");
        // The whole PlayerUI prefab is instantiated and wired both ways with the player input.
        var ui = Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/PlayerUI")).GetComponent<PlayerUIManager>();
        var input = PlayerData.player;
        input.playerUIManager = ui;
        input.character.flashLight = input.character.gameObject.AddComponent<Light>();
        ui.inputplayer = input;
        // A sensor with range 1000 is added only when the ship has none; a ship that already has
        // one keeps its own.
        if (ship.sensor == null)
        {
            ship.sensor = ship.gameObject.AddComponent<Sensors>();
            ship.sensor.ship = ship;
            ship.sensor.range = 1000;
        }
        // Start runs before SwitchTo, so the input is set up before it takes over the ship.
        input.Start();
        input.SwitchTo(ship);
        CameraController.camTransform = new GameObject("Camera").transform;
        // The camera transform sits 100 up and 60 back from the origin.
        CameraController.camTransform.position = new Vector3(0, 100, -60);
        // Rewired's player 0 is the pad the tests press buttons and set axes on.
        return ReInput.players.GetPlayer(0);
    }


    /// <summary>
    /// Turns the world velocity into the physics body's own axes, so z is forward speed and x is
    /// sideways speed whatever the heading.
    /// </summary>
    static Vector3 LocalVelocity(Ship ship) => ship.physicsShip.transform.InverseTransformDirection(ship.rigid.velocity);

    [Fact]
    public void Fly_ThrottleStrafeSteerAndTurbo()
    {
        var ship = MakeShip(true);
        Fly(ship);
        var pad = Pilot(ship);

        // Full throttle for 240 frames, 4 s, settles near 100 forward.
        pad.SetAxis("Throttle", 1);
        Host.Run(240);
        Assert.InRange(LocalVelocity(ship).z, 95, 105);

        // Turbo raises this to 140–155. Letting go brings it back to about 100 after another 4 s.
        pad.SetButton("Turbo", true);
        Host.Run(240);
        Assert.True(ship.boost);
        Assert.InRange(LocalVelocity(ship).z, 140, 155);
        pad.SetButton("Turbo", false);
        Host.Run(240);
        Assert.False(ship.boost);
        Assert.InRange(LocalVelocity(ship).z, 95, 105);

        // With throttle at 0, strafe pushes the ship sideways (local x above 5) and steering turns
        // it (positive angular speed about y, heading no longer 0).
        pad.SetAxis("Throttle", 0);
        pad.SetAxis("Strafe", 1);
        pad.SetAxis("Stearing", 1);
        Host.Run(120);
        Assert.True(LocalVelocity(ship).x > 5);
        Assert.True(ship.rigid.angularVelocity.y > 0);
        Assert.NotEqual(0, ship.physicsShip.transform.eulerAngles.y);
        NoErrors();
    }

    [Fact]
    public void Fly_CruiseChargesAtSpeedThenCruisesUntilThrottleBack()
    {
        var ship = MakeShip(true);
        Fly(ship);
        var pad = Pilot(ship);
        pad.SetAxis("Throttle", 1);
        Host.Run(240);

        // Holding cruise at full speed shows CruiseCharge after a second, then Cruise after 200
        // more frames.
        pad.SetButton("CruiseMode", true);
        Host.Run(60);
        Assert.Equal(InputObject.ShipMode.CruiseCharge, PlayerData.player.currentMode);
        Host.Run(200);
        Assert.Equal(InputObject.ShipMode.Cruise, PlayerData.player.currentMode);
        // Once cruising, the ship keeps 140–160 forward for 400 frames with both the button and
        // the throttle released.
        pad.SetButton("CruiseMode", false);
        pad.SetAxis("Throttle", 0);
        Host.Run(400);
        Assert.Equal(InputObject.ShipMode.Cruise, PlayerData.player.currentMode);
        Assert.InRange(LocalVelocity(ship).z, 140, 160);

        // A single frame of reverse throttle drops cruise back to Default.
        pad.SetAxis("Throttle", -1);
        Host.Step();
        Assert.Equal(InputObject.ShipMode.Default, PlayerData.player.currentMode);
        NoErrors();
    }

    [Fact]
    public void Fly_EngineUIPicksPulseBoostWhichNeedsAFullTank()
    {
        var ship = MakeShip(true);
        var engine = Fly(ship);
        engine.boostType = EngineObject.BoostType.Pulse;
        // One engine moves from the first count to the second. The engine UI then turns toggle 1
        // on and greys out toggle 0, and the ship's boost type reads Pulse.
        ship.hasEngine[0]--;
        ship.hasEngine[1]++;
        var pad = Pilot(ship);
        var engineUI = PlayerUIManager.playerUIManager.engineUI;
        engineUI.OpenUI(ship);
        Assert.True(engineUI.toggles[1].isOn);
        Assert.False(engineUI.toggles[0].interactable);
        Assert.Equal(EngineObject.BoostType.Pulse, ship.boostType);

        // With half a tank (50), holding turbo gives no pulse.
        ship.turboFuel = 50;
        pad.SetButton("Turbo", true);
        Host.Run(2);
        Assert.False(ship.boost);
        pad.SetButton("Turbo", false);
        // Releasing for one step makes the next press a new one; the tank is filled to 100 in
        // between.
        ship.turboFuel = 100;
        Host.Step();
        // A full tank fires: boost is on, the engine's boost reads 1 and fuel drops below 1.
        // Thirty frames later the pulse is over but the ship keeps more than 10 forward.
        pad.SetButton("Turbo", true);
        Host.Run(2);
        Assert.True(ship.boost);
        Assert.Equal(1, engine.boost);
        Assert.True(ship.turboFuel < 1);
        Host.Run(30);
        Assert.False(ship.boost);
        Assert.Equal(0, engine.boost);
        Assert.True(LocalVelocity(ship).z > 10);
        NoErrors();
    }

    // A station's docking port as its scene holds it: ramp, doors and indicator, with its hit box on the docking layer.
    static DockingPortObject Port(Vector3 pos, float yaw)
    {
        var go = new GameObject("DockingPort");
        go.transform.localPosition = pos;
        go.transform.localEulerAngles = new Vector3(0, yaw, 0);
        go.layer = 24;
        // A 4 × 4 × 4 box gives the port a hit box.
        go.AddComponent<BoxCollider>().size = new Vector3(4, 4, 4);
        var port = go.AddComponent<DockingPortObject>();
        port.door = new GameObject("Door").AddComponent<Door>();
        port.door.transform.SetParent(go.transform, false);
        port.frontPart = new GameObject("Ramp End").AddComponent<Door>();
        port.frontPart.transform.SetParent(go.transform, false);
        port.door.hasSensor = port.frontPart.hasSensor = false;
        port.door.collidersToToggle = port.frontPart.collidersToToggle = new Collider[0];
        port.rampPrefab = new GameObject("Ramp");
        port.indicator = go.AddComponent<Light>();
        port.dockIndicator = new GameObject("Indicator");
        return port;
    }

    [Fact]
    public void Fly_DockingModeAlignsToAStationPortExtendsTheRampAndUndocks()
    {
        // The Starter design brings its own docking port, found below among the ship's children.
        var ship = Spawned();
        var pad = Pilot(ship);
        var notes = Notifications.instance;
        var port = ship.GetComponentInChildren<DockingPortObject>();
        // The station port is placed 24 ahead of the ship's port and 1 to its right, turned 180°
        // to face it. The ship must close the gap and shift sideways to line up.
        var station = Port(port.transform.position + port.transform.forward * 24 + port.transform.right, port.transform.eulerAngles.y + 180);
        station.isOnStation = true;
        Host.Step();

        // One frame of the button is enough to enter Docking mode with the station port as target.
        pad.SetButton("DockingMode", true);
        Host.Step();
        pad.SetButton("DockingMode", false);
        Assert.Equal(InputObject.ShipMode.Docking, PlayerData.player.currentMode);
        Assert.Same(station, port.targetDockingPort);
        // Within 300 frames the ship is docked, its body is kinematic, and its position is saved
        // as the player's checkpoint. After 600 more both doors are open and ramp parts exist.
        Host.Run(300);
        Assert.True(ship.docked);
        Assert.True(ship.rigid.isKinematic);
        Assert.Equal(ship.physicsShip.transform.position, PlayerData.shipCheckpoint);
        Host.Run(600);
        Assert.True(port.door.isOpen);
        Assert.True(station.door.isOpen);
        Assert.NotEmpty(port.rampParts);

        // Pressing again undocks. Physics comes back, the mode returns to Default and an
        // "undocking" notification exists; the ship's port door is shut within 600 frames.
        pad.SetButton("DockingMode", true);
        Host.Run(2);
        Assert.False(ship.docked);
        Assert.False(ship.rigid.isKinematic);
        Assert.Equal(InputObject.ShipMode.Default, PlayerData.player.currentMode);
        Assert.NotNull(notes.getNotification("undocking"));
        Host.Run(600);
        Assert.False(port.door.isOpen);
        NoErrors();
    }

    [Fact]
    public void Fly_TransportLaneCarriesTheShipUntilItsExitVortex()
    {
        var ship = MakeShip(true);
        Fly(ship);
        // The body gets a collider so the lane's triggers can meet it.
        ship.rigid.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 4, 10);
        ship.physicsShip.force = 36000;
        Pilot(ship);
        // The lane start is a trigger tagged TransportLaneStart around the origin, where the ship
        // already sits.
        var start = new GameObject("Lane Start");
        start.tag = "TransportLaneStart";
        var startBox = start.AddComponent<BoxCollider>();
        startBox.isTrigger = true;
        startBox.size = new Vector3(30, 10, 30);
        // The exit is a larger trigger 800 ahead, carrying a VortexForce marked as exit.
        var exit = new GameObject("Lane Exit");
        exit.transform.position = new Vector3(0, 0, 800);
        var exitBox = exit.AddComponent<BoxCollider>();
        exitBox.isTrigger = true;
        exitBox.size = new Vector3(60, 10, 60);
        exit.AddComponent<VortexForce>().exit = true;

        // Within 5 frames the ship is in the lane and accelerating. 60 frames later it moves above
        // 300 forward.
        Host.Run(5);
        Assert.True(ship.physicsShip.inTransportLane);
        Assert.True(ship.physicsShip.accalerate);
        Host.Run(60);
        Assert.True(LocalVelocity(ship).z > 300);
        // Steps at most 300 frames until the lane lets go. The ship then stops accelerating
        // between 740 and 860 along z, around the exit at 800.
        for (int i = 0; i < 300 && ship.physicsShip.inTransportLane; i++)
            Host.Step();
        Assert.False(ship.physicsShip.inTransportLane);
        Assert.False(ship.physicsShip.accalerate);
        Assert.InRange(ship.physicsShip.transform.position.z, 740, 860);
        NoErrors();
    }

    // The impact effect pool: one effect prefab per impact type.
    static void Impacts()
    {
        // The pool list is static, so entries from an earlier test are cleared first.
        ImpactPool.pool.Clear();
        var pool = new GameObject("ImpactPool").AddComponent<ImpactPool>();
        pool.prefabs = new List<FX>();
        // One FX per ImpactTypes value, each set up while inactive so its Awake and OnEnable run
        // with the type already set. destroyAfterSec is 0.
        foreach (ImpactPool.ImpactTypes type in System.Enum.GetValues(typeof(ImpactPool.ImpactTypes)))
        {
            var go = new GameObject(type.ToString());
            go.SetActive(false);
            var fx = go.AddComponent<FX>();
            fx.type = type;
            fx.destroyAfterSec = 0;
            go.SetActive(true);
            pool.prefabs.Add(fx);
        }
        // The static instance is set by hand to this new pool.
        ImpactPool.instance = pool;
    }

    // A projectile prefab: the round lies disabled until a weapon launches a copy.
    static T Round<T>(float speed = 400) where T : Projectile
    {
        var go = new GameObject(typeof(T).Name);
        var round = go.AddComponent<T>();
        round.enabled = false;
        round.speed = speed;
        // Three seconds of life, with a disableTime of 0.1.
        round.lifeTime = 3;
        round.disableTime = 0.1f;
        round.damageType = new List<DamageType> { DamageType.Ap };
        // ~0 sets every bit, so the layer mask takes in all layers.
        round.layer = ~0;
        round.trailFX = new GameObject("Trail");
        // Four impact types: armour small, shield small, armour medium and rock small. The
        // breaching test finds an ArmorMedium effect where its round meets the wall.
        round.fxImpactsTypes = new List<ImpactPool.ImpactTypes> { ImpactPool.ImpactTypes.ArmorSmall, ImpactPool.ImpactTypes.ShieldSmall, ImpactPool.ImpactTypes.ArmorMedium, ImpactPool.ImpactTypes.RockSmall };
        // Only AP rounds get a trail renderer, and only rockets get the collider, death effect and
        // mesh they use.
        if (round is APRound ap)
            ap.trail = go.AddComponent<TrailRenderer>();
        if (round is Rocket rocket)
        {
            rocket.colliderComponent = go.AddComponent<SphereCollider>();
            rocket.deathFX = go.AddComponent<FX>();
            rocket.meshToToggle = go.AddComponent<MeshRenderer>();
        }
        return round;
    }

    // A forward gun in the first room, grouped as ConvertToFlyMode groups it.
    static WeaponObject Gun(Ship ship, Projectile round, WeaponObject gun = null)
    {
        // A weapon passed in is set up in place; otherwise a new WeaponObject is made.
        gun = gun ?? new GameObject("Gun").AddComponent<WeaponObject>();
        gun.transform.SetParent(ship.transform, false);
        // The gun sits 5 ahead of the ship's origin and its muzzle 2 ahead of the pivot, so on an
        // unturned ship at the origin rounds leave at z 7.
        gun.transform.localPosition = new Vector3(0, 0, 5);
        gun.partGroupName = "Guns";
        gun.level = 1;
        // A shot every 0.5 s, one round at a time. Zero aim speed, spread and delay make shots
        // repeatable; the turning-gun test raises aimSpeed to 50 so the pivot turns.
        gun.rateOfFire = 0.5f;
        gun.multiFireAmount = 1;
        gun.damageMod = 1;
        gun.aimSpeed = 0;
        gun.randomAngle = 0;
        gun.randomFireDelay = 0;
        gun.side = ShipBasic.ShipGunsSide.Forward;
        gun.gunPivot = new GameObject("Pivot").transform;
        gun.gunPivot.SetParent(gun.transform, false);
        var muzzle = new GameObject("Muzzle").AddComponent<MuzzlePoint>();
        muzzle.transform.SetParent(gun.gunPivot, false);
        muzzle.transform.localPosition = new Vector3(0, 0, 2);
        gun.muzzlePoints = new[] { muzzle };
        gun.projectilePrefab = round.gameObject;
        gun.parentShip = ship;
        gun.parentRoom = ship.shipGrid.rooms[0];
        // The gun is listed among the first room's Weapons and then given a weapon group, which
        // combat mode activates.
        ship.shipGrid.rooms[0].roomShipObjects.Add(new Room.RoomShipObject(Room.shipObjectType.Weapons, gun));
        gun.weaponGroup = ship.shipGrid.AddWeaponGroup(gun);
        return gun;
    }

    // An AI ship ahead of the player whose rooms can be hit.
    static Ship Target(float z, int rooms = 1, int shields = 0)
    {
        // Rooms of 500 and a hull of 1000, the figures the damage checks subtract from.
        var ai = MakeShip(false, 1000, 500, rooms, shields);
        // Ship and body are separate objects, so both are moved to z.
        ai.transform.position = ai.rigid.transform.position = new Vector3(0, 0, z);
        for (int i = 0; i < rooms; i++)
        {
            var room = ai.shipGrid.rooms[i].roomHealth;
            // Rooms lie 10 apart along z from the ship, each with a 10 × 4 × 10 box. Room i spans
            // z − 5 + 10i to z + 5 + 10i; at 200, room 0 spans 195–205.
            room.transform.position = new Vector3(0, 0, z + i * 10);
            room.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 4, 10);
        }
        return ai;
    }

    [Fact]
    public void Weapons_CombatModeGroupFiresRoundsThatHitTheTargetRoomAndHull()
    {
        // The impact pool gives the round's hit its effect.
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        var gun = Gun(ship, Round<APRound>());
        var pad = Pilot(ship);
        var ai = Target(200);
        var room = ai.shipGrid.rooms[0].roomHealth;

        // Entering combat mode switches to Combat and activates the first weapon group.
        pad.SetButton("CombatMode", true);
        Host.Step();
        Assert.Equal(InputObject.ShipMode.Combat, PlayerData.player.currentMode);
        Assert.True(ship.shipGrid.weaponGroups[0].active);
        // Fire is held 20 frames, a third of a second. That is shorter than the 0.5 s between
        // shots, so one round leaves, and the gun's heat reads 4–5.
        pad.SetButton("ShipFireAll", true);
        Host.Run(20);
        pad.SetButton("ShipFireAll", false);
        Assert.InRange(gun.Heat, 4, 5);
        Host.Run(60);

        // The AP round hits room 0 for 195 = 1.3 × 150: room 500 → 305 and hull 1000 → 805. The
        // round is then disabled.
        Assert.Single(gun.projectiles);
        Assert.Equal(500 - 195, room.hp, 1);
        Assert.Equal(1000 - 195, ai.shipHealth.hp, 1);
        Assert.False(gun.projectiles[0].enabled);
        NoErrors();
    }

    /// <summary>
    /// Presses combat mode and keeps it held, gives it a frame, then presses fire for a single
    /// frame.
    /// </summary>
    static void FireOnce(Player pad)
    {
        pad.SetButton("CombatMode", true);
        Host.Step();
        pad.SetButton("ShipFireAll", true);
        Host.Step();
        pad.SetButton("ShipFireAll", false);
    }

    [Fact]
    public void BreachingRound_DamagesTheRoomAndSparksWhereItMeetsTheWallBehind()
    {
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        // A slow round stays in the room, which its ship holds, for several frames.
        var round = Round<BreachingRound>(60);
        // Base damage 10 and a damage loss of 1, with a particle trail attached.
        round.baseDamage = 10;
        round.damageLoss = 1;
        round.particleTrail = round.gameObject.AddComponent<ParticleSystem>();
        Gun(ship, round);
        var pad = Pilot(ship);
        // The target room at 27 spans 22–32 and is parented to the AI ship.
        var ai = Target(27);
        ai.shipGrid.rooms[0].roomHealth.transform.SetParent(ai.transform);
        var wall = new GameObject("Hull Wall");
        // The wall is 1 thick and centred at 24.5, so its near face lies at z 24.
        wall.transform.position = new Vector3(0, 0, 24.5f);
        wall.AddComponent<BoxCollider>().size = new Vector3(10, 4, 1);

        FireOnce(pad);
        Host.Run(40);

        // The room loses 1.3 × (2 + 150) = 197.6, leaving 302.4. The ArmorMedium spark sits on the
        // wall's near face at 24.
        Assert.Equal(500 - 1.3f * (2 + 150), ai.shipGrid.rooms[0].roomHealth.hp, 1);
        Assert.Contains(Object.FindObjectsOfType<FX>(), fx => fx.type == ImpactPool.ImpactTypes.ArmorMedium && Mathf.Abs(fx.transform.position.z - 24) < 0.01f);
        NoErrors();
    }

    [Fact]
    public void Hud_ListsSignaturesWeaponGroupsArrowsAndTheSelectedTarget()
    {
        var ship = MakeShip(true);
        Fly(ship);
        Gun(ship, Round<APRound>());
        var pad = Pilot(ship);
        var hud = PlayerUIManager.playerUIManager.shipUI;
        var notes = Notifications.instance;
        var raider = MakeShip(false);
        raider.faction = new FactionInstance(19372);
        raider.shipName = "Raider";
        // The raider is hostile and sits 400 along +x.
        raider.transform.position = new Vector3(400, 0, 0);
        Sensors.allShipsInScene.AddRange(new ShipBasic[] { ship, raider });

        pad.SetButton("CombatMode", true);
        // Combat mode is pressed and held for 90 frames.
        Host.Run(90);

        // One signature toggle carries the raider's persistent ID; it shows the raider's name in
        // the enemy colour.
        var sig = Assert.Single(hud.activeSensorToggles, t => t.id == raider.persistentID);
        Assert.Equal("Raider", sig.label.text);
        Assert.Equal(GameData.uiColor.enemy, sig.icon.color);
        Assert.Contains(Object.FindObjectsOfType<WeaponGroupToggle>(), g => g.toggleText.text == "Guns" && g.toggle.isOn);
        // A radar arrow is showing and points within 10° of +x, toward the raider.
        Assert.Contains(Object.FindObjectsOfType<RadarArrow>(), a => a.child.gameObject.activeSelf && Vector3.Angle(a.transform.forward, Vector3.right) < 10);
        Assert.True(notes.notificationList[notes.GetNotificationIndex("combatmode")].activated);

        // Clicking the signature selects the raider. Within 30 frames its name and hostile icon
        // show in the target panel.
        Click(sig.toggle);
        Host.Run(30);
        Assert.Equal("Raider", hud.targetShipLayout.shipName.text);
        Assert.True(hud.targetShipLayout.hostileIcon.activeSelf);
        NoErrors();
    }

    [Fact]
    public void Cargo_ClickedCratesAreFetchedByTheDesignsDroneIntoTheHold()
    {
        var pool = MakeCratePool();
        // An empty Generic crate group and a manifest with the Crate prefab, so the pool can hand
        // out crates for items.
        pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new List<Crate>()));
        pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { Resources.Load<GameObject>("Prefabs/Crates/Crate").GetComponent<Crate>() } });
        var ship = SpawnCarrier();
        var clamp = ship.GetComponentInChildren<ContainerClampObject>();
        var drone = ship.GetComponentInChildren<Drone>();
        var pad = Pilot(ship);
        // Item 2 at (40, 0, 30) and item 1 at (−30, 0, 40).
        var ore = pool.GetFromPool(GameData.itemData.GetItemData(2), new Vector3(40, 0, 30), true, false, true);
        var food = pool.GetFromPool(GameData.itemData.GetItemData(1), new Vector3(-30, 0, 40), false, false, false);
        Host.Run(5);

        // A click reserves the crate: NotPickAble turns true.
        ore.indicateCrate.OnButtonClick();
        Assert.True(ore.NotPickAble);
        // Up to 2400 frames, 40 s, for the drone to bring it into the hold.
        for (int i = 0; i < 60 * 40 && clamp.container.inventory.Count == 0; i++)
            Host.Step();
        Assert.Equal(new List<int> { 2 }, clamp.container.inventory);
        // The drone is still out when the first crate lands, and the second click comes while it
        // is away.
        Assert.False(drone.atHome);
        food.indicateCrate.OnButtonClick();
        for (int i = 0; i < 60 * 40 && clamp.container.inventory.Count < 2; i++)
            Host.Step();

        // The hold lists items in the order the crates arrived, and the crate is parented to the
        // clamp's container.
        Assert.Equal(new List<int> { 2, 1 }, clamp.container.inventory);
        Assert.Same(clamp.container.transform, food.transform.parent);
        // A warp snaps the drone, flying home with no mission left, onto its clamp; it then fetches
        // the next crate as from home.
        Assert.False(drone.atHome);
        ship.ResetDrones();
        Assert.True(drone.atHome);
        Assert.Equal(drone.clamp.position, drone.transform.position);
        var water = pool.GetFromPool(GameData.itemData.GetItemData(1), new Vector3(30, 0, -40), false, false, false);
        Host.Run(5);
        water.indicateCrate.OnButtonClick();
        for (int i = 0; i < 60 * 40 && clamp.container.inventory.Count < 3; i++)
            Host.Step();
        Assert.Equal(new List<int> { 2, 1, 1 }, clamp.container.inventory);
        // After the third crate the drone is home within 20 s and rests exactly on the clamp.
        for (int i = 0; i < 60 * 20 && !drone.atHome; i++)
            Host.Step();
        Assert.True(drone.atHome);
        Assert.Equal(drone.clamp.position, drone.transform.position);
        NoErrors();
    }

    [Fact]
    public void PointDefenceTurret_OfTheDesignShootsAHostileHazardInItsArcWithDefenceAmmo()
    {
        var ship = SpawnCarrier();
        var pad = Pilot(ship);
        Impacts();
        StoppedFleetManager();
        // An AI Carrier 300 back along z, faction 3 with a status entry for faction 1. It starts
        // with 10 defence rounds.
        var ai = SpawnCarrier(new Vector3(0, 0, -300), new FactionInstance { factionID = 3, otherFactionStatus = { new FactionStatus(1) } });
        var room = ai.shipGrid.rooms[0].roomHealth;
        // The aim is the AI's first room, the point the missile is sent at.
        CameraController.lateMousePos = room.transform.position;
        float roomHP = room.hp, shieldHP = ai.shield.hp;
        Assert.Equal(10, ai.defenceAmmo);
        // Made hostile so its point defence engages the player's missile.
        ai.MakeHostileToPlayer();

        FireOnce(pad);
        Host.Run(60);
        // One cruise missile is in flight. The loop runs up to 900 frames while it stays enabled.
        var missile = Assert.Single(ship.GetComponentInChildren<CruiseMissileLauncher>().projectiles);
        for (int i = 0; i < 900 && missile.enabled; i++)
            Host.Step();

        // The point defence spent rounds and the missile hit no room; neither shield nor room lost
        // HP.
        Assert.True(ai.defenceAmmo < 10);
        Assert.Null(missile.lastHitRoom);
        Assert.Equal(shieldHP, ai.shield.hp);
        Assert.Equal(roomHP, room.hp);
        NoErrors();
    }

    // The loader's misc prefabs (fires, dead pilots, debris) and the prop pool that hands them out.
    static void Props()
    {
        // Every MiscPrefabs value is loaded from its own folder under Prefabs/Misc.
        LoadAssets.miscPrefabTypes = (MiscPrefabs[])System.Enum.GetValues(typeof(MiscPrefabs));
        foreach (var type in LoadAssets.miscPrefabTypes)
            Assets.miscPrefabs[type] = Resources.LoadAll<GameObject>("Prefabs/Misc/" + type);
        // The prop pool that hands these prefabs out.
        new GameObject("PropPool").AddComponent<PropPool>();
    }

    [Fact]
    public void Wreck_ABeatenAIShipBurnsWithDeadPilotsAndKeyFragments()
    {
        // A fixed seed makes this test's random draws repeat from run to run.
        Random.InitState(3);
        InSector();
        Loader();
        Impacts();
        Props();
        MakeShip(true);
        var ai = MakeShip(false, 100, 100, rooms: 4);
        // Four rooms of 3 × 3 tiles laid side by side. Only room 3's tiles are Claimed; the others
        // are Empty.
        for (int r = 0; r < 4; r++)
            for (int x = 0; x < 3; x++)
                for (int z = 0; z < 3; z++)
                    ai.shipGrid.rooms[r].tiles.Add(new Tile { GridPos = new SerializableVector3(r * 3 + x, 0, z), tileWallsData = new TileWallsData { claim = r == 3 ? TileClaim.Claimed : TileClaim.Empty } });
        ai.canBeWracked = true;
        // canBeWracked with a chance of 100 makes the beaten ship a wreck rather than a dead ship.
        ai.wrackChance = 100;
        int destroyed = 0;
        ai.shipHealth.onShipDestroy = s => destroyed++;
        Host.Run(2);

        // A hit of 1000 on a 100 hull. The ship becomes a wreck, not dead; the destroy callback
        // still fires once and the wreck count reaches 1.
        ai.shipHealth.ApplyDamage(Hit(1000));
        Host.Run(2);

        Assert.True(ai.Wracked);
        Assert.False(ai.shipHealth.dead);
        Assert.Equal(1, destroyed);
        Assert.Equal(1, ShipHealth.amountOfWracks);
        // Between 0 and 3 key fragments, and a meltdown timer of 120–360.
        Assert.InRange(ai.keyFragments, 0, 3);
        Assert.InRange(ai.meltDownTimer, 120, 360);
        var crewed = ai.shipGrid.rooms.GetRange(0, 3);
        // Only rooms 0–2, those with Empty tiles, get dead pilots; room 3, all Claimed, gets none.
        // Each of those rooms is broken and is on fire exactly when it has fires.
        Assert.Null(ai.shipGrid.rooms[3].roomHealth.deadPilots);
        Assert.All(crewed, r => Assert.True(r.roomHealth.broken && r.roomHealth.deadPilots != null && r.roomHealth.onFire == r.roomHealth.fires.Count > 0));
        // The fragment count equals the number of dead pilots that hold one.
        Assert.Equal(ai.keyFragments, crewed.FindAll(r => r.roomHealth.deadPilots.hasKeyFragment).Count);
        Assert.NotEmpty(ai.shipGrid.rooms.SelectMany(r => r.roomHealth.fires));
        // At least one fire exists, and every fire's collider is on.
        Assert.All(ai.shipGrid.rooms.SelectMany(r => r.roomHealth.fires), f => Assert.True(f.col.enabled));
        NoErrors();
    }

    [Fact]
    public void Death_AnUnwreckableAIShipExplodesLeavesSensorsAndDropsCrates()
    {
        InSector();
        Loader();
        Impacts();
        var pool = MakeCratePool();
        // An empty Generic crate group and the Crate prefab, as in the cargo test, so the loot can
        // drop as crates.
        pool.cratePool.Add(new CratePool.CrateGroup(CrateType.Generic, new List<Crate>()));
        pool.manifest.Add(new CratePool.Manifest { type = CrateType.Generic, prefabs = { Resources.Load<GameObject>("Prefabs/Crates/Crate").GetComponent<Crate>() } });
        GameData.lootTable = Resources.Load<LootTable>("LootTable/LootTable");
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        MakeShip(true);
        // An AI ship with a 100 hull, its body 500 along x.
        var ai = MakeShip(false, 100);
        ai.rigid.transform.position = new Vector3(500, 0, 0);
        Sensors.allShipsInScene.Add(ai);
        int destroyed = 0;
        ai.shipHealth.onShipDestroy = s => destroyed++;

        // The ship dies at once: it is dead, the callback has fired once, and it is gone from the
        // sensor list. After 60 frames both the ship and body objects are inactive.
        ai.shipHealth.ApplyDamage(Hit(1000));
        Assert.True(ai.shipHealth.dead);
        Assert.Equal(1, destroyed);
        Assert.DoesNotContain(ai, Sensors.allShipsInScene);
        Host.Run(60);
        Assert.False(ai.gameObject.activeSelf);
        Assert.False(ai.shipHealth.gameObject.activeSelf);
        // 120 more frames let the loot drop: one or two crates of item 2, all within 30 of where
        // the ship was.
        Host.Run(120);

        var crates = pool.cratesInScene.Values.ToList();
        Assert.InRange(crates.Count, 1, 2);
        Assert.All(crates, c => Assert.True(c.ID == 2 && Vector3.Distance(c.transform.position, new Vector3(500, 0, 0)) < 30));
        // A second Die call does not fire the callback again.
        ai.shipHealth.Die();
        Assert.Equal(1, destroyed);
        NoErrors();
    }

    [Fact]
    public void TurretPlatform_HitByThePlayerTurnsHostileAndShootsBack()
    {
        InSector();
        Loader();
        Impacts();
        GameData.universeData.sectors[0].chalangeRatingTo = 2;
        var player = MakeShip(true);
        var deck = player.shipGrid.rooms[0].roomHealth;
        // The deck room is parented to the player ship and given a box, so the platform's rounds
        // have a room to hit.
        deck.transform.SetParent(player.transform, false);
        deck.gameObject.AddComponent<BoxCollider>().size = new Vector3(10, 4, 10);
        Sensors.allShipsInScene.Add(player);
        var go = new GameObject("Platform");
        // The platform stays inactive while its parts are wired. It is switched on at the end, so
        // its start-up runs with all of them in place.
        go.SetActive(false);
        go.transform.position = new Vector3(0, 0, 150);
        // Turned 180° and placed 150 along z, it faces the player at the origin.
        go.transform.eulerAngles = new Vector3(0, 180, 0);
        go.AddComponent<BoxCollider>().size = new Vector3(10, 4, 10);
        var platform = go.AddComponent<TurretPlatform>();
        platform.range = 500;
        platform.faction = new FactionInstance { factionID = 3, otherFactionStatus = { new FactionStatus(1) } };
        platform.rigid = go.AddComponent<Rigidbody>();
        platform.rigid.useGravity = false;
        platform.sensor = go.AddComponent<Sensors>();
        platform.sensor.ship = platform;
        var health = go.AddComponent<TurretPlatformHealth>();
        health.turretPlatform = platform;
        health.surfaceType = SurfaceType.Armor;
        platform.shipHealth = health;
        var gun = new GameObject("Gun").AddComponent<TurretWeapon>();
        gun.transform.SetParent(go.transform, false);
        gun.transform.localPosition = new Vector3(0, 0, 6);
        gun.rigid = platform.rigid;
        gun.layerToHit = ~0;
        gun.gunPivot = new GameObject("Pivot").transform;
        gun.gunPivot.SetParent(gun.transform, false);
        var muzzle = new GameObject("Muzzle").AddComponent<MuzzlePoint>();
        muzzle.transform.SetParent(gun.gunPivot, false);
        muzzle.transform.localPosition = new Vector3(0, 0, 2);
        gun.muzzlePoints = new[] { muzzle };
        gun.rateOfFire = 1;
        gun.aimSpeed = 0;
        gun.randomAngle = gun.randomFireDelay = 0;
        gun.projectilePrefab = Round<APRound>().gameObject;
        platform.turrets.Add(gun);
        go.SetActive(true);

        // After 4 s the platform lists the player as an in-use target, but while it is Neutral its
        // gun has no target and has fired nothing.
        Host.Run(240);
        // The ship classes give a platform the same HP at every level, the sectors' level 0 too.
        Assert.Equal(1000, health.maxHP);
        Assert.Contains(platform.targets, t => t.inUse && t.ship == player);
        Assert.Null(gun.target);
        Assert.Empty(gun.projectiles);

        // One hit of 10 stays below 15% of its HP.
        var hit = Hit(10, PlayerData.faction);
        hit.fromObjectID = player.persistentID;
        health.ApplyDamage(hit);
        Host.Run(60);
        // The 10 is taken as it is (1000 → 990), and the platform stays Neutral with no gun
        // target.
        Assert.Equal(990, health.hp);
        Assert.Equal(Faction.Status.Neutral, platform.faction.GetFactionStatus(1));
        Assert.Null(gun.target);

        // 150 is exactly 15% of 1000. The platform takes it (990 → 840) and turns Hostile at once.
        // Within a second its gun targets the player and its rounds reach the deck.
        hit = Hit(150, PlayerData.faction);
        hit.fromObjectID = player.persistentID;
        health.ApplyDamage(hit);
        Assert.Equal(840, health.hp);
        Assert.Equal(Faction.Status.Hostile, platform.faction.GetFactionStatus(1));
        Host.Run(60);
        Assert.Same(player, gun.target.ship);
        Assert.NotEmpty(gun.projectiles);
        Assert.True(deck.hp < 500);
        // The player flies off out of its range; a minute on, it is neutral again.
        player.transform.position = player.rigid.transform.position = new Vector3(0, 0, -2000);
        // 3600 frames, a minute, with the player 2000 away and outside the 500 range.
        Host.Run(60 * 60);
        Assert.True(go.activeSelf);
        Assert.Equal(Faction.Status.Neutral, platform.faction.GetFactionStatus(1));
        NoErrors();
    }

    [Fact]
    public void Fighter_UKeyLaunchesTheDesignsFighterToAttackAHostileShipAndRecallsItToItsHangar()
    {
        var ship = SpawnCarrier();
        Pilot(ship);
        Impacts();
        var bay = ship.GetComponentInChildren<ShipHangerObject>();
        // The hangar and fighter come from the Carrier design.
        var fighter = bay.fighter;
        // A hostile raider 300 ahead, added to the scene list the sensors scan.
        var raider = Target(300);
        raider.faction = new FactionInstance(19372);
        Sensors.allShipsInScene.Add(raider);
        Host.Run(5);

        // U pressed for one frame starts takeoff and sets the hangar's Toggle.
        Input.SetKey(KeyCode.U, true);
        Host.Step();
        Input.SetKey(KeyCode.U, false);
        Assert.Equal(Fighter.FighterState.Takeoff, fighter.state);
        Assert.True(bay.anim.GetBool("Toggle"));
        // The hangar's controller raises the lift over 2 s; the fighter leaves it once above 3.8.
        Host.Run(120);
        // After 120 frames the lift stands at 5 and the fighter, now unparented, is creating
        // distance.
        Assert.Equal(5, bay.lift.localPosition.y, 3);
        Assert.Equal(Fighter.FighterState.CreateDistance, fighter.state);
        Assert.Null(fighter.transform.parent);
        // Steps up to a minute until the raider's room loses HP. The first hit takes 20 (500 →
        // 480).
        for (int i = 0; i < 3600 && raider.shipGrid.rooms[0].roomHealth.hp == 500; i++)
            Host.Step();
        Assert.Equal(480, raider.shipGrid.rooms[0].roomHealth.hp, 1);

        // U again recalls the fighter, which switches to Landing.
        Input.SetKey(KeyCode.U, true);
        Host.Step();
        Input.SetKey(KeyCode.U, false);
        Assert.Equal(Fighter.FighterState.Landing, fighter.state);
        for (int i = 0; i < 3600 && fighter.state != Fighter.FighterState.Landed; i++)
            Host.Step();
        Assert.Equal(Fighter.FighterState.Landed, fighter.state);
        // Once landed, the fighter is parented to the lift and kinematic, and Toggle is cleared.
        // 120 frames later the lift is back at 0 with the fighter at its origin.
        Assert.Same(bay.lift, fighter.transform.parent);
        Assert.True(fighter.rigid.isKinematic);
        Assert.False(bay.anim.GetBool("Toggle"));
        Host.Run(120);
        Assert.Equal(0, bay.lift.localPosition.y, 3);
        Assert.Equal(0, fighter.transform.localPosition.magnitude, 2);
        NoErrors();
    }

    [Fact]
    public void Weapons_TurningGunOnATurnedShipFollowsTheMouseInWorldSpace()
    {
        var ship = MakeShip(true);
        Fly(ship);
        var gun = Gun(ship, Round<APRound>());
        // An aim speed of 50 lets the pivot turn.
        gun.aimSpeed = 50;
        var pad = Pilot(ship);
        // The body is turned 90°, so the ship's forward becomes +x.
        ship.rigid.transform.rotation = Quaternion.Euler(0, 90, 0);
        // The mouse point is at (500, 0, 150), off the ship's nose.
        CameraController.lateMousePos = new Vector3(500, 0, 150);
        pad.SetButton("CombatMode", true);
        Host.Run(90);

        // The aim vector is flattened onto the horizontal plane before angles are compared.
        var aim = ship.aimPos - gun.gunPivot.position;
        aim.y = 0;
        Assert.Equal(90, ship.transform.eulerAngles.y, 1);
        // The aim lies 10–25° off the nose, yet the pivot points within 1° of it. The gun turns
        // toward the world-space point, not one taken in the ship's unturned frame.
        Assert.InRange(Vector3.Angle(ship.transform.forward, aim), 10, 25);
        Assert.True(Vector3.Angle(gun.gunPivot.forward, aim) < 1);
        NoErrors();
    }

    [Fact]
    public void Pilot_BrawlerBreaksOffWithBoostAndStopsBoostingWhenTheBreakOffEnds()
    {
        InSector();
        StoppedFleetManager();
        var player = MakeShip(true);
        // The player sits 250 ahead along z, the AI at the origin.
        player.transform.position = player.rigid.transform.position = new Vector3(0, 0, 250);
        var ai = MakeShip(false);
        ai.faction = new FactionInstance(19372);
        Fly(ai);
        Gun(ai, Round<APRound>());
        ai.shipGrid.pilotType = PilotBehavior.PilotType.Brawler;
        ai.sensor = ai.gameObject.AddComponent<Sensors>();
        ai.sensor.ship = ai;
        // The test builds the InputAI by hand and updates its behavior after each frame, since the
        // fleet manager's loop is off.
        var input = new InputAI { ship = ai };
        ai.input = input;
        Sensors.allShipsInScene.AddRange(new ShipBasic[] { player, ai });

        bool boosted = false, stopped = false;
        // Runs up to 30 s. It records whether boost was ever on, and stops once boost has gone off
        // again after that.
        for (int i = 0; i < 60 * 30 && !stopped; i++)
        {
            Host.Step();
            input.UpdateCurrentBehavior();
            boosted |= ai.boost;
            stopped = boosted && !ai.boost;
        }

        Assert.True(boosted);
        Assert.True(stopped);
        NoErrors();
    }

    [Fact]
    public void ExplodingRound_BurstsAtTheClickedPointAndHurtsOnlyRoomsInRange()
    {
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        var round = Round<ExplodingRound>();
        // A burst radius of 8.
        round.explodeRange = 8;
        Gun(ship, round);
        var pad = Pilot(ship);
        var ai = Target(100, rooms: 2);
        // Clicked point at z 88. Radius 8 reaches z 96, inside room 0 (95–105) but short of room 1
        // (105–115).
        CameraController.mousePos = new Vector3(0, 0, 88);

        FireOnce(pad);
        Host.Run(30);

        // Room 0 loses 195 and room 1 nothing.
        Assert.Equal(500 - 195, ai.shipGrid.rooms[0].roomHealth.hp, 1);
        Assert.Equal(500, ai.shipGrid.rooms[1].roomHealth.hp);
        NoErrors();
    }

    [Fact]
    public void Rocket_BurstsOnARoomThatPassesWithinItsDetectionRadius()
    {
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        var rocket = Round<Rocket>();
        // Detection radius 15, area of effect 20.
        rocket.detectionRadius = 15;
        rocket.areaOfEffect = 20;
        Gun(ship, rocket);
        var pad = Pilot(ship);
        var ai = Target(100);
        // The room is moved 12 to the side of the flight path along x = 0. Its box spans x 7–17,
        // so it passes within the 15 radius.
        ai.shipGrid.rooms[0].roomHealth.transform.position = new Vector3(12, 0, 100);

        FireOnce(pad);
        Host.Run(60);

        // The rocket's burst takes 195 from the room.
        Assert.Equal(500 - 195, ai.shipGrid.rooms[0].roomHealth.hp, 1);
        NoErrors();
    }

    // AI input registers with the fleet manager; its own loop stays off (its patrols need the ship pool) and the test steps the pilots.
    static void StoppedFleetManager()
    {
        // The instance is set by hand, since the disabled manager runs no start-up.
        var fleets = new GameObject("FleetManager").AddComponent<FleetManager>();
        fleets.enabled = false;
        FleetManager.instance = fleets;
    }

    // The loader reads the data and a scene's SpawnShip has the controller build the Starter design into a flying ship.
    static Ship Spawned() => SpawnDesign("Starter", templateID: 1);

    [Fact]
    public void Fly_AShipBuiltFromItsDesignFliesOnThrottleStrafeAndTurbo()
    {
        var ship = Spawned();
        var pad = Pilot(ship);

        pad.SetAxis("Throttle", 1);
        // 600 frames, 10 s, at full throttle give 50–65 forward and carry the ship past z 100.
        Host.Run(600);

        Assert.InRange(LocalVelocity(ship).z, 50, 65);
        Assert.True(ship.transform.position.z > 100);
        pad.SetButton("Turbo", true);
        Host.Run(300);
        Assert.True(ship.boost);
        // Five seconds of turbo lift it to 95–105.
        Assert.InRange(LocalVelocity(ship).z, 95, 105);
        pad.SetButton("Turbo", false);
        pad.SetAxis("Throttle", 0);
        pad.SetAxis("Strafe", 1);
        Host.Run(120);
        // Two seconds of strafe alone give 15–25 sideways. Two of steering then turn the heading
        // to 5–180°.
        Assert.InRange(LocalVelocity(ship).x, 15, 25);
        pad.SetAxis("Strafe", 0);
        pad.SetAxis("Stearing", 1);
        Host.Run(120);
        Assert.InRange(ship.transform.eulerAngles.y, 5, 180);
        NoErrors();
    }

    // The Scout that an event tree spawns as an AI ship: turned on the player, its pilot engages with the gun its design holds;
    // each bolt that the Carrier's shield takes costs it HP once.
    [Fact]
    public void Pilot_TheScoutDesignTurnedHostileEngagesThePlayerWithItsGun()
    {
        Impacts();
        StoppedFleetManager();
        var ship = SpawnCarrier();
        Pilot(ship);
        // A Scout from the AI ship data path, 400 ahead, of faction 3.
        var scout = SpawnDesign("Scout", new Vector3(0, 0, 400), new FactionInstance(3), GenericPaths.AIShipData);

        scout.MakeHostileToPlayer();
        // Five seconds at least; up to twenty until a bolt has reached the shield.
        for (int i = 0; i < 1200 && (i < 300 || ship.shield.hp >= 300); i++)
        {
            // The test updates the AI's behavior after each frame, since the fleet manager is
            // stopped.
            Host.Step();
            ((InputAI)scout.input).UpdateCurrentBehavior();
        }
        // The Scout's behavior is exactly PilotBehavior, its single weapon group is active and has
        // fired, and the Carrier's 300 shield has lost some HP but not all.
        Assert.IsType<PilotBehavior>(((InputAI)scout.input).currentBehavior);
        Assert.True(Assert.Single(scout.shipGrid.weaponGroups).active);
        Assert.NotEmpty(scout.GetComponentInChildren<WeaponObject>().projectiles);
        Assert.InRange(ship.shield.hp, 1, 299);
        NoErrors();
    }

    [Fact]
    public void Indicators_ACrateOnScreenTakesAMarkerAndReturnsItOffScreen()
    {
        MakeCratePool();
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        var ship = MakeShip(true);
        Fly(ship);
        Pilot(ship);
        var cam = new GameObject("Camera").AddComponent<Camera>();
        cam.transform.position = new Vector3(0, 100, 0);
        // A camera 100 up looking straight down, set as the game's camera, decides what counts as
        // on screen.
        cam.transform.eulerAngles = new Vector3(90, 0, 0);
        CameraController.cam = cam;
        var crate = MakeCrate(1);
        crate.indicateCrate.type = IndicatorManager.IndicatorType.Crate;
        // At (10, 0, 10) the crate is in view.
        crate.transform.position = new Vector3(10, 0, 10);

        // Beside it a second crate and six containers as their prefabs hold them, more containers
        // on screen than the player's UI once held markers for (four of a type).
        var second = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Crates/Crate")).GetComponent<Crate>();
        second.ID = 1;
        second.transform.position = new Vector3(-10, 0, 10);
        var containers = new List<IndicatorContainer>();
        for (int i = 0; i < 6; i++)
        {
            // Six containers along x from −30 to 20, 10 apart.
            var container = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Crates/Container"), new Vector3(-30 + 10 * i, 0, -10), Quaternion.identity);
            containers.Add(container.GetComponent<IndicatorContainer>());
        }

        Host.Run(2);
        // The crate's marker sits under the player UI's indicator manager, bordered in item 1's
        // bracket colour.
        Indicator marker = crate.indicateCrate.currentIndicator;
        Assert.Contains(marker, PlayerUIManager.playerUIManager.indicatorManager.GetComponentsInChildren<Indicator>());
        Assert.Equal(GameData.itemData.GetItemData(1).bracketColor, marker.border.color);
        Assert.True(marker.gameObject.activeSelf);
        Assert.StartsWith("Crate", second.indicateCrate.currentIndicator.name);
        Assert.All(containers, c => Assert.StartsWith("Container", c.currentIndicator.name));
        Assert.All(containers, c => Assert.Equal(c.hp.hp, c.currentIndicator.hpSlider.value));
        // Six containers get six distinct markers, each showing its container's HP.
        Assert.Equal(6, containers.Select(c => c.currentIndicator).Distinct().Count());
        // Moved 5000 along x, the crate leaves the view; its marker is released and switched off.
        crate.transform.position = new Vector3(5000, 0, 0);
        Host.Run(2);
        Assert.Null(crate.indicateCrate.currentIndicator);
        Assert.False(marker.gameObject.activeSelf);
        NoErrors();
    }

    [Fact]
    public void InteriorTurret_WarnsThenShootsAHostileIntruderInSight()
    {
        Impacts();
        var go = new GameObject("InteriorTurret");
        // The turret stays inactive while it is wired.
        go.SetActive(false);
        var turret = go.AddComponent<InteriorTurret>();
        turret.faction = new FactionInstance(19372);
        turret.turretPivot = new GameObject("Pivot").transform;
        turret.turretPivot.SetParent(go.transform, false);
        turret.linePivot = turret.turretPivot;
        var muzzle = new GameObject("Muzzle").AddComponent<MuzzlePoint>();
        muzzle.transform.SetParent(turret.turretPivot, false);
        muzzle.transform.localPosition = new Vector3(0, 0, 1);
        turret.muzzlePoints = new[] { muzzle };
        turret.line = go.AddComponent<LineRenderer>();
        // It turns at 180 per second, warns for 1 s and fires every 0.5 s.
        turret.rotSpeed = 180;
        turret.warningTime = 1;
        turret.rateOfFire = 0.5f;
        turret.multiFireAmount = 1;
        turret.randomAngle = turret.randomFireDelay = 0;
        var round = Round<APRound>();
        round.damage = 10;
        turret.projectilePrefab = round.gameObject;
        go.SetActive(true);
        var intruder = new GameObject("Intruder");
        intruder.transform.position = new Vector3(20, 0, 0);
        intruder.AddComponent<BoxCollider>().size = new Vector3(1, 4, 1);
        var health = intruder.AddComponent<Health>();
        health.maxHP = health.hp = 100;
        health.surfaceType = SurfaceType.Flesh;
        // The turret knows the intruder only through this entry in the static character list:
        // player faction, position (20, 0, 0), in use and targetable.
        Sensors.characters.Add(new CharacterTarget { persistentID = intruder.GetInstanceID(), position = intruder.transform.position, faction = PlayerData.faction, inUse = true, targetable = true });

        // After half a second it has a target and shows its warning line, but nothing has hit yet
        // inside the 1 s warning.
        Host.Run(30);
        Assert.NotNull(turret.target);
        Assert.True(turret.line.enabled);
        Assert.Equal(100, health.hp);
        // By 1.5 s the pivot faces +x, toward the intruder, and its rounds have hurt it.
        Host.Run(60);
        Assert.True(Vector3.Angle(turret.turretPivot.forward, Vector3.right) < 5);
        Assert.True(health.hp < 100);
        NoErrors();
    }

    // ---- Weapons built into a ship: railgun chain, laser caster with bender, missiles, mines ----

    // The game loaded, with the ship build controller and the player's character.
    static void Boot()
    {
        // Events are not started on load.
        LoadAssets.activateEventsOnStart = false;
        new GameObject("LoadAssets").AddComponent<LoadAssets>();
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/Ships/ShipBuildController"));
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Steps until loaded, or until 60 s of real time pass on the stopwatch; this limit is not
        // a frame count.
        do Host.Step(); while (!LoadAssets.Loaded && clock.Elapsed.TotalSeconds < 60);
        // Then replaces the player with a fresh character on foot.
        OnFoot();
    }

    // The player's character, on foot and not yet spawned.
    static void OnFoot()
    {
        var body = new GameObject("Character");
        body.SetActive(false);
        // PlayerData.player becomes a new input holding only the inactive character, with no ship.
        PlayerData.player = new InputPlayer { character = body.AddComponent<Character>() };
    }

    // The player's ship as SpawnShip builds it from the Carrier design: shield, hangar, missile launcher, point defence, cargo clamp and drone port.
    static Ship SpawnCarrier(Vector3 at = default, FactionInstance ai = null) => SpawnDesign("Carrier", at, ai);

    // A ship as SpawnShip builds it from a design, once the game's data is loaded; an AI ship when a faction is given.
    static Ship SpawnDesign(string design, Vector3 at = default, FactionInstance ai = null, GenericPaths path = GenericPaths.PlayerShipData, int templateID = 0)
    {
        // The game is booted only when not yet loaded; later calls in the same test reuse it.
        if (!LoadAssets.Loaded)
            Boot();
        var go = new GameObject("Spawn");
        // The spawner stays inactive while its fields are set, so its start-up runs with the
        // design, path, template and faction in place.
        go.SetActive(false);
        go.transform.position = at;
        var spawn = go.AddComponent<SpawnShip>();
        spawn.path = path;
        spawn.shipNames = new[] { design };
        spawn.templateID = templateID;
        // AI is on exactly when a faction is given.
        spawn.AI = ai != null;
        spawn.faction = ai;
        go.SetActive(true);
        // Up to 600 frames for the build to finish.
        for (int i = 0; i < 600 && spawn.ship == null; i++)
            Host.Step();
        Assert.NotNull(spawn.ship);
        return spawn.ship;
    }

    // The loaded game rebuilds the Starter design with the given parts in place of its own on their tiles, as a saved game's ship is rebuilt.
    static Ship BuildStarter(params EventTreeSystem.ShipObjectData[] parts)
    {
        Boot();
        var grid = XmlParser.LoadData<ShipGrid>(GamePath.GetGenericPath(GenericPaths.PlayerShipData, "Starter"));
        // Any Starter part on the same x and z as a given part is removed, so each given part
        // takes over that tile; y plays no part in the match.
        grid.shipObjects.RemoveAll(o => parts.Any(p => p.gridPosition.x == o.gridPosition.x && p.gridPosition.z == o.gridPosition.z));
        grid.shipObjects.AddRange(parts);
        Ship ship = null;
        // A load-game build order at the origin; its callback hands back the built ship.
        ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrderLoadGame(grid, PlayerData.faction, Vector3.zero, Quaternion.identity, s => ship = s));
        for (int i = 0; i < 600 && ship == null; i++)
            Host.Step();
        Assert.NotNull(ship);
        return ship;
    }

    /// <summary>
    /// A ship part by ID, on tile (x, z), with its rotation.
    /// </summary>
    static EventTreeSystem.ShipObjectData Part(int id, int x, int z, int rot = 0) => new EventTreeSystem.ShipObjectData { ID = id, gridPosition = new Vector3(x, 0, z), rotiation = rot };

    [Fact]
    public void Railgun_ChargesThenFiresASlugWhoseDamageGrowsWithItsExtensions()
    {
        Impacts();
        // A railgun part at (4, 4) and one extension at (4, 3).
        var ship = BuildStarter(Part(1003, 4, 4), Part(1004, 4, 3));
        var gun = ship.GetComponentInChildren<RailgunPart>();
        Assert.Equal(1, gun.extentions);
        var pad = Pilot(ship);
        var ai = Target(60);

        // Fired once, the gun charges: there is no slug after 170 frames, and within 30 more it
        // has hit.
        FireOnce(pad);
        Host.Run(170);
        Assert.Empty(gun.projectiles);
        Host.Run(30);

        // With one extension: 1.3 × Damage × (0.2 + 0.1 × 2) = 0.52 × Damage, taken off both room
        // and hull.
        float hit = 1.3f * gun.Damage * (0.2f + 0.1f * (gun.extentions + 1));
        Assert.Equal(500 - hit, ai.shipGrid.rooms[0].roomHealth.hp, 1);
        Assert.Equal(1000 - hit, ai.shipHealth.hp, 1);
        NoErrors();
    }

    [Fact]
    public void Laser_CasterBeamTurnsAtTheBenderAndTheCannonBurnsThroughTheShieldWhileFireIsHeld()
    {
        Impacts();
        // The bender, ID 1006, carries its own direction data.
        var bender = new EventTreeSystem.LaserBenderData { ID = 1006, gridPosition = new Vector3(4, 0, 3), rotiation = 270, recieveLaserDirection = new Vector2(0, 1), setDirection = new Vector2(0, 1), dir = new Vector2(-1, 0) };
        // Caster at (4, 2), bender at (4, 3), and a cannon at (2, 3) turned 270°; the caster
        // reports exactly one cannon.
        var ship = BuildStarter(Part(1005, 4, 2), bender, Part(1007, 2, 3, 270));
        var caster = ship.GetComponentInChildren<LaserCaster>();
        var cannon = Assert.Single(caster.cannons);
        var pad = Pilot(ship);
        var ai = Target(0, shields: 1);
        var beam = cannon.laser.transform;
        // The AI room is placed 60 along the cannon's beam. The shield sits 3 below it, scaled 6 ×
        // 2 × 6 and given a block mesh for its collider.
        var aim = beam.position + beam.forward * 60;
        ai.shipGrid.rooms[0].roomHealth.transform.position = aim;
        ai.shield.transform.position = aim - new Vector3(0, 3, 0);
        ai.shield.transform.localScale = new Vector3(6, 2, 6);
        ai.shield.shieldCollider.sharedMesh = Resources.Load<Mesh>("Meshes/ShipBlock");

        pad.SetButton("CombatMode", true);
        Host.Step();
        pad.SetButton("ShipFireAll", true);
        // After ten frames of held fire the beam has width and the shield is down, while the room
        // is untouched.
        Host.Run(10);
        Assert.True(cannon.laser.width > 0);
        Assert.False(ai.shield.hasHP);
        Assert.Equal(500, ai.shipGrid.rooms[0].roomHealth.hp);
        Host.Run(60);
        pad.SetButton("ShipFireAll", false);

        // Another 60 frames cost room and hull 1.3 × Damage once each. A second after fire is let
        // go, the beam width is 0.
        Assert.Equal(500 - 1.3f * caster.Damage, ai.shipGrid.rooms[0].roomHealth.hp, 1);
        Assert.Equal(1000 - 1.3f * caster.Damage, ai.shipHealth.hp, 1);
        Host.Run(60);
        Assert.Equal(0, cannon.laser.width);
        NoErrors();
    }

    [Fact]
    public void CruiseMissile_TheDesignsLauncherClimbsThenDivesOntoAHostileCarrierWhoseShieldDrainsBeforeItsRooms()
    {
        var ship = SpawnCarrier();
        var pad = Pilot(ship);
        Impacts();
        var launcher = ship.GetComponentInChildren<CruiseMissileLauncher>();
        StoppedFleetManager();
        // An AI Carrier 200 ahead with a 300 shield.
        var ai = SpawnCarrier(new Vector3(0, 0, 200), new FactionInstance { factionID = 3, otherFactionStatus = { new FactionStatus(1) } });
        var room = ai.shipGrid.rooms[0].roomHealth;
        CameraController.lateMousePos = room.transform.position;
        float roomHP = room.hp, hullHP = ai.shipHealth.hp;
        Assert.Equal(300, ai.shield.hp);
        // Its point defence is out of ammo, so no missile is shot down.
        ai.defenceAmmo = 0;

        FireOnce(pad);
        // After 75 frames the single missile is in stage 2 and above y 24, climbing.
        Host.Run(75);
        var first = (CruiseMissile)Assert.Single(launcher.projectiles);
        Assert.Equal(2, first.stage);
        Assert.True(first.transform.position.y > 24);
        Host.Run(45);
        // A second missile is fired 45 frames later.
        pad.SetButton("ShipFireAll", true);
        Host.Step();
        pad.SetButton("ShipFireAll", false);
        // Up to 600 frames until the shield falls. By then the first missile is spent, having hit
        // below y 2 in its dive, and the shield is at 0 or less while room and hull keep their HP.
        for (int i = 0; i < 600 && ai.shield.hasHP; i++)
            Host.Step();
        Assert.False(first.enabled);
        Assert.True(first.lastHitPos.y < 2);
        Assert.True(ai.shield.hp <= 0);
        Assert.Equal(roomHP, room.hp);
        Assert.Equal(hullHP, ai.shipHealth.hp);
        // Then up to 600 frames until the room loses HP. The launcher lists two missiles and the
        // room is down by 1.3 × Damage, not below 0.
        for (int i = 0; i < 600 && room.hp == roomHP; i++)
            Host.Step();

        Assert.Equal(2, launcher.projectiles.Count);
        Assert.Equal(Mathf.Max(0, roomHP - 1.3f * launcher.Damage), room.hp, 1);
        Assert.True(ai.shipHealth.hp < hullHP);
        NoErrors();
    }

    // A pirate Raider that a SpawnShip builds, so that no ship scene of the pool holds it: beaten by the
    // player's missiles it explodes and then is gone, with no sub pool to take it.
    [Fact]
    public void CruiseMissile_ARaiderThatSpawnShipBuiltAndTheyDestroyIsGoneOnceItHasExploded()
    {
        var ship = SpawnCarrier();
        var pad = Pilot(ship);
        Impacts();
        StoppedFleetManager();
        // The ship pool is placed in the scene, and the check below finds no sub pool for the
        // raider's level and name.
        Object.Instantiate(Resources.Load<GameObject>("ShipPool/ShipPool"));
        MakeCratePool();
        GameData.lootTable = Resources.Load<LootTable>("LootTable/LootTable");
        GameData.itemData = Resources.Load<GameObject>("ItemData/ItemData").GetComponent<TradeItemData>();
        var raider = SpawnDesign("Pirates/0/Raider", new Vector3(0, 0, 200), new FactionInstance(19372), GenericPaths.AIShipData);
        var body = raider.physicsShip;
        Assert.Null(ShipPool.instance.GetShipSubPool(raider.lvl, raider.name));
        CameraController.lateMousePos = raider.shipGrid.rooms[0].roomHealth.transform.position;
        raider.defenceAmmo = 0;

        FireOnce(pad);
        for (int i = 0; i < 3600 && !raider.shipHealth.dead; i++)
        {
            Host.Step();
            // Fire is pressed on one frame in every 60.
            pad.SetButton("ShipFireAll", i % 60 == 0);
        }
        Assert.True(raider.shipHealth.dead);
        Assert.DoesNotContain(raider, Sensors.allShipsInScene);
        Host.Run(6 * 60);

        // Unity's == treats a destroyed object as null, so both checks pass only once raider and
        // body have been destroyed.
        Assert.True(raider == null);
        Assert.True(body == null);
        NoErrors();
    }

    // A pirate Raider that a fleet takes from the ship pool flies about; each of the
    // player's missiles that reaches it damages it, whichever of its colliders lies nearest.
    [Fact]
    public void CruiseMissile_EveryMissileThatReachesAPooledRaiderDamagesIt()
    {
        // The boot scenes start the game, and the loop waits up to 3600 frames for the loader
        // instance to finish.
        BootScenes.Start();
        for (int i = 0; i < 3600 && !(LoadAssets.instance != null && LoadAssets.Loaded); i++)
            Host.Step();
        OnFoot();
        var ship = SpawnCarrier();
        var pad = Pilot(ship);
        Impacts();
        // A fleet of one ship in sector 0; its ship can take frames to appear.
        Fleet fleet = TrafficTests.CreateFleet(PlayerData.player, 1, sector: 0);
        for (int i = 0; i < 1200 && fleet.ships.Count == 0; i++)
            Host.Step();
        Ship raider = fleet.ships.Single();
        var launcher = ship.GetComponentInChildren<CruiseMissileLauncher>();
        var flying = new HashSet<Projectile>();
        int hits = 0;
        raider.defenceAmmo = 0;

        FireOnce(pad);
        // Stops at five hits, at the raider's death, or after 3600 frames.
        for (int i = 0; i < 3600 && hits < 5 && !raider.shipHealth.dead; i++)
        {
            // The aim follows the raider each frame as it moves.
            CameraController.lateMousePos = raider.transform.position;
            Host.Step();
            pad.SetButton("ShipFireAll", i % 60 == 0);
            // A missile seen enabled and then disabled before its lifetime ran out counts as a
            // hit, and must have recorded the room it hit. A missile that runs out its lifetime is
            // not counted.
            foreach (var missile in launcher.projectiles)
                if (missile.enabled)
                    flying.Add(missile);
                else if (flying.Remove(missile) && missile.currentLifeTime < missile.lifeTime)
                {
                    hits++;
                    Assert.NotNull(missile.lastHitRoom);
                }
        }
        Assert.True(hits > 0);
        NoErrors();
    }

    [Fact]
    public void Mine_RisesSettlesArmsThenHomesOntoANearbyRoomAndBursts()
    {
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        // The Mine prefab as loaded from resources, not a round built here.
        var gun = Gun(ship, Resources.Load<GameObject>("Prefabs/Projectiles/Mine").GetComponent<Mine>());
        var pad = Pilot(ship);
        var room = Target(40).shipGrid.rooms[0].roomHealth;

        FireOnce(pad);
        // After 2 s the mine has risen to 1.6–4.9 and is not armed.
        Host.Run(120);
        var mine = (Mine)Assert.Single(gun.projectiles);
        Assert.False(mine.armed);
        Assert.InRange(mine.transform.position.y, 1.6f, 4.9f);
        // Up to 900 frames until the room at 40 is hit. The mine armed, moved past z 20, hit room
        // and hull for 1.3 × Damage each, and was then disabled.
        for (int i = 0; i < 900 && room.hp == 500; i++)
            Host.Step();

        Assert.True(mine.armed);
        Assert.True(mine.transform.position.z > 20);
        Assert.Equal(500 - 1.3f * gun.Damage, room.hp, 1);
        Assert.Equal(1000 - 1.3f * gun.Damage, room.shipHP.hp, 1);
        Assert.False(mine.enabled);
        NoErrors();
    }

    [Fact]
    public void SpaceMine_DroppedBehindArmsOnceItsShipLeavesAndBurstsOnARoomInReach()
    {
        Impacts();
        var ship = MakeShip(true);
        Fly(ship);
        var gun = Gun(ship, Resources.Load<GameObject>("Prefabs/Projectiles/SpaceMine").GetComponent<SpaceMine>());
        // The gun is moved to the back and turned 180° so mines drop behind the ship.
        gun.transform.localPosition = new Vector3(0, 0, -5);
        gun.transform.localEulerAngles = new Vector3(0, 180, 0);
        var pad = Pilot(ship);
        // The target room sits 25 behind the ship.
        var room = Target(-25).shipGrid.rooms[0].roomHealth;

        FireOnce(pad);
        // After 2 s the mine is still active and the room is unharmed.
        Host.Run(120);
        var mine = Assert.Single(gun.projectiles);
        Assert.True(mine.enabled);
        Assert.Equal(500, room.hp);
        // Full throttle carries the ship away, and the loop waits up to 600 frames for the burst.
        // By then the ship is more than 16.5 (15 × 1.1) from the mine.
        pad.SetAxis("Throttle", 1);
        for (int i = 0; i < 600 && room.hp == 500; i++)
            Host.Step();

        Assert.True(Vector3.Distance(ship.transform.position, mine.transform.position) > 15 * 1.1f);
        Assert.Equal(500 - 1.3f * gun.Damage, room.hp, 1);
        Assert.Equal(1000 - 1.3f * gun.Damage, room.shipHP.hp, 1);
        Assert.False(mine.enabled);
        NoErrors();
    }
}
