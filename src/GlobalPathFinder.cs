/*
 * Plans a route across sectors and then inside each sector. A star-map search gives the sequence
 * of sectors, which is stored in completePath with the current sector first. Each entry then gets
 * its own in-sector search, run as an MEC coroutine on a per-sector pathfinder that is created
 * once and reused. That pathfinder's running flag is the shared state that keeps one search per
 * sector at a time. The update methods only refresh the first entry, and only after GetPath or
 * ResetPath has filled completePath. A separate NavMeshAgent branch plots walking corners into
 * localPath while the player is in a station.
 */
using System.Collections.Generic;
using UnityEngine;
using MEC;

public class GlobalPathFinder
{
    /// <summary>
    /// Set by GetPath and nulled by Clear; ResetPath does nothing but empty the route while it is
    /// null.
    /// </summary>
    Destination currentDestination;
    public Destination CurrentDestination
    {
        get
        {
            return currentDestination;
        }
    }
    /// <summary>
    /// One leg of the route: a sector and the waypoints found inside it, replaced by the
    /// pathfinder's result when that leg's search finishes.
    /// </summary>
    public class Path
    {
        public int sector;
        public List<LocalSystemPathfinderCoroutine.Waypoint> waypoints = new List<LocalSystemPathfinderCoroutine.Waypoint>();
    }

    /// <summary>
    /// Corners of the NavMeshAgent path inside a station; null when no station walk is active.
    /// </summary>
    public Vector3[] localPath;
    /// <summary>
    /// Target last sent to the agent, compared on each call to notice a moved target.
    /// </summary>
    Vector3 lastDest;

    StarMapPathFinder quadrantPathfinder = new StarMapPathFinder();
    /// <summary>
    /// One pathfinder per sector ID, made lazily in UpdateSectorPath and kept across routes; its
    /// running flag stops overlapping searches in that sector.
    /// </summary>
    Dictionary<int, LocalSystemPathfinderCoroutine> sectorPathFinder = new Dictionary<int, LocalSystemPathfinderCoroutine>();
    public List<Path> completePath = new List<Path>();

    /// <summary>
    /// Rebuilds the route from currentSector to the stored destination without replacing that
    /// destination; with no destination it only empties the route.
    /// </summary>
    public void ResetPath(int currentSector, MonoBehaviour parentObject)
    {
        completePath.Clear();

        foreach (KeyValuePair<int, LocalSystemPathfinderCoroutine> kp in sectorPathFinder)
        {
            // Clearing the flags lets the searches started below run at once instead of waiting on
            // older ones.
            kp.Value.running = false;
        }

        if (currentDestination != null)
        {
            // The entries become the current sector followed by every sector in the returned list,
            // in order.
            List<int> quadrantPath = quadrantPathfinder.FindPath(currentSector, currentDestination.destinationSector);
            Path p = new Path();
            p.sector = currentSector;
            completePath.Add(p);

            for (int i = 0; i < quadrantPath.Count; i++)
            {
                p = new Path();
                p.sector = quadrantPath[i];
                completePath.Add(p);
            }

            // Every leg is searched at high priority, so a leg whose sector pathfinder is busy
            // waits rather than being skipped.
            for (int index = 0; index < completePath.Count; index++)
            {
                UpdateSectorPath(parentObject, index, true);
            }
        }
    }

    /// <summary>
    /// Starts a new route by dropping the old one, storing the destination and searching every leg;
    /// the destination must not be null because its sector is read directly.
    /// </summary>
    public void GetPath(Destination currentDestination, int currentSector, MonoBehaviour parentObject)
    {
        Clear();

        this.currentDestination = currentDestination;

        List<int> quadrantPath = quadrantPathfinder.FindPath(currentSector, currentDestination.destinationSector);
        Path p = new Path();
        p.sector = currentSector;
        completePath.Add(p);

        for (int i = 0; i < quadrantPath.Count; i++)
        {
            p = new Path();
            p.sector = quadrantPath[i];
            completePath.Add(p);
        }

        for (int index = 0; index < completePath.Count; index++)
        {
            UpdateSectorPath(parentObject, index, true);
        }
    }

