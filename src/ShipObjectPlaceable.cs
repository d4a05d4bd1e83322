using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A placeable ship part whose wall layout is stored as 2D arrays; Unity cannot serialize those, so
/// they are flattened into 1D fields before serialization and rebuilt afterwards.
/// </summary>
public class ShipObjectPlaceable : ShipObject, ISerializationCallbackReceiver
{
	[HideInInspector]
	public bool placed;

	public Sprite iconPartLayout;

	public bool StationEditorOnly;

	public PartRarity partRarity;

	public int amountInShop;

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
	/// Indexed [x, y] with dimensions taken from size in ResizeTiles; each cell carries four-entry
	/// walls, corners, wallsClaim and outerWall lists that rotation shifts together.
	/// </summary>
	public TileWallsData[,] replaceWallsData;

	[Header("Sides")]
	[Tooltip("If not 'None', object will use this side instead of it's actual side")]
	public ShipBasic.ShipGunsSide overideSide = ShipBasic.ShipGunsSide.None;

	[HideInInspector]
	public ShipBasic.ShipGunsSide side = ShipBasic.ShipGunsSide.None;

	[EnumFlags]
	public AllowedRotationEnum allowedRotation = AllowedRotationEnum.Forward;

	public int[,] partIconLayout = new int[5, 5];

	public bool BlockBuildebleForward;

	public Vector3 BlockBuildebleForwardPos;

	public Vector3 BlockBuildebleForwardDir;

	/// <summary>
	/// Flattened copies of partIconLayout and replaceWallsData; the row counts are stored so the 2D
	/// shape can be restored, with element i going to [i % rows, i / rows].
	/// </summary>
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

	public ShipBasic parentShip;

	public int cost
	{
		get
		{
			return (int)GameData.shipClasses.GetStat(level, ShipClasses.StatModType.Money);
		}
	}

	public virtual int Power
	{
		get
		{
			return power;
		}
	}

