/*
 * Simulates an AI fleet that travels between star systems and within a system, switching between
 * an abstract position moved by math and real pooled ships once the player is near.
 * MoveToDestination is the per-tick driver: it plans a star-to-star path, walks the fleet to the
 * gate toward the next star, waits out a warp delay, then places it beside the matching gate on
 * the far side. MoveShips handles movement inside one system along a waypoint list. Within
 * spawnDist of the player in the same sector it spawns ships through the SpawnFleet coroutine;
 * otherwise it pools them and advances currentPosition itself. shipStats, fleetShipsData and ships
 * are parallel lists indexed together, so every add or remove must keep them aligned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Xml.Serialization;

[System.Serializable]
public class Fleet
{
    /// <summary>
    /// Per-ship steering data that MoveShips fills each tick and hands to the ship's InputAI
    /// through its fleetData field.
    /// </summary>
    [System.Serializable]
    public class FleetShipData
    {
        public Vector3 destination;
        public SceneObject.Types type;
        public float distanceToDestination = 0;
        /// <summary>
        /// MoveShips treats the fleet as already arrived once every entry has this set;
        /// MoveToDestination clears it on all entries after each warp.
        /// </summary>
        public bool warping = false;
        public Ship followShip = null;
        /// <summary>
        /// Kept out of serialization because the owning fleet already holds this entry in its list;
        /// it is set only by the constructor.
        /// </summary>
        [NonSerialized]
        public Fleet fleet;

        public FleetShipData(Fleet fleet)
        {
            this.fleet = fleet;
        }
    }
    public enum FleetState { Idle, Warping, Moving, InCombat, Docked }
    protected bool despawnOnWarp = false;
    /// <summary>
    /// When set, non-gate spawns in SpawnFleet go to random clear points around the spawn position
    /// instead of one shared point.
    /// </summary>
    protected bool randomSpawn = false;

    protected StarMapPathFinder pathfinder = new StarMapPathFinder();
    /// <summary>
    /// One local lane pathfinder per star ID, built by MoveShips the first time a transport-lane
    /// fleet moves in that star.
    /// </summary>
    protected Dictionary<int, LocalSystemPathfinder> localPathFinder = new Dictionary<int, LocalSystemPathfinder>();

    public Color debugCol = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f));
    public string name;
    public FleetState currentState;
    [SerializeField]
    public FactionInstance faction;
    public int fleetSize;
    /// <summary>
    /// Set to the stats count only when a SpawnFleet run finishes without aborting.
    /// </summary>
    public int shipCount;
    public int currentStar;
    public int starDestination;
    /// <summary>
    /// Stars still to visit, next star first; each warp consumes path[0].
    /// </summary>
    public List<int> path = new List<int>();
    public List<ShipPool.AIshipStats> shipStats = new List<ShipPool.AIshipStats>();
    public List<FleetShipData> fleetShipsData = new List<FleetShipData>();
    public List<Ship> ships = new List<Ship>();
    /// <summary>
    /// Distance from the player's character within which the fleet exists as real ships rather than
    /// only as currentPosition.
    /// </summary>
    public int spawnDist;
    /// <summary>
    /// Seconds spent waiting at the gate; while above zero, MoveShips reports arrival at once so
    /// the wait keeps counting.
    /// </summary>
    public float warpTime;
    public List<LocalSystemPathfinder.Waypoint> localPath = new List<LocalSystemPathfinder.Waypoint>();
    /// <summary>
    /// Passed to the ship pool when loading the pool scene for this fleet's stats.
    /// </summary>
    Dictionary<string, int> amountOfShipTypes = new Dictionary<string, int>();
    public float distanceToNextTarget;
    public bool respawnNearTarget;
    public bool followTarget;
    public bool useTransportLanes = false;
    /// <summary>
    /// Zero means the gate for the current hop is not resolved yet; MoveToDestination looks it up
    /// and resets it to zero after each warp.
    /// </summary>
    public Vector3 nextGatePos = Vector3.zero;
    public Vector3 otherSytemGatePos = Vector3.zero;
    /// <summary>
    /// FleetManager removes the fleet from its list on its next update once this is set.
    /// </summary>
    public bool destroy;
    /// <summary>
    /// True while SpawnFleet runs; MoveShips, a second spawn and DespawnFleet all do nothing while
    /// it is set.
    /// </summary>
    public bool shipsLoading;
    public bool destinationReached = false;
    public SceneObjectData targetSceneObject;
    /// <summary>
    /// Abstract fleet position; while ships exist, MoveShips copies it from the first ship.
    /// </summary>
    public Vector3 currentPosition;
    public Vector3 destination;

    public Fleet()
    {
    }

    /// <summary>
    /// Drops ships that Unity has destroyed, which compare equal to null, then marks the fleet Idle
    /// when every stats entry has a live ship, including when both lists are empty.
    /// </summary>
    public virtual void UpdateFleet()
    {
        ships.RemoveAll(item => item == null);

        if (ships.Count == shipStats.Count)
        {
            currentState = FleetState.Idle;
        }
    }

    /// <summary>
    /// lastPosDist is how far currentPosition moved since the previous MoveShips call and scales
    /// the waypoint-reached thresholds; spawnDir is the exit-gate direction used to orient ships
    /// spawned at a gate.
    /// </summary>
    float lastPosDist;
    Vector3 spawnDir;
    Vector3 dir;
    Vector3 lastPos;

    public void MoveToDestination()
    {
        // A fleet in combat makes no travel progress this tick.
        if (currentState == FleetState.InCombat)
            return;

        if (followTarget)
        {
            if (respawnNearTarget)
            {
                // A follower over 3300 units from its target jumps to 1500 units short of it on
                // its own side. E.g. fleet at x=0, destination x=5000: dir is (-1,0,0), so both
                // become x=3500.
                if (distanceToNextTarget > 3300)
                {
                    Vector3 dir = (currentPosition - destination).normalized;

                    destination = destination + (dir) * 1500;

                    currentPosition = destination;
                }
            }
            // When the fleet's faction isn't hostile to the player, a following fleet's ships are
            // switched to the player's faction.
            if (faction.GetFactionStatusCompared(PlayerData.faction, null) != Faction.Status.Hostile)
            {
                for (int i = 0; i < ships.Count; i++)
                {
                    if (ships[i].faction != PlayerData.faction)
                    {
                        ships[i].faction = PlayerData.faction;
                    }
                }
            }
            // Outside a warp, the target is 200 units ahead and to the right of the player's ship
            // in the player's sector; the local path is dropped so it is rebuilt toward that
            // point.
            if (WarpSequence.inWarp == false)
            {
                starDestination = PlayerData.SectorID;
                destination = PlayerData.player.ownedShip.transform.position + (PlayerData.player.ownedShip.transform.forward + PlayerData.player.ownedShip.transform.right).normalized * 200f;
                destinationReached = false;
                localPath.Clear();
            }
            else
            {
                if (path.Count > 0)
                {
                    // During the player's warp, a plan whose next star differs from the warp
                    // destination is discarded so the next tick plans toward that star.
                    if (path[0] != WarpSequence.destination)
                    {
                        path.Clear();
                        starDestination = WarpSequence.destination;
                    }
                }
            }
        }
        else
        {
            // Not following: ships still carrying the player's faction are given back the fleet's
            // own faction.
            if (faction.GetFactionStatusCompared(PlayerData.faction, null) != Faction.Status.Hostile)
            {
                for (int i = 0; i < ships.Count; i++)
                {
                    if (ships[i].faction == PlayerData.faction)
                    {
                        ships[i].faction = faction;
                    }
                }
            }
        }

        if (path.Count == 0)
        {
            // A star path is planned and the tick ends; travel starts on the next call.
            if (currentStar != starDestination)
            {
                path = pathfinder.FindPath(currentStar, starDestination);
                return;
            }

            // Same star: move to the local destination and go Idle on arrival.
            if (MoveShips(destination))
            {
                currentState = FleetState.Idle;
            }
        }
        else
        {
            // Finds the gate in the current sector leading to path[0]; of its lane's two gates,
            // the one whose destination is the current star sits in the next system and is the
            // arrival point.
            if (nextGatePos == Vector3.zero)
            {
                for (int i = 0; i < GameData.universeData.sectors[currentStar].Gates.Count; i++)
                {
                    if (GameData.universeData.sectors[currentStar].Gates[i].destinationStarId == path[0])
                    {
                        nextGatePos = GameData.universeData.sectors[currentStar].Gates[i].position;

                        if (GameData.universeData.GetGatesFromLaneID(GameData.universeData.sectors[currentStar].Gates[i].laneId).gate1.destinationStarId == currentStar)
                            otherSytemGatePos = GameData.universeData.GetGatesFromLaneID(GameData.universeData.sectors[currentStar].Gates[i].laneId).gate1.position;
                        else
                            otherSytemGatePos = GameData.universeData.GetGatesFromLaneID(GameData.universeData.sectors[currentStar].Gates[i].laneId).gate2.position;

                        // Direction of the arrival gate from the system origin, also used later to
                        // orient ships spawned there.
                        spawnDir = otherSytemGatePos.normalized;

                        // Arrival is shifted 290 units sideways from the gate. E.g. gate at
                        // (1000,0,0): spawnDir (1,0,0) rotated 90 degrees about the vertical axis
                        // is (0,0,-1), giving arrival at (1000,0,290).
                        otherSytemGatePos = otherSytemGatePos - (Quaternion.Euler(0, 90, 0) * spawnDir) * 290;
                    }
                }
            }

            // Once at the gate, the fleet counts warpTime up to warpOffsetTime, 12 seconds or 1
            // when following, before jumping.
            if (MoveShips(nextGatePos))
            {
                currentState = FleetState.Warping;

                warpTime += Time.deltaTime;

                float warpOffsetTime = 12;

                if (followTarget)
                    warpOffsetTime = 1;

                if (warpTime > warpOffsetTime)
                {
                    // The jump: advance to the next star and clear the local path and gate so the
                    // next tick resolves the following hop from the arrival point.
                    currentStar = path[0];
                    path.RemoveAt(0);
                    warpTime = 0.0f;
                    localPath.Clear();
                    currentPosition = otherSytemGatePos;
                    nextGatePos = Vector3.zero;

                    GameEvents.InvokeGameEvent(GameEvents.EventType.OnFleetWarp);

                    for (int i = 0; i < fleetShipsData.Count; i++)
                    {
                        fleetShipsData[i].warping = false;
                    }
                    // Arriving near the player in the player's sector with no live ships spawns
                    // them at the gate and sets the fleet Idle.
                    if (currentStar == PlayerData.SectorID)
                    {
                        if (WarpSequence.inWarp == false && (Vector3.Distance(currentPosition, PlayerData.player.character.transform.position) < spawnDist) && !shipsLoading && ships.Count == 0)
                        {
                            ShipPool.instance.StartCoroutine(SpawnFleet(currentPosition, true));
                            currentState = FleetState.Idle;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// returns true when it's reached it's destination
    /// </summary>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool MoveShips(Vector3 target)
    {
        // No movement while ships are being spawned; this counts as not arrived.
        if (shipsLoading)
            return false;

        // madeIt stays true only if every steering entry has warping set, which includes an empty
        // list.
        bool madeIt = true;

        for (int i = 0; i < fleetShipsData.Count; i++)
        {
            if (fleetShipsData[i].warping == false)
            {
                if (madeIt)
                {
                    madeIt = false;
                }
            }
        }

        // A running gate wait (warpTime above zero) keeps the fleet counted as arrived until
        // MoveToDestination jumps.
        if (madeIt || warpTime > 0)
        {
            return true;
        }

        if (useTransportLanes)
        {
            if (!localPathFinder.ContainsKey(currentStar))
            {
                // The pathfinder is built from the sector's AllPathfinder scene object.
                localPathFinder.Add(currentStar, new LocalSystemPathfinder(GameData.universeData.sectors[currentStar].GetSceneObject(SceneObject.Types.AllPathfinder)));
            }
        }

        // Travel since the last call, measured before this call moves anything.
        lastPosDist = Vector3.Distance(lastPos, currentPosition);
        lastPos = currentPosition;
        if (useTransportLanes)
        {
            // Lane fleets plan only when the path is empty, the destination isn't marked reached
            // and the target is over 100 units away; a failed plan reports not arrived.
            if (!destinationReached)
                if (localPath.Count == 0)
                    if (Vector3.Distance(currentPosition, target) > 100)
                    {
                        if (localPathFinder[currentStar].FindPath(currentPosition, target, ref localPath))
                        {
                            // In the final sector, with the target object in it, the planned last
                            // waypoint is replaced by the object's dock lane from the current
                            // position; otherwise the target is appended as a plain waypoint.
                            if (targetSceneObject != null && starDestination == currentStar && targetSceneObject.starID == currentStar)
                            {
                                if (localPath.Count > 1)
                                    localPath.RemoveAt(localPath.Count - 1);
                                localPath.AddRange(targetSceneObject.GetDockLane(currentPosition));
                            }
                            else
                            {
                                localPath.Add(new LocalSystemPathfinder.Waypoint(target, SceneObject.Types.SceneObject));
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
        }
        else
        {
            // Without lanes the path is one straight waypoint, added beyond 500 units, or at any
            // distance when following.
            if (!followTarget)
                if (localPath.Count == 0)
                    if (Vector3.Distance(target, currentPosition) > 500)
                    {
                        localPath.Add(new LocalSystemPathfinder.Waypoint(target, SceneObject.Types.SceneObject));
                    }
            if (followTarget)
                if (localPath.Count == 0)
                {
                    localPath.Add(new LocalSystemPathfinder.Waypoint(target, SceneObject.Types.SceneObject));
                }
        }

        // Distance to the current waypoint; a waypoint's position may depend on the next one
        // through GetPosition. With three or more waypoints, the first is skipped once the second
        // is closer.
        if (localPath.Count != 0)
        {
            if (localPath.Count > 1)
            {
                distanceToNextTarget = Vector3.Distance(currentPosition, localPath[0].GetPosition(localPath[1].position));
                if (localPath.Count > 2)
                {
                    if (Vector3.Distance(currentPosition, localPath[1].GetPosition(localPath[2].position)) < distanceToNextTarget)
                    {
                        localPath.RemoveAt(0);
                    }
                }
            }
            else
            {
                distanceToNextTarget = Vector3.Distance(currentPosition, localPath[0].position);
                if (localPath.Count > 1)
                {
                    if (Vector3.Distance(currentPosition, localPath[1].position) < distanceToNextTarget)
                    {
                        localPath.RemoveAt(0);
                    }
                }
            }
        }
        else
        {
            // An empty path leaves no next target, so the distance is zero.
            distanceToNextTarget = 0;
        }


        // Same sector as the player, not warping and within spawnDist: the fleet is represented by
        // real ships.
        if (currentStar == PlayerData.SectorID && !WarpSequence.inWarp && Vector3.Distance(currentPosition, PlayerData.player.character.transform.position) < spawnDist)
        {
            currentState = FleetState.Moving;

            // A spawn starts only when no ships exist yet and none is loading.
            if (ships.Count != shipStats.Count && !shipsLoading && ships.Count == 0)
            {
                ShipPool.instance.StartCoroutine(SpawnFleet(currentPosition, false));
            }
            else if (ships.Count > 0)
            {
                // With no path or the destination reached, ships are told to hold at target and
                // the call reports not arrived, so the fleet keeps holding.
                if (localPath.Count == 0 || destinationReached)
                {
                    currentPosition = ships[0].transform.position;
                    for (int i = 0; i < ships.Count; i++)
                    {
                        fleetShipsData[i].distanceToDestination = 0;
                        fleetShipsData[i].destination = target;
                        fleetShipsData[i].type = SceneObject.Types.SceneObject;
                    }
                    return false;
                }

                for (int i = 0; i < ships.Count; i++)
                {
                    if (localPath.Count > 1)
                    {
                        // Acceleration is switched off when the following waypoint is not a
                        // transport lane; otherwise it is left as it was.
                        if (localPath[1].type != SceneObject.Types.TransportLane)
                        {
                            ships[i].physicsShip.accalerate = false;
                        }
                    }

                    ((InputAI)ships[i].input).fleetData = fleetShipsData[i];

                    if (followTarget)
                        fleetShipsData[i].followShip = PlayerData.player.ownedShip;
                    else
                        fleetShipsData[i].followShip = null;

                    if (i < fleetShipsData.Count)
                    {
                        if (localPath.Count > 1)
                        {
                            // Each ship gets the same waypoint target and distance; the type comes
                            // from the next waypoint when there is one.
                            fleetShipsData[i].destination = localPath[0].GetPosition(localPath[1].position);
                        }
                        else
                        {
                            fleetShipsData[i].destination = localPath[0].position;
                        }

                        fleetShipsData[i].distanceToDestination = distanceToNextTarget;

                        if (localPath.Count > 1)
                        {
                            fleetShipsData[i].type = localPath[1].type;
                        }
                        else
                        {
                            fleetShipsData[i].type = localPath[0].type;
                        }
                    }

                }

                // The abstract position follows the first ship so travel can resume from there if
                // the ships are pooled.
                currentPosition = ships[0].transform.position;
            }
        }
        else
        {
            // Away from the player: live ships return to the pool and currentPosition is moved
            // directly.
            if (ships.Count > 0)
            {
                SetInPool();
            }

            if (localPath.Count > 0)
            {
                // The waypoint is popped when closer than 1.2 times last tick's travel, clamped to
                // 20..1000. E.g. 800 units/s at 0.02 s per frame travels 16, and 19.2 clamps to
                // 20.
                if (distanceToNextTarget < Mathf.Clamp(lastPosDist * 1.2f, 20, 1000))
                {
                    localPath.RemoveAt(0);
                }
            }


            // there are no more paths. the destination has been reached.
            if (localPath.Count == 0)
            {
                // An empty path counts as arrival for both gate travel and local destinations.
                return true;
            }

            currentState = FleetState.Moving;

            if (localPath.Count > 1)
            {
                dir = localPath[0].GetPosition(localPath[1].position) - currentPosition;
            }
            else
            {
                dir = localPath[0].position - currentPosition;
            }

            // Speeds in units per second: plain objects 150, or 50 within 2000; lanes 800; trade
            // hubs 150, or 20 within 2000; other types don't move.
            switch (localPath[0].type)
            {
                case SceneObject.Types.SceneObject:
                    if (distanceToNextTarget > 2000)
                        currentPosition += dir.normalized * 150 * Time.deltaTime;
                    else
                        currentPosition += dir.normalized * 50 * Time.deltaTime;
                    break;
                case SceneObject.Types.TransportLane:
                    currentPosition += dir.normalized * 800 * Time.deltaTime;
                    break;
                case SceneObject.Types.TradeHub:
                    if (distanceToNextTarget > 2000)
                        currentPosition += dir.normalized * 150 * Time.deltaTime;
                    else
                        currentPosition += dir.normalized * 20 * Time.deltaTime;
                    break;
                default:
                    break;
            }
        }

        if (localPath.Count == 0)
        {
            return true;
        }

        //fleet has gotten near the target, then the path will update

        if (!followTarget)
        {
            // Both branches also pop a waypoint within twice last tick's travel, clamped to
            // 80..1000; a following fleet keeps its single waypoint instead.
            if (distanceToNextTarget < Mathf.Clamp(lastPosDist * 2, 80, 1000))
            {
                localPath.RemoveAt(0);
            }
        }

        return false;
    }

    /// <summary>
    /// Returns every ship to the pool; with allShips false nothing happens.
    /// </summary>
    public virtual void SetInPool(bool allShips = true)
    {
        if (allShips)
        {
            for (int i = ships.Count - 1; i >= 0; i--)
            {
                ShipPool.instance.SetInPool(ships[i].lvl, ships[i]);
                // Invokes the ship's despawn callback (Fleet.OnShipDespawn for ships set up by
                // OnShipComplete), which removes the ship from ships, so the loop runs from the
                // end.
                ships[i].shipHealth.onShipDespawn(ships[i]);
            }
        }
    }
    /// <summary>
    /// Adds shipSize steering entries and shipSize randomly claimed pool stats so the two lists
    /// stay the same length; no ships are created here.
    /// </summary>
    public virtual void GenerateShips(int diff, int shipSize, int factionID)
    {
        for (int i = 0; i < shipSize; i++)
        {
            fleetShipsData.Add(new FleetShipData(this));
        }

        for (int i = 0; i < shipSize; i++)
        {
            shipStats.Add(ShipPool.instance.ClaimRandomInPool(factionID, diff));
        }
    }

    /// <summary>
    /// Wires a pooled ship into the fleet: hooks the destroy and despawn callbacks, fills its
    /// containers, orients it and appends it. SpawnFleet calls this in shipStats order, so ships[i]
    /// lines up with shipStats[i].
    /// </summary>
    public virtual void OnShipComplete(Ship ship, bool isGate=false)
    {
        if (ship == null)
        {
            return;
        }
        ship.shipHealth.onShipDestroy = OnShipDestroyed;
        ship.shipHealth.onShipDespawn = OnShipDespawn;

        ship.FillContainers(true);
        if (spawnDir != Vector3.zero)
        {
            // Gate spawns face back toward the system origin, since spawnDir points from the
            // origin to the gate; SpawnFleet zeroes spawnDir for other spawns.
            ship.rigid.transform.rotation = Quaternion.LookRotation(-spawnDir);
        }
        else if(localPath.Count > 0)
        {
            Vector3 dir = (localPath[0].position - currentPosition).normalized;
            ship.rigid.transform.rotation = Quaternion.LookRotation(dir);
            ship.physicsShip.rigid.velocity = Vector3.zero;
            // A ship starting toward a lane waypoint is put straight into lane travel along it
            // unless it came from a gate or ignores lanes; otherwise lane travel is off with its
            // timer set to 10.
            if (localPath[0].type == SceneObject.Types.TransportLane && !isGate)
            {
                if (!ship.physicsShip.IgnoreTradeLanes)
                {
                    ship.physicsShip.inTransportLaneTimer = 0;
                    ship.physicsShip.inTransportLane = true;
                    ship.physicsShip.accalerate = true;
                    ship.physicsShip.steerDir = dir;
                }
            }
            else
            {
                ship.physicsShip.inTransportLane = false;
                ship.physicsShip.accalerate =false;
                ship.physicsShip.inTransportLaneTimer = 10;
            }
        }

        ships.Add(ship);
    }

    /// <summary>
    /// Removes the ship with its stats and steering entries at the same index; a ship not in the
    /// list removes nothing. When no stats remain, the fleet is flagged for removal and
    /// OnAllShipsDestroyed runs.
    /// </summary>
    public virtual void OnShipDestroyed(Ship ship)
    {
        for (int i = 0; i < ships.Count; i++)
        {
            if (ships[i] == ship)
            {
                shipStats.RemoveAt(i);
                fleetShipsData.RemoveAt(i);
                ships.RemoveAt(i);
                break;
            }
        }
        if (shipStats.Count == 0)
        {
            destroy = true;
            OnAllShipsDestroyed();
        }
    }

    /// <summary>
    /// Empty hook for subclasses, called once the last stats entry is removed.
    /// </summary>
    public virtual void OnAllShipsDestroyed()
    {

    }

    /// <summary>
    /// Unlike destruction, a despawn keeps shipStats and fleetShipsData so the fleet can spawn
    /// again; the callback is cleared first so the ship stops reporting here.
    /// </summary>
    public virtual void OnShipDespawn(Ship ship)
    {
        ship.shipHealth.onShipDespawn = null;

        for (int i = 0; i < ships.Count; i++)
        {
            if (ships[i] == ship)
            {
                ships.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Ends the fleet: forgets all stats and steering data, returns ships to the pool and flags the
    /// fleet for removal. Skipped while a spawn is loading.
    /// </summary>
    public virtual void DespawnFleet()
    {
        if (shipsLoading == true)
            return;

        shipStats.Clear();
        fleetShipsData.Clear();

        for (int i = 0; i < ships.Count; i++)
        {
            ShipPool.instance.SetInPool(ships[i].lvl, ships[i]);
        }

        ships.Clear();
        destroy = true;
    }

    public virtual void OnPlayerWarp()
    {
        DespawnFleet();
    }

    /// <summary>
    /// Coroutine run on the ShipPool instance: loads the pool scene for the stats, then takes one
    /// pooled ship per stats entry, at random clear points or at spawnPos once it is clear of
    /// layers 21 and 22. Any abort clears shipsLoading and keeps ships already spawned.
    /// </summary>
    public virtual IEnumerator SpawnFleet(Vector3 spawnPos, bool isGate)
    {
        // One counter shared by every wait in this spawn, so the 100-frame limit covers all ships
        // together.
        int count = 0;
        shipsLoading = true;

        if (shipStats.Count == 0 || shipStats == null || ShipPool.instance == null || shipStats[0] == null || WarpSequence.inWarp || SaveLoadGame.loading)
        {
            shipsLoading = false;

            yield break;
        }

        yield return ShipPool.instance.LoadShipPoolScene(amountOfShipTypes, shipStats);

        if (!isGate && randomSpawn)
        {
            // Zeroing spawnDir makes OnShipComplete orient ships along the local path instead of
            // the gate direction.
            spawnDir = Vector3.zero;
            Vector3 pos = Vector3.zero;

            for (int i = 0; i < shipStats.Count; i++)
            {
                yield return GenarateRandomPos(spawnPos, (value) => { pos = value; });

                Ship ship = ShipPool.instance.GetFromPool(shipStats[i].lvl, shipStats[i].name, pos, faction);


                if (ship == null)
                {
                    shipsLoading = false;
                    yield break;
                }

                OnShipComplete(ship);
            }
            shipsLoading = false;
        }
        else
        {
            if (!isGate)
            {
                spawnDir = Vector3.zero;
                for (int i = 0; i < shipStats.Count; i++)
                {
                    // Waits a frame at a time until no collider on layers 21 or 22 lies within 100
                    // units of spawnPos; warp, a save load or more than 100 waits abort the spawn.
                    while (Physics.CheckSphere(spawnPos, 100, 1 << 21 | 1 << 22))
                    {
                        Debug.DrawRay(spawnPos, Vector3.forward * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.forward * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, Vector3.right * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.right * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, Vector3.up * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.up * 100, Color.green, 0.2f);

                        count++;
                        if (count > 100 || WarpSequence.inWarp || SaveLoadGame.loading)
                        {
                            shipsLoading = false;
                            yield break;
                        }
                        yield return null;
                    }

                    Ship ship = ShipPool.instance.GetFromPool(shipStats[i].lvl, shipStats[i].name, spawnPos, faction);


                    if (ship == null)
                    {
                        shipsLoading = false;
                        yield break;
                    }

                    OnShipComplete(ship);
                }
            }
            else
            {
                // Gate spawns keep spawnDir so ships are oriented from the arrival gate.
                for (int i = 0; i < shipStats.Count; i++)
                {
                    while (Physics.CheckSphere(spawnPos, 100, 1 << 21 | 1 << 22))
                    {
                        Debug.DrawRay(spawnPos, Vector3.forward * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.forward * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, Vector3.right * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.right * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, Vector3.up * 100, Color.green, 0.2f);
                        Debug.DrawRay(spawnPos, -Vector3.up * 100, Color.green, 0.2f);

                        count++;

                        if (count > 100 || WarpSequence.inWarp || SaveLoadGame.loading)
                        {
                            shipsLoading = false;
                            yield break;
                        }

                        yield return null;
                    }
                    Ship ship = ShipPool.instance.GetFromPool(shipStats[i].lvl, shipStats[i].name, spawnPos, faction);

                    if (ship == null)
                    {
                        shipsLoading = false;
                        yield break;
                    }
                    OnShipComplete(ship);
                }
            }
        }

        shipCount = shipStats.Count;
        shipsLoading = false;
    }

    /// <summary>
    /// Picks an offset in a 1000 by 1000 square on the horizontal plane around spawnPos, retrying
    /// once per frame until a 100-unit sphere there is clear of layers 21 and 22. If it gives up
    /// after 100 retries, or on warp or load, result is never invoked and the caller's position
    /// keeps its previous value.
    /// </summary>
    public IEnumerator GenarateRandomPos(Vector3 spawnPos, Action<Vector3> result)
    {
        float fieldDensity = 500f;
        int count = 0;
        Vector3 pos = new Vector3(UnityEngine.Random.Range(-fieldDensity, fieldDensity), 0, UnityEngine.Random.Range(-fieldDensity, fieldDensity));

        while (Physics.CheckSphere(pos + spawnPos, 100, 1 << 21 | 1 << 22))
        {
            pos = new Vector3(UnityEngine.Random.Range(-fieldDensity, fieldDensity), 0, UnityEngine.Random.Range(-fieldDensity, fieldDensity));
            Debug.DrawRay(spawnPos, Vector3.forward * 100, Color.green, 2f);
            Debug.DrawRay(spawnPos, -Vector3.forward * 100, Color.green, 2f);
            Debug.DrawRay(spawnPos, Vector3.right * 100, Color.green, 2f);
            Debug.DrawRay(spawnPos, -Vector3.right * 100, Color.green, 2f);
            Debug.DrawRay(spawnPos, Vector3.up * 100, Color.green, 2f);
            Debug.DrawRay(spawnPos, -Vector3.up * 100, Color.green, 2f);

            count++;
            if (count > 100 || WarpSequence.inWarp || SaveLoadGame.loading)
            {
                shipsLoading = false;
                yield break;
            }
            yield return null;
        }

        result.Invoke(pos + spawnPos);

        yield break;
    }

}
