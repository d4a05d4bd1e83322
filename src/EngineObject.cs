/*
 * Engine part that computes forward and side thrust with one PID controller per axis. Callers pass
 * the ship's local velocity and a wanted velocity. The target is scaled by the ship's thrustMod
 * and capped by the top speeds, and each boost level adds its bonus powers. Placing the part
 * increments the ship's hasEngine counter for its boost type and destroying it decrements the
 * counter, while Trigger toggles the engine UI.
 */
using UnityEngine;

public class EngineObject : ShipObjectPlaceable
{
    public enum BoostType
    {
        /// <summary>
        /// None is skipped when counting; the other three index hasEngine from 0 to 2.
        /// </summary>
        None = -1,
        Normal,
        Pulse,
        Cruise
    }
    public BoostType boostType;

    public float forwardThrustPower;
    public float backwardThrustPower;
    public float sideThrustPower;
    public float torquePower;

    public float topSpeed;
    public float topTorque;
    public float topReverse;
    public float topCruise;
    public float topSide;

    public float currentThrust;
    public float currentSideThrust;

    public float boostTopSpeed;
    public float boostThrustPower;
    public float boostSideThrustPower;
    public float boostTorquePower;

    public bool cruise;

    /// <summary>
    /// Boost scales linearly, for example torquePower 10, boost 2 and boostTorquePower 5 give 20.
    /// </summary>
    public float TorquePower { get { return torquePower + (boost * boostTorquePower); } }
    public float TopSpeed
    {
        get
        {
            // Cruise replaces the top speed entirely, and boost is ignored.
            if (cruise) return topCruise;
            return topSpeed + (boost * boostTopSpeed);
        }
    }

    public EngineFxBase FX;

    public int boost;

    PID pidForward = new PID(100f, 2, 2, 0.01f);
    PID pidSide = new PID(100f, 2, 2, 0.01f);

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);

        FX = transform.GetComponent<EngineFxBase>();
    }

    public float CalculateForwardThrust(Vector3 velocity, float wantedVelocity, bool cruiseMode)
    {
        // Stored here so TopSpeed, used below, reflects the requested mode.
        cruise = cruiseMode;

        // Speeding up, or an engine with no backward power, uses the boosted forward power as the
        // PID limit. Otherwise the absolute value of backward power minus the boost bonus is used.
        if (wantedVelocity > 0 || backwardThrustPower == 0)
            pidForward.maxForce = forwardThrustPower + (boost * boostThrustPower);
        else
        {
            pidForward.maxForce = Mathf.Abs(backwardThrustPower - (boost * boostThrustPower));
        }

        float max = forwardThrustPower + (boost * boostThrustPower);
        float min = backwardThrustPower - (boost * boostThrustPower);

        // While moving backward but not yet as fast as wanted, positive thrust is blocked. The
        // forward case below blocks negative thrust, so a ship under its target speed is never
        // braked.
        if (wantedVelocity < 0 && velocity.z < 0 && velocity.z >= wantedVelocity)
        {
            max = 0;
        }

        if (wantedVelocity > 0 && velocity.z > 0 && velocity.z <= wantedVelocity)
        {
            min = 0;
        }

        // The target is scaled by thrustMod and clamped, for example wanted 50 with thrustMod 1
        // and TopSpeed 30 gives 30.
        float forwardThrust = pidForward.calcPID(velocity.z, Mathf.Clamp(wantedVelocity * ((Ship)parentShip).thrustMod, topReverse * ((Ship)parentShip).thrustMod, TopSpeed * ((Ship)parentShip).thrustMod));

        return (Mathf.Clamp(forwardThrust, min, max));
    }

    public float CalculateSideThrust(Vector3 velocity, float wantedVelocity)
    {
        float sideThrust = sideThrustPower + (boost * boostSideThrustPower);

        // Ships other than the player's get three times the side thrust.
        if(!parentShip.shipHealth.isPlayerShip)
        {
            sideThrust *= 3;
        }

        pidSide.maxForce = sideThrust;

        float max = sideThrust;
        float min = -sideThrust;

        if (wantedVelocity < 0 && velocity.x < 0 && velocity.x >= wantedVelocity)
        {
            max = 0;
        }

        if (wantedVelocity > 0 && velocity.x > 0 && velocity.x <= wantedVelocity)
        {
            min = 0;
        }

        // The side target is clamped symmetrically to plus or minus topSide, scaled by thrustMod.
        float movementSideThrust = pidSide.calcPID(velocity.x, Mathf.Clamp(wantedVelocity * ((Ship)parentShip).thrustMod, -topSide * ((Ship)parentShip).thrustMod, topSide * ((Ship)parentShip).thrustMod));

        return (Mathf.Clamp(movementSideThrust, min, max));
    }

    public void UpdateEngine()
    {
        // Effects update only while the ship is visible.
        if (FX != null && ((Ship)parentShip).Visible)
        {
            FX.FXUpdate();
        }

        // The current thrust values are cleared after each update.
        currentThrust = 0;
        currentSideThrust = 0;
    }

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);

        if(boostType != BoostType.None)
        {
            parentShip.hasEngine[(int)boostType]++;
        }
    }

    public override void DestroyObject(ref ShipGrid shipGrid,bool updateWalls, bool givePart)
    {
        base.DestroyObject(ref shipGrid, updateWalls, givePart);

        if(boostType != BoostType.None)
        {
            ((Ship)parentShip).hasEngine[(int)boostType]--;
        }
    }

    public override void Trigger(InputObject input)
    {
        if (input.playerUIManager.currentUI != PlayerUIManager.ActiveUI.Engine)
        {
            input.character.SwitchToItem(-1);
            input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.Engine);
            input.playerUIManager.engineUI.OpenUI((Ship)parentShip);
        }
        else
        {
            input.SwitchToCharacter();
        }


    }
}
