/*
 * A railgun extension: segments form a doubly linked chain behind a RailgunPart, each linked to
 * the segment or head directly in front of it. CanPlace checks three tiles along the forward axis:
 * the segment's own tile, the tile behind, which must be unclaimed, and the tile in front, which
 * must hold a railgun part or extension. OnPlace links the new segment into that chain. Destroying
 * a segment removes every segment behind it, and Count measures the chain from a segment backward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
public class RailgunExtension : ShipObjectPlaceable
{
	public override bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
	{
		List<Renderer> list = new List<Renderer>();
		base.CanPlace(out list, grid);
		bool canPlace = true;
		Vector3 position = base.transform.position;
		// For a rotate-flip object turned to 90 degrees and wider than one tile, the pivot is
		// pulled back by half its width, so the rounding below lands on the anchor tile; size.x 2
		// moves it back exactly one tile.
		if (this.needsRotateFlip && (int)base.transform.eulerAngles.y == 90 && this.size.x > 1f)
		{
			position.z -= this.size.x / 2f * GlobalGrid.tileSize;
		}
		Vector3 gridPos = new Vector3(position.x, 0f, position.z);
		gridPos /= GlobalGrid.tileSize;
		ShipGrid shipGrid = ShipBuilder.currentShip.shipGrid;

		int x = (int)Mathf.Round(gridPos.x);
		int z = (int)Mathf.Round(gridPos.z);
		if (shipGrid.TileIsInBounds((float)x, (float)z))
		{
			// Own tile: a wall in slot 2, or any railgun part or extension already here, blocks
			// placement, and its renderers are reported as overlaps.
			var tile = shipGrid.tiles[x, z];
			if (tile.Walls[2] != null)
			{
				list.AddRange(tile.Walls[2].shipObject.renderes);
				canPlace = false;
			}
			for (int i = 0; i < tile.ShipObjects.Count; i++)
			{
				if (IsRailgunObject(tile.ShipObjects[i].shipObject))
				{
					list.AddRange(tile.ShipObjects[i].shipObject.renderes);
					canPlace = false;
				}
			}
		}

		// gridPos is in tile units, so subtracting forward steps one tile back; anything on a
		// claimed tile there blocks placement.
		gridPos -= base.transform.forward;
		x = (int)Mathf.Round(gridPos.x);
		z = (int)Mathf.Round(gridPos.z);
		if (shipGrid.TileIsInBounds((float)x, (float)z) && shipGrid.tiles[x, z].claim != TileClaim.Empty)
		{
			var tile = shipGrid.tiles[x, z];
			for (int i = 0; i < tile.ShipObjects.Count; i++)
			{
				list.AddRange(tile.ShipObjects[i].shipObject.renderes);
			}
			canPlace = false;
		}

		// Adding twice forward moves from the tile behind to the tile in front. That tile must be
		// on the grid and hold a railgun object, so a segment only fits directly behind an
		// existing head or segment.
		gridPos += base.transform.forward * 2f;
		x = (int)Mathf.Round(gridPos.x);
		z = (int)Mathf.Round(gridPos.z);
		if (shipGrid.TileIsInBounds((float)x, (float)z))
		{
			var tile = shipGrid.tiles[x, z];
			bool attached = false;
			for (int i = 0; i < tile.ShipObjects.Count; i++)
			{
				if (IsRailgunObject(tile.ShipObjects[i].shipObject))
				{
					attached = true;
				}
			}
			if (!attached)
			{
				canPlace = false;
			}
		}
		else
		{
			canPlace = false;
		}

		if (canPlace)
		{
			// On success, any renderers that the base check left in the list are discarded.
			list.Clear();
		}
		overlaps = list;
		return canPlace;
	}

	private static bool IsRailgunObject(object shipObject)
	{
		// The types must match exactly, so subclasses of either type do not count.
		Type type = shipObject.GetType();
		return type == typeof(RailgunPart) || type == typeof(RailgunExtension);
	}

	public override void OnPlace(Ship parentShip)
	{
		// Reads the tile in front, truncating to ints, and links to the first railgun object found
		// there: a RailgunPart becomes the parent, with this as its firstPart; an extension
		// becomes forwardPart, takes this as its backwardPart and shares its parent.
		Vector3 frontPos = (Vector3)this.shipObjectData.gridPosition + base.transform.forward;
		var tile = parentShip.shipGrid.tiles[(int)frontPos.x, (int)frontPos.z];
		for (int i = 0; i < tile.ShipObjects.Count; i++)
		{
			ShipObject shipObject = tile.ShipObjects[i].shipObject;
			if (shipObject.GetType() == typeof(RailgunPart))
			{
				this.parent = (RailgunPart)shipObject;
				this.parent.firstPart = this;
				break;
			}
			if (shipObject.GetType() == typeof(RailgunExtension))
			{
				RailgunExtension extension = (RailgunExtension)shipObject;
				this.forwardPart = extension;
				extension.backwardPart = this;
				this.parent = extension.parent;
				break;
			}
		}
		base.OnPlace(parentShip);
	}

	public override void DestroyObject()
	{
		base.DestroyObject();
	}

	public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
	{
		// The rear of the chain is destroyed first, recursively, so removing one segment removes
		// every segment behind it.
		if (this.backwardPart != null)
		{
			this.backwardPart.DestroyObject(ref shipGrid, updateWalls, givePart);
		}
		this.backwardPart = null;
		// Only the first segment has no forwardPart, so removing it unhooks the head; any other
		// segment unhooks itself from the segment in front.
		if (this.forwardPart == null)
		{
			this.parent.firstPart = null;
		}
		else
		{
			this.forwardPart.backwardPart = null;
		}
		base.DestroyObject(ref shipGrid, updateWalls, givePart);
	}

	public int Count(int value)
	{
		// Adds this segment and every segment behind it to value; a first segment with two behind
		// it, called with 0, returns 3.
		value++;
		if (this.backwardPart != null)
		{
			return this.backwardPart.Count(value);
		}
		return value;
	}

	private RaycastHit hit;

	public RailgunPart parent;

	/// <summary>
	/// Next segment away from the head; null at the tail.
	/// </summary>
	public RailgunExtension backwardPart;

	/// <summary>
	/// Segment toward the head; null for the first segment, which the head holds as firstPart
	/// instead.
	/// </summary>
	public RailgunExtension forwardPart;
}