    /// <summary>
    /// Forgets the route and destination and frees every sector pathfinder for new searches.
    /// </summary>
    public void Clear()
    {
        currentDestination = null;
        completePath.Clear();

        foreach (KeyValuePair<int, LocalSystemPathfinderCoroutine> kp in sectorPathFinder)
        {
            kp.Value.running = false;
        }
    }

    /// <summary>
    /// Chooses the start and end of one leg from its neighbouring legs and launches that leg's
    /// search; legs are joined through the gates that lead to the next and previous sectors.
    /// </summary>
    void UpdateSectorPath(MonoBehaviour parentObject, int index, bool highPrio)
    {
        if (!sectorPathFinder.ContainsKey(completePath[index].sector))
        {
            // The pathfinder is built from the sector's AllPathfinder scene objects and kept for
            // later routes through the same sector.
            sectorPathFinder.Add(completePath[index].sector, new LocalSystemPathfinderCoroutine(GameData.universeData.sectors[completePath[index].sector].GetSceneObject(SceneObject.Types.AllPathfinder)));
        }


        // Both stay at the origin if no gate of this sector leads to the neighbouring sector.
        Vector3 forward = Vector3.zero;
        Vector3 backward = Vector3.zero;


        for (int z = 0; z < GameData.universeData.sectors[completePath[index].sector].Gates.Count; z++)
        {
            // The gate leading on to the next leg's sector becomes this leg's end; if several
            // match, the last one wins.
            if (index + 1 < completePath.Count && GameData.universeData.sectors[completePath[index].sector].Gates[z].destinationStarId == completePath[index + 1].sector)
            {
                forward = GameData.universeData.sectors[completePath[index].sector].Gates[z].position;
            }

            if (index - 1 >= 0 && GameData.universeData.sectors[completePath[index].sector].Gates[z].destinationStarId == completePath[index - 1].sector)
            {
                backward = GameData.universeData.sectors[completePath[index].sector].Gates[z].position;

                // The arrival point is pushed 290 units sideways, perpendicular on the horizontal
                // plane to the direction from the sector origin to the gate. For example, a gate
                // at (100,0,0) gives the direction (1,0,0). Rotated 90° about Y this becomes
                // (0,0,-1), so the start becomes (100,0,290).
                Vector3 forwardDir = backward.normalized;
                backward -= 290 * (Quaternion.Euler(0, 90, 0) * forwardDir);
            }
        }

        // A single-leg route goes from the parent object's position straight to the destination.
        if (index == 0 && completePath.Count == 1)
        {
            // For a station target the station's position replaces the stored point; the last
            // station with a matching ID wins, and with no match the search aims at the origin.
            if (currentDestination.inStation)
            {
                Vector3 stationPosition = Vector3.zero;
                List<SceneObjectData> objs = GameData.universeData.sectors[completePath[index].sector].GetSceneObject(SceneObject.Types.Stations);
                for (int i = 0; i < objs.Count; i++)
                {
                    if (currentDestination.stationID == objs[i].persistentID)
                    {
                        stationPosition = objs[i].position;
                    }
                }
                Timing.RunCoroutine(FindSectorPath(completePath[index].sector, parentObject.transform.position, stationPosition, index, parentObject, highPrio));
            }
            else
            {
                Timing.RunCoroutine(FindSectorPath(completePath[index].sector, parentObject.transform.position, currentDestination.destination, index, parentObject, highPrio));
            }

        }
        else if (index == 0 && completePath.Count > 1)
        {
            // First of several legs: from the parent object to the gate toward the next sector.
            Timing.RunCoroutine(FindSectorPath(completePath[index].sector, parentObject.transform.position, forward, index, parentObject, highPrio));
        }
        else if (index == completePath.Count - 1)
        {
            // Last leg: from the offset arrival point to the station or the stored point.
            if (currentDestination.inStation)
            {
                Vector3 stationPosition = Vector3.zero;
                List<SceneObjectData> objs = GameData.universeData.sectors[completePath[index].sector].GetSceneObject(SceneObject.Types.Stations);
                for (int i = 0; i < objs.Count; i++)
                {
                    if (currentDestination.stationID == objs[i].persistentID)
                    {
                        stationPosition = objs[i].position;
                    }
                }
                Timing.RunCoroutine(FindSectorPath(completePath[index].sector, backward, stationPosition, index, parentObject, highPrio));
            }
            else
            {
                Timing.RunCoroutine(FindSectorPath(completePath[index].sector, backward, currentDestination.destination, index, parentObject, highPrio));
            }
        }
        else
        {
            // Middle legs run from the arrival point to the exit gate.
            Timing.RunCoroutine(FindSectorPath(completePath[index].sector, backward, forward, index, parentObject, highPrio));
        }
    }

