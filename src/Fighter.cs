/*
 * Flies a physics-driven fighter that launches from a hangar, cycles through approach, attack and
 * break-off runs against a hostile ship or hazard, and flies back into its hangar along a dock
 * path. Each physics step the current state writes a steering vector, which is levelled, clamped
 * and turned into torque and thrust. Firing runs as a coroutine gated by a cooldown, and
 * projectiles come from a reusable pool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class Fighter : ShipBase
{
    /// <summary>
    /// FixedUpdate handles Aprouche, Attack and CreateDistance in one branch, does nothing while
    /// Landed, and during Takeoff only waits for height.
    /// </summary>
    public enum FighterState
    {
        Landed,
        Takeoff,
        Landing,
        Aprouche,
        Attack,
        CreateDistance
    }

    public FighterState state;
    public ShipHangerObject hanger;
    public Rigidbody rigid;
    public ShipTarget target;
    public Threat hazardTarget;
    public Collider hull;
    public Collider insideHull;
    public Collider outsideHull;

    [Header("fighter settings")]
    public float throttle;
    public float RollAngle, PitchAngle;
    public float bankedTurnAmount;
    /// <summary>
    /// x is pitch, y is yaw and z is roll, as CalculateTorque applies them; each axis is clamped to
    /// [-1, 1] before use.
    /// </summary>
    public Vector3 input;
    public Vector3 autoLevelSpeed;
    public float distance;
    public float forwardSpeedMod;
    public float torqueMod;
    public TrailRenderer trail;

    [Header("Gun barrel presets and settings")]
    public MuzzlePoint[] muzzlePoints;
    public float timeBetweenMuzzles;
    public bool setGunPivotToShipForwardOnStart = false;

    [Header("Common settings")]
    public int multiFireAmount;
    public bool reloading;
    public float rateOfFire;
    public float randomAngle = 4.0f;
    public float randomFireDelay = 0.15f;
    [HideInInspector]
    public float fireCooldown;
    /// <summary>
    /// False while FireWeapon runs, which stops the cooldown counting until the volley ends.
    /// </summary>
    protected bool fired = true;

    [Header("Projectile, effects, and effect settings")]
    public GameObject projectilePrefab;
    [HideInInspector]
    public float projectileSpeed;
    public bool isMissile;
    public List<Projectile> projectiles = new List<Projectile>();

    Vector3 evadeDir;
    public Vector3 hitDot;

    List<AIShipModules.RaycastSweap> raycastSweap;
    public Vector3 torque;
    public float bankAmount;

    public float heightThrust, heightThrustMod;
    public float maxPlaneAdjustment;
    Vector3 targetDir;
    /// <summary>
    /// The hazard's previous position, used to estimate its velocity from one frame to the next.
    /// </summary>
    Vector3 lastPos;
    Vector3 targetCurrentPos;
    public float angleToTarget;

    public PID heightPid = new PID(1, 1, 0.1f, 0.1f);

    /// <summary>
    /// 0 means flying toward the first dock point, 1 to 4 means moving kinematically along the dock
    /// path, and 5 finishes the landing.
    /// </summary>
    public int landIndex;
    public float landSpeed, landrotaionSpeed;
    Vector3 mouseClickPos;
    Projectile projectileScript;

    protected override void Start()
    {
        base.Start();

        if(projectilePrefab != null)
            projectileSpeed = projectilePrefab.GetComponent<Projectile>().speed;

    }

    protected override void Update()
    {

        // With rateOfFire 0.5 the cooldown rises by the frame time and is clamped at 0.5, so it
        // never overshoots.
        if(fireCooldown < rateOfFire && fired)
        {
            fireCooldown += Time.deltaTime;
            fireCooldown = Mathf.Clamp(fireCooldown, 0, rateOfFire);
        }
    }

    public void FixedUpdate()
    {
        // Reset every step, so only a SetHeight call made in this step can push the fighter
        // vertically.
        heightThrust = 0;

        switch(state)
        {
            case FighterState.Landing:

                // Order matters: steering writes input first, AutoLevel fills only the axes it
                // left at zero, and inputs are clamped before becoming torque.
                CalculateRollAndPitchAngles();
                Land();
                AvoidObject();
                AutoLevel();
                ClampInputs();
                CalculateTorque();

                // VelocityChange ignores mass, so the same throttle accelerates every fighter
                // equally.
                rigid.AddForce(transform.forward * forwardSpeedMod * throttle * Time.deltaTime, ForceMode.VelocityChange);

                rigid.AddForce(transform.up * heightThrust * heightThrustMod * Time.deltaTime, ForceMode.VelocityChange);
                break;
            case FighterState.Landed:

                break;
            case FighterState.Takeoff:

                // Leaves the lift only after rising past 3.8 on y, then switches to free flight
                // and opens distance.
                if(transform.position.y > 3.8f)
                {
                    SetFlightMode();
                    state = FighterState.CreateDistance;
                }
                break;
            case FighterState.Aprouche:
            case FighterState.Attack:
            case FighterState.CreateDistance:

                CalculateRollAndPitchAngles();
                AttackPattern();
                AvoidObject();
                AutoLevel();
                ClampInputs();
                CalculateTorque();

                rigid.AddForce(transform.forward * forwardSpeedMod * throttle * Time.deltaTime, ForceMode.VelocityChange);

                rigid.AddForce(transform.up * heightThrust * heightThrustMod * Time.deltaTime, ForceMode.VelocityChange);
                break;
        }
    }
    /// <summary>
    /// Turns on physics, detaches from the hangar and swaps to the outside colliders.
    /// </summary>
    void SetFlightMode()
    {
        rigid.isKinematic = false;
        rigid.interpolation = RigidbodyInterpolation.Interpolate;
        trail.enabled = true;
        transform.SetParent(null);
        insideHull.enabled = false;
        outsideHull.enabled = true;
        hull.enabled = true;
    }

    /// <summary>
    /// Parents the fighter to the hangar lift and makes it kinematic, so Land can move it directly.
    /// </summary>
    void SetDockedMode()
    {
        transform.SetParent(hanger.lift);
        rigid.isKinematic = true;
        rigid.interpolation = RigidbodyInterpolation.None;
        insideHull.enabled = true;
        outsideHull.enabled = false;
        hull.enabled = false;
    }

    void AvoidObject()
    {

    }

    /// <summary>
    /// Banking adds yaw. For example, a roll of 0.52 rad gives a sine of 0.5, and with bankAmount 2
    /// that adds 1 to the up-axis torque.
    /// </summary>
    void CalculateTorque()
    {
        torque = Vector3.zero;
        torque += input.x * transform.right;
        torque += input.y * transform.up;
        torque += -input.z * transform.forward;
        torque += bankedTurnAmount * bankAmount * transform.up;
        rigid.AddTorque(torque * torqueMod * Time.deltaTime, ForceMode.VelocityChange);

    }

    /// <summary>
    /// Picks the first hostile, in-use, targetable entry. hazardTarget is overwritten only when a
    /// hostile hazard is found; otherwise it keeps its old value.
    /// </summary>
    public void GetTarget()
    {
        target = null;
        for (int i = 0; i < targets.Count; i++)
        {
            Debug.Log(faction.GetFactionStatusCompared(targets[i].faction));
            if (targets[i].inUse == true && targets[i].targetable == true && faction.GetFactionStatusCompared(targets[i].faction) == Faction.Status.Hostile)
            {
                target = targets[i];
                break;
            }
        }

        for (int i = 0; i < hazards.Count; i++)
        {
            if(faction.GetFactionStatusCompared(hazards[i].hazard.faction) == Faction.Status.Hostile)
            {
                hazardTarget = hazards[i].hazard;
                break;
            }
        }
    }

    /// <summary>
    /// The PID drives heightThrust from the current y toward the requested height, such as 10 when
    /// cruising or 1.5 during an attack run.
    /// </summary>
    public void SetHeight(float height)
    {
        heightThrust = heightPid.calcPID(transform.position.y, height);
    }

    public void LookAt(Vector3 targetPos)
    {
        // A target above gives negative pitch input, and one to the right gives positive yaw
        // input.
        Vector3 targetDir = (targetPos - transform.position).normalized;

        input.x = -Vector3.Dot(targetDir, transform.up);
        
        // Turning right by -90° about world up gives forward when the fighter is level. A negative
        // dot therefore means the target is behind, so the axis is pushed to full ±1 to turn hard.
        if(Vector3.Dot(targetDir, Quaternion.Euler(0,-90,0) * transform.right) < 0)
        {
            //moving forwards and target on the left
            if (input.x < 0)
            {
                input.x = -1;
            }
            else
            {
                input.x = 1; //target is on the right
            }
        }

        input.y = Vector3.Dot(targetDir, transform.right);

        if (Vector3.Dot(targetDir, Quaternion.Euler(0, -90, 0) * transform.right) < 0)
        {
            //moving forwards and target on the left
            if (input.y < 0)
            {
                input.y = -1;
            }
            else
            {
                input.y = 1; //target is on the right
            }
        }
    }

    /// <summary>
    /// Aims at a ship target with lead, or at a hazard with an estimated velocity. With neither, it
    /// searches for targets, climbs to 10 and follows the hanger, or idles with no throttle.
    /// </summary>
    void AttackPattern()
    {
        input = Vector3.zero;

        Vector3 targetPos;
        if (target != null && target.ship != null)
        {
            targetPos = AIShipModules.AimAhead(rigid, target.ship.rigid, projectileSpeed);
            targetCurrentPos = target.ship.transform.position;
        }
        else if (hazardTarget != null)
        {
            targetCurrentPos = hazardTarget.transform.position;
            Vector3 velocity = (hazardTarget.transform.position - lastPos) / Time.deltaTime;
            lastPos = hazardTarget.transform.position;
            targetPos = AIShipModules.AimAhead(rigid, hazardTarget.transform.position, velocity, projectileSpeed);
        }
        else
        {
            GetTarget();
            SetHeight(10);
            if (hanger != null)
            {
                throttle = 1;
                targetPos = hanger.transform.position; //formation flying
                targetCurrentPos = targetPos;
                LookAt(targetPos);
            }
            else
            {
                throttle = 0;
            }
            return;
        }

        targetDir = (targetPos - transform.position).normalized;
        throttle = 1;
        distance = Vector3.Distance(transform.position, targetPos);
        angleToTarget = Vector3.Angle(transform.forward, targetDir);

        switch (state)
        {
            case FighterState.Aprouche:

                // While farther than 600, the aim point is shifted 400 units against the fighter's
                // own forward. Closer than that, the run turns into an attack.
                if (distance > 600)
                {
                    targetPos -= transform.forward * 400;
                }
                else
                    state = FighterState.Attack;

                LookAt(targetPos);
                break;
            case FighterState.Attack:

                LookAt(targetPos);
                SetHeight(1.5f);

                // Distances form a cycle: the run switches to attack under 600, breaks off under
                // 100, and approaches again beyond 500.
                if(distance < 100)
                {
                    state = FighterState.CreateDistance;
                }

                if(distance < 100 && Vector3.Angle(targetDir, transform.forward) > 90)
                {
                    state = FighterState.CreateDistance;
                }


                if (angleToTarget < 5)
                {
                    // Fires at the target's current position, not at the lead point used for
                    // steering.
                    Activate(targetCurrentPos);
                }

                break;
            case FighterState.CreateDistance:

                SetHeight(10);

                if(distance > 500)
                {
                    state = FighterState.Aprouche;
                }

                break;
        }
    }

    void Land()
    {
        Vector3 dockPath = Vector3.zero;
        // Only indices 0 to 4 read the dock path, so the hanger needs at least five dock points.
        if (landIndex < 5)
        {
            // Hanger offsets plus a dock-path point are rotated about the parent ship by its Euler
            // angles, giving a world-space point.
            dockPath = PathFinder.RotatePointAroundPivot(hanger.transform.localPosition + hanger.transform.parent.localPosition + hanger.dockPath[landIndex] + hanger.parentShip.transform.position, hanger.parentShip.transform.position, hanger.parentShip.transform.eulerAngles);
            distance = Vector3.Distance(transform.position, dockPath);
        }

        if (landIndex == 0)
        {
            input = Vector3.zero;
            throttle = 1;
            SetHeight(10);

            LookAt(dockPath);
        }
        else if (landIndex > 0 && landIndex < 5)
        {
            SetDockedMode();
            transform.position = Vector3.MoveTowards(transform.position, dockPath, landSpeed * Time.deltaTime);
            transform.rotation = Quaternion.RotateTowards(transform.rotation, hanger.parentShip.transform.rotation, Time.deltaTime * landrotaionSpeed);
        }
        else
        {
            //landing sequence
            transform.rotation = hanger.parentShip.transform.rotation;
            trail.enabled = false;
            state = FighterState.Landed;
            hanger.Land();
            landIndex = 0;
            return;
        }

        // Under MoveTowards the fighter lands exactly on the target once it is within one step, so
        // the equality test advances the path. The first point only needs to be within 30.
        if ((distance <= 30 && landIndex == 0) || (dockPath == transform.position && landIndex != 0))
        {
            landIndex++;
        }
    }

    void ClampInputs()
    {
        input.z = Mathf.Clamp(input.z, -1, 1);
        input.x = Mathf.Clamp(input.x, -1, 1);
        input.y = Mathf.Clamp(input.y, -1, 1);
    }

    /// <summary>
    /// Angles are in radians, taken from the horizontal projection of forward. When the fighter
    /// points straight up or down the projection is zero, and the previous angles are kept.
    /// </summary>
    void CalculateRollAndPitchAngles()
    {
        Vector3 pitchAngle = transform.forward;
        pitchAngle.y = 0;

        if (pitchAngle.sqrMagnitude > 0)
        {
            pitchAngle.Normalize();

            Vector3 localAngle = transform.InverseTransformDirection(pitchAngle);
            PitchAngle = Mathf.Atan2(localAngle.y, localAngle.z);

 
            Vector3 rollAngle = Vector3.Cross(Vector3.up, pitchAngle);
            Vector3 localRollAngle = transform.InverseTransformDirection(rollAngle);
            RollAngle = Mathf.Atan2(localRollAngle.y, localRollAngle.x);
        }
    }

    /// <summary>
    /// For example, a roll of 0.2 with autoLevelSpeed.z of 2 gives input.z of -0.4, but only if
    /// steering left z at zero.
    /// </summary>
    void AutoLevel()
    {
        bankedTurnAmount = Mathf.Sin(RollAngle);

        if (input.z == 0)
        {
            input.z = -RollAngle * autoLevelSpeed.z;
        }
        if(input.x == 0)
        {
            input.x = -PitchAngle * autoLevelSpeed.x;
        }
    }

    /// <summary>
    /// Snaps the fighter to face targetDir from the last AttackPattern step before the volley
    /// starts.
    /// </summary>
    public virtual void Activate(Vector3 clickPos)
    {
        if (fireCooldown >= rateOfFire)
        {
            reloading = true;
            mouseClickPos = clickPos;
            transform.rotation = Quaternion.LookRotation(targetDir);
            StartCoroutine(FireWeapon());
        }
    }

    /// <summary>
    /// After a random delay up to randomFireDelay, each muzzle waits timeBetweenMuzzles and then
    /// fires multiFireAmount shots, or one if that is 0 or less. Two muzzles with 3 shots each fire
    /// 6.
    /// </summary>
    public virtual IEnumerator FireWeapon()
    {
        fired = false;
        fireCooldown = 0;
        float r = UnityEngine.Random.Range(0, randomFireDelay);
        yield return new WaitForSeconds(r);
        for (int i = 0; i < muzzlePoints.Length; i++)
        {
            yield return new WaitForSeconds(timeBetweenMuzzles);

            if(multiFireAmount > 0)
            {
                for(int j = 0; j < multiFireAmount; j++)
                    FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
            }
            else
                FireProjectile(muzzlePoints[i].transform.rotation, muzzlePoints[i].transform.position, muzzlePoints[i].transform);
            muzzlePoints[i].Fire();
        }

        fired = true;
    }

    /// <summary>
    /// Shots leave along the muzzle's forward with a random yaw spread of ±randomAngle degrees,
    /// carrying the fighter's current velocity.
    /// </summary>
    public virtual Projectile FireProjectile(Quaternion rot, Vector3 pos, Transform muzzlePoint)
    {
        var projectileObj = GetProjectile();

        projectileSpeed = projectileObj.speed;
        projectileObj.fromShip = null;
        projectileObj.transform.position = pos;
        projectileObj.mouseClickPos = mouseClickPos;
        projectileObj.transform.rotation = Quaternion.LookRotation(muzzlePoint.forward);
        projectileObj.transform.eulerAngles += new Vector3(0, UnityEngine.Random.Range(-randomAngle, randomAngle), 0);

        StartCoroutine(projectileObj.ToggleActive(null, null, rigid.velocity));
        return projectileObj;
    }


    /// <summary>
    /// Destroyed entries are dropped first. The last ready projectile in the list is reused, and a
    /// new one is made only if none is ready.
    /// </summary>
    public Projectile GetProjectile()
    {
        Projectile bullet = null;

        projectiles.RemoveAll(Item => Item == null); // Clear null (destroyed) bullets

        for (int i = 0; i < projectiles.Count; i++)
        {
            if (projectiles[i] != null && projectiles[i].readyForUse)
                bullet = projectiles[i];
        }
        if (bullet == null)
        {
            projectileScript = null;
            NewBullet();
            bullet = projectileScript;
        }
        return bullet;
    }

    /// <summary>
    /// The new projectile joins the pool so later calls can reuse it.
    /// </summary>
    void NewBullet()
    {
        GameObject gameObject = Instantiate(projectilePrefab);
        projectileScript = gameObject.GetComponent<Projectile>();
        projectiles.Add(projectileScript);
    }
}
