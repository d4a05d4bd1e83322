/*
 * Shows and hides parts of a station by grouping GameObjects into five occlusion sets. Each set's
 * renderers, lights, particles, doors, NPC updates, animators and audio sources are switched
 * together. Start reads the root scene object, detaches this object, initialises child
 * ShipObjects, gathers every set's components and then shows the outside view. Each frame, Update
 * measures the player character's distance to a sphere and switches between ShipInside and
 * Outside. Update never enters or leaves CharacterInside; only ToggleRoof calls made elsewhere do.
 * When the object is selected, a gizmo draws a square grid of tiles.
 */
using System.Collections.Generic;
using UnityEngine;

public class Station : ShipBase
{
	public enum StationOclusionState
	{
		Outside,
		CharacterInside,
		ShipInside,
		Bake,
		BakeInside,
		bakeOutside
	}
	/// <summary>
	/// The last state passed to ToggleRoof; Update compares against it so it only toggles when the
	/// state actually changes.
	/// </summary>
	[HideInInspector] public Station.StationOclusionState stationOclusionCurrentState;
	private ShipObject[] stationObjects;
	[HideInInspector] public float cameraAngle;
	/// <summary>
	/// Compared with the character's world position, so this acts as a world-space centre;
	/// shipInsideRadius is the sphere's radius.
	/// </summary>
	public Vector3 shipInsidePos;
	public float shipInsideRadius;

	/// <summary>
	/// Roof objects are shown in the Outside, Bake and bakeOutside states and hidden in all others.
	/// </summary>
	[Header("Occlusion objects")]
	public List<GameObject> roofs = new List<GameObject>();
	public List<GameObject> characterInside = new List<GameObject>();
	public List<GameObject> shipInside = new List<GameObject>();
	public List<GameObject> shipInsideInv = new List<GameObject>();
	public List<GameObject> hull = new List<GameObject>();
	public StationSceneObject rootStation;

	/// <summary>
	/// One gathered set per list above; they stay empty until GetMeshRenderers fills them, so
	/// ToggleRoof has nothing to switch before that.
	/// </summary>
	private Station.CullComponents characterInsideComponents = new Station.CullComponents();
	private Station.CullComponents shipInsideComponents = new Station.CullComponents();
	private Station.CullComponents shipInsideInvComponents = new Station.CullComponents();
	private Station.CullComponents roofComponents = new Station.CullComponents();
	private Station.CullComponents hullComponents = new Station.CullComponents();
	/// <summary>
	/// Only used by the selection gizmo: a size by size grid of cubes with edge tileSize, placed at
	/// offset from this object.
	/// </summary>
	public bool showGrid;
	public int tileSize;
	public int size;
	public Vector3 offset;


	protected override void Start()
	{
		base.Start();
		// Must run before SetParent(null), because after detaching, transform.root would be this
		// object rather than the scene root.
		this.rootStation = base.transform.root.gameObject.GetComponent<StationSceneObject>();
		base.transform.SetParent(null);
		this.InitStationObjects();
		this.GetMeshRenderers();
		// Gathering leaves every component disabled, so this call turns the roof and hull back on
		// for the initial outside view.
		this.ToggleRoof(Station.StationOclusionState.Outside);
	}

	public void GetMeshRenderers()
	{
		// Each set's lists are appended to by GetComponents, so clearing first keeps a repeated
		// call from doubling the components.
		this.characterInsideComponents.Clear();
		this.shipInsideComponents.Clear();
		this.shipInsideInvComponents.Clear();
		this.roofComponents.Clear();
		this.hullComponents.Clear();
		// In play mode the root station object, when there is one, joins the character-inside
		// group, so it is hidden until the character enters. Each call adds it again, so repeated
		// calls append it once more to the list.
		if (Application.isPlaying && this.rootStation != null)
		{
			this.characterInside.Add(this.rootStation.gameObject);
		}
		this.characterInsideComponents.GetComponents(this.characterInside);
		this.shipInsideComponents.GetComponents(this.shipInside);
		this.shipInsideInvComponents.GetComponents(this.shipInsideInv);
		this.roofComponents.GetComponents(this.roofs);
		this.hullComponents.GetComponents(this.hull);
	}

