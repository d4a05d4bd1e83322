/*
 * Holds one sector's data as a ScriptableObject: its ids, map position, texts, faction, grid, and
 * lists of scene objects grouped by type. Visibility has a saved value used in the editor and a
 * separate runtime copy used in play mode, so changes during play do not alter the saved value.
 * Reset copies the saved value back into the runtime copy. AddSceneObject files each entry into
 * the list for its type. GetSceneObject first removes null entries from every list, then returns
 * one list or a combined one.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections.Generic;

public class Sector : ScriptableObject
{
    [HideInInspector]
    public int id;
    [HideInInspector]
    public int chalangeRatingFrom;
    [HideInInspector]
    public int chalangeRatingTo;

    public Vector3 position;
    [HideInInspector]
    public Rect iconPos;
    public bool dragging;
    [HideInInspector]
    public LineRenderer lineRender;
    [SerializeField]

    public SectorGrid sectorGrid = new SectorGrid();

    public string sectorName;
    public string discription;
    public string shortDescription;
    public FactionInstance faction;
    [SerializeField]
    private bool visible = true;
    private bool localVisible;
    public Sprite sectorMap;
    [HideInInspector]
    public Color factionColor;

    /// <summary>
    /// Reading Visible outside play mode also copies the saved value into localVisible, so play
    /// mode starts from the saved value.
    /// </summary>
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

    /// <summary>
    /// True while a runtime change has made Visible differ from the saved value. It is also true
    /// before localVisible is first synced, since localVisible starts false.
    /// </summary>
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
    /// Discards any runtime visibility change by copying the saved value into localVisible.
    /// </summary>
    public void Reset()
    {
        localVisible = visible;
    }
    [SerializeField]
    private List<SceneObjectData> sceneObjects = new List<SceneObjectData>();
    [SerializeField]
    private List<SceneObjectData> gates = new List<SceneObjectData>();
    [SerializeField]
    private List<SceneObjectData> stations = new List<SceneObjectData>();
    [SerializeField]
    private List<SceneObjectData> tradeHubs = new List<SceneObjectData>();
    [SerializeField]
    private List<SceneObjectData> transportLane = new List<SceneObjectData>();
    [SerializeField]
    private List<SceneObjectData> waypoints = new List<SceneObjectData>();
    /// <summary>
    /// Cache for GetSceneObject(All). It has no SerializeField, so it is rebuilt after loading.
    /// </summary>
    private List<SceneObjectData> allSceneObjects = new List<SceneObjectData>();
    public List<StringToID> stationNames = new List<StringToID>();
    public List<StringToID> gateNames = new List<StringToID>();
    public List<SceneObjectData> Gates
    {
        get
        {
            return gates;
        }
    }

    /// <summary>
    /// Types other than the six listed here, such as All or AllPathfinder, match no case, so the
    /// value is not stored.
    /// </summary>
    public void AddSceneObject(SceneObject.Types type, SceneObjectData value)
    {
        switch (type)
        {
            case SceneObject.Types.SceneObject:
                sceneObjects.Add(value);
                break;
            case SceneObject.Types.Gates:
                gates.Add(value);
                break;
            case SceneObject.Types.Stations:
                stations.Add(value);
                break;
            case SceneObject.Types.TradeHub:
                tradeHubs.Add(value);
                break;
            case SceneObject.Types.TransportLane:
                transportLane.Add(value);
                break;
            case SceneObject.Types.Waypoint:
                waypoints.Add(value);
                break;
        }
    }
    /// <summary>
    /// Shared buffer for the AllPathfinder result. Each call clears and refills it, so a list
    /// returned by an earlier call changes along with it.
    /// </summary>
    List<SceneObjectData> cList = new List<SceneObjectData>();

    public List<SceneObjectData> GetSceneObject(SceneObject.Types type)
    {
        // Nulls are purged from all six lists on every call, whatever type is requested.
        sceneObjects.RemoveAll(item => item == null);
        gates.RemoveAll(item => item == null);
        stations.RemoveAll(item => item == null);
        waypoints.RemoveAll(item => item == null);
        tradeHubs.RemoveAll(item => item == null);
        transportLane.RemoveAll(item => item == null);

        switch (type)
        {
            case SceneObject.Types.All:
                // The cache is rebuilt only when the count of the lists it joins changes.
                // Waypoints are never included.
                if (allSceneObjects.Count != sceneObjects.Count + gates.Count + stations.Count + tradeHubs.Count + transportLane.Count)
                {
                    // The lists are added in a fixed order. For example, with counts 3, 2, 1, 0
                    // and 4 the cache must hold 10 entries, and any other count triggers this
                    // rebuild.
                    allSceneObjects.Clear();
                    allSceneObjects.AddRange(sceneObjects);
                    allSceneObjects.AddRange(gates);
                    allSceneObjects.AddRange(stations);
                    allSceneObjects.AddRange(tradeHubs);
                    allSceneObjects.AddRange(transportLane);
                }
                // The cache itself is returned, so a caller that edits it changes what the next
                // All call returns.
                return allSceneObjects;
            case SceneObject.Types.AllPathfinder:
                // Transport lanes come first in the result, followed by waypoints.
                cList.Clear();
                cList.AddRange(transportLane);
                cList.AddRange(waypoints);
                return cList;
            case SceneObject.Types.SceneObject:
                // The backing lists are returned directly, so adding to them bypasses
                // AddSceneObject.
                return sceneObjects;
            case SceneObject.Types.Gates:
                return gates;
            case SceneObject.Types.Stations:
                return stations;
            case SceneObject.Types.TradeHub:
                return tradeHubs;
            case SceneObject.Types.TransportLane:
                return transportLane;
            case SceneObject.Types.Waypoint:
                return waypoints;
        }
        // Any other type value returns null.
        return null;
    }
}
