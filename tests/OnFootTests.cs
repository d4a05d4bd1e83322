using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Jobs 30 to 32 (on foot, hand items, life and death) through the spawners and the player's
/// Rewired input, and the damage, regeneration and respawn rules they rest on.
/// </summary>
public class OnFootTests : GameTest
{
    readonly CharacterSpawner spawner;

    public OnFootTests()
    {
        GameData.ClearData();
        GameData.factions = Resources.Load<Factions>("FactionManager/FactionManager");
        GameData.factionNames.Add(new StringToID(1, "Player"));
        GameData.universeData = Resources.Load<UniverseData>("UniverseData/UniverseData");
        PlayerData.SectorID = 1;
        Sensors.characters.Clear();
        var camera = new GameObject("Camera");
        camera.transform.SetParent(new GameObject("CamPoint").transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraController>().audioListenerObj = new GameObject("Listener");
        Object.Instantiate(Resources.Load<GameObject>("Prefabs/UI/WorldPopUp"));
        var floor = new GameObject("Floor").AddComponent<BoxCollider>();
        floor.center = new Vector3(0, -0.5f, 0);
        floor.size = new Vector3(100, 1, 100);
        spawner = new GameObject("CharacterSpawner").AddComponent<CharacterSpawner>();
        spawner.CharacterPrefab = spawner.CharacterPrefabFemale = Resources.Load<GameObject>("Prefabs/Characters/Player");
        spawner.uiPrefab = Resources.Load<GameObject>("Prefabs/UI/PlayerUI").transform;
        spawner.inputType = InputControleType.InputPlayer;
        spawner.trails = new GameObject("Trails");
        spawner.spawnOnce = true;
        spawner.transform.position = new Vector3(4, 0, 2);
        spawner.parentShip = new GameObject("Deck").AddComponent<ShipBase>();
        spawner.parentShip.enabled = false;
    }

    // The spawner's first frame creates the player; the items are equipped 0.3 s later.
    Character Spawn(params string[] items)
    {
        spawner.spawnWithWeapon = items.Length > 0;
        spawner.items = System.Array.ConvertAll(items, i => Resources.Load<GameObject>("Prefabs/Characters/" + i));
        Host.Run(30);
        return PlayerData.player.character;
    }

    static Damage Hit(float amount, DamageType type = DamageType.Ap) =>
        new Damage(Vector3.zero, amount, new RaycastHit(), new List<DamageType> { type }, 0, null);

    [Fact]
    public void SpawnedPlayerRegeneratesTenPercentPerSecondAfterTheCooldown()
    {
        var health = (PlayerHealth)Spawn().health;
        Assert.Equal(new Vector3(4, 0, 2), PlayerData.characterCheckpoint);
        Assert.Contains(Sensors.characters, t => t.faction.factionID == 1);

        health.ApplyDamage(Hit(150));
        Assert.Equal(50, health.hp);
        Host.Run(290);
        Assert.Equal(50, health.hp);
        // Past the 5 s cooldown: 10% of 200 per second.
        Host.Run(70);
        Assert.InRange(health.hp, 69, 71);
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
        var checkpoint = new GameObject("Checkpoint") { tag = "CharacterCheckpoint" }.AddComponent<BoxCollider>();
        checkpoint.isTrigger = true;
        checkpoint.transform.position = new Vector3(10, 1, 0);
        player.transform.position = new Vector3(10, 0, 0);
        Host.Step();
        Assert.Equal(new Vector3(10, 0, 0), PlayerData.characterCheckpoint);

        player.transform.position = new Vector3(30, 0, 30);
        health.ApplyDamage(Hit(250));
        Assert.Equal(0, health.hp);
        Assert.False(player.enabled);
        Host.Step();
        Assert.True(ragdoll.isRagdoll);
        Assert.False(player.characterController.enabled);
        Host.Run(60 * 4 + 10);
        Assert.Equal(new Vector3(10, 0, 0), player.transform.position);
        Assert.False(ragdoll.isRagdoll);
        Host.Run(60);
        Assert.True(player.enabled);
    }

    [Fact]
    public void FallingOffTheDeckKillsThePlayer()
    {
        Character player = Spawn();
        player.transform.position = new Vector3(500, 0, 0);
        Host.Run(120);
        Assert.Equal(0, player.health.hp);
        Assert.False(player.enabled);
    }

    [Fact]
    public void NavNPCWalksToItsTargetAndDiesIntoARagdollWithoutMovingTheCheckpoint()
    {
        Spawn();
        var npc = new GameObject("Crew");
        npc.AddComponent<Animator>();
        npc.AddComponent<UnityEngine.AI.NavMeshAgent>();
        npc.AddComponent<CapsuleCollider>();
        var ragdoll = npc.AddComponent<RootMotion.FinalIK.RagdollUtility>();
        var nav = npc.AddComponent<NavNPC>();
        nav.head = new GameObject("Head").transform;
        nav.head.SetParent(npc.transform);
        nav.targetPos = new Vector3(0, 0, 6);
        var health = npc.AddComponent<NavNPCHealth>();
        health.maxHP = health.hp = 50;
        npc.transform.position = new Vector3(-20, 0, -20);
        Host.Run(60 * 12);
        Assert.True(Vector3.Distance(nav.targetPos, npc.transform.position) < 1);
        Assert.Equal(new Vector3(4, 0, 2), PlayerData.characterCheckpoint);

        health.ApplyDamage(Hit(60));
        health.ApplyDamage(Hit(60));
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
        CameraController.cameraController.enabled = false;
        CameraController.mousePos = player.transform.position + new Vector3(0, 0, 8);
        Host.Run(61);
        var line = grenade.GetComponent<LineRenderer>();
        // Muzzle, ten points of the 1 s flight down to the floor, then the bounces, at most maxLength.
        Assert.InRange(line.positionCount, 12, 31);
    }

    [Fact]
    public void FireKeyShootsTheSMGFromTheMuzzleAtItsTargetAndReloadsWhenEmpty()
    {
        Character player = Spawn("SMG");
        var smg = (SMG)player.currentItem;
        var target = new GameObject("Target").AddComponent<Character>();
        target.enabled = false;
        target.transform.position = new Vector3(4, 3, 12);
        smg.targets.Add(target);
        var rewired = Rewired.ReInput.players.GetPlayer(0);

        rewired.SetButton("Fire", true);
        Host.Step();
        rewired.SetButton("Fire", false);
        Host.Step();
        Projectile shot = Assert.Single(smg.projectiles);
        Vector3 aim = (target.transform.position - smg.transform.position).normalized;
        Assert.True(Vector3.Angle(aim, shot.transform.forward) < 0.5f);
        Assert.Equal(1, smg.ammo);

        rewired.SetButton("Fire", true);
        Host.Run(30);
        Assert.Equal(0, smg.ammo);
        Assert.True(smg.reloading);
        rewired.SetButton("Fire", false);
        Host.Run(60);
        Assert.Equal(30, smg.ammo);
        Assert.False(smg.reloading);
    }

    [Fact]
    public void RewiredMovementAxesWalkThePlayerAndTurnItAlongTheWay()
    {
        Character player = Spawn();
        CameraController.cameraController.enabled = false;
        CameraController.camTransform.rotation = Quaternion.Euler(60, 90, 0);
        var rewired = Rewired.ReInput.players.GetPlayer(0);
        rewired.SetAxis("Vertical", 1);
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
        Host.Step();
        Assert.Equal(5, player.moveSpeed);
        float x = player.transform.position.x;
        Host.Run(30);
        Assert.Equal(x, player.transform.position.x);
    }
}
