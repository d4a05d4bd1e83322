/*
 * Base component for ship objects. It swaps hull meshes by biome, toggles ship-layer renderers
 * when culled, assigns ship layers on init, and keeps a data record whose ID and rotation are
 * refreshed on each read. Start gathers the renderers used for placement overlaps, leaving out
 * line and particle renderers. Each destroy path returns the object to the pool when toPool is set
 * and destroys it otherwise. The destroyed flag guards against repeat calls, and the grid overload
 * can also credit the player one part.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class HullTypeMeshes
{
	public List<Mesh> meshes = new List<Mesh>();
}
public class ShipObject : MonoBehaviour
{
	[HideInInspector]
	public List<MeshFilter> Meshes
	{
		get
		{
			// The list is rebuilt from the child mesh filters on every read.
			this.meshes = new List<MeshFilter>(base.GetComponentsInChildren<MeshFilter>());
			if (this.meshes == null)
			{
				this.meshes = new List<MeshFilter>();
			}
			return this.meshes;
		}
	}

	public bool Destroyed
	{
		get
		{
			return this.destroyed;
		}
	}

	public void ChangeHullType(HullBiomeType type)
	{
		// Alpha uses hullTypeMeshes[0] and Beta uses hullTypeMeshes[1], matched to meshFilters by
		// index, so each meshes list needs at least as many entries. Other types change no meshes
		// but still set hullType.
		if (this.hullType != type)
		{
			switch (type)
			{
			case HullBiomeType.Alpha:
				for (int i = 0; i < this.meshFilters.Count; i++)
				{
					this.meshFilters[i].mesh = this.hullTypeMeshes[0].meshes[i];
				}
				break;
			case HullBiomeType.Beta:
				for (int j = 0; j < this.meshFilters.Count; j++)
				{
					this.meshFilters[j].mesh = this.hullTypeMeshes[1].meshes[j];
				}
				break;
			}
			this.hullType = type;
		}
	}

	public virtual void Cull(bool value)
	{

        // Renderers are cached on the first call; only those on layer 20, the layer Init assigns
        // to ship parts, are toggled.
        if (this.meshRenderers == null)
		{
			this.meshRenderers = base.GetComponentsInChildren<MeshRenderer>();
		}
		for (int i = 0; i < this.meshRenderers.Length; i++)
		{
			if (this.meshRenderers[i].gameObject.layer == 20)
			{
				this.meshRenderers[i].enabled = value;
			}
		}
	}

	public virtual void ShipBuilderUpdate()
	{
	}

	public virtual void ResetForPool()
	{
		// Parks the object, inactive, under the shared pool parent at zero local position and
		// rotation.
		base.gameObject.SetActive(false);
		base.gameObject.transform.SetParent(Assets.AssetPoolParant.transform);
		base.gameObject.transform.localPosition = Vector3.zero;
		base.gameObject.transform.localRotation = Quaternion.identity;
		this.inPool = true;
	}

	public virtual EventTreeSystem.ShipObjectData shipObjectData
	{
		get
		{
			this._shipObjectData.ID = this.ID;
			// Rotation is the rounded yaw wrapped into 0..359; 359.6 rounds to 360 and is stored
			// as 0.
			this._shipObjectData.rotiation = Mathf.RoundToInt(base.transform.eulerAngles.y) % 360;
			this._shipObjectData.shipObject = this;
			return this._shipObjectData;
		}
		set
		{
			// The setter takes the given record and points it back at this object.
			this._shipObjectData = value;
			this._shipObjectData.shipObject = this;
		}
	}
	public virtual void Init(bool switchLayer)
	{
		if (switchLayer)
		{
			// Null entries are skipped; ship parts go to layer 20 and hull parts to layer 25.
			for (int i = 0; i < this.SetToShipLayer.Length; i++)
			{
				if (this.SetToShipLayer[i] != null)
				{
					this.SetToShipLayer[i].layer = 20;
				}
			}
			for (int j = 0; j < this.SetToShipHullLayer.Length; j++)
			{
				if (this.SetToShipHullLayer[j] != null)
				{
					this.SetToShipHullLayer[j].layer = 25;
				}
			}
		}
	}

	public virtual void PreConvertInit()
	{
	}

	public virtual void Start()
	{
		this.renderes = new List<Renderer>(base.GetComponentsInChildren<Renderer>());
		// Line and particle renderers are dropped so they are never reported as placement
		// overlaps.
		this.renderes.RemoveAll((Renderer item) => item is LineRenderer);
		this.renderes.RemoveAll((Renderer item) => item is ParticleSystemRenderer);
		if (this.renderes == null)
		{
			this.renderes = new List<Renderer>();
		}
		// The component stays enabled only when enableOnStart is set.
		base.enabled = this.enableOnStart;
		this.triggerCol = base.GetComponent<Collider>();
	}

	public virtual void UpdatePart()
	{
	}

	private void OnDestroy()
	{
		// The record's link back to this object is broken when the object is destroyed.
		this._shipObjectData.shipObject = null;
		this._shipObjectData = null;
	}

	public virtual void Trigger(InputObject input)
	{
	}

	public virtual void DestroyObject()
	{
		if (this.destroyed)
		{
			return;
		}
		// A pooled object has destroyed reset at once, so the same instance can be destroyed again
		// after reuse.
		this.destroyed = true;
		if (this.toPool)
		{
			this.ResetForPool();
			this.destroyed = false;
		}
		else
		{
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public virtual void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		if (this.destroyed)
		{
			return;
		}
		this.destroyed = true;
		if (givePart)
		{
			// The part is credited by ID before the object is pooled or destroyed.
			PlayerData.GivePart(this.ID, 1);
		}
		if (this.toPool)
		{
			this.ResetForPool();
			this.destroyed = false;
		}
		else
		{
            Debug.Log("Destroy! " + this.name + " " + toPool);
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	public virtual void OnRoomStunned() { }

	[SerializeField]
	public int ID = -1;

	[HideInInspector]
	public HullBiomeType hullType;

	[HideInInspector]
	public int meshCount;

	[HideInInspector]
	public List<MeshFilter> meshFilters = new List<MeshFilter>();

	public Sprite previewImage;

	public bool needsRotateFlip;

	public bool toPool;

	public List<HullTypeMeshes> hullTypeMeshes = new List<HullTypeMeshes>();

	public List<Renderer> roofs = new List<Renderer>();

    private MeshRenderer[] meshRenderers;

    [HideInInspector]
	public List<MeshFilter> meshes = new List<MeshFilter>();

	protected bool destroyed;

	[XmlIgnore]
	public List<Renderer> renderes;

	[XmlIgnore]
	[HideInInspector]
	public Room.shipObjectType type;

    public bool inPool = true;

    public UnityEngine.GameObject[] SetToShipLayer;

	public UnityEngine.GameObject[] SetToShipHullLayer;

    public Vector2 size = new Vector2(1f, 1f);

    [HideInInspector]
	public int roomNum;

	[XmlIgnore]
	[HideInInspector]
	public Room parentRoom;

	public bool enableOnStart;

	[HideInInspector]
	public Collider triggerCol;

	/// <summary>
	/// Default empty record; loaded data replaces it through the shipObjectData setter.
	/// </summary>
	[HideInInspector]
	public EventTreeSystem.ShipObjectData _shipObjectData = new EventTreeSystem.ShipObjectData();

}
