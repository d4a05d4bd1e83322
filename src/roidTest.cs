/*
 * Draws one mesh at each point of a sizeX by sizeZ grid every frame. The points are scattered by a
 * seeded generator, so the same seed gives the same layout.
 */
using UnityEngine;
using System;

public class roidTest : MonoBehaviour
{

	public Mesh mesh;
	public Material material;
	System.Random random;
	public int sizeX;
	public int sizeZ;
	public int resolution;
	Vector3 pos;

	public int seed;

	public Vector3[,] grid;

	// Use this for initialization
	void Start ()
    {
		SetGrid ();		
	}

	void SetGrid()
	{
		random = new System.Random(seed);

		grid = new Vector3[sizeX ,sizeZ];

		for (int x = 0; x < sizeX; x++) {
			for (int z = 0; z < sizeZ; z++) {
				// Next(-20, 20) returns -20 to 19, and only that offset is scaled by resolution:
				// with resolution 2 the x value spans x-40 to x+38. y stays 0.
				pos.x = x + random.Next(-20, 20) * resolution;
				pos.z = z + random.Next(-20, 20) * resolution;

				grid [x, z] = pos;
			}
		}
	}

	void Update()
	{
		// Rebuilds the grid when the size fields are changed while running.
		if (sizeX != grid.GetLength (0) || sizeZ != grid.GetLength (1)) {
			SetGrid ();
		}

		for (int x = 0; x < sizeX; x++) {
			for (int z = 0; z < sizeZ; z++) {
				Graphics.DrawMesh (mesh, grid [x, z], transform.rotation, material, 0);
			}
		}
	}
}
