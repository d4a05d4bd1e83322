/*
 * Laser weapon whose beams are traced over the ship grid. Each LaserPoint starts a beam at the
 * caster's tile. FindLasers follows it tile by tile over room tiles, marking each tile's laserDir,
 * turning at lenses that accept it and stopping at a cannon. Cannons facing along the beam are
 * collected, and floor cables are laid back to the previous lens or the caster. These marks also
 * tell LaserBender where it may be placed, and every rebuild first clears the previous marks.
 * Aiming, activation and heat or ammo use are spread over the collected cannons, which all fire in
 * one volley.
 */
using System.Collections.Generic;
using UnityEngine;

public class LaserCaster : WeaponObject
{
    public GameObject floorBeamStraight;

    public List<LaserCannon> cannons;

    public float height;

    public override float maxAIRange
    {
        get
        {
            return 320;
        }
    }

    public override float minimalAIRange
    {
        get
        {
            return 100;
        }
    }

    /// <summary>
    /// Beam starts. Each keeps the tiles its last trace visited in checkedPoints, which are cleared
    /// on the next trace and on destroy.
    /// </summary>
    public List<LaserPoint> points = new List<LaserPoint>();
    /// <summary>
    /// Pooled cable instances, one for each entry of partsPos.
    /// </summary>
    public List<GameObject> parts = new List<GameObject>();

