/*
 * Models one cell of a ship grid and keeps its floor, roof, four side walls and four corner pieces
 * in step with its room number and with blocking data supplied by placed objects. Placed objects
 * add TileWallsData entries to tileWallsDatas. The merged getters (claim, wallsData, cornerData,
 * roofData, floorData) combine those entries on every read. UpdateWalls, UpdateRoof and
 * UpdateFloor use the merged values to either spawn a piece through PlaceShipObject or give it
 * back through DestroyObject or ResetForPool. ParentGrid must be set before any method that looks
 * at neighbours, and every spawned piece is parented under TileObject, which InitTile places under
 * the ship.
 */
using System.Collections.Generic;
using UnityEngine;
using EventTreeSystem;
using System.Xml.Serialization;

/// <summary>
/// XmlSerializer writes only public members without XmlIgnore. A saved tile therefore keeps its
/// positions, biome, room number and type names and IDs. The walls array, spawned pieces, wall data
/// and grid link are not saved, and they start from their field initializers when a tile is read
/// back through the parameterless constructor.
/// </summary>
[System.Serializable]
public class Tile
{
    //Public
    
    #region Public Stuffs
    [XmlIgnore] public Vector2 laserDir = Vector2.zero;
    /// <summary>
    /// Grid cell coordinates. The x and z values are cast to int to index ParentGrid.tiles and to
    /// find neighbours; no neighbour lookup reads y.
    /// </summary>
    public SerializableVector3 GridPos; // Position on the grid (exclusively ints);
    /// <summary>
    /// InitTile uses this as TileObject's local position under the ship's transform.
    /// </summary>
    public SerializableVector3 localPos; // Position on the ship;
    //entities to destroy
    [XmlIgnore] public ShipObjectData floor;
    /// <summary>
    /// Spawned roof piece, or null. UpdateRoof clears it when the roof object is pooled or when
    /// roofData suppresses it.
    /// </summary>
    [XmlIgnore] public ShipObjectData roof;
    /// <summary>
    /// For tiles with a nonzero roomNumber, picks which biome set in Assets.shipRoomObjects
    /// supplies the floor, wall and corner pieces.
    /// </summary>
    public RoomBiomeType roomBiomeType;
    //Type names for each object type
    public string floorTypeName, roofTypeName, wallTypeName, cornerTypeName; 
    //ID numbers selected by the game
    public int floorTypeID, roofTypeID, wallTypeID, cornerTypeID;
    /// <summary>
    /// The tile's own entry, written by CreateOuterTileWallData. Only claim reads it, as its
    /// starting value; the other merged getters look only at tileWallsDatas.
    /// </summary>
    [XmlIgnore] public TileWallsData tileWallsData = new TileWallsData(); 
    /// <summary>
    /// Entries from objects covering this tile, added by AddShipObject, UpdateWallsData and
    /// FlipBiggCorner. Nothing in this class removes entries, so each added entry keeps affecting
    /// the merged getters.
    /// </summary>
    [XmlIgnore] public List<TileWallsData> tileWallsDatas = new List<TileWallsData>();
    /// <summary>
    /// Passed by reference to every DestroyObject call and read for bounds checks and neighbour
    /// tiles.
    /// </summary>
    [System.NonSerialized][XmlIgnore]public ShipGrid ParentGrid; // Reference to grid class;
    /// <summary>
    /// Zero makes this a hull tile whose pieces come from Assets.shipHullObjects; any other value
    /// takes non-roof pieces from the room biome set. Tiles with equal numbers count as one room,
    /// so no wall is placed between them.
    /// </summary>
    public int roomNumber;
    #endregion
    //Private
    #region Private Stuffs
    private EventTreeSystem.ShipObjectData[] walls = new EventTreeSystem.ShipObjectData[8];
    /// <summary>
    /// Set when a small wall or small corner is placed. FlipObject on a neighbouring tile reads it,
    /// and nothing in this class resets it.
    /// </summary>
    private bool isSmall;
    /// <summary>
    /// Hull type applied to every piece this tile spawns, and pushed to existing pieces by
    /// UpdateHullType.
    /// </summary>
    private HullBiomeType currentType;
    [XmlIgnore] private GameObject tileObject;
    /// <summary>
    /// Backing list for ShipObjects; read it through that property so that dead entries are pruned
    /// first.
    /// </summary>
    [XmlIgnore] private List<ShipObjectData> shipObjects = new List<ShipObjectData>();
    #endregion

    /// <summary>
    /// Parameterless constructor for serializers. All IDs and roomNumber stay zero, so rebuild
    /// methods later resolve IDs from the type names.
    /// </summary>
    public Tile()
    {
    }

    /// <summary>
    /// SetBiomeTiles with room number 0 always calls ClearTile(false) and picks hull IDs. The slots
    /// are all null at this point, so ParentGrid is not needed yet.
    /// </summary>
    public Tile(RoomBiomeType roomType)
    {
        walls = new EventTreeSystem.ShipObjectData[8];
        SetBiomeTiles(roomType, 0);
    }