	/// <summary>
	/// Checks every footprint tile against the grid and collects the renderers of parts and walls
	/// in the way so they can be highlighted. A single failing tile makes the whole result false,
	/// but the loop carries on so overlaps stays complete.
	/// </summary>
	public virtual bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
	{
		Vector3 vector = base.transform.position;
		// Parts that need a flip are offset along z when turned to 90 degrees, so the footprint
		// starts at the same tile as the mirrored model. With size.x = 2 the shift is 2 / 2 * 3 =
		// 3 units, which is one tile.
		if (needsRotateFlip && (int)base.transform.eulerAngles.y == 90 && size.x > 1f)
		{
			vector.z += size.x / 2f * 3f;
		}
		Vector3 dir = ShipGrid.AngleToDir((int)base.transform.eulerAngles.y);
		// Works on a deep copy so that setting outer walls and rotating never touch the stored
		// layout.
		TileWallsData[,] array = GenericCopier<TileWallsData[,]>.DeepCopy(replaceWallsData);
		for (int i = 0; i < array.GetLength(0); i++)
		{
			for (int j = 0; j < array.GetLength(1); j++)
			{
				array[i, j].outerWall[0] = false;
				array[i, j].outerWall[1] = false;
				array[i, j].outerWall[2] = false;
				array[i, j].outerWall[3] = false;
				// Only cells on the border of the layout get outer walls: index 3 on the first
				// row, 1 on the last row, 0 on the first column and 2 on the last column. A 1x1
				// part gets all four.
				if (i == 0)
				{
					array[i, j].outerWall[3] = true;
				}
				if (j == 0)
				{
					array[i, j].outerWall[0] = true;
				}
				if (i == array.GetLength(0) - 1)
				{
					array[i, j].outerWall[1] = true;
				}
				if (j == array.GetLength(1) - 1)
				{
					array[i, j].outerWall[2] = true;
				}
			}
		}
		array = RotateMatrixCounterClockwise(array, (int)base.transform.eulerAngles.y);
		// list maps each visit, in order, to a cell of the rotated array; num advances once per
		// visited tile, so it has to stay in step with the k/l loops.
		List<Vector3> list = grid.AngleToDir((int)base.transform.eulerAngles.y, array.GetLength(0), array.GetLength(1));
		List<Renderer> list2 = new List<Renderer>();
		bool flag = true;
		int num = 0;
		for (int k = 0; k < array.GetLength(0); k++)
		{
			for (int l = 0; l < array.GetLength(1); l++)
			{
				// World units are three per tile. The position is scaled down and rounded to get
				// the tile index, and dir gives the sign of each axis for the current rotation.
				Vector3 vector2 = new Vector3(vector.x + dir.x * (float)(k * 3), 0f, vector.z + dir.z * (float)(l * 3));
				vector2 /= 3f;
				if (grid.TileIsInBounds((int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)))
				{
					// Inside cells need a tile that is not yet in a room, while cells marked
					// outside need a tile that already belongs to one. Both also need a compatible
					// claim and walls that can be placed.
					if (!array[(int)list[num].x, (int)list[num].z].outside)
					{
						if (!grid.GetClaimedCondition(grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].claim, array[(int)list[num].x, (int)list[num].z].claim) || !grid.CanPlaceWall(array[(int)list[num].x, (int)list[num].z], grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)]) || grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].roomNumber != 0)
						{
							flag = false;
						}
					}
					else if (!grid.GetClaimedCondition(grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].claim, array[(int)list[num].x, (int)list[num].z].claim) || !grid.CanPlaceWall(array[(int)list[num].x, (int)list[num].z], grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)]) || grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].roomNumber == 0)
					{
						flag = false;
					}
					if (!flag)
					{
						if (grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects.Count > 0)
						{
							for (int m = 0; m < grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects.Count; m++)
							{
								for (int n = 0; n < grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[m].shipObject.renderes.Count; n++)
								{
									// Hidden renderers and renderers tagged Pointer are left out,
									// so only visible geometry is reported as overlapping.
									if (grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[m].shipObject.renderes[n].enabled && grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[m].shipObject.renderes[n].gameObject.activeSelf && grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[m].shipObject.renderes[n].gameObject.tag != "Pointer")
									{
										list2.Add(grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[m].shipObject.renderes[n]);
									}
								}
							}
						}
						if (grid.TileIsInBounds((int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)) && (grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].roomNumber != 0 || grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].hasWalls))
						{
							for (int num2 = 0; num2 < grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].Walls.Length; num2++)
							{
								EventTreeSystem.ShipObjectData shipObjectData = grid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].Walls[num2];
								if (shipObjectData != null)
								{
									for (int num3 = 0; num3 < shipObjectData.shipObject.renderes.Count; num3++)
									{
										list2.Add(shipObjectData.shipObject.renderes[num3]);
									}
								}
							}
						}
					}
				}
				else
				{
					// Any tile outside the grid makes placement fail.
					flag = false;
				}
				num++;
			}
		}
		// Checks a strip 150 tiles long in front of the part, starting right after its footprint.
		// Any room or wall there blocks placement. Tiles that fall outside the grid are skipped
		// instead of failing.
		if (BlockBuildebleForward && flag)
		{
			Vector2 vector3 = new Vector2(array.GetLength(0), array.GetLength(1));
			switch ((int)base.transform.eulerAngles.y)
			{
			case 0:
			case 180:
				vector3.y += 150f;
				vector += base.transform.forward * (float)(array.GetLength(1) * 3);
				break;
			case 90:
			case 270:
				vector3.x += 150f;
				vector += base.transform.forward * (float)(array.GetLength(0) * 3);
				break;
			}
			for (int num4 = 0; (float)num4 < vector3.x; num4++)
			{
				for (int num5 = 0; (float)num5 < vector3.y; num5++)
				{
					Vector3 vector4 = new Vector3(vector.x + dir.x * (float)(num4 * 3), 0f, vector.z + dir.z * (float)(num5 * 3));
					vector4 /= 3f;
					Debug.DrawRay(vector4 * 3f, Vector3.up * 2f, Color.blue);
					if (!grid.TileIsInBounds((int)Mathf.Round(vector4.x), (int)Mathf.Round(vector4.z)))
					{
						continue;
					}
					if (grid.tiles[(int)Mathf.Round(vector4.x), (int)Mathf.Round(vector4.z)].roomNumber != 0 || grid.tiles[(int)Mathf.Round(vector4.x), (int)Mathf.Round(vector4.z)].hasWalls)
					{
						flag = false;
						for (int num6 = 0; num6 < grid.tiles[(int)Mathf.Round(vector4.x), (int)Mathf.Round(vector4.z)].Walls.Length; num6++)
						{
							EventTreeSystem.ShipObjectData shipObjectData2 = grid.tiles[(int)Mathf.Round(vector4.x), (int)Mathf.Round(vector4.z)].Walls[num6];
							if (shipObjectData2 != null)
							{
								for (int num7 = 0; num7 < shipObjectData2.shipObject.renderes.Count; num7++)
								{
									list2.Add(shipObjectData2.shipObject.renderes[num7]);
								}
							}
						}
					}
				}
			}
		}
		overlaps = list2;
		return flag;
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
	/// Only exact right angles can pass; any other yaw returns false.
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
	/// Mirrors rows while copying; the cell references are reused from the input, so FlipHorizontal
	/// on each cell changes those same objects.
	/// </summary>
	public TileWallsData[,] FlipHorizontal(TileWallsData[,] matrix)
	{
		TileWallsData[,] array = new TileWallsData[matrix.GetLength(0), matrix.GetLength(1)];
		int length = matrix.GetLength(0);
		for (int i = 0; i < array.GetLength(0); i++)
		{
			for (int j = 0; j < array.GetLength(1); j++)
			{
				array[i, j] = matrix[length - i - 1, j];
				array[length - i - 1, j] = matrix[i, j];
				array[i, j].FlipHorizontal();
			}
		}
		return array;
	}

	public TileWallsData[,] RotateMatrixCounterClockwise(TileWallsData[,] matrix, int rot)
	{
		if (rot == 0)
		{
			return matrix;
		}
		// Each step is 90 degrees, so 270 gives three quarter-turns; a value that is not a
		// multiple of 90 rounds up to the next quarter-turn.
		for (int i = 0; i < rot; i += 90)
		{
			matrix = RotateMatrixCounterClockwise(matrix);
		}
		return matrix;
	}

	/// <summary>
	/// Transposes the dimensions, so a 2x3 array becomes 3x2, then shifts each cell's four side
	/// lists by one so that entry 3 becomes entry 0. This keeps wall sides matching the new
	/// orientation.
	/// </summary>
	public TileWallsData[,] RotateMatrixCounterClockwise(TileWallsData[,] oldMatrix)
	{
		TileWallsData[,] array = new TileWallsData[oldMatrix.GetLength(1), oldMatrix.GetLength(0)];
		int num = 0;
		for (int num2 = oldMatrix.GetLength(1) - 1; num2 >= 0; num2--)
		{
			int num3 = 0;
			for (int i = 0; i < oldMatrix.GetLength(0); i++)
			{
				array[num, num3] = oldMatrix[i, num2];
				num3++;
			}
			num++;
		}
		for (int j = 0; j < array.GetLength(0); j++)
		{
			for (int k = 0; k < array.GetLength(1); k++)
			{
				array[j, k].walls.Insert(0, array[j, k].walls[3]);
				array[j, k].walls.RemoveAt(4);
				array[j, k].corners.Insert(0, array[j, k].corners[3]);
				array[j, k].corners.RemoveAt(4);
				array[j, k].wallsClaim.Insert(0, array[j, k].wallsClaim[3]);
				array[j, k].wallsClaim.RemoveAt(4);
				array[j, k].outerWall.Insert(0, array[j, k].outerWall[3]);
				array[j, k].outerWall.RemoveAt(4);
			}
		}
		return array;
	}

	public void OnBeforeSerialize()
	{
		int length = replaceWallsData.GetLength(0);
		int length2 = replaceWallsData.GetLength(1);
		int num = length * length2;
		m_FlattendMapLayout = new TileWallsData[num];
		m_FlattendMapLayoutRows = length;
		for (int i = 0; i < num; i++)
		{
			m_FlattendMapLayout[i] = replaceWallsData[i % length, i / length];
		}
		length = partIconLayout.GetLength(0);
		length2 = partIconLayout.GetLength(1);
		num = length * length2;
		flattendMapLayout = new int[num];
		flattendMapLayoutRows = length;
		for (int j = 0; j < num; j++)
		{
			flattendMapLayout[j] = partIconLayout[j % length, j / length];
		}
	}

	public void OnAfterDeserialize()
	{
		// Rebuilds the arrays with num2 rows and num / num2 columns. The same rows/columns
		// convention as OnBeforeSerialize must be kept.
		int num = m_FlattendMapLayout.Length;
		int num2 = m_FlattendMapLayoutRows;
		int num3 = num / num2;
		replaceWallsData = new TileWallsData[num2, num3];
		for (int i = 0; i < num; i++)
		{
			replaceWallsData[i % num2, i / num2] = m_FlattendMapLayout[i];
		}
		num = flattendMapLayout.Length;
		num2 = flattendMapLayoutRows;
		// A row count of zero throws on division and is swallowed here, which leaves num3 at the
		// value it had from the wall layout.
		try
		{
			num3 = num / num2;
		}
		catch
		{
		}
		partIconLayout = new int[num2, num3];
		for (int j = 0; j < num; j++)
		{
			partIconLayout[j % num2, j / num2] = flattendMapLayout[j];
		}
	}

	public virtual void OnEnterFlyMode()
	{
	}

	/// <summary>
	/// The sign of the part's stat decides the pool: positive values add to supply, negative values
	/// add to usage. Pass the negated value when removing the part.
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

	/// <summary>
	/// Adds this part's power, fuel and combat slots to the ship. DestroyObject undoes them with
	/// the same conditions, so the two must stay matched.
	/// </summary>
	public virtual void OnPlace(Ship parentShip)
	{
		this.parentShip = parentShip;
		UpdatePower(Power);
		Updatefuel(fuel);
		if (GetType() == typeof(WeaponObject) || GetType().IsSubclassOf(typeof(WeaponObject)) || GetType() == typeof(ShieldObject))
		{
			parentShip.usedCombatSlots += (int)level;
		}
		placed = true;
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
		// An override side skips the rotation-based side lookup and returns early, but only after
		// the roof setup above has run.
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

	public void FlipObject()
	{
		if ((int)base.transform.eulerAngles.y == 90)
		{
			base.transform.localScale = new Vector3(-1f, 1f, 1f);
		}
	}

	/// <summary>
	/// The part is returned to the player before the destroyed guard, so a repeated call still
	/// gives the part back again.
	/// </summary>
	public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		if (givePart)
		{
			PlayerData.GivePart(ID, 1);
		}
		if (destroyed)
		{
			return;
		}
		destroyed = true;
		UpdatePower(-Power);
		Updatefuel(-fuel);
		if (parentShip != null && (GetType() == typeof(WeaponObject) || GetType().IsSubclassOf(typeof(WeaponObject)) || GetType() == typeof(ShieldObject)))
		{
			((Ship)parentShip).usedCombatSlots -= (int)level;
		}
		Vector3 vector = (Vector3)shipObjectData.gridPosition * 3;
		TileWallsData[,] array = GenericCopier<TileWallsData[,]>.DeepCopy(replaceWallsData);
		int num = (int)base.transform.eulerAngles.y;
		// Flipped parts at 0 or 180 degrees are turned into a mirrored 270 or 90, matching the
		// orientation used when they were placed, so the footprint removed is the one that was
		// claimed.
		if (needsRotateFlip)
		{
			switch (num)
			{
			case 0:
				base.transform.localEulerAngles = new Vector3(0f, 270f, 0f);
				base.transform.localScale = new Vector3(-1f, 1f, 1f);
				num = 270;
				array = FlipHorizontal(array);
				array = RotateMatrixCounterClockwise(array, num);
				break;
			case 180:
				base.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
				base.transform.localScale = new Vector3(-1f, 1f, 1f);
				num = 90;
				array = FlipHorizontal(array);
				array = RotateMatrixCounterClockwise(array, num);
				break;
			case 90:
			case 270:
				array = RotateMatrixCounterClockwise(array, num);
				break;
			}
		}
		else
		{
			array = RotateMatrixCounterClockwise(array, num);
		}
		Vector3 dir = Tile.AngleToGridDir(num);
		int num2 = 0;
		for (int i = 0; i < array.GetLength(0); i++)
		{
			for (int j = 0; j < array.GetLength(1); j++)
			{
				Vector3 vector2 = new Vector3(vector.x + dir.x * (float)(i * 3), 0f, vector.z + dir.z * (float)(j * 3));
				vector2 /= 3f;
				Debug.DrawRay(vector2 * 3f, Vector3.up * 3f, Color.green, 20f);
				// If this part's entry is not found, index 0 is removed.
				int num3 = 0;
				for (int k = 0; k < shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects.Count; k++)
				{
					if (shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].ShipObjects[k] == shipObjectData)
					{
						num3 = k;
					}
				}
				bool floorData = shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].floorData;
				bool roofData = shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].roofData;
				if (num3 >= shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].tileWallsDatas.Count)
				{
					Debug.Log("error " + num3);
				}
				else
				{
					shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].tileWallsDatas.RemoveAt(num3);
				}
				if (updateWalls)
				{
					shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].UpdateWalls();
				}
				if (floorData)
				{
					shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].UpdateFloor();
				}
				if (roofData)
				{
					shipGrid.tiles[(int)Mathf.Round(vector2.x), (int)Mathf.Round(vector2.z)].UpdateRoof();
				}
				num2++;
			}
		}
		Vector3 vector3 = base.transform.position;
		// Releases the forward strip that was blocked on placement, but skips outer tiles.
		if (BlockBuildebleForward)
		{
			Vector2 vector4 = new Vector2(array.GetLength(0), array.GetLength(1));
			switch (num)
			{
			case 0:
			case 180:
				vector4.y += 150f;
				vector3 += base.transform.forward * (float)(array.GetLength(1) * 3);
				break;
			case 90:
			case 270:
				vector4.x += 150f;
				vector3 += base.transform.forward * (float)(array.GetLength(0) * 3);
				break;
			}
			for (int l = 0; (float)l < vector4.x; l++)
			{
				for (int m = 0; (float)m < vector4.y; m++)
				{
					Vector3 vector5 = new Vector3(vector3.x + dir.x * (float)(l * 3), 0f, vector3.z + dir.z * (float)(m * 3));
					vector5 /= 3f;
					if (shipGrid.TileIsInBounds((int)Mathf.Round(vector5.x), (int)Mathf.Round(vector5.z)) && !shipGrid.IsOuterTile((int)Mathf.Round(vector5.x), (int)Mathf.Round(vector5.z)))
					{
						Debug.DrawRay(vector5 * 3f, Vector3.up * 2f, Color.blue, 20f);
						shipGrid.tiles[(int)Mathf.Round(vector5.x), (int)Mathf.Round(vector5.z)].tileWallsData.claim = TileClaim.Empty;
						shipGrid.tiles[(int)Mathf.Round(vector5.x), (int)Mathf.Round(vector5.z)].ResetWalls();
					}
				}
			}
		}
		if (parentRoom != null)
		{
			parentRoom.RemoveShipobject(this);
		}
		// Pooled parts have the destroyed flag cleared so the same object can be placed and
		// removed again.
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

	public override void ResetForPool()
	{
		base.ResetForPool();
		base.transform.localScale = new Vector3(1f, 1f, 1f);
		base.transform.rotation = Quaternion.identity;
	}
}
