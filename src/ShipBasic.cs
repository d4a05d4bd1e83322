/*
 * Adds hail and surrender callbacks, thrust and tuning values, a wrecked state with a meltdown
 * countdown, and forward raycast probes to the ship base. Setting Wracked runs ToggleWracked,
 * which starts the countdown and raises drag. Update counts the countdown down and kills the ship
 * when it passes zero. FixedUpdate and LateUpdate forward to the attached input object when one is
 * set. PathClear and AvoidObstacle share scratch fields for their ray fans.
 */
using UnityEngine;
using System;

public class ShipBasic : ShipBase
{ 
    public string shipName;

    [Header("Hail")]
    public bool canBeHailed = false;
    public delegate void OnHailEvent(ShipBasic ship);
    public OnHailEvent onHail;
    public OnHailEvent onHostile;
    public OnHailEvent onSurrenderDialog;
    public OnHailEvent onSurrender;

    [Header("Input")]
    public bool stunned = false;
    /// <summary>
    /// Setting the property, even to its current value, always calls ToggleWracked, so each set
    /// restarts or clears the meltdown.
    /// </summary>
    public bool Wracked
    {
        get
        {
            return wracked;
        }
        set
        {
            wracked = value;
            ToggleWracked(wracked);
        }
    }

    MeshRenderer[] meshRenderers;
    public int collectedKeyFragments = 0;
    public int keyFragments = 0;
    bool wracked = false;

    public float meltDownTimer;
    public float meltDownTime;

    public float wrackChance = 30;
    public bool canBeWracked = false;

    public Rigidbody rigid;
    int seed = 0;

    /// <summary>
    /// Lazily rolls a seed in 0..9999 while the stored value is 0; a roll of 0 is simply rerolled
    /// on the next read.
    /// </summary>
    public int Seed
    {
        get
        {
            if (seed == 0)
            {
                seed = UnityEngine.Random.Range(0, 10000);
            }
            return seed;
        }
        set
        {
            seed = value;
        }
    }

    [HideInInspector]
    public InputObject input;
    public float thrust = 0;
    public float torque = 0;
    public float sideThrust = 0;
    [HideInInspector]
    public float torqueMod = 5f;
    public float forwardSpeedMod = 0;
    public float sideSpeedMod = 0;
    public PID sidePid = new PID();

    public ShipShield shield;

    public ShipClass shipClass;

    public PhysicsShip physicsShip;

    public int factionID = 0;

    public int lvl = 0;

    [Header("Resources")]
    public float heatDissipation = 0;

    [HideInInspector]
    public int defenceAmmo = 0;
    [HideInInspector]
    public int maxDefenceAmmo = 0;

    float temptimer;

    public enum ShipGunsSide { Forward = 0x1, Right = 0x2, Back = 0x4, Left = 0x8, Omni = 0x9, None = 0xA }

    public struct Stats
    {
        public int mass;
        public int mainThrust;
        public int reverseThrust;
        public int sideThrust;
        public int torqueThrust;
        public int topSpeed;
        public int sideTopSpeed;
        public int reverseTopSpeed;
        public int topCruiseSpeed;
        public int cruiseModeSpeedMin;
        public int power;
        public int usedPower;
        public int fuel;
        public int usedFuel;
        public int cost;
        public int tiles;

        /// <summary>
        /// A partial reset (fullReset false) clears only the speed limits and keeps the mass,
        /// thrust, power, fuel, cost and tile totals.
        /// </summary>
        public void Reset(bool fullReset)
        {
            if (fullReset)
            {
                mass = 0;
                reverseThrust = 0;
                mainThrust = 0;
                sideThrust = 0;
                torqueThrust = 0;
                power = 0;
                usedPower = 0;
                fuel = 0;
                usedFuel = 0;
                cost = 0;
                tiles = 0;
            }
            sideTopSpeed = 0;
            reverseTopSpeed = 0;
            topCruiseSpeed = 0;
            topSpeed = 0;
            cruiseModeSpeedMin = 0;
        }
    };
    
    protected override void Start()
    {
        base.Start();
    }

    protected override void Update()
    {
        base.Update();

        // Counts the meltdown down in seconds; once it drops below zero the ship dies, and
        // clearing Wracked restores zero drag.
        if(Wracked)
        {
            meltDownTimer -= Time.deltaTime;

            if (meltDownTimer < 0)
            {
                shipHealth.Die();
                Wracked = false;
            }
        }
    }

    protected virtual void FixedUpdate()
    {
        // Input is optional; without an input object the physics and late steps do nothing here.
        if(input != null)
        input.FixedUpdate();
    }

    protected virtual void LateUpdate()
    {
        if(input != null)
        input.LateUpdate();
    }

    public virtual void ToggleWracked(bool value)
    {
        if (value)
        {
            // Zeroing the seed makes the next Seed read roll a fresh value.
            seed = 0;
            // Float Range is inclusive, so the countdown lasts between 120 and 360 seconds.
            meltDownTime = UnityEngine.Random.Range(120, 360);
            meltDownTimer = meltDownTime;
            keyFragments = 0;
            rigid.drag = 0.2f;
        }
        else
        {
            rigid.drag = 0;
        }
    }