    /// <summary>
    /// Picks a random hull roof once, when the stored ID is zero, and keeps it afterwards. Roofs
    /// come from the hull set for room tiles too.
    /// </summary>
    public int RoofTypeID {
        get {
            if (roofTypeID == 0) {
                roofTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Roofs]);

            }
            return roofTypeID;
        }

    }
    /// <summary>
    /// Hands out the live array, not a copy, so changing a slot here changes the tile's pieces.
    /// </summary>
    public ShipObjectData[] Walls
    {
        get
        {
            return walls;
        }
    }

    /// <summary>
    /// Starts from the tile's own claim. While the running value is Empty or Multy, each later
    /// non-Empty entry replaces it; any other value is final. Example: own Empty, entries Multy,
    /// Claimed, Empty gives Multy, then Claimed, and stays Claimed.
    /// </summary>
    public TileClaim claim {
        get {
            TileClaim temp = TileClaim.Empty;
            temp = tileWallsData.claim;
            for (int i = 0; i < tileWallsDatas.Count; i++) {
                switch (temp) {
                    case TileClaim.Empty:
                    case TileClaim.Multy:
                        if (tileWallsDatas[i].claim != TileClaim.Empty) {
                            temp = tileWallsDatas[i].claim;
                        }
                        break;

                    default:
                        break;
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// Per-side OR over every entry's walls flags, so a side counts as blocked if any entry blocks
    /// it. With no entries all four sides are false. Example: {T,F,F,F} and {F,F,T,F} merge to
    /// {T,F,T,F}. An entry with more than four flags would index past the array.
    /// </summary>
    public bool[] wallsData {
        get {
            bool[] temp = new bool[4];
            for (int i = 0; i < tileWallsDatas.Count; i++) {
                for (int x = 0; x < tileWallsDatas[i].walls.Count; x++) {
                    if (!temp[x]) {
                        temp[x] = tileWallsDatas[i].walls[x];
                    }
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// Same OR merge for corner flags. UpdateColumn reads it at wall slot minus 4, so slot 5 uses
    /// cornerData[1].
    /// </summary>
    public bool[] cornerData {
        get {
            bool[] temp = new bool[4];
            for (int i = 0; i < tileWallsDatas.Count; i++) {
                for (int x = 0; x < tileWallsDatas[i].corners.Count; x++) {
                    if (!temp[x]) {
                        temp[x] = tileWallsDatas[i].corners[x];
                    }
                }
            }
            return temp;
        }
    }

    /// <summary>
    /// True as soon as any entry sets roof; UpdateRoof then removes the roof instead of spawning
    /// one. With no entries it is false.
    /// </summary>
    public bool roofData {
        get {
            bool temp = false;
            for (int i = 0; i < tileWallsDatas.Count; i++) {
                if (!temp) {
                    temp = tileWallsDatas[i].roof;
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// True when any entry sets floor, which makes UpdateFloor return the floor to the pool. With
    /// no entries it is false.
    /// </summary>
    public bool floorData {
        get {
            bool temp = false;
            for (int i = 0; i < tileWallsDatas.Count; i++) {
                if (!temp) {
                    temp = tileWallsDatas[i].floor;
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// Counts any non-null slot, corners included. HasWalls() is stricter and also requires a live
    /// shipObject and gameObject.
    /// </summary>
    public bool hasWalls {
        get {
            bool temp = false;
            for (int i = 0; i < walls.Length; i++) {
                if (!temp) {
                    temp = walls[i] != null;
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// Per-side OR over each entry's wallsClaim flags, built the same way as wallsData.
    /// </summary>
    public bool[] WallClaimData {
        get {
            bool[] temp = new bool[4];
            for (int j = 0; j < tileWallsDatas.Count; j++) {
                for (int i = 0; i < tileWallsDatas[j].wallsClaim.Count; i++) {
                    if (!temp[i]) {
                        temp[i] = tileWallsDatas[j].wallsClaim[i];
                    }
                }
            }
            return temp;
        }
    }
    /// <summary>
    /// Creates an empty GameObject on first access, so any read, even from ClearTile(true), leaves
    /// the tile with an object.
    /// </summary>
    public GameObject TileObject {
        get {
            if (tileObject == null) {
                tileObject = new GameObject();
            }
            return tileObject;
        }
    }

    public bool HasWalls()
    {
        for (int i = 0; i < walls.Length; i++)
        {
            if (walls[i] != null && walls[i].shipObject != null && walls[i].shipObject.gameObject != null)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Prunes on every read and returns the backing list itself, not a copy.
    /// </summary>
    [XmlIgnore]
    public List<ShipObjectData> ShipObjects {
        get {
            // Nulls must go first, because the next predicate dereferences item.
            shipObjects.RemoveAll(item => item == null);
            shipObjects.RemoveAll(item => item.shipObject == null);
            return shipObjects;
        }
    }

    /// <summary>
    /// The data entry is added and all three rebuilds run before the object is registered. They run
    /// even when l is null, because only the inner overload ignores null.
    /// </summary>
    public void AddShipObject(ShipObjectData l, TileWallsData t) {
        tileWallsDatas.Add(t);
        UpdateWalls();
        UpdateRoof();
        UpdateFloor();
        AddShipObject(l);
    }

    /// <summary>
    /// Only parentless objects are moved under TileObject at its origin. A wide object with
    /// needsRotateFlip facing 90 degrees is then shifted along -z by (size.x / 2) * 3; for example,
    /// size.x of 4 gives local z = -6.
    /// </summary>
    public void AddShipObject(ShipObjectData l) {
        if (l == null) return;
        ShipObjects.RemoveAll(item => item == null);
        ShipObjects.Add(l);
        if (l.shipObject.gameObject.transform.parent == null) {
            l.shipObject.gameObject.transform.SetParent(TileObject.transform);
            l.shipObject.gameObject.transform.localPosition = Vector3.zero;
            if (l.shipObject.needsRotateFlip) {
                // The yaw is truncated to int, so only a value from 90.0 up to just under 91
                // matches.
                if ((int)l.shipObject.transform.eulerAngles.y == 90 && l.shipObject.size.x > 1) {
                    Vector3 temp = Vector3.zero;
                    temp.z -= (l.shipObject.size.x / 2) * 3;
                    l.shipObject.gameObject.transform.localPosition = temp;
                }
            }
        }
        
    }

    /// <summary>
    /// Each live entry's object is destroyed through DestroyObject, then the list is emptied.
    /// Walls, floor and roof are left alone.
    /// </summary>
    public void ClearShipObjects() {
        Debug.Log("Clear!");
        ShipObjects.RemoveAll(item => item == null);
        for (var i = 0; i < ShipObjects.Count; i++)
        {
            if (ShipObjects[i].shipObject == null)
            {
                ShipObjects[i] = null;
                continue;
            }
            ShipObjects[i].shipObject.DestroyObject(ref ParentGrid, false, false);
        }
        ShipObjects.Clear();
    }
    /// <summary>
    /// Marks the sides that face off the grid in the tile's own wall data (wallsData is a fresh
    /// merge on every get, so it cannot hold them).
    /// </summary>
    private void CreateOuterTileWallData(int x, int z)
    {
       // Side order matches wall slots 0 to 3: z+1, x+1, z-1, x-1.
       if (!ParentGrid.TileIsInBounds(new Vector3(x, 0, z + 1)))
        {
            tileWallsData.walls[0] = true;
        }
      
        if (!ParentGrid.TileIsInBounds(new Vector3(x + 1, 0, z))) {
            tileWallsData.walls[1] = true;
        }

        if (!ParentGrid.TileIsInBounds(new Vector3(x, 0, z - 1)))
        {
            tileWallsData.walls[2] = true;
        }

        if (!ParentGrid.TileIsInBounds(new Vector3(x - 1, 0, z))) {
            tileWallsData.walls[3] = true;
        }
       
    }

    /// <summary>
    /// Truncates both floats and indexes the grid directly. There is no bounds check here, unlike
    /// IsOfSameRoom, so callers must pass in-bounds cells.
    /// </summary>
    public virtual Tile GetTile(float x, float y)
    {
        return ParentGrid.tiles[(int)x, (int)y];
    }

    /// <summary>
    /// Compares the exact runtime type, so a subclass instance does not match its base type.
    /// </summary>
    public virtual bool IsOfSameType(System.Type type)
    {
        return type == GetType();
    }

    /// <summary>
    /// Stores the type so that pieces placed later receive it through PlaceShipObject, and applies
    /// it to walls, roof and ship objects now. The floor is not updated here.
    /// </summary>
    public void UpdateHullType(HullBiomeType type)
    {
        currentType = type;
        for (var i = 0; i < walls.Length; i++)
        {
            if (walls[i] != null && walls[i].shipObject != null) 
            walls[i].shipObject.ChangeHullType(currentType);
        }
        if (roof != null && roof.shipObject != null)
        roof.shipObject.ChangeHullType(currentType);
        for (var i = 0; i < ShipObjects.Count; i++) {
            // A failing entry is logged and skipped, so the rest of the list is still updated.
            try {
                ShipObjects[i].shipObject.ChangeHullType(currentType);
            }
            catch {
                Debug.Log(ShipObjects[i]);
                Debug.Log(ShipObjects[i].shipObject);
            }
        }
    }

    /// <summary>
    /// Room tiles take non-roof pieces from their biome set; hull tiles, and roofs on any tile,
    /// come from the hull set. An ID missing from the chosen list is swapped for a random one from
    /// that list. The spawned prefab must carry a ShipObject component, whose data is stamped and
    /// returned.
    /// </summary>
    public virtual ShipObjectData PlaceShipObject(Transform parent, Vector3 rot, int id, ShipRoomObjectType type)
    {
        GameObject shipObject = null;

        if ((roomNumber != 0) && type != ShipRoomObjectType.Roofs)
        {
            //If the height of the biome dic doesn't have that biome or type, create something random
            if (!Assets.shipRoomObjects[roomBiomeType, type].Contains(id))
            {
                shipObject = Assets.GetShipRoomObject(roomBiomeType, type, GetRandomID(Assets.shipRoomObjects[roomBiomeType, type])).gameObject;
            }
            else //Create by id
            {
                shipObject = Assets.GetShipRoomObject(roomBiomeType, type, id).gameObject;
            }
        }
        else
        {
            //If the height doesn't have that type, create something random from that type
            if (!Assets.shipHullObjects[type].Contains(id))
            {
                shipObject = Assets.GetShipHullObject(type, GetRandomID(Assets.shipHullObjects[type])).gameObject;
            }
            else
            {
                shipObject = Assets.GetShipHullObject(type, id).gameObject;
            }
        }
        shipObject.transform.SetParent(parent);
        shipObject.transform.localPosition = Vector3.zero;
        // Sets world rotation, not local, so a rotated parent does not add to rot.
        shipObject.transform.rotation = Quaternion.Euler(rot);
        ShipObject script = shipObject.GetComponent<ShipObject>();
        script.shipObjectData.gridPosition = GridPos;
        script.shipObjectData.objectRoomType = type;
        script.shipObjectData.roomBiomeType = roomBiomeType;
        script.ChangeHullType(currentType);
        return script.shipObjectData;
    }
    /// <summary>
    /// Existing pieces are kept only when the biome is unchanged and both the old and new room
    /// numbers are nonzero. IDs are re-rolled on every call, but kept pieces keep their old look
    /// until rebuilt.
    /// </summary>
    public void SetBiomeTiles(RoomBiomeType wallType, int roomNum)
    {
        if (wallType != roomBiomeType || roomNumber == 0 || roomNum == 0)
        {
            ClearTile(false);
        }
        roomNumber = roomNum;
        roomBiomeType = wallType;
        if (roomNumber != 0)
        {
            floorTypeID = GetRandomID(Assets.shipRoomObjects[roomBiomeType, ShipRoomObjectType.Floors]);
            wallTypeID = GetRandomID(Assets.shipRoomObjects[roomBiomeType, ShipRoomObjectType.Walls]);
            cornerTypeID = GetRandomID(Assets.shipRoomObjects[roomBiomeType, ShipRoomObjectType.Corners]);
            roofTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Roofs]);
        }
        else
        {
            floorTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Floors]);
            wallTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Walls]);
            cornerTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Corners]);
            // Zero leaves the roof choice to RoofTypeID or UpdateRoof on the next rebuild.
            roofTypeID = 0;
        }
    }
    /// <summary>
	/// Returns a random key from a dictionary.
	/// </summary>
	/// <returns>The random key.</returns>
    List<string> l;
    /// <summary>
    /// Copies the keys into the reused list field and picks one uniformly. An empty dictionary
    /// makes index 0 invalid, and the call throws.
    /// </summary>
    public string GetRandomKey(Dictionary<string, int> dic)
    {
        l = new List<string>(dic.Keys);
        return l[Random.Range(0, l.Count)];
    }

    /// <summary>
    /// Returns a random value from a list.
    /// </summary>
    /// <returns>The random value.</returns>
    /// <param name="list">List.</param>
    public int GetRandomID(List<int> list)
    {
        // The int overload of Random.Range excludes the max, so each index 0..Count-1 can be
        // chosen. An empty list throws.
        return list[Random.Range(0, list.Count)]; 
    }

    #region spawnstuffs
    /// <summary>
    /// Zero IDs are resolved through the name table. A null or unknown name makes the dictionary
    /// indexer throw before any piece is placed.
    /// </summary>
    public void UpdateWalls()
    {
        if (wallTypeID == 0) {
            wallTypeID = Assets.shipObjectNameIds[wallTypeName];
        }
        if (cornerTypeID == 0) {
            cornerTypeID = Assets.shipObjectNameIds[cornerTypeName];
        }
        
            UpdateWall(GridPos.x, GridPos.z + 1, 0, wallTypeID, 0); //0
            UpdateWall(GridPos.x + 1, GridPos.z, 1, wallTypeID, 90); //1
            UpdateWall(GridPos.x, GridPos.z - 1, 2, wallTypeID, 180); // 2
            UpdateWall(GridPos.x - 1, GridPos.z, 3, wallTypeID, 270); // 3
            // Each corner slot looks at the diagonal cell whose offset AngleToDiagonalDir returns
            // for the same rotation.
            UpdateColumn((int)GridPos.x - 1, (int)GridPos.z + 1, 4, cornerTypeID, 0);
            UpdateColumn((int)GridPos.x + 1, (int)GridPos.z + 1, 5, cornerTypeID, 90);
            UpdateColumn((int)GridPos.x + 1, (int)GridPos.z - 1, 6, cornerTypeID, 180);
            UpdateColumn((int)GridPos.x - 1, (int)GridPos.z - 1, 7, cornerTypeID, 270);
    }

    /// <summary>
    /// Offsets are relative to this tile; for example, (1, 0) from tile (3,4) checks (4,4). Returns
    /// the neighbour only when it is in bounds and has number num.
    /// </summary>
    public Tile IsOfSameRoomNumber(float x, float z, int num)
    {
        x += (int)GridPos.x;
        z += (int)GridPos.z;
        if (!ParentGrid.TileIsInBounds(x, z))
        {
            return null;
        }
        if (ParentGrid.tiles[(int)x, (int)z].roomNumber == num)
        {
            return ParentGrid.tiles[(int)x, (int)z];
        }
        return null;
    }

    /// <summary>
    /// Takes absolute cells. Off-grid cells return false, so CanFitLargeCorner treats the grid edge
    /// like a non-hull cell.
    /// </summary>
    public bool IsOfSameRoomNum(float x, float z, int num)
    {
        if (!ParentGrid.TileIsInBounds(x, z))
        {
            return false;
        }
        if (ParentGrid.tiles[(int)x, (int)z].roomNumber == num)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Absolute cells, compared against this tile's own number. Off-grid returns false, so the edge
    /// counts as a different room.
    /// </summary>
    public bool IsOfSameRoom(float x, float z)
    {
        if (!ParentGrid.TileIsInBounds(x, z))
        {
            return false;
        }
        if (ParentGrid.tiles[(int)x, (int)z].roomNumber == roomNumber)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Destroys all eight slots and rebuilds them, along with the roof; the floor is left as it is.
    /// </summary>
    public void ResetWalls()
    {
        ClearWalls();
        UpdateWalls();
        UpdateRoof();
    }
    void UpdateWall(float x, float z, int index, int type, float rot)
    {
        // A pooled object may be reused elsewhere, so only the reference is dropped, not the
        // object.
        if (walls[index] != null && walls[index].shipObject != null && walls[index].shipObject.inPool)
        {
            walls[index] = null;
        }
        // A wall is placed only toward an in-bounds neighbour in another room on a side no entry
        // blocks. Example: a room 2 tile at (3,3) with a room 0 tile at (3,4) gets a slot 0 wall
        // at rotation 0.
        if (!IsOfSameRoom(x, z) && !wallsData[index] && ParentGrid.TileIsInBounds(x, z))
        {
            if (walls[index] == null || walls[index].shipObject.gameObject == null)
            {
                // A claimed hull tile ignores type and uses a random small wall.
                if (claim == TileClaim.Claimed && roomNumber == 0)
                {
                    isSmall = true;
                    type = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.SmallWalls]);
                    walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, rot, 0), type, ShipRoomObjectType.SmallWalls);
                }
                else
                {
                    walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, rot, 0), type, ShipRoomObjectType.Walls);
                }
            }
        }
        else if (walls[index] != null && walls[index].shipObject.gameObject != null || (walls[index] != null && walls[index].shipObject.gameObject != null && wallsData[index]))
        {
            walls[index].shipObject.DestroyObject(ref ParentGrid, false, false);
            walls[index] = null;
        }

    }

    void UpdateColumn(int x, int z, int index, int type, int rot)
    {
        
        if (walls[index] != null && walls[index].shipObject != null && walls[index].shipObject.inPool)
        {
            walls[index] = null;
        }
        // Example: rot 90 gives (1,0,1), so the checks look at (x+1,z) and (x,z+1), which flank
        // slot 5's diagonal.
        Vector3 diag = AngleToDiagonalDir(rot);
        // Large corner: an unclaimed hull tile whose two flanking neighbours are also hull, the
        // shape check passes, and the corner is not blocked. The branches are tried in this order,
        // so this one wins over the others.
        if (claim == TileClaim.Empty && roomNumber == 0 && IsOfSameRoom(GridPos.x + diag.x, GridPos.z) && IsOfSameRoom(GridPos.x, GridPos.z + diag.z) && CanFitLargeCorner((int)GridPos.x, (int)GridPos.z, rot) && !cornerData[index - 4]) {

            // Any other corner kind in this slot is replaced; an existing large corner is kept.
            if (walls[index] != null && walls[index].shipObject.gameObject != null && walls[index].objectRoomType != ShipRoomObjectType.LargeCorners) {
                walls[index].shipObject.DestroyObject(ref ParentGrid,false,false);
                walls[index] = null;
            }
            if (walls[index] == null || walls[index].shipObject.gameObject == null) {
                type = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.LargeCorners]);
                walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, (float)rot, 0), type, ShipRoomObjectType.LargeCorners);
                // Mirrors the piece when needed and writes its footprint data into the covered
                // tiles.
                FlipBiggCorner((ShipObjectPlaceable)walls[index].shipObject);
            }
        }
        else if (claim == TileClaim.Empty && roomNumber == 0 && ParentGrid.TileIsInBounds(GridPos.x, GridPos.z) && ParentGrid.TileIsInBounds(GridPos.x, GridPos.z + diag.z) && ParentGrid.TileIsInBounds(GridPos.x + diag.x, GridPos.z) && IsOfSameRoom(GridPos.x, GridPos.z) && !IsOfSameRoom(GridPos.x + diag.x, GridPos.z) && !IsOfSameRoom(GridPos.x, GridPos.z + diag.z) && !cornerData[index - 4]) {

            if (walls[index] == null || walls[index].shipObject.gameObject == null) {
                type = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.InnerCorner]);
                walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, (float)rot, 0), type, ShipRoomObjectType.InnerCorner);
                // Pushes the piece's footprint data into every covered tile, which rebuilds their
                // walls.
                UpdateWallsData((ShipObjectPlaceable)walls[index].shipObject);
            }
        }
        else if (!IsOfSameRoom(x, z) && IsOfSameRoom(GridPos.x + diag.x, GridPos.z) && IsOfSameRoom(GridPos.x, GridPos.z + diag.z) && !cornerData[index - 4]) {
            if (walls[index] == null || walls[index].shipObject.gameObject == null) {
                // Claimed hull tiles use a small corner in place of cornerTypeID.
                if ((claim != TileClaim.Empty) && roomNumber == 0) {
                    isSmall = true;
                    type = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.SmallCorners]);
                    walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, (float)rot, 0), type, ShipRoomObjectType.SmallCorners);
                    if (walls[index].shipObject.needsRotateFlip) {
                        FlipObject(walls[index].shipObject);
                    }
                }
                else
                {
                    walls[index] = PlaceShipObject(TileObject.transform, new Vector3(0, (float)rot, 0), type, ShipRoomObjectType.Corners);
                }
            }
        }
        else if (walls[index] != null && walls[index].shipObject.gameObject != null)
        {
            // Unlike the side-wall removal, this passes true as the second DestroyObject argument.
            walls[index].shipObject.DestroyObject(ref ParentGrid,true,false);
            walls[index] = null;

        }

    }

    /// <summary>
    /// Maps a corner rotation to the diagonal offset used by corner slots 4 to 7. Any other angle
    /// gives (0,0,1).
    /// </summary>
    public static Vector3 AngleToDiagonalDir(int angle) {
        switch (angle) {
            case 0:
                return new Vector3(-1, 0, 1);

            case 90:
                return new Vector3(1, 0, 1);

            case 180:
                return new Vector3(1, 0, -1);

            case 270:
                return new Vector3(-1, 0, -1);

            default:
                return Vector3.forward;
        }
    }
    //Return a linear vector of an angle
    public static Vector3 AngleToDir(int angle) {
        // Same side order as wall slots 0 to 3; an unlisted angle falls back to forward.
        switch (angle) {
            case 0:
                return Vector3.forward;

            case 90:
                return Vector3.right;

            case 180:
                return Vector3.back;

            case 270:
                return Vector3.left;
            default:
                return Vector3.forward;
        }
    }

    /// <summary>
    /// Direction in which a multi-cell footprint spreads from its anchor cell. For example, 90
    /// steps +x and -z. Any other angle gives (0,0,1).
    /// </summary>
    public static Vector3 AngleToGridDir(int angle) {
        switch (angle) {
            case 0:
                return new Vector3(1, 0, 1);

            case 90:
                return new Vector3(1, 0, -1);

            case 180:
                return new Vector3(-1,0, -1);

            case 270:
                return new Vector3(-1, 0, 1);
            default:
                return Vector3.forward;
        }
    }

    /// <summary>
    /// Lists matrix index pairs in the order the x-then-z footprint loops visit cells. For a 2x2
    /// matrix, 0 gives (0,1),(0,0),(1,1),(1,0); 90 keeps row order; 180 gives
    /// (1,0),(1,1),(0,0),(0,1). Unlisted angles return null.
    /// </summary>
    public static List<Vector3> AngleToDir(int angle, int sizeX, int sizeZ) {
        List<Vector3> rot = new List<Vector3>();
        switch (angle) {
            case 180:
                for (int z = sizeX - 1; z > -1; z--) {
                    for (int x = 0; x < sizeZ; x++) {
                        rot.Add(new Vector3(z, 0, x));
                    }
                }
                return rot;

            case 90:
                for (int z = 0; z < sizeX; z++) {
                    for (int x = 0; x < sizeZ; x++) {
                        rot.Add(new Vector3(z, 0, x));
                    }
                }
                return rot;

            case 0:
                for (int z = 0; z < sizeX; z++) {
                    for (int x = sizeZ - 1; x > -1; x--) {
                        rot.Add(new Vector3(z, 0, x));
                    }
                }
                return rot;

            case 270:
                for (int z = sizeX - 1; z > -1; z--) {
                    for (int x = sizeZ - 1; x > -1; x--) {
                        rot.Add(new Vector3(z, 0, x));
                    }
                }
                return rot;
            default:
                return null;
        }
    }




    /// <summary>
    /// Checks the cell one step along the object's forward. If that tile is not small, the object
    /// is mirrored on local x and its yaw is turned back 90 degrees (0 becomes 270, 90 becomes 0).
    /// The checked cell is not bounds-checked.
    /// </summary>
    public void FlipObject(ShipObject shipObject) {
        Vector3 checkTile = GridPos + shipObject.transform.forward;
        if (!ParentGrid.tiles[(int)checkTile.x, (int)checkTile.z].isSmall) {
            shipObject.transform.localScale = new Vector3(-1, 1, 1);
            switch ((int)shipObject.transform.eulerAngles.y) {
                case 0:
                    shipObject.transform.localEulerAngles = new Vector3(0, 270, 0);
                    break;
                case 90:
                    shipObject.transform.localEulerAngles = new Vector3(0, 0, 0);
                    break;
                case 180:
                    shipObject.transform.localEulerAngles = new Vector3(0, 90, 0);
                    break;
                case 270:
                    shipObject.transform.localEulerAngles = new Vector3(0, 180, 0);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The copy keeps the prefab's replaceWallsData unchanged. The data is rotated by the object's
    /// yaw, and each cell of the footprint from the anchor, stepped by AngleToGridDir, receives the
    /// matching entry and rebuilds its walls.
    /// </summary>
    public void UpdateWallsData(ShipObjectPlaceable shipObject) {
        int angle = (int)shipObject.transform.eulerAngles.y;
        Vector3 dir = AngleToGridDir(angle);
        Vector3 center = shipObject.shipObjectData.gridPosition;
        TileWallsData[,] tempData = GenericCopier<TileWallsData[,]>.DeepCopy(shipObject.replaceWallsData);
        tempData = shipObject.RotateMatrixCounterClockwise(tempData, angle);
        List<Vector3> v = AngleToDir(angle, tempData.GetLength(0), tempData.GetLength(1));
        int index = 0;
        for (int x = 0; x < tempData.GetLength(0); x++) {
            for (int z = 0; z < tempData.GetLength(1); z++) {
                Vector3 gridPos = new Vector3(center.x + dir.x * x, 0, center.z + dir.z * z);
                // Rounding absorbs float drift in the stepped position. Every footprint cell must
                // be in bounds, and each call adds new entries.
                ParentGrid.tiles[(int)Mathf.Round(gridPos.x), (int)Mathf.Round(gridPos.z)].tileWallsDatas.Add(tempData[(int)v[index].x, (int)v[index].z]);
                // When the anchor is this tile, this re-enters UpdateWalls while UpdateColumn is
                // still running.
                ParentGrid.tiles[(int)Mathf.Round(gridPos.x), (int)Mathf.Round(gridPos.z)].UpdateWalls();
                index++;
            }
        }
    }

    /// <summary>
    /// Yaw 0 and 180 are mirrored on x and turned to 270 and 90, and the data is flipped before
    /// rotating; 90 and 270 only rotate the data. The data is then spread over the footprint like
    /// UpdateWallsData.
    /// </summary>
    public void FlipBiggCorner(ShipObjectPlaceable shipObject) {
        Vector3 center = shipObject.shipObjectData.gridPosition;
        TileWallsData[,] tempData = GenericCopier<TileWallsData[,]>.DeepCopy(shipObject.replaceWallsData);
        int angle = (int)shipObject.transform.eulerAngles.y;
        switch (angle) {
            case 0:
                shipObject.transform.localEulerAngles = new Vector3(0, 270, 0);
                shipObject.transform.localScale = new Vector3(-1, 1, 1);
                // The rest of the method works with the new angle, so the footprint direction and
                // the traversal follow the mirrored pose.
                angle = 270;
                tempData = shipObject.FlipHorizontal(tempData);
                tempData = shipObject.RotateMatrixCounterClockwise(tempData, angle);
            break;

            case 180:
                shipObject.transform.localEulerAngles = new Vector3(0, 90, 0);
                shipObject.transform.localScale = new Vector3(-1, 1, 1);
                angle = 90;
                tempData = shipObject.FlipHorizontal(tempData);
                tempData = shipObject.RotateMatrixCounterClockwise(tempData, angle);
                break;

            case 90:
                tempData = shipObject.RotateMatrixCounterClockwise(tempData, angle);
                break;

            case 270:
                tempData = shipObject.RotateMatrixCounterClockwise(tempData, angle);
                break;

            default:
                break;
        }
        Vector3 dir = AngleToGridDir(angle);
        List<Vector3> v = AngleToDir(angle, tempData.GetLength(0), tempData.GetLength(1));
        int index = 0;
        for (int x = 0; x < tempData.GetLength(0); x++) {
            for (int z = 0; z < tempData.GetLength(1); z++) {
                Vector3 gridPos = new Vector3(center.x + dir.x * x, 0, center.z + dir.z * z);
                ParentGrid.tiles[(int)Mathf.Round(gridPos.x), (int)Mathf.Round(gridPos.z)].tileWallsDatas.Add(tempData[(int)v[index].x, (int)v[index].z]);
                // Other covered tiles are fully reset. This tile only updates, because ClearWalls
                // would destroy the corner just placed in it.
                if (GridPos != gridPos) {
                    ParentGrid.tiles[(int)Mathf.Round(gridPos.x), (int)Mathf.Round(gridPos.z)].ResetWalls();
                } else {
                    ParentGrid.tiles[(int)Mathf.Round(gridPos.x), (int)Mathf.Round(gridPos.z)].UpdateWalls();
                }
                index += 1;
            }
        }
    }

    /// <summary>
    /// Only hull tiles qualify. For each rotation, the neighbour on the x side must be hull, while
    /// the cell beyond it and the cell next to that neighbour toward the corner's z side must not
    /// be. Example: rot 0 at (5,5) needs (4,5) hull, with (3,5) and (4,6) non-hull or off-grid.
    /// </summary>
    public bool CanFitLargeCorner(int x, int z, int rot) {
        if (roomNumber != 0) {
            return false;
        }
        if (rot == 0 && IsOfSameRoomNum(x - 1, z, 0) && !IsOfSameRoomNum(x - 2, z, 0) && !IsOfSameRoomNum(x - 1, z + 1, 0)) {
            return true;
        }
        if (rot == 90 && IsOfSameRoomNum(x + 1, z, 0) && !IsOfSameRoomNum(x + 2, z, 0) && !IsOfSameRoomNum(x + 1, z + 1, 0)) {
            return true;
        }
        if (rot == 180 && IsOfSameRoomNum(x + 1, z, 0) && !IsOfSameRoomNum(x + 2, z, 0) && !IsOfSameRoomNum(x + 1, z - 1, 0)) {
            return true;
        }
        if (rot == 270 && IsOfSameRoomNum(x - 1, z, 0) && !IsOfSameRoomNum(x - 2, z, 0) && !IsOfSameRoomNum(x - 1, z - 1, 0)) {
            return true;
        }
        return false;
    }
    #endregion
    /// <summary>
    /// Needs ParentGrid, GridPos and localPos already set. It marks off-grid sides and places
    /// TileObject under the ship, but spawns no pieces.
    /// </summary>
    public void InitTile()
    {
        CreateOuterTileWallData((int)GridPos.x, (int)GridPos.z);
        TileObject.name = "Tile " + GridPos.x + "," + GridPos.z;
        TileObject.transform.SetParent(ParentGrid.parentShip.transform);
        TileObject.transform.localPosition = localPos;
    }

    public void UpdateFloor()
    {
        // Outer tiles get no floor, and no ID is resolved for them either.
        if(ParentGrid.IsOuterTile((int)GridPos.x, (int)GridPos.z))
        {
            return;
        }
        // Resolved by name only when no ID is stored; an unknown name throws.
        if (floorTypeID == 0) {
            floorTypeID = Assets.shipObjectNameIds[floorTypeName];
        }
        if (floor != null && floor.shipObject != null && floor.shipObject.inPool)
        {
            floor = null;
        }
        if (!floorData)
        {
            if (floor == null)
            {
                floor = PlaceShipObject(TileObject.transform, Vector3.zero, floorTypeID, ShipRoomObjectType.Floors);
            }
        }
        else if (floor != null)
        {
            if (floor.shipObject != null) {
                // The piece is returned to the pool rather than destroyed.
                floor.shipObject.ResetForPool();
            }
            floor = null;
        }
    }

    public void UpdateRoof()
    {
        if (ParentGrid.IsOuterTile((int)GridPos.x, (int)GridPos.z))
        {
            return;
        }
        // Unlike walls and floors, a missing or unknown roof name falls back to a random hull roof
        // instead of throwing.
        if (roofTypeID == 0) {
            if (!string.IsNullOrEmpty(roofTypeName) && Assets.shipObjectNameIds.ContainsKey(roofTypeName)) {
                roofTypeID = Assets.shipObjectNameIds[roofTypeName];
            }
            else {
                roofTypeID = GetRandomID(Assets.shipHullObjects[ShipRoomObjectType.Roofs]);
            }
        }
        if (roof != null && roof.shipObject != null && roof.shipObject.inPool)
        {
            roof = null;
        }
        if (!roofData)
        {
            if (roof == null)
            {
                roof = PlaceShipObject(TileObject.transform, Vector3.zero, RoofTypeID, ShipRoomObjectType.Roofs);
                if (roof != null) {
                    // A new roof takes the ship's current roof visibility.
                    roof.shipObject.gameObject.SetActive(ParentGrid.parentShip.roofActive);
                }
            }           
        }
        else if(roof != null) {
            if (roof.shipObject != null) {
                roof.shipObject.ResetForPool();
            }
            roof = null;
        }
        
    }

    /// <summary>
    /// Destroys each live piece and nulls all eight slots. The floor and roof are untouched.
    /// </summary>
    public void ClearWalls()
    {
        var index = 0;
        for (var i = 0; i < walls.Length; i++)
        {
            if (walls[i] != null && walls[i].shipObject.gameObject != null)
            {
                walls[i].shipObject.DestroyObject(ref ParentGrid,false,false);
            }
            walls[index] = null;
            index++;
        }
    }

    /// <summary>
    /// True pools floor, roof and wall pieces and destroys TileObject. False pools floor and roof,
    /// destroys the wall pieces through DestroyObject, and keeps TileObject.
    /// </summary>
    public void ClearTile(bool destroyObject) {
        if (destroyObject)
        {
            if (floor != null && floor.shipObject != null) {
                floor.shipObject.ResetForPool();
            }
            if (roof != null && roof.shipObject != null) {
                roof.shipObject.ResetForPool();
            }
            floor = null;
            roof = null;
            for (var i = 0; i < walls.Length; i++) {
                if (walls[i] != null && walls[i].shipObject != null) {
                    walls[i].shipObject.ResetForPool();
                }
                walls[i] = null;
            }
            Object.Destroy(TileObject);
        }
        else {
            // In this branch a non-null floor or roof is expected to still hold its shipObject.
            if (floor != null) {
                floor.shipObject.ResetForPool();
            floor = null;
            }
            if (roof != null) {
                roof.shipObject.ResetForPool();
            roof = null;
            }
            for (var i = 0; i < walls.Length; i++) {
                if (walls[i] != null && walls[i].shipObject != null) {
                    walls[i].shipObject.DestroyObject(ref ParentGrid,false,false);
                }
                walls[i] = null;
            }
        }
    }
}