	private void InitStationObjects()
	{
		// The parameterless overload returns only ShipObjects on active objects.
		this.stationObjects = base.transform.GetComponentsInChildren<ShipObject>();
		for (int i = 0; i < stationObjects.Length; i++)
		{
			this.stationObjects[i].Init(false);
		}
	}

	/// <summary>
	/// Records the state, then sets each of the five sets on or off. For example, ShipInside shows
	/// shipInside, shipInsideInv and hull and hides roofs and characterInside. The three Bake
	/// states leave roofActive unchanged.
	/// </summary>
	public override void ToggleRoof(Station.StationOclusionState state)
	{
		stationOclusionCurrentState = state;
		switch (state)
		{
		case Station.StationOclusionState.Outside:
			this.characterInsideComponents.Toggle(false);
			this.shipInsideComponents.Toggle(false);
			this.shipInsideInvComponents.Toggle(false);
			this.roofComponents.Toggle(true);
			this.hullComponents.Toggle(true);
			this.roofActive = true;
			break;
		case Station.StationOclusionState.ShipInside:
			this.characterInsideComponents.Toggle(false);
			this.shipInsideComponents.Toggle(true);
			this.shipInsideInvComponents.Toggle(true);
			this.roofComponents.Toggle(false);
			this.hullComponents.Toggle(true);
			this.roofActive = true;
			break;
		case Station.StationOclusionState.CharacterInside:
			// Shops on the root station are restocked each time this state is applied, including
			// when it is applied again while already inside.
			if (this.rootStation != null)
			{
				this.rootStation.RestockShops();
			}
			this.characterInsideComponents.Toggle(true);
			this.shipInsideComponents.Toggle(true);
			this.shipInsideInvComponents.Toggle(false);
			this.roofComponents.Toggle(false);
			this.hullComponents.Toggle(true);
			this.roofActive = false;
			break;
		case Station.StationOclusionState.Bake:
			this.characterInsideComponents.Toggle(true);
			this.shipInsideComponents.Toggle(true);
			this.shipInsideInvComponents.Toggle(false);
			this.roofComponents.Toggle(true);
			this.hullComponents.Toggle(true);
			break;
		case Station.StationOclusionState.BakeInside:
			this.characterInsideComponents.Toggle(true);
			this.shipInsideComponents.Toggle(true);
			this.shipInsideInvComponents.Toggle(false);
			this.roofComponents.Toggle(false);
			this.hullComponents.Toggle(false);
			break;
		case Station.StationOclusionState.bakeOutside:
			this.characterInsideComponents.Toggle(false);
			this.shipInsideComponents.Toggle(false);
			this.shipInsideInvComponents.Toggle(false);
			this.roofComponents.Toggle(true);
			this.hullComponents.Toggle(true);
			break;
		}
	}

