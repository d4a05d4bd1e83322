/*
 * Runs a group of drones that dock at clamps. Start pairs drone i with clamp i, so droneClamps
 * needs at least as many entries as drones. Each frame, a repair-bay port sends a drone to a
 * random waiting ship or recalls every drone when none wait, while a ship port registers with its
 * Ship once and serves the first of the ship's drone missions. Docked defense drones then
 * recharge.
 */
using System.Collections.Generic;
using UnityEngine;

public class DronePort : MonoBehaviour
{
    ShipObjectPlaceable parentPlaceable;
    public Ship ship;

    public RepairBay repairBay;

    public List<Transform> droneClamps = new List<Transform>();
    public List<Drone> drones = new List<Drone>();

    public bool showDrones;

    private void Start()
    {
        for (int i = 0; i < drones.Count; i++)
        {
            drones[i].home = this;
            drones[i].clamp = droneClamps[i];
        }
    }

    void Update()
    {
        // Nothing runs while the port has no parent.
        if (transform.parent == null) return;

        if (repairBay)
        {
            if (repairBay.shipsToRepair.Count > 0)
            {
                DroneMission mission = new DroneMission();
                mission.type = DroneType.repairBay;
                // A new mission is built every frame while ships wait, but SendDrone launches at
                // most one idle drone per call.
                mission.missionObject = repairBay.shipsToRepair[UnityEngine.Random.Range(0, repairBay.shipsToRepair.Count)].transform;
                SendDrone(mission);
            }
            else
            {
                for (int i = 0; i < drones.Count; i++)
                {
                    drones[i].flyingHome = true;
                }
            }
        }
        else
        {
            if (ship == null)
            {
                ship = transform.root.GetComponent<Ship>();
                // Runs once, because the ship is cached after the first lookup.
                ship.dronePorts.Add(this);
            }

            if (ship.droneMissions.Count > 0)
            {
                // The mission is not removed here, so the same first mission is offered every
                // frame.
                SendDrone(ship.droneMissions[0]);
            }

            showDrones = ship.showDrones;
        }

        for (int i = 0; i < drones.Count; i++)
        {
            if (drones[i].type == DroneType.defense && drones[i].atHome == true)
            {
                DefenseDrone drone = (DefenseDrone)drones[i];

                if (drone.currentCharge < drone.maxCharge)
                {
                    // Charge rises by consumption per second and can exceed maxCharge by one
                    // frame's step.
                    drone.currentCharge += drone.consumption * Time.deltaTime;
                }
            }
        }
    }

    private void OnEnable()
    {
        if (parentPlaceable == null)
        {
            parentPlaceable = GetComponent<ShipObjectPlaceable>();
        }
    }

    public void ResetDrones()
    {
        for (int i = 0; i < drones.Count; i++)
        {
            drones[i].forceResetToHome();
        }
    }

    public void SendDrone(DroneMission mission)
    {
        for (int i = 0; i < drones.Count; i++)
        {
            // The first undeployed drone of the matching type is launched. If none is free, the
            // mission is dropped for this frame.
            if (drones[i].type == mission.type && drones[i].deployed == false)
            {
                StartCoroutine(drones[i].Deploy(mission));
                break;
            }
        }
    }
}
