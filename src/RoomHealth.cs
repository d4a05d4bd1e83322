/*
 * Manages one ship room's health and the props shown while it is damaged; fires, debris and a dead
 * pilot come from PropPool, are placed from the room's tiles and go back through ClearRoom. Weapon
 * damage is scaled by who owns the ship and who fired, reaches the hull once per Damage, builds
 * threat against the attacker and can set the room on fire. Update hides props under the roof,
 * starts or stops fires according to onFire, and calls Die at 0 hp, which breaks the room once.
 * Repair raises room hp toward a percentage cap and shares the repair with the ship.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;

public class RoomHealth : Health
{
    public Room room;
    public ShipHealth shipHP;
    public bool isPlayerShip;
    public bool broken;
    public Vector2 shipSize;
    public bool onFire;
    public List<RoomFireController> fires = new List<RoomFireController>();
    public DeadPilot deadPilots = new DeadPilot();
    public List<MeshRenderer> debris = new List<MeshRenderer>();
    public int amountOfFires = 5;
    public float regen = 10f;
    private List<Vector3> fireLocations = new List<Vector3>();
    public float scale = 0.15f;
    /// <summary>
    /// Scratch position overwritten by every placement loop.
    /// </summary>
    private Vector3 dir;
    private Vector3 pos;
    private static float everageTime = 0;
    public RoomGraphic roomGraphic;

    private void GetRandomFireLocations()
    {
        // Each tile is sampled at four offsets (x and y in -1..0), centred on the ship and made
        // relative to the room, and a sample is kept where Perlin noise shifted by the ship's Seed
        // exceeds 0.6, so the same ship and room give the same spots.
        for (int i = 0; i < room.tiles.Count; i++)
        {
            for (int x = -1; x < 1; x++)
            {
                for (int y = -1; y < 1; y++)
                {
                    pos = (Vector3)room.tiles[i].GridPos * GlobalGrid.tileSize;
                    pos -= new Vector3(shipSize.x, 0, shipSize.y) * GlobalGrid.tileSize / 2;
                    pos.x += x;
                    pos.z += y;

                    pos -= transform.position - transform.root.position;
                    pos.y = 0;
                    // The threshold is higher than the 0.4 in SpawnDebris, which computes
                    // positions the same way, so every fire spot is also a debris spot but not the
                    // reverse.
                    if (Mathf.PerlinNoise((pos.x + shipHP.ship.Seed) * scale, (pos.z + shipHP.ship.Seed) * scale) > 0.6f)
                    {
                        fireLocations.Add(pos);
                    }
                }
            }
        }
    }

    public void SpawnDebris()
    {
        // Only the list is reset here; pooled objects go back through ClearRoom.
        debris.Clear();
        for (int i = 0; i < room.tiles.Count; i++)
        {
            for (int x = -1; x < 1; x++)
            {
                for (int y = -1; y < 1; y++)
                {
                    pos = (Vector3)room.tiles[i].GridPos * GlobalGrid.tileSize;
                    pos -= new Vector3(shipSize.x, 0, shipSize.y) * GlobalGrid.tileSize / 2;
                    pos.x += x;
                    pos.z += y;

                    pos -= transform.position - transform.root.position;
                    pos.y = 0;
                    if (Mathf.PerlinNoise((pos.x + shipHP.ship.Seed) * scale, (pos.z + shipHP.ship.Seed) * scale) > 0.4f)
                    {
                        GameObject shipDebrisGO = PropPool.GetFromPool(MiscPrefabs.ShipDebris);
                        shipDebrisGO.transform.SetParent(transform);
                        pos.x += Random.Range(-0.3f, 0.3f);
                        // Debris sits at a fixed local height of -2.7, with up to 0.3 of random
                        // jitter on x and z and a fully random rotation.
                        pos.y = -2.7f;
                        pos.z += Random.Range(-0.3f, 0.3f);
                        shipDebrisGO.transform.localPosition = pos;
                        shipDebrisGO.transform.localRotation = Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
                        debris.Add(shipDebrisGO.GetComponent<MeshRenderer>());
                    }
                }
            }
        }
    }

    public void SpawnPilots()
    {
        // The loop tries random tiles until one is Empty or Multy; after 10001 attempts it gives up
        // and leaves deadPilots null.
        deadPilots = null;
        int attempt = 0;
        while (deadPilots == null)
        {
            if (attempt > 10000)
            {
                Debug.Log("break: ");
                break;
            }
            attempt++;
            int t = Random.Range(0, room.tiles.Count);
            if (room.tiles[t].claim == TileClaim.Empty || room.tiles[t].claim == TileClaim.Multy)
            {
                GameObject ShipDeadPilotGO = PropPool.GetFromPool(MiscPrefabs.DeadPilots);
                ShipDeadPilotGO.transform.SetParent(transform);
                pos = (Vector3)room.tiles[t].GridPos * GlobalGrid.tileSize;
                pos -= new Vector3(shipSize.x, 0, shipSize.y) * GlobalGrid.tileSize / 2;
                // Unlike fires and debris, the pilot gets no -1..0 offset and its height is not
                // zeroed.
                pos -= transform.position - transform.root.position;
                pos.x += Random.Range(-0.3f, 0.3f);
                pos.z += Random.Range(-0.3f, 0.3f);
                ShipDeadPilotGO.transform.localPosition = pos;
                ShipDeadPilotGO.transform.localRotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                deadPilots = ShipDeadPilotGO.GetComponent<DeadPilot>();
                deadPilots.Init(shipHP.ship);
            }
        }
    }

    public void CreateFires()
    {
        fires.Clear();
        fireLocations.Clear();
        GetRandomFireLocations();
        // With no fire prefab variants registered, the locations are still computed but no fire is
        // spawned.
        if (Assets.miscPrefabs[MiscPrefabs.ShipFire].Length > 0)
        {
            for (int i = 0; i < fireLocations.Count; i++)
            {
                GameObject fire = PropPool.GetFromPool(MiscPrefabs.ShipFire);
                fire.transform.SetParent(transform);
                Vector3 p = fireLocations[i];
                p.x += Random.Range(-0.3f, 0.3f);
                p.z += Random.Range(-0.3f, 0.3f);
                fire.transform.localPosition = p;
                fire.transform.localRotation = Quaternion.Euler(0, Random.Range(0, 360), 0);
                fires.Add(fire.GetComponent<RoomFireController>());
            }
        }
    }

    /// <summary>
    /// Returns every fire, debris piece and pilot to PropPool and drops the references, so
    /// CreateFires, SpawnDebris and SpawnPilots can fill the room again.
    /// </summary>
    public void ClearRoom()
    {
        for (int i = 0; i < fires.Count; i++)
        {
            PropPool.SetInPool(fires[i].gameObject);
        }
        fires.Clear();
        for (int i = 0; i < debris.Count; i++)
        {
            PropPool.SetInPool(debris[i].gameObject);
        }
        debris.Clear();
        if (deadPilots != null)
        {
            PropPool.SetInPool(deadPilots.gameObject);
            deadPilots = null;
        }
    }

    public override void Update()
    {
        // While the ship's roof is active, debris and fires are hidden; they show again when it is
        // not.
        for (int i = 0; i < debris.Count; i++)
        {
            debris[i].enabled = !shipHP.ship.roofActive;
        }
        for (int i = 0; i < fires.Count; i++)
        {
            fires[i].ToggleVisible(!shipHP.ship.roofActive);
        }
        // When the room is not burning, any fire whose collider is still enabled is stopped and
        // any burnt-out fire is refilled, so a later outbreak can start it again, since FireStart
        // below needs hp above 0.
        if (!onFire)
        {
            for (int i = 0; i < fires.Count; i++)
            {
                if (fires[i].col.enabled)
                {
                    fires[i].FireStop();
                }
                if (fires[i].hp <= 0)
                {
                    fires[i].hp = fires[i].maxHp;
                }
            }
        }
        else
        {
            // While burning, idle fires with hp left are started, and the room stays on fire until
            // every fire has hp 0; with no fires at all, onFire clears on the first frame.
            bool fireOut = true;
            for (int i = 0; i < fires.Count; i++)
            {
                if (!fires[i].col.enabled && fires[i].hp > 0)
                {
                    fires[i].FireStart();
                    // The event is raised once for each fire started, not once per room.
                    if (isPlayerShip)
                    {
                        GameEvents.InvokeGameEvent(GameEvents.EventType.ARoomOnFire);
                    }
                }
                if (fires[i].hp > 0)
                {
                    fireOut = false;
                }
            }
            if (fireOut)
            {
                onFire = false;
                if (isPlayerShip)
                {
                    GameEvents.InvokeGameEvent(GameEvents.EventType.ARoomNotOnFire);
                }
            }
        }

        // Die is called every frame at 0 hp but acts only the first time, guarded by broken.
        if (hp <= 0)
        {
            Die();
        }
    }

    public override bool Repair(Vector2 amount)
    {
        // amount.x is a rate in percent of maxHP per second and amount.y a cap in percent; maxHP
        // 200 with (20,50) adds 40 hp per second until hp reaches 100.
        if (hp < maxHP / 100 * amount.y)
        {
            hp += maxHP / 100 * amount.x * Time.deltaTime;
        }
        hp = Mathf.Clamp(hp, 0, maxHP);
        // A broken room counts as repaired once hp passes 10% of maxHP, raising the healed event
        // once.
        if (broken)
        {
            if (hp > maxHP * 0.1f)
            {
                if (broken)
                {
                    GameEvents.InvokeGameEvent(GameEvents.EventType.ARoomHeald);
                }
                broken = false;
            }
        }
        // The hull gets the same cap with the rate split across all rooms; the result is true only
        // when this room is at its cap and the ship's Repair also returns true.
        Vector2 a = amount;
        a.x = a.x / shipHP.roomsHealth.Count;
        bool sd = shipHP.Repair(a);
        if (hp >= maxHP / 100 * amount.y && sd)
        {
            return true;
        }
        return false;
    }

    public override void ApplyDamage(Damage damage)
    {
        // Docked ships take no damage, and a surrendered ship ignores projectiles fired by ships
        // that are not the player's.
        if (shipHP.ship.docked || (damage.projectile != null && damage.projectile.fromShip != null && !damage.projectile.fromShip.shipHealth.isPlayerShip && shipHP.surrendered))
        {
            return;
        }
        float d = 0f;
        // Player ships scale damage by playerDamageReduction, AI ships hit by the player's faction
        // scale it by AIDamageMod, and other hits are unscaled.
        if (shipHP.isPlayerShip)
        {
            d = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.playerDamageReduction;
        }
        else
        {
            if(damage.faction != null && damage.faction.factionID == PlayerData.faction.factionID)
            {
                d = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.AIDamageMod;
            }
            else
            {
                d = damage.CalculateDamage(surfaceType, this);
            }
        }

        if(roomGraphic != null)
        {
            roomGraphic.OnHit(damage.impactScale);
        }

        hp -= d;
        hp = Mathf.Clamp(hp, 0, maxHP);

        if (!isPlayerShip)
        {
            // Damage adds to the threat of the attacker's entry. A non-hostile ship outside the
            // player's faction turns hostile and starts resetting its status over time once that
            // threat exceeds 15% of the ship's maxHP, from a player-faction hit that is not a
            // SpaceMine. With ship maxHP 1000, threat above 150 triggers it.
            for (int a = 0; a < shipHP.ship.targets.Count; a++)
            {
                if (damage.fromObjectID == shipHP.ship.targets[a].persistentID)
                {
                    shipHP.ship.targets[a].threat += d;
                    if (shipHP.ship.targets[a].threat > shipHP.maxHP * 0.15f && damage.faction != null && shipHP.ship.faction.GetFactionStatus(damage.faction.factionID) != Faction.Status.Hostile && (damage.projectile == null || damage.projectile.GetType() != typeof(SpaceMine)) && damage.faction.factionID == PlayerData.faction.factionID && shipHP.ship.faction.factionID != PlayerData.faction.factionID)
                    {
                        shipHP.ship.MakeHostileToPlayer();
                        StartCoroutine(shipHP.ship.faction.ResetStatusOverTime());
                    }
                }
            }
        }

        // The flag travels with the Damage, so one Damage applied to several rooms reaches the
        // hull only once.
        if (!damage.hasDamagedMainHull)
        {
            shipHP.ApplyDamage(d);
            damage.hasDamagedMainHull = true;
        }

        if (isPlayerShip)
        {
            // p is the missing percentage: hp 5 of 100 gives p 95, and an integer roll in 5..99
            // falls below 95 in 90 of 95 cases.
            float p = 100 - hp / maxHP * 100;
            if (p > 90 && Random.Range(5, 100) < p)
            {
                onFire = true;
            }
            CameraController.AddShakeTrauma(damage.shakeTrauma);
        }
        else
        {
            // AI rooms catch fire only when their hp reaches 0.
            if (hp <= 0)
            {
                onFire = true;
            }
        }
    }
    /// <summary>
    /// Direct damage skips the scaling, threat and hull-once rules: it always damages the hull too,
    /// and a broken room never newly catches fire from it.
    /// </summary>
    public void ApplyDamage(float damage)
    {
        hp -= damage;
        hp = Mathf.Clamp(hp, 0, maxHP);
        shipHP.ApplyDamage(damage);

        if (broken)
        {
            return;
        }
        if (isPlayerShip)
        {
            float p = 100 - hp / maxHP * 100;
            if (p > 90 && Random.Range(5, 100) < p)
            {
                onFire = true;
            }
        }
        else
        {
            if (hp <= 0)
            {
                onFire = true;
            }
        }
    }
    public override void Stun(Vector3 point, float time)
    {
        StartCoroutine(AddImpactForce(point));
        StartCoroutine(StunTime(time));
    }

    private void ToggleStun(bool value)
    {
    }

    /// <summary>
    /// Breaks the room once: raises the event, notifies each placed object in the room, and costs
    /// the hull 10% of this room's maxHP.
    /// </summary>
    private void Die()
    {
        if (!broken)
        {
            GameEvents.InvokeGameEvent(GameEvents.EventType.ARoomBroken);
            broken = true;
            ToggleStun(true);
            for (int i = 0; i < room.roomShipObjects.Count; i++)
            {
                for (int s = 0; s < room.roomShipObjects[i].shipObjects.Count; s++)
                {
                    ShipObjectPlaceable s1 = room.roomShipObjects[i].shipObjects[s] as ShipObjectPlaceable;
                    s1.OnRoomDestroyed();
                }
            }
            shipHP.ApplyDamage(maxHP * 0.1f);
        }
    }

    IEnumerator StunTime(float time)
    {
        yield return new WaitForSeconds(time);
        ToggleStun(false);
    }

    IEnumerator AddImpactForce(Vector3 point)
    {
        yield return new WaitForSeconds(0.01f);
        Vector3 dir = transform.position - point;
        dir.y = 0;
        dir.Normalize();
    }

    IEnumerator TimedRespawn()
    {
        yield return new WaitForSeconds(5);
        yield return null;
    }

    IEnumerator TimedDestroy()
    {
        yield return new WaitForSeconds(20);
        Destroy(gameObject);

        yield return null;
    }
}
