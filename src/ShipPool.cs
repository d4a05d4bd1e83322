/*
 * Pools AI ships per faction, level and ship scene so they can be reused instead of built again.
 * Each ship scene is loaded additively; its ShipSubPool registers here through SetShipSubPool, and
 * the coroutines call LoadShipPoolScene again when a sub pool has too few ships. GetFromPool takes
 * a ship out, gives it an identity, position and faction hull materials, and adds it to the
 * sensors list. SetInPool reverses this: it returns cargo to CratePool, strips state, and parks
 * the ship inactive under its sub pool. Per-scene loading flags keep the same scene from loading
 * twice at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class ShipPool : MonoBehaviour
{
    /// <summary>
    /// Set in Start by the first ShipPool only; later copies never replace it.
    /// </summary>
    public static ShipPool instance;

    /// <summary>
    /// Each entry is indexed as levels[lvl].ships[j] throughout, so every manifest must have a
    /// non-null Level at any lvl that is looked up.
    /// </summary>
    public List<ShipSubPoolmanifest> shipSubPools = new List<ShipSubPoolmanifest>();

    [HideInInspector]
    public List<Manifest> manifest = new List<Manifest>();

    private int index;

    private Ship fromPoolShip;

    private List<int> randomIndex = new List<int>();

    private Material[] materials;

    private void Start()
    {
        if (instance == null)
        {
            // The first ShipPool keeps itself across scene loads, so pooled ships survive scene
            // changes.
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    /// <summary>
    /// Called from ShipSubPool.Start when a ship scene finishes loading. The first sub pool for a
    /// scene name and level becomes that scene's holder. A later copy, loaded because the pool ran
    /// short, hands over its ships and is destroyed. For example, a holder with 2 ships plus a new
    /// copy with 3 leaves 5 ships under the holder.
    /// </summary>
    public void SetShipSubPool(ShipSubPool shipSubPool)
    {
        for (int i = 0; i < shipSubPools.Count; i++)
        {
            for (int j = 0; j < shipSubPools[i].levels[shipSubPool.lvl].ships.Count; j++)
            {
                if (shipSubPools[i].levels[shipSubPool.lvl].ships[j].sceneName == shipSubPool.shipName)
                {
                    if (shipSubPools[i].levels[shipSubPool.lvl].ships[j].shipSubPool == null)
                    {
                        shipSubPools[i].levels[shipSubPool.lvl].ships[j].shipSubPool = shipSubPool;
                        shipSubPools[i].levels[shipSubPool.lvl].ships[j].persitendID = shipSubPool.persistendID;
                    }
                    else
                    {
                        shipSubPools[i].levels[shipSubPool.lvl].ships[j].shipSubPool.ships.shipObjectData.AddRange(shipSubPool.ships.shipObjectData);

                        for (int k = 0; k < shipSubPool.ships.shipObjectData.Count; k++)
                        {
                            // Reparenting keeps the merged ships alive when the copy's GameObject
                            // is destroyed just below.
                            shipSubPool.ships.shipObjectData[k].transform.parent = shipSubPools[i].levels[shipSubPool.lvl].ships[j].shipSubPool.transform;
                        }

                        Destroy(shipSubPool.gameObject);
                        // The copy is gone, so the search stops here.
                        return;
                    }
                }
            }
        }
    }

    public void SetInPool(int lvl, Ship ship)
    {
        // Cargo is handed back to the crate pool only when one exists; otherwise the crates stay
        // on the ship.
        if (CratePool.instance != null)
        {
            for (int i = 0; i < ship.containers.Count; i++)
            {
                for (int j = 0; j < ship.containers[i].crateInventory.Count; j++)
                {
                    CratePool.instance.AddToPool(ship.containers[i].crateInventory[j], true);
                }

                // Each crate is now owned by CratePool, so the inventory is cleared to keep it
                // from being pooled twice.
                ship.containers[i].crateInventory.Clear();
            }

            for (int i = 0; i < ship.containerClamps.Count; i++)
            {
                CratePool.instance.setInPool((EjectableContainer)ship.containerClamps[i].container, true);
                ship.containerClamps[i].container = null;
            }

            // Drops null entries from the containers list.
            ship.containers.RemoveAll(item => item == null);
        }

        // Takes the ship off the sensors list; GetFromPool adds it back.
        Sensors.allShipsInScene.Remove(ship);
        // A ship that no sub pool holds (one a plain ShipBuildOrder built, named by its prefab) is
        // destroyed instead.
        ShipSubPoolmanifest.shipScene subPool = GetShipSubPool(lvl, ship.name);
        if (subPool == null)
        {
            Destroy(ship.physicsShip.gameObject);
            Destroy(ship.gameObject);
            return;
        }
        // pool it
        subPool.shipSubPool.AddToShips(lvl, ship);
        ship.gameObject.SetActive(false);
        ship.physicsShip.gameObject.SetActive(false);
        // The physics body is parented under the ship so both move with the sub pool while
        // inactive; GetFromPool detaches it again.
        ship.physicsShip.transform.SetParent(ship.transform);
        ship.transform.SetParent(subPool.shipSubPool.transform);

        // The persistent ID is released so another object can receive it; GetFromPool assigns a
        // fresh one.
        RandomID.RemoveID(ship.persistentID);
        ship.persistentID = 0;
        ship.transform.localPosition = Vector3.zero;
        ship.physicsShip.transform.localPosition = Vector3.zero;
        ship.shipHealth.ResetShip();
        ship.ResetShip();
        ship.stunned = false;

        if (ship.Wracked)
        {
            // Keeps the global wreck count limited to ships still in play.
            ShipHealth.amountOfWracks--;
            ship.Wracked = false;
        }

        CockpitObject cockpitObject = ship.GetComponentInChildren<CockpitObject>();

        if (cockpitObject != null && cockpitObject.triggerCol != null)
        {
            // The cockpit trigger is re-enabled so a reused ship starts with it active.
            cockpitObject.triggerCol.enabled = true;
        }

    }

    public Ship GetFromPool(int lvl, string shipName, Vector3 pos, FactionInstance faction)
    {
        // Ships come out oldest first (see ShipSubPool.GetFromShips); null means the sub pool is
        // empty.
        fromPoolShip = GetShipSubPool(lvl, shipName).shipSubPool.GetFromShips();

        if (fromPoolShip != null)
        {
            fromPoolShip.faction = faction;
            fromPoolShip.persistentID = RandomID.GetRandomID();
            fromPoolShip.factionID = faction.factionID;
            // lvl is zero-based, so lvl 2 gives a name starting with "Lvl 3 " followed by the
            // faction's name.
            fromPoolShip.shipName = "Lvl " + (lvl + 1).ToString() + " " + StringToID.NameOfID(GameData.factionNames, faction.factionID);
            fromPoolShip.lvl = lvl;

            //why isnt this in the subpool -.- thankfully put this here and not in every ship so editing will be a lot less painfull
            fromPoolShip.input = new InputAI();
            fromPoolShip.input.ship = fromPoolShip;
            // Both objects are unparented before positioning so pos is applied as a world
            // position, not an offset inside the sub pool.
            fromPoolShip.transform.SetParent(null);
            // Stats are read before activation and before the grid health and shield set-ups that
            // follow.
            fromPoolShip.GetStats(true);
            fromPoolShip.physicsShip.transform.SetParent(null);
            fromPoolShip.physicsShip.transform.position = pos;
            fromPoolShip.transform.position = pos;
            fromPoolShip.physicsShip.gameObject.SetActive(true);
            fromPoolShip.gameObject.SetActive(true);
            fromPoolShip.shipGrid.SetShipHealth();
            fromPoolShip.shield.Init();
            fromPoolShip.Seed = 0;
            fromPoolShip.ToggleRoof(Station.StationOclusionState.Outside);
            ChangeHullMaterials(fromPoolShip);
            Sensors.allShipsInScene.Add(fromPoolShip);

            return fromPoolShip;
        }

        return null;
    }

    /// <summary>
    /// Finds the manifest entry for the ship's faction, where the last matching entry wins, and
    /// assigns its whole material array to every hull and roof renderer in every room.
    /// </summary>
    private void ChangeHullMaterials(Ship ship)
    {
        for (int i = 0; i < manifest.Count; i++)
        {
            if (manifest[i].factionID == ship.factionID)
            {
                materials = manifest[i].materials;
            }
        }

        foreach (var room in ship.shipGrid.rooms)
        {
            foreach (var renderer in room.roomObject.hullMeshRenderer)
            {
                renderer.sharedMaterials = materials;
            }

            foreach (var renderer in room.roomObject.roofMeshRenderer)
            {
                renderer.sharedMaterials = materials;
            }
        }
    }

    /// <summary>
    /// Makes sure at least one ship of this scene is pooled. It first waits while another coroutine
    /// loads the same scene, then loads the scene additively if the sub pool is missing or empty.
    /// The new scene's ShipSubPool registers or merges itself through SetShipSubPool.
    /// </summary>
    public IEnumerator LoadShipPoolScene(int lvl, string name)
    {
        while (GetShipSubPool(lvl, name).loading)
        {
            yield return null;
        }
        // if there are not enough ships in the pool (e.g. more ai ships got mixed from 2 ship pools)... load the same scene again async additively
        if (GetShipSubPool(lvl, name).shipSubPool == null || GetShipSubPool(lvl, name).shipSubPool.Available <= 0) // this is 0 since only 1 ship was asked
        {
            // Set before yielding so other coroutines, and the static loading property, see the
            // scene as busy.
            GetShipSubPool(lvl, name).loading = true;
            AsyncOperation loadNextSceneOperation = null;
            yield return null;

            loadNextSceneOperation = SceneManager.LoadSceneAsync(GetShipSubPool(lvl, name).sceneName, LoadSceneMode.Additive);
            loadNextSceneOperation.priority = 1;

            loadNextSceneOperation.allowSceneActivation = true;

            while (!loadNextSceneOperation.isDone)
            {
                yield return null;
            }
            GetShipSubPool(lvl, name).loading = false;
        }
        else
        {
            yield return null;
        }
    }

    /// <summary>
    /// Batch version. It counts requested ships by name, so stats for "A", "A" and "B" give A:2 and
    /// B:1. It then loads a scene again whenever its pool has fewer ships than that count. Counting
    /// is by name only, and each request entry is checked in turn, so a name listed twice is
    /// checked twice.
    /// </summary>
    public IEnumerator LoadShipPoolScene(Dictionary<string, int> amountOfShipTypes, List<AIshipStats> stats)
    {
        // The caller's dictionary is reused and rebuilt here, so it holds the counts when the
        // coroutine ends.
        amountOfShipTypes.Clear();
        for (int i = 0; i < stats.Count; i++)
        {
            if (amountOfShipTypes.ContainsKey(stats[i].name))
            {
                amountOfShipTypes[stats[i].name]++;
            }
            else
            {
                amountOfShipTypes.Add(stats[i].name, 1);
            }
        }

        for (int i = 0; i < stats.Count; i++)
        {
            while (GetShipSubPool(stats[i].lvl, stats[i].name).loading)
            {
                yield return null;
            }
            if (GetShipSubPool(stats[i].lvl, stats[i].name).shipSubPool == null || GetShipSubPool(stats[i].lvl, stats[i].name).shipSubPool.Available < amountOfShipTypes[stats[i].name])
            {
                GetShipSubPool(stats[i].lvl, stats[i].name).loading = true;
                AsyncOperation loadNextSceneOperation = null;
                yield return null;

                loadNextSceneOperation = SceneManager.LoadSceneAsync(GetShipSubPool(stats[i].lvl, stats[i].name).sceneName, LoadSceneMode.Additive);
                loadNextSceneOperation.priority = 1;

                loadNextSceneOperation.allowSceneActivation = true;

                while (!loadNextSceneOperation.isDone)
                {
                    yield return null;
                }
                GetShipSubPool(stats[i].lvl, stats[i].name).loading = false;
            }
            else
            {
                yield return null;
            }
        }
    }


    /// <summary>
    /// Searches every manifest at the given level and returns the first ship scene whose sceneName
    /// matches, or null. The first match wins even when several factions use the same scene name.
    /// </summary>
    public ShipSubPoolmanifest.shipScene GetShipSubPool(int lvl, string name)
    {
        for (int i = 0; i < shipSubPools.Count; i++)
        {
            for (int j = 0; j < shipSubPools[i].levels[lvl].ships.Count; j++)
            {
                if (shipSubPools[i].levels[lvl].ships[j].sceneName == name)
                {
                    return shipSubPools[i].levels[lvl].ships[j];
                }
            }
        }

        return null;
    }

    /// <summary>
    /// True while any ship scene in any manifest is loading; this needs instance to be set.
    /// </summary>
    public static bool loading
    {
        get
        {
             for (int i = 0; i < instance.shipSubPools.Count; i++)
             {
                 for (int j = 0; j < instance.shipSubPools[i].levels.Count; j++)
                 {
                     for (int k = 0; k < instance.shipSubPools[i].levels[j].ships.Count; k++)
                     {
                        if (instance.shipSubPools[i].levels[j].ships[k].loading)
                        {
                            return true;
                        }
                     }
                 }
             }
            return false;
        }


    }

    /// <summary>
    /// Returns a random useForRandom scene name from the first manifest of this faction that has
    /// any such scene at this level. The result is string.Empty when no manifest has one.
    /// randomIndex holds positions within that manifest's level, and Random.Range with ints
    /// excludes its upper bound, so every index can be picked.
    /// </summary>
    public string GetRandomShipSubPool(int factionID, int lvl)
    {
        randomIndex.Clear();
        for (int i = 0; i < shipSubPools.Count; i++)
        {
            if (shipSubPools[i].factionID == factionID)
            {
                for (int j = 0; j < shipSubPools[i].levels[lvl].ships.Count; j++)
                {
                    if (shipSubPools[i].levels[lvl].ships[j].useForRandom)
                    {
                        randomIndex.Add(j);
                    }
                }

                if (randomIndex.Count > 0)
                {
                    return shipSubPools[i].levels[lvl].ships[randomIndex[Random.Range(0, randomIndex.Count)]].sceneName;
                }
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Only name and lvl are filled in, so shipClass keeps its default value, and name is empty
    /// when no random scene exists.
    /// </summary>
    public AIshipStats ClaimRandomInPool(int factionID, int lvl)
    {
        string name = GetRandomShipSubPool(factionID, lvl);

        AIshipStats ai = new AIshipStats
        {
            name = name,
            lvl = lvl,
        };

        return ai;
    }

    [System.Serializable]
    public class Manifest
    {
        public int factionID;
        public Material[] materials = new Material[4];

        public Manifest()
        {
        }

        public Manifest(int id)
        {
            factionID = id;
        }
    }

    [System.Serializable]
    public class AIshipStats
    {
        public string name;
        public int lvl;
        public ShipClassEnum shipClass;
    }

    [System.Serializable]
    public class ShipPoolObject
    {
        public List<Ship> shipObjectData = new List<Ship>();

        public ShipPoolObject()
        {
        }
    }


    [System.Serializable]
    public class ShipSubPoolmanifest
    {
        public int factionID;
        public List<Level> levels = new List<Level>();

        /// <summary>
        /// Creates ten level slots so GameData.ShipPoolFiles keys can be used as list indices.
        /// Levels without files stay null.
        /// </summary>
        public ShipSubPoolmanifest(int factionID)
        {
            this.factionID = factionID;

            // make sure all lvls have an entry
            for (int i = 0; i < 10; i++)
            {
                levels.Add(null);
            }

            foreach (var item in GameData.ShipPoolFiles[factionID])
            {
                levels[item.Key] = new Level(factionID, item.Key, item.Value.Count);
            }
        }

        [System.Serializable]
        public class shipScene
        {
            /// <summary>
            /// Copied from the first sub pool that registers for this scene.
            /// </summary>
            public int persitendID;
            public string sceneName;
            public bool loading;
            public ShipSubPool shipSubPool;
            /// <summary>
            /// Only entries left true can be picked by GetRandomShipSubPool.
            /// </summary>
            public bool useForRandom = true;

            public shipScene(int factionID, int lvl, int index)
            {
                sceneName = GameData.ShipPoolFiles[factionID][lvl][index];
            }
        }

        [System.Serializable]
        public class Level
        {
            public List<shipScene> ships = new List<shipScene>();

            /// <summary>
            /// Creates one ship scene per file index from 0 to amount - 1, so index j here matches
            /// index j in GameData.ShipPoolFiles.
            /// </summary>
            public Level(int factionID, int lvl, int amount)
            {
                for (int i = 0; i < amount; i++)
                {
                    ships.Add(new shipScene(factionID, lvl, i));
                }
            }
        }
    }
}
