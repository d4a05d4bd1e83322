/*
 * Data used by the sensors. Hazard pairs a threat with its measured distance, and Target holds the
 * fields shared by every contact. ShipTarget adds the ship or scene-object reference, a hail
 * callback, and waypoint and map settings. SetTarget copies the identity and faction of a ship or
 * scene object into a reusable entry.
 */
using UnityEngine;

[System.Serializable]
public class Hazard
{
    public Threat hazard;
    public float distance;
}

[System.Serializable]
public class Target
{
    /// <summary>
    /// Stays -1 until a constructor or SetTarget assigns an ID, and sensors match entries by this
    /// value.
    /// </summary>
    public int persistentID = -1;
    public Vector3 position;
    public Sprite icon;
    public FactionInstance faction;
    public string name;
    public float distance;
    public float spottedOn;
    public float threat;
    public bool targetable;
    /// <summary>
    /// False marks the entry as a free slot that a sensor may reuse.
    /// </summary>
    public bool inUse;
}

[System.Serializable]
public class ShipTarget : Target
{
    public IconType iconType;
    public ShipBasic ship;
    public SceneObjectData spaceObject;
    public ShipDialogUI.OnHailDelegate onHail;
    public bool canBeHailed;
    //Waypoint
    public bool isWaypoint;
    //Map Render Stuff
    public bool showOnMap;
    public float avoidRadius;
    public Color color = Color.white;

    [System.Serializable]
    public enum IconType
    {
        Custom,
        Ship,
        Interst
    }

    public ShipTarget()
    {

    }

    /// <summary>
    /// Creates a marker with a random ID from RandomID, the player faction and the Interst icon
    /// type.
    /// </summary>
    public ShipTarget(string newName, Vector3 pos, bool isWaypoint)
    {
        inUse = true;
        position = pos;
        name = newName;
        targetable = true;
        persistentID = RandomID.GetRandomID();
        iconType = IconType.Interst;
        faction = new FactionInstance("Player");
        this.isWaypoint = isWaypoint;

    }

    /// <summary>
    /// Same as the constructor above, but the ID is supplied by the caller, so the marker can be
    /// found or removed by that ID.
    /// </summary>
    public ShipTarget(string newName, Vector3 pos, int ID, bool isWaypoint, Color col, bool showOnMap)
    {
        inUse = true;
        this.showOnMap = showOnMap;
        color = col;
        position = pos;
        name = newName;
        targetable = true;
        persistentID = ID;
        iconType = IconType.Interst;
        faction = new FactionInstance("Player");
        this.isWaypoint = isWaypoint;

    }

    public void OnHail()
    {
        if (onHail != null)
        {
            onHail();
        }
    }

    public void SetTarget(ShipBasic newShip)
    {
        persistentID = newShip.persistentID;
        ship = newShip;
        iconType = IconType.Ship;
        faction = newShip.faction;
        // Three times three times the ship's shipSize.x: a shipSize.x of 10 gives an avoidRadius
        // of 90.
        avoidRadius = ship.shipSize.x * 3 * 3;
        onHail = newShip.OnPlayerHail;
        isWaypoint = false;
    }

    /// <summary>
    /// This overload leaves ship untouched, just as the ship overload leaves spaceObject untouched,
    /// so Sensors clears the other reference before calling either one.
    /// </summary>
    public void SetTarget(SceneObjectData newSpaceObject)
    {
        persistentID = newSpaceObject.persistentID;
        spaceObject = newSpaceObject;
        icon = newSpaceObject.icon;
        iconType = IconType.Custom;
        faction = newSpaceObject.faction;
        onHail = newSpaceObject.OnHail;
        isWaypoint = false;
    }
}
