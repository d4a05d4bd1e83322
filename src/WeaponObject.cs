/*
 * A placeable ship weapon that turns its gun pivot toward a point within maxAngle and fires
 * projectiles from its muzzle points. It also tracks cooldown, ammo and heat. Activate is the
 * firing entry point: it checks the weapon group, aim angle, cooldown and either ammo or
 * overheating, then starts FireWeapon. FireWeapon steps through the muzzles and calls
 * FireProjectile, which reuses pooled projectiles through GetProjectile. UpdatePart advances the
 * cooldown, recolours the aim pointer and calls UpdateHeat, which cools the weapon and drives the
 * ship's overheat sounds.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Xml.Serialization;
using System.Linq;

public class WeaponObject : ShipObjectPlaceable {

    [Header("Gun barrel presets and settings")]
    public Transform gunPivot;
    public Animation gunAnim;
    public MuzzlePoint[] muzzlePoints;
    public float timeBetweenMuzzles;
    public bool setGunPivotToShipForwardOnStart;
    [HideInInspector]
    //This number refers to which set of input buttons will fire this weapon (if it is a player weapon). thus:
    //0 = no grouping
    public int weaponGroup;
    [Header("Common settings")]
    [HideInInspector]
    public int multiFireAmount;
    [HideInInspector]
    public float damageMod;
    [HideInInspector]
    public float rateOfFire;
    [HideInInspector]
    public float fireCooldown;
    [HideInInspector]
    public int maxAmmo;
    public int ammo;
    [Header("Projectile, effects, and effect settings")]
    public GameObject projectilePrefab;
    [Header("Aim Pointer settings")]
    public Material pointerMaterial;
    public MeshRenderer pointerRenderer;
    public Texture2D aimTexture;
    public Color pointerColorReloading = Color.red;
    public Color pointerColorReady = Color.green;
    public Color placePointerColor = new Color(0, 0, 1.0f, 0.5f);
    [Header("Cam Shake on Shot")]
    public float camShake;
    public float shakeLimit = 0.4f;
    [Header("Audio")]
    public bool useAudioLoop = false;
    public AudioSource loopSrc;
    public float loopVolume = 1;
    public float pitchRandChng = 0.01f;
    public float pitchRandCap = 0.1f;
    public float loopVolCldwnSpd = 2;
    [HideInInspector]
    public float loopTime;
    [HideInInspector]
    public float soundTimeOffset;
    [HideInInspector]
    public WeaponType weapontype;
    [HideInInspector]
    public bool onCooldown;
    [HideInInspector]
    public bool canFire = false;
    [HideInInspector]
    public float currentAngle;
    [HideInInspector]
    public float projectileSpeed;
    public Vector3 dir, rot;
    public Quaternion newRot;
    [Header("Aiming settings")]
    //How quickly the gun turrets change direction
    public float aimSpeed = 50;
    public float maxAngle = 25;
    public bool shotForce = true;
    private float gtime;
    protected Vector3 mouseClickPos;
    //already fired shots
    public List<Projectile> projectiles = new List<Projectile>();

    /// <summary>
    /// The value -1 means not yet looked up; the getter fetches the stat for the current level once
    /// and keeps it after that.
    /// </summary>
    private float heatDissipation = -1;
    public float Heat
    {
        get { return heat; }
        set { heat = Mathf.Clamp(value, 0, maxHeat); }
    }
    public float HeatDissipation
    {
        get
        {
            if (heatDissipation == -1) heatDissipation = GameData.shipClasses.GetStat(level, ShipClasses.StatModType.HeatWeaponDisipation);
            return heatDissipation;
        }
    }
    private float heatGeneration = -1;
    /// <summary>
    /// Three times HeatGeneration. Each Heat shot adds HeatGeneration times rateOfFire, so with
    /// rateOfFire 1 about three quick shots reach the cap.
    /// </summary>
    public float maxHeat { get { return HeatGeneration * 3; } }
    public float HeatGeneration
    {
        get
        {
            if (heatGeneration == -1) heatGeneration = GameData.shipClasses.GetStat(level, ShipClasses.StatModType.HeatWeaponGeneration);
            return heatGeneration;
        }
    }
    public bool activated, overheated;
    private float heat;
    public float randomAngle = 4;
    public float randomFireDelay = 0.15f;

    /// <summary>
    /// Speed times lifetime of the most recently created projectile; 2000 before any projectile
    /// exists. Speed 500 and lifetime 3 give 1500.
    /// </summary>
    public virtual float maxAIRange
    {
        get
        {
            if (projectileScript != null)
                return projectileScript.speed * projectileScript.lifeTime;
            else
                return 2000;
        }
    }
    public virtual float minimalAIRange { get { return 100; } }
    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);
        this.parentShip = parentShip;
    }
    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }

    /// <summary>
    /// Sets the pointer's tag, material and texture, sizes it to 100 by 100 at 50 units ahead, and
    /// gives it the ready colour.
    /// </summary>
    public void Awake()
    {
        if (pointerRenderer != null)
        {
            pointerRenderer.gameObject.tag = "Pointer";
            pointerRenderer.material = pointerMaterial;
            pointerRenderer.material.mainTexture = aimTexture;
            pointerRenderer.transform.localScale = new Vector3(100, 100, 1);
            pointerRenderer.transform.localPosition = new Vector3(0, 0, 50);
            pointerRenderer.material.SetColor("_EmissionColor", pointerColorReady * Mathf.LinearToGammaSpace(1.5f));
        }
        if (!parentShip)
        {
            parentShip = transform.root.GetComponent<Ship>();
        }
    }

    public override void Start()
    {
        base.Start();
        // Always replaces parentShip with the Ship on the root object, whatever Awake or OnPlace
        // set.
        parentShip = transform.root.GetComponent<Ship>();
        fireCooldown = rateOfFire;
        ammo = maxAmmo;
        activated = false;

        if (projectilePrefab != null)
        {
            // Reads speed from the prefab so it is known before the first shot; FireProjectile
            // refreshes it from each projectile.
            projectileSpeed = projectilePrefab.GetComponent<Projectile>().speed;
        }
    }
    public override void OnRoomDestroyed()
    {
        base.OnRoomDestroyed();
        if (pointerRenderer != null)
        {
            pointerRenderer.gameObject.SetActive(false);
        }
    }

    public float DPS
    {
        get { return GameData.shipClasses.GetStat(level, ShipClasses.StatModType.DPS) * damageMod; }
    }

    public float Damage
    {
        // Damage per projectile, split from DPS over projectiles per muzzle and muzzle count,
        // times the seconds per volley. DPS 20, 2 projectiles per muzzle, 2 muzzles and rateOfFire
        // 0.5 give 20/2/2*0.5 = 2.5, and four projectiles every 0.5 s deliver 20 per second.
        get { return GameData.shipClasses.GetStat(level, ShipClasses.StatModType.DPS) * damageMod / multiFireAmount / Mathf.Clamp(muzzlePoints.Length, 1, 10000) * rateOfFire; }
    }

    public virtual void setIdlePos()
    {
        // Fixed guns (aimSpeed or maxAngle 0) never rotate and report not ready while idle.
        if (aimSpeed == 0 || maxAngle == 0)//prototype way
        {
            canFire = false;
            return;
        }
        dir = transform.forward;
        canFire = false;

        // Keeps only the yaw, so the pivot turns in the horizontal plane.
        rot = Quaternion.LookRotation(dir).eulerAngles;
        rot.x = 0;
        rot.z = 0;
        Quaternion target = Quaternion.Euler(rot);

        // Turns at most aimSpeed degrees per second toward the target.
        gunPivot.transform.rotation = Quaternion.RotateTowards(gunPivot.rotation, target, Time.deltaTime * aimSpeed);
    }

    /// <summary>
    /// A t of 0 gives fromColor and 1 gives toColor; nothing changes on non-player ships or when
    /// there is no pointer.
    /// </summary>
    public void updatePointerColor(float t, Color toColor, Color fromColor)
    {
        if (pointerRenderer == null || !parentShip.shipHealth.isPlayerShip) return;
        var col = Color.Lerp(fromColor, toColor, t);
        pointerRenderer.material.SetColor("_EmissionColor", col * Mathf.LinearToGammaSpace(1.5f));
    }

    public virtual void setAimPos(Vector3 aimPos, bool look)
    {
        // Fixed guns always count as aimed.
        if (aimSpeed == 0 || maxAngle == 0)
        {
            canFire = true;
            return;
        }
        // Moves the target to the pivot's height so only the horizontal angle is measured.
        aimPos.y = gunPivot.transform.position.y;

        //Find the vector pointing from the player to where the mouse was clicked
        dir = (aimPos - gunPivot.transform.position).normalized;

        //If the aiming limit has been reached, then set the direction to looking forward
        if (Vector3.Angle(dir, transform.forward) > maxAngle || !look)
        {
            dir = transform.forward;
            canFire = false;
        }
        else
        {
            // Measured against the pivot's current facing, so it shrinks as the pivot turns toward
            // newRot.
            currentAngle = Vector3.Angle(dir, gunPivot.forward);
            canFire = true;
        }

        //Get the rotation position for the gun that is needed to look towards the direction the player wants to shoot
        rot = Quaternion.LookRotation(dir).eulerAngles;
        //This will get the gun to point downwards so remove that
        rot.x = 0;
        //Also remove roll
        rot.z = 0;
        newRot = Quaternion.Euler(rot);

        //Aim the gun towards the shooting direction the player wanted
        gunPivot.transform.rotation = Quaternion.RotateTowards(gunPivot.rotation, newRot, Time.deltaTime * aimSpeed);
    }

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);
        if (!parentShip)
        {
            parentShip = transform.root.GetComponent<Ship>();
        }
    }

    public override void UpdatePart()
    {
        if (parentShip.shipHealth.isPlayerShip)
        {
            //Set each muzzlepoint to play sound omnidirectionally for better feedback when player is in combat
            for (int i = 0; i < muzzlePoints.Length; i++)
            {
                if (muzzlePoints[i] && muzzlePoints[i].fireAudio)
                {
                    muzzlePoints[i].fireAudio.spread = 180;
                }
            }
            if (loopSrc)
            {
                loopSrc.spread = 180;
            }
        }
        if (setGunPivotToShipForwardOnStart)
        {
            if (ShipBuilder.inBuilder)
            {
                if (!parentShip)
                {
                    gunPivot.transform.rotation = Quaternion.LookRotation(Vector3.forward);
                }
                else
                {
                    gunPivot.transform.rotation = Quaternion.LookRotation(parentShip.transform.forward);
                }
            }
        }

        if (pointerRenderer)
        {
            // Outside the builder the pointer is moved to layer 25 once, and activated is reset at
            // that moment.
            if (!ShipBuilder.inBuilder && pointerRenderer.gameObject.layer != 25)
            {
                pointerRenderer.gameObject.layer = 25;
                activated = false;
            }
            // The pointer is visible only on the player ship, with the UI enabled, while the
            // weapon is activated.
            if (!parentShip.shipHealth.isPlayerShip || !PlayerUIManager.UIenabled)
                pointerRenderer.gameObject.SetActive(false);
            else
                pointerRenderer.gameObject.SetActive(activated);
        }

        // In the builder the cooldown and heat do not advance.
        if (ShipBuilder.inBuilder) return;
        base.UpdatePart();

        onCooldown = !(fireCooldown >= rateOfFire);

        if (pointerRenderer)
        {
            if (onCooldown) pointerRenderer.material.SetColor("_EmissionColor", pointerColorReloading * Mathf.LinearToGammaSpace(1.5f)); else pointerRenderer.material.SetColor("_EmissionColor", pointerColorReady * Mathf.LinearToGammaSpace(1.5f));
        }
        // An ammo weapon with no ammo skips both cooling and cooldown, so its cooldown stays where
        // it was.
        if (ammo <= 0 && weapontype == WeaponType.Ammo) return;

        UpdateHeat();

        if (fireCooldown < rateOfFire)
        {
            fireCooldown += Time.deltaTime;
            // The clamp stops the cooldown at exactly rateOfFire, which satisfies the >= checks in
            // Activate.
            fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
        }
    }

    public virtual void Update()
    {
        if (useAudioLoop && loopSrc)
        {
            // After each shot the loop fades from full volume at loopVolCldwnSpd per second; at 2
            // it is silent 0.5 s after the last shot. The pitch wanders randomly within
            // pitchRandCap of 1.
            loopTime -= Time.deltaTime * loopVolCldwnSpd;
            loopTime = Mathf.Clamp01(loopTime);
            loopSrc.volume = loopTime * loopVolume;
            loopSrc.pitch += Random.Range(-pitchRandChng, pitchRandChng);
            loopSrc.pitch = Mathf.Clamp(loopSrc.pitch, 1 - pitchRandCap, 1 + pitchRandCap);
        }
    }

    public void UpdateHeat()
    {
        // Weapons that generate no heat skip all heat handling.
        if (maxHeat == 0) return;
        if ((overheated && Heat > 0) || (!overheated && Heat > 0 && Heat < maxHeat))
        {
            gtime += Time.deltaTime;
        }

        // Overheating latches at maxHeat and clears only once heat falls back to 0, so Activate
        // blocks Heat weapons for the whole cooldown.
        if (Heat >= maxHeat && !overheated)
        {
            gtime = 0;
            overheated = true;
            if (parentShip.physicsShip.overheatWarningSrc && parentShip.physicsShip.overheatCooldownSrc && parentShip.physicsShip.ship.shipHealth.isPlayerShip)
            {
                parentShip.physicsShip.overheatCooldownSrc.Play();
                parentShip.physicsShip.overheatWarningSrc.volume = 0;
            }
        }

        if (Heat <= 0 && overheated)
        {
            gtime = 0;
            overheated = false;
            if (parentShip.physicsShip.overheatWarningSrc && parentShip.physicsShip.overheatStopSrc && parentShip.physicsShip.overheatCooldownSrc && parentShip.physicsShip.ship.shipHealth.isPlayerShip)
            {
                parentShip.physicsShip.overheatWarningSrc.volume = 0;
                parentShip.physicsShip.overheatStopSrc.Play();
                parentShip.physicsShip.overheatCooldownSrc.Stop();
            }
        }
        if (Heat > 0)
        {
            if (Heat > 0)
            {
                if (!overheated)
                {
                    Heat -= (HeatDissipation + parentShip.heatDissipation) * Time.deltaTime;
                }
                else
                {
                    // Cools at 75% speed while overheated; a 10 weapon rate plus a 5 ship rate
                    // gives 11.25 per second instead of 15.
                    Heat -= (HeatDissipation + parentShip.heatDissipation) * Time.deltaTime * 0.75f;
                }
            }

            if (parentShip.physicsShip.overheatWarningSrc && parentShip.physicsShip.overheatStopSrc && parentShip.physicsShip.overheatCooldownSrc && parentShip.physicsShip.ship.shipHealth.isPlayerShip)
            {
                // The cooldown sound's pitch runs from 0.8 when empty to 1.8 when full.
                parentShip.physicsShip.overheatCooldownSrc.pitch = Heat / maxHeat + 0.8f;
                if (Heat / maxHeat > 0.5f && !overheated)
                {
                    parentShip.physicsShip.overheatWarningSrc.pitch = Heat / maxHeat + 1;
                    // The expression simplifies to heat ratio minus 0.5, so the warning is silent
                    // at half heat and reaches volume 0.5 at full; its pitch runs from 1.5 to 2.
                    parentShip.physicsShip.overheatWarningSrc.volume = Mathf.Clamp01((Heat / maxHeat - 0.5f) * 10 * 0.1f);
                }
                else
                {
                    parentShip.physicsShip.overheatWarningSrc.volume = 0;
                }
            }
        }
    }

    public virtual void Activate(List<WeaponGroup> activeGroups, Vector3 clickPos)
    {
        //First, check to see if the weapon is hooked up to the active trigger and the trigger is valid (0 = no group)
        if (weaponGroup != 0 && activeGroups != null)
        {
            if (!activeGroups[weaponGroup - 1].active) return;
        }

        //Then activate the weapons ability to fire (for the update function.
        if (!enabled) enabled = true;

        // Turning guns hold fire until they are within 2 degrees of their aim.
        if (currentAngle > 2 && aimSpeed > 0) return;
        switch (weapontype)
        {
            case WeaponType.Ammo:
                if (ammo > 0 && fireCooldown >= rateOfFire && canFire)
                {
                    mouseClickPos = clickPos;
                    fireCooldown = 0;
                    // The firing coroutine runs on the parent ship rather than on this component.
                    parentShip.StartCoroutine(FireWeapon());
                    // Only player ships spend ammo, so AI ammo weapons never run out.
                    if (parentShip.shipHealth.isPlayerShip)
                        ammo--;
                }
                break;
            case WeaponType.Heat:
                if (fireCooldown >= rateOfFire && canFire && !overheated)
                {
                    // Heat is added when the shot is triggered, before any projectile leaves;
                    // HeatGeneration 10 with rateOfFire 0.5 adds 5.
                    Heat += HeatGeneration * rateOfFire;
                    mouseClickPos = clickPos;
                    fireCooldown = 0;
                    parentShip.StartCoroutine(FireWeapon());
                }
                break;
        }
    }

    public virtual IEnumerator FireWeapon()
    {
        // A random delay between 0 and randomFireDelay keeps weapons triggered in the same frame
        // from firing in lockstep.
        float r = UnityEngine.Random.Range(0, randomFireDelay);
        yield return new WaitForSeconds(r);

        // Adds camera shake only while the current trauma is below shakeLimit.
        if (parentShip.shipHealth.isPlayerShip && CameraController.trauma < shakeLimit)
        {
            CameraController.AddShakeTrauma(camShake);
        }

        int i = 0;
        while (i < muzzlePoints.Length)
        {
            // Every muzzle, the first included, waits timeBetweenMuzzles, so three muzzles at 0.1
            // s spread a volley over 0.3 s.
            yield return new WaitForSeconds(timeBetweenMuzzles);

            // Fires multiFireAmount projectiles from the same muzzle transform; they separate only
            // through the random yaw in FireProjectile.
            for (int a = 0; a < multiFireAmount; a++)
            {
                FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
            }
            muzzlePoints[i].Fire();

            if (useAudioLoop && loopSrc)
            {
                loopTime = 1;
            }

            i++;
        }
    }

    public virtual Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
    {
        Projectile newProj = GetProjectile();
        projectileSpeed = newProj.speed;
        newProj.damage = Damage;
        newProj.fromObjectID = parentShip.persistentID;
        newProj.faction = parentShip.faction;
        newProj.fromShip = parentShip;
        // Recoil applies only to slow, single-barrel, single-shot weapons. It pushes the ship from
        // the weapon toward the ship's centre by 1% of its mass clamped to 1..1000, so the
        // velocity change is at most 10.
        if (rateOfFire > 3 && muzzlePoints.Length == 1 && multiFireAmount == 1 && shotForce)
        {
            parentShip.rigid.AddForce((parentShip.transform.position - transform.position).normalized * Mathf.Clamp(parentShip.rigid.mass, 1, 1000) * 0.01f, ForceMode.VelocityChange);
        }

        newProj.transform.position = pos;
        newProj.mouseClickPos = mouseClickPos;
        newProj.transform.rotation = Quaternion.LookRotation(muzzlePoint.forward);       //Commenting this out causes shots to spread out like a shotgun on high rate of fire ships
        // Adds a random yaw of up to randomAngle degrees either way.
        newProj.transform.eulerAngles += new Vector3(0, Random.Range(-randomAngle, randomAngle), 0);

        // Activates the projectile with the ship's current velocity.
        parentShip.StartCoroutine(newProj.ToggleActive(null, null, parentShip.rigid.velocity));
        return newProj;
    }

    //checks the list of bullets for the first one that is available for use, if there are none, creates a new one.
    public Projectile GetProjectile()
    {
        Projectile proj = null;
        // Drops destroyed projectiles before searching the pool.
        projectiles.RemoveAll(Item => Item == null);
        // The loop does not stop at the first match, so the last ready projectile in the list is
        // used.
        for (int i = 0; i < projectiles.Count; i++)
        {
            if (projectiles[i] != null && projectiles[i].readyForUse)
            {
                proj = projectiles[i];
            }
        }
        if (proj == null)
        {
            // Cleared so that proj comes from NewBullet; afterwards it points to the newest
            // projectile, which maxAIRange reads.
            projectileScript = null;
            NewBullet();
            proj = projectileScript;
        }
        return proj;
    }

    private Projectile projectileScript;

    private void NewBullet()
    {
        // Spawns a fresh projectile from the prefab and adds it to the pool for later reuse.
        var projectileObject = Instantiate(projectilePrefab);
        projectileScript = projectileObject.GetComponent<Projectile>();
        projectiles.Add(projectileScript);
    }
}
