/*
 * Each frame, takes the first hostile, targetable character visible from the first muzzle and yaws
 * toward it. It draws a warning laser whose color shifts over warningTime, then fires a salvo once
 * aimed within 5°. Without a target it idles, sweeping to a new random yaw every 4 seconds. Firing
 * runs as a coroutine across all muzzle points and draws projectiles from a pool that grows on
 * demand. fired and fireCooldown link Update to that coroutine: the cooldown refills only while no
 * salvo is running.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteriorTurret : MonoBehaviour
{

    Vector3[] lines = new Vector3[2];

    protected bool fired = true;

    public float randomAngle = 4;

    public float randomFireDelay = 0.15f;

   
    public float blinkSpeed = 1f;
    [HideInInspector]
    public FactionInstance faction;
    [Header("Gun barrel presets and settings")]
    public MuzzlePoint[] muzzlePoints;
    public float timeBetweenMuzzles;  
    public float rotSpeed;
    public Transform turretPivot;
    public Transform linePivot;
    public float randomMoveRange = 80f;

    [Header("Common settings")]
    public int multiFireAmount;
    public bool reloading = false;
    public float rateOfFire;
    [HideInInspector]
    public float fireCooldown = 0;   
    public CharacterTarget target;
    [Header("Projectile, effects, and effect settings")]
    public GameObject projectilePrefab;
    public bool isMissile;
    [HideInInspector]
    public float projectileSpeed;
    public List<Projectile> projectiles = new List<Projectile>();
    Vector3 dir;

    public LineRenderer line;
    public Color warningA;
    public Color warningB;
    public float warningTime;
    float warningTimer;
    Vector3 randomPos;
    float randomTimer;
    protected void Start()
    {
        if (projectilePrefab != null)
        {
            // Requires the prefab to carry a Projectile component; speed is read again on each
            // shot.
            projectileSpeed = projectilePrefab.gameObject.GetComponent<Projectile>().speed;
        }

    }

    // Update is called once per frame
    protected void Update()
    {
        // The cooldown refills only between salvos and stops at rateOfFire, the value Activate
        // waits for.
        if (fireCooldown < rateOfFire)
        {
            if (fired)
            {
                fireCooldown += Time.deltaTime;
                fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
            }
        }

        GetTarget();

        LookAt();

        // The laser shows only while a target exists.
        line.enabled = !(target == null);
        if (target != null)
        {
            lines[0] = linePivot.transform.position;
            // The laser ends at the first hit within 50 units, or at 50 units when nothing is hit.
            if (Physics.Raycast(linePivot.transform.position, linePivot.transform.forward, out RaycastHit hit, 50))
            {
                lines[1] = hit.point;
            }
            else
            {
                lines[1] = linePivot.transform.position + linePivot.transform.forward * 50;
            }
            line.SetPositions(lines);
            if (warningTimer > warningTime)
            {
                line.startColor = warningB;
                line.endColor = line.startColor;
                // dir keeps its vertical part while the pivot only yaws, so passing the 5° check
                // also needs the target near the pivot's height.
                float angle = Vector3.Angle(turretPivot.forward, dir);
                if (angle < 5)
                {
                    Activate(target.position);
                }
            }
            else
            {
                warningTimer += Time.deltaTime;
                line.startColor = Color.Lerp(warningA, warningB, warningTimer / warningTime);
                line.endColor = line.startColor;
            }
        }
        else
        {
            // Losing the target restarts the warning, so a new target gets the full warningTime
            // before firing.
            warningTimer = 0;
            line.startColor = warningB;
            line.endColor = line.startColor;
            LookAtRandom();
        }
    }

    void LookAtRandom()
    {
        randomTimer += Time.deltaTime;
        if (randomTimer > 4)
        {
            // A new local yaw within ±randomMoveRange is picked every 4 seconds. Turning toward it
            // is limited to rotSpeed degrees per second, with pitch and roll zeroed.
            randomPos = new Vector3(0, UnityEngine.Random.Range(-randomMoveRange, randomMoveRange),0);
            randomTimer = 0;
        }
        Quaternion quat = Quaternion.RotateTowards(turretPivot.localRotation, Quaternion.Euler(randomPos), Time.deltaTime * rotSpeed);
        Vector3 eulerQuat = quat.eulerAngles;
        eulerQuat.x = 0;
        eulerQuat.z = 0;
        turretPivot.localEulerAngles = eulerQuat;
    }

    void LookAt()
    {
        if (target != null)
        {
            dir = target.position - turretPivot.position;
            dir.Normalize();
            // Turns at most rotSpeed degrees per second toward the target, keeping only yaw.
            Quaternion quat = Quaternion.RotateTowards(turretPivot.rotation, Quaternion.LookRotation(dir), Time.deltaTime * rotSpeed);
            Vector3 eulerQuat = quat.eulerAngles;
            eulerQuat.x = 0;
            eulerQuat.z = 0;
            turretPivot.eulerAngles = eulerQuat;

        }
    }

    /// <summary>
    /// Clears the target and takes the first character in list order that is in use, targetable and
    /// hostile to this faction. Line of sight is a 50-unit ray from the first muzzle, kept
    /// horizontal by lifting the character's position to muzzle height. It counts only if the hit
    /// object's instance ID equals the character's persistentID, so anything in between blocks the
    /// target.
    /// </summary>
    public void GetTarget()
    {
        target = null;
        for (int i = 0; i < Sensors.characters.Count; i++)
        {
            if (Sensors.characters[i].inUse && Sensors.characters[i].targetable && faction.GetFactionStatusCompared(Sensors.characters[i].faction) == Faction.Status.Hostile)
            {
                if (Physics.Raycast(muzzlePoints[0].transform.position, (Sensors.characters[i].position + Vector3.up * (muzzlePoints[0].transform.position.y - Sensors.characters[i].position.y) - muzzlePoints[0].transform.position).normalized, out RaycastHit hit, 50))
                {
                    Debug.DrawRay(muzzlePoints[0].transform.position, (Sensors.characters[i].position + Vector3.up * (muzzlePoints[0].transform.position.y - Sensors.characters[i].position.y) - muzzlePoints[0].transform.position).normalized * hit.distance);
                    if (hit.transform.gameObject.GetInstanceID() == Sensors.characters[i].persistentID)
                    {
                        target = Sensors.characters[i];
                        break;
                    }
                }
            }
        }
    }


    public virtual void Activate(Vector3 clickPos)
    {

        // Ignored until the cooldown is full. FireWeapon zeroes the cooldown and it refills only
        // after the salvo ends, so one salvo runs at a time.
        if (fireCooldown >= rateOfFire)
        {
            reloading = true;         
            mouseClickPos = clickPos;
            StartCoroutine(FireWeapon());

        }
    }

    public virtual IEnumerator FireWeapon()
    {
        fired = false;
        fireCooldown = 0;
        // Example: two muzzles, timeBetweenMuzzles 0.1 and randomFireDelay 0.15 make a salvo last
        // 0.2 to 0.35 seconds. After that, rateOfFire more seconds must pass before the next one.
        float r = Random.Range(0f, randomFireDelay);
        yield return new WaitForSeconds(r);
        for (int i = 0; i < muzzlePoints.Length; i++)
        {
            yield return new WaitForSeconds(timeBetweenMuzzles);
            // A multiFireAmount above zero fires that many projectiles from the muzzle at once,
            // each with its own random spread; otherwise one is fired.
            if (multiFireAmount > 0)
            {
                //Multi fire needs its own streamlining
                for (int j = 0; j < multiFireAmount; j++)
                {
                    FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
                }
            }
            else
            {
                FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
            }
            muzzlePoints[i].Fire();
        }

        fired = true;

    }
    /// <summary>
    /// Places a pooled projectile at the muzzle, facing the muzzle's forward with up to randomAngle
    /// degrees of random yaw, and marks it as not from a ship.
    /// </summary>
    public virtual Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
    {
        Projectile projectile = GetProjectile();
        projectileSpeed = projectile.speed;
        projectile.fromShip = null;


        projectile.transform.position = pos;

        
        projectile.mouseClickPos = mouseClickPos;
        projectile.transform.rotation = Quaternion.LookRotation(muzzlePoint.transform.forward);
        projectile.transform.eulerAngles += new Vector3(0, Random.Range(-randomAngle, randomAngle), 0);

        // The activation coroutine runs on this turret, so it stops if the turret is disabled or
        // destroyed.
        StartCoroutine(projectile.ToggleActive(null, null, Vector3.zero));

        return projectile;

    }
    public Projectile GetProjectile()
    {
        Projectile temp = null;

        // Destroyed projectiles compare equal to null in Unity and are dropped first. The loop
        // keeps the last ready projectile, not the first.
        projectiles.RemoveAll(delegate (Projectile Item) { return Item == null; });
        for (int i = 0; i < projectiles.Count; i++)
        {
            if (projectiles[i] != null && projectiles[i].readyForUse == true)
            {
                temp = projectiles[i];
            }

        }
        if (temp == null)
        {
            projectileScript = null;
            // NewBullet hands the new instance back through the projectileScript field.
            NewBullet();

            temp = projectileScript;
        }
        return temp;
    }

    void NewBullet()
    {
        GameObject bullet = Object.Instantiate(projectilePrefab);
        projectileScript = bullet.GetComponent<Projectile>();

        projectiles.Add(projectileScript);

    }
    private Vector3 mouseClickPos;

    Projectile projectileScript;
}
