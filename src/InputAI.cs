/*
 * Drives a ship or character through a swappable AiBehavior object and keeps a list of path
 * waypoints. Each instance adds itself to FleetManager.instance.ais when constructed, so that
 * manager must exist first. Start installs an IdleBehavior, Update and LateUpdate forward to
 * whatever behavior is current, and UpdateCurrentBehavior moves to combat piloting. The SwitchTo
 * methods move the input link between a ship and a character.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class InputAI : InputObject
{
    public AiState aiState;
    public AiBehavior currentBehavior;
    public Fleet.FleetShipData fleetData;
    public int currentWaypoint;

    [Header("Path")]
    public List<Vector2> path = new List<Vector2>();
    public bool canMove = true;
    public float nextWaypointDistance = 0.6f;

    public InputAI()
    {
        FleetManager.instance.ais.Add(this);
    }

    public override void Start()
    {
        Debug.Log("test");
        // The AI starts idle, and ChooseBehavior later replaces this with a PilotBehavior.
        currentBehavior = new IdleBehavior(this);
    }

    public override void Update()
    {
        if (currentBehavior != null)
            currentBehavior.UpdateTarget();
    }

    public void UpdateCurrentBehavior()
    {
        // Forces Combat mode, makes sure a PilotBehavior is installed, then advances its state.
        // ship must be set, because ChooseBehavior reads ship.shipGrid.
        currentMode = ShipMode.Combat;
        ChooseBehavior();
        currentBehavior.UpdateState();
    }

    public override void FixedUpdate()
    {

    }

    public override void LateUpdate()
    {
        if (currentBehavior != null)
            currentBehavior.LateUpdateState();
    }


    public override void SwitchTo(Ship newShip)
    {
        ship = newShip;
        ship.input = this;
        // The AI takes over the ship, so the character loses its input link while the character
        // reference itself is kept.
        character.CharacterInput = null;
    }

    public override void SwitchTo(ShipObjectPlaceable newShipObject)
    {

    }

    public override void SwitchToCharacter()
    {
        // Reattaches to the character already stored, without releasing any ship.
        character.CharacterInput = this;
    }

    public override void SwitchToCharacter(Character newCharacter)
    {
        character = newCharacter;
        // Releases the ship in both directions so it no longer points back at this input.
        if (ship != null)
        {
            ship.input = null;
            ship = null;
        }
    }

    public void ChooseBehavior()
    {
        // Compares exact runtime types, so a subclass of PilotBehavior is still replaced. An
        // existing PilotBehavior is kept and not restarted.
        if(currentBehavior == null || currentBehavior.GetType() != typeof(PilotBehavior))
        {
            SwitchBehavior(new PilotBehavior(this, ship.shipGrid.pilotType));
        }
    }

    public void SwitchBehavior(AiBehavior newBehavior)
    {
        // The outgoing behavior gets EndBehavior before its reference is dropped.
        if (currentBehavior != null) currentBehavior.EndBehavior();
        currentBehavior = newBehavior;
    }

    //=========================================================
    #region PathFinding

    public void ResetCurrentTask()
    {
        path.Clear();
    }

    public void SetDestination(Vector2 targetPos, bool clearPath)
    {
        // With clearPath false, the point is appended after the existing waypoints and
        // currentWaypoint is left unchanged.
        if (clearPath)
        {
            currentWaypoint = 0;
            path.Clear();
        }
        
        // Shifts the target by the rounded result of shipSize times 1.5, then by -1 on each axis.
        // For a shipSize of (4, 6), the offset before rounding is (6, 9).
        targetPos += PathFinder.roundV2(character.currentShip.shipSize * 3f / 2f);
        targetPos.x--;
        targetPos.y--;
        path.Add(targetPos);
    }

    public void SetPath(Vector3 targetPos)
    {
        // Resets progress to the first waypoint and empties the path.
        currentWaypoint = 0;

        if (path.Count > 0)
            path.Clear();
    }

    public Vector3 GetLocalPathPos(int index)
    {
        // An empty path yields Vector3.zero. Otherwise the stored point is converted by
        // PathFinder.pathToShipPos for the character's current ship, and index must be inside the
        // list.
        if (path.Count == 0) return Vector3.zero;

            return PathFinder.pathToShipPos(path[index], character.currentShip);
    }

    #endregion

}
