/*
 * Holds universe-wide data as a ScriptableObject: spawn and dev flags, the list of sectors, and
 * gate pairs keyed by lane id. TradeHubs gathers the trade hubs of visible sectors the first time
 * it is read, and GetGatesFromLaneID looks up a gate pair by its lane id.
 */
using System.Collections.Generic;
using UnityEngine;

public class UniverseData : ScriptableObject {

    [HideInInspector]
    public bool spawnPatrollShips;
    [HideInInspector]
    public bool spawnTradeShips;
    [HideInInspector]
    public bool spawnEncounters;
    [HideInInspector]
    public bool devMode;
    [SerializeField]
    public List<Sector> sectors = new List<Sector>();
    [SerializeField]
    public List<Gates> gates = new List<Gates>();

    public List<SceneObjectData> tradeHubs = new List<SceneObjectData>();

    public List<SceneObjectData> TradeHubs
    {
        get
        {
            // The list is filled only while it is empty, so it reflects sector visibility at that
            // first read. If no visible sector has a trade hub, it is gathered again on every
            // read.
            if (tradeHubs.Count == 0)
            {
                for (int i = 0; i < sectors.Count; i++)
                {
                    if (sectors[i].Visible)
                    {
                        tradeHubs.AddRange(sectors[i].GetSceneObject(SceneObject.Types.TradeHub));
                    }

                }
                Debug.Log(tradeHubs.Count);
            }
            return tradeHubs;
        }

    }

    public void OnEnable()
    {
        // Clears all hide flags whenever the asset is enabled.
        hideFlags = HideFlags.None;
    }

    [System.Serializable]
    public class Gates
    {
        public SceneObjectData gate1;
        public SceneObjectData gate2;
        public int laneId;
        public Gates (SceneObjectData a, SceneObjectData b, int id)
        {
            gate1 = a;
            gate2 = b;
            laneId = id;
        }
    }

    public Gates GetGatesFromLaneID (int id)
    {
        // Linear search that returns the first pair with a matching lane id. A missing id logs an
        // error and returns null.
        for (int i = 0; i < gates.Count; i++)
        {
            if (gates[i].laneId == id)
            {
                return gates[i];
            }
        }
        Debug.LogError("Can't find gatelane withe ID " + id);
        return null;
    }
}
