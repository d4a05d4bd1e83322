/*
 * ScriptableObject holding the authored data of one scene object: identity, type, station details,
 * NPC lists, faction, gate and lane links, shipyard and map placement, the hail event tree and
 * dock lanes. Gate state and visibility are kept twice, as serialized fields used outside play
 * mode and local copies used while playing, so setting them during play leaves the serialized
 * values untouched. The Changed properties compare the two copies and Reset copies the serialized
 * values back. GetDockLane picks the lane whose first entrance is nearest a position and returns
 * its points as waypoints.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SceneObjectData : ScriptableObject {
	
	public string objectName = string.Empty;
	public SceneObject.Types type;
	public bool showInSensors;			
	public int persistentID;
	public Sprite icon;
    public Vector3 position;
	
    public bool canBeHailed;
    //conversations
    public List<NPCScriptableObject> NPCsData = new List<NPCScriptableObject>();
    //shops
    public List<NPCShopScriptableObject> NPCShops = new List<NPCShopScriptableObject>();
    public List<NPCPartShopScriptableObject> NPCPartShops = new List<NPCPartShopScriptableObject>();
    public List<JobBoardDataObject> jobBoards = new List<JobBoardDataObject>();
    public int starID;
    public string stationName;
    public string stationDescription;
    public FactionInstance faction;
    public bool targetable;    
    public int destinationStarId;
	public int laneId;	
	public bool hasShipyard;
	public Vector2 shipYardPos;
	[SerializeField]private GateControll.GateState gateState;
	private GateControll.GateState localGateState;
	[SerializeField]private bool visible;
	private bool localVisible;
	[HideInInspector]public bool RepairStation;	
	public Vector2 stationMapOffset;
	public float mapRot;
    public EventTreeSystem.EventTree eventTree;
    public Sprite stationMap;
	public List<int> pathNeighbors = new List<int>();	
	public List<DockLane> dockLanes = new List<DockLane>();
	
    public GateControll.GateState GateState
    {
        get
        {
            // In play mode the local copy is returned; it matches the serialized value only if
            // Reset ran or the getter was read outside play mode, otherwise it is the type's
            // default.
            if (Application.isPlaying)
            {
                return localGateState;
            }
            else
            {
                // Reading outside play mode also syncs the local copy.
                localGateState = gateState;
                return gateState;
            }
        }
        set
        {
            if (Application.isPlaying)
            {
                localGateState = value;
            }
            else
            {
                gateState = value;
            }
        }
    }

    /// <summary>
    /// True when the play-time gate state differs from the serialized one, such as after a change
    /// during play; false after Reset.
    /// </summary>
    public bool gateStateChanged
    {
        get
        {
            if (gateState != localGateState)
            {
                return true;
            }

            return false;

        }

    }

    public bool Visible
    {
        get
        {
            if (Application.isPlaying)
            {
                return localVisible;
            }
            else
            {
                localVisible = visible;
                return visible;
            }
        }
        set
        {
            if (Application.isPlaying)
            {
                localVisible = value;
            }
            else
            {
                visible = value;
            }
        }
    }

    public bool visibleChanged
    {
        get
        {
            if (visible != localVisible)
            {
                return true;
            }

            return false;

        }

    }

    /// <summary>
    /// Copies serialized values into the play-time copies, which makes both Changed properties
    /// false.
    /// </summary>
    public void Reset()
    {
        localVisible = visible;
        localGateState = gateState;
    }
	
	//used for dockLanes
	public List<LocalSystemPathfinder.Waypoint> GetDockLane(Vector3 pos)
	{		
		// distance and index are fields, so distance is reset on each call; index is overwritten
		// because the first lane's distance is below float.MaxValue. Each lane needs at least one
		// entrance point.
		distance = float.MaxValue;
		// With no lanes, an empty path is returned.
		if(dockLanes.Count == 0)
		{
			return new List<LocalSystemPathfinder.Waypoint>();
		}
		for(int i = 0; i < dockLanes.Count; i++)
		{
			// Lanes are compared by their first entrance point only; on a tie the earlier lane
			// wins because the comparison is strict.
			if(Vector3.Distance(dockLanes[i].laneEntrance[0],pos) < distance)
			{
				distance = Vector3.Distance(dockLanes[i].laneEntrance[0],pos);
				index = i;
			}			
		}
		
		// The path lists all entrance points and then all exit points in order, each tagged as a
		// TradeHub waypoint.
		List<LocalSystemPathfinder.Waypoint> lane = new List<LocalSystemPathfinder.Waypoint>();
		for(int i = 0; i < dockLanes[index].laneEntrance.Count; i++)
		{
			lane.Add(new LocalSystemPathfinder.Waypoint(dockLanes[index].laneEntrance[i], SceneObject.Types.TradeHub));
		}
		for(int i = 0; i < dockLanes[index].laneExit.Count; i++)
		{
			lane.Add(new LocalSystemPathfinder.Waypoint(dockLanes[index].laneExit[i], SceneObject.Types.TradeHub));
		}
		
		return lane;
	}	

	[System.Serializable]
	public class DockLane
	{
		public List<Vector3> laneEntrance = new List<Vector3>();
		public List<Vector3> laneExit = new List<Vector3>();
	}

	private float distance;
	private int index;

	public void OnHail()
	{
        // Repair stations open the repair UI for the current repair bay's player ship; others
        // start the hail tree at its first part, so eventTree needs at least one part.
        if(RepairStation)
        {
            PlayerUIManager.playerUIManager.repairUI.currentShip = RepairBay.currentRepairBay.playerShip;
			PlayerUIManager.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.Repair);
        }
        else
        {
            eventTree.eventTreeParts[0].InitPart();            
        }
	}		
}
