/*
 * Keeps a 2D grid of tile wall data that Unity can serialize. Before saving, it flattens the grid
 * into a 1D array plus a row count, and after loading it rebuilds the grid from them.
 */
using UnityEngine;
public class ReplaceWalls : MonoBehaviour, ISerializationCallbackReceiver
{
	public void ResizeTiles()
	{
		this.tiles = new TileWallsData[this.sizeX, this.sizeZ];
		for (int x = 0; x < this.tiles.GetLength(0); x++)
		{
			for (int z = 0; z < this.tiles.GetLength(1); z++)
			{
				this.tiles[x, z] = new TileWallsData();
			}
		}
	}

	public void OnBeforeSerialize()
	{
		if (this.tiles == null)
		{
			// A missing grid is first created at sizeX by sizeZ, so there is always something to
			// save.
			this.ResizeTiles();
		}
		int rows = this.tiles.GetLength(0);
		int columns = this.tiles.GetLength(1);
		int count = rows * columns;
		this.m_FlattendMapLayout = new TileWallsData[count];
		this.m_FlattendMapLayoutRows = rows;
		for (int i = 0; i < count; i++)
		{
			// Index i maps to (i % rows, i / rows), so the first dimension varies fastest; with 3
			// rows, i = 4 is tile [1,1].
			this.m_FlattendMapLayout[i] = this.tiles[i % rows, i / rows];
		}
	}

	public void OnAfterDeserialize()
	{
		int count = this.m_FlattendMapLayout.Length;
		int rows = this.m_FlattendMapLayoutRows;
		// Columns are recovered from the saved length and row count, which both methods must keep
		// consistent.
		int columns = count / rows;
		this.tiles = new TileWallsData[rows, columns];
		for (int i = 0; i < count; i++)
		{
			this.tiles[i % rows, i / rows] = this.m_FlattendMapLayout[i];
		}
	}

	public TileWallsData[,] tiles;

	[HideInInspector]
	[SerializeField]
	private TileWallsData[] m_FlattendMapLayout;

	[HideInInspector]
	[SerializeField]
	private int m_FlattendMapLayoutRows;

	public int sizeX = 1;

	public int sizeZ = 1;
}
