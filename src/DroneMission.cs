/*
 * Serializable record of one drone job: target transform, its crate, and mission type.
 */
using UnityEngine;

[System.Serializable]
public class DroneMission
{
    public Transform missionObject;
    public Crate crate;
    public DroneType type;
}
