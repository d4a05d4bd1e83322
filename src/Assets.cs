/*
 * Holds static registries of ship assets filled elsewhere, plus a pool of reusable ShipObject
 * instances keyed by prefab ID. The Set methods register an ID under a room or hull type and
 * pre-create 100 inactive copies under one shared parent that persists across scenes. The Get
 * methods then hand out a copy whose inPool flag is set, cloning a new one when none is free.
 * Placeable objects are found through a two-step lookup from ID to type and index, and ClearData
 * empties the registries between loads.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Assets
{
    /// <summary>
    /// Creates the parent on first access and marks it DontDestroyOnLoad, so pooled instances
    /// parented to it survive scene changes.
    /// </summary>
    public static GameObject AssetPoolParant
    {
        get
        {
            if(assetPoolParent == null)
            {
                assetPoolParent = new GameObject();
                assetPoolParent.name = "Asset Pool";
                GameObject.DontDestroyOnLoad(assetPoolParent);
            }
            return assetPoolParent;
        }
    }

    private static GameObject assetPoolParent;
    public static List<StringToID> partPaths = new List<StringToID>();
    public static List<StringToID> templatePaths = new List<StringToID>();
    public static Dictionary<string, int> shipObjectNameIds = new Dictionary<string, int>();
    public static Dictionary<ShipPlaceableObjectType, Dictionary<int, ShipObjectPlaceable>> shipPlacebleObjects = new Dictionary<ShipPlaceableObjectType, Dictionary<int, ShipObjectPlaceable>>();
    /// <summary>
    /// Maps an ID to the type and key under which its placeable is stored in shipPlacebleObjects.
    /// </summary>
    public static Dictionary<int, ShipPlacebleObjectsIndex> shipPlacebleObjectsIndex = new Dictionary<int, ShipPlacebleObjectsIndex>();
    public static MultiKeyDictionary<RoomBiomeType, ShipRoomObjectType, List<int>> shipRoomObjects = new MultiKeyDictionary<RoomBiomeType, ShipRoomObjectType, List<int>>();
    public static Dictionary<ShipRoomObjectType, List<int>> shipHullObjects = new Dictionary<ShipRoomObjectType, List<int>>();
    public static Dictionary<int, ShipTemplate> shipTemplates = new Dictionary<int, ShipTemplate>();
    public static Dictionary<MiscPrefabs, GameObject[]> miscPrefabs = new Dictionary<MiscPrefabs, GameObject[]>();
    public static Dictionary<string, GameObject> editorPrefabs = new Dictionary<string, GameObject>();
    /// <summary>
    /// Maps a prefab ID to every instance made for it; element 0 is the one later copies are cloned
    /// from.
    /// </summary>
    public static Dictionary<int, List<ShipObject>> assetPool = new Dictionary<int, List<ShipObject>>();
    public struct ShipPlacebleObjectsIndex
    {
        public ShipPlaceableObjectType type;
        public int index;

        public ShipPlacebleObjectsIndex(ShipPlaceableObjectType type, int index)
        {
            this.type = type;
            this.index = index;
        }
    }
    /// <summary>
    /// Returns null with a log when the ID or its type is unregistered; if the type is known but
    /// the index is not a key of the inner dictionary, the indexer throws instead.
    /// </summary>
    public static ShipObjectPlaceable GetShipObjectPlaceable(int ID)
    {
        if (!shipPlacebleObjectsIndex.ContainsKey(ID))
        {
			Debug.Log(ID + " id not in index list");
            return null;
        }

        if (!shipPlacebleObjects.ContainsKey(shipPlacebleObjectsIndex[ID].type))
        {
			Debug.Log(shipPlacebleObjectsIndex[ID].type + " type not in index list");
			return null;
        }
        return shipPlacebleObjects[shipPlacebleObjectsIndex[ID].type][shipPlacebleObjectsIndex[ID].index];
    }

    //Ship Room Object
    static ShipObject temp;
	/// <summary>
	/// Requires assetPool[id] to exist with at least one entry, as set up by SetShipHullObject;
	/// otherwise the lookup throws. roomType is not used.
	/// </summary>
	public static ShipObject GetShipHullObject(ShipRoomObjectType roomType, int id)
	{
		// Tops the list back up to 100 entries; copies made here are active with inPool false, so
		// the scan below does not hand them out.
		while (assetPool[id].Count < 100)
		{
			temp = (GameObject.Instantiate(assetPool[id][0].gameObject, AssetPoolParant.transform) as GameObject).GetComponent<ShipObject>();
			temp.transform.localPosition = Vector3.zero;
			temp.ResetForPool();
			temp.gameObject.SetActive(true);
			temp.inPool = false;
            temp.toPool = true;
			assetPool[id].Add(temp);
		}

		// Returns the first entry flagged inPool, activating it and clearing the flag so the next
		// call skips it.
		for (int i = 0; i < assetPool[id].Count; i++)
		{
			if (assetPool[id][i].inPool)
			{
				assetPool[id][i].inPool = false;
				assetPool[id][i].gameObject.SetActive(true);
				return assetPool[id][i];
			}
		}

		// No free entry: a new copy is added and returned, so the list can grow past 100.
		temp = (GameObject.Instantiate(assetPool[id][0].gameObject, AssetPoolParant.transform) as GameObject).GetComponent<ShipObject>();
		temp.transform.localPosition = Vector3.zero;
		temp.ResetForPool();
		temp.gameObject.SetActive(true);
		temp.inPool = false;
		temp.toPool = true;
		assetPool[id].Add(temp);
		return temp;
	}

    public static void SetShipHullObject(ShipRoomObjectType roomType, ShipObject prefab)
    {
        // Outside play mode nothing is registered or instantiated.
        if (!Application.isPlaying)
        {
            return;
        }

        int id = prefab.ID;

		// Calling twice with the same prefab adds its ID again and another 100 instances.
		if (shipHullObjects.ContainsKey(roomType))
		{
			shipHullObjects[roomType].Add(id);
		}
		else
		{
			shipHullObjects.Add(roomType, new List<int>() { id });
		}

        // The first instance creates the list for this ID; all start inactive with toPool set.
        for (int i = 0; i < 100; i++)
        {
            temp = GameObject.Instantiate(prefab, AssetPoolParant.transform).GetComponent<ShipObject>();
            temp.transform.localPosition = Vector3.zero;
            temp.gameObject.SetActive(false);
			temp.toPool = true;

			if (assetPool.ContainsKey(id))
			{
				assetPool[id].Add(temp);
			}
			else
			{
				assetPool.Add(id, new List<ShipObject>() { temp }); ;

			}
        }
    }

    /// <summary>
    /// Works exactly as GetShipHullObject; biomeType and roomType play no part in the lookup.
    /// </summary>
    public static ShipObject GetShipRoomObject(RoomBiomeType biomeType, ShipRoomObjectType roomType, int id)
    {
        while (assetPool[id].Count < 100)
        {
			temp = (GameObject.Instantiate(assetPool[id][0].gameObject, AssetPoolParant.transform) as GameObject).GetComponent<ShipObject>();
			temp.transform.localPosition = Vector3.zero;
			temp.ResetForPool();
			temp.gameObject.SetActive(true);
			temp.inPool = false;
            temp.toPool = true;
			assetPool[id].Add(temp);
        }

        for (int i = 0; i < assetPool[id].Count; i++)
        {
            if (assetPool[id][i].inPool)
            {
                assetPool[id][i].inPool = false;
				assetPool[id][i].gameObject.SetActive(true);
				return assetPool[id][i];
            }
        }

		temp = (GameObject.Instantiate(assetPool[id][0].gameObject, AssetPoolParant.transform) as GameObject).GetComponent<ShipObject>();
		temp.transform.localPosition = Vector3.zero;
		temp.ResetForPool();
		temp.gameObject.SetActive(true);
		temp.inPool = false;
		temp.toPool = true;
		assetPool[id].Add(temp);
		return temp;
    }

    public static void SetShipRoomObject(RoomBiomeType biomeType, ShipRoomObjectType roomType, ShipObject prefab)
    {
        if (!Application.isPlaying)
        {
            return;
        }

        int id = prefab.ID;

        // Registers the ID under the biome and room pair, then pre-fills 100 inactive instances as
        // SetShipHullObject does.
        if (shipRoomObjects.ContainsKey(biomeType, roomType))
        {
            shipRoomObjects[biomeType, roomType].Add(id);
        }
        else
        {
            shipRoomObjects.Add(biomeType, roomType, new List<int>() { id });
        }

        for (int i = 0; i < 100; i++)
        {
            temp = GameObject.Instantiate(prefab, AssetPoolParant.transform).GetComponent<ShipObject>();
            temp.gameObject.SetActive(false);
			temp.toPool = true;

			temp.transform.localPosition = Vector3.zero;
            if (assetPool.ContainsKey(id))
            {
                assetPool[id].Add(temp);
            }
            else
            {
				assetPool.Add(id, new List<ShipObject>() { temp }); ;

            }
        }
    }

    /// <summary>
    /// assetPool and the pool parent are left as they are, so pooled instances stay alive and keyed
    /// by ID.
    /// </summary>
    public static void ClearData()
    {
        shipTemplates.Clear();
        partPaths.Clear();
        templatePaths.Clear();
        shipPlacebleObjectsIndex.Clear();
        shipObjectNameIds.Clear();
        editorPrefabs.Clear();
        shipPlacebleObjects.Clear();
        shipRoomObjects.Clear();
        shipHullObjects.Clear();
        miscPrefabs.Clear();
    }
}
