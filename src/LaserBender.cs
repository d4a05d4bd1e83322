/*
 * Lens part that bends a beam traced by LaserCaster across the ship grid. It may only be placed on
 * a tile a beam already crosses. It takes that tile's beam direction as the one it accepts and
 * turns itself until its rotation fits that direction. On placement it works out, from that
 * direction and its rotation, which way it sends the beam on. Its static placeing flag tells
 * casters to draw their beam preview while a lens is being placed.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserBender : ShipObjectPlaceable
{
    /// <summary>
    /// Shared by every lens. It is set on select and cleared on deselect, and
    /// LaserCaster.FindLasers reads it to toggle its preview lines.
    /// </summary>
    public static bool placeing = false;

    public EventTreeSystem.LaserBenderData data = new EventTreeSystem.LaserBenderData();


    public override EventTreeSystem.ShipObjectData shipObjectData
    {
        get
        {
            // The getter refreshes ID and rotation before returning. Rotation is rounded and
            // wrapped, so 359.6 becomes 0 and 90.2 becomes 90.
            data.ID = ID;
            data.rotiation = Mathf.RoundToInt(transform.eulerAngles.y) % 360;
            data.shipObject = this;
            return data;
        }
        set
        {
            // Only data of exactly LaserBenderData replaces the stored data; anything else is
            // ignored, but the stored data is still bound to this object.
            if (value.GetType() == typeof(EventTreeSystem.LaserBenderData))
            {
                data = (EventTreeSystem.LaserBenderData)value;
            }
            data.shipObject = this;
        }
    }


    // Use this for initialization
    public override void Start()
    {
        base.Start();
    }

    public override void DestroyObject()
    {
        base.DestroyObject();
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }

    public override void OnDeselect()
    {
        placeing = false;
        base.OnDeselect();
    }

    public override void OnSelect()
    {
        placeing = true;
        base.OnSelect();
    }

    public override bool CanPlace(out List<Renderer> overlaps, ShipGrid grid)
    {
        var v = base.CanPlace(out overlaps, grid);
        var v2 = false;

        Vector3 pos = transform.position;

        // For a part rotated to 90 and wider than one tile, the checked point shifts half the
        // width in tiles along negative z.
        if (needsRotateFlip)
        {
            if ((int)transform.eulerAngles.y == 90 && size.x > 1)
            {
                pos.z -= (size.x / 2) * GlobalGrid.tileSize;
            }
        }

        Vector3 buildingpos = new Vector3(pos.x, 0, pos.z);
        // World position divided by tile size and rounded gives the tile index; x 7.9 with tile
        // size 2 gives 3.95, so tile 4.
        buildingpos /= GlobalGrid.tileSize;

        if (ShipBuilder.currentShip.shipGrid.TileIsInBounds((int)Mathf.Round(buildingpos.x), (int)Mathf.Round(buildingpos.z)))
        {
            // A non-zero laserDir means a caster's traced beam passes over this tile moving in
            // that direction; the lens records it as its incoming direction.
            if (ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(buildingpos.x), (int)Mathf.Round(buildingpos.z)].laserDir != Vector2.zero)
            {
                // Can place -> set direction

                data.recieveLaserDirection = ShipBuilder.currentShip.shipGrid.tiles[(int)Mathf.Round(buildingpos.x), (int)Mathf.Round(buildingpos.z)].laserDir;

                bool rotationIsOK = IsRoationAllowed();
                // Turns the lens 90 degrees at a time until its rotation suits the incoming
                // direction.
                while (!rotationIsOK)
                {
                    transform.eulerAngles -= new Vector3(0, 90, 0);
                    rotationIsOK = IsRoationAllowed();
                }

                v2 = true;
            }
        }

        

        return v && v2;
    }

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);
        // assumes that the tile it is on has the correct direction
        if (data.recieveLaserDirection == Vector2.zero)
        {
            // Falls back to the beam direction of the tile at the stored grid position when
            // CanPlace set none.
            data.recieveLaserDirection = parentShip.shipGrid.tiles[(int)shipObjectData.gridPosition.x, (int)shipObjectData.gridPosition.z].laserDir;
        }
        // AllowdEntrance compares against setDirection, so a beam is let in only when it travels
        // the same way as the beam seen at placement.
        data.setDirection = data.recieveLaserDirection;

        // determine laser destination by looking at where the laser connects to = recieveLaserGirection

        switch ((int)data.recieveLaserDirection.x) // x
        {
            case 0: //x
                switch ((int)data.recieveLaserDirection.y) // y
                {
                    case -1: // left

                        switch ((int)transform.eulerAngles.y) // rotation
                        {
                            case 0:
                                data.dir = new Vector2(-1, 0);
                                break;
                            case 90:
                                data.dir = new Vector2(1, 0);
                                break;
                        }

                        break;
                    case 1: // right

                        switch ((int)transform.eulerAngles.y) // rotation
                        {
                            case 270:
                            case -90:
                                data.dir = new Vector2(-1, 0);
                                break;
                            case 180:
                                data.dir = new Vector2(1, 0);
                                break;
                        }

                        break;
                }
                break;
            case -1 : //z
                switch ((int)transform.eulerAngles.y) // rotation
                {
                    case 90:
                        data.dir = new Vector2(0, 1);
                        break;
                    case 180:
                        data.dir = new Vector2(0, -1);
                        break;
                }
                break;
            case 1: // z
                switch ((int)transform.eulerAngles.y) // rotation
                {
                    case 0:
                        data.dir = new Vector2(0, 1);
                        break;
                    case 270:
                    case -90:
                        data.dir = new Vector2(0, -1);
                        break;
                }
                break;
        }
    }

    /// <summary>
    /// True only for a beam moving in exactly the direction recorded at placement.
    /// </summary>
    public bool AllowdEntrance(Vector2 fromDir)
    {
        return data.setDirection == fromDir;
    }

    public override bool IsRoationAllowed()
    {
        // Limits the lens to two rotations for each incoming direction; the base class then checks
        // the current rotation against allowedRotation.
        switch ((int)data.recieveLaserDirection.x)
        {
            case 0:
                switch ((int)data.recieveLaserDirection.y)
                {
                    case -1: // left

                        allowedRotation = AllowedRotationEnum.Forward | AllowedRotationEnum.Right;

                        break;
                    case 1: // right

                        allowedRotation = AllowedRotationEnum.Back | AllowedRotationEnum.Left;
                        
                        break;
                }
                break;
            case -1: //z

                allowedRotation = AllowedRotationEnum.Right | AllowedRotationEnum.Back;

                break;
            case 1: // z

                allowedRotation = AllowedRotationEnum.Forward | AllowedRotationEnum.Left;

                break;
        }

        return base.IsRoationAllowed();
    }
}
