/*
 * Builds ships one at a time from the static buildOrders queue. Update starts the first order's
 * InitShip coroutine only while the static complete flag is true and clears the flag. The InitShip
 * overrides shown here set the flag back when they finish, so only one such build runs at a time.
 * Subclasses differ in where the ship comes from (a saved file, an existing Ship or ShipGrid,
 * template data, a faction pool path) and in which finishing steps they apply. Each one passes its
 * result to the order's BuildShipComplete callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShipBuildController : MonoBehaviour
{
	/// <summary>
	/// Called with the finished ship near the end of every InitShip.
	/// </summary>
	public delegate void BuildShipComplete(Ship ship);
    
    [System.Serializable]
    public class ShipHull
    {
        public string name;
        public Sprite icon;
        /// <summary>
        /// Four slots: SetShipyardHullMaterials reads them by index 0 to 3, and ChangeHullMaterials
        /// assigns the whole array as a renderer's materials.
        /// </summary>
        public Material[] materials = new Material[4];
    }

	public static ShipBuildController instance;
    /// <summary>
    /// Static copy of maxCalculationTimeInterface, refreshed every frame in Update so the inspector
    /// value can be changed at runtime.
    /// </summary>
    public static float maxCalculationTime;

    public float maxCalculationTimeInterface = 5;
	public GameObject shipPrefab;
    public int queue;

    public static List<ShipBuildOrder> buildOrders = new List<ShipBuildOrder>();

    public List<ShipHull> shipHulls;
    /// <summary>
    /// Shared by all controllers and orders; false while a build coroutine is running.
    /// </summary>
    public static bool complete = true;

    public Material[] hullMaterials;

    public void Start ()
    {
        instance = this;
    }

    /// <summary>
    /// Edits the shared material assets in place, so every renderer using hullMaterials changes
    /// together. Slot 0 also takes the texture, slots 1 and 2 take color, metallic and glossiness,
    /// and slot 3 takes only the emission color.
    /// </summary>
    public void SetShipyardHullMaterials(int value)
    {
        hullMaterials[0].mainTexture = shipHulls[value].materials[0].mainTexture;
        hullMaterials[0].color = shipHulls[value].materials[0].color;
        hullMaterials[0].SetFloat("_Metallic", shipHulls[value].materials[0].GetFloat("_Metallic"));
        hullMaterials[0].SetFloat("_Glossiness", shipHulls[value].materials[0].GetFloat("_Glossiness"));

        hullMaterials[1].color = shipHulls[value].materials[1].color;
        hullMaterials[1].SetFloat("_Metallic", shipHulls[value].materials[1].GetFloat("_Metallic"));
        hullMaterials[1].SetFloat("_Glossiness", shipHulls[value].materials[1].GetFloat("_Glossiness"));

        hullMaterials[2].color = shipHulls[value].materials[2].color;
        hullMaterials[2].SetFloat("_Metallic", shipHulls[value].materials[2].GetFloat("_Metallic"));
        hullMaterials[2].SetFloat("_Glossiness", shipHulls[value].materials[2].GetFloat("_Glossiness"));


        hullMaterials[3].SetColor("_ColorEmission", shipHulls[value].materials[3].GetColor("_ColorEmission"));
    }

    private void ChangeHullMaterials(Ship ship, int index)
    {
        foreach (var room in ship.shipGrid.rooms)
        {
            foreach(var item in room.roomObject.hullMeshRenderer)
            {
                // sharedMaterials takes the hull's array itself without per-renderer copies, so
                // every room's hull and roof renderers share the same materials.
                item.sharedMaterials = shipHulls[index].materials;
            }
            foreach (var item in room.roomObject.roofMeshRenderer)
            {
                item.sharedMaterials = shipHulls[index].materials;
            }
        }
    }

    public void Update()
    {
        queue = buildOrders.Count;
        maxCalculationTime = maxCalculationTimeInterface;

        if (buildOrders.Count > 0 && complete)
        {
            complete = false;
            // InitShip runs on the same order it receives as shipOrder, so inside it this and
            // shipOrder are one object. The coroutine is created before RemoveAt, so removing the
            // entry doesn't affect the build.
            StartCoroutine(buildOrders[0].InitShip(buildOrders[0], this, shipPrefab));
            buildOrders.RemoveAt(0);
        }
    }

    public class ShipBuildOrder
    {
        public FactionInstance faction;
        public bool ai;
        public string shipName;
        public GenericPaths path;
        public Vector3 pos;
        public Quaternion rot;

        public BuildShipComplete buildShipComplete;

        public ShipHullMaterials matType;

        //private
        Ship newShip;

        public ShipBuildOrder()
        {

        }

        public ShipBuildOrder(FactionInstance faction, bool ai, string shipName, GenericPaths path, Vector3 pos, Quaternion rot, BuildShipComplete buildShipComplete)
        {
            this.faction = faction;
            this.ai = ai;
            this.shipName = shipName;
            this.path = path;
            this.pos = pos;
            this.rot = rot;
            this.buildShipComplete = buildShipComplete;
        }

        public virtual IEnumerator InitShip (ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            // The key marks a build in progress until the matching Remove at the end.
            LoadAssets.somthingIsLoading.Add("BuildingShip_1");

            //Cleanup not exisiting items
            foreach (var p in Assets.assetPool)
            {
                // Destroyed Unity objects compare equal to null, so this drops dead entries from
                // every asset pool list before the ship is built from them.
                p.Value.RemoveAll(item => item == null);
            }

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            newShip = go.GetComponent<Ship>();

            // The callback replaces newShip with the ship LoadShip produces, so the following
            // lines work on that object.
            yield return SaveLoadShip.LoadShip(shipOrder.shipName, shipOrder.path, false, newShip, (x) => newShip = x);
            // parentShip has to point at the ship before UpdateHullType runs.
            newShip.shipGrid.parentShip = newShip;
            newShip.shipGrid.UpdateHullType();

            yield return newShip.ConvertToFlyMode(false, false, shipOrder.shipName);

                newShip.shipName = shipOrder.shipName;
					newShip.faction = shipOrder.faction;
			// AI ships get InputAI and an outside roof view; otherwise every room and the ship
			// health are flagged as the player's.
			if (shipOrder.ai)
            {
                newShip.input = new InputAI();
                newShip.input.ship = newShip;

                newShip.ToggleRoof(Station.StationOclusionState.Outside); //No player there
			}
			else { for (int i = 0; i < newShip.shipGrid.rooms.Count; i++) newShip.shipGrid.rooms[i].roomHealth.isPlayerShip = true;
                   newShip.shipHealth.isPlayerShip = true; }

            // Position and rotation go to both the ship's transform and the rigid's transform so
            // the two agree.
            newShip.transform.position = shipOrder.pos;
            newShip.rigid.transform.position = shipOrder.pos;

            newShip.transform.rotation = shipOrder.rot;
            newShip.rigid.transform.rotation = shipOrder.rot;

            o.ChangeHullMaterials(newShip, PlayerData.selectedHull);

            shipOrder.buildShipComplete(newShip);

            // Update can start the next queued order on the following frame.
            complete = true;
            LoadAssets.somthingIsLoading.Remove("BuildingShip_1");
        }
    }

    /// <summary>
    /// Converts an already built ship in place instead of instantiating the prefab.
    /// </summary>
    public class ShipBuildOrderShipyard : ShipBuildOrder
    {
        public Ship ship;

        public ShipBuildOrderShipyard(Ship ship, FactionInstance faction, Vector3 pos, Quaternion rot, BuildShipComplete buildShipComplete)
        {
            this.ship = ship;
            this.faction = faction;
            this.pos = pos;
            this.rot = rot;
            this.buildShipComplete = buildShipComplete;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            LoadAssets.somthingIsLoading.Add("BuildingShip_2");

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            Ship newShip = ship;

            yield return newShip.ConvertToFlyMode(false, false, shipOrder.shipName);

                newShip.shipName = shipOrder.shipName;
            // Player flags are set here whatever ai holds.
            for (int i = 0; i < newShip.shipGrid.rooms.Count; i++) { newShip.shipGrid.rooms[i].roomHealth.isPlayerShip = true; newShip.shipHealth.isPlayerShip = true; }
					newShip.faction = shipOrder.faction;

            newShip.transform.position = shipOrder.pos;
            newShip.rigid.transform.position = shipOrder.pos;

            newShip.transform.rotation = shipOrder.rot;
            newShip.rigid.transform.rotation = shipOrder.rot;

            o.ChangeHullMaterials(newShip, PlayerData.selectedHull);

            shipOrder.buildShipComplete(newShip);

            complete = true;
            LoadAssets.somthingIsLoading.Remove("BuildingShip_2");

            // After the callback, the ship's DPS and shield ratings are stored as conditions, and
            // AIShipMedian is computed from the two values just written.
            GameData.intConditions[(int)ConditionKeys.AIShipDPS].value = ship.CalculateChallangeRating(ShipClasses.StatModType.DPS);
            GameData.intConditions[(int)ConditionKeys.AIShipShields].value = ship.CalculateChallangeRating(ShipClasses.StatModType.Shield);
            GameData.intConditions[(int)ConditionKeys.AIShipMedian].value = (GameData.intConditions[(int)ConditionKeys.AIShipShields].value + GameData.intConditions[(int)ConditionKeys.AIShipDPS].value ) / 2;

        }
    }

    /// <summary>
    /// The saved ShipGrid is attached to a new prefab instance, which stays inactive while its
    /// tiles and objects reload.
    /// </summary>
    public class ShipBuildOrderLoadGame : ShipBuildOrder
    {
        public ShipGrid ship;

        private Ship newShip;

        public ShipBuildOrderLoadGame(ShipGrid ship, FactionInstance faction, Vector3 pos, Quaternion rot, BuildShipComplete buildShipComplete)
        {
            this.ship = ship;
            this.faction = faction;
            this.pos = pos;
            this.rot = rot;
            this.buildShipComplete = buildShipComplete;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            //Cleanup not exisiting items
            foreach (var p in Assets.assetPool)
            {
                p.Value.RemoveAll(item => item == null);
            }

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            newShip = go.GetComponent<Ship>();

            newShip.shipGrid = ship;
            newShip.shipGrid.parentShip = newShip;

            newShip.gameObject.SetActive(false);

            // The tile array sets the size: dimension 0 is X and dimension 1 is Z, so tiles of
            // [12, 8] give shipSizeX 12 and shipSizeZ 8.
            newShip.shipGrid.parentShip.shipSizeX = newShip.shipGrid.tiles.GetLength(0);
            newShip.shipGrid.parentShip.shipSizeZ = newShip.shipGrid.tiles.GetLength(1);
            newShip.shipGrid.ReInit();

            yield return newShip.shipGrid.ReloadTiles();
            yield return newShip.shipGrid.ReloadShipObjects(false);
            
            newShip.shipGrid.UpdateHullType();

            yield return newShip.ConvertToFlyMode(false, false, shipOrder.shipName);

                newShip.shipName = shipOrder.shipName;
					newShip.faction = shipOrder.faction;
			// This constructor never sets ai, so unless the caller sets it, it stays false and the
			// player branch runs.
			if (shipOrder.ai)
            {
                newShip.input = new InputAI();
                newShip.input.ship = newShip;
                newShip.ToggleRoof(Station.StationOclusionState.Outside);
            }
            else { for (int i = 0; i < newShip.shipGrid.rooms.Count; i++) { newShip.shipGrid.rooms[i].roomHealth.isPlayerShip = true;
                   newShip.shipHealth.isPlayerShip = true; } }

            newShip.transform.position = shipOrder.pos;
            newShip.rigid.transform.position = shipOrder.pos;

            newShip.transform.rotation = shipOrder.rot;
            newShip.rigid.transform.rotation = shipOrder.rot;

            o.ChangeHullMaterials(newShip, PlayerData.selectedHull);

            shipOrder.buildShipComplete(newShip);

            complete = true;
        }
    }

    public class ShipBuildOrderLoad : ShipBuildOrder
    {
        /// <summary>
        /// Loads a saved ship by name and path without fly-mode conversion, positioning or player
        /// flags, and activates it before the callback.
        /// </summary>
        public ShipBuildOrderLoad(string shipName, GenericPaths path, BuildShipComplete buildShipComplete)
        {
            this.buildShipComplete = buildShipComplete;
            this.shipName = shipName;
            this.path = path;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            LoadAssets.somthingIsLoading.Add("BuildingShip_3");

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            Ship newShip = go.GetComponent<Ship>();

            yield return SaveLoadShip.LoadShip(shipOrder.shipName, shipOrder.path, false, newShip, (x) => newShip = x);

            newShip.faction = shipOrder.faction;
            newShip.shipGrid.parentShip = newShip;
            //Important, to recalculate hull type

            newShip.shipGrid.UpdateHullType();

            newShip.gameObject.SetActive(true);

            o.ChangeHullMaterials(newShip, PlayerData.selectedHull);

            shipOrder.buildShipComplete(newShip);

            complete = true;

            LoadAssets.somthingIsLoading.Remove("BuildingShip_3");
        }
    }

    public class ShipBuildOrderTemplateLoad : ShipBuildOrder
    {
        string data;

        /// <summary>
        /// Builds from serialized data through the other LoadShip overload and skips hull material
        /// changes.
        /// </summary>
        public ShipBuildOrderTemplateLoad(string data, BuildShipComplete buildShipComplete)
        {
            this.buildShipComplete = buildShipComplete;
            this.data = data;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            LoadAssets.somthingIsLoading.Add("BuildingShip_4");

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            Ship newShip = go.GetComponent<Ship>();

            yield return SaveLoadShip.LoadShip(data, true, newShip, (x) => newShip = x);

            newShip.shipGrid.parentShip = newShip;
            //Important, to recalculate hull type
            newShip.shipGrid.UpdateHullType();

            newShip.gameObject.SetActive(true);
            shipOrder.buildShipComplete(newShip);

            complete = true;
            LoadAssets.somthingIsLoading.Remove("BuildingShip_4");
        }
    }

    public class ShipBuildOrderClone : ShipBuildOrder
    {
        ShipGrid grid;

        /// <summary>
        /// The new ship takes over the given grid; unlike the other orders, this one doesn't wait
        /// for LoadAssets.Loaded.
        /// </summary>
        public ShipBuildOrderClone(ShipGrid grid, BuildShipComplete buildShipComplete)
        {
            this.grid = grid;
            this.buildShipComplete = buildShipComplete;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            LoadAssets.somthingIsLoading.Add("BuildingShip_5");

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            Ship newShip = go.GetComponent<Ship>();

            // Sizes are read before CleanForReUse runs on the grid.
            newShip.shipSizeX = grid.tiles.GetLength(0);
            newShip.shipSizeZ = grid.tiles.GetLength(1);

            grid.CleanForReUse();

            newShip.faction = shipOrder.faction;

            newShip.shipGrid = grid;
            newShip.shipGrid.UpdateHullType();

            newShip.shipGrid.parentShip = newShip;
            newShip.shipGrid.ReInit();
            // The reloads run as coroutines on the controller, and yielding their handles makes
            // this build wait for each to finish in turn.
            yield return o.StartCoroutine(newShip.shipGrid.ReloadTiles());
            yield return o.StartCoroutine(newShip.shipGrid.ReloadShipObjects(false));
            shipOrder.buildShipComplete(newShip);

            complete = true;
            LoadAssets.somthingIsLoading.Remove("BuildingShip_5");
        }
    }

    public class ShipBuildOrderPoolLoad : ShipBuildOrder
    {
        Ship newShip;
        int factionID, lvl;

        public ShipBuildOrderPoolLoad(string shipName, GenericPaths path, int factionID, int lvl, BuildShipComplete buildShipComplete)
        {
            this.shipName = shipName;
            this.path = path;

            this.factionID = factionID;

            this.buildShipComplete = buildShipComplete;
            this.lvl = lvl;
        }

        public override IEnumerator InitShip(ShipBuildOrder shipOrder, ShipBuildController o, GameObject prefab)
        {
            LoadAssets.somthingIsLoading.Add("BuildingShip_6");

            //Cleanup not exisiting items
            foreach (var p in Assets.assetPool)
            {
                p.Value.RemoveAll(item => item == null);
            }

            yield return new WaitWhile(() => !LoadAssets.Loaded);

            GameObject go = Instantiate(prefab, o.transform.position, Quaternion.identity) as GameObject;
            newShip = go.GetComponent<Ship>();

            // Path prefix of faction name, level and ship name joined by slashes: faction "A", lvl
            // 3 and ship "B" give "A/3/B".
            yield return SaveLoadShip.LoadShip(GameData.factions.GetFaction(factionID).name + "/" + lvl + "/" + shipOrder.shipName, shipOrder.path, false, newShip, (x) => newShip = x);

            newShip.shipGrid.parentShip = newShip;
            newShip.shipGrid.UpdateHullType();

            yield return newShip.ConvertToFlyMode(false, false, shipOrder.shipName);

            newShip.shipName = shipOrder.shipName;
            newShip.name = shipOrder.shipName;

            // Pool ships are shown from outside; no player flags or hull materials are applied.
            newShip.ToggleRoof(Station.StationOclusionState.Outside);

            newShip.transform.position = shipOrder.pos;
            newShip.rigid.transform.position = shipOrder.pos;

            newShip.transform.rotation = shipOrder.rot;
            newShip.rigid.transform.rotation = shipOrder.rot;

            shipOrder.buildShipComplete(newShip);

            complete = true;

            // The ship goes to the callback first and is stored in the pool under lvl afterwards.
            ShipPool.instance.SetInPool(lvl, newShip);

            LoadAssets.somthingIsLoading.Remove("BuildingShip_6");
        }
    }
}
