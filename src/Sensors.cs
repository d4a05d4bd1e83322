/*
 * Periodically scans the space around one ship and keeps that ship's list of targets and its list
 * of hazards. Update runs a hazard scan every scanDelay seconds and refreshes the positions of
 * targets in use. For the player ship it also counts hostile, neutral and friendly contacts into
 * PlayerData and drives the threat meter. The GetTargets coroutine, started in OnEnable, spreads
 * its work over many frames. It merges custom targets, then scene objects, then other ships into
 * ship.targets, reuses entries whose inUse flag is false, and at the end clears inUse on entries
 * that no longer match anything.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Sensors : MonoBehaviour
{
    /// <summary>
    /// These lists are shared by every Sensors instance. This class reads and prunes
    /// allThreatsInScene and allShipsInScene but never adds to them. allSceneObjects is refilled
    /// from GameData when it is empty or after a warp exit.
    /// </summary>
    public static List<Threat> allThreatsInScene = new List<Threat>();
    public static List<CharacterTarget> characters = new List<CharacterTarget>();
    public static List<ShipBasic> allShipsInScene = new List<ShipBasic>();
    public static List<SceneObjectData> allSceneObjects = new List<SceneObjectData>();
    public static List<IndicateObject> thingsToIndicate = new List<IndicateObject>();

    /// <summary>
    /// Radius for keeping scene objects and ships as targets in use. GetTargets compares it against
    /// the stored distances.
    /// </summary>
    public float range;
    public float hazardDetectionRange;
    [HideInInspector]
    public float timer;
    public bool scanDone;
    public float scanDelay = 1.0f;
    /// <summary>
    /// Targets for the player only, merged into ship.targets by GetTargets and matched to existing
    /// entries by persistentID. AddCustomtarget refuses duplicate IDs.
    /// </summary>
    public List<ShipTarget> customTargets = new List<ShipTarget>();
    public ShipBase ship;
    /// <summary>
    /// Called once per full GetTargets pass, after stale targets have been released.
    /// </summary>
    public UpdateUI updateUI;
    public delegate void UpdateUI();
    /// <summary>
    /// distance, newTarget and target are working values for the GetTargets coroutine, and each is
    /// set again before it is used in every loop.
    /// </summary>
    private float distance;
    private bool newTarget;
    private bool reuseTarget;
    private ShipTarget target;

    public void Start()
    {
        // Registers this sensor on its ship, so ship must be non-null by Start.
        ship.sensor = this;
        // A random starting phase means sensors created on the same frame run their hazard scans
        // on different frames.
        timer = Random.Range(0, scanDelay);
    }

    public void Update()
    {
        // The comparison is strict. With scanDelay 1, the scan fires on the first frame after the
        // timer passes 1 second, and then the timer restarts from 0.
        if (timer > scanDelay)
        {
            timer = 0;
            GetHazards();
        }
        else
        {
            timer += Time.deltaTime;
        }

        if (ship != null && ship.shipHealth != null)
        {
            if (ship.shipHealth.isPlayerShip)
            {
                // The counts are rebuilt from scratch every frame, using only the targets in use.
                PlayerData.currentEnemys = 0;
                PlayerData.currentNeutral = 0;
                PlayerData.currentFriendlys = 0;

                for (int i = 0; i < ship.targets.Count; i++)
                {
                    if (ship.targets[i].inUse)
                    {
						// Each of the three checks calls GetFactionStatusCompared again for the
						// same target.
						if (ship.faction.GetFactionStatusCompared (ship.targets [i].faction, ship.targets [i].ship) == Faction.Status.Hostile) {
							PlayerData.currentEnemys++;
						}

						if (ship.faction.GetFactionStatusCompared (ship.targets [i].faction, ship.targets [i].ship) == Faction.Status.Neutral) {
							PlayerData.currentNeutral++;
						}

						if (ship.faction.GetFactionStatusCompared (ship.targets [i].faction, ship.targets [i].ship) == Faction.Status.Friendly) {
							PlayerData.currentFriendlys++;
						}
                    }
                }

                // With no hostiles, the threat meter falls by 1 unit per second.
                if (PlayerData.currentEnemys == 0)
                {
                    PlayerData.currentThreat -= Time.deltaTime;
                }
                else
                {
                    // The meter grows per second by the number of enemies plus 0.51 per hazard,
                    // clamped to 1 to 4. For example, 2 enemies and 3 hazards give 2 + 1.53 =
                    // 3.53, and 5 enemies give 4. At this point currentHazerds still holds the
                    // previous frame's count, because it is refreshed below.
                    PlayerData.currentThreat += Time.deltaTime * Mathf.Clamp(PlayerData.currentEnemys + PlayerData.currentHazerds * 0.51f, 1, 4);
				}


				PlayerData.currentThreat = Mathf.Clamp(PlayerData.currentThreat, 0, 100);


                PlayerData.currentHazerds = ship.hazards.Count;
            }
        }

        if (ship != null && ship.shipHealth != null)
        {
            // This is an exact type check, so subclasses of Ship fail it and get no per-frame
            // position refresh here.
            if (ship.GetType() == typeof(Ship))
            {
                for (int i = 0; i < ship.targets.Count; i++)
                {
                    if (ship.targets[i].inUse)
                    {
                        // A live ship position takes priority, and scene-object targets fall back
                        // to the stored position of the data. Entries with neither reference keep
                        // their last values.
                        if (ship.targets[i].ship != null)
                        {
                            ship.targets[i].position = ship.targets[i].ship.transform.position;
                            ship.targets[i].distance = Vector3.Distance(ship.targets[i].position, ship.transform.position);
                        }
                        else if (ship.targets[i].spaceObject != null)
                        {
                            ship.targets[i].position = ship.targets[i].spaceObject.position;
                            ship.targets[i].distance = Vector3.Distance(ship.targets[i].position, ship.transform.position);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds ship.hazards from the shared threat list on each call. A threat qualifies when it
    /// is closer than hazardDetectionRange, belongs to another ship, and that ship's faction
    /// compares as Hostile.
    /// </summary>
    public void GetHazards()
    {
        ship.hazards.Clear();
        for (int i = 0; i < allThreatsInScene.Count; i++)
        {
            // This local shadows the distance field, so the value held by the coroutine is left
            // untouched.
            float distance = Vector3.Distance(ship.transform.position, allThreatsInScene[i].transform.position);
            if (distance < hazardDetectionRange)
            {
                Hazard hazard = new Hazard();
                hazard.hazard = allThreatsInScene[i];
                hazard.distance = distance;
                if (hazard.hazard != null)
                {
					// Threats owned by this ship are skipped before the faction check runs.
					if (hazard.hazard.ship == ship || ship.faction.GetFactionStatusCompared (hazard.hazard.ship.faction, null) != Faction.Status.Hostile || ship.hazards.Contains (hazard)) {
						continue;
					}
					ship.hazards.Add (hazard);
                }
            }
        }
    }

    /// <summary>
    /// Reloads the local scene objects after a warp and replaces the shared list for every sensor.
    /// </summary>
    private void OnSectorChange()
    {
        allSceneObjects = GameData.GetLocalSceneObjects();
    }

    public void OnEnable()
    {
        // The warp listener added here is removed in OnDisable, so a disabled sensor stops
        // reloading scene objects on warp exit.
        StartCoroutine(GetTargets());
        GameEvents.AddListner(GameEvents.EventType.OnWarpExit, OnSectorChange);
    }

    public void OnDisable()
    {
        GameEvents.RemoveListner(GameEvents.EventType.OnWarpExit, OnSectorChange);
    }

    /// <summary>
    /// Target scanner that runs without end. Each pass yields after each custom target, once after
    /// the scene objects, after each ship and twice at the end, so one pass spans several frames
    /// and ship.targets changes bit by bit.
    /// </summary>
    public IEnumerator GetTargets()
    {
        // Waits until a ship is assigned, assets are loaded and a sector ID of zero or more is
        // set.
        while (ship == null || LoadAssets.Loaded == false || PlayerData.SectorID < 0)
        {
            yield return null;
        }

        while (true)
        {
            allShipsInScene.RemoveAll(item => item == null);

            // If the shared list is empty, it is refilled from GameData at the start of each pass.
            if (allSceneObjects.Count == 0)
            {
                allSceneObjects = GameData.GetLocalSceneObjects();
            }

            if (ship != null && ship.shipHealth != null)
            {
                if (ship.shipHealth.isPlayerShip)
                {
                    for (int i = 0; i < customTargets.Count; i++)
                    {
                        // Merges each custom target in three steps. First it refreshes an entry
                        // with the same persistentID. If there is none, it overwrites the first
                        // slot whose inUse is false, and failing that it appends. The newTarget
                        // flag makes each loop act only on its first hit.
                        newTarget = true;
                        for (int t = 0; t < ship.targets.Count; t++)
                        {
                            if (customTargets[i] != null && customTargets[i].persistentID == ship.targets[t].persistentID && newTarget == true)
                            {
                                ship.targets[t].distance = Vector3.Distance(customTargets[i].position, ship.transform.position);
                                ship.targets[t].inUse = true;
                                newTarget = false;
                            }
                        }

                        if (newTarget == true)
                        {
                            for (int t = 0; t < ship.targets.Count; t++)
                            {
                                if (ship.targets[t].inUse == false && newTarget == true)
                                {
                                    // The slot is replaced by the custom target object itself, so
                                    // customTargets and ship.targets share that instance.
                                    ship.targets[t] = customTargets[i];
                                    ship.targets[t].inUse = true;
                                    newTarget = false;
                                }
                            }

                            if (newTarget == true)
                            {
                                ship.targets.Add(customTargets[i]);
                                customTargets[i].inUse = true;
                            }
                        }
                        yield return null;
                    }
                }

                target = null;

                // Only objects flagged showInSensors that are not transport lanes are considered.
                for (int i = 0; i < allSceneObjects.Count; i++)
                {
                    //get the scene objects that are not ships
                    if (i < allSceneObjects.Count && allSceneObjects[i] != null && ship != null && allSceneObjects[i].showInSensors && allSceneObjects[i].type != SceneObject.Types.TransportLane)
                    {
                        distance = Vector3.Distance(allSceneObjects[i].position, ship.transform.position);
                        newTarget = true;

                        for (int t = 0; t < ship.targets.Count; t++)
                        {
                            if (allSceneObjects[i].persistentID == ship.targets[t].persistentID && newTarget == true)
                            {
                                newTarget = false;
                                ship.targets[t].distance = distance;
                                ship.targets[t].canBeHailed = allSceneObjects[i].canBeHailed;

                                // An existing entry always gets its distance and hail flag
                                // refreshed. It is marked in use and time-stamped only when the
                                // object's targetable flag is false and the object is within
                                // range.
                                if (allSceneObjects[i].targetable == false && distance < range)
                                {
                                    ship.targets[t].spottedOn = Time.time;
                                    ship.targets[t].inUse = true;
                                    ship.targets[t].targetable = allSceneObjects[i].targetable;
                                }
                            }
                        }

                        if (newTarget == true && allSceneObjects[i].targetable == false && distance < range)
                        {

                            // Reuses the first free slot, and the list grows only when no slot is
                            // free. This keeps ship.targets from growing on every pass and lets
                            // its entries be recycled.
                            for (int t = 0; t < ship.targets.Count; t++)
                            {
                                if (ship.targets[t].inUse == false && newTarget == true)
                                {
                                    target = ship.targets[t];
                                    newTarget = false;
                                }
                            }

                            if (newTarget == true)
                            {
                                target = new ShipTarget();
                                ship.targets.Add(target);
                            }

                            if (ship.shipHealth != null && ship.shipHealth.isPlayerShip)
                            {
                                allSceneObjects[i].Visible = true;
                            }
                            // The scene-object overload of SetTarget does not clear ship, so a
                            // recycled slot that last held a ship must be cleared here first.
                            target.ship = null;
                            target.SetTarget(allSceneObjects[i]);
                            target.spottedOn = Time.time;
                            target.position = allSceneObjects[i].position;
                            target.distance = distance;
                            target.threat = 0;
                            target.inUse = true;
                            target.name= allSceneObjects[i].name;
                            target.targetable = allSceneObjects[i].targetable;
                            target.canBeHailed = allSceneObjects[i].canBeHailed;
                        }
                    }
                }


                target = null;
                yield return null;
            }

            //get the ships
            for (int i = 0; i < allShipsInScene.Count; i++)
            {
                // The ship pass runs even when this sensor's ship has no shipHealth, unlike the
                // scene-object pass above.
                newTarget = true;

                if (i < allShipsInScene.Count && allShipsInScene[i] != null && ship != null && ship.persistentID != allShipsInScene[i].persistentID)
                {
                    distance = Vector3.Distance(allShipsInScene[i].transform.position, ship.transform.position);

                    for (int t = 0; t < ship.targets.Count; t++)
                    {
                        if (allShipsInScene[i].persistentID == ship.targets[t].persistentID && newTarget == true)
                        {
                            newTarget = false;
                            // Distance is refreshed for any matching entry, but position, threat
                            // decay and inUse are refreshed only within range.
                            ship.targets[t].distance = distance;

                            if (distance < range)
                            {
                                ship.targets[t].position = allShipsInScene[i].transform.position;
                                // Threat decays by 10 for each second of frame time and stops at
                                // 0.
                                ship.targets[t].threat -= Time.deltaTime * 10;
                                ship.targets[t].threat = Mathf.Clamp(ship.targets[t].threat, 0, 1e12f);
                                ship.targets[t].inUse = true;
                                ship.targets[t].spottedOn = Time.time;

                                // Sensors on other ships treat wrecked ships as not targetable,
                                // while the player's sensor marks every ship in range as
                                // targetable.
                                if (ship.targets[t].ship != null && ship.shipHealth != null && !ship.shipHealth.isPlayerShip)
                                {
                                    ship.targets[t].targetable = !ship.targets[t].ship.Wracked;
                                }
                                else
                                {
                                    ship.targets[t].targetable = true;
                                }

                                ship.targets[t].name = allShipsInScene[i].shipName;
                                ship.targets[t].canBeHailed = allShipsInScene[i].canBeHailed;
                            }
                        }
                    }

                    if (newTarget == true && distance < range)
                    {
                        for (int t = 0; t < ship.targets.Count; t++)
                        {
                            if (ship.targets[t].inUse == false && newTarget == true)
                            {
                                target = ship.targets[t];
                                newTarget = false;
                            }
                        }

                        if (newTarget == true)
                        {
                            target = new ShipTarget();
                            ship.targets.Add(target);
                        }

                        // Clears any scene-object reference left in a recycled slot, because the
                        // ship overload of SetTarget does not reset it.
                        target.spaceObject = null;
                        target.SetTarget(allShipsInScene[i]);
                        target.position = allShipsInScene[i].transform.position;
                        target.distance = distance;
                        target.spottedOn = Time.time;
                        target.threat = 0;
                        target.inUse = true;

                        if (target.ship != null && ship.shipHealth != null && !ship.shipHealth.isPlayerShip)
                        {
                            target.targetable = !target.ship.Wracked;
                        }
                        else
                        {
                            target.targetable = true;
                        }

                        // Reads target.ship, which SetTarget has just set to the scanned ship.
                        target.name = target.ship.shipName;
                        target.canBeHailed = allShipsInScene[i].canBeHailed;
                    }
                }
                // Handles one ship per frame, so a pass takes about as many frames as there are
                // ships.
                yield return null;
            }

            target = null;
            // Nulls are pruned here because the release sweep below reads entries from all three
            // lists without null checks.
            allSceneObjects.RemoveAll(item => item == null);
            customTargets.RemoveAll(item => item == null);
            allShipsInScene.RemoveAll(item => item == null);

            // Release sweep. An entry in use stays in use if its persistentID matches a scene
            // object or ship whose stored distance is under range. For the player, it also stays
            // in use if it matches any custom target, at any distance. Otherwise inUse becomes
            // false and the slot can be reused on the next pass. For example, with range 1000, a
            // ship last measured at 1200 is released.
            for (int i = 0; i < ship.targets.Count; i++)
            {
                if (ship.targets[i].inUse)
                {
                    bool reset = false;

                    // Scene-object matches are checked only when shipHealth exists, while ship
                    // matches below are checked either way.
                    if (ship.shipHealth != null)
                    {
                        for (int j = 0; j < allSceneObjects.Count; j++)
                        {
                            if (allSceneObjects[j].persistentID == ship.targets[i].persistentID && ship.targets[i].distance < range)
                            {
                                reset = true;
                            }
                        }

                        if (ship.shipHealth.isPlayerShip)
                        {
                            for (int j = 0; j < customTargets.Count; j++)
                            {
                                if (customTargets[j].persistentID == ship.targets[i].persistentID)
                                {
                                    reset = true;
                                }
                            }
                        }
                    }

                    for (int j = 0; j < allShipsInScene.Count; j++)
                    {
                        if (allShipsInScene[j].persistentID == ship.targets[i].persistentID && ship.targets[i].distance < range)
                        {
                            reset = true;
                        }
                    }

                    if (reset == false)
                    {
                        ship.targets[i].inUse = false;
                    }
                }
            }
            //Update UI
            if (updateUI != null)
            {
                updateUI();
            }
            // Two frame yields separate the end of one pass from the start of the next.
            yield return null;
            yield return null;
        }
    }

	/// <summary>
	/// Removes entries with this name from both customTargets and ship.targets, whether or not a
	/// custom target with that name exists.
	/// </summary>
	public void RemoveCustomTarget(string name){
		for (int i = 0; i < customTargets.Count; i++) {
			if (customTargets [i].name == name) {
				customTargets.RemoveAt (i);
			}
		}

		for (int i = 0; i < ship.targets.Count; i++) {
			if (ship.targets [i].name == name) {
				ship.targets.RemoveAt (i);
			}
		}
	}

    /// <summary>
    /// Removes entries with this persistentID from both lists, but only when customTargets holds
    /// one. Otherwise scanned targets with that ID are left alone.
    /// </summary>
    public void RemoveCustomTarget(int id)
    {
        if (ContainsCustomtarget(id))
        {
            for (int i = 0; i < customTargets.Count; i++)
            {
                if (customTargets[i].persistentID == id)
                {

                    customTargets.RemoveAt(i);
                }
            }

            for (int i = 0; i < ship.targets.Count; i++)
            {
                if (ship.targets[i].persistentID == id)
                {
                    ship.targets.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Adds the target only if no custom target already has its persistentID, so adding the same ID
    /// twice does nothing.
    /// </summary>
    public void AddCustomtarget(ShipTarget target)
    {
        if (!ContainsCustomtarget(target.persistentID))
        {
            customTargets.Add(target);
        }
    }

    public bool ContainsCustomtarget(int id)
    {
        for (int i = 0; i < customTargets.Count; i++)
        {
            if (customTargets[i].persistentID == id)
            {
                return true;
            }
        }

        return false;
    }
}
