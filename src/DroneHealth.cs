/*
 * Tracks a drone's health and removes the drone from its port's roster when health runs out: Start
 * records the starting health as the maximum, ApplyDamage subtracts, and Update reacts to the
 * first drop to zero or below.
 */
using System.Collections.Generic;
using UnityEngine;

public class DroneHealth : MonoBehaviour
{
    float maxHealth;
    public float health;
    public bool broken;
    public float healAmount;
    public bool healing;

    public GameObject explosion;

    public Drone parentDrone;

    // Use this for initialization
    void Start ()
    {
        if (parentDrone == null)
        {
            parentDrone = GetComponent<Drone>();
        }
        maxHealth = health;
	}

    /// <summary>
    /// Applies damage to health
    /// </summary>
    public void ApplyDamage(Damage damage)
    {
        // There is no lower bound, so health can go negative; Update acts on any value at or below
        // zero.
        health -= damage.amount;
    }

    // Update is called once per frame
    void Update ()
    {
        // repairBay drones are never marked broken. Otherwise broken stays set until health climbs
        // back to the recorded maximum.
        if (parentDrone.type != DroneType.repairBay)
        {
            if (health <= 0 && !broken)
            {
                broken = true;
                if (parentDrone.home.ship.shipHealth.isPlayerShip)
                {
                    Notifications.instance.CreateNewNotification("dronewaskilled", null, "A drone was killed in action...", 5);
                }
                parentDrone.home.drones.Remove(parentDrone);
                Instantiate(explosion);
            }

            if (health >= maxHealth)
            {
                broken = false;
            }
        }
	}
}
