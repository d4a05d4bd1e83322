/*
 * Recycles crate and ejectable-container GameObjects so they are not created and destroyed on
 * every spawn, and it carries persistent ones across sector changes. Crates are kept in one
 * CrateGroup per CrateType; a group is refilled with ten instances of a prefab from the matching
 * Manifest whenever it runs dry, and containers are refilled ten at a time from one prefab. The
 * first instance becomes the static singleton, survives scene loads and, once LoadAssets.Loaded is
 * true, subscribes to warp, reset, save and load events. Before crates and containers are returned
 * to the pool or a save is written, persistent ones in the current sector are recorded as
 * PersistenCrate and PersistenContainer entries, which AddPersistenobjectsToScene respawns for the
 * current sector.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class CrateTypeExtensions
{
    /// <summary>
    /// Returns true only when every bit of flags is also set in type; for example type A|B with
    /// flags A gives true, while flags A|C gives false because C is missing. A flags value of zero
    /// always gives true.
    /// </summary>
    public static bool IsSet(this CrateType type, CrateType flags)
    {
        return (type & flags) == flags;
    }

}

public class CratePool : MonoBehaviour
{
    /// <summary>
    /// Singleton set by the first CratePool to run Start; the static spawn helpers and the list
    /// removals in AddToPool and setInPool go through it.
    /// </summary>
    public static CratePool instance;
    public List<Manifest> manifest = new List<Manifest>();
    public List<CrateGroup> cratePool = new List<CrateGroup>();
    /// <summary>
    /// Active objects keyed by their persistendID; the save snapshot reads these two maps, and
    /// returning an object to the pool removes its entry.
    /// </summary>
    public Dictionary<int, Crate> cratesInScene = new Dictionary<int, Crate>();
    public Dictionary<int, EjectableContainer> containersInScene = new Dictionary<int, EjectableContainer>();


    /// <summary>
    /// Saved positions and contents for every sector; only entries whose sectorID matches
    /// PlayerData.SectorID are respawned or replaced.
    /// </summary>
    public List<PersistenCrate> persitentCrates = new List<PersistenCrate>();
    public List<PersistenContainer> persitentContainers = new List<PersistenContainer>();

    /// <summary>
    /// Inactive containers ready for reuse; getFromPool takes a random one and setInPool puts one
    /// back.
    /// </summary>
    public List<EjectableContainer> containers = new List<EjectableContainer>();
    public int amountContainers;
    public EjectableContainer containerPrefab;
    public Material[] containerMaterials;

    /// <summary>
    /// Respawns the saved objects of whatever sector PlayerData.SectorID names when called, marking
    /// them persistent again so the next snapshot records them.
    /// </summary>
    public void AddPersistenobjectsToScene()
    {
        for (int i = 0; i < persitentCrates.Count; i++)
        {
            if (persitentCrates[i].sectorID == PlayerData.SectorID)
            {
                GetFromPool(GameData.itemData.GetItemData(persitentCrates[i].ID), persitentCrates[i].position, false, true, false, true);
            }
        }

        for (int i = 0; i < persitentContainers.Count; i++)
        {
            if (persitentContainers[i].sectorID == PlayerData.SectorID)
            {
                EjectableContainer container = getFromPool(true);
                container.inventory = persitentContainers[i].inventory;
                container.transform.position = persitentContainers[i].position;
                container.chance = persitentContainers[i].containerChance;
                container.EjectContainer();
                // The int overload of Random.Range excludes its maximum, so each axis gets -1 or
                // 0.
                container.rigid.angularVelocity = new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1));
            }
        }
    }

    public void AddToPool(Crate crate, bool removeFromList = true)
    {
        AddToPool(crate.type, crate, removeFromList);
    }

    /// <summary>
    /// Deactivates the crate, parents it under the pool and files it in the group for type,
    /// creating that group on first use. Pass removeFromList false while iterating cratesInScene.
    /// </summary>
    public void AddToPool(CrateType type, Crate crate, bool removeFromList = true)
    {
        if (removeFromList)
            instance.cratesInScene.Remove(crate.persistendID);

        crate.Init();
        // Unity's null check here is also true for a destroyed object, which is logged instead of
        // pooled.
        if (crate.gameObject != null)
        {
            crate.gameObject.SetActive(false);
            crate.transform.SetParent(this.transform);
            // Shared flag field; reset before each search so a result from an earlier call is not
            // reused.
            exists = false;
            for (int i = 0; i < cratePool.Count; i++)
            {
                if (cratePool[i].type == type)
                {
                    exists = true;
                    cratePool[i].crates.Add(crate);
                }
            }
            if (!exists)
            {
                cratePool.Add(new CrateGroup(type, new List<Crate> { crate }));
            }
        }
        else
        {
            Debug.LogError("Crate is null.." + crate.ID + " " + crate.name);
        }
    }

    /// <summary>
    /// Hands out a random pooled container, giving it a new persistendID only if it has none yet;
    /// the container stays inactive and unparented changes are left to the caller.
    /// </summary>
    public EjectableContainer getFromPool(bool persistent = false)
    {
        if (containers.Count == 0)
        {
            for (int i = 0; i < 10; i++)
            {
                var con = Instantiate(containerPrefab, this.transform);

                // sharedMaterials returns a copy of the array, so the edited array must be
                // assigned back for the random material in slot 0 to take effect.
                var mats = con.GetComponent<Renderer>().sharedMaterials;
                mats[0] = containerMaterials[Random.Range(0, containerMaterials.Length)];
                con.GetComponent<Renderer>().sharedMaterials = mats;

                setInPool(con);
            }
        }

        // Random.Range(int, int) excludes the maximum, so with ten pooled containers index is 0 to
        // 9.
        int index = Random.Range(0, containers.Count);

        EjectableContainer pc = containers[index];

        pc.persisten = persistent;

        if (pc.persistendID < 0)
        {
            pc.persistendID = RandomID.GetRandomID();
        }

        containers.RemoveAt(index);

        return pc;
    }
    /// <summary>
    /// Resets a container to its pooled state (empty inventory, indicator on, physics enabled,
    /// inactive) and makes it available to getFromPool again.
    /// </summary>
    public void setInPool(EjectableContainer con, bool removeFromList = true)
    {
        if (removeFromList)
            instance.containersInScene.Remove(con.persistendID);

        con.inventory.Clear();
        con.indicator.enabled = true;
        con.rigid.isKinematic = false;
        con.transform.SetParent(this.transform);
        con.gameObject.SetActive(false);
        containers.Add(con);
    }

    /// <summary>
    /// Activates a random pooled crate of the item's type with its ID and type set, without moving
    /// or ejecting it. Returns null when cratePool has no group for that type.
    /// </summary>
    public Crate GetFromPool(TradeItem item)
    {
        for (int i = 0; i < cratePool.Count; i++)
        {
            if (cratePool[i].type == item.type)
            {
                if (cratePool[i].crates.Count == 0)
                {
                    Crate prefab = null;
                    // If several manifests share the type, the last match supplies the prefab.
                    for (int j = 0; j < manifest.Count; j++)
                    {
                        if (manifest[j].type == item.type)
                        {
                            prefab = manifest[j].prefabs[UnityEngine.Random.Range(0, manifest[j].prefabs.Count)];
                        }
                    }
                    // Ten copies of one randomly chosen prefab are added, so a refilled group
                    // holds a single model until it empties again.
                    for (int j = 0; j < 10; j++)
                    {
                        AddToPool(item.type, Instantiate(prefab, this.transform));
                    }
                }
                int random = UnityEngine.Random.Range(0, cratePool[i].crates.Count);
                Crate crate = cratePool[i].crates[random];
                cratePool[i].crates.RemoveAt(random);

                if (crate.persistendID < 0)
                {
                    crate.persistendID = RandomID.GetRandomID();
                }

                crate.ID = item.ID;
                crate.type = item.type;
                crate.gameObject.SetActive(true);
                return crate;
            }
        }
        return null;
    }

    /// <summary>
    /// Like the overload above, but also places the crate at position, sets its persistent flag and
    /// starts its eject sequence with the given offset, rotation and force options.
    /// </summary>
    public Crate GetFromPool(TradeItem item, Vector3 position, bool randomOffset, bool randomRot, bool force, bool persistent = false)
    {
        for (int i = 0; i < cratePool.Count; i++)
        {
            if (cratePool[i].type == item.type)
            {
                if (cratePool[i].crates.Count == 0)
                {
                    Crate prefab = null;

                    for (int j = 0; j < manifest.Count; j++)
                    {
                        if (manifest[j].type == item.type)
                        {
                            prefab = manifest[j].prefabs[UnityEngine.Random.Range(0, manifest[j].prefabs.Count)];
                        }
                    }

                    for (int j = 0; j < 10; j++)
                    {
                        AddToPool(item.type, Instantiate(prefab, this.transform));
                    }

                }
                int random = UnityEngine.Random.Range(0, cratePool[i].crates.Count);

                Crate crate = cratePool[i].crates[random];

                // A null entry is left in the group and the search moves on to any later group,
                // ending in the error log if nothing else matches.
                if (crate != null)
                {
                    cratePool[i].crates.RemoveAt(random);
                    crate.ID = item.ID;
                    crate.transform.position = position;
                    crate.gameObject.SetActive(true);

                    if (crate.persistendID < 0)
                    {
                        crate.persistendID = RandomID.GetRandomID();
                    }
                    crate.persisten = persistent;


                    crate.EjectSequenceSelf(position, randomOffset, randomRot, force);
                    return crate;
                }
            }
        }
        Debug.Log("Crate Error " + item.ID + " " + item.ItemName);
        return null;
    }
    /// <summary>
    /// Scratch flag used only by AddToPool's group search.
    /// </summary>
    bool exists;
    // Start is called before the first frame update
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        // Only the persistent instance registers for events, so a duplicate pool from a reloaded
        // scene never receives them.
        if (instance == this)
            StartCoroutine(DelayedStart());
    }

    IEnumerator DelayedStart()
    {
        // Checked once per frame until assets are ready, so no event handler can run against
        // unloaded item data.
        while (!LoadAssets.Loaded)
        {
            yield return null;
        }

        // On warp entry and reset the removal handlers snapshot persistent objects before pooling
        // them, so leaving a sector keeps its record; warp exit and game load then respawn the new
        // sector's objects.
        GameEvents.AddListner(GameEvents.EventType.OnWarpEnter, RemoveAllCratesFromScene);
        GameEvents.AddListner(GameEvents.EventType.OnWarpEnter, RemoveAllContainersFromScene);
        GameEvents.AddListner(GameEvents.EventType.onGameReset, RemoveAllCratesFromScene);
        GameEvents.AddListner(GameEvents.EventType.onGameReset, RemoveAllContainersFromScene);
        GameEvents.AddListner(GameEvents.EventType.OnPreGameSave, GetAllPersistentCrates);
        GameEvents.AddListner(GameEvents.EventType.OnPreGameSave, GetAllPersistentContainers);
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, AddPersistenobjectsToScene);
        GameEvents.AddListner(GameEvents.EventType.OnGameLoad, AddPersistenobjectsToScene);
    }

    private void GetAllPersistentCrates()
    {
        // Replaces rather than appends this sector's records, so repeated saves do not duplicate
        // entries; records for other sectors are kept.
        persitentCrates.RemoveAll(item => item.sectorID == PlayerData.SectorID);
        foreach (var item in cratesInScene)
        {
           if(item.Value.persisten)
            {
                persitentCrates.Add(new PersistenCrate(item.Value.ID, PlayerData.SectorID, item.Value.transform.position));
            }
        }

    }

    private void GetAllPersistentContainers()
    {
        persitentContainers.RemoveAll(item => item.sectorID == PlayerData.SectorID);
        foreach (var item in containersInScene)
        {
            if (item.Value.persisten)
            {
                persitentContainers.Add(new PersistenContainer(item.Value.inventory, PlayerData.SectorID, item.Value.transform.position, item.Value.chance));
            }
        }
    }
    
    private void RemoveAllCratesFromScene()
    {
        // Snapshot first, because pooling deactivates the crates and clearing the map loses them.
        GetAllPersistentCrates();
        foreach (var item in cratesInScene)
        {
            // removeFromList is false because removing from cratesInScene during the foreach would
            // invalidate the enumerator; the map is cleared once afterwards.
            AddToPool(item.Value, false);
        }

        cratesInScene.Clear();
    }

    private void RemoveAllContainersFromScene()
    {
        GetAllPersistentContainers();
        foreach (var item in containersInScene)
        {
            setInPool(item.Value, false);
        }

        containersInScene.Clear();
    }

    public static List<Crate> SpawnRandomCrates(Vector3 pos, int amount, int minLvl, int maxLVL)
    {
        // Keeps minLvl between 0 and maxLVL so the level range below is never inverted.
        minLvl = Mathf.Clamp(minLvl, 0, maxLVL);
        var list = new List<Crate>();
        for (int i = 0; i < amount; i++)
        {
            // The level comes from the int Random.Range, so minLvl 3 and maxLVL 6 give 3, 4 or 5;
            // equal bounds give minLvl.
            int id = GameData.lootTable.GetItemLoot(1, 100, UnityEngine.Random.Range(minLvl, maxLVL));
            if (id > 0)
            {
                TradeItem item = GameData.itemData.GetItemData(id);
                if (item != null)
                {
                    // Spawned six units above pos with random offset, rotation and force, and not
                    // persistent, so these crates are not saved.
                    Crate c = instance.GetFromPool(item, pos + UnityEngine.Vector3.up * 6, true, true, true);

                    if (c != null)
                    {
                        if (c.persistendID < 0)
                        {
                            c.persistendID = RandomID.GetRandomID();
                        }

                        // Runs the parameterless eject sequence after the one GetFromPool already
                        // started.
                        c.EjectSequenceSelf();
                        list.Add(c);
                    }
                }
            }
        }
        return list;
    }

    /// <summary>
    /// Spawns amount crates of one item, marked persistent so they are saved with the sector. A
    /// crateID of zero or below, or an unknown item, gives an empty list.
    /// </summary>
    public static List<Crate> SpawnCrates(Vector3 pos, int amount, int crateID)
    {
        var list = new List<Crate>();
        for (int i = 0; i < amount; i++)
        {
            if (crateID > 0)
            {
                TradeItem item = GameData.itemData.GetItemData(crateID);
                if (item != null)
                {
                    Crate c = instance.GetFromPool(item, pos + UnityEngine.Vector3.up * 6, true, true, true, true);

                    if (c != null)
                    {
                        if (c.persistendID < 0)
                        {
                            c.persistendID = RandomID.GetRandomID();
                        }
                        c.EjectSequenceSelf();
                        list.Add(c);
                    }
                }
            }
        }
        return list;
    }
    /// <summary>
    /// The pooled, inactive crates of one CrateType.
    /// </summary>
    [System.Serializable]
    public class CrateGroup
    {
        public CrateType type;
        public List<Crate> crates;

        public CrateGroup(CrateType type, List<Crate> crates)
        {
            this.type = type;
            this.crates = crates;
        }

    }

    /// <summary>
    /// Inspector-set list of crate prefabs for a CrateType, used when that type's group is empty.
    /// </summary>
    [System.Serializable]
    public class Manifest
    {
        public CrateType type;
        public int amount;
        public List<Crate> prefabs = new List<Crate>();
    }

    

}

/// <summary>
/// Serializable save record of one persistent crate: its item ID, sector and position.
/// </summary>
[System.Serializable]
public class PersistenCrate
{
    public int ID;
    public int sectorID;
    public SerializableVector3 position;

    /// <summary>
    /// Parameterless constructor for deserialization.
    /// </summary>
    public PersistenCrate() { }
    public PersistenCrate(int iD, int sectorID, Vector3 position)
    {
        ID = iD;
        this.sectorID = sectorID;
        this.position = position;
    }
}
/// <summary>
/// Serializable save record of one persistent container; inventory holds the list given to the
/// constructor.
/// </summary>
[System.Serializable]
public class PersistenContainer
{
    public int sectorID;
    public SerializableVector3 position;
    public float containerChance;
    public List<int> inventory = new List<int>();

    public PersistenContainer() { }
    public PersistenContainer(List<int> inventory, int sectorID, Vector3 position, float containerChance)
    {
        this.inventory = inventory;
        this.sectorID = sectorID;
        this.position = position;
        this.containerChance = containerChance;
    }
}
