/*
 * Serializable per-tile record holding floor, roof and outside flags, a claim, and four-entry bool
 * lists for outer walls, walls, wall claims and corners. Both constructors fill every list with
 * exactly four false entries, so indexes 0 to 3 used by FlipHorizontal always exist on a new
 * instance. The second constructor also stores the given claim. FlipHorizontal mirrors the tile in
 * place.
 */
using System;
using System.Collections.Generic;




[Serializable]
public class TileWallsData
{
	public bool floor;

	public bool roof;

	public bool outside;

	public TileClaim claim;

	public List<bool> outerWall;

	public List<bool> walls;

	public List<bool> wallsClaim;

	public List<bool> corners;

	/// <summary>
	/// Leaves claim at its field default.
	/// </summary>
	public TileWallsData()
	{
		this.outerWall = new List<bool>();
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.walls = new List<bool>();
		this.walls.Add(false);
		this.walls.Add(false);
		this.walls.Add(false);
		this.walls.Add(false);
		this.wallsClaim = new List<bool>();
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.corners = new List<bool>();
		this.corners.Add(false);
		this.corners.Add(false);
		this.corners.Add(false);
		this.corners.Add(false);
	}

	public TileWallsData(TileClaim claim)
	{
		this.outerWall = new List<bool>();
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.outerWall.Add(false);
		this.walls = new List<bool>();
		this.walls.Add(false);
		this.walls.Add(false);
		this.walls.Add(false);
		this.walls.Add(false);
		this.wallsClaim = new List<bool>();
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.wallsClaim.Add(false);
		this.corners = new List<bool>();
		this.corners.Add(false);
		this.corners.Add(false);
		this.corners.Add(false);
		this.corners.Add(false);
		this.claim = claim;
	}

	/// <summary>
	/// A mirror swaps sides 1 and 3 and leaves 0 and 2. Corners swap 0 with 1 and 2 with 3.
	/// wallsClaim swaps sides 1 and 3 along with walls.
	/// </summary>
	public void FlipHorizontal()
	{
		// Each swap goes through a temporary, so calling FlipHorizontal twice restores the
		// original values.
		bool wall = this.walls[3];
		this.walls[3] = this.walls[1];
		this.walls[1] = wall;
		bool outer = this.outerWall[3];
		this.outerWall[3] = this.outerWall[1];
		this.outerWall[1] = outer;
		bool wallClaim = this.wallsClaim[3];
		this.wallsClaim[3] = this.wallsClaim[1];
		this.wallsClaim[1] = wallClaim;
		bool corner = this.corners[1];
		this.corners[1] = this.corners[0];
		this.corners[0] = corner;
		corner = this.corners[2];
		this.corners[2] = this.corners[3];
		this.corners[3] = corner;
	}
}
