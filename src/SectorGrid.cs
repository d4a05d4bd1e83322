/*
 * Stores a 40 by 40 grid of SceneTile flags for a sector and picks spawn positions from it. Unity
 * does not serialize 2D arrays, so OnBeforeSerialize flattens tiles column by column into
 * m_FlattendMapLayout with the row count, and OnAfterDeserialize rebuilds the grid from them;
 * serializedTiles converts to and from a jagged array. The pickers choose a random tile with the
 * wanted flag that is not blocked. SetBlock and ResetBlocked change blocking and clear the cached
 * mission list, and GetBlock searches only a small circle around a position.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SectorGrid: ISerializationCallbackReceiver {
	
	/// <summary>
	/// Elements start as null until OnAfterDeserialize or an assignment fills them, and the pickers
	/// read every entry.
	/// </summary>
	[HideInInspector]
	public SceneTile[,] tiles = new SceneTile[40,40];

	#region oldSerialization
	//Used for Unity Serialization
	[SerializeField, HideInInspector]
	private SceneTile[] m_FlattendMapLayout;
	
	//Used for Unity Serialization
	[HideInInspector, SerializeField]
	private int m_FlattendMapLayoutRows;
	#endregion

	#region new serialization
	[HideInInspector]
	public SceneTile[][] serializedTiles
	{
		get
		{
			return convertToJaggedArray(tiles);
		}
		set
		{
			tiles = convertTo2DArray(value);
		}
	}

	private static T[][] convertToJaggedArray<T>(T[,] multiArray)
	{
		int rows = multiArray.GetLength(0);
		int columns = multiArray.GetLength(1);
		T[][] jaggedArray = new T[rows][];
		for (int i = 0; i < rows; i++)
		{
			 jaggedArray[i] = new T[columns];
			 for (int j = 0; j < columns; j++)
			 {
				  jaggedArray[i][j] = multiArray[i, j];
			 }
		}
		return jaggedArray;
	}

	private static T[,] convertTo2DArray<T>(T[][] multiArray)
	{
		// Needs at least one row; every row is read up to row 0's length.
		T[,] _2dArray = new T[multiArray.Length, multiArray[0].Length];
		for (int i = 0; i < multiArray.Length; i++)
		{
			 for (int j = 0; j < multiArray[0].Length; j++)
			 {
				  _2dArray[i, j] = multiArray[i][j];
			 }
		}
		return _2dArray;
	}

	public void OnBeforeSerialize ()
	{
		int rows = tiles.GetLength(0);
		int cols = tiles.GetLength(1);
		int size = rows * cols;
		m_FlattendMapLayout = new SceneTile[size];
		
		m_FlattendMapLayoutRows = rows;

		for (int i = 0; i < size; i++) 
		{
			// Index i maps to row i % rows and column i / rows, so with 40 rows index 40 is tile
			// [0,1] and index 41 is [1,1].
			m_FlattendMapLayout[i] = tiles[i % rows, i / rows];
		}
	}

	public void OnAfterDeserialize ()
	{		
		if (m_FlattendMapLayout == null)
		{
			return;
		}
		
		int size = m_FlattendMapLayout.Length;
		int rows = m_FlattendMapLayoutRows;
		// Columns come from the stored row count, so 1600 entries over 40 rows give 40 columns; a
		// stored row count of zero divides by zero.
		int cols = size / rows;
		tiles = new SceneTile[rows,cols];

		for (int i = 0; i < size; i++) 
		{
			tiles[i % rows, i / rows] = m_FlattendMapLayout[i];
		}
	}
	#endregion

	#region missionSpawnPoints
	/// <summary>
	/// Cached free mission tiles, rebuilt after blocking changes.
	/// </summary>
	List<Vector3> missionSpawnPoints;
	#endregion

	public Vector3 GetRandomMissionSpawnPoint()
	{
		// With no free mission tile the list stays empty, is rescanned on every call, and indexing
		// it throws ArgumentOutOfRangeException.
		if (missionSpawnPoints == null || missionSpawnPoints.Count == 0)
		{
			missionSpawnPoints = new List<Vector3> ();
			for (int row = 0; row < tiles.GetLength (0); row++) {
				for (int col = 0; col < tiles.GetLength (1); col++) {
					if (tiles [row, col].missionSpawn && !tiles[row, col].blocked) {
						// Points are grid indices, row as x and column as z, not world positions.
						missionSpawnPoints.Add (new Vector3 (row, 0, col));
					}
				}
			}
		}
		return missionSpawnPoints[Random.Range(0,missionSpawnPoints.Count)];
	}
	
	public Vector3 GetRandomEncounterPoint(bool gridPos = true, bool invert = false)
	{			
		List<Vector3> spawnPoints = new List<Vector3>();
		for(int x = 0; x < tiles.GetLength(0); x++)
		{
			for(int z = 0; z < tiles.GetLength(1); z++)
			{
				// invert selects tiles without the encounter flag and ignores blocked.
				if(invert)
				{
					if(!tiles[x,z].randomEncounter)
					{
						spawnPoints.Add(new Vector3(x,0,z));
					}		
				}
				else
				{
					if(tiles[x,z].randomEncounter && !tiles[x,z].blocked)
					{
						spawnPoints.Add(new Vector3(x,0,z));
					}
				}
			}
		}
		
		if(spawnPoints.Count > 0)
		{
			if(gridPos)
				return spawnPoints[Random.Range(0,spawnPoints.Count)];
			else
			{
				Vector3 temp= spawnPoints[Random.Range(0,spawnPoints.Count)];
				// Converts grid indices to world units at 1000 per tile, so tile (0,0) gives
				// (-19500,0,19500) and tile (39,39) gives (19500,0,-19500).
				temp.x = ((temp.x - 20) * 1000) + 500;
				temp.y = 0;
				temp.z = ((40 - temp.z - 20) * 1000) - 500;
				return temp; 
			}
		}
		else
		{
			// Vector3.zero is returned when nothing matches, the same value as grid tile (0,0).
			return Vector3.zero;
		}
	}
	
	public void ResetBlocked()
	{
		missionSpawnPoints = null;
		for(int x = 0; x < tiles.GetLength(0); x++)
		{
			for(int z = 0; z < tiles.GetLength(1); z++)
			{
				tiles[x,z].blocked = false;
			}
		}
	}
	
	public void SetBlock(Vector3 pos, bool value)
	{
		missionSpawnPoints = null;
		// Marks every tile inside a circle of radius 3, 29 tiles when away from the edges.
		int radius = 3;
		for(int x = -radius; x <= radius; x++)
		{
			for(int y = -radius; y <= radius; y++)
			{
				// is this tile inside the radius?
				if (x * x + y * y <= radius * radius)
				{    
					// The loop variable y offsets the x index and x offsets z; the circle is
					// symmetric, so the covered tiles are the same.
					int xPos = (int)pos.x+y;
					int zPos = (int)pos.z+x;
					// check for array bounds, then set the blocked state
					if (xPos >= 0 && xPos < tiles.GetLength(0) && zPos >= 0 && zPos < tiles.GetLength(1))
					{
						tiles[xPos,zPos].blocked = value;					 
					}
				}
			}
		}
	}
	
	public Vector3 GetBlock(Vector3 pos, SceneTile.Type type, bool ignoreBlocked)
	{
		List<Vector3> posses = new List<Vector3>();
		// Radius 2 covers up to 13 tiles around pos.
		int radius = 2;
		
		for(int x = -radius; x <= radius; x++)
		{
			for(int y = -radius; y <= radius; y++)
			{
				// is this tile inside the radius?
				if (x * x + y * y <= radius * radius)
				{    
					int xPos = (int)pos.x+y;
					int zPos = (int)pos.z+x;
					// check for array bounds
					if (xPos >= 0 && xPos < tiles.GetLength(0) && zPos >= 0 && zPos < tiles.GetLength(1))
					{
						switch (type)
						{
						case SceneTile.Type.Encounter:
							if (tiles [xPos, zPos].randomEncounter)
							{
								// The condition reduces to ignoreBlocked || !blocked.
								if (ignoreBlocked || (!ignoreBlocked &&!tiles [xPos, zPos].blocked)) {
									posses.Add (new Vector3 (xPos, 0, zPos));
								}
							}						
							break;
						case SceneTile.Type.Mission:
							if (tiles [xPos, zPos].missionSpawn)
							{
								if (ignoreBlocked || (!ignoreBlocked && !tiles [xPos, zPos].blocked)) {
									posses.Add (new Vector3 (xPos, 0, zPos));
								}
							}							
							break;
						}
					}
				}
			}
		}
		if(posses.Count > 0)
		{
			return posses[Random.Range(0, posses.Count)];
		}
		
		return Vector3.zero;
	}
}
