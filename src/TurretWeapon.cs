/*
 * Controls a ship turret. Each frame it either swings the gun back to rest or, when the target is
 * in line of sight, aims at a lead point and tries to fire. Firing starts a coroutine that zeroes
 * the cooldown, waits a random delay, then fires each muzzle in turn with a gap before each one.
 * The cooldown refills only after that coroutine ends. Projectiles come from a pool of reusable
 * instances kept by each turret, and each shot's damage is derived from the level-based DPS stat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TurretWeapon : MonoBehaviour
{

    [HideInInspector] public int weaponGroup;
    [HideInInspector] public bool activated;

    public Rigidbody rigid;
    public LayerMask layerToHit;

    public float level;

    [Header("Gun barrel presets and settings")]
    public Transform gunPivot;
    public Animation gunAnim;
    public MuzzlePoint[] muzzlePoints;
    public float timeBetweenMuzzles;

    [Header("Common settings")]
    public int multiFireAmount;
    public float rateOfFire;
    /// <summary>
    /// Counts up from 0 to rateOfFire, and firing needs it to have reached rateOfFire. Start sets
    /// it full, so the first shot needs no wait.
    /// </summary>
    [HideInInspector] public float fireCooldown;

    [Header("Projectile, effects, and effect settings")]
    public GameObject projectilePrefab;
    public bool isMissile;

    [Header("Aim Pointer settings")]
    [HideInInspector] public bool reloading;
    [HideInInspector] public bool onCooldown;
    public float range;
    public ShipTarget target;
    [HideInInspector] public bool canFire;
    [Header("Aiming settings")]
    public float aimSpeed = 50.0f;
    public float maxAngle = 360.0f;
    /// <summary>
    /// Angle between the wanted direction and the gun's facing. Activate will not fire a rotating
    /// gun while this is above 2 degrees.
    /// </summary>
    [HideInInspector] public float currentAngle;
    [HideInInspector] public float projectileSpeed;
    public float randomAngle = 4;
    public float randomFireDelay = 0.15f;

    public GameObject poweredBy;

    public bool disabled;

    public ShipBase parentShip;

    public Vector3 dir;
    public Vector3 rot;
    public Quaternion newRot;
    private Vector3 aimPos;

    private Vector3 mouseClickPos;

    private Projectile projectileScript;

    /// <summary>
    /// False while a FireWeapon coroutine runs, which pauses the cooldown refill in Update.
    /// </summary>
    protected bool fired = true;

    public float DPS
    {
        get
        {
            return GameData.shipClasses.GetStat(level, ShipClasses.StatModType.DPS);
        }
    }
    public float Damage
    {
        get
        {
            // For example, DPS 100, multiFireAmount 2, 3 muzzles, rateOfFire 0.5 and level 5 give
            // 100/2/3*0.5*1.5 = 12.5 per projectile. The muzzle count is clamped to at least 1,
            // and the int cast means level 4.9 uses the level 4 multiplier.
            return GameData.shipClasses.GetStat(level, ShipClasses.StatModType.DPS) / multiFireAmount / Mathf.Clamp(muzzlePoints.Length,1,10000) * rateOfFire * DamageMult((int)level);
        }
    }

    float DamageMult(int lvl)
    {
        
        // Levels outside 1 to 10 fall to the default multiplier of 1.0.
        switch (lvl)
        {
            case 1:
                return 0.75f;
            case 2:
                return 1.00f;
            case 3:
                return 1.25f;
            case 4:
                return 1.25f;
            case 5:
                return 1.50f;
            case 6:
                return 1.75f;
            case 7:
                return 2.00f;
            case 8:
                return 2.25f;
            case 9:
                return 2.75f;
            case 10:
                return 3.50f;
            default:
                return 1.00f;
        }
    }

    protected void Start()
    {
        if (multiFireAmount < 1)
        {
            // Raising it to at least 1 keeps the Damage division positive and makes the multi-fire
            // loop run at least once.
            multiFireAmount = 1;
        }
        if (poweredBy == null)
        {
            // With no power source assigned, the turret counts as powering itself. Update stops
            // working once poweredBy becomes null.
            poweredBy = gameObject;
        }
        fireCooldown = rateOfFire;
        activated = true;
        if (projectilePrefab != null)
        {
            // The prefab must carry a Projectile component, and its speed sets the lead
            // calculation until the first shot.
            projectileSpeed = projectilePrefab.GetComponent<Projectile>().speed;
        }
    }

    public void setIdlePos()
    {
        if (isMissile) { return; }
        dir = this.transform.forward;
        canFire = false;
        rot = Quaternion.LookRotation(dir).eulerAngles;
        // Only yaw is kept, so the pivot turns only around the vertical axis.
        rot.x = 0;
        rot.z = 0;
        Quaternion angle = Quaternion.Euler(rot);
        // RotateTowards limits the turn to aimSpeed degrees per second.
        gunPivot.transform.rotation = Quaternion.RotateTowards(gunPivot.rotation, angle, Time.deltaTime * aimSpeed);
    }

    public virtual void setAimPos(Vector3 targetPos, bool look)
    {
        if (isMissile)
        {
            aimPos = target.position;
            canFire = true;
            return;
        }

        // aimSpeed 0 means a fixed gun: it never rotates, is always allowed to fire, and skips
        // Activate's angle check.
        if (aimSpeed == 0)
        {
            canFire = true;
            return;
        }
        aimPos.y = gunPivot.transform.position.y;

        dir = (targetPos - gunPivot.transform.position).normalized;

        // Vector3.Angle never exceeds 180, so with the default maxAngle of 360 only look being
        // false sends the gun back to forward.
        if (Vector3.Angle(dir, this.transform.forward) > maxAngle || !look)
        {
            dir = this.transform.forward;
            canFire = false;
        }
        else
        {
            // Measured against the pivot's facing before this frame's rotation.
            currentAngle = Vector3.Angle(dir, gunPivot.forward);
            canFire = true;
        }

        rot = Quaternion.LookRotation(dir).eulerAngles;
        rot.x = 0;
        rot.z = 0;

        newRot = Quaternion.Euler(rot);

        gunPivot.rotation = Quaternion.RotateTowards(gunPivot.rotation, newRot, Time.deltaTime * aimSpeed);
    }

    void Update()
    {
        if (poweredBy == null || disabled)
        {
            return;
        }
        if (target == null)
        {
            setIdlePos();
        }
        else
        {
            if (CheckLos(target, range))
            {
                // The aim point leads the target using both rigidbodies and projectileSpeed, and
                // firing still has to pass Activate's angle and cooldown checks.
                setAimPos(AIShipModules.AimAhead(rigid, target.ship.rigid, projectileSpeed), true);
                Activate(target.position);
            }
        }

        if (fireCooldown >= rateOfFire)
        {
            onCooldown = false;
        } else
        {
            onCooldown = true;
        }
        if (fireCooldown < rateOfFire && fired)
        {
            fireCooldown += Time.deltaTime;
            // The clamp stops the counter at exactly rateOfFire, so the >= check in Activate
            // succeeds.
            fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
        }
    }
    
    public bool CheckLos(ShipTarget target, float range)
    {
        if (target == null || target.ship == null || target.ship.rigid == null)
        {
            target = null;
            return false;
        }
        RaycastHit hit;
        // The line of sight counts as clear only if the first hit within range on layerToHit
        // belongs to the target ship's root hierarchy. Any other object hit first blocks it.
        if (Physics.Raycast(transform.position, (target.ship.rigid.position - transform.position).normalized,out hit, range, layerToHit))
        {
            if (hit.transform.root == target.ship.transform.root)
            {
                return true;
            }
        }
        return false;
    }

    public virtual void Activate(Vector3 clickPos)
    {
        // Activating re-enables a disabled component, so its Update runs again.
        if (!this.enabled) { this.enabled = true; }

        if (currentAngle > 2 && aimSpeed > 0) { return; }
        if (fireCooldown >= rateOfFire && canFire)
        {
            reloading = true;
            mouseClickPos = clickPos;
            // FireWeapon zeroes fireCooldown before its first yield, so the next frame's check
            // cannot start a second volley.
            StartCoroutine(FireWeapon());
        }
    }

    public virtual IEnumerator FireWeapon()
    {
        fired = false;
        fireCooldown = 0f;
        float r = UnityEngine.Random.Range(0, randomFireDelay);
        yield return new WaitForSeconds(r);
        for (int i = 0; i < muzzlePoints.Length; i++)
        {
            // The gap is also waited before the first muzzle. For example, 3 muzzles with a 0.1
            // second gap take 0.3 seconds plus the random delay.
            yield return new WaitForSeconds(timeBetweenMuzzles);
            // After Start has run, multiFireAmount is at least 1, so this branch is taken.
            if (multiFireAmount > 0)
            {
                for (int j = 0; j < multiFireAmount; j++)
                {
                    FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
                }
            }
            else
            {
                
                FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
            }
            // The muzzle effect plays once per muzzle, however many projectiles it fired.
            muzzlePoints[i].Fire();
        }
        fired = true;
    }
    public virtual Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
    {
        Projectile currentBullet = GetProjectile();
        // projectileSpeed is updated from each projectile fired and then feeds the next lead
        // calculation.
        projectileSpeed = currentBullet.speed;
        currentBullet.damage = Damage;
        currentBullet.fromShip = parentShip;
        currentBullet.transform.position = pos;
        currentBullet.mouseClickPos = mouseClickPos;
        currentBullet.transform.rotation = Quaternion.LookRotation(muzzlePoint.forward);

        // After facing the muzzle's forward, the projectile gets a random yaw of up to randomAngle
        // degrees either way.
        currentBullet.transform.eulerAngles += new Vector3(0f, UnityEngine.Random.Range(-randomAngle, randomAngle));
        // The turret body's velocity is passed to the projectile when it is activated.
        StartCoroutine(currentBullet.ToggleActive(null, null, rigid.velocity));
        return currentBullet;
    }

    public List<Projectile> projectiles = new List<Projectile>();

    public Projectile GetProjectile()
    {
        Projectile p = null;

        // Destroyed projectiles are dropped from the pool first.
        projectiles.RemoveAll(Item => Item == null);

        for (int i = 0; i < projectiles.Count; i++)
        {
            // The loop does not break, so the last ready projectile in the list is chosen.
            if (projectiles[i] != null && projectiles[i].readyForUse)
            {
                p = projectiles[i];
            }
        }
        if (p == null)
        {
            projectileScript = null;
            // NewBullet returns its result through the projectileScript field, which is cleared
            // first for that reason.
            NewBullet();
            p = projectileScript;
        }
        return p;

    }

    private void NewBullet()
    {
        GameObject b = Instantiate(projectilePrefab) as GameObject;
        projectileScript = b.GetComponent<Projectile>();
        // A new instance joins the pool at once, so later calls can reuse it when it reports
        // readyForUse.
        projectiles.Add(projectileScript);
    }
}
