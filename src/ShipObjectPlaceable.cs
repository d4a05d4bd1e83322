/*
 * Ship part that can be placed on a ShipGrid. It checks a candidate spot, books its power, fuel
 * and combat slots on the ship when placed, and gives them back when destroyed. Its footprint is
 * replaceWallsData, an array of per-tile wall data. CanPlace and DestroyObject deep-copy that
 * array, orient it with RotateMatrixCounterClockwise (and FlipHorizontal for parts needing a
 * flip), and walk it tile by tile from the part's origin. DestroyObject subtracts what OnPlace
 * added, and its destroyed flag turns later calls into no-ops. Unity's serialization callbacks
 * write both 2D arrays to flat arrays and rebuild them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShipObjectPlaceable : ShipObject, ISerializationCallbackReceiver
{
	[HideInInspector]
	public bool placed;

	public Sprite iconPartLayout;

	public bool StationEditorOnly;

	public PartRarity partRarity;

	public int amountInShop;

	/// <summary>
	/// Drives cost through the Money stat, and is truncated to int when counted as combat slots.
	/// </summary>
	[HideInInspector]
	public float level;

	public int[] lootLevels = new int[1];

	public int power;

	public int fuel;

	[HideInInspector]
	public string catogery;

	public string partGroupName;

	public string partName;

	[TextArea]
	public string description;

	[HideInInspector]
	public InputObject input;

	/// <summary>
	/// Footprint of per-tile wall data, first index along size.x and second along size.y (see
	/// ResizeTiles); Unity does not serialize 2D arrays, so it is saved through m_FlattendMapLayout
	/// by the serialization callbacks.
	/// </summary>
	public TileWallsData[,] replaceWallsData;

	[Header("Sides")]
	[Tooltip("If not 'None', object will use this side instead of it's actual side")]
	public ShipBasic.ShipGunsSide overideSide = ShipBasic.ShipGunsSide.None;

	/// <summary>
	/// Written by OnPlace, either from overideSide or from the placement yaw.
	/// </summary>
	[HideInInspector]
	public ShipBasic.ShipGunsSide side = ShipBasic.ShipGunsSide.None;

	/// <summary>
	/// Each bit allows one placement yaw; IsRoationAllowed tests the bit that matches the current
	/// angle.
	/// </summary>
	[EnumFlags]
	public AllowedRotationEnum allowedRotation = AllowedRotationEnum.Forward;

	/// <summary>
	/// Persisted through flattendMapLayout and flattendMapLayoutRows.
	/// </summary>
	public int[,] partIconLayout = new int[5, 5];

	/// <summary>
	/// When set, CanPlace requires a strip of tiles ahead of the part to be free of rooms and
	/// walls, and DestroyObject clears the claims on that strip.
	/// </summary>
	public bool BlockBuildebleForward;

	public Vector3 BlockBuildebleForwardPos;

	public Vector3 BlockBuildebleForwardDir;

	[SerializeField]
	[HideInInspector]
	private int[] flattendMapLayout = new int[0];

	[SerializeField]
	[HideInInspector]
	private int flattendMapLayoutRows;

	[SerializeField]
	[HideInInspector]
	private TileWallsData[] m_FlattendMapLayout;

	[HideInInspector]
	[SerializeField]
	private int m_FlattendMapLayoutRows;

	/// <summary>
	/// Assigned in OnPlace; the power, fuel and slot updates cast it to Ship, so it must be a Ship
	/// by then.
	/// </summary>
	public ShipBasic parentShip;

	public int cost
	{
		get
		{
			// Price comes from the ship-class Money stat at this part's level, truncated toward
			// zero to int.
			return (int)GameData.shipClasses.GetStat(level, ShipClasses.StatModType.Money);
		}
	}

	/// <summary>
	/// In UpdatePower, the sign of this value decides whether the part supplies power or uses it;
	/// subclasses may override it.
	/// </summary>
	public virtual int Power
	{
		get
		{
			return power;
		}
	}

	/// <summary>
	/// Tests whether the part fits at its current transform on grid. It returns false if any
	/// footprint tile is off the grid or conflicts, and fills overlaps with the renderers that
	/// block it. It never stops early and never changes the grid.
	/// </summary>
	public virtual bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
	{
		Vector3 origin = base.transform.position;
		// Parts flipped at 90 degrees are mirrored about their pivot, so for widths above one the
		// origin is pushed along z by half the width in world units; size.x 3 shifts it 1.5 tiles.
		if (needsRotateFlip && (int)base.transform.eulerAngles.y == 90 && size.x > 1f)
		{
			origin.z += size.x / 2f * GlobalGrid.tileSize;
		}
		Vector3 dir = ShipGrid.AngleToDir((int)base.transform.eulerAngles.y);
		// Rotation and the outer-wall rewrite below change the cells' lists in place, so working
		// on a deep copy leaves replaceWallsData untouched.
		TileWallsData[,] layout = GenericCopier<TileWallsData[,]>.DeepCopy(replaceWallsData);
		for (int i = 0; i < layout.GetLength(0); i++)
		{
			for (int j = 0; j < layout.GetLength(1); j++)
			{
				// Only the footprint's border edges become outer walls: the first row sets side 3,
				// the first column side 0, the last row side 1 and the last column side 2. In a 2
				// x 3 layout, cell [0, 0] gets sides 3 and 0 and cell [0, 1] only side 3; a 1 x 1
				// layout gets all four.
				layout[i, j].outerWall[0] = false;
				layout[i, j].outerWall[1] = false;
				layout[i, j].outerWall[2] = false;
				layout[i, j].outerWall[3] = false;
				if (i == 0)
				{
					layout[i, j].outerWall[3] = true;
				}
				if (j == 0)
				{
					layout[i, j].outerWall[0] = true;
				}
				if (i == layout.GetLength(0) - 1)
				{
					layout[i, j].outerWall[1] = true;
				}
				if (j == layout.GetLength(1) - 1)
				{
					layout[i, j].outerWall[2] = true;
				}
			}
		}
		layout = RotateMatrixCounterClockwise(layout, (int)base.transform.eulerAngles.y);
		// cellOrder maps each visit, in order, to a cell of the rotated layout; cellIndex advances
		// once per visited tile, so it has to stay in step with the k/l loops.
		List<Vector3> cellOrder = grid.AngleToDir((int)base.transform.eulerAngles.y, layout.GetLength(0), layout.GetLength(1));
		List<Renderer> overlapRenderers = new List<Renderer>();
		bool canPlace = true;
		int cellIndex = 0;
		for (int k = 0; k < layout.GetLength(0); k++)
		{
			for (int l = 0; l < layout.GetLength(1); l++)
			{
				// World position of the tile k steps along x and l steps along z, signed by dir,
				// then divided by tileSize and rounded to grid indices.
				Vector3 tilePos = new Vector3(origin.x + dir.x * (k * GlobalGrid.tileSize), 0f, origin.z + dir.z * (l * GlobalGrid.tileSize));
				tilePos /= GlobalGrid.tileSize;
				if (grid.TileIsInBounds((int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)))
				{
					// Cells not marked outside need a tile in no room (roomNumber 0), while
					// outside cells need a tile that is already in a room. Both also need a
					// matching claim and a wall that can be placed.
					if (!layout[(int)cellOrder[cellIndex].x, (int)cellOrder[cellIndex].z].outside)
					{
						if (!grid.GetClaimedCondition(grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].claim, layout[(int)cellOrder[cellIndex].x, (int)cellOrder[cellIndex].z].claim) || !grid.CanPlaceWall(layout[(int)cellOrder[cellIndex].x, (int)cellOrder[cellIndex].z], grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)]) || grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].roomNumber != 0)
						{
							canPlace = false;
						}
					}
					else if (!grid.GetClaimedCondition(grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].claim, layout[(int)cellOrder[cellIndex].x, (int)cellOrder[cellIndex].z].claim) || !grid.CanPlaceWall(layout[(int)cellOrder[cellIndex].x, (int)cellOrder[cellIndex].z], grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)]) || grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].roomNumber == 0)
					{
						canPlace = false;
					}
					// canPlace is never reset inside the loop, so after the first failing tile
					// this block also runs for every later tile.
					if (!canPlace)
					{
						if (grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects.Count > 0)
						{
							for (int m = 0; m < grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects.Count; m++)
							{
								for (int n = 0; n < grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[m].shipObject.renderes.Count; n++)
								{
									// Only enabled renderers on active objects count, and those
									// tagged Pointer are left out.
									if (grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[m].shipObject.renderes[n].enabled && grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[m].shipObject.renderes[n].gameObject.activeSelf && grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[m].shipObject.renderes[n].gameObject.tag != "Pointer")
									{
										overlapRenderers.Add(grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[m].shipObject.renderes[n]);
									}
								}
							}
						}
						// Wall renderers of tiles that are in a room or have walls are added
						// without the enabled check.
						if (grid.TileIsInBounds((int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)) && (grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].roomNumber != 0 || grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].hasWalls))
						{
							for (int w = 0; w < grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].Walls.Length; w++)
							{
								EventTreeSystem.ShipObjectData shipObjectData = grid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].Walls[w];
								if (shipObjectData != null)
								{
									for (int r = 0; r < shipObjectData.shipObject.renderes.Count; r++)
									{
										overlapRenderers.Add(shipObjectData.shipObject.renderes[r]);
									}
								}
							}
						}
					}
				}
				else
				{
					// A tile off the grid always fails, but the loop goes on so that cellIndex
					// stays in step.
					canPlace = false;
				}
				cellIndex++;
			}
		}
		// Checked only when the footprint passed. At 0 or 180 degrees the strip grows 150 tiles
		// along the second layout dimension and starts past the part's depth along forward; at 90
		// or 270 it grows along the first. For a 2 x 3 layout at 0 degrees the strip is 2 x 153
		// tiles, starting 3 tiles ahead. Other yaws keep the layout's size at the unmoved origin.
		if (BlockBuildebleForward && canPlace)
		{
			Vector2 stripSize = new Vector2(layout.GetLength(0), layout.GetLength(1));
			switch ((int)base.transform.eulerAngles.y)
			{
			case 0:
			case 180:
				stripSize.y += 150f;
				origin += base.transform.forward * (layout.GetLength(1) * GlobalGrid.tileSize);
				break;
			case 90:
			case 270:
				stripSize.x += 150f;
				origin += base.transform.forward * (layout.GetLength(0) * GlobalGrid.tileSize);
				break;
			}
			for (int stripX = 0; stripX < stripSize.x; stripX++)
			{
				for (int stripY = 0; stripY < stripSize.y; stripY++)
				{
					Vector3 stripTile = new Vector3(origin.x + dir.x * (stripX * GlobalGrid.tileSize), 0f, origin.z + dir.z * (stripY * GlobalGrid.tileSize));
					stripTile /= GlobalGrid.tileSize;
					Debug.DrawRay(stripTile * GlobalGrid.tileSize, Vector3.up * 2f, Color.blue);
					// Strip tiles off the grid are skipped rather than failing the check.
					if (!grid.TileIsInBounds((int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)))
					{
						continue;
					}
					if (grid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].roomNumber != 0 || grid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].hasWalls)
					{
						canPlace = false;
						for (int w = 0; w < grid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].Walls.Length; w++)
						{
							EventTreeSystem.ShipObjectData shipObjectData2 = grid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].Walls[w];
							if (shipObjectData2 != null)
							{
								for (int r = 0; r < shipObjectData2.shipObject.renderes.Count; r++)
								{
									overlapRenderers.Add(shipObjectData2.shipObject.renderes[r]);
								}
							}
						}
					}
				}
			}
		}
		overlaps = overlapRenderers;
		return canPlace;
	}

	public override void Start()
	{
		base.Start();
	}

	public virtual void OnSelect()
	{
	}

	public virtual void OnDeselect()
	{
	}

	public override void UpdatePart()
	{
		base.UpdatePart();
	}

	/// <summary>
	/// The yaw is truncated to int, so only exactly 0, 90, 180 and 270 map to a flag; any other
	/// angle returns false.
	/// </summary>
	[HideInInspector]
	public virtual bool IsRoationAllowed()
	{
		switch ((int)base.transform.localEulerAngles.y)
		{
		case 0:
			return (allowedRotation & AllowedRotationEnum.Forward) == AllowedRotationEnum.Forward;
		case 90:
			return (allowedRotation & AllowedRotationEnum.Right) == AllowedRotationEnum.Right;
		case 180:
			return (allowedRotation & AllowedRotationEnum.Back) == AllowedRotationEnum.Back;
		case 270:
			return (allowedRotation & AllowedRotationEnum.Left) == AllowedRotationEnum.Left;
		default:
			return false;
		}
	}

	public virtual void OnRoomDestroyed()
	{
	}

	/// <summary>
	/// Replaces the footprint with a fresh size.x by size.y array (both truncated), discarding all
	/// earlier wall data.
	/// </summary>
	public void ResizeTiles()
	{
		replaceWallsData = new TileWallsData[(int)size.x, (int)size.y];
		for (int i = 0; i < replaceWallsData.GetLength(0); i++)
		{
			for (int j = 0; j < replaceWallsData.GetLength(1); j++)
			{
				replaceWallsData[i, j] = new TileWallsData();
			}
		}
	}

	/// <summary>
	/// Builds a new array with the first index reversed, so for three rows row 0 takes row 2,
	/// calling TileWallsData.FlipHorizontal on flipped[i, j] at each step.
	/// </summary>
	public TileWallsData[,] FlipHorizontal(TileWallsData[,] matrix)
	{
		TileWallsData[,] flipped = new TileWallsData[matrix.GetLength(0), matrix.GetLength(1)];
		int length = matrix.GetLength(0);
		for (int i = 0; i < flipped.GetLength(0); i++)
		{
			for (int j = 0; j < flipped.GetLength(1); j++)
			{
				flipped[i, j] = matrix[length - i - 1, j];
				flipped[length - i - 1, j] = matrix[i, j];
				flipped[i, j].FlipHorizontal();
			}
		}
		return flipped;
	}

	/// <summary>
	/// Applies one quarter turn per started 90 degrees: i runs 0, 90, 180 while below rot, so 270
	/// gives three turns and any value from 1 to 90 gives one. Zero returns the same array, and
	/// negative values leave it unturned.
	/// </summary>
	public TileWallsData[,] RotateMatrixCounterClockwise(TileWallsData[,] matrix, int rot)
	{
		if (rot == 0)
		{
			return matrix;
		}
		for (int i = 0; i < rot; i += 90)
		{
			matrix = RotateMatrixCounterClockwise(matrix);
		}
		return matrix;
	}

	/// <summary>
	/// Source columns, last to first, become destination rows, so a 2 x 3 input gives a 3 x 2
	/// result with rotated[0, 0] = old[0, 2] and rotated[0, 1] = old[1, 2].
	/// </summary>
	public TileWallsData[,] RotateMatrixCounterClockwise(TileWallsData[,] oldMatrix)
	{
		TileWallsData[,] rotated = new TileWallsData[oldMatrix.GetLength(1), oldMatrix.GetLength(0)];
		int destRow = 0;
		for (int srcCol = oldMatrix.GetLength(1) - 1; srcCol >= 0; srcCol--)
		{
			int destCol = 0;
			for (int i = 0; i < oldMatrix.GetLength(0); i++)
			{
				rotated[destRow, destCol] = oldMatrix[i, srcCol];
				destCol++;
			}
			destRow++;
		}
		for (int j = 0; j < rotated.GetLength(0); j++)
		{
			for (int k = 0; k < rotated.GetLength(1); k++)
			{
				// Each side list then shifts so that side s becomes s + 1 mod 4: [a, b, c, d]
				// becomes [d, a, b, c]. Lists need at least four entries and are changed in place,
				// so the input's cells see the change too.
				rotated[j, k].walls.Insert(0, rotated[j, k].walls[3]);
				rotated[j, k].walls.RemoveAt(4);
				rotated[j, k].corners.Insert(0, rotated[j, k].corners[3]);
				rotated[j, k].corners.RemoveAt(4);
				rotated[j, k].wallsClaim.Insert(0, rotated[j, k].wallsClaim[3]);
				rotated[j, k].wallsClaim.RemoveAt(4);
				rotated[j, k].outerWall.Insert(0, rotated[j, k].outerWall[3]);
				rotated[j, k].outerWall.RemoveAt(4);
			}
		}
		return rotated;
	}

	public void OnBeforeSerialize()
	{
		// Unity cannot serialize 2D arrays, so both are flattened column-major and their row count
		// stored. For 2 rows by 3 columns, i = 3 reads [1, 1] and i = 4 reads [0, 2].
		// replaceWallsData must already be allocated, since GetLength is called on it.
		int rowCount = replaceWallsData.GetLength(0);
		int columnCount = replaceWallsData.GetLength(1);
		int cellCount = rowCount * columnCount;
		m_FlattendMapLayout = new TileWallsData[cellCount];
		m_FlattendMapLayoutRows = rowCount;
		for (int i = 0; i < cellCount; i++)
		{
			m_FlattendMapLayout[i] = replaceWallsData[i % rowCount, i / rowCount];
		}
		rowCount = partIconLayout.GetLength(0);
		columnCount = partIconLayout.GetLength(1);
		cellCount = rowCount * columnCount;
		flattendMapLayout = new int[cellCount];
		flattendMapLayoutRows = rowCount;
		for (int j = 0; j < cellCount; j++)
		{
			flattendMapLayout[j] = partIconLayout[j % rowCount, j / rowCount];
		}
	}

	public void OnAfterDeserialize()
	{
		// Rebuilds the arrays with rowCount rows and cellCount / rowCount columns. The same rows/columns
		// convention as OnBeforeSerialize must be kept.
		int cellCount = m_FlattendMapLayout.Length;
		int rowCount = m_FlattendMapLayoutRows;
		int columnCount = cellCount / rowCount;
		replaceWallsData = new TileWallsData[rowCount, columnCount];
		for (int i = 0; i < cellCount; i++)
		{
			// With 6 cells and 2 rows, columnCount is 3 and cell 5 goes back to [1, 2].
			replaceWallsData[i % rowCount, i / rowCount] = m_FlattendMapLayout[i];
		}
		cellCount = flattendMapLayout.Length;
		rowCount = flattendMapLayoutRows;
		// A row count of zero throws on division and is swallowed here, which leaves columnCount at the
		// value it had from the wall layout.
		try
		{
			columnCount = cellCount / rowCount;
		}
		catch
		{
		}
		partIconLayout = new int[rowCount, columnCount];
		for (int j = 0; j < cellCount; j++)
		{
			partIconLayout[j % rowCount, j / rowCount] = flattendMapLayout[j];
		}
	}

	public virtual void OnEnterFlyMode()
	{
	}

	/// <summary>
	/// The sign of Power picks the ship total: positive adds value to power, negative adds it to
	/// usedPower, and zero changes nothing. OnPlace passes Power and DestroyObject passes -Power,
	/// so the two cancel; Power 4 adds 4 to power on placing and removes 4 on destroying.
	/// </summary>
	private void UpdatePower(int value)
	{
		if (Power > 0)
		{
			((Ship)parentShip).power += value;
		}
		else if (Power < 0)
		{
			((Ship)parentShip).usedPower += value;
		}
	}

	/// <summary>
	/// Same scheme as UpdatePower, with fuel's sign choosing between fuel and usedFuel.
	/// </summary>
	private void Updatefuel(int value)
	{
		if (fuel > 0)
		{
			((Ship)parentShip).fuel += value;
		}
		else if (fuel < 0)
		{
			((Ship)parentShip).usedFuel += value;
		}
	}

	public virtual void OnPlace(Ship parentShip)
	{
		this.parentShip = parentShip;
		UpdatePower(Power);
		Updatefuel(fuel);
		// WeaponObject and its subclasses count, but only ShieldObject itself and not its
		// subclasses; level is truncated, so level 2.7 takes 2 slots.
		if (GetType() == typeof(WeaponObject) || GetType().IsSubclassOf(typeof(WeaponObject)) || GetType() == typeof(ShieldObject))
		{
			parentShip.usedCombatSlots += (int)level;
		}
		placed = true;
		// FlipObject only acts at 90 degrees.
		if (needsRotateFlip)
		{
			FlipObject();
		}
		for (int i = 0; i < roofs.Count; i++)
		{
			if (roofs[i] != null)
			{
				roofs[i].enabled = parentShip.roofActive;
			}
		}
		// overideSide wins and returns early; otherwise the yaw picks the side, and a yaw other
		// than the four right angles keeps the previous side.
		if (overideSide != ShipBasic.ShipGunsSide.None)
		{
			side = overideSide;
			return;
		}
		switch ((int)base.transform.eulerAngles.y)
		{
		case 0:
			side = ShipBasic.ShipGunsSide.Forward;
			break;
		case 90:
			side = ShipBasic.ShipGunsSide.Right;
			break;
		case 180:
			side = ShipBasic.ShipGunsSide.Back;
			break;
		case 270:
			side = ShipBasic.ShipGunsSide.Left;
			break;
		}
	}

	/// <summary>
	/// Mirrors the part on local x; ResetForPool restores unit scale.
	/// </summary>
	public void FlipObject()
	{
		if ((int)base.transform.eulerAngles.y == 90)
		{
			base.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	/// <summary>
	/// The part is returned to the player only by the first call, as the destroyed guard below
	/// stops a repeated one.
	/// </summary>
	public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		if (givePart && !destroyed)
		{
			PlayerData.GivePart(ID, 1);
		}
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		// Reverses OnPlace's power and fuel bookings; combat slots are returned only when
		// parentShip is set.
		UpdatePower(-Power);
		Updatefuel(-fuel);
		if (parentShip != null && (GetType() == typeof(WeaponObject) || GetType().IsSubclassOf(typeof(WeaponObject)) || GetType() == typeof(ShieldObject)))
		{
			((Ship)parentShip).usedCombatSlots -= (int)level;
		}
		// The footprint origin is the stored grid position scaled to world units, not the
		// transform as in CanPlace.
		Vector3 origin = (Vector3)shipObjectData.gridPosition * GlobalGrid.tileSize;
		TileWallsData[,] layout = GenericCopier<TileWallsData[,]>.DeepCopy(replaceWallsData);
		int angle = (int)base.transform.eulerAngles.y;
		// A flip-needing part left at 0 or 180 degrees is turned to 270 or 90 with mirrored scale,
		// and its layout is flipped and then rotated by that new angle, so the tiles walked below
		// follow the new angle.
		if (needsRotateFlip)
		{
			switch (angle)
			{
			case 0:
				base.transform.localEulerAngles = new Vector3(0f, 270f, 0f);
				base.transform.localScale = new Vector3(-1f, 1f, 1f);
				angle = 270;
				layout = FlipHorizontal(layout);
				layout = RotateMatrixCounterClockwise(layout, angle);
				break;
			case 180:
				base.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
				base.transform.localScale = new Vector3(-1f, 1f, 1f);
				angle = 90;
				layout = FlipHorizontal(layout);
				layout = RotateMatrixCounterClockwise(layout, angle);
				break;
			case 90:
			case 270:
				layout = RotateMatrixCounterClockwise(layout, angle);
				break;
			}
		}
		else
		{
			layout = RotateMatrixCounterClockwise(layout, angle);
		}
		Vector3 dir = Tile.AngleToGridDir(angle);
		int cellIndex = 0;
		for (int i = 0; i < layout.GetLength(0); i++)
		{
			for (int j = 0; j < layout.GetLength(1); j++)
			{
				Vector3 tilePos = new Vector3(origin.x + dir.x * (i * GlobalGrid.tileSize), 0f, origin.z + dir.z * (j * GlobalGrid.tileSize));
				tilePos /= GlobalGrid.tileSize;
				Debug.DrawRay(tilePos * GlobalGrid.tileSize, Vector3.up * 3f, Color.green, 20f);
				// Finds this object's entry in the tile's ShipObjects (the last match, or 0 if
				// none) and removes the entry at the same index from tileWallsDatas, so the two
				// lists stay index-aligned. Tile indices are not bounds-checked here, so the
				// footprint must lie inside shipGrid.
				int entryIndex = 0;
				for (int k = 0; k < shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects.Count; k++)
				{
					if (shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].ShipObjects[k] == shipObjectData)
					{
						entryIndex = k;
					}
				}
				// Floor and roof flags are read before the entry is removed, then used to refresh
				// the tile.
				bool floorData = shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].floorData;
				bool roofData = shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].roofData;
				if (entryIndex >= shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].tileWallsDatas.Count)
				{
					Debug.Log("error " + entryIndex);
				}
				else
				{
					shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].tileWallsDatas.RemoveAt(entryIndex);
				}
				if (updateWalls)
				{
					shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].UpdateWalls();
				}
				if (floorData)
				{
					shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].UpdateFloor();
				}
				if (roofData)
				{
					shipGrid.tiles[(int)Mathf.Round(tilePos.x), (int)Mathf.Round(tilePos.z)].UpdateRoof();
				}
				cellIndex++;
			}
		}
		// The strip starts from the transform position, with the same size and offset rules as in
		// CanPlace; in-bounds tiles that are not outer tiles get their claim set to Empty and
		// their walls reset.
		Vector3 stripOrigin = base.transform.position;
		if (BlockBuildebleForward)
		{
			Vector2 stripSize = new Vector2(layout.GetLength(0), layout.GetLength(1));
			switch (angle)
			{
			case 0:
			case 180:
				stripSize.y += 150f;
				stripOrigin += base.transform.forward * (layout.GetLength(1) * GlobalGrid.tileSize);
				break;
			case 90:
			case 270:
				stripSize.x += 150f;
				stripOrigin += base.transform.forward * (layout.GetLength(0) * GlobalGrid.tileSize);
				break;
			}
			for (int l = 0; l < stripSize.x; l++)
			{
				for (int m = 0; m < stripSize.y; m++)
				{
					Vector3 stripTile = new Vector3(stripOrigin.x + dir.x * (l * GlobalGrid.tileSize), 0f, stripOrigin.z + dir.z * (m * GlobalGrid.tileSize));
					stripTile /= GlobalGrid.tileSize;
					if (shipGrid.TileIsInBounds((int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)) && !shipGrid.IsOuterTile((int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)))
					{
						Debug.DrawRay(stripTile * GlobalGrid.tileSize, Vector3.up * 2f, Color.blue, 20f);
						shipGrid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].tileWallsData.claim = TileClaim.Empty;
						shipGrid.tiles[(int)Mathf.Round(stripTile.x), (int)Mathf.Round(stripTile.z)].ResetWalls();
					}
				}
			}
		}
		if (parentRoom != null)
		{
			parentRoom.RemoveShipobject(this);
		}
		// Pooled objects have destroyed cleared, so the next DestroyObject after reuse runs in
		// full; other objects are destroyed with their GameObject.
		if (toPool)
		{
			destroyed = false;
			ResetForPool();
		}
		else
		{
			Object.Destroy(base.gameObject);
		}
	}

	/// <summary>
	/// Undoes the mirrored scale and rotation set by FlipObject or DestroyObject.
	/// </summary>
	public override void ResetForPool()
	{
		base.ResetForPool();
		base.transform.localScale = new Vector3(1f, 1f, 1f);
		base.transform.rotation = Quaternion.identity;
	}
}
