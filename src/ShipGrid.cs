/*
 * Keeps a ship's tile grid, its rooms and its saved module records, and rebuilds scene objects
 * from them. Tiles sit in a 2D array. Unity serialization uses a flat copy plus a first-dimension
 * length, and XML uses a jagged copy through serializedTiles. CreateTileObject looks rooms up by
 * the tiles' 1-based room numbers, so rooms must already be filled, as ReloadTiles does, before
 * ReloadShipObjects recreates modules. CombineShip then merges room meshes, builds hull and shield
 * colliders and clears the tiles. The coroutines share one static stopwatch so they can yield once
 * a frame's time budget is used up.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using System.Diagnostics;



/// <summary>
/// Implements ISerializationCallbackReceiver so Unity calls OnBeforeSerialize and
/// OnAfterDeserialize around its own serialization. XmlSerializer skips the XmlIgnore fields and
/// reads and writes the public serializedTiles property instead.
/// </summary>
[Serializable]
public class ShipGrid : ISerializationCallbackReceiver
{   
	public string saveName;
	public int templateID;
	/// <summary>
	/// Parent ship script
	/// </summary>
	[XmlIgnore]
	public Ship parentShip;


	/// <summary>
	/// 2D tile array, Jagged arrays not supported
	/// </summary>
	[XmlIgnore]
	public Tile[,] tiles = new Tile[1, 1];
	/// <summary>
	/// ship room list
	/// </summary>
	[HideInInspector]
	public List<Room> rooms = new List<Room>();

	/// <summary>
	/// ship tiles outside rooms, need for combine
	/// </summary>
	[XmlIgnore]
	public Room outerHull = new Room();

	/// <summary>
	/// Passed to every tile by UpdateHullType and to each new module by ChangeHullType in
	/// CreateTileObject.
	/// </summary>
	public HullBiomeType hullBiomeType;


	/// <summary>
	/// Flattened tiles for OnBeforeSerialize and OnAfterDeserialize,
	/// needed because multi dimentional arrays(Tile[,]) are not serializable
	/// </summary>
	[HideInInspector] [SerializeField] Tile[] m_FlattendMapLayout;
	/// <summary>
	/// Flatten array nead setting in OnBeforeSerialize to restore array in OnAfterDeserealize
	/// </summary>
	[SerializeField] [HideInInspector] int m_FlattendMapLayoutRows;

	/// <summary>
	/// List of Ship objects(modules), saved in ship
	/// </summary>
	public List<EventTreeSystem.ShipObjectData> shipObjects = new List<EventTreeSystem.ShipObjectData>();

	public PilotBehavior.PilotType pilotType;

	/// <summary>
	/// Groups of weapons in ship
	/// </summary>
	[XmlIgnore]
	public List<WeaponGroup> weaponGroups = new List<WeaponGroup>();
	/// <summary>
	/// empry constructor for serialization
	/// </summary>
	public ShipGrid()
	{

	}
	/// <summary>
	/// Every cell starts null and must be filled, for example through ModifyTile, before any method
	/// that dereferences tiles[x, y] runs, such as GetShipMass, CleanForReUse or ReloadTiles.
	/// </summary>
	public ShipGrid(int sizeX, int sizeY, Ship ship)
	{
		tiles = new Tile[sizeX, sizeY];
		parentShip = ship;
	}

	public int TemplateID {
		get { return templateID; }
		set {templateID = value; }
	}

	/// <summary>
	/// Serialized tiles, Jagged[][] is saveable
	/// </summary>
	public Tile[][] serializedTiles
	{
		get
		{
			// Builds new outer and inner arrays on every read, so edits to the returned arrays
			// don't reach tiles until they are assigned back through the setter.
			return convertToJaggedArray(tiles);
		}
		set
		{
			// Replaces the whole grid. The value needs at least one row, and every row should be
			// as long as row 0, because convertTo2DArray takes the width from row 0.
			tiles = convertTo2DArray(value);
		}
	}

	/// <summary>
	/// Convert Tile[,] to Tile[][]
	/// </summary>
	/// <param name="multiArray"></param>
	/// <returns></returns>
	static T[][] convertToJaggedArray<T>(T[,] multiArray)
	{
		// The first index becomes the outer array, so jagged[x][y] equals multi[x, y]. A 3 by 2
		// grid gives 3 inner arrays of length 2.
		var xCount = multiArray.GetLength(0);
		var yCount = multiArray.GetLength(1);
		T[][] jaggedArray = new T[xCount][];
		for (var x = 0; x < xCount; x++)
		{
			jaggedArray[x] = new T[yCount];
			for (var y = 0; y < yCount; y++)
			{
				jaggedArray[x][y] = multiArray[x, y];
			}
		}
		return jaggedArray;
	}

	/// <summary>
	/// Convert Tile[][] to Tile[,]
	/// </summary>
	/// <param name="multiArray"></param>
	/// <returns></returns>
	static T[,] convertTo2DArray<T>(T[][] multiArray)
	{
		// The second dimension is sized from row 0 only. A shorter later row throws
		// IndexOutOfRangeException, and extra entries in a longer row are dropped.
		var multi2DArray = new T[multiArray.Length, multiArray[0].Length];
		for (var i = 0; i < multiArray.Length; i++)
			for (var j = 0; j < multiArray[0].Length; j++)
				multi2DArray[i, j] = multiArray[i][j];
		return multi2DArray;
	}

	/// <summary>
	/// Before Serialization, take Tile[,] to m_FlattendMapLayout, and get y,x lenght
	/// </summary>
	public void OnBeforeSerialize()
	{
		var sizeX = tiles.GetLength(0);
		var sizeY = tiles.GetLength(1);
		// x varies fastest: flat index i holds tiles[i % sizeX, i / sizeX]. With sizeX 3 and sizeY
		// 2, i = 4 holds tiles[1, 1].
		var length = sizeX * sizeY;
		m_FlattendMapLayout = new Tile[length];
		// Holds the first dimension's length, from which OnAfterDeserialize recovers the second
		// dimension as length / rows.
		m_FlattendMapLayoutRows = sizeX;
		for (var i = 0; i < length; i++)
		{
			m_FlattendMapLayout[i] = tiles[i % sizeX, i / sizeX];
		}
	}
	/// <summary>
	/// After deserialize take it back
	/// </summary>
	public void OnAfterDeserialize()
	{
		// Without serialized data, the grid already in tiles is kept as it is.
		if (m_FlattendMapLayout == null)
		{
			return;
		}
		var length = m_FlattendMapLayout.Length;
		var rows = m_FlattendMapLayoutRows;
		// Reverses OnBeforeSerialize: 6 entries with rows 3 give cols 2, and entry 4 goes back to
		// [1, 1]. A rows value of 0 throws DivideByZeroException.
		var cols = length / rows;
		tiles = new Tile[rows, cols];

		for (var i = 0; i < length; i++)
		{
			tiles[i % rows, i / rows] = m_FlattendMapLayout[i];
		}
	}

	/// <summary>
	/// Add weapon to the group with its part group name, or to a new group
	/// </summary>
	/// <param name="weapon"></param>
	/// <returns></returns>
	public int AddWeaponGroup(WeaponObject weapon)
	{
		// Returns a 1-based group number. i counts the groups checked so far, so a match in the
		// first group returns 1. With no match among 2 groups, a new group is appended and 3 is
		// returned.
		int i = 1;
		for (int k = 0; k < weaponGroups.Count; k++)
		{
			// Only the first group whose contains list holds the weapon's partGroupName receives
			// the weapon.
			if (weaponGroups[k].contains.Contains(weapon.partGroupName))
			{
				weaponGroups[k].weapons.Add(weapon);
				return i;
			}
			i++;
		}
		WeaponGroup newGroup = new WeaponGroup(weapon);
		weaponGroups.Add(newGroup);
		return i;
	}

	/// <summary>
	/// Clear modules, tiles data need for next combine
	/// </summary>
	public void CleanForReUse()
	{
		// The lists are replaced rather than cleared, so code still holding the old lists keeps
		// their contents.
		rooms = new List<Room>();
		outerHull = new Room();
		weaponGroups = new List<WeaponGroup>();
		for (int i = 0; i < shipObjects.Count; i++)
		{
			// The records stay in shipObjects with their saved data. Only the link to the spawned
			// object is dropped, so ReloadShipObjects can spawn them again.
			shipObjects[i].shipObject = null;
		}
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int y = 0; y < tiles.GetLength(1); y++)
			{
				// Resets per-tile build data while keeping the Tile objects and the fields not
				// touched here, such as roomNumber.
				tiles[x, y].tileWallsData = new TileWallsData();
				tiles[x, y].tileWallsDatas = new List<TileWallsData>();
				for (int k = 0; k < tiles[x, y].Walls.Length; k++)
					tiles[x, y].Walls[k] = null;
				tiles[x, y].floor = null;
				tiles[x, y].roof = null;
				tiles[x, y].ShipObjects.Clear();
			}
		}
	}

	/// <summary>
	/// Clean empty rooms, and re-index tile tile index in rooms
	/// </summary>
	public void CleanRoomsIndex()
	{
		// Empty rooms are removed first so the 1-based numbers stay contiguous. With rooms A,
		// (empty) and C, A gets 1 and C gets 2. Number 0 is reserved for tiles outside any room.
		rooms.RemoveAll(item => item.tiles.Count < 1 );
		for (int k = 0; k < rooms.Count; k++)
		{
			rooms[k].ReIndexTiles(k + 1);
		}
	}

	public void SplitSeperateRooms()
	{
	}

	/// <summary>
	/// Change tile room number, add it to new index
	/// </summary>
	/// <param name="index"></param>
	/// <param name="t"></param>
	public void AddTileToRoom(int index, Tile t)
	{
		// index is a 0-based list index, while roomNumber is 1-based with 0 meaning the outer
		// hull, so index -1 targets outerHull. A tile already in the target is left alone. Only
		// list membership changes here: t.roomNumber keeps its old value.
		if (t.roomNumber - 1 != index)
		{
			if (t.roomNumber != 0)
			{
				rooms[t.roomNumber - 1].tiles.Remove(t);
			}
			else
			{
				outerHull.tiles.Remove(t);
			}
			if (index != -1)
			{
				rooms[index].tiles.Add(t);
			}
			else
			{
				outerHull.tiles.Add(t);
			}
		}
	}

	public bool TileIsInBounds(Vector3 value)
	{
		// Only x and z are used, because the grid lies on the XZ plane.
		return TileIsInBounds(value.x, value.z);
	}

	/// <summary>
	/// Ship weight for testing
	/// </summary>
	/// <returns></returns>
	public int GetShipMass()
	{
		// Adds 5 for each footprint cell of a module whose claim is not the zero value, and 10 for
		// each tile with a room number. One module with 2 such cells on a grid with 4 room tiles
		// gives 2*5 + 4*10 = 50.
		int result = 0;
		for (int j = 0; j < shipObjects.Count; j++)
		{
			// Every record's shipObject must be a live ShipObjectPlaceable. A null or another type
			// fails at the cast or at the dereference.
			for (int k = 0; k < ((ShipObjectPlaceable)shipObjects[j].shipObject).replaceWallsData.GetLength(0); k++)
			{
				for (int l = 0; l < ((ShipObjectPlaceable)shipObjects[j].shipObject).replaceWallsData.GetLength(1); l++)
				{
					if (((ShipObjectPlaceable)shipObjects[j].shipObject).replaceWallsData[k, l].claim != 0)
					{
						result += 5;
					}
				}
			}
		}
		for (int i = 0; i < tiles.GetLength(0); i++)
		{
			for (int j = 0; j < tiles.GetLength(1); j++)
			{
				if (tiles[i, j].roomNumber != 0)
				{
					result += 10;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Health of tile depends on ship level
	/// </summary>
	/// <returns></returns>
	public float CalculateShipHPMod()
	{
		// Counts tiles through parentShip.GetStats(true), maps the count to a ship level and reads
		// that level's shipHP modifier, so parentShip must be set.
		int shipTileCount = parentShip.GetStats(true).tiles;
		return GameData.shipClasses.GetStat(GameData.shipClasses.GetShipLevel(shipTileCount), ShipClasses.StatModType.shipHP);
	}

	/// <summary>
	/// Ship health
	/// </summary>
	public void SetShipHealth()
	{
		float shipLevelMod = CalculateShipHPMod();

		// The ship's max HP is zeroed and then summed over the rooms. Rooms of 4 and 6 tiles, with
		// shipTileHp 10, a modifier of 1.5 and shipHullHpMod 0.5, get 60 and 90, and the ship gets
		// 30 + 45 = 75.
		parentShip.shipHealth.maxHP = 0;
		for (int i = 0; i < rooms.Count; i++)
		{
			rooms[i].roomHealth.maxHP = rooms[i].tiles.Count * GameData.shipClasses.shipTileHp * shipLevelMod;
			parentShip.shipHealth.maxHP += rooms[i].roomHealth.maxHP * GameData.shipClasses.shipHullHpMod;
			// Each room's Init runs only after its maxHP is assigned, and the ship's Init runs
			// after all rooms are summed.
			rooms[i].roomHealth.Init();
		}
		parentShip.shipHealth.Init();
	}

	public IEnumerator CombineShip(Transform t,bool disableHull)
	{
		// Clears the per-combine lists so meshes from an earlier combine on this grid don't carry
		// over.
		colliderMeshes.Clear();
		meshes.Clear();
		allMeshFilters.Clear();
		allMeshes.Clear();
		everageTime = 0;
		tempSw.Start();
		sw.Stop();
		sw.Reset();
		// sw is static and shared across all grids. Restarting it here starts this combine's time
		// budget.
		sw.Start();
		for (int i = 0; i < rooms.Count; i++)
		{
			// Each room's mesh combine runs as a nested coroutine and finishes before any hull is
			// collected. CalculateShipHPMod is evaluated again for each room.
			yield return rooms[i].combineMeshes(CalculateShipHPMod());
		}
		for (int i = 0; i < rooms.Count; i++)
		{
			// Time slicing: everageTime is the mean milliseconds per room so far. The coroutine
			// yields a frame when the elapsed time plus one more average would pass
			// maxCalculationTime clamped to 1–100. For example, 12 ms after 3 rooms gives an
			// average of 4, and with a budget of 15, 12 + 4 > 15, so it yields and restarts the
			// stopwatch.
			if (sw.ElapsedMilliseconds > 0.1f && i > 0)
			{
				everageTime = sw.ElapsedMilliseconds / i;
			}
			else
			{
				everageTime = 0;
			}
			if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100))
			{
				sw.Stop();
				sw.Reset();
				sw.Start();
				yield return null;
			}
			// Only rooms whose roomObject has a hull list contribute. Each hull object's
			// MeshFilter becomes a collider source.
			if (rooms[i].roomObject.hull != null)
			{
				for (int j = 0; j < rooms[i].roomObject.hull.Count; j++)
				{
					colliderMeshes.Add(rooms[i].roomObject.hull[j].GetComponent<MeshFilter>());
				}
			}
		}
		// Drops the records whose spawned object is null, which includes modules that
		// CreateTileObject rejected.
		shipObjects.RemoveAll(item=>item.shipObject==null);
		everageTime = 0;
		for (int z = 0; z < colliderMeshes.Count; z++)
		{
			// CreateMesh leaves its result in GenerateConvexHull.completedMesh, so the result is
			// read straight after each call, before another CreateMesh runs. meshes ends up
			// parallel to colliderMeshes.
			yield return GenerateConvexHull.CreateMesh(colliderMeshes[z].sharedMesh.vertices, 1.0f);
			meshes.Add(GenerateConvexHull.completedMesh);
		}
		// Colliders go on a child named Collider at the parent's origin, on layer 21. The child
		// stays inactive while the hull colliders are added.
		cSub = new GameObject();
		cSub.transform.SetParent(t.transform);
		cSub.transform.localPosition = Vector3.zero;
		cSub.transform.name = "Collider";
		cSub.layer = 21;
		cSub.SetActive(false);
		// With disableHull set, no per-hull colliders are made, but the child and the shield
		// collider still are.
		if (!disableHull)
		{
			for (int z = 0; z < colliderMeshes.Count; z++)
			{
				col = cSub.AddComponent<MeshCollider>();
				// Reading MeshFilter.mesh gives that filter its own mesh instance, so each
				// collider uses the instance rather than the shared asset. convex is set one frame
				// after the mesh is assigned.
				col.sharedMesh = colliderMeshes[z].mesh;
				yield return null;
				col.convex = true;
			}
		}
		cSub.SetActive(true);
		allMeshFilters = new List<MeshFilter>();
		allMeshes = new List<Mesh>();
		for (int i = 0; i < rooms.Count; i++)
		{
			if (sw.ElapsedMilliseconds > 0.1f && i > 0)
			{
				everageTime = sw.ElapsedMilliseconds / i;
			}
			else
			{
				everageTime = 0;
			}
			if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100))
			{
				sw.Stop();
				sw.Reset();
				sw.Start();
				yield return null;
			}
			// Collects every MeshFilter under each room's parent and each filter's own mesh, so
			// roomObject.parent must exist for every room.
			filters = rooms[i].roomObject.parent.GetComponentsInChildren<MeshFilter>();
			for (int j = 0; j < filters.Length; j++)
				allMeshes.Add(filters[j].mesh);
			allMeshFilters.AddRange(filters);
		}
		// The convex hulls and their source filters are combined. Only the first combined mesh is
		// used: it is wrapped again in a hull, with 1.2 where the hull pieces used 1.0, and shared
		// by the shield renderer and both shield colliders.
		shieldMeshCombined = MeshCombiner.CombineMesh(meshes, colliderMeshes, false);
		// The shield collider is made and handed to the shield even when nothing was combined. In
		// that case it gets no mesh.
		shieldCol = cSub.AddComponent<MeshCollider>();
		parentShip.shield.physicsShieldCollider = shieldCol;
		if (shieldMeshCombined.Length > 0)
		{
			yield return GenerateConvexHull.CreateMesh(shieldMeshCombined[0].vertices, 1.2f);
			shieldMeshCombined[0] = GenerateConvexHull.completedMesh;
			parentShip.shield.mesh.sharedMesh = shieldMeshCombined[0];
			parentShip.shield.shieldCollider.sharedMesh = shieldMeshCombined[0];
			shieldCol.sharedMesh = shieldMeshCombined[0];
		}
		shieldCol.convex = true;
		int count = 0;
		everageTime = 0;
		// Walks every tile. For a tile that holds modules, all rooms' module objects are
		// reparented under their room's parent, whichever room the tile belongs to. Then the tile
		// is cleared.
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int z = 0; z < tiles.GetLength(1); z++)
			{
				if (tiles[x, z].ShipObjects.Count > 0)
				{
					for (int i = 0; i < rooms.Count; i++)
					{
						for (int j = 0; j < rooms[i].roomShipObjects.Count; j++)
							for (int k = 0; k < rooms[i].roomShipObjects[j].shipObjects.Count; k++)
							{
								if (rooms[i].roomShipObjects[j].shipObjects[k] != null)
								{
									rooms[i].roomShipObjects[j].shipObjects[k].transform.SetParent(rooms[i].roomObject.parent.transform);
								}
							}
					}
				}
				// Same time slicing as above, with count being the number of tiles processed.
				if (sw.ElapsedMilliseconds > 0.1f && count > 0)
				{
					everageTime = sw.ElapsedMilliseconds / count;
				}
				else
				{
					everageTime = 0;
				}
				if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100))
				{
					sw.Stop();
					sw.Reset();
					sw.Start();
					yield return null;
				}
				count++;
				tiles[x, z].ClearTile(true);
			}
		}
	}

	public bool IsOuterTile(int x, int z)
	{
		// A tile is outer when any of its four edge neighbours falls outside the grid. On a 5 by 4
		// grid that is x 0 or 4 and z 0 or 3. Room membership plays no part.
		return
		!TileIsInBounds(new Vector3(x, 0, z + 1)) ||
		!TileIsInBounds(new Vector3(x + 1, 0, z)) ||
		!TileIsInBounds(new Vector3(x, 0, z - 1)) ||
		!TileIsInBounds(new Vector3(x - 1, 0, z));
	}

	public bool TileIsInBounds(float x, float z)
	{
		// The int casts truncate toward zero, so -0.5 becomes 0 and counts as in bounds. Callers
		// in CreateTileObject round with Mathf.Round first.
		if ((int)x >= 0 && (int)x < tiles.GetLength(0) && (int)z >= 0 && (int)z < tiles.GetLength(1))
			return true;
		else
			return false;
	}

	public void ModifyTile(int x, int z, Tile newTile,int sizeX,int sizeZ)
	{
		// Out-of-range cells are ignored without any signal to the caller.
		if (!TileIsInBounds(x, z))
		{
			return;
		}
		// Centres the grid on its origin. With sizeX 5, x runs from 0 - round(2.5) to 4 -
		// round(2.5). Mathf.Round rounds halves to even, so round(2.5) is 2 and the range is -2 to
		// 2, times tileSize.
		newTile.localPos = new Vector3(x - Mathf.Round(sizeX / 2f), 0, z - Mathf.Round(sizeZ / 2f)) * GlobalGrid.tileSize;
		newTile.GridPos = new Vector3(x, 0, z);
		newTile.ParentGrid = this;
		// The new tile joins outerHull whatever its roomNumber. Whatever tile was at this cell
		// before is not removed from any list.
		outerHull.tiles.Add(newTile);
		tiles[x, z] = newTile;
		tiles[x, z].InitTile();
		if (!IsOuterTile(x, z))
		{
			tiles[x, z].UpdateFloor();
		}
	}

	public void ModifyTile(int x, int z, RoomBiomeType biomeType, int roomNum)
	{
		// Out-of-range cells and the border ring are skipped, so no border tile gets a biome or
		// room number through this overload.
		if (!TileIsInBounds(x, z) || IsOuterTile(x,z))
		{
			return;
		}
		tiles[x, z].SetBiomeTiles(biomeType, roomNum);
		tiles[x, z].UpdateFloor();
		tiles[x, z].UpdateRoof();
	}

	/// <summary>
	/// Clean shipObjects and room.shipObject if it is null
	/// </summary>
	public void CleanShipData()
	{
		// Entries are nulled in place during the loop and removed after it, so the indices stay
		// valid while iterating.
		for (int i = 0; i < shipObjects.Count; i++)
		{
			if (shipObjects[i].shipObject == null)
			{
				shipObjects[i] = null;
				continue;
			}
			if (shipObjects[i].shipObject.gameObject == null)
			{
				shipObjects[i] = null;
				continue;
			}
		}
		shipObjects.RemoveAll(item => item == null);
		for (int i = 0; i < rooms.Count; i++)
		{
			for (int k = 0; k < rooms[i].roomShipObjects.Count; k++)
			{
				// Room lists are filtered for null entries only. Records dropped from shipObjects
				// above are not removed from the rooms.
				rooms[i].roomShipObjects[k].shipObjects.RemoveAll(item => item == null);
			}
		}
	}

	/// <summary>
	/// Clear ship
	/// </summary>
	public void ClearShip()
	{
		// Tiles stay in the grid and only have ClearTile(true) run on them. rooms and outerHull
		// are untouched, and shipObjects is replaced by a new empty list.
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int z = 0; z < tiles.GetLength(1); z++)
			{
				tiles[x, z].ClearTile(true);
			}
		}
		shipObjects = new List<EventTreeSystem.ShipObjectData>();
	}

	/// <summary>
	/// Re init ship
	/// </summary>
	public void ReInit()
	{
		// Puts the ship at half the grid size in world units, plus one tile along each axis for
		// which IsEven returns true. Taking tileSize as 3, a 5 by 4 ship where only 4 passes gets
		// x = 2*3 = 6 and z = 2*3 + 3 = 9.
		Vector2 size = new Vector2(parentShip.shipSizeX, parentShip.shipSizeZ);
		Vector3 offset = new Vector3();
		if (parentShip.IsEven((int)size.y))
			offset.z += GlobalGrid.tileSize;
		if (parentShip.IsEven((int)size.x))
			offset.x += GlobalGrid.tileSize;
		parentShip.transform.position = new Vector3((int)size.x / 2 * GlobalGrid.tileSize, 0, (int)size.y / 2 * GlobalGrid.tileSize) + offset;
	}

	public IEnumerator ReloadTiles()
	{
		sw.Stop();
		sw.Reset();
		sw.Start();
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int y = 0; y < tiles.GetLength(1); y++)
			{
				// Every tile's ParentGrid is set in a separate first pass, so when any InitTile
				// runs, all tiles already point to this grid.
				tiles[x, y].ParentGrid = this;
			}
		}
		int i = 0;
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int z = 0; z < tiles.GetLength(1); z++)
			{
				// Same time slicing as CombineShip, with i counting the tiles processed.
				if (sw.ElapsedMilliseconds > 0.1f && i > 0)
				{
					everageTime = sw.ElapsedMilliseconds / i;
				}
				else
				{
					everageTime = 0;
				}
				if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100))
				{
					sw.Stop();
					sw.Reset();
					sw.Start();
					yield return null;
				}

				tiles[x, z].InitTile();
				// Border tiles get walls but no floor or roof.
				if (!IsOuterTile(x, z))
				{
					tiles[x, z].UpdateFloor();
					tiles[x, z].UpdateRoof();
				}
				tiles[x, z].UpdateWalls();
				// Rooms are created on demand up to the tile's 1-based number, so a room-3 tile
				// seen first creates rooms 1, 2 and 3. Tiles go into rooms[number - 1], and
				// numbers of 0 or less go to outerHull. Tiles are appended to whatever the lists
				// already hold.
				if (tiles[x, z].roomNumber > 0)
				{
					while (rooms.Count < tiles[x, z].roomNumber)
						rooms.Add(new Room(tiles[x, z].roomNumber));
					rooms[tiles[x, z].roomNumber - 1].tiles.Add(tiles[x, z]);
				}
				else
				{
					outerHull.tiles.Add(tiles[x, z]);
				}
				i++;
			}
		}
	}

	public IEnumerator ReloadShipObjects(bool takeParts)
	{
		sw.Stop();
		sw.Reset();
		sw.Start();
		// Same time slicing, counting records.
		for (int i = 0; i < shipObjects.Count; i++)
		{
			if (sw.ElapsedMilliseconds > 0.1f && i > 0)
			{
				everageTime = sw.ElapsedMilliseconds / i;
			}
			else
			{
				everageTime = 0;
			}
			if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1, 100))
			{
				sw.Stop();
				sw.Reset();
				sw.Start();
				yield return null;
			}
			// An entry is dropped when its ID has no index entry. For an ID of 0 that has one, the
			// tile's object list is cleared, or a notice is shown when parts are taken.
			if (shipObjects[i].ID == 0 || !Assets.shipPlacebleObjectsIndex.ContainsKey(shipObjects[i].ID))
			{
				if (!Assets.shipPlacebleObjectsIndex.ContainsKey(shipObjects[i].ID)) 
				{
					shipObjects[i] = null;
				} 
				else 
				{
					if(!takeParts)
					{
						tiles[(int)shipObjects[i].gridPosition.x, (int)shipObjects[i].gridPosition.z].ShipObjects.Clear();
					}
					else
					{
						if(Notifications.instance!=null)
						Notifications.instance.CreateNewNotification(shipObjects[i].ID.ToString(),null, "You do not have part " + Assets.GetShipObjectPlaceable(shipObjects[i].ID).partName,3f);
					}
				}
			}
			else
			{
				if(!takeParts)
				{
					// The prefab is found through the index entry's type and then by ID.
					// CreateTileObject returns null when the footprint leaves the grid. That
					// record stays with a null shipObject until CombineShip's RemoveAll drops it.
					shipObjects[i].shipObject = CreateTileObject((ShipObjectPlaceable)Assets.shipPlacebleObjects[Assets.shipPlacebleObjectsIndex[shipObjects[i].ID].type][shipObjects[i].ID], shipObjects[i]);
				}
				else
				{
					// One part is taken from PlayerData for each module. The module is built only
					// if the take succeeds; otherwise shipObject is not set here.
					if (PlayerData.TakePart(shipObjects[i].ID, 1))
					{
						shipObjects[i].shipObject = CreateTileObject((ShipObjectPlaceable)Assets.shipPlacebleObjects[Assets.shipPlacebleObjectsIndex[shipObjects[i].ID].type][shipObjects[i].ID], shipObjects[i]);
					}
					else
					{
						if(Notifications.instance!=null)
						Notifications.instance.CreateNewNotification(shipObjects[i].ID.ToString(),null, "You do not have part " + Assets.GetShipObjectPlaceable(shipObjects[i].ID).partName,3f);
					}
				}
			}
		}
		// Removes only the records nulled above, which are those with IDs missing from the index.
		shipObjects.RemoveAll(item => item == null);
	}

	/// <summary>
	/// Create modules in ship
	/// </summary>
	/// <returns></returns>
	public ShipObject CreateTileObject(ShipObjectPlaceable prefab,EventTreeSystem.ShipObjectData s)
	{
		var con = GameObject.Instantiate(prefab, (Vector3)s.gridPosition * GlobalGrid.tileSize, Quaternion.Euler(new Vector3(0, s.rotiation, 0)));
		con.name = prefab.name.ToLower();
		con.ChangeHullType(hullBiomeType);
		// dir holds step signs per axis. With rotiation 90 it is (1, 0, -1), so footprint cell (i,
		// k) lands at gridPosition + (i, -k). A 2 by 2 footprint at (5, 0, 5) covers x 5–6 and z
		// 4–5.
		Vector3 dir = AngleToDir(s.rotiation);
		// Deep-copied so that the rotation below works on a separate array.
		var newData = GenericCopier<TileWallsData[,]>.DeepCopy(con.replaceWallsData);
		newData = con.RotateMatrixCounterClockwise(newData, s.rotiation);
		var list = AngleToDir(s.rotiation, newData.GetLength(0), newData.GetLength(1));
		Vector3 testPos = con.transform.position;
		if (con.needsRotateFlip)
		{
			if ((int)con.transform.eulerAngles.y == 90)
			{
				if (con.size.x > 1)
				{
					testPos.z += con.size.x / 2 * GlobalGrid.tileSize;
				}
			}
		}
		// The first pass only checks bounds, so an object that would overhang the grid is rejected
		// before any tile is changed. The second check adds the rotate-flip shift for 90° objects
		// wider than one tile.
		for (int i = 0; i < newData.GetLength(0); i++)
		{
			for (int k = 0; k < newData.GetLength(1); k++)
			{
				Vector3 newP = new Vector3(s.gridPosition.x + dir.x * i, 0, s.gridPosition.z + dir.z * k);
				if (!TileIsInBounds(Mathf.Round(newP.x), Mathf.Round(newP.z)))
				{
					return null;
				}
				if (con.needsRotateFlip)
				{
					if ((int)con.transform.eulerAngles.y == 90)
					{
						if (con.size.x > 1)
						{
							newP.z += con.size.x / 2 * 3;
						}
					}
				}
				if (!TileIsInBounds(Mathf.Round(newP.x), Mathf.Round(newP.z)))
				{
					return null;
				}
			}
		}
		con.shipObjectData = s;
		// n1 takes the room number of the first covered tile, and that one room decides the parent
		// and room list for the whole object. kk advances with the loops, so the k-th visited tile
		// receives footprint cell list[kk].
		var n1 = -1;
		int kk = 0;
		for (int i = 0; i < newData.GetLength(0); i++)
		{
			for (int k = 0; k < newData.GetLength(1); k++)
			{
				Vector3 newP = new Vector3(s.gridPosition.x + dir.x * i, 0, s.gridPosition.z + dir.z * k);
				if (n1 == -1)
				{
					n1 = tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].roomNumber;
				}
				tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].AddShipObject(s, newData[(int)list[kk].x, (int)list[kk].z]);
				kk++;
			}
		}
		// Claims a strip in front of the object. testPos moves forward by the footprint depth, and
		// the footprint grows by 150 cells along the facing axis. Non-border tiles in range get
		// the record, a Claimed state and reset walls. Other rotation values leave the size and
		// testPos unchanged.
		if (con.BlockBuildebleForward)
		{
			Vector2 newSize = new Vector2(newData.GetLength(0), newData.GetLength(1));
			switch ((int)s.rotiation)
			{
				case 0:
				case 180:
					newSize.y += 150;
					testPos += con.transform.forward * newData.GetLength(1) * GlobalGrid.tileSize;
					break;
				case 90:
				case 270:
					newSize.x += 150;
					testPos += con.transform.forward * newData.GetLength(0) * GlobalGrid.tileSize;
					break;
			}
			for (int i = 0; i < newSize.x; i++)
			{
				for (int k = 0; k < newSize.y; k++)
				{
					// testPos is in world units, 3 per tile, so the walk is divided back into tiles.
					Vector3 newP = new Vector3(testPos.x + dir.x * (i * GlobalGrid.tileSize), 0, testPos.z + dir.z * (k * GlobalGrid.tileSize));
					newP /= GlobalGrid.tileSize;
					if (TileIsInBounds(Mathf.Round(newP.x), Mathf.Round(newP.z)))
					{
						if (!IsOuterTile((int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)))
						{
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].AddShipObject(s);
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].tileWallsData.claim = TileClaim.Claimed;
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].ResetWalls();
						}
					}
				}
			}
		}

		// An object whose first tile lies outside any room is parented to the ship. Objects in
		// rooms are not reparented here, since CombineShip later moves room modules under their
		// room.
		if (n1 == 0)
		{
			con.transform.SetParent(parentShip.transform);
		}
		
		con.roomNum = n1;
		// Room numbers are 1-based, so room n1 is rooms[n1 - 1].
		if (n1 - 1 >= 0)
		{
			con.parentRoom = rooms[n1 - 1];
			Room.shipObjectType t;
			// Only the weapon check accepts subclasses. Every other type must match exactly, so a
			// subclass of EngineObject, for example, falls through to Generic.
			if (con.GetType() == typeof(WeaponObject) || con.GetType().IsSubclassOf(typeof(WeaponObject)))
			{
				t = Room.shipObjectType.Weapons;
			}
			else if (con.GetType() == typeof(EngineObject))
			{
				t = Room.shipObjectType.Engines;
			}
			else if (con.GetType() == typeof(DockingPortObject))
			{
				t = Room.shipObjectType.DockingPorts;
			}
			else if (con.GetType() == typeof(CockpitObject))
			{
				t = Room.shipObjectType.CockPits;
			}
			else if (con.GetType() == typeof(ShieldObject))
			{
				t = Room.shipObjectType.Shields;
			}
			else if (con.GetType() == typeof(PowerObject))
			{
				t = Room.shipObjectType.Power;
			}
			else if (con.GetType() == typeof(FuelDevice))
			{
				t = Room.shipObjectType.Fuel;
			}
			else if (con.GetType() == typeof(LaserCaster))
			{
				t = Room.shipObjectType.LaserDevice;
			}
			else if (con.GetType() == typeof(ContainerClampObject))
			{
				t = Room.shipObjectType.Container;
			}
			else if(con.GetType() == typeof(SensorObject))
			{
				t = Room.shipObjectType.Sensor;
			}
			else
			{
				t = Room.shipObjectType.Generic;
			}
            con.type = t;
			con.parentRoom.AddToShipobjects(t, con);
		}
		// OnPlace runs after the object is registered with its room.
		con.OnPlace(parentShip);
		return con;
	}
	/// <summary>
	/// Create tile object without EventTreeSystem.ShipObjectData
	/// </summary>
	/// <param name="prefab"></param>
	/// <param name="t"></param>
	/// <param name="type"></param>
	public void CreateTileObject(ShipObjectPlaceable prefab, Transform t, ShipPlaceableObjectType type)
	{
		// Passes the transform's world position and rotation to the overload below.
		CreateTileObject(prefab, t.position, t.rotation, type);
	}

	/// <summary>
	/// Create tile object without EventTreeSystem.ShipObjectData only Pos and Rot
	/// </summary>
	/// <param name="prefab"></param>
	/// <param name="pos"></param>
	/// <param name="rot"></param>
	/// <param name="type"></param>
	public void CreateTileObject(ShipObjectPlaceable prefab,Vector3 pos, Quaternion rot, ShipPlaceableObjectType type)
	{
		// Unlike the data overload, pos is in world space: each step is scaled by tileSize and
		// divided back into cells. There is no bounds check, so every covered cell must lie inside
		// the grid.
		var con = GameObject.Instantiate(prefab, pos, rot);
		con.name = prefab.name.ToLower();
		con.ChangeHullType(hullBiomeType);
		var newData = GenericCopier<TileWallsData[,]>.DeepCopy(con.replaceWallsData);
		// The yaw is truncated to int, so only exactly 0, 90, 180 or 270 are matched. A yaw of
		// 89.99 becomes 89, which gives a null list and a forward dir.
		newData = con.RotateMatrixCounterClockwise(newData, (int)rot.eulerAngles.y);
		var list = AngleToDir((int)rot.eulerAngles.y, newData.GetLength(0), newData.GetLength(1));
		Vector3 testPos = con.transform.position;
		if (con.needsRotateFlip)
		{
			if ((int)con.transform.eulerAngles.y == 90)
			{
				if (con.size.x > 1)
				{
					testPos.z += con.size.x / 2 * GlobalGrid.tileSize;
				}
			}
		}
		int n1 = -1;
		Vector3 dir = AngleToDir((int)rot.eulerAngles.y);
		int k = 0;
		for (int i = 0; i < newData.GetLength(0); i++)
		{
			for (int j = 0; j < newData.GetLength(1); j++)
			{
				Vector3 newP = new Vector3(pos.x + dir.x * (i * GlobalGrid.tileSize), 0, pos.z + dir.z * (j * GlobalGrid.tileSize));
				if (con.needsRotateFlip)
				{
					if ((int)con.transform.eulerAngles.y == 90)
					{
						if (con.size.x > 1)
						{
							newP.z += con.size.x / 2 * GlobalGrid.tileSize;
						}
					}
				}
				newP /= GlobalGrid.tileSize;
				if (n1 == -1)
				{
					n1 = tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].roomNumber;
					// The object's grid position is set to the first covered cell, rounded.
					con.shipObjectData.gridPosition = new Vector3((int)Mathf.Round(newP.x), 0, (int)Mathf.Round(newP.z));
				}
				tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].AddShipObject(con.shipObjectData, newData[(int)list[k].x, (int)list[k].z]);
				k++;
			}
		}
		if (con.BlockBuildebleForward)
		{
			Vector2 newSize = new Vector2(newData.GetLength(0), newData.GetLength(1));
			switch ((int)con.transform.eulerAngles.y)
			{
				case 0:
				case 180:
					newSize.y += 150;
					testPos += con.transform.forward * newData.GetLength(1) * GlobalGrid.tileSize;
					break;
				case 90:
				case 270:
					newSize.x += 150;
					testPos += con.transform.forward * newData.GetLength(0) * GlobalGrid.tileSize;
					break;
			}
			for (int i = 0; i < newSize.x; i++)
			{
				for (int j = 0; j < newSize.y; j++)
				{
					Vector3 newP = new Vector3(testPos.x + dir.x * (i * GlobalGrid.tileSize), 0, testPos.z + dir.z * (j * GlobalGrid.tileSize));
					newP /= GlobalGrid.tileSize;
					UnityEngine.Debug.DrawRay(newP * GlobalGrid.tileSize, Vector3.up * 2, Color.blue);
					if (TileIsInBounds(Mathf.Round(newP.x), Mathf.Round(newP.z)))
					{
						if (!IsOuterTile((int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)))
						{
							UnityEngine.Debug.DrawRay(newP * GlobalGrid.tileSize, Vector3.up, Color.red, 20);
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].AddShipObject(con.shipObjectData);
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].tileWallsData.claim = TileClaim.Claimed;
							tiles[(int)Mathf.Round(newP.x), (int)Mathf.Round(newP.z)].ResetWalls();
						}
					}
				}
			}
		}

		if (n1 == 0)
		{
			con.transform.SetParent(parentShip.transform);
		}


		con.roomNum = n1;
        // Unlike the data overload, this one records the object's data in shipObjects itself.
        shipObjects.Add(con.shipObjectData);
		if (n1 - 1 >= 0)
		{
			con.parentRoom = rooms[n1 - 1];
			Room.shipObjectType t;
			if (con.GetType() == typeof(WeaponObject) || con.GetType().IsSubclassOf(typeof(WeaponObject)))
			{
				t = Room.shipObjectType.Weapons;
			}
			else if (con.GetType() == typeof(EngineObject))
			{
				t = Room.shipObjectType.Engines;
			}
			else if (con.GetType() == typeof(DockingPortObject))
			{
				t = Room.shipObjectType.DockingPorts;
			}
			else if (con.GetType() == typeof(CockpitObject))
			{
				t = Room.shipObjectType.CockPits;
			}
			else if (con.GetType() == typeof(ShieldObject))
			{
				t = Room.shipObjectType.Shields;
			}
			else if (con.GetType() == typeof(PowerObject))
			{
				t = Room.shipObjectType.Power;
			}
			else if (con.GetType() == typeof(FuelDevice))
			{
				t = Room.shipObjectType.Fuel;
			}
			else if (con.GetType() == typeof(LaserCaster))
			{
				t = Room.shipObjectType.LaserDevice;
			}
			else if (con.GetType() == typeof(ContainerClampObject))
			{
				t = Room.shipObjectType.Container;
			}
			else if (con.GetType() == typeof(SensorObject))
			{
				t = Room.shipObjectType.Sensor;
			}
			else
			{
				t = Room.shipObjectType.Generic;
			}
			con.type = t;
			con.parentRoom.AddToShipobjects(t, con);
			
		}
		con.OnPlace(parentShip);
	}

	public bool CanPlaceWall(TileWallsData a,Tile b)
	{
		// A side fails when a claims it but b has no wall there, or when a claims it and b's
		// WallClaimData is already set. It also fails when a leaves it unclaimed while b has a
		// wall and the side isn't an outer wall. All four sides must pass.
		bool success = true;
		for (int i = 0; i < 4; i++)
		{
			if (a.wallsClaim[i] && b.Walls[i] == null)
			{
				success = false;
			}
			if (a.wallsClaim[i] && b.WallClaimData[i])
			{
				success = false;
			}
			if (!a.wallsClaim[i] && b.Walls[i] != null && !a.outerWall[i])
			{
				success = false;
			}
		}
		return success;
	}

	public void UpdateHullType()
	{
		// Pushes the current hullBiomeType to every tile, so every cell must be filled.
		for (int x = 0; x < tiles.GetLength(0); x++)
		{
			for (int y = 0; y < tiles.GetLength(1); y++)
			{
				tiles[x, y].UpdateHullType(hullBiomeType);
			}
		}
	}

	public bool GetClaimedCondition(TileClaim a,TileClaim b)
	{
		// Empty always allows and Claimed never does. Multy allows only when b is also Multy, and
		// b is read only in that case. Any other value of a returns false.
		switch (a)
		{
			case TileClaim.Empty:
				return true;
			case TileClaim.Claimed:
				return false;
			case TileClaim.Multy:
				{
					if (b == TileClaim.Multy)
						return true;
					else
						return false;
				}
		}
		return false;
	}
	

	/// <summary>
	/// Returns step signs, not a unit direction. Other angles give Vector3.forward, whose zero x
	/// collapses every x step onto the start column.
	/// </summary>
	public static Vector3 AngleToDir(int angle)
	{
		switch ((int)angle)
		{
			case 0:
				return new Vector3(1, 0, 1);
			case 90:
				return new Vector3(1, 0, -1);
			case 180:
				return new Vector3(-1, 0, -1);
			case 270:
				return new Vector3(-1, 0, 1);
			default:
				return Vector3.forward;
		}
	}


	/// <summary>
	/// Static, so the coroutines of every ShipGrid share this stopwatch, and each coroutine
	/// restarts it when it begins.
	/// </summary>
	static Stopwatch sw = new Stopwatch();
	System.Diagnostics.Stopwatch tempSw = new System.Diagnostics.Stopwatch();
	/// <summary>
	/// Mean milliseconds per processed item, recomputed at each time-slicing check.
	/// </summary>
	float everageTime;
	/// <summary>
	/// Hull MeshFilters gathered by CombineShip. meshes holds their convex hulls at the same
	/// indices.
	/// </summary>
	List<MeshFilter> colliderMeshes = new List<MeshFilter>();
	List<Mesh> meshes = new List<Mesh>();
    List<MeshFilter> allMeshFilters = new List<MeshFilter>();
    List<Mesh> allMeshes = new List<Mesh>();
	GameObject cSub;
	MeshCollider col;
	Mesh[] shieldMeshCombined;

	MeshFilter[] filters;
	GameObject gSub;
	MeshFilter meshfilter;
	MeshRenderer meshRender;
	MeshCollider shieldCol;


	/// <summary>
	/// Gives, in visiting order, the footprint cell for each placed tile: callers loop i over x,
	/// then k over z, and entry n is the newData cell for the n-th tile. 90 keeps both axes in
	/// order, 180 reverses x, 0 reverses z and 270 reverses both. Angle 0 on a 2 by 2 footprint
	/// gives (0,1), (0,0), (1,1), (1,0). Other angles return null.
	/// </summary>
	public List<Vector3> AngleToDir(int angle,int sizeX,int sizeZ)
	{
		List<Vector3> vectors = new List<Vector3>();
		switch ((int)angle)
		{
			case 180:
				for (int i = sizeX - 1; i > -1; i--)
				{
					for (int k = 0; k < sizeZ; k++)
					{
						vectors.Add(new Vector3(i, 0, k));
					}
				}
				return vectors;
			case 90:
				for (int i = 0; i < sizeX; i++)
				{
					for (int k = 0; k < sizeZ; k++)
					{
						vectors.Add(new Vector3(i, 0, k));
					}
				}
				return vectors;
			case 0:
				for (int i = 0; i < sizeX; i++)
				{
					for (int k = sizeZ - 1; k > -1; k--)
					{
						vectors.Add(new Vector3(i, 0, k));
					}
				}
				return vectors;
			case 270:
				for (int i = sizeX - 1; i > -1; i--)
				{
					for (int k = sizeZ - 1; k > -1; k--)
					{
						vectors.Add(new Vector3(i, 0, k));
					}
				}
				return vectors;
			default:
				return null;
		}
	}
}
