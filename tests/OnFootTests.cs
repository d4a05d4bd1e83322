/*
 * Each test drives a small game scene frame by frame: the constructor resets the shared static
 * game data and builds a camera and a player CharacterSpawner standing on a deck parented to a
 * station, then each test spawns the player through Spawn and advances time with Host.Run and
 * Host.Step. Input goes through Rewired player 0, by setting buttons and axes directly or through
 * Press. The assertions then read health, items, checkpoints, popups and events. Helper methods
 * build the other actors the tests need: crewmen, trigger boxes, dispensers and the impact pool.
 * Time is counted at 60 steps per second, so Run(60 * 5) stands for 5 s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// On foot, hand items, life and death through the spawners and the player's
/// Rewired input, and the damage, regeneration and respawn rules they rest on.
/// </summary>
public class OnFootTests : GameTest
{
    /// <summary>
    /// The player's spawner; it is configured here, and each Spawn call sets only whether items are
    /// given and which ones.
    /// </summary>
    readonly CharacterSpawner spawner;
    /// <summary>
    /// Kept so a test can change the deck's layer before spawning.
    /// </summary>
    readonly BoxCollider deck;

    public OnFootTests()
    {
        // PlayerData, GameData, Sensors and the camera statics are shared by all tests, so they
        // are cleared and set again before each one.
        GameData.ClearData();
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        // Faction 1 is registered as Player; the first test checks that the spawned character
        // joins Sensors.characters under factionID 1.
        GameData.factionNames.Add(new StringToID(1, "Player"));
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        PlayerData.SectorID = 1;
        Sensors.characters.Clear();
        var camera = new GameObject("Camera");
        // The camera hangs under a CamPoint parent, and CameraController is given a separate
        // listener object.
        camera.transform.SetParent(new GameObject("CamPoint").transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().audioListenerObj = new GameObject("Listener");
        spawner = new GameObject("CharacterSpawner").AddComponent<CharacterSpawner>();
        spawner.CharacterPrefab = spawner.CharacterPrefabFemale = Resources.Load<GameObject>("Prefabs/Characters/Player");
        spawner.uiPrefab = Resources.Load<GameObject>("Prefabs/UI/PlayerUI").transform;
        spawner.inputType = InputControleType.InputPlayer;
        spawner.trails = new GameObject("Trails");
        spawner.spawnOnce = true;
        // The player's spawn point, (4, 0, 2), is also the first checkpoint, and several tests
        // place triggers, crewmen and dispensers relative to it.
        spawner.transform.position = new Vector3(4, 0, 2);
        // The player stands on the deck of the ship or station he spawns on, parented to it.
        spawner.parentShip = new GameObject("Station").AddComponent<ShipBase>();
        // The station component is disabled, so its own Update does not run while it serves as the
        // player's parent.
        spawner.parentShip.enabled = false;
        spawner.parent = spawner.parentShip.transform;
        deck = new GameObject("Deck").AddComponent<BoxCollider>();
        deck.transform.SetParent(spawner.parent);
        // Centre -0.5 with height 1 puts the deck's top face at y = 0, where the player's feet
        // stand; 100 by 100 gives a floor from -50 to 50 around the station, so x = 500 is off the
        // deck.
        deck.center = new Vector3(0, -0.5f, 0);
        deck.size = new Vector3(100, 1, 100);
    }

    // The spawner's first frame creates the player; the items are equipped 0.3 s later.
    Character Spawn(params string[] items)
    {
        // With no item names the player spawns empty-handed; otherwise every named prefab is
        // loaded from Prefabs/Characters.
        spawner.spawnWithWeapon = items.Length > 0;
        spawner.items = System.Array.ConvertAll(items, i => Resources.Load<GameObject>("Prefabs/Characters/" + i));
        // 30 steps is 0.5 s, enough to cover the 0.3 s equip delay, so currentItem is set when
        // this returns.
        Host.Run(30);
        return PlayerData.player.character;
    }

    /// <summary>
    /// A bare hit: no position, no raycast, a single damage type (Ap unless given), so only the
    /// amount and type affect the result.
    /// </summary>
    static Damage Hit(float amount, DamageType type = DamageType.Ap) =>
        new Damage(Vector3.zero, amount, new RaycastHit(), new List<DamageType> { type }, 0, null);

    [Fact]
    public void SpawnedPlayerRegeneratesTenPercentPerSecondAfterTheCooldown()
    {
        // The player's health has a maximum of 200; the numbers below follow from that.
        var health = (PlayerHealth)Spawn().health;
        Assert.Equal(new Vector3(4, 0, 2), PlayerData.characterCheckpoint);
        Assert.Contains(Sensors.characters, t => t.faction.factionID == 1);

        // 200 - 150 = 50.
        health.ApplyDamage(Hit(150));
        Assert.Equal(50, health.hp);
        // 290 steps is just under 5 s, so the cooldown has not run out and no regeneration has
        // happened yet.
        Host.Run(290);
        Assert.Equal(50, health.hp);
        // Past the 5 s cooldown: 10% of 200 per second.
        Host.Run(70);
        // 360 steps in all is 6 s: 1 s of regeneration past the cooldown at 20 hp per second
        // brings 50 up to about 70.
        Assert.InRange(health.hp, 69, 71);
        // 70 - 10 = 60; the new hit restarts the cooldown, so 290 more steps add nothing and hp
        // stays near 60.
        health.ApplyDamage(Hit(10));
        Host.Run(290);
        Assert.InRange(health.hp, 59, 61);
    }

    [Fact]
    public void DeathRagdollsThePlayerAndRespawnsItAtTheLastCheckpoint()
    {
        Character player = Spawn();
        var health = (PlayerHealth)player.health;
        var ragdoll = player.GetComponent<RootMotion.FinalIK.RagdollUtility>();
        // The checkpoint is a trigger tagged CharacterCheckpoint; the player moved onto it records
        // his own position, (10, 0, 0), not the trigger's (10, 1, 0).
        var checkpoint = new GameObject("Checkpoint") { tag = "CharacterCheckpoint" }.AddComponent<BoxCollider>();
        checkpoint.isTrigger = true;
        checkpoint.transform.position = new Vector3(10, 1, 0);
        player.transform.position = new Vector3(10, 0, 0);
        // One step lets the trigger contact register.
        Host.Step();
        Assert.Equal(new Vector3(10, 0, 0), PlayerData.characterCheckpoint);

        // He is moved away before dying so that the respawn has to move him back to the
        // checkpoint.
        player.transform.position = new Vector3(30, 0, 30);
        // 250 is more than the 200 maximum; hp stops at 0, and the character is disabled within
        // the same call.
        health.ApplyDamage(Hit(250));
        Assert.Equal(0, health.hp);
        Assert.False(player.enabled);
        // The ragdoll and the disabled CharacterController appear only after the next frame.
        Host.Step();
        Assert.True(ragdoll.isRagdoll);
        Assert.False(player.characterController.enabled);
        // A second hit on the body starts no second death.
        health.ApplyDamage(Hit(250));
        Host.Step();
        Assert.True(ragdoll.isRagdoll);
        // A little over 4 s after death the body is back at the checkpoint and out of ragdoll.
        Host.Run(60 * 4 + 10);
        Assert.Equal(new Vector3(10, 0, 0), player.transform.position);
        Assert.False(ragdoll.isRagdoll);
        // Control comes back a second after the respawn.
        Host.Run(60);
        Assert.True(player.enabled);
    }

    [Fact]
    public void FallingOffTheDeckKillsThePlayer()
    {
        Character player = Spawn();
        // Outside the deck's 100 by 100 area, with nothing below him.
        player.transform.position = new Vector3(500, 0, 0);
        // Within 2 s the player has fallen far enough to be killed.
        Host.Run(120);
        Assert.Equal(0, player.health.hp);
        Assert.False(player.enabled);
    }

    [Fact]
    public void NavNPCWalksToItsTargetAndDiesIntoARagdollWithoutMovingTheCheckpoint()
    {
        // The player is spawned first so that a checkpoint exists that the NPC must leave
        // unchanged.
        Spawn();
        var npc = new GameObject("Crew");
        npc.AddComponent<Animator>();
        // NavNPC moves through this NavMeshAgent; the test waits for it to arrive.
        npc.AddComponent<UnityEngine.AI.NavMeshAgent>();
        npc.AddComponent<CapsuleCollider>();
        var ragdoll = npc.AddComponent<RootMotion.FinalIK.RagdollUtility>();
        var nav = npc.AddComponent<NavNPC>();
        nav.head = new GameObject("Head").transform;
        nav.head.SetParent(npc.transform);
        nav.targetPos = new Vector3(0, 0, 6);
        var health = npc.AddComponent<NavNPCHealth>();
        // hp 50, so the first 60-point hit kills it and the second lands on the dead body.
        health.maxHP = health.hp = 50;
        npc.transform.position = new Vector3(-20, 0, -20);
        // 12 s to cover the path from (-20, 0, -20) to the target (0, 0, 6).
        Host.Run(60 * 12);
        Assert.True(Vector3.Distance(nav.targetPos, npc.transform.position) < 1);
        // The NPC's arrival and death leave the player's checkpoint at the spawn point.
        Assert.Equal(new Vector3(4, 0, 2), PlayerData.characterCheckpoint);

        health.ApplyDamage(Hit(60));
        health.ApplyDamage(Hit(60));
        // The ragdoll and the disabled NavNPC and collider show up after a frame.
        Host.Step();
        Assert.True(ragdoll.isRagdoll);
        Assert.False(nav.enabled);
        Assert.False(npc.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void GrenadeArcPreviewHoldsEveryPlottedPoint()
    {
        Character player = Spawn("Grenade");
        var grenade = (Grenade)player.currentItem;
        // With the controller disabled, mousePos stays at the set aim point 8 units ahead instead
        // of being updated each frame.
        CameraController.cameraController.enabled = false;
        CameraController.mousePos = player.transform.position + new Vector3(0, 0, 8);
        // 61 steps gives the grenade time to be equipped and draw its arc preview at least once.
        Host.Run(61);
        var line = grenade.GetComponent<LineRenderer>();
        // Muzzle, ten points of the 1 s flight down to the floor, then the bounces, at most maxLength.
        Assert.InRange(line.positionCount, 12, 31);
    }

    [Fact]
    public void FireKeyShootsTheSMGFromTheMuzzleAtItsTargetAndReloadsWhenEmptyTillTheCrewmanDies()
    {
        // Bullet impacts need the impact pool.
        Impacts();
        Character player = Spawn("SMG");
        var smg = (SMG)player.currentItem;
        // The crewman stands 20 degrees off the body's facing, inside the SMG's trigger.
        Character target = Crew(player.transform.position + Quaternion.Euler(0, 20, 0) * player.transform.forward * 10);
        // Rewired player 0 is the one the spawned player reads.
        var rewired = Rewired.ReInput.players.GetPlayer(0);

        // A press for one step and a release give one shot.
        rewired.SetButton("Fire", true);
        Host.Step();
        rewired.SetButton("Fire", false);
        Host.Step();
        Projectile shot = Assert.Single(smg.projectiles);
        // The shot leaves from the SMG's muzzle and heads straight at the target, even though the
        // target is 20 degrees off the body's facing; 0.5 degrees is the allowed error.
        Vector3 aim = (target.transform.position - smg.transform.position).normalized;
        Assert.True(Vector3.Angle(aim, shot.transform.forward) < 0.5f);
        // One round of the first clip is left, so the first clip holds 2.
        Assert.Equal(1, smg.ammo);

        rewired.SetButton("Fire", true);
        // Holding Fire empties the clip, and reloading then starts on its own.
        Host.Run(30);
        Assert.Equal(0, smg.ammo);
        Assert.True(smg.reloading);
        rewired.SetButton("Fire", false);
        // The reload finishes within 1 s and fills the clip to 30.
        Host.Run(60);
        Assert.Equal(30, smg.ammo);
        Assert.False(smg.reloading);
        // Both rounds of the first clip hit the crewman by the hit roll; the next ones kill him.
        Assert.Equal(60, target.health.hp);
        rewired.SetButton("Fire", true);
        // Three more hits of 20 take the remaining 60 within 1 s of firing.
        Host.Run(60);
        Assert.Equal(0, target.health.hp);
    }

    [Fact]
    public void SMGHitsACrewmanInCoverLessOftenThanTheOneInTheOpen()
    {
        Impacts();
        Character player = Spawn("SMG");
        var smg = (SMG)player.currentItem;
        // The same 20 degree, 10 unit placement as the test above.
        Vector3 at = player.transform.position + Quaternion.Euler(0, 20, 0) * player.transform.forward * 10;
        Character target = Crew(at);
        // A rail a unit before him at chest height: the hit roll's cover ray meets it, rounds aimed at his feet pass under it.
        var rail = new GameObject("Rail").AddComponent<BoxCollider>();
        rail.size = new Vector3(2, 0.4f, 0.2f);
        // The rail faces the player and is moved one unit along its forward axis, so it lies
        // between the crewman and the player, 0.8 above the floor.
        rail.transform.rotation = Quaternion.LookRotation(player.transform.position - at);
        rail.transform.position = at + rail.transform.forward + new Vector3(0, 0.8f, 0);
        var rewired = Rewired.ReInput.players.GetPlayer(0);

        rewired.SetButton("Fire", true);
        // Fire is held for 2 s, long enough to empty the first clip and shoot from the next one,
        // and 1 s more lets all rounds land.
        Host.Run(120);
        rewired.SetButton("Fire", false);
        Host.Run(60);
        // Shots are the 2 rounds of the first clip plus those taken from the 30-round clip; hits
        // are counted back from the lost hp at 20 per hit.
        float shots = 2 + 30 - smg.ammo, hits = (100 - target.health.hp) / 20;
        Assert.Contains(target, smg.inCoverTargets);
        // In cover he is hit at least once but by no more than half the shots.
        Assert.InRange(hits, 1, shots / 2);
        NoErrors();
    }

    [Fact]
    public void RewiredMovementAxesWalkThePlayerAndTurnItAlongTheWay()
    {
        Character player = Spawn();
        // Disabling the controller keeps the set camera rotation, which decides the direction "up"
        // moves.
        CameraController.cameraController.enabled = false;
        CameraController.camTransform.rotation = Quaternion.Euler(60, 90, 0);
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetAxis("Vertical", 1);
        // 0.5 s at 5 units per second moves 2.5 along +x from x = 4, giving 6.5, while z stays at
        // the spawn's 2.
        Host.Run(30);
        // Up on the stick moves away from the camera (yawed 90: along +x) at 5 units per second.
        Assert.Equal(6.5f, player.transform.position.x, 1);
        Assert.Equal(2, player.transform.position.z, 2);
        Assert.Equal(0, player.transform.position.y, 2);
        Assert.True(Vector3.Angle(Vector3.right, player.transform.forward) < 1);
        // Past a second of moving, sprint is forced on (8 units per second).
        Host.Run(60);
        Assert.Equal(8, player.moveSpeed);
        rewired.SetAxis("Vertical", 0);
        // Releasing the axis drops the speed back to 5 on the next step.
        Host.Step();
        Assert.Equal(5, player.moveSpeed);
        float x = player.transform.position.x;
        // With no input the player stays still: no drift or sliding in half a second.
        Host.Run(30);
        Assert.Equal(x, player.transform.position.x);
    }

    /// <summary>
    /// A 2 by 2 by 2 trigger box carrying the tag, with the component T on the same object; T is
    /// returned so the test can wire it up.
    /// </summary>
    static T Trigger<T>(string tag, Vector3 position) where T : Component
    {
        // The object is named after T.
        var box = new GameObject(typeof(T).Name) { tag = tag }.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2, 2, 2);
        box.transform.position = position;
        return box.gameObject.AddComponent<T>();
    }

    [Fact]
    public void UseAtADoorButtonShowsAPromptThenOpensTheDoorOnlyOnceWhenToggleOnce()
    {
        var door = new GameObject("Door").AddComponent<Door>();
        // Without its sensor the door opens only through the button.
        door.hasSensor = false;
        var blocker = door.gameObject.AddComponent<BoxCollider>();
        // The blocker is the collider the door turns off when it opens.
        door.collidersToToggle = new Collider[] { blocker };
        // The box centred at (4, 1, 3) spans z 2 to 4, so the player spawning at (4, 0, 2) is
        // already inside it.
        var button = Trigger<DoorButton>("InteractableButton", new Vector3(4, 1, 3));
        button.doors.Add(door);
        button.toggleOnce = true;
        Spawn();
        // The world popup holds one prompt, placed at the button and showing the Use key, F.
        PopUp prompt = Assert.Single(WorldPopUp.instance.GetComponentsInChildren<PopUp>());
        Assert.Equal(button.transform, prompt.pos);
        Assert.Equal("F", prompt.text.text);

        Press("Use");
        Assert.True(door.isOpen);
        Assert.False(blocker.enabled);
        // After opening, the prompt is removed.
        Assert.Empty(WorldPopUp.instance.GetComponentsInChildren<PopUp>());
        // Disabled and enabled again, as a station does when it hides and shows its doors, the
        // door stays open.
        door.enabled = false;
        door.enabled = true;
        Assert.True(door.isOpen);
        // The button is locked now: a later press (past the 1 s Use cooldown) leaves the door open.
        Host.Run(60);
        Press("Use");
        Assert.True(door.isOpen);
    }

    [Fact]
    public void NpcGreetsThePlayerInABalloonAndUseStartsItsEventTrigger()
    {
        // The NPC's data is found through GameData.npcIDs under persistentID 77, and Use calls the
        // event trigger stored under the same ID.
        var data = ScriptableObject.CreateInstance<NPCScriptableObject>();
        data.persistentID = 77;
        data.Pos = new Vector3(4, 0, 3.2f);
        data.Active = data.Intractable = true;
        data.WelcomeMessages = new List<string> { "Welcome aboard." };
        InputObject used = null;
        GameData.npcIDs[77] = data;
        // The trigger records the InputObject it is called with, so the test can check whose input
        // it received.
        GameData.eventTreeTriggerSystem[77] = input => used = input;
        var audio = new GameObject("Audio");
        // The object is made inactive before its components are added, so the AudioController is
        // set up by hand and runs no Unity callbacks of its own.
        audio.SetActive(false);
        AudioController.instance = audio.AddComponent<AudioController>();
        // One greeting clip, so the voice has something to play.
        AudioController.instance.male_1_h = new[] { new AudioClip() };
        AudioController.instance.voiceSrc = audio.AddComponent<AudioSource>();
        // The NPC's trigger box sits at its data position, (4, 0, 3.2), so the player spawning at
        // (4, 0, 2) starts inside it.
        NPC npc = Trigger<NPC>("NPC", data.Pos);
        npc.npcDataObject = data;
        npc.speech = string.Empty;
        Character player = Spawn();

        // The balloon is the one Text in the popup that does not belong to a PopUp prompt.
        Text balloon = Assert.Single(WorldPopUp.instance.GetComponentsInChildren<Text>(), t => t.GetComponentInParent<PopUp>() == null);
        Assert.Equal("Welcome aboard.", balloon.text);
        // Besides the balloon there is one Use prompt.
        Assert.Single(WorldPopUp.instance.GetComponentsInChildren<PopUp>());
        Press("Use");
        Assert.Same(player.CharacterInput, used);
        // Using the NPC clears Intractable, and its prompt disappears.
        Assert.False(data.Intractable);
        Assert.Empty(WorldPopUp.instance.GetComponentsInChildren<PopUp>());
        // The greeting shows for 6 s.
        Host.Run(6 * 60);
        // After 6 s the greeting Text is gone.
        Assert.DoesNotContain(WorldPopUp.instance.GetComponentsInChildren<Text>(), t => t.text == "Welcome aboard.");
    }

    [Fact]
    public void WalkingThroughAStationPortalRaisesOnEnterStationAndMovesTheCheckpoint()
    {
        var root = new GameObject("Haven").AddComponent<StationSceneObject>();
        // The root's sceneObjectData is what PlayerData.currentStation has to point to once the
        // player enters.
        root.sceneObjectData = Resources.Load<SceneObjectData>("UniverseData/HavenStation");
        var station = new GameObject("Station").AddComponent<Station>();
        station.transform.SetParent(root.transform);
        // The portal box spans z 5 to 7 and is parented to the station.
        Trigger<BoxCollider>("CharacterPortal", new Vector3(4, 1, 6)).transform.SetParent(station.transform);
        int entered = 0;
        GameEvents.AddListner(GameEvents.EventType.OnEnterStation, () => entered++);
        Character player = Spawn();
        CameraController.cameraController.enabled = false;

        // With the camera at its default rotation, "up" walks along +z: 45 steps at 5 units per
        // second carry him from z = 2 to about 5.75, into the portal.
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Vertical", 1);
        Host.Run(45);
        // Entering fires OnEnterStation exactly once, although the player keeps walking inside the
        // box.
        Assert.Equal(1, entered);
        Assert.Same(station, player.currentShip);
        Assert.True(player.InStation);
        Assert.Same(root.sceneObjectData, PlayerData.currentStation);
        // Entering makes the station the player's parent and current ship and turns its roof off.
        Assert.Same(station.transform, player.transform.parent);
        Assert.False(station.roofActive);
        // The checkpoint moves to where he crossed into the portal, near its near face at z = 5.
        Assert.InRange(PlayerData.characterCheckpoint.z, 4.5f, 5);
    }

    // The scene's impact effect pool: one blank effect per impact type, in the enum's order.
    static void Impacts()
    {
        // prefabs starts empty and gets one FX per value of ImpactTypes.
        var pool = new GameObject("ImpactPool").AddComponent<ImpactPool>();
        pool.prefabs = new List<FX>();
        foreach (ImpactPool.ImpactTypes type in System.Enum.GetValues(typeof(ImpactPool.ImpactTypes)))
        {
            var fx = new GameObject(type.ToString()).AddComponent<FX>();
            fx.type = type;
            pool.prefabs.Add(fx);
        }
        // The pool is set as ImpactPool.instance, the static the shots and grenades in these tests
        // are created against.
        ImpactPool.instance = pool;
    }

    // The player, spawned with a grenade, throws it 8 units ahead.
    FragGrenade ThrowGrenade()
    {
        Impacts();
        // Impacts comes first because the frag's burst needs the pool.
        Character player = Spawn("Grenade");
        var grenade = (Grenade)player.currentItem;
        CameraController.cameraController.enabled = false;
        CameraController.mousePos = player.transform.position + new Vector3(0, 0, 8);
        // 61 steps for the grenade to be equipped and its arc aimed at mousePos.
        Host.Run(61);
        Press("Fire");
        // The single projectile is returned so the caller can follow it until it bursts.
        return (FragGrenade)Assert.Single(grenade.projectiles);
    }

    static Health Crewman(Vector3 position, float hp = 100)
    {
        // A bare target on layer 10: a capsule lifted 1 unit and a Health component, with no
        // character or AI.
        var crew = new GameObject("Crew") { layer = 10 };
        crew.AddComponent<CapsuleCollider>().center = new Vector3(0, 1, 0);
        crew.transform.position = position;
        var health = crew.AddComponent<Health>();
        health.maxHP = health.hp = hp;
        return health;
    }

    [Fact]
    public void ThrownFragGrenadeFollowsItsArcAndHurtsTheCrewmanWhereItBursts()
    {
        var frag = ThrowGrenade();
        Assert.True(frag.enabled);
        // The crewman walks in while it flies; it bursts after the last bounce, past the aim point.
        Health near = Crewman(new Vector3(4, 0, 14));
        Health beside = Crewman(new Vector3(6, 0, 14));
        Health far = Crewman(new Vector3(4, 0, 6));
        Host.Run(120);
        // Within 2 s the frag has burst and disabled itself.
        Assert.False(frag.enabled);
        // It bursts beyond z = 12, past the aim point 8 units ahead of z = 2 (z = 10).
        Assert.True(frag.transform.position.z > 12);
        // Every crewman in the blast radius is hurt by his distance from the burst.
        foreach (Health crewman in new[] { near, beside })
        {
            float d = Vector3.Distance(frag.transform.position, crewman.transform.position);
            // Blast radius 3, 90 damage at the centre, falling off with distance: at d = 1.5 the
            // crewman takes (int)(90 * 1.5 / 3) = 45 and is left with 55.
            Assert.Equal(100 - (int)(90 * (3 - d) / 3), crewman.hp);
        }
        // The crewman at z = 6 stands more than 3 units from a burst beyond z = 12, so he is
        // untouched.
        Assert.Equal(100, far.hp);
    }

    static ItemDispenser Dispenser(Vector3 position)
    {
        // A fresh instance of the dispenser prefab at the given position.
        var dispenser = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Placeable/Auxiliary/ItemDispenser")).GetComponent<ItemDispenser>();
        dispenser.transform.position = position;
        return dispenser;
    }

    [Fact]
    public void DispensedExtinguisherPutsOutARoomFireThenTheStationFireBehindIt()
    {
        // The player, his melee held, already stands where the dispenser comes in, still empty.
        Character player = Spawn("Melee");
        // One unit along +x from the player's spawn point, so the player starts in reach of it.
        var dispenser = Dispenser(new Vector3(5, 0, 2));
        int pickups = 0;
        GameEvents.AddListner(GameEvents.EventType.OnPickupExtinguisher, () => pickups++);
        CameraController.cameraController.enabled = false;
        Vector3 ahead = player.transform.forward;
        CameraController.mousePos = player.transform.position + ahead * 6;
        var roomFire = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Misc/ShipFire/ShipFire")).GetComponent<RoomFireController>();
        // The room fire is 4 units ahead and 1.2 up, in the spray's path before the station fire 6
        // units ahead.
        roomFire.transform.position = player.transform.position + ahead * 4 + Vector3.up * 1.2f;
        roomFire.FireStart();
        var stationFire = new GameObject("StationFire").AddComponent<EnvironmentFireController>();
        stationFire.transform.position = player.transform.position + ahead * 6 + Vector3.up * 1.2f;
        // EnvironmentFireController needs its collider, particle system and audio source before
        // FireStart.
        stationFire.col = stationFire.gameObject.AddComponent<SphereCollider>();
        stationFire.fire = stationFire.gameObject.AddComponent<ParticleSystem>();
        stationFire.fireSrc = stationFire.gameObject.AddComponent<AudioSource>();
        stationFire.FireStart();
        // The dispenser fills 5 s after it comes in and offers the item on the next step.
        Host.Run(5 * 60 + 2);

        Press("Use");
        // Use takes the dispenser's item, which replaces the melee in hand.
        var extinguisher = Assert.IsType<Extinguisher>(player.currentItem);
        Assert.Equal(1, pickups);
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetButton("Fire", true);
        // Ten sprays of 1 put out the room fire (hp 10); the next one reaches the station fire.
        for (int frame = 0; frame < 120 && roomFire.col.enabled; frame++) Host.Step();
        Assert.InRange(roomFire.hp, -0.01f, 0.01f);
        // The station fire behind it is still burning when the room fire goes out.
        Assert.True(stationFire.fireEnabled);
        Host.Run(10);
        // 10 more steps of spraying put the station fire out too.
        Assert.False(stationFire.fireEnabled);
        rewired.SetButton("Fire", false);
        Host.Step();
        // The ammo spent on both fires leaves the extinguisher between 85 and 95.
        Assert.InRange(extinguisher.ammo, 85, 95);
        // The dispenser hands out a fresh one 5 s after the pickup.
        Host.Run(5 * 60);
        Assert.NotNull(dispenser.slot);
        // The refill is a new object, not the extinguisher the player took.
        Assert.NotSame(extinguisher, dispenser.slot);

        // Walking on to a second dispenser 6 units past the first, Use takes its item, not the first one's.
        var second = Dispenser(dispenser.transform.position + new Vector3(6, 0, 0));
        second.prefab = Resources.Load<GameObject>("Prefabs/Characters/RepairGun");
        // It needs its own 5 s to fill.
        Host.Run(5 * 60 + 2);
        // Yaw 90 makes "up" walk along +x, toward the second dispenser.
        CameraController.camTransform.rotation = Quaternion.Euler(60, 90, 0);
        rewired.SetAxis("Vertical", 1);
        // 1.2 s: 1 s at 5 plus 0.2 s at sprint speed 8 covers about 6.6 units, from x = 4 to about
        // 10.6, beside the second dispenser.
        Host.Run(72);
        rewired.SetAxis("Vertical", 0);
        Press("Use");
        Assert.IsType<RepairGun>(player.currentItem);
        // The first dispenser still holds its refill: Use took only the second one's item.
        Assert.NotNull(dispenser.slot);
    }

    [Fact]
    public void StunKnocksThePlayerBackAndHoldsItsInputUntilItStandsUp()
    {
        Character player = Spawn();
        var health = (PlayerHealth)player.health;
        Rigidbody spine = player.bipedIK.references.spine[0].GetComponent<Rigidbody>();
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        // Horizontal is held through the whole stun to show that input is ignored until he stands
        // up.
        rewired.SetAxis("Horizontal", 1);
        // The hit point is one unit to his left, which is the side the knockback pushes away from.
        health.ApplyDamage(new Damage(player.transform.position + Vector3.left, 10, new RaycastHit(), new List<DamageType> { DamageType.StunMedium }, 0, null));
        // A stun takes no hp: 10 points of StunMedium leave health at 200.
        Assert.Equal(200, health.hp);
        Vector3 at = player.transform.position;
        Host.Run(60 * 5);
        // The body's ragdoll moves, but the character's own transform stays where he was hit for
        // the 5 s.
        Assert.Equal(at, player.transform.position);
        // Knocked away from the hit point, level, by an impulse of 150.
        Assert.Equal(150, spine.velocity.x, 1);
        Assert.Equal(0, spine.velocity.y);
        Assert.False(player.enabled);
        // 70 more steps: he is enabled again and the StandUp animator flag is set.
        Host.Run(70);
        Assert.True(player.enabled);
        Assert.True(player.anim.GetBool("StandUp"));
        Host.Run(10);
        // Once up, the held Horizontal input moves him along +x again.
        Assert.True(player.transform.position.x > at.x);
    }

    [Fact]
    public void FireRaisesAFullForcefieldThatDrainsWhileUpAndRechargesThriceAsFastWhenDown()
    {
        Character player = Spawn("Forcefield");
        var shield = (Forcefield)player.currentItem;
        var col = shield.GetComponent<CapsuleCollider>();
        // The shield's collider stays off until the shield is raised.
        Assert.False(col.enabled);
        Press("Fire");
        Assert.True(shield.isActive);
        Assert.True(col.enabled);
        // Up, it drains 5 per second; it can be lowered only once 30 below full.
        Host.Run(60 * 5);
        Press("Fire");
        Assert.True(shield.isActive);
        // 2 s more is 35 below full, enough to lower it.
        Host.Run(60 * 2);
        Press("Fire");
        Assert.False(shield.isActive);
        Assert.False(col.enabled);
        float hp = shield.Hp;
        Host.Run(60);
        // Down, it recharges at 15 per second, three times its drain.
        Assert.Equal(hp + 15, shield.Hp, 1);
        // Not full again yet: Fire does not raise it.
        Press("Fire");
        Assert.False(shield.isActive);
    }

    // A crewman as the scene's crew spawner makes one: the Crew prefab on InputAI, its items equipped.
    Character Crew(Vector3 position, params string[] items)
    {
        // A FleetManager is created and stepped once before the crew spawner runs.
        new GameObject("FleetManager").AddComponent<FleetManager>();
        Host.Step();
        var crewSpawner = new GameObject("CrewSpawner").AddComponent<CharacterSpawner>();
        crewSpawner.CharacterPrefab = crewSpawner.CharacterPrefabFemale = Resources.Load<GameObject>("Prefabs/Characters/Crew");
        // InputAI makes this an AI crewman, not a second player.
        crewSpawner.inputType = InputControleType.InputAI;
        crewSpawner.trails = new GameObject("CrewTrails");
        crewSpawner.spawnOnce = true;
        crewSpawner.spawnWithWeapon = items.Length > 0;
        crewSpawner.items = System.Array.ConvertAll(items, i => Resources.Load<GameObject>("Prefabs/Characters/" + i));
        crewSpawner.transform.position = position;
        // 25 steps for the spawner to create him and equip his items.
        Host.Run(25);
        // The newest character on InputAI is the one just spawned.
        return Character.Characters.FindLast(c => c.CharacterInput is InputAI);
    }

    [Fact]
    public void MeleeHurtsOnlyWhomItMeetsDuringTheSwingAnimation()
    {
        Character player = Spawn("Melee");
        // He is 3 units ahead along +z; the second stands 4 units further on.
        Character first = Crew(new Vector3(4, 0, 5));
        Character second = Crew(new Vector3(4, 0, 9));
        CameraController.cameraController.enabled = false;
        // Yaw 0 makes "up" walk along +z, toward both crewmen.
        CameraController.camTransform.rotation = Quaternion.Euler(60, 0, 0);
        var melee = (Melee)player.currentItem;
        // Fire swings for the controller's 0.5 s while the player steps on: the first crewman comes into reach.
        Rewired.ReInput.players.GetPlayer(0).SetAxis("Vertical", 1);
        Press("Fire");
        Host.Run(30);
        // The first crewman loses 70 of his 100 in one swing.
        Assert.Equal(30, first.health.hp);
        // The swing is over after 30 steps, and the melee's activeted flag is off again.
        Assert.False(melee.activeted);
        // Back in the hold state: walking into the second one does nothing.
        Host.Run(40);
        Assert.Equal(100, second.health.hp);
        Assert.Equal(30, first.health.hp);
    }

    // Sitting down puts the item away (the animator reaches Hands); Tool 1 draws it again once up.
    [Fact]
    public void AfterLeavingTheCockpitThePlayerDrawsItsMeleeAgainAndSwingsIt()
    {
        Character player = Spawn("Melee");
        var melee = (Melee)player.currentItem;
        // The ship runs: its Update reads the seated player's input.
        var ship = new GameObject("Ship").AddComponent<Ship>();
        // The ship's grid, physics body, rigidbody, sensor, room and class are the fields its
        // Update and the cockpit use; the physics body and sensor are disabled so they don't run
        // themselves.
        ship.shipGrid = new ShipGrid(3, 3, ship);
        ship.physicsShip = new GameObject("Body").AddComponent<PhysicsShip>();
        ship.physicsShip.enabled = false;
        ship.rigid = ship.physicsShip.gameObject.AddComponent<Rigidbody>();
        ship.sensor = ship.gameObject.AddComponent<Sensors>();
        ship.sensor.enabled = false;
        var mesh = new GameObject("RoomMesh");
        // One room with a mesh parent and a light, its health kept on the physics body.
        var room = new Room { roomObject = new RoomObject { parent = mesh, light = mesh.AddComponent<Light>() } };
        room.roomHealth = ship.physicsShip.gameObject.AddComponent<RoomHealth>();
        ship.shipClass = new ShipClass();
        ship.shipGrid.rooms.Add(room);
        // The cockpit's exit is where the player stands.
        var cockpit = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Placeable/Avionics/Cockpit"), ship.transform).GetComponent<CockpitObject>();
        // The cockpit is placed 1.5 units ahead of the spawn point, within reach of Use.
        cockpit.transform.localPosition = new Vector3(4, 0, 3.5f);
        cockpit.parentShip = ship;
        cockpit.parentRoom = room;

        // Use seats the player: the player's ship becomes this ship and the UI switches to the
        // ship UI.
        Press("Use");
        Assert.Same(ship, PlayerData.player.ship);
        Assert.Equal(PlayerUIManager.ActiveUI.ShipUI, PlayerData.player.playerUIManager.currentUI);
        Host.Run(60);
        // After a second seated, the melee is put away and the switch is over.
        Assert.False(melee.gameObject.activeSelf);
        Assert.False(player.switchingItem);
        // A second Use leaves the cockpit.
        Press("Use");
        Assert.Null(PlayerData.player.ship);
        Press("Tool 1");
        // Tool 1 draws the melee at once, with no switch pending.
        Assert.True(melee.gameObject.activeSelf);
        Assert.False(player.switchingItem);
        // The drawn melee swings on Fire.
        Press("Fire");
        Assert.True(melee.swinging);
        NoErrors();
    }

    [Fact]
    public void CrewmanOnInputAIStandsIdleAndItsRaisedForcefieldTakesTheGrenadeBlast()
    {
        var frag = ThrowGrenade();
        // The crewman stands at z = 16.5, near where the frag bursts beyond z = 12.
        Character crew = Crew(new Vector3(4, 0, 16.5f), "Forcefield");
        Assert.Equal(AiState.Idle, Assert.IsType<InputAI>(crew.CharacterInput).aiState);
        var shield = (Forcefield)crew.currentItem;
        // The shield is handed to the AI and raised at once, before the frag bursts.
        shield.isAiControlled = true;
        crew.ActivateItem();

        Host.Run(120);
        Assert.False(frag.enabled);
        // The shield takes the whole blast, leaving the crewman at 100.
        Assert.Equal(100, crew.health.hp);
        float d = Vector3.Distance(frag.transform.position, crew.transform.position);
        // It loses the same 90 * (3 - d) / 3 a bare crewman would, counted from its 200 maximum.
        Assert.Equal(200 - (int)(90 * (3 - d) / 3), shield.Hp);
        Assert.True(shield.isActive);
        // In the Idle state he does not move from where he was spawned.
        Assert.Equal(new Vector3(4, 0, 16.5f), crew.transform.position);
    }

    [Fact]
    public void RepairGunMendsABrokenGeneratorUpToTheRepairGunLevelWithoutSpendingAmmo()
    {
        // The condition indexes are set up before intConditions[13] is used below.
        GameData.UpdateConditionNameIndexes();
        Character player = Spawn("RepairGun");
        var gun = (RepairGun)player.currentItem;
        CameraController.cameraController.enabled = false;
        Vector3 ahead = player.transform.forward;
        CameraController.mousePos = player.transform.position + ahead * 4;
        var generator = new GameObject("Generator").AddComponent<DestroyedObstacleHealth>();
        // Four units ahead and raised by 1, centred in the repair beam's path at mousePos.
        generator.transform.position = player.transform.position + ahead * 4 + Vector3.up;
        generator.col = generator.gameObject.AddComponent<BoxCollider>();
        generator.col.size = new Vector3(2, 2, 2);
        generator.brokenGenerator = generator.gameObject.AddComponent<MeshRenderer>();
        generator.maxHP = 100;
        // Fully broken: hp 0 of 100.
        generator.hp = 0;
        var rewired = Rewired.ReInput.players.GetPlayer(0);

        // 20% a second, up to the Repair Gun level (condition 13, 30% at the start).
        rewired.SetButton("Fire", true);
        Host.Run(60);
        // 20% of 100 per second: about 20 after 1 s.
        Assert.InRange(generator.hp, 19, 21);
        Host.Run(120);
        // After 2 s more, the cap of condition 13 (30) holds it there instead of 60, and it stays
        // broken, collider on.
        Assert.InRange(generator.hp, 30, 31);
        Assert.True(generator.col.enabled);
        // Raising condition 13 to 100 lifts the cap.
        GameData.intConditions[13].value = 100;
        Host.Run(60 * 4);
        // From 30 at 20 per second, 100 is reached in 3.5 s, within the 4 s run.
        Assert.Equal(100, generator.hp);
        Assert.False(generator.col.enabled);
        Assert.False(generator.brokenGenerator.enabled);
        // The repair spent no ammo: still 100.
        Assert.Equal(100, gun.ammo);
    }

    [Fact]
    public void PlayerSpawnerPutsThePlayerOnceAboardTheStationBelowItOnWhoseDeckHeStands()
    {
        ShipBase station = spawner.parentShip;
        // The deck is put on layer 20 for the spawn to find below the spawner.
        deck.gameObject.layer = 20;
        // With no parent given, the station can come only from the deck found below.
        spawner.parent = null;
        var audio = new GameObject("Audio");
        // The audio object is inactive so the AudioController runs no callbacks of its own.
        audio.SetActive(false);
        var events = new List<GameEvents.EventType>();
        GameEvents.AddListner(GameEvents.EventType.OnEnterStation, () => events.Add(GameEvents.EventType.OnEnterStation));
        GameEvents.AddListner(GameEvents.EventType.OnPlayerSpawn, () => events.Add(GameEvents.EventType.OnPlayerSpawn));
        // With spawnOnStart off, the character spawner waits for the PlayerSpawner.
        spawner.spawnOnStart = false;
        var playerSpawner = new GameObject("PlayerSpawner").AddComponent<PlayerSpawner>();
        playerSpawner.transform.position = spawner.transform.position;
        playerSpawner.characterSpawner = spawner;
        playerSpawner.shipSpawner = playerSpawner.gameObject.AddComponent<SpawnShip>();
        // The ship spawner is given but does nothing: spawnOnStation puts the player on the
        // station instead.
        playerSpawner.shipSpawner.SpawnOnStart = false;
        playerSpawner.audioController = audio.AddComponent<AudioController>();
        playerSpawner.spawnOnStation = true;
        playerSpawner.camRot = 45;
        playerSpawner.gameObjects = new GameObject[0];
        // Two steps are enough for the PlayerSpawner to spawn the player and disable itself.
        Host.Run(2);

        Character player = PlayerData.player.character;
        Assert.Same(station.transform, player.transform.parent);
        Assert.Same(station, player.currentShip);
        Assert.False(station.roofActive);
        Assert.Same(PlayerData.player, playerSpawner.audioController.input);
        // OnEnterStation is raised before OnPlayerSpawn.
        Assert.Equal(new[] { GameEvents.EventType.OnEnterStation, GameEvents.EventType.OnPlayerSpawn }, events);
        // camRot becomes the camera's rotation.
        Assert.Equal(45, CameraController.CamRotation);
        Assert.False(playerSpawner.enabled);
        Host.Run(60);
        // A second after spawning there is still one character, so the spawn happened only once.
        Assert.Single(Character.Characters);
        Assert.Same(station.transform, player.transform.parent);
        // He stays at the spawn point, parented to the station.
        Assert.Equal(new Vector3(4, 0, 2), player.transform.position);
    }

    [Fact]
    public void UseAtAFireSwitchStopsTheStationFiresAndTheNextUseRestartsThem()
    {
        var fire = new GameObject("StationFire").AddComponent<EnvironmentFireController>();
        fire.col = fire.gameObject.AddComponent<SphereCollider>();
        fire.fire = fire.gameObject.AddComponent<ParticleSystem>();
        fire.fireSrc = fire.gameObject.AddComponent<AudioSource>();
        // fireEnabled is set before the player spawns; the spawn steps start the particles.
        fire.fireEnabled = true;
        // The button's box spans (3..5, 0..2, 2..4), so the player spawns inside it.
        var button = Trigger<FireOnOffButton>("InteractableButton", new Vector3(4, 1, 3));
        button.fires.Add(fire);
        Spawn();
        Assert.True(fire.fire.isPlaying);
        Press("Use");
        // The first Use switches the fire off, collider included.
        Assert.False(fire.fireEnabled);
        Assert.False(fire.col.enabled);
        // The wait lets the 1 s Use cooldown pass, so the second press counts.
        Host.Run(60);
        Press("Use");
        Assert.True(fire.fireEnabled);
        // The second Use turns the fire and its collider back on.
        Assert.True(fire.col.enabled);
    }
}
