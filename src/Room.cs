/*
 * Models one room of a ship grid: its tiles, its ship parts grouped by type, and the combined
 * mesh, light and health built for it. Parts live in roomShipObjects, one group per
 * shipObjectType. Engines and weapons are also cached in private lists. The engine and weapon
 * methods fill these caches on first use, and RemoveShipobject and ClearAllNullFromShipobjects
 * empty them so they refill. combineMeshes gathers floors, roofs, walls, hull walls and part
 * meshes, hands them to MeshCombiner, then attaches a light, RoomHealth and HealthColliders to the
 * result. UpdateParts, FireWeapons, SetAimPos and SetEnginesTurbo read roomHealth, which
 * combineMeshes assigns only for rooms not numbered 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System.Xml.Serialization;

[Serializable]
public class Room
{
 
    public int roomNumber;

    [XmlIgnore]
    bool exists = false;

    [XmlIgnore]
    public bool engineerAssigned = false;

    [XmlIgnore]
    public List<RoomShipObject> roomShipObjects = new List<RoomShipObject>();

    [XmlIgnore]
    public List<Tile> tiles = new List<Tile>();

    /// <summary>
    /// Neighbouring tiles found by GetHullTile during combineMeshes; hullWalls holds each such
    /// neighbour's wall that faces the room tile it was found from.
    /// </summary>
    [XmlIgnore]
    public List<Tile> hullTiles = new List<Tile>();

    [XmlIgnore]
    public List<EventTreeSystem.ShipObjectData> hullWalls = new List<EventTreeSystem.ShipObjectData>();

    [XmlIgnore]
    public RoomHealth roomHealth;

    [XmlIgnore]
    public Sprite roomSprite;

    [XmlIgnore]
    public RoomObject roomObject = new RoomObject();

    KeyValuePair<shipObjectType, List<ShipObject>> pair;

    [XmlIgnore]
    public Vector3 center;

    HealthCollider healthCol;

    /// <summary>
    /// Reused buffer of mesh data handed to MeshCombiner, cleared at the start of each
    /// combineMeshes.
    /// </summary>
    List<EventTreeSystem.ShipObjectData> meshes = new List<EventTreeSystem.ShipObjectData>();    
    /// <summary>
    /// Scratch lists of distinct x and z coordinates, shared by both center calculations.
    /// </summary>
    List<int> x = new List<int>();
    List<int> z = new List<int>();

    //optimization lists
    //lists get filled when engines and weapons get first requesting

    List<EngineObject> engines = new List<EngineObject>();

    List<WeaponObject> weapons = new List<WeaponObject>();

    /// <summary>
    /// Parameterless constructor required by XmlSerializer.
    /// </summary>
    public Room() { }

    //constructor for creating new rooms
    public Room(int number)
    {
        roomNumber = number;
    }

    /// <summary>
    /// Renumbers the room and every tile in it so each tile.roomNumber keeps matching the room's
    /// number.
    /// </summary>
    public void ReIndexTiles(int value) 
    {
        roomNumber = value;
        for (int i = 0; i < tiles.Count; i++)
        {
            tiles[i].roomNumber = value;
        }
    }

    /// <summary>
    /// Appends value to the group already holding its type, or starts a new group when none exists.
    /// The loop does not stop at the first match, so value is added to every group of that type.
    /// </summary>
    public void AddToShipobjects(shipObjectType type, ShipObject value)
    {
        exists = false;
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            if (roomShipObjects[i].type == type) 
            {
                roomShipObjects[i].shipObjects.Add(value);
                exists = true;
            }
        }
        if (!exists) 
        {
            roomShipObjects.Add(new RoomShipObject(type, value));
        }
    }

    /// <summary>
    /// Removes the part from whichever group holds it, compared by reference. Groups left empty
    /// stay in roomShipObjects, so TypeOfShipObjectExists still reports their type.
    /// </summary>
    public void RemoveShipobject(ShipObject shipobject) 
    {
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            for (int j = 0; j < roomShipObjects[i].shipObjects.Count; j++)
            {
                if (roomShipObjects[i].shipObjects[j] == shipobject) 
                {
                    roomShipObjects[i].shipObjects.RemoveAt(j);
                }

            }
        }
        // Empties the engine and weapon caches so the next engine or weapon call rebuilds them
        // from roomShipObjects.
        engines.Clear();
        weapons.Clear();
    }

    /// <summary>
    /// Drops entries equal to null, but only from the group of the given type.
    /// </summary>
    public void ClearAllNullFromShipobjects(shipObjectType type)
    {
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            if (roomShipObjects[i].type == type)
            {
                roomShipObjects[i].shipObjects.RemoveAll(item => item == null);
            }
        }
        // Same cache reset as in RemoveShipobject, so stale cached entries are not reused.
        engines.Clear();
        weapons.Clear();
    }

    /// <summary>
    /// True as soon as a group of the type exists, even if its list is empty.
    /// </summary>
    public bool TypeOfShipObjectExists(shipObjectType type)
    {
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            if (roomShipObjects[i].type == type) 
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the group's own list rather than a copy, so callers that change it change the room.
    /// Returns null when the type has no group.
    /// </summary>
    public List<ShipObject> GetFromShipObjects(shipObjectType type) 
    {
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            if (roomShipObjects[i].type == type) 
            {
                return roomShipObjects[i].shipObjects;
            }
        }
        return null;
    }

    /// <summary>
    /// Bucket of parts that share one shipObjectType.
    /// </summary>
    [Serializable]
    public class RoomShipObject 
    {
        public shipObjectType type;
        public List<ShipObject> shipObjects = new List<ShipObject>();

        public RoomShipObject() { }

        public RoomShipObject(shipObjectType type, ShipObject shipObjects)
        {
            this.type = type;
            this.shipObjects.Add(shipObjects);
        }
    }

    public enum shipObjectType
    {
        Weapons,
        Engines,
        DockingPorts,
        Generic,
        CockPits,
        Shields,
        Power,
        Fuel,
        LaserDevice,
        Container,
        Sensor        
    }

    //wall detection, and detection for the wall on which side the wall belongs to
    void GetHullTile(Tile t)
    {
        // Checks all eight neighbours, the four sides first and then the four diagonals.
        // AddHullTile ignores null results, so only the tiles IsOfSameRoomNumber returns are kept.
        AddHullTile(t.IsOfSameRoomNumber(0, 1, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(1, 0, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(0, -1, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(-1, 0, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(1, 1, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(-1, -1, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(1, -1, 0), t.GridPos);
        AddHullTile(t.IsOfSameRoomNumber(-1, 1, 0), t.GridPos);
    }

    /// <summary>
    /// Maps a unit offset to a wall index: +z, +x, -z and -x give 0 to 3, and the four diagonals
    /// give 4 to 7. Any other offset falls back to index 0.
    /// </summary>
    int GetWall(Vector3 dir)
    {
        if (dir == new Vector3(0, 0, 1)) return 0; ;
        if (dir == new Vector3(1, 0, 0)) return 1;
        if (dir == new Vector3(0, 0, -1)) return 2;
        if (dir == new Vector3(-1, 0, 0)) return 3;
        if (dir == new Vector3(-1, 0, 1)) return 4;
        if (dir == new Vector3(1, 0, 1)) return 5;
        if (dir == new Vector3(1, 0, -1)) return 6;
        if (dir == new Vector3(-1, 0, -1)) return 7;
        return 0;
    }

    /// <summary>
    /// d is the step from neighbour t back to the room tile at gridPos, so the chosen wall is the
    /// side of t facing that tile. Example: room tile (3,0,5) and neighbour (3,0,4) give d =
    /// (0,0,1), which is wall 0. A null wall still leaves t in hullTiles.
    /// </summary>
    public void AddHullTile(Tile t, Vector3 gridPos)
    {
        if (t != null)
        {
            hullTiles.Add(t);
            Vector3 d = gridPos - t.GridPos;
            EventTreeSystem.ShipObjectData wall = t.Walls[GetWall(d)];
            if (wall != null) 
            {
                hullWalls.Add(wall);
            }
        }
    }

    /// <summary>
    /// Coroutine that needs at least one tile, because it reads tiles[0] for the parent ship and
    /// the room number. hpMod scales the room's hit points.
    /// </summary>
    public IEnumerator combineMeshes(float hpMod)
    {
        meshes.Clear();

        for (int i = 0; i < tiles.Count; i++)
        {
            // Floors, roofs and hull neighbours are gathered only for tiles not numbered 0. Walls
            // are gathered for every tile.
            if (tiles[i].roomNumber != 0)
            {
                meshes.Add(tiles[i].floor);
                meshes.Add(tiles[i].roof);
                GetHullTile(tiles[i]);
            }

            for (int j = 0; j < tiles[i].Walls.Length; j++)
            {
                // Walls whose ship object or GameObject is missing are left out of the combine.
                if (tiles[i].Walls[j] != null && tiles[i].Walls[j].shipObject != null && tiles[i].Walls[j].shipObject.gameObject != null)
                {
                    meshes.Add(tiles[i].Walls[j]);
                }
            }
        }
        for (int i = 0; i < hullWalls.Count; i++)
        {
            if (hullWalls[i] != null && hullWalls[i].shipObject != null && hullWalls[i].shipObject.gameObject != null)
            {
                meshes.Add(hullWalls[i]);
            }
        }
        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            for (int j = 0; j < roomShipObjects[i].shipObjects.Count; j++)
            {
                // Every part's mesh data in the room goes into the same combine.
                meshes.Add(roomShipObjects[i].shipObjects[j].shipObjectData);
            }
        }

        // The combined mesh is placed at the room's local center, raised to height 2.9.
        center = CalculateLocalRoomCenter();
        // Yielding CombineMesh makes the coroutine resume only after it finishes. The result is
        // read from the static MeshCombiner.roomObject straight after the yield.
        yield return MeshCombiner.CombineMesh(meshes, tiles[0].ParentGrid.parentShip.transform, new Vector3(center.x, 2.9f, center.z), tiles[0].roomNumber);
        roomObject = MeshCombiner.roomObject;
        // Room 0 gets no light, health or colliders; only its sprite is generated below.
        if (tiles[0].roomNumber != 0)
        {
            roomObject.light = roomObject.parent.AddComponent<Light>();
            roomObject.light.cullingMask = ~(1 << 25); //optimization that exempts casting light on stuff outside the ship, again no visual differences, performance benifit

            //add a health component again after mesh combine
            roomHealth = roomObject.parent.AddComponent<RoomHealth>();
            // Registers this room health in the ship's roomsHealth list and copies the ship size
            // and a back reference to this room.
            roomHealth.shipHP = tiles[0].ParentGrid.parentShip.shipHealth;
            tiles[0].ParentGrid.parentShip.shipHealth.roomsHealth.Add(roomHealth);
            roomHealth.shipSize = tiles[0].ParentGrid.parentShip.shipSize;
            roomHealth.room = this;            
            roomHealth.surfaceType = SurfaceType.Armor;
			// maxHP is tiles × shipTileHp × hpMod. For example, 12 tiles with shipTileHp 50 and
			// hpMod 1.5 give 900, and the ship's maxHP then grows by 900 × shipHullHpMod. Init
			// runs only after these values are set.
			roomHealth.maxHP = tiles.Count * GameData.shipClasses.shipTileHp * hpMod;
			roomHealth.shipHP.maxHP += (roomHealth.maxHP * GameData.shipClasses.shipHullHpMod);
			roomHealth.Init();
            //you have to readd the healthcolliders, otherwise room health will not know what to do anymore

            if (roomObject.wall != null)
            {
                // Wall and hull objects both link to the same roomHealth.
                for (int i = 0; i < roomObject.wall.Count; i++)
                {
                    healthCol = roomObject.wall[i].AddComponent<HealthCollider>();
                    healthCol.linkedHealth = roomHealth;
                }
            }

            if (roomObject.hull != null)
            {
                for (int i = 0; i < roomObject.hull.Count; i++)
                {
                    healthCol = roomObject.hull[i].AddComponent<HealthCollider>();
                    healthCol.linkedHealth = roomHealth;
                }
            }
        }
        // The sprite is regenerated for every room, numbered 0 or not.
        roomSprite = ShipLayout.GenerateRoomSprite(this);
    }

    //center of the room based on the local tile positions
    public Vector3 CalculateLocalRoomCenter()
    {
        // Averages the distinct x values and the distinct z values of local tile positions, not
        // the tiles themselves. Example: tiles at (0,0), (1,0), (2,0) and (2,1) give x {0,1,2} → 1
        // and z {0,1} → 0.5. Positions are truncated to int. With no tiles, both divisions are 0/0
        // and yield NaN.
        x.Clear();
        z.Clear();
        foreach (Tile tile in tiles)
        {
            int tileX = (int)tile.localPos.x;
            int tileZ = (int)tile.localPos.z;
            if (!x.Contains(tileX)) x.Add(tileX);
            if (!z.Contains(tileZ)) z.Add(tileZ);
        }

        float sumX = 0;
        float sumZ = 0;
        foreach (int value in x) sumX += value;
        foreach (int value in z) sumZ += value;

        return new Vector3(sumX / x.Count, 0, sumZ / z.Count);
    }

    //center of the room based on the grid positions of the tiles
    public Vector3 CalculateRoomCenter()
    {
        // Same averaging of distinct coordinates, using GridPos instead of localPos.
        x.Clear();
        z.Clear();
        foreach (Tile tile in tiles)
        {
            int tileX = (int)tile.GridPos.x;
            int tileZ = (int)tile.GridPos.z;
            if (!x.Contains(tileX)) x.Add(tileX);
            if (!z.Contains(tileZ)) z.Add(tileZ);
        }

        float sumX = 0;
        float sumZ = 0;
        foreach (int value in x) sumX += value;
        foreach (int value in z) sumZ += value;

        return new Vector3(sumX / x.Count, 0, sumZ / z.Count);
    }

    /// <summary>
    /// Accumulator for ActivateEngine: x holds side thrust, y holds torque and z holds forward
    /// thrust.
    /// </summary>
    Vector3 speedMod;

    /// <summary>
    /// Returns the summed thrust of the room's engines. Unlike SetEnginesTurbo, it does not read
    /// roomHealth.
    /// </summary>
    public Vector3 ActivateEngine(float forwardSpeed, float sideSpeed, Vector3 velocity, bool cruiseMode, bool inertia)
    {
        speedMod = Vector3.zero; //we need to know the amount of speed this room gets

        //fill the engines list if it doesnt exist yet

        if (engines.Count == 0 && TypeOfShipObjectExists(shipObjectType.Engines)) 
        {
            // Fills the engine cache once. Each entry of the Engines group is cast to
            // EngineObject, so a part of another type there throws InvalidCastException.
            for (int i = 0; i < GetFromShipObjects(shipObjectType.Engines).Count; i++)
            {
                EngineObject engine = (EngineObject)GetFromShipObjects(shipObjectType.Engines)[i];
                engines.Add(engine);
            }
        }        

        //give the speed to the ship
        for (int i = 0; i < engines.Count; i++)
        {
            // Each engine is updated before its thrust is computed, and its thrust values are then
            // summed into speedMod.
            engines[i].UpdateEngine();

            float sideThrust = engines[i].CalculateSideThrust(velocity, sideSpeed);

            speedMod.x += sideThrust;
            speedMod.y += engines[i].TorquePower; //we need torque for steering too
            

            float forwardThrust = engines[i].CalculateForwardThrust(velocity, forwardSpeed, cruiseMode);
            
            speedMod.z += forwardThrust;

            // The inertia bonus changes only the thrust stored on the engine, because speedMod.z
            // has already taken forwardThrust. Example: forwardSpeed 0.5 adds 0.1, and anything at
            // or above 1 adds the full 0.2.
            if (engines[i].forwardThrustPower > 0 && inertia && forwardSpeed > 0)
            {
                forwardThrust += Mathf.Clamp01(forwardSpeed) * 0.2f;//inertia should be clamped between 0 and 1 //on full speed almost double the thrust, but only if you would apply some speed
            }
            if (engines[i].backwardThrustPower < 0 && inertia && forwardSpeed < 0)
            {
                forwardThrust -= Mathf.Clamp01(forwardSpeed) * 0.2f;//inertia should be clamped between 0 and 1 //on full speed almost double the thrust, but only if you would apply some speed
            }
            

            engines[i].currentThrust = forwardThrust;
            engines[i].currentSideThrust = sideThrust;            
           
        }
        return speedMod;
    }

    //turbo boosts all engines in the room
    public int SetEnginesTurbo(int value, EngineObject.BoostType boostType)
    {
        // Same one-time cache fill as in ActivateEngine.
        if (engines.Count == 0 && TypeOfShipObjectExists(shipObjectType.Engines))
        {
            for (int i = 0; i < GetFromShipObjects(shipObjectType.Engines).Count; i++)
            {
                EngineObject engine = (EngineObject)GetFromShipObjects(shipObjectType.Engines)[i];
                engines.Add(engine);
            }
        }

        // Returns the total boost handed out: value once per matching engine in an unbroken room.
        // Every other engine is set to 0. Example: value 2 with three engines, two of them
        // matching, returns 4.
        int returnValue = 0;
        for (int i = 0; i < engines.Count; i++)
        {
            if (!roomHealth.broken)
            {
                if (value > 0 && boostType == engines[i].boostType)
                {
                    engines[i].boost = value;
                    returnValue += value;
                }
                else
                {
                    engines[i].boost = 0;
                }
            }
            else 
            { 
                engines[i].boost = 0; //no boost for broken engines
            }
        }

        return returnValue;
    }

    //calls the update functions on all the ship parts inside the room
    public void UpdateParts()
    {
        // roomHealth must be assigned, which combineMeshes does only for rooms not numbered 0.
        if (roomHealth.broken) { return; } //no part updates for broken rooms        

        for (int i = 0; i < roomShipObjects.Count; i++)
        {
            for (int j = 0; j < roomShipObjects[i].shipObjects.Count; j++)
            {
                roomShipObjects[i].shipObjects[j].UpdatePart();
            }
        }
    }

    //fires weapons
    public void FireWeapons(List<WeaponGroup> activeGroups, Vector3 mousePos, bool altFire) 
    {
        if (roomHealth.broken) { return; } //stop shooting

        // With an empty cache, weapons are read from the group and fired directly without being
        // cached. Only SetWeaponsIdle and SetAimPos fill the cache.
        if (weapons.Count == 0)
        {
            if (TypeOfShipObjectExists(shipObjectType.Weapons)) 
            {
                for (int i = 0; i < GetFromShipObjects(shipObjectType.Weapons).Count; i++)
                {
                    WeaponObject weapon = (WeaponObject)GetFromShipObjects(shipObjectType.Weapons)[i];
                    // Exact-type check: only weapons whose runtime type is Turret itself are
                    // skipped, not subclasses.
                    if (weapon.GetType() != typeof(Turret))
                    {
                        // altFire fires every weapon regardless of its activated flag.
                        if (weapon.activated || altFire)
                        {
                            weapon.Activate(activeGroups, mousePos);
                        }
                    }
                }
            }
        }
        else 
        {
            for (int i = 0; i < weapons.Count; i++)
            {
                if (weapons[i].activated || altFire)
                {
                    weapons[i].Activate(activeGroups, mousePos);
                }
            }
        }
    }

    //sets the idle pos on the weapons when used
    public void SetWeaponsIdle()
    {
        // Deactivates and idles every non-Turret weapon; the first call also builds the weapon
        // cache.
        if (weapons.Count == 0)
        {
            if (TypeOfShipObjectExists(shipObjectType.Weapons))
            {
                for (int i = 0; i < GetFromShipObjects(shipObjectType.Weapons).Count; i++)
                {
                    WeaponObject weapon = (WeaponObject)GetFromShipObjects(shipObjectType.Weapons)[i];
                    if (weapon.GetType() != typeof(Turret))
                    {
                        weapon.activated = false;
                        weapon.setIdlePos();
                        weapons.Add(weapon);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < weapons.Count; i++)
            {
                weapons[i].activated = false;
                weapons[i].setIdlePos();                
            }
        }
    }

    //sets rotation of the weapons in the room
    //also activates weapons if they dont hang in a weapongroup that didnt get selected
    public void SetAimPos(Vector3 pos, List<WeaponGroup> activeGroups, ShipBasic.ShipGunsSide side) 
    {
        // The first call builds the weapon cache while aiming; later calls walk the cache.
        if (weapons.Count == 0)
        {
            if (TypeOfShipObjectExists(shipObjectType.Weapons))
            {
                for (int i = 0; i < GetFromShipObjects(shipObjectType.Weapons).Count; i++)
                {
                    WeaponObject weapon = (WeaponObject)GetFromShipObjects(shipObjectType.Weapons)[i];
                    if (weapon.GetType() != typeof(Turret))
                    {
                        // In a broken room every weapon is deactivated. Otherwise a weapon on the
                        // requested side, or any weapon when side is Omni, aims and takes its
                        // group's active state, and the rest are deactivated.
                        if (this.roomHealth.broken)
                        {
                            weapon.activated = false;//weapons cannot be activated in a broken room
                        }
                        else if (weapon.side == side || side == ShipBasic.ShipGunsSide.Omni)//omni is mised with standard usage
                        {
                            // weaponGroup is 1-based: group 1 reads activeGroups[0], so it must
                            // lie between 1 and activeGroups.Count.
                            weapon.setAimPos(pos, activeGroups[weapon.weaponGroup - 1].active);
                            weapon.activated = activeGroups[weapon.weaponGroup - 1].active;
                        }
                        else
                        {
                            weapon.activated = false;
                        }
                        weapons.Add(weapon);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < weapons.Count; i++)
            {
                if (this.roomHealth.broken)
                {
                    weapons[i].activated = false;//weapons cannot be activated in a broken room
                }
                else if (weapons[i].side == side || side == ShipBasic.ShipGunsSide.Omni)//omni is mised with standard usage
                {
                    weapons[i].setAimPos(pos, activeGroups[weapons[i].weaponGroup - 1].active);
                    weapons[i].activated = activeGroups[weapons[i].weaponGroup - 1].active;
                }
                else
                {
                    weapons[i].activated = false;
                }
            }
        }
    }
}


/// <summary>
/// Handles to the pieces MeshCombiner produces for one room. combineMeshes adds the light to parent
/// and a HealthCollider to each wall and hull object.
/// </summary>
[Serializable]
public class RoomObject 
{
    public Light light;         //room light
    public GameObject parent;   //main gameobject for the mesh
    public List<GameObject> wall = new List<GameObject>();              //collection of walls 
    public List<Mesh> wallMesh = new List<Mesh>();             //collection of walls meshes
    public List<Collider> wallCollider = new List<Collider>();         //collection of walls colliers meshes
    public List<MeshRenderer> wallMeshRenderer = new List<MeshRenderer>(); //collection of walls mesh renderers
    public List<GameObject> floor = new List<GameObject>();   //collection of floors
    public List<Mesh> floorMesh = new List<Mesh>();     //collection of floors meshes
    public List<GameObject> hull = new List<GameObject>();              //collection of hull tiles
    public List<Mesh> hullMesh = new List<Mesh>();             //collection of hull tiles meshes
    public List<MeshRenderer> hullMeshRenderer = new List<MeshRenderer>(); //collection of hull tiles mesh renderers
    public List<GameObject> roof = new List<GameObject>();              //collection of roofs
    public List<Mesh> roofMesh = new List<Mesh>();             //collection of roofs meshes
    public List<MeshRenderer> roofMeshRenderer = new List<MeshRenderer>(); //collection of roofs mesh renderers


}
