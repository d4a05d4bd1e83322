/*
 * Runs a grid-built ship from construction through flight. InitShip fills a ShipGrid tile by tile,
 * spreading the work across frames. ConvertToFlyMode then builds a separate physics body from a
 * prefab, combines the grid onto it and initialises every placed object, the weapon groups and the
 * boost type. Once flying, Update drives each frame in a fixed order: room parts, input, MoveShip
 * turning thrust into per-room engine forces, ShipDocking and weapon cooldowns, and finally copies
 * the physics body's position and yaw back onto this transform. Docking runs Dock or DelayedDock →
 * InitDocking → ShipDocking's per-frame alignment → LockDocking, and UnLockDocking undoes it;
 * cargo, fuel and ammo helpers read across the containers list and the grid's rooms and objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Diagnostics;

/// <summary>
/// Most members index into shipGrid without a null check, so it must be set, as InitShip does,
/// before Update or the helpers run.
/// </summary>
public class Ship : ShipBasic
{
    [HideInInspector]
    public List<DroneMission> droneMissions = new List<DroneMission>();
    [HideInInspector]
    public Transform prefabShip;
    /// <summary>
    /// When set, UnLockDocking treats the ship as hangar-docked: it unstuns the ship, pushes it out
    /// sideways and clears this reference.
    /// </summary>
    public HangerObject hangerObject;

    public float indicatorAlphaDecreaseSpeed;
    public bool showDrones;
    public bool hasPowerCore;
    public bool hasCockpit;
    public int combatSlots;
    public int power;
    public int fuel;
    public int usedPower;
    public int usedFuel;
    public int usedCombatSlots;
    public EngineObject.BoostType boostType;
    [HideInInspector]
    public ShipGrid shipGrid;
    /// <summary>
    /// Counts AddMission calls since the last ResetDrones; nothing else in this class changes it.
    /// </summary>
    [HideInInspector]
    public int currentMissions;
    public List<Container> containers = new List<Container>();
    /// <summary>
    /// Indexed by (int)EngineObject.BoostType, three slots; an entry above zero marks that boost
    /// type as usable when ConvertToFlyMode picks boostType.
    /// </summary>
    public int[] hasEngine = new int[3];
    public List<DronePort> dronePorts = new List<DronePort>();

    /// <summary>
    /// Estimated milliseconds per tile in InitShip, used to yield before the next tile would
    /// overrun the frame budget.
    /// </summary>
    float everageTime;


    /// <summary>
    /// Appends the mission, counts it in currentMissions and returns true for every mission type.
    /// </summary>
    public bool AddMission(DroneMission mission)
    {
        if(mission.type == DroneType.defense)
        {
            droneMissions.Add(mission);
            currentMissions++;
            return true;
        }

        droneMissions.Add(mission);
        currentMissions++;
        return true;

    }

    /// <summary>
    /// Detaches every hail, surrender and destroy callback and the faction, and restores default
    /// flags, so none of the earlier handlers fire afterwards; the ship name is taken from the
    /// GameObject name.
    /// </summary>
    public void ResetShip()
    {
        shipName = name;
        shipHealth.onShipDestroyEvent = null;
        shipHealth.onShipDestroy = null;
        onHail = null;
        onHostile = null;
        onSurrenderDialog = null;
        onSurrender = null;
        canBeHailed = false;
        physicsShip.IgnoreTradeLanes = false;
        faction = null;

    }

    public void RemoveMission(DroneMission mission)
    {
        droneMissions.Remove(mission);
    }

    /// <summary>
    /// Empties the mission list, zeroes the counter and has every drone port reset its own drones.
    /// </summary>
    public void ResetDrones()
    {
        droneMissions.Clear();
        currentMissions = 0;

        for (int i = 0; i < dronePorts.Count; i++)
        {
            dronePorts[i].ResetDrones();
        }
    }

    /// <summary>
    /// Coroutine that turns the built grid into a flying ship. The grid GameObject is hidden and
    /// moved to the origin while CombineShip runs, then put back. The physics body stays inactive
    /// until every object, weapon group and stat is ready, and only then is the ship registered
    /// with Sensors.
    /// </summary>
    public System.Collections.IEnumerator ConvertToFlyMode(bool noPhysics, bool disableHull, string shipName)
    {
        this.shipName = shipName;
        shipGrid.CleanShipData();
     
        this.enabled = true;

        // The prefab supplies PhysicsShip, ShipHealth and the Rigidbody; it is kept inactive so
        // none of its components run before setup ends.
        GameObject p = Instantiate(prefabShip).gameObject;

        physicsShip = p.GetComponent<PhysicsShip>();
        physicsShip.gameObject.SetActive(false);


        physicsShip.ship = this;
        shipHealth = physicsShip.GetComponent<ShipHealth>();
        shipHealth.ship = this;

        // The physics body starts at the grid's current pose, so conversion does not move the ship
        // in the world.
        physicsShip.transform.position = transform.position;
        physicsShip.transform.rotation = transform.rotation;



        gameObject.SetActive(false);

        // Position saved and zeroed so CombineShip works relative to the origin; it is restored
        // right after the combine finishes.
        Vector3 tempPos = gameObject.transform.position;
        gameObject.transform.position = Vector3.zero;

        for (int i = 0; i < shipGrid.shipObjects.Count; i++)
        {
            shipGrid.shipObjects[i].shipObject.PreConvertInit();
        }

        // Roofs are set to the outside state before combining; rigid is only assigned below, so
        // this call sees whatever rigid held beforehand.
        ToggleRoof(Station.StationOclusionState.Outside);
        // Waits for the CombineShip coroutine to finish before continuing; disableHull is passed
        // straight through.
        yield return shipGrid.CombineShip(physicsShip.transform, disableHull);
        



        gameObject.transform.position = tempPos;

        rigid = physicsShip.GetComponent<Rigidbody>();

        // A kinematic body makes MoveShip take its idle branch, so the ship never moves under
        // engine force; otherwise mass comes from the grid.
        if (noPhysics)
        {
            rigid.isKinematic = true;
        }
        else
        {
            rigid.mass = shipGrid.GetShipMass();
        }

        // Second initialisation pass, after PreConvertInit and combining, once the body exists and
        // mass is set.
        for (int i = 0; i < shipGrid.shipObjects.Count; i++)
        {
            shipGrid.shipObjects[i].shipObject.Init(true);
        }

        // Weapon groups are rebuilt from scratch: every non-Turret weapon gets a group from
        // AddWeaponGroup, while ammo turrets only add their maxAmmo to the shared defence ammo
        // pool, and each weapon's pointer is set to its ready colour.
        shipGrid.weaponGroups.Clear();
        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Weapons))
            {
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons).Count; a++)
                {
                    WeaponObject wo = shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons)[a] as WeaponObject;

                    // Exact type check: only objects whose runtime type is Turret itself skip the
                    // group; a subclass of Turret would still get one.
                    if (wo.GetType() != typeof(Turret))
                    {
                        wo.weaponGroup = shipGrid.AddWeaponGroup(shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Weapons)[a] as WeaponObject);
                    }
                    else if (wo.weapontype == WeaponType.Ammo)
                    {
                        maxDefenceAmmo += (wo as Turret).maxAmmo;
                    }

                    wo.updatePointerColor(1, wo.pointerColorReady, wo.pointerColorReady);
                }
            }
            // Set once per room, so after the loop defenceAmmo equals the final maxDefenceAmmo.
            defenceAmmo = maxDefenceAmmo;

            // Every placed object in every room is told the ship has entered fly mode.
            for (int a = 0; a < shipGrid.rooms[i].roomShipObjects.Count; a++)
            {
                for (int b = 0; b < shipGrid.rooms[i].roomShipObjects[a].shipObjects.Count; b++)
                {
                    ShipObjectPlaceable som = shipGrid.rooms[i].roomShipObjects[a].shipObjects[b] as ShipObjectPlaceable;
                    som.OnEnterFlyMode();
                }
            }
        }


        // Activated only now, once weapon groups and ammo are set up.
        physicsShip.gameObject.SetActive(true);

        shield.enabled = true;

        // Full stats also pick shipClass from the tile count, which MoveShip later reads for its
        // thrust modifiers.
        stats = GetStats(true);

        shipGrid.CleanShipData();
        shield.Init();
        // Health starts full on each conversion.
        shipHealth.hp = shipHealth.maxHP;

        gameObject.SetActive(true);

        Sensors.allShipsInScene.Add(this);

        // A player ship keeps the saved PlayerData.boostType if it has an engine of that type;
        // otherwise, like a non-player ship, it takes the highest index with a count above zero
        // (hasEngine {1, 0, 2} gives index 2), and a player ship saves that choice. With no
        // engines, boostType is left unchanged.
        if (shipHealth.isPlayerShip)
        {
            if(hasEngine[(int)PlayerData.boostType] > 0)
            {
                boostType = PlayerData.boostType;
            }
            else
            {
                for (int i = 0; i < hasEngine.Length; i++)
                {
                    if(hasEngine[i] > 0)
                    {
                        boostType = (EngineObject.BoostType)i;
                        PlayerData.boostType = boostType;
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < hasEngine.Length; i++)
            {
                if (hasEngine[i] > 0)
                {
                    boostType = (EngineObject.BoostType)i;
                }
            }
        }

        yield break;
    }

    /// <summary>
    /// Null entries are cleared from each room's container list before filling, because each entry
    /// is cast to ContainerClampObject and called; the flag reaches FillInventory unchanged.
    /// </summary>
    public void FillContainers(bool ejectableContainers)
    {
        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Container) == true)
            {
                shipGrid.rooms[i].ClearAllNullFromShipobjects(Room.shipObjectType.Container);
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Container).Count; a++)
                {
                    (shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Container)[a] as ContainerClampObject).FillInventory(ejectableContainers);
                }
            }
        }
    }

    /// <summary>
    /// Stops at the first burning room; false for a ship with no rooms.
    /// </summary>
    public bool anyRoomOnFire()
    {
        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].roomHealth.onFire) return true;


        }

        return false;
    }

    /// <summary>
    /// Offers the crate to containers in list order; the first that accepts it raises the add event
    /// and the cargo notification. If none accepts, nothing is raised and the crate is not stored.
    /// </summary>
    public void AddItem(Crate crate)
    {
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].AddCrate(crate))
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnAddItem);

                Notifications.instance.CreateNewNotification("cargoadded", null, "You have gained cargo!", 6f);
                return;
            }
        }
    }

    /// <summary>
    /// Same first-fit order as the crate overload, but the container builds the crate from the item
    /// id.
    /// </summary>
    public void AddItem(int id)
    {
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].AddItemWithCrate(id))
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnAddItem);

                Notifications.instance.CreateNewNotification("cargoadded", null, "You have gained cargo!", 6f);
                return;
            }
        }
    }


    /// <summary>
    /// Removes from the first container that reports success; the remove event fires only then.
    /// </summary>
    public void RemoveItem(int id)
    {
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].RemoveCrate(id))
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnRemoveItem);
                return;
            }
        }
    }

    /// <summary>
    /// True if the shared turret ammo pool is below its maximum, or any ammo-type weapon in a group
    /// is below its own maxAmmo; weapons of other types are ignored.
    /// </summary>
    public bool CanReloadAmmo()
    {

        if (defenceAmmo < maxDefenceAmmo) return true;

        for (int i = 0; i < shipGrid.weaponGroups.Count; i++)
        {
            for (int a = 0; a < shipGrid.weaponGroups[i].weapons.Count; a++)
            {
                if (shipGrid.weaponGroups[i].weapons[a].weapontype != WeaponType.Ammo) continue;

                if (shipGrid.weaponGroups[i].weapons[a].ammo < shipGrid.weaponGroups[i].weapons[a].maxAmmo)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Free slots across containers whose filter includes the type: a 10-slot container holding 4
    /// and a 5-slot container holding 5 give 6 + 0 = 6.
    /// </summary>
    public int totalSpaceLeftInInventory(CrateType type)
    {

        int space = 0;

        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].crateFilter.IsSet(type)) space += containers[i].inventorySize - containers[i].inventory.Count;
        }

        return space;
    }

    /// <summary>
    /// Same containers as totalSpaceLeftInInventory, but counts their full capacity.
    /// </summary>
    public int totalSpaceInInventory(CrateType type)
    {

        int space = 0;

        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i].crateFilter.IsSet(type)) space += containers[i].inventorySize;
        }

        return space;
    }

    /// <summary>
    /// Builds a new list on each call from every non-null container's crates, in container order.
    /// </summary>
    public List<Crate> getInventory()
    {
        List<Crate> combinedInventories = new List<Crate>();
        for (int i = 0; i < containers.Count; i++)
        {
            if (containers[i] != null)
                combinedInventories.AddRange(containers[i].crateInventory);
        }
        return combinedInventories;
    }

    /// <summary>
    /// A container qualifies when its filter has every flag bit set in type, and all crates in a
    /// qualifying container are counted.
    /// </summary>
    public int GetTotalItemAmount(CrateType type)
    {
        int count = 0;

        for (int i = 0; i < containers.Count; i++)
        {
            if ((containers[i].crateFilter & type) == type)
                count += containers[i].crateInventory.Count;
        }

        return count;
    }

    /// <summary>
    /// True when any room has an entry for the type and a non-empty list for it.
    /// </summary>
    public bool HasObject(Room.shipObjectType type)
    {

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(type) && shipGrid.rooms[i].GetFromShipObjects(type).Count > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Counts only engines with positive forward thrust, so a ship with just reverse or side
    /// engines reports false.
    /// </summary>
    public bool HasEngine()
    {
        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Engines) == true)
            {
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Engines).Count; a++)
                {
                    EngineObject engine = shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Engines)[a] as EngineObject;
                    if (engine.forwardThrustPower > 0) return true;
                }
            }

        }
        return false;
    }

    /// <summary>
    /// After the base call, the branch with rigid set adjusts the combined room renderers: roofs
    /// cast shadows normally when shown and only shadows when hidden, floors and walls appear only
    /// while the roof is hidden, and each object's own roof renderers follow roofActive. Without
    /// rigid, per-tile roof objects are switched instead.
    /// </summary>
    public override void ToggleRoof(Station.StationOclusionState state)
    {
        base.ToggleRoof(state);

        if (rigid != null)
        {
            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                for (int a = 0; a < shipGrid.rooms[i].roomObject.roof.Count; a++)
                {
                    if (roofActive)
                    {
                        shipGrid.rooms[i].roomObject.roofMeshRenderer[a].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    }
                    else
                    {
                        shipGrid.rooms[i].roomObject.roofMeshRenderer[a].shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                    }
                }

                for (int a = 0; a < shipGrid.rooms[i].roomObject.floor.Count; a++)
                {
                    shipGrid.rooms[i].roomObject.floor[a].SetActive(!roofActive);
                }

                for (int a = 0; a < shipGrid.rooms[i].roomObject.wall.Count; a++)
                {
                    shipGrid.rooms[i].roomObject.wallMeshRenderer[a].enabled = !roofActive;
                }

                for (int a = 0; a < shipGrid.shipObjects.Count; a++)
                {

                    // Objects, their shipObject and its roofs list may each be missing; such
                    // entries are skipped.
                    if (shipGrid.shipObjects[a] == null) continue;
                    if (shipGrid.shipObjects[a].shipObject == null) continue;
                    if (shipGrid.shipObjects[a].shipObject.roofs == null) continue;

                    for (int b = 0; b < shipGrid.shipObjects[a].shipObject.roofs.Count; b++)
                    {
                        if (shipGrid.shipObjects[a].shipObject.roofs[b] != null)
                            shipGrid.shipObjects[a].shipObject.roofs[b].enabled = roofActive;
                    }

                    shipGrid.shipObjects[a].shipObject.Cull(!roofActive);
                }
            }
        }
        else
        {
            for (int i = 0; i < shipSizeX; i++)
            {
                for (int a = 0; a < shipSizeZ; a++)
                {
                    // roomNumber 0 marks a tile outside any room; only room tiles have their roof
                    // toggled, but objects on every tile have theirs set.
                    if (shipGrid.tiles[i, a].roomNumber != 0)
                    {
                        if (shipGrid.tiles[i, a].roof != null && shipGrid.tiles[i, a].roof.shipObject != null)
                            shipGrid.tiles[i, a].roof.shipObject.gameObject.SetActive(roofActive);
                    }
                    



                    for (int x = 0; x < shipGrid.tiles[i, a].ShipObjects.Count; x++)
                    {
                        if (shipGrid.tiles[i, a].ShipObjects[x].shipObject.roofs != null)
                        {
                            for (int z = 0; z < shipGrid.tiles[i, a].ShipObjects[x].shipObject.roofs.Count; z++)
                            {
                                shipGrid.tiles[i, a].ShipObjects[x].shipObject.roofs[z].enabled = roofActive;
                            }
                        }
                    }
                }
            }

        }

    }

    /// <summary>
    /// Sums one raw stat over all placed objects, maps it to a level with GetStatLvl and rounds to
    /// int. DPS counts WeaponObject and any subclass; Shield counts only objects whose exact type
    /// is ShieldObject. Any other StatModType rates 0.
    /// </summary>
    public int CalculateChallangeRating(ShipClasses.StatModType type)
    {
        float rating;

        switch (type)
        {
            case ShipClasses.StatModType.DPS:
                float firepower = 0f;

                for (int i = 0; i < shipGrid.shipObjects.Count; i++)
                {
                    if (shipGrid.shipObjects[i].shipObject.GetType() == typeof(WeaponObject) || shipGrid.shipObjects[i].shipObject.GetType().IsSubclassOf(typeof(WeaponObject)))
                    {
                        firepower += (shipGrid.shipObjects[i].shipObject as WeaponObject).DPS;
                    }
                }

                rating = GameData.shipClasses.GetStatLvl(firepower, ShipClasses.StatModType.DPS);

                return (int)Mathf.Round(rating);

            case ShipClasses.StatModType.Shield:

                float shield = 0f;

                for (int i = 0; i < shipGrid.shipObjects.Count; i++)
                {
                    if (shipGrid.shipObjects[i].shipObject.GetType() == typeof(ShieldObject))
                    {
                        shield += (shipGrid.shipObjects[i].shipObject as ShieldObject).addedHP;
                    }
                }

                rating = GameData.shipClasses.GetStatLvl(shield, ShipClasses.StatModType.Shield);

                return (int)Mathf.Round(rating);

            default:
        
               return 0;
        }
    }

    /// <summary>
    /// Unparents this transform, and the rigidbody's transform when already set, so both sit at the
    /// root of the scene.
    /// </summary>
    private void Awake()
    {

        transform.SetParent(null);

        if (rigid != null)
        {
            rigid.transform.SetParent(null);
        }

    }

    /// <summary>
    /// Turning a ship into a wreck fills its containers, burns out every room, spawns fires, pilots
    /// and debris, and hides key fragments among the dead pilots.
    /// </summary>
    public override void ToggleWracked(bool value)
    {
        base.ToggleWracked(value);


        if (value)
        {
            FillContainers(false);

            // Integer Random.Range excludes the upper bound, so this gives 1 to min(rooms, 4): 2
            // rooms give 1 or 2, 6 rooms give 1 to 4, 0 rooms give 1.
            keyFragments = UnityEngine.Random.Range(0, Mathf.Clamp(shipGrid.rooms.Count, 0, 4)) + 1;

            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                shipGrid.rooms[i].roomHealth.hp = 0;

                //update ship rotation
                Quaternion hold = transform.rotation;
                // Rotation is zeroed while fires, pilots and debris spawn, so they are placed as
                // for an unrotated ship, then restored.
                transform.rotation = Quaternion.Euler(0f, 0f, 0f);

                shipGrid.rooms[i].roomHealth.CreateFires();
                shipGrid.rooms[i].roomHealth.SpawnPilots();
                shipGrid.rooms[i].roomHealth.SpawnDebris();

                transform.rotation = hold;

                shipGrid.rooms[i].roomHealth.onFire = true;
                // A room that spawned no dead pilots cannot hold a fragment, so the target count
                // drops by one; it can reach zero or below, which skips the placement loop.
                if(shipGrid.rooms[i].roomHealth.deadPilots == null)
                {
                    keyFragments -= 1;
                }
            }
            

            collectedKeyFragments = 0;

            // Picks random rooms until keyFragments pilots hold a fragment; rooms without pilots,
            // or already holding one, are retried. After 1000 attempts it logs how many were
            // placed and stops.
            int holdCount = 0;
            int infCounter = 0;
            while (holdCount < keyFragments)
            {
                if(infCounter > 1000)
                {
                    UnityEngine.Debug.Log("break at: " + holdCount);
                    break;
                }

                infCounter++;

                int roomIndex = UnityEngine.Random.Range(0, shipGrid.rooms.Count);
                if (shipGrid.rooms[roomIndex].roomHealth.deadPilots != null && shipGrid.rooms[roomIndex].roomHealth.deadPilots.hasKeyFragment == false)
                {
                    shipGrid.rooms[roomIndex].roomHealth.deadPilots.hasKeyFragment = true;
                    holdCount++;

                }
            }

        }
    }

    public bool IsEven(int value)
    {
        return (value % 2 == 0) ? false : true;
    }

    /// <summary>
    /// Static, so shared by every Ship; InitShip restarts it at its start and at each yield.
    /// </summary>
    static Stopwatch sw = new Stopwatch();

    /// <summary>
    /// Coroutine that creates the ShipGrid and fills every cell with an Engineering tile, yielding
    /// a frame whenever the next tile would push this frame past
    /// ShipBuildController.maxCalculationTime clamped to 1–100 ms.
    /// </summary>
    public IEnumerator InitShip()
    {

        everageTime = 0;

        sw.Stop();
        sw.Reset();
        sw.Start();

        // When IsEven returns true for an axis, that axis of offset grows by 3 before the position
        // is derived.
        if (IsEven(shipSizeZ) == true)
        {
            offset.z += 3;
        }
        if (IsEven(shipSizeX) == true)
        {
            offset.x += 3;
        }

        // shipSize / 2 is integer division: a size of 7 places the centre 3 tiles of
        // GlobalGrid.tileSize from the origin, plus offset.
        transform.position = new Vector3(shipSizeX / 2 * GlobalGrid.tileSize, 0, shipSizeZ / 2 * GlobalGrid.tileSize) + offset;
        shipGrid = new ShipGrid(shipSizeX, shipSizeZ, this);

        int counter = 0;

        for (int x = 0; x < shipSizeX; x++)
        {

            for (int z = 0; z < shipSizeZ; z++)
            {
                // Average cost is milliseconds since the last restart divided by tiles done in
                // total; ElapsedMilliseconds is a long, so the fraction is dropped, e.g. 9 ms over
                // 4 tiles gives 2.
                if (sw.ElapsedMilliseconds > 0.1f && counter > 0)
                {
                    everageTime = sw.ElapsedMilliseconds / counter;
                }
                else
                {
                    everageTime = 0;
                }

                // Yields if elapsed time plus one more average tile would exceed the budget: with
                // a 5 ms budget, 4 ms elapsed and a 2 ms average, 6 > 5, so the frame ends here.
                if (sw.ElapsedMilliseconds + everageTime > Mathf.Clamp(ShipBuildController.maxCalculationTime, 1f, 100f))
                {

                    sw.Stop();
                    sw.Reset();
                    sw.Start();

                    yield return null;
                }

                shipGrid.ModifyTile(x, z, new Tile(RoomBiomeType.Engineering), shipSizeX, shipSizeZ);
                counter++;
            }
        }
    }

    int turboCount;
    /// <summary>
    /// Kept within 0–100 by Update; a Pulse boost needs it at exactly 100.
    /// </summary>
    public float turboFuel;
    public float turboFuelRecharge, turboFuelDepletion;
    /// <summary>
    /// turboToggle follows the last SetEnginesTurbo value; turboState records that turbo engaged
    /// with at least one engine responding.
    /// </summary>
    bool turboToggle, turboState;

    /// <summary>
    /// Passes the value and boostType to every room and sums the engine counts they return, then
    /// treats 1 as turbo on and any other value as off. The player camera shake happens only when
    /// turbo engages from off with an engine responding and current trauma below 0.2.
    /// </summary>
    public void SetEnginesTurbo(int value)
    {
        turboCount = 0;

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            turboCount += shipGrid.rooms[i].SetEnginesTurbo(value, boostType);
        }

        turboToggle = (value == 1);

        if (turboToggle & !turboState)
        {
            if(turboCount > 0)
            {
                turboState = true;
                if(CameraController.trauma < 0.2f && shipHealth.isPlayerShip) CameraController.AddShakeTrauma(0.4f);
            }
        }
        else
        {
            turboState = false;
        }
    }

    public bool boost;

    /// <summary>
    /// When idle, a Pulse ship starts PulseBoost only with exactly 100 turboFuel, which it spends
    /// at once, and a Normal ship switches turbo on. While boosting, a Normal ship either pins
    /// thrust to top speed, or on stop switches turbo off and caps thrust. A stop during a Pulse
    /// boost does nothing, as the coroutine ends itself.
    /// </summary>
    public void Boost(bool stop = false)
    {
        if (!boost)
        {
            if(boostType == EngineObject.BoostType.Pulse)
            {
                if(turboFuel == 100)
                {
                    boost = true;
                    StartCoroutine(PulseBoost());
                    turboFuel = 0;
                }
            }
            else if(boostType == EngineObject.BoostType.Normal)
            {
                SetEnginesTurbo(1);
                boost = true;
            }
        }
        else
        {
            if (stop)
            {
                if(boostType == EngineObject.BoostType.Normal)
                {
                    SetEnginesTurbo(0);
                    if (thrust > stats.topSpeed)
                        thrust = stats.topSpeed;
                    boost = false;
                }
            }
            else
            {
                if (boostType == EngineObject.BoostType.Normal)
                {
                    thrust = stats.topSpeed;
                }
            }
        }
    }


    /// <summary>
    /// Keeps turbo and top-speed thrust on every frame until 0.3 s pass or the body exceeds 100
    /// units per second (150 for the player ship), then switches turbo off, caps thrust and clears
    /// boost so Boost works again.
    /// </summary>
    IEnumerator PulseBoost()
    {
        float time = 0;
        while (true)
        {
            SetEnginesTurbo(1);
            time += Time.deltaTime;
            thrust = stats.topSpeed;

            float top = 100;
            if (shipHealth.isPlayerShip)
            {
                top = 150;
            }

            if (time > 0.3f || rigid.velocity.magnitude > top)
            {

                SetEnginesTurbo(0);
                if (thrust > stats.topSpeed)
                    thrust = stats.topSpeed;
                boost = false;

                yield break;
            }
            yield return null;
        }
    }

    [HideInInspector]
    public float cruiseCharge;

    /// <summary>
    /// Each call advances a three-state cycle and returns the charge. Below 100 and not cruising,
    /// the ship enters CruiseCharge and gains 30 per second, so 0 to 100 takes about 3.3 s; at 100
    /// it enters Cruise. A call while cruising with charge below 100, e.g. after ResetCruiseMode,
    /// drops to Default.
    /// </summary>
    public float ChargeCruiseMode()
    {
        if (cruiseCharge >= 100)
        {
            if (input.currentMode != InputObject.ShipMode.Cruise)
            {
                input.currentMode = InputObject.ShipMode.Cruise;
                if (shipHealth.isPlayerShip)
                {
                    GameEvents.InvokeGameEvent(GameEvents.EventType.OnCruiseMode);
                    CameraController.AddShakeTrauma(0.8f);
                }
            }
        }
        else if (input.currentMode == InputObject.ShipMode.Cruise)
        {
            input.currentMode = InputObject.ShipMode.Default;
            if (shipHealth.isPlayerShip)
            {

                CameraController.AddShakeTrauma(0.8f);
            }
        }
        else
        {
            if(input.currentMode != InputObject.ShipMode.CruiseCharge)
            {
                if (shipHealth.isPlayerShip)
                {
                    GameEvents.InvokeGameEvent(GameEvents.EventType.OnCruiseCharge);
                }
            }
            
            input.currentMode = InputObject.ShipMode.CruiseCharge;
            cruiseCharge += Time.deltaTime * 30f;
            cruiseCharge = Mathf.Clamp(cruiseCharge, 0f, 100f);
        }
        return cruiseCharge;
    }

    /// <summary>
    /// Empties the charge and cancels a charge in progress; a ship already in Cruise stays there
    /// until the next ChargeCruiseMode call.
    /// </summary>
    public void ResetCruiseMode()
    {
        cruiseCharge = 0;
        if (input.currentMode == InputObject.ShipMode.CruiseCharge)
        {
            input.currentMode = InputObject.ShipMode.Default;
        }
    }

    /// <summary>
    /// Mode seen on the previous MoveShip call, used to zero side thrust once after leaving Cruise.
    /// </summary>
    private InputObject.ShipMode lastMode;
    /// <summary>
    /// Set by AvoidObstacle; while true, cruise engines are called with the cruise flag off.
    /// </summary>
    private bool hitObstacle;
    /// <summary>
    /// Reset to 1 at the end of every MoveShip call, so any change lasts only until then.
    /// </summary>
    public float thrustMod = 1;
    public bool inertiaDampeners = true;
    public float crateScanRange = 300f;

    /// <summary>
    /// Turns thrust, sideThrust and torque into engine output. Each room's ActivateEngine returns
    /// side force in x, turning force in y and forward force in z; the sums are divided by mass,
    /// scaled by the global and ship-class modifiers, and applied as velocity changes scaled by
    /// deltaTime.
    /// </summary>
    public virtual void MoveShip()
    {

        // Outside cruise the side PID uses the class side thrust; in cruise it gets a fixed 50,
        // and obstacle avoidance adds to side thrust every frame.
        if (physicsShip.inTransportLane || input == null || input.currentMode != InputObject.ShipMode.Cruise)
        {
            if (lastMode == InputObject.ShipMode.Cruise)
            {
                sideThrust = 0;
            }
            sidePid.maxForce = shipClass.sideThrustMod * ShipClasses.sideThrustMod;
        }
        else
        {
            sidePid.maxForce = 50;
            sideThrust += AvoidObstacle(ref hitObstacle) * 50;
        }

        if (input != null)
            lastMode = input.currentMode;

        GetStats(false);

		// GetStats keeps reverseTopSpeed as the smallest engine reverse value, so thrust ranges
		// from it up to topSpeed.
		thrust = Mathf.Clamp (thrust, stats.reverseTopSpeed, stats.topSpeed);
		sideThrust = Mathf.Clamp (sideThrust, -stats.sideThrust, stats.sideThrust);

		if (rigid != null && !stunned && !docking && !rigid.isKinematic) {
			
			sideSpeedMod = 0;
			forwardSpeedMod = 0;
			torqueMod = 0;

			Vector3 velocity = transform.InverseTransformDirection (rigid.velocity);
			Vector3 value = Vector3.zero;

			// Without dampeners, a zero input is replaced by the current local velocity on that
			// axis, clamped to ±150, so engines are asked to hold the current speed rather than
			// zero.
			if (!inertiaDampeners) {

				if (thrust == 0)
					thrust = Mathf.Clamp(velocity.z, -150, 150);
				if (sideThrust == 0)
					sideThrust = Mathf.Clamp(velocity.x, -150, 150);
			}


			for (int i = 0; i < shipGrid.rooms.Count; i++) {
				if (input != null && input.currentMode == InputObject.ShipMode.Cruise) {
					value = shipGrid.rooms [i].ActivateEngine (thrust, sideThrust, velocity, !hitObstacle, inertiaDampeners);
				} else {
					value = shipGrid.rooms [i].ActivateEngine (thrust, sideThrust, velocity, false, inertiaDampeners);
				}

				sideSpeedMod += value.x;
				torqueMod += value.y;
				forwardSpeedMod += value.z;
			}

            forwardSpeedMod = forwardSpeedMod / rigid.mass * (ShipClasses.forwardThrustMod * shipClass.forwardThrustMod);
            sideSpeedMod = sideSpeedMod / rigid.mass * (ShipClasses.sideThrustMod * shipClass.sideThrustMod);
            torqueMod = torqueMod / rigid.mass * (ShipClasses.torqueThrustMod * shipClass.torqueThrustMod);

            // In a transport lane, forward force and torque are not applied, but side force still
            // is.
            if (!physicsShip.inTransportLane)
            {
                if (forwardSpeedMod != 0)
                    rigid.AddForce(transform.forward * forwardSpeedMod * Time.deltaTime, ForceMode.VelocityChange);

                if (torqueMod != 0)
                    rigid.AddTorque(new Vector3(0, Mathf.Clamp(torque, -1, 1) * torqueMod * Time.deltaTime * 100, 0), ForceMode.VelocityChange);

            }

            if (sideSpeedMod != 0)
                rigid.AddForce(transform.right * sideSpeedMod * Time.deltaTime, ForceMode.VelocityChange);

        }else
        {
            // A ship that cannot move still calls every engine, with zero input and both flags
            // off.
            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                shipGrid.rooms[i].ActivateEngine(0, 0, Vector3.zero, false, false);
            }
        }

        thrustMod = 1;
    }

    /// <summary>
    /// Ticks every group's cooldown; Update calls it each frame.
    /// </summary>
    public void UpdateWeaponGroups()
    {
        for (int i = 0; i < shipGrid.weaponGroups.Count; i++)
        {
            shipGrid.weaponGroups[i].UpdateCoolDown();
        }
    }

    /// <summary>
    /// Does nothing while stunned, docking or kinematic. Rooms fire against the shared group list,
    /// then every active group is marked not ready.
    /// </summary>
    public virtual void FireWeapons(Vector3 clickPos, bool altFire)
    {
        if (stunned || docking || rigid.isKinematic) return;

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            shipGrid.rooms[i].FireWeapons(shipGrid.weaponGroups, clickPos, altFire);
        }
        for (int i = 0; i < shipGrid.weaponGroups.Count; i++)
        {
            if (shipGrid.weaponGroups[i].active)
            {
                shipGrid.weaponGroups[i].ready = false;
            }
        }
    }

    /// <summary>
    /// Outside Combat mode, or while unable to act, every room's weapons go idle; otherwise the aim
    /// point is stored and passed to all rooms with the group list and gun side.
    /// </summary>
    public virtual void SetWeaponAimPos(Vector3 pos, ShipBasic.ShipGunsSide side)
    {
        if (stunned || docking || rigid.isKinematic || input.currentMode != InputObject.ShipMode.Combat)
        {
            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                shipGrid.rooms[i].SetWeaponsIdle();
            }
        }
        else
        {
            aimPos = pos;
            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                shipGrid.rooms[i].SetAimPos(pos, shipGrid.weaponGroups, side);
            }
        }
    }

    [HideInInspector]
    public List<ContainerClampObject> containerClamps = new List<ContainerClampObject>();
    public bool docked, hangerDocked;
    /// <summary>
    /// True from InitDocking until ShipDocking arrives or times out.
    /// </summary>
    bool docking;

    /// <summary>
    /// Own ports taking part in the current docking; ShipDocking aligns using only the first.
    /// </summary>
    public List<DockingPortObject> currentDockingPorts;

    /// <summary>
    /// One FixedJoint on the physics body, created at the first ship-to-ship lock and destroyed on
    /// undock.
    /// </summary>
    FixedJoint joint;
    Vector3 targetPos;
    public float dockingSpeed, dockingRotSpeed;

    /// <summary>
    /// Gathers all docking ports once, waits frame by frame until every port's rampIndex is 0 or
    /// less, then waits time seconds and calls Dock with range, which undocks instead if already
    /// docked. With no ports the check passes at once.
    /// </summary>
    public System.Collections.IEnumerator DelayedDock(float time, int range)
    {

        List<DockingPortObject> dockingPorts = new List<DockingPortObject>();

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.DockingPorts) == true)
            {
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts).Count; a++)
                {
                    dockingPorts.Add(shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts)[a] as DockingPortObject);
                }
            }
        }

        while (true)
        {
            bool ready = true;
            for (int i = 0; i < dockingPorts.Count; i++)
            {
                if (dockingPorts[i].rampIndex > 0)
                {
                    ready = false;
                }
            }

            if (ready)
            {
                break;
            }

            yield return null;
        }

        yield return new WaitForSeconds(time);

        Dock(range);
    }

   

    float dockTimer;
    /// <summary>
    /// Toggles: a docked ship undocks with port triggers. Otherwise, unless stunned or already
    /// aligning, every port whose CheckForDockingPort passes with the extra range starts docking,
    /// so several can be added; the timer restarts for ShipDocking's 5 s limit.
    /// </summary>
    public virtual void Dock(int addedRange)
    {     
        if (docked)
        {
            UnLockDocking(false);
        }
        else
        {
            if (stunned || docking) return;

            currentDockingPorts.Clear();

            dockTimer = 0;

            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.DockingPorts) == true)
                {
                    for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts).Count; a++)
                    {
                        DockingPortObject port = shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts)[a] as DockingPortObject;

                        if (port.CheckForDockingPort(this, addedRange))
                        {
                            InitDocking(port);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets indicator colour and visibility on every docking port of the ship.
    /// </summary>
    public void ChangeDockingLight(Color col, bool value)
    {
        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.DockingPorts) == true)
            {
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts).Count; a++)
                {
                    DockingPortObject port = shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.DockingPorts)[a] as DockingPortObject;
                    port.indicator.color = col;
                    port.indicator.enabled = value;
                    port.dockIndicator.SetActive(value);
                }
            }
        }
    }

    /// <summary>
    /// Registers the port, turns the camera to the target port's angle and sets docking, which
    /// ShipDocking acts on each frame.
    /// </summary>
    void InitDocking(DockingPortObject d)
    {
        currentDockingPorts.Add(d);
        CameraController.CamRotation = d.targetDockingPort.cameraAngle;
        if (shipHealth.isPlayerShip)
        {
            Notifications.instance.CreateNewNotification("docking", Notifications.instance.shipModeIcons[3],
                "Aligning ship to docking port...", 5f);
           

            CameraController.AddShakeTrauma(0.8f);
        }
        docking = true;
    }

    /// <summary>
    /// For each port it fires the trigger unless dontTrigger, removes the joint, makes this body
    /// dynamic and frees the target ship by clearing its docking flag and restoring its constraints
    /// (Y position, X and Z rotation frozen). OnUndock fires even with an empty port list.
    /// </summary>
    public void UnLockDocking(bool dontTrigger)
    {
        GameEvents.InvokeGameEvent(GameEvents.EventType.OnUndock);

        for (int i = 0; i < currentDockingPorts.Count; i++)
        {
            if (!dontTrigger)
            {
                currentDockingPorts[i].trigger = true;
            }
            Destroy(joint);
            rigid.isKinematic = false;
            if (currentDockingPorts[i].targetShip != null)
            {
                currentDockingPorts[i].targetShip.docking = false;
                currentDockingPorts[i].targetShip.rigid.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            }
        }

        if (hangerObject != null)
        {
            stunned = false;
            rigid.isKinematic = false;
            // An impulse of 5 × mass is a velocity change of 5 along the ship's right, pushing it
            // out of the hangar.
            rigid.AddForce(transform.right * 5 * rigid.mass, ForceMode.Impulse);
            hangerObject = null;
            
        }

        docked = false;
        hangerDocked = false;

        if (shipHealth.isPlayerShip)
        {
            Notifications.instance.CreateNewNotification("undocking", Notifications.instance.shipModeIcons[3],
                   "Ship has undocked.", 5f);

            CameraController.AddShakeTrauma(0.4f);
        }
    }

    /// <summary>
    /// A port with no target ship freezes this body as kinematic; a target ship is joined by the
    /// shared FixedJoint, with its constraints cleared so it moves with the joint. With several
    /// ship ports the joint ends connected to the last.
    /// </summary>
    public void LockDocking()
    {

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnDock);

        docked = true;



        for (int i = 0; i < currentDockingPorts.Count; i++)
        {
            currentDockingPorts[i].trigger = true;

            if (currentDockingPorts[i].targetShip == null)
            {
                rigid.isKinematic = true;
            }
            else
            {
                if (joint == null)
                {
                    joint = physicsShip.gameObject.AddComponent<FixedJoint>();
                }
                currentDockingPorts[i].targetShip.rigid.constraints = RigidbodyConstraints.None;
                joint.connectedBody = currentDockingPorts[i].targetShip.rigid;
            }

        }
    }

    /// <summary>
    /// If destroyed while docked, closes the door of each target port still present.
    /// </summary>
    public void OnDestroy()
    {
        for (int i = 0; i < currentDockingPorts.Count; i++)
        {
            if (docked && currentDockingPorts[i] != null && currentDockingPorts[i].targetDockingPort != null)
            {
                currentDockingPorts[i].targetDockingPort.door.ToggleDoor(false);
            }
        }
    }

    /// <summary>
    /// Fuel that still fits in the ship's storage tanks.
    /// </summary>
    public float fuelFit()
    {
        // Tanks at 40 of 100 and 50 of 50 give 60 + 0 = 60.
        float room = 0;
        for (int i = 0; i < shipGrid.shipObjects.Count; i++)
        {
            FuelDevice tank = shipGrid.shipObjects[i].shipObject as FuelDevice;
            if (tank != null && tank.deviceType == FuelDevice.deviceTypes.Storage)
            {
                room += tank.maxFuel - tank.fuelAmount;
            }
        }
        return room;
    }

    /// <summary>
    /// Fills the storage tanks one after another with up to amount fuel.
    /// </summary>
    public void refuel(float amount)
    {
        // Tanks fill in grid order and the loop stops once amount is used up: 70 into tanks with
        // 60 and 30 free gives +60 and +10. Fuel beyond all free space is not stored, so fuelFit
        // tells how much will be taken.
        for (int i = 0; i < shipGrid.shipObjects.Count && amount > 0; i++)
        {
            FuelDevice tank = shipGrid.shipObjects[i].shipObject as FuelDevice;
            if (tank != null && tank.deviceType == FuelDevice.deviceTypes.Storage)
            {
                float added = Mathf.Min(amount, tank.maxFuel - tank.fuelAmount);
                tank.fuelAmount += added;
                amount -= added;
            }
        }
    }

    /// <summary>
    /// While docking, velocities are zeroed and the body moves and turns toward a pose that puts
    /// the first own port 3 units to the target port's right and distance along its forward, at y =
    /// 0. After more than 5 s without arriving, docking is abandoned with UnLockDocking(true), so
    /// no port triggers fire.
    /// </summary>
    public void ShipDocking()
    {
        if (docking)
        {
            dockTimer += Time.deltaTime;
            if(dockTimer > 5)
            {
                dockTimer = 0;
                docking = false;
                UnLockDocking(true);
                return;
            }


            rigid.velocity = Vector3.zero;
            rigid.angularVelocity = Vector3.zero;

            targetPos = currentDockingPorts[0].targetDockingPort.transform.position + currentDockingPorts[0].targetDockingPort.transform.right * 1.5f;
            targetPos += currentDockingPorts[0].targetDockingPort.transform.forward * currentDockingPorts[0].distance;

            Vector3 localPos = currentDockingPorts[0].transform.position - rigid.transform.position;

            targetPos -= localPos;

            targetPos += currentDockingPorts[0].targetDockingPort.transform.right * 1.5f;

            targetPos.y = 0;

            rigid.transform.position = Vector3.MoveTowards(rigid.transform.position, targetPos, Time.deltaTime * dockingSpeed);

            // Direction from the own port to the point 3 units right of the target port, turned by
            // the port's negative local yaw so the hull brings that port, not the bow, to face it;
            // only yaw is kept.
            Vector3 targetDir = ((currentDockingPorts[0].targetDockingPort.transform.position + currentDockingPorts[0].targetDockingPort.transform.right * 1.5f + currentDockingPorts[0].targetDockingPort.transform.right * 1.5f) - (rigid.transform.position + localPos)).normalized;
            targetDir = Quaternion.Euler(0, -currentDockingPorts[0].transform.localEulerAngles.y, 0) * targetDir;

            Vector3 dir = Quaternion.LookRotation(targetDir).eulerAngles;
            dir.x = 0;
            dir.z = 0;

            Quaternion targetRotation = Quaternion.Euler(dir);

            rigid.transform.rotation = Quaternion.RotateTowards(rigid.transform.rotation, targetRotation, Time.deltaTime * dockingRotSpeed);

            // Unity's == on Vector3 and Quaternion allows tiny errors and MoveTowards and
            // RotateTowards land on the target, so this holds once both finish; the pose is then
            // saved to PlayerData as the checkpoint.
            if (rigid.transform.position == targetPos && rigid.transform.rotation == targetRotation)
            {
                docking = false;
                LockDocking();
                PlayerData.shipCheckpoint = physicsShip.transform.position;
                PlayerData.shipCheckpointRot = physicsShip.transform.eulerAngles.y;
            }

        }
    }
    public ShipBasic.Stats stats;

    /// <summary>
    /// fullStats adds mass, the count of tiles with roomNumber above 0, shipClass from that count,
    /// summed device cost, and power and fuel from the fields; engine figures are recomputed either
    /// way. Thrusts are summed, top speeds keep the highest and reverseTopSpeed the lowest, and
    /// cruiseModeSpeedMin is 90% of the last engine's topSpeed.
    /// </summary>
    public ShipBasic.Stats GetStats(bool fullStats)
    {
        stats.topSpeed = 0;

        stats.Reset(fullStats);

        if (fullStats)
        {
            stats.mass = shipGrid.GetShipMass();
            for (int i = 0; i < shipGrid.tiles.GetLongLength(0); i++)
            {
                for (int a = 0; a < shipGrid.tiles.GetLongLength(1); a++)
                {
                    if (shipGrid.tiles[i, a].roomNumber > 0)
                    {
                        stats.tiles++;
                    }
                }
            }

            shipClass = GameData.shipClasses.GetShipClass(stats.tiles);
        }

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            if (fullStats)
            {
                for (int a = 0; a < shipGrid.rooms[i].roomShipObjects.Count; a++)
                {
                    for (int b = 0; b < shipGrid.rooms[i].roomShipObjects[a].shipObjects.Count; b++)
                    {
                        device = shipGrid.rooms[i].roomShipObjects[a].shipObjects[b] as ShipObjectPlaceable;
                        stats.cost += device.cost;
                    }
                }

                device = null;

                stats.power = power;
                stats.usedPower = usedPower;
                stats.fuel = fuel;
                stats.usedFuel = usedFuel;
            }

            if (shipGrid.rooms[i].TypeOfShipObjectExists(Room.shipObjectType.Engines) == true)
            {
                for (int a = 0; a < shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Engines).Count; a++)
                {
                    engine = shipGrid.rooms[i].GetFromShipObjects(Room.shipObjectType.Engines)[a] as EngineObject;
                    stats.reverseThrust += Mathf.Abs((int)engine.backwardThrustPower);
                    stats.mainThrust += (int)engine.forwardThrustPower;
                    stats.sideThrust += (int)engine.sideThrustPower;
                    stats.torqueThrust += (int)engine.TorquePower;

                    stats.cruiseModeSpeedMin = (int)((engine.topSpeed / 100) * 90);

                    if ((int)engine.TopSpeed > stats.topSpeed) stats.topSpeed = (int)engine.TopSpeed;
                    if ((int)engine.topReverse < stats.reverseTopSpeed) stats.reverseTopSpeed = (int)engine.topReverse;
                    if ((int)engine.topSide > stats.sideTopSpeed) stats.sideTopSpeed = (int)engine.topSide;
                    if((int)engine.topCruise > stats.topCruiseSpeed) stats.topCruiseSpeed = (int)engine.topCruise;
                }

                engine = null;
            }


        }

        return stats;
    }

    /// <summary>
    /// Rooms and input update before MoveShip reads the inputs, docking alignment runs after
    /// movement, and the grid transform copies the physics body's position and yaw last, after
    /// ShipDocking has set its pose.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if(CameraController.camPoint != null)
        {
            playerPos = CameraController.camPoint.transform.position;
            // Visible means within cullRange of the camera point.
            OnCullChange(Vector3.Distance(playerPos, this.transform.position) < cullRange);
        }

        // Drone ports destroyed elsewhere compare equal to null under Unity's rules and are
        // dropped here.
        dronePorts.RemoveAll(DronePort => DronePort == null);

        if (docked)
        {
            for (int i = 0; i < currentDockingPorts.Count; i++)
            {
                // Dock(0) while docked undocks, so a dead target ship releases this one.
                if (currentDockingPorts[i].targetShip != null && currentDockingPorts[i].targetShip.shipHealth.dead)
                {
                    Dock(0);
                }
            }
        }

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            shipGrid.rooms[i].UpdateParts();
        }
        if (input != null)
            input.Update();

        MoveShip();
        ShipDocking();

        UpdateWeaponGroups();

        showDrones = this.roofActive;

        transform.position = physicsShip.transform.position;
        transform.eulerAngles = new Vector3(0, physicsShip.transform.eulerAngles.y, 0);

        for (int i = 0; i < shipGrid.rooms.Count; i++)
        {
            // Broken rooms go dark, except on the player ship, where they keep 0.3 intensity.
            if (!shipGrid.rooms[i].roomHealth.broken)
            {
                shipGrid.rooms[i].roomObject.light.intensity = 1;
            }
            else
            {
                if (shipHealth.isPlayerShip)
                {
                    shipGrid.rooms[i].roomObject.light.intensity = 0.3f;
                }
                else
                {
                    shipGrid.rooms[i].roomObject.light.intensity = 0;
                }
            }
        }

        // Fuel drains while turbo is toggled and always recharges: with recharge 10 and depletion
        // 40 the net is −30 per second, so a full tank lasts about 3.3 s before a Normal boost is
        // cut.
        if (turboToggle)
        {
            turboFuel -= turboFuelDepletion * Time.deltaTime;
            if(turboFuel <= 0)
            {
                if(boostType == EngineObject.BoostType.Normal)
                    SetEnginesTurbo(0);
            }
        }
        turboFuel += turboFuelRecharge * Time.deltaTime;
        turboFuel = Mathf.Clamp(turboFuel, 0, 100);
    }

    /// <summary>
    /// Scratch references reused by GetStats and nulled after each loop.
    /// </summary>
    ShipObjectPlaceable device; FuelDevice fuelDevice;
    EngineObject engine;
    bool visible = true;
    Vector3 playerPos;
    Vector3 offset = Vector3.zero;

    /// <summary>
    /// Distance from the camera point within which room objects stay shown.
    /// </summary>
    public int cullRange;

    public bool Visible
    {
        get { return visible; }
    }

    /// <summary>
    /// Turns every room's parent object on or off.
    /// </summary>
    public void OnCullChange(bool isVisible)
    {
        if (isVisible != visible) // only act on changes
        {
            visible = isVisible;

            for (int i = 0; i < shipGrid.rooms.Count; i++)
            {
                shipGrid.rooms[i].roomObject.parent.SetActive(isVisible);
            }
        }
    }
}