	protected override void Update()
	{
		// Skipped while no player character exists, and while in CharacterInside, so leaving that
		// state needs a ToggleRoof call from elsewhere.
		if (PlayerData.player != null && PlayerData.player.character != null && this.stationOclusionCurrentState != Station.StationOclusionState.CharacterInside)
		{
			// With radius 10, a character 6 units away gives ShipInside; at 12 units it gives
			// Outside. A Bake state is also replaced by one of these two on the next frame.
			if (Vector3.Distance(PlayerData.player.character.transform.position, this.shipInsidePos) < this.shipInsideRadius)
			{
				if (this.stationOclusionCurrentState != Station.StationOclusionState.ShipInside)
				{
					this.ToggleRoof(Station.StationOclusionState.ShipInside);
				}
			}
			else if (this.stationOclusionCurrentState != Station.StationOclusionState.Outside)
			{
				this.ToggleRoof(Station.StationOclusionState.Outside);
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		if (showGrid)
		{
			for (int x = 0; x < size; x++)
			{
				for (int z = 0; z < size; z++)
				{
					// The cube centres start at position plus offset and step by tileSize along x
					// and z. For example, size 3 and tileSize 4 give nine cubes at steps 0, 4 and
					// 8.
					Vector3 pos = base.transform.position + offset;
					pos.x += x * tileSize;
					pos.z += z * tileSize;
					Gizmos.DrawWireCube(pos, new Vector3(tileSize, tileSize, tileSize));
				}
			}
		}
	}

	/// <summary>
	/// Holds the components found under a group of GameObjects so they can all be enabled or
	/// disabled with a single call.
	/// </summary>
	public class CullComponents
	{
		private List<Renderer> renderes = new List<Renderer>();
		private List<Light> lights = new List<Light>();
		private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
		private List<Door> doors = new List<Door>();
		private List<NPC> npc = new List<NPC>();
		private List<Animator> anims = new List<Animator>();
		private List<AudioSource> audioSources = new List<AudioSource>();

		public void Clear()
		{
			this.renderes.Clear();
			this.lights.Clear();
			this.particleSystems.Clear();
			this.anims.Clear();
			this.npc.Clear();
			this.doors.Clear();
			this.audioSources.Clear();
		}

		/// <summary>
		/// Appends to the existing lists, so Clear should come first. Renderers, lights, particles,
		/// doors, NPCs and animators are found even on inactive children, but audio sources only on
		/// active ones. It then activates each root and disables every gathered component, so
		/// visibility depends on Toggle alone.
		/// </summary>
		public void GetComponents(List<GameObject> gameObjects)
		{
			for (int i = 0; i < gameObjects.Count; i++)
			{
				this.renderes.AddRange(gameObjects[i].GetComponentsInChildren<Renderer>(true));
				this.lights.AddRange(gameObjects[i].GetComponentsInChildren<Light>(true));
				this.particleSystems.AddRange(gameObjects[i].GetComponentsInChildren<ParticleSystem>(true));
				this.doors.AddRange(gameObjects[i].GetComponentsInChildren<Door>(true));
				this.npc.AddRange(gameObjects[i].GetComponentsInChildren<NPC>(true));
				this.anims.AddRange(gameObjects[i].GetComponentsInChildren<Animator>(true));
				this.audioSources.AddRange(gameObjects[i].GetComponentsInChildren<AudioSource>());
				// Activating the roots means later hiding is done only by disabling components,
				// not by deactivating objects.
				gameObjects[i].SetActive(true);
			}
			for (int j = 0; j < this.renderes.Count; j++)
			{
				this.renderes[j].enabled = false;
			}
			for (int k = 0; k < this.lights.Count; k++)
			{
				this.lights[k].enabled = false;
			}
			for (int l = 0; l < this.particleSystems.Count; l++)
			{
				// Gathering pauses particles, while Toggle(false) stops them.
				this.particleSystems[l].Pause();
			}
			for (int m = 0; m < this.doors.Count; m++)
			{
				this.doors[m].enabled = false;
			}
			for (int n = 0; n < this.npc.Count; n++)
			{
				this.npc[n].update = false;
			}
			for (int o = 0; o < this.anims.Count; o++)
			{
				this.anims[o].enabled = false;
			}
			for (int p = 0; p < this.audioSources.Count; p++)
			{
				this.audioSources[p].enabled = false;
			}
		}

		/// <summary>
		/// Sets every gathered component to the same value. Particle systems play or stop together
		/// with their children, because of the true argument.
		/// </summary>
		public void Toggle(bool value)
		{
			for (int i = 0; i < this.renderes.Count; i++)
			{
				this.renderes[i].enabled = value;
			}
			for (int j = 0; j < this.lights.Count; j++)
			{
				this.lights[j].enabled = value;
			}
			for (int k = 0; k < this.particleSystems.Count; k++)
			{
				if (value)
				{
					this.particleSystems[k].Play(true);
				}
				else
				{
					this.particleSystems[k].Stop(true);
				}
			}
			for (int l = 0; l < this.doors.Count; l++)
			{
				this.doors[l].enabled = value;
			}
			for (int m = 0; m < this.npc.Count; m++)
			{
				this.npc[m].update = value;
			}
			for (int n = 0; n < this.anims.Count; n++)
			{
				this.anims[n].enabled = value;
			}
			for (int o = 0; o < this.audioSources.Count; o++)
			{
				this.audioSources[o].enabled = value;
			}
		}
	}
}