    /// <summary>
    /// Tile and direction of each cable, kept at matching indices by BackTrack.
    /// </summary>
    public List<Vector2> partsPos = new List<Vector2>();
    public List<Vector2> partsDir = new List<Vector2>();

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);
        placed = true;
    }

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);
    }

    public override void PreConvertInit()
    {
        base.PreConvertInit();
        // Traces the beams first, so the cable pool is complete before it is reparented to the
        // caster.
        FindLasers();

        for (int i = 0; i < parts.Count; i++)
        {
            parts[i].transform.SetParent(transform);
            parts[i].layer = 20;
            parts[i].GetComponentInChildren<Transform>().gameObject.layer = 20;
        }
    }

    public override void ShipBuilderUpdate()
    {
        FindLasers();
    }

    public void FindLasers()
    {
        // The previous trace's tiles are unmarked first, so the new trace is not blocked by its
        // own old beam.
        for (int i = 0; i < points.Count; i++)
        {
            // clear last checked
            for (int j = 0; j < points[i].checkedPoints.Count; j++)
            {
                
                ((Ship)parentShip).shipGrid.tiles[(int)points[i].checkedPoints[j].x, (int)points[i].checkedPoints[j].y].laserDir = Vector2.zero;
            }
            // clear checked list
            points[i].checkedPoints.Clear();
        }

        partsDir.Clear();
        partsPos.Clear();

        cannons.Clear();

        // An unplaced caster stops after clearing, leaving no marked tiles and no cannons.
        if (!placed)
        {
            // quit checking because it is not on the ship yet
            return;
        }

        for (int i = 0; i < points.Count; i++)
        {
            // Every beam starts at the caster's own tile; Findpath steps off it before checking
            // anything.
            Vector2 origin = new Vector2(shipObjectData.gridPosition.x, shipObjectData.gridPosition.z);
            Findpath(origin, points[i].direction, points[i]);

        }

        AddFloorBeamStraight();

        // Preview lines are shown only while a lens or cannon is being placed. Each runs from the
        // caster through every visited tile at height.
        if (LaserBender.placeing || LaserCannon.placeing)
        {
            for (int i = 0; i < points.Count; i++)
            {
                // One position for the caster plus one for each visited tile, so 4 visited tiles
                // give 5 points.
                points[i].renderer.positionCount = points[i].checkedPoints.Count + 1;
                points[i].renderer.enabled = true;
                points[i].renderer.SetPosition(0, new Vector3(shipObjectData.gridPosition.x, height, shipObjectData.gridPosition.z) * GlobalGrid.tileSize);
                for (int j = 0; j < points[i].checkedPoints.Count; j++)
                {
                    points[i].renderer.SetPosition(j + 1, new Vector3(points[i].checkedPoints[j].x, height, points[i].checkedPoints[j].y) * GlobalGrid.tileSize);
                }
            }
        }
        else
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i].renderer.enabled = false;
            }
        }
    }

    /// <summary>
    /// Walks a beam from pos one tile per step along dir. A tile is taken only if it is in bounds,
    /// belongs to a room and carries no beam yet, so two beams never share a tile. Example: caster
    /// at (2,2) with direction (1,0), floor at (3,2) and (4,2) and a cannon facing +x at (5,2).
    /// Then (3,2) and (4,2) are marked, the cannon is collected, and BackTrack lays cables on
    /// (5,2), (4,2) and (3,2).
    /// </summary>
    void Findpath(Vector2 pos, Vector2 dir, LaserPoint p)
    {
        if (dir == Vector2.zero)
        {
            return;
        }

        for (; ; )
        {
            pos += dir;

            // check if grid position is ok
            Ship thisShip = (Ship)parentShip;

            if (thisShip.shipGrid.TileIsInBounds(pos.x, pos.y) && thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].roomNumber > 0 && thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].laserDir == Vector2.zero)
            {
                p.checkedPoints.Add(pos);

                // Objects other than a cannon or lens let the beam pass. The type test is exact,
                // so subclasses also pass through.
                if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects.Count > 0)
                {
                    // found Cannon/Lens/Heat etc

                    for (int i = 0; i < thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects.Count; i++)
                    {
                        // The first cannon or lens in the tile's list ends this trace. A cannon is
                        // collected only when its forward equals the beam direction; a cannon
                        // facing elsewhere just blocks the beam. BackTrack starts one tile past
                        // the cannon, so its first step lands on the cannon tile and that tile
                        // gets a cable too.
                        if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject.GetType() == typeof(LaserCannon))
                        {
                            // found cannon

                            if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject.transform.forward == new Vector3(dir.x, 0, dir.y))
                            {
                                // correct direction cannon
                                cannons.Add((LaserCannon)thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject);
                                // calls cables to attach to this object
                                BackTrack(pos + dir, -dir);

                            }

                            // end finding path
                            return;
                        }
                        else if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject.GetType() == typeof(LaserBender))
                        {
                            // found Lens

                            LaserBender temp = (LaserBender)thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject;

                            // A lens that rejects the direction blocks the beam. One that accepts
                            // it continues the trace along its outgoing direction, and the segment
                            // before the lens gets cables whether or not that continuation reaches
                            // a cannon.
                            if (temp.AllowdEntrance(dir))
                            {

                                // next step
                                Findpath(pos, temp.data.dir, p);

                                BackTrack(pos, -dir);

                            }


                            return;
                        }

                    }
                }

                // Marking comes after the object check, so tiles holding a cannon or lens stay
                // unmarked while plain tiles carry the beam direction.
                thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].laserDir = dir;
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Walks back from pos along dir over room tiles, ignoring laserDir, and records a cable for
    /// each tile. It stops at a tile holding a lens or the caster, or on leaving the rooms.
    /// </summary>
    void BackTrack(Vector2 pos, Vector2 dir)
    {
        if (dir == Vector2.zero)
        {
            return;
        }

        for (; ; )
        {
            pos += dir;

            // check if grid position is ok
            Ship thisShip = (Ship)parentShip;

            if (thisShip.shipGrid.TileIsInBounds(pos.x, pos.y) && thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].roomNumber > 0)
            {

                if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects.Count > 0)
                {
                    // found Cannon/Lens/Heat etc

                    for (int i = 0; i < thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects.Count; i++)
                    {
                        if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject.GetType() == typeof(LaserBender))
                        {
                            return;
                        }
                        if (thisShip.shipGrid.tiles[(int)pos.x, (int)pos.y].ShipObjects[i].shipObject.GetType() == typeof(LaserCaster))
                        {
                            return;
                        }
                    }
                }

                partsDir.Add(dir);
                partsPos.Add(pos);
            }
            else
            {
                break;
            }
        }
    }

    void AddFloorBeamStraight()
    {
        // Resizes the pool to the cable count by creating or destroying instances at the end, so
        // existing instances are reused.
        while (parts.Count != partsPos.Count)
        {
            if (parts.Count < partsPos.Count)
            {
                parts.Add(Object.Instantiate(floorBeamStraight));
            }

            if (parts.Count > partsPos.Count)
            {
                Destroy(parts[parts.Count-1]);
                parts.RemoveAt(parts.Count - 1);
            }
        }
        for (int i = 0; i < partsPos.Count; i++)
        {
            parts[i].transform.SetParent(((Ship)parentShip).shipGrid.tiles[(int)partsPos[i].x, (int)partsPos[i].y].TileObject.transform);
            parts[i].transform.localPosition = Vector3.zero;

            // Cables along the grid's second axis keep rotation 0; cables along x turn 90 degrees.
            if (partsDir[i].x == 0)
            {
                parts[i].transform.localEulerAngles = new Vector3(0, 0, 0);
            }
            else
            {
                parts[i].transform.localEulerAngles = new Vector3(0, 90, 0);
            }

        }
    }


    public override void setAimPos(Vector3 aimPos, bool look)
    {
        canFire = false;

        for (int i = 0; i < cannons.Count; i++)
        {
            // setAimPos is called first in the condition, so every cannon is aimed even after one
            // has already allowed firing. canFire ends true if any cannon can fire.
            if (cannons[i].setAimPos(aimPos, look) && !canFire)
            {
                canFire = true;
            }
        }
    }

    public override void setIdlePos()
    {
        for (int i = 0; i < cannons.Count; i++)
        {
            cannons[i].setIdlePos();
        }
    }

    public override void Activate(List<WeaponGroup> activeGroups, Vector3 clickPos)
    {
        // Group 0 ignores weapon groups; any other weaponGroup is a 1-based index into
        // activeGroups.
        if (weaponGroup != 0 && activeGroups != null && !activeGroups[weaponGroup - 1].active)
        {
            return;
        }
        if (!enabled)
        {
            enabled = true;
        }
        switch (weapontype)
        {
            case WeaponType.Ammo:

                // One volley fires every collected cannon with Damage but uses a single round of
                // ammo, and only on the player's ship.
                if (ammo > 0 && fireCooldown >= rateOfFire && canFire)
                {
                    fireCooldown = 0;
                    for (int i = 0; i < cannons.Count;i++)
                    {
                        cannons[i].Fire(Damage);
                    }

                    if (parentShip.shipHealth.isPlayerShip)
                    {
                        --ammo;
                    }
                }

                break;

            case WeaponType.Heat:

                if (fireCooldown >= rateOfFire && canFire && !overheated) //no ammo so check heat
                {
                    // Heat per volley scales with rateOfFire: HeatGeneration 4 and rateOfFire 0.5
                    // add 2.
                    Heat += HeatGeneration * rateOfFire;
                    fireCooldown = 0;

                    for (int i = 0; i < cannons.Count; i++)
                    {
                        cannons[i].Fire(Damage);
                    }
                }

                break;
        }
    }

    public override void UpdatePart()
    { 
        // Base updates and cooldown tracking are skipped while the builder is open.
        if(ShipBuilder.inBuilder)
        { return; }

        base.UpdatePart();
        // onCooldown stays true until fireCooldown reaches rateOfFire.
        onCooldown = !(fireCooldown >= rateOfFire);
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        foreach (GameObject cable in parts)
        {
            Destroy(cable);
        }

        // clear ship tiles
        for (int i = 0; i < points.Count; i++)
        {
            // Unmarking the traced tiles lets other beams and lenses use them once this caster is
            // gone.
            for (int j = 0; j < points[i].checkedPoints.Count; j++)
            {
                ((Ship)parentShip).shipGrid.tiles[(int)points[i].checkedPoints[j].x, (int)points[i].checkedPoints[j].y].laserDir = Vector2.zero;
            }
        }

        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }
}