    /// <summary>
    /// Refreshes only the first leg at low priority, so a call while that sector is still searching
    /// is skipped; nothing runs while the player is in a station or before a route exists.
    /// </summary>
    public void UpdateCurrentSectorPath(MonoBehaviour parentObject)
    {
        if (PlayerData.currentStation == null && completePath.Count > 0 && sectorPathFinder.ContainsKey(completePath[0].sector) && !sectorPathFinder[completePath[0].sector].running)
        {
            UpdateSectorPath(parentObject, 0, false);
        }
    }

    /// <summary>
    /// Seconds since the agent was last given a target. Starting at 1, above the 0.2 threshold,
    /// makes the first call request a path at once.
    /// </summary>
    float timer = 1;

    /// <summary>
    /// Per-frame walking guidance. Outside a station it acts like the one-argument overload; inside
    /// a station it drives the agent toward the destination's point in this station, or toward the
    /// ship's docking port, and copies the corners into localPath. Passing disable resets the
    /// state, so the next use requests a path at once.
    /// </summary>
    public void UpdateCurrentSectorPath(MonoBehaviour parentObject, UnityEngine.AI.NavMeshAgent agent, bool disable)
    {
        if (disable)
        {
            timer = 1;
            localPath = null;
            lastDest = Vector3.zero;
            return;
        }
        if (PlayerData.currentStation == null)
        {
            if (completePath.Count > 0 && sectorPathFinder.ContainsKey(completePath[0].sector) && !sectorPathFinder[completePath[0].sector].running)
            {
                UpdateSectorPath(parentObject, 0, false);
            }
        }
        else
        {
            // In this case the stored destination is an offset added to the station's position.
            if (currentDestination != null && currentDestination.hasDestination && currentDestination.inStation && currentDestination.stationID == PlayerData.currentStation.persistentID)
            {
                timer += Time.deltaTime;
                // A request is sent when the target moves, or otherwise once timer passes 0.2 s.
                if (lastDest != currentDestination.destination + PlayerData.currentStation.position || timer > 0.2f)
                {
                    // The agent is warped onto the character so each path starts where the
                    // character stands; with updatePosition and updateRotation off, the agent only
                    // plans.
                    if (!agent.pathPending)
                    {
                        timer = 0;
                        agent.Warp(PlayerData.player.character.transform.position);
                        agent.destination = currentDestination.destination + PlayerData.currentStation.position;
                        agent.isStopped = false;
                        agent.updatePosition = false;
                        agent.updateRotation = false;
                        lastDest = currentDestination.destination + PlayerData.currentStation.position;
                        // Returns before reading corners, so localPath keeps the previous corners
                        // until a later call.
                        return;
                    }
                }

                if (!agent.pathPending)
                {
                    localPath = agent.path.corners;
                }
            }
            else
            {
                // Otherwise the target is the ship, which needs a first docking port that has a
                // target port.
                if (PlayerData.player.ownedShip != null && currentDestination != null && currentDestination.hasDestination && PlayerData.player.ownedShip.currentDockingPorts.Count > 0 && PlayerData.player.ownedShip.currentDockingPorts[0] != null && PlayerData.player.ownedShip.currentDockingPorts[0].targetDockingPort != null)
                {
                    // Any destination other than this station takes this branch.
                    if (!currentDestination.inStation || (currentDestination.inStation && currentDestination.stationID != PlayerData.currentStation.persistentID))
                    {
                        timer += Time.deltaTime;
                        // The target stands 1.5 units to the port's right and 1.5 units in front
                        // of it.
                        Vector3 pos = PlayerData.player.ownedShip.currentDockingPorts[0].targetDockingPort.gameObject.transform.position + PlayerData.player.ownedShip.currentDockingPorts[0].targetDockingPort.gameObject.transform.right * 1.5f + PlayerData.player.ownedShip.currentDockingPorts[0].targetDockingPort.gameObject.transform.forward * 1.5f;
                        if (lastDest != pos || timer > 0.2f)
                        {
                            if (!agent.pathPending)
                            {
                                timer = 0;
                                agent.Warp(PlayerData.player.character.transform.position);
                                agent.destination = pos;
                                agent.isStopped = false;
                                agent.updatePosition = false;
                                agent.updateRotation = false;
                                lastDest = pos;
                                return;
                            }
                        }


                        if (!agent.pathPending)
                        {
                            localPath = agent.path.corners;                            
                        }
                        return;
                    }
                }
                // With no usable target, the state is reset and the agent is stopped at the
                // character's position.
                timer = 1;
                localPath = null;
                lastDest = Vector3.zero;
                agent.Warp(PlayerData.player.character.transform.position);
                agent.isStopped = true;
            }
        }
    }

