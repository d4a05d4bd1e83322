/*
 * Tracks hull hit points for a ship and runs its death sequence. Update watches HP thresholds for
 * fire and AI surrender, and also the Kill flag. The ApplyDamage overloads lower HP and call Die
 * at zero. Die lets an AI ship become a wreck through WrackShip, capped by the static
 * amountOfWracks. Otherwise it runs TimedDestroy, which deactivates the ship, plays the explosion
 * and then returns AI ships to ShipPool or starts the player's death reload. ResetShip restores
 * full health, rooms and shield.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipHealth : Health
{
    Rigidbody rigid;

    public Ship ship;
    public ExplosionSequence explosion;
    public bool dead;
    public delegate void OnShipDestroy(Ship ship);
    public OnShipDestroy onShipDestroy;
    public OnShipDestroy onShipDestroyEvent;
    public OnShipDestroy onShipDespawn; //for enemies
    public bool onFire;
    public bool isPlayerShip;
    public bool Kill;

    public bool surrendered; //for AI
    public bool surrenderedBlock; //for AI
    public bool surrenderedDialog; //for AI

    [HideInInspector] public List<RoomHealth> roomsHealth = new List<RoomHealth>();

    /// <summary>
    /// Counts the wrecks across all instances. WrackShip refuses a new wreck once this reaches two.
    /// </summary>
    public static int amountOfWracks;

    public override void Update()
    {
        // The public Kill flag triggers Die once and is then cleared.
        if (Kill && !dead)
        {
            Die();
            Kill = false;
        }

        if (isPlayerShip)
        {
            // Player ships burn below 25% HP and AI ships below 50%. With maxHP 200, that is below
            // 50 and below 100.
            if (hp < maxHP * 0.25f)
                onFire = true;
            else
                onFire = false;
        }
        else
        {
            // Surrender fires once HP drops below 30% (60 of 200). surrenderedBlock keeps it from
            // firing again even if HP recovers.
            if (ship.onSurrender != null && !surrendered && !surrenderedBlock && hp < maxHP * 0.3f) //Surrender for AI
            {
                ship.OnSurrender();
                surrendered = true;
                surrenderedBlock = true;
            }

            // The surrender dialog waits until the player is out of Combat mode and is shown only
            // once.
            if (ship.onSurrender != null && surrendered && !surrenderedDialog && !dead && PlayerData.player.currentMode != InputObject.ShipMode.Combat)
            {
                ship.OnSurrenderDialog();
                surrenderedDialog = true;
            }

            if (hp < maxHP * .5f)
                onFire = true;
            else
                onFire = false;
        }
    }

    public override void Start()
    {
        rigid = gameObject.GetComponent<Rigidbody>();
    }

    public override void ApplyDamage(Damage damage)
    {

        // Damage is ignored on a dead, wrecked or docked ship. A surrendered ship also ignores
        // projectiles fired by other non-player ships.
        if (dead || ship.Wracked || ship.docked || (damage.projectile != null && damage.projectile.fromShip != null && !damage.projectile.fromShip.shipHealth.isPlayerShip && surrendered))
            return;

        if (isPlayerShip)
            CameraController.AddShakeTrauma(damage.shakeTrauma);

        if (ship.shield.isActive && damage.projectile != null)
        {
            Debug.Log(damage.projectile.name);
        }

        if (isPlayerShip)
        {
            // Player damage is scaled by playerDamageReduction and capped at a quarter of maxHP
            // per hit. With maxHP 400, no single hit removes more than 100.
            float damag = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.playerDamageReduction;
            if (isPlayerShip && damag > maxHP * .25f)
                damag = maxHP * .25f;
            hp -= damag;
        }
        else
        {
            // AI ships scale damage by AIDamageMod instead.
            float damag = damage.CalculateDamage(surfaceType, this) * GameData.shipClasses.AIDamageMod;
            if (isPlayerShip && damag > maxHP * .25f)
                damag = maxHP * .25f;
            hp -= damag;
        }

        // Clamping keeps hp in [0, maxHP] before the death check.
        hp = Mathf.Clamp(hp, 0, maxHP);

        if (hp <= 0)
            Die();

        // Stats are refreshed after each accepted hit, including a fatal one.
        ship.stats = ship.GetStats(false);
    }

    public override bool Repair(Vector2 amount)
    {
        // amount.x is the heal rate in percent of maxHP per second, and amount.y is the target in
        // percent of maxHP. With maxHP 200 and amount (10, 50), it heals 20 HP per second until
        // 100 is reached, and from then on it returns true.
        if (hp < maxHP / 100 * amount.y)
            hp += maxHP / 100 * amount.x * Time.deltaTime;

        hp = Mathf.Clamp(hp, 0, maxHP);

        if (hp >= maxHP / 100 * amount.y)
            return true;
        else
            return false;
    }

    /// <summary>
    /// Raw-damage overload that skips the damage calculation, the modifiers, the per-hit cap and
    /// the surrender check. It still ignores dead, wrecked or docked ships.
    /// </summary>
    public void ApplyDamage(float damage)
    {
        if (dead || ship.Wracked || ship.docked)
            return;

        hp -= damage;
        hp = Mathf.Clamp(hp, 0, maxHP);

        if (hp <= 0)
            Die();

        ship.stats = ship.GetStats(false);
    }

    public override void Stun(Vector3 point, float time)
    {
        ToggleStun(true);

        // Both coroutines run on LoadAssets.instance, so they keep going even if this GameObject
        // is deactivated.
        LoadAssets.instance.StartCoroutine(AddImpactForce(point));
        LoadAssets.instance.StartCoroutine(StunTime(time));
    }

    void ToggleStun(bool value)
    {
        ship.stunned = value;
    }

    public void Die()
    {
        // The guard stops a second death sequence. An AI ship that became a wreck is not marked
        // dead, so Die can run for it again.
        if (dead)
            return;

        ship.stunned = true;

        if (!isPlayerShip)
        {
            // Destroy callbacks are cleared after firing, so each runs at most once even if a
            // wreck dies later.
            if (onShipDestroy != null)
            {
                onShipDestroy(ship);
                onShipDestroy = null;
            }

            if (onShipDestroyEvent != null)
            {
                onShipDestroyEvent(ship);
                onShipDestroyEvent = null;
            }

            // A new wreck stops here. Otherwise WrackShip has already marked the ship dead and
            // started TimedDestroy, and a ship that was already a wreck frees its slot in
            // amountOfWracks.
            if (WrackShip())
                return;
            else if (ship.Wracked)
                amountOfWracks--;
        }
        else
        {
            dead = true;
            LoadAssets.instance.StartCoroutine(TimedDestroy());
        }
    }

    public bool WrackShip()
    {
        // A wreck needs a free slot (fewer than two), a ship not yet wrecked, canBeWracked and a
        // roll. Random.Range(0, 100) gives 0 to 99, so a wrackChance of 30 succeeds on 31 of 100
        // rolls.
        if (amountOfWracks < 2)
        {
            if (!ship.Wracked)
            {
                if (ship.canBeWracked && UnityEngine.Random.Range(0, 100) <= ship.wrackChance)
                {
                    ship.stunned = true;
                    ship.Wracked = true;
                    // Clearing input detaches any controller from the wreck.
                    ship.input = null;

                    StartCoroutine(explosion.Explosion(false));
                    GameEvents.InvokeGameEvent(GameEvents.EventType.OnShipWrecked);

                    amountOfWracks++;
                    return true;
                }
            }
        }

        // Every failed wreck attempt falls through to normal destruction.
        dead = true;
        LoadAssets.instance.StartCoroutine(TimedDestroy());
        return false;
    }

    IEnumerator StunTime(float time)
    {
        yield return new WaitForSeconds(time);

        ToggleStun(false);
    }

    IEnumerator AddImpactForce(Vector3 point)
    {
        // The push is horizontal and away from the impact point, applied as an impulse of 150
        // after a 0.01 second delay.
        yield return new WaitForSeconds(0.01f);

        Vector3 dir = transform.position - point;
        dir.y = 0;
        dir.Normalize();
        rigid.AddForce(dir * 150, ForceMode.Impulse);
    }

    /// <summary>
    /// Restores velocity, hull, every room, the shield, and the surrender and death flags. It also
    /// reparents the explosion that TimedDestroy detaches.
    /// </summary>
    public void ResetShip()
    {
        ship.rigid.velocity = Vector3.zero;
        ship.rigid.angularVelocity = Vector3.zero;

        hp = maxHP;

        for (int i = 0; i < ship.shipGrid.rooms.Count; i++)
        {
            ship.shipGrid.rooms[i].roomHealth.hp = ship.shipGrid.rooms[i].roomHealth.maxHP;
            ship.shipGrid.rooms[i].roomHealth.onFire = false;
            ship.shipGrid.rooms[i].roomHealth.broken = false;
            ship.shipGrid.rooms[i].roomHealth.ClearRoom();
        }

        ship.shield.hp = ship.shield.maxHP;

        dead = false;
        surrendered = false;
        surrenderedDialog = false;
        surrenderedBlock = false;
        explosion.transform.parent = transform;
        explosion.transform.localPosition = Vector3.zero;
    }

    IEnumerator TimedDestroy()
    {
        bool alreadyDead = false;

        // The ship leaves Sensors.allShipsInScene before the explosion plays, so it is no longer
        // listed while it is destroyed.
        Sensors.allShipsInScene.Remove(ship);
        yield return explosion.Explosion(true);

        // Once the explosion is done, each object in every room gets OnRoomDestroyed.
        for (int i = 0; i < ship.shipGrid.rooms.Count; i++)
            for (int j = 0; j < ship.shipGrid.rooms[i].roomShipObjects.Count; j++)
                for (int l = 0; l < ship.shipGrid.rooms[i].roomShipObjects[j].shipObjects.Count; l++)
                {
                    ShipObjectPlaceable so = ship.shipGrid.rooms[i].roomShipObjects[j].shipObjects[l] as ShipObjectPlaceable;
                    so.OnRoomDestroyed();
                }

        // When the player's ship dies or the player's character is aboard, the camera and audio
        // listener are detached so they stay active after the ship is deactivated.
        if (isPlayerShip || (PlayerData.player.character.transform.root == ship.transform))
        {
            CameraController.cameraController.enabled = false;
            CameraController.camPoint.SetParent(null);
            CameraController.cameraController.audioListenerObj.transform.SetParent(CameraController.cameraController.transform);

            if (PlayerData.player.character.transform.root == ship.transform)
            {
                LoadAssets.instance.StartCoroutine(IDeathReload("You Died!"));
                // alreadyDead keeps the reload from starting a second time at the end.
                alreadyDead = true;
            }
        }

        ship.gameObject.SetActive(false);
        gameObject.SetActive(false);
        // The explosion is unparented so it keeps playing after the ship and this object are
        // deactivated.
        explosion.transform.SetParent(null);

        float expTime = 0;
        bool cratesSpawned = false;

        while (true)
        {
            // For five seconds the explosion drifts with the ship's last velocity. After two
            // seconds, an AI ship that is not wrecked and has an empty inventory drops one or two
            // crates (Random.Range(1, 3) excludes 3), levelled from lvl-2 to lvl.
            explosion.transform.position += ship.rigid.velocity * Time.deltaTime;

            expTime += Time.deltaTime;

            if (!ship.Wracked && ship.getInventory().Count == 0 && !cratesSpawned && expTime > 2 && !isPlayerShip)
            {
                CratePool.SpawnRandomCrates(transform.position, UnityEngine.Random.Range(1, 3), ship.lvl - 2, ship.lvl);
                cratesSpawned = true;
            }

            if (expTime > 5)
                break;

            yield return null;
        }

        if (isPlayerShip)
        {
            if (!alreadyDead)
            {
                LoadAssets.instance.StartCoroutine(IDeathReload("You Died!"));
            }
        }
        else
        {
            // AI ships go back to ShipPool under their level for reuse.
            ShipPool.instance.SetInPool(ship.lvl, ship);
        }

        yield return null;
    }

    public void DeathReload(string name)
    {
        StartCoroutine(IDeathReload(name));
    }


    IEnumerator IDeathReload(string name)
    {
        Debug.Log("respawn");
        ship.stunned = true;
        // The sequence lasts 3 s plus 2 s with no text, or 3 s plus 5 s showing the name, before
        // the death window opens.
        PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);

        yield return new WaitForSeconds(3);

        if (string.IsNullOrEmpty(name))
        {
            PlayerData.player.playerUIManager.Fade(true, string.Empty);
            yield return new WaitForSeconds(2);
        }
        else
        {
            PlayerData.player.playerUIManager.Fade(true, name);
            yield return new WaitForSeconds(5);
            PlayerData.player.playerUIManager.Fade(true, string.Empty);
        }

        PlayerUIManager.playerUIManager.DeathWindow.SetActive(true);
    }

    IEnumerator ShipRespawnOnCheckpoint()
    {
        // Waits six seconds, fades out, restores the ship at the stored checkpoint position and
        // heading, then fades back in. After two more seconds it clears dead and stun and
        // re-registers the ship with Sensors.
        Debug.Log("respawn");

        yield return new WaitForSeconds(3);

        yield return new WaitForSeconds(3);

		PlayerData.player.playerUIManager.Fade(true, string.Empty);

        yield return new WaitForSeconds(2);

        ResetShip();

        transform.position = PlayerData.shipCheckpoint;
        ship.physicsShip.transform.eulerAngles = new Vector3(0, PlayerData.shipCheckpointRot, 0);

        ship.gameObject.SetActive(true);
        gameObject.SetActive(true);
        CameraController.cameraController.enabled = true;

        yield return new WaitForSeconds(1);

		PlayerData.player.playerUIManager.Fade(false, string.Empty);

		yield return new WaitForSeconds(2);

        dead = false;
        ship.stunned = false;
        Sensors.allShipsInScene.Add(ship);
    }

}
