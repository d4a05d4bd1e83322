/*
 * Holds shared ship state: faction, sensors, health, footprint size, target and hazard lists, and
 * roof visibility. Start assigns a random persistent ID, GetLocalToWorldPos maps ship-relative
 * offsets into world space, and ToggleRoof sets roofActive from a station occlusion state.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShipBase : MonoBehaviour
{
    public int persistentID = 0;
    public FactionInstance faction;
    public Sensors sensor;
    public ShipHealth shipHealth;

    public int shipSizeX = 50;
    public int shipSizeZ = 50;

    public List<ShipTarget> targets = new List<ShipTarget>();
    public List<Hazard> hazards = new List<Hazard>();
    public bool roofActive = false;

    public Vector2 shipSize
    {
        get
        {
            return new Vector2(shipSizeX, shipSizeZ);
        }
    }

    [HideInInspector]
    public Vector3 aimPos;

    protected virtual void Start()
    {
        persistentID = RandomID.GetRandomID();
    }

    /// <summary>
    /// Adds the ship position to the offset, then rotates the result about that position by the
    /// ship's Euler angles.
    /// </summary>
    public Vector3 GetLocalToWorldPos(Vector3 newPos)
    {
        newPos += transform.position;
        newPos = PathFinder.RotatePointAroundPivot(newPos, transform.position, transform.eulerAngles);

        return newPos;
    }

    protected virtual void Update()
    {
    }

    public virtual void ToggleRoof(Station.StationOclusionState state)
    {
        // Any state not listed here leaves roofActive as it was.
        switch (state)
        {
            case Station.StationOclusionState.ShipInside:
            case Station.StationOclusionState.CharacterInside:
                roofActive = false;
                break;
            case Station.StationOclusionState.Outside:
                roofActive = true;
                break;
        }
    }
}