    /// <summary>
    /// Runs one leg's search on its sector's pathfinder; the sector at pathIndex is checked when
    /// the search starts and again when it ends, and the result is dropped if it changed.
    /// </summary>
    IEnumerator<float> FindSectorPath(int sector, Vector3 start, Vector3 end, int pathIndex, MonoBehaviour parentObject, bool highPrio)
    {
        //if local system is already computing
        if (sectorPathFinder[completePath[pathIndex].sector].running)
        {
            if (highPrio) //wait more
            {
                // Count is checked first because the route may be cleared or shortened while this
                // waits.
                while (pathIndex < completePath.Count && sectorPathFinder[completePath[pathIndex].sector].running)
                {
                    yield return 0f;
                }
            }
            else
            {
                // Low-priority refreshes give up rather than queue behind a running search.
                yield break;
            }
        }

        // A new destination can rebuild the path list while this waits; a search for a sector
        // that no longer stands at this index is dropped.
        if (pathIndex < completePath.Count && completePath[pathIndex].sector == sector)
        {
            sectorPathFinder[completePath[pathIndex].sector].running = true;
            // Waits until the pathfinder's FindPath coroutine finishes, then reads its
            // calculatedWaypoints.
            yield return Timing.WaitUntilDone(Timing.RunCoroutine(sectorPathFinder[sector].FindPath(start, end)));

            // The path list can shrink or be rebuilt during the search, so the index and its sector
            // are checked again before writing.
            if (pathIndex < completePath.Count && sectorPathFinder.ContainsKey(sector) && completePath[pathIndex].sector == sector)
            {
                completePath[pathIndex].waypoints = sectorPathFinder[sector].calculatedWaypoints;
                sectorPathFinder[completePath[pathIndex].sector].running = false;

                // With at least three waypoints, the direction from the first to the second is
                // compared with the parent object's facing; the second waypoint's position is
                // resolved toward the third. If that direction points behind, the second waypoint
                // is dropped. For example, with the object facing +Z and the second waypoint
                // toward -Z, the route goes straight to the third.
                if (completePath[pathIndex].waypoints.Count > 2)
                {
                    Vector3 next = (completePath[pathIndex].waypoints[1].GetPosition(completePath[pathIndex].waypoints[2].position) - completePath[pathIndex].waypoints[0].position).normalized;
                    if (Vector3.Dot(next, parentObject.transform.forward) < 0)
                    {
                        completePath[pathIndex].waypoints.RemoveAt(1);
                    }
                }
            }
        }
    }
}