    /// <summary>
    /// Only proceeds when onHail has subscribers; a ship whose health reports surrendered raises
    /// onSurrenderDialog instead of onHail.
    /// </summary>
    public void OnPlayerHail()
    {
        if (onHail != null)
        {
            if (shipHealth.surrendered)
            {
                onSurrenderDialog(this);
            }
            else
            {
                onHail(this);
            }
        }
    }

    public void MakeHostileToPlayer()
    {
        // Restoring the original faction first means the hostile status toward the player's
        // faction is applied on top of the original relations, and any surrender is cancelled.
        faction.ResetStatusToOriginalFaction();
        faction.SetFactionStatus(PlayerData.faction.factionID, Faction.Status.Hostile);
        shipHealth.surrendered = false;
        if (onHostile != null)
        {
            onHostile(this);
        }
    }


    /// <summary>
    /// Sets every target's threat to zero without removing any target.
    /// </summary>
    public void ResetThreat()
    {
        for (int i = 0; i < targets.Count; i++)
        {
            targets[i].threat = 0;
        }
    }

    public void OnSurrenderDialog()
    {
        if (onSurrenderDialog != null)
        {
            onSurrenderDialog(this);
        }
    }

    public void OnSurrender()
    {
        if (onSurrender != null)
        {
            onSurrender(this);
        }
    }

    /// <summary>
    /// Scratch state shared by PathClear and AvoidObstacle; each call resets hits and target before
    /// casting.
    /// </summary>
    int hits = 0;
    Vector3 target = Vector3.zero;
    Vector3 forwardVector = Vector3.zero;
    RaycastHit hit;
    /// <summary>
    /// Casts 13 parallel forward rays of length 200, starting shipSizeZ*3 ahead (150 for the
    /// default 50). Seven rays sit at right offsets 0 to 18 and six at left offsets 3 to 18. Any
    /// hit makes the path not clear.
    /// </summary>
    public bool PathClear()
    {
        hits = 0;
        target = Vector3.zero;

        forwardVector = transform.forward;

        for (int i = 0; i < 7; i++)
        {
            if (Physics.Raycast(transform.position + (forwardVector * (shipSizeZ*3)) + (transform.right * (i*3)), forwardVector, out hit, 200))
            {
                Debug.DrawRay(transform.position + (forwardVector * (shipSizeZ * 3)) + (transform.right * (i * 3)), forwardVector * 200, Color.red);

                target = target + hit.transform.position;
                hits++;
            }
        }

        for (int i = 1; i < 7; i++)
        {
            if (Physics.Raycast(transform.position + (forwardVector * (shipSizeZ*3)) + (-transform.right * (i*3)), forwardVector, out hit, 200))
            {
                Debug.DrawRay(transform.position + (forwardVector * (shipSizeZ * 3)) + (-transform.right * (i * 3)), forwardVector * 200, Color.red);

                target = target + hit.transform.position;
                hits++;
            }
        }

        if (hits > 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Outside Cruise mode it returns 0 without touching hitDetected; otherwise hitDetected starts
    /// false and is set only when an average hit position exists.
    /// </summary>
    public float AvoidObstacle(ref bool hitDetected)
    {
        if (input.currentMode != InputObject.ShipMode.Cruise)
        {
            return 0;
        }

        hits = 0;
        target = Vector3.zero;

        forwardVector = transform.forward;

        hitDetected = false;

        // Fans 19 rays of length 400 on a fixed layer mask: ten at right offsets 0 to 27 and nine
        // at left offsets 3 to 27.
        for (int i = 0; i < 10; i++)
        {
            if (Physics.Raycast(transform.position + (forwardVector * (shipSizeZ*3)) + (transform.right * (i*3)), forwardVector, out hit, 400, 6291456))
            {
                Debug.DrawRay(transform.position + (forwardVector * (shipSizeZ * 3)) + (transform.right * (i * 3)), forwardVector * 400, Color.red);

                target = target + hit.transform.position;
                hits++;
            }
        }

        for (int i = 1; i < 10; i++)
        {
            if (Physics.Raycast(transform.position + (forwardVector * (shipSizeZ*3)) + (-transform.right * (i*3)), forwardVector, out hit, 400, 6291456))
            {
                Debug.DrawRay(transform.position + (forwardVector * (shipSizeZ * 3)) + (-transform.right * (i * 3)), forwardVector * 400, Color.red);

                target = target + hit.transform.position;
                hits++;
            }
        }

        if (target == Vector3.zero)
        {
            return 0;
        }

        // Averages the hit objects' positions to get one obstacle point.
        target = target / hits;

        hitDetected = true;

        // Returns 1 when that point lies left of the ship and -1 when it lies right or straight
        // ahead. For example, a ship at the origin facing +Z with the point at (-20, 0, 300) gives
        // a dot of -20, so 1.
        if (Vector3.Dot(transform.right, target - transform.position) < 0)
        {
            return 1;
        }

        return -1;
    }
}
