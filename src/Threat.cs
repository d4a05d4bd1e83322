/*
 * Keeps the object in Sensors.allThreatsInScene while dangerous is set, so defence systems can
 * target it. Until ship is known, Update finds a Projectile or Drone and takes the owner ship and
 * faction from it. After that, dangerous follows whether the projectile is enabled or the drone is
 * enabled and away from home.
 */
using UnityEngine;
using System.Collections.Generic;

public class Threat : MonoBehaviour 
{
	[Space]
	[Header("Objects with this script attached will be attacked by defense systems")]
	[Header("This script will make sure something is marked as a 'threat'")]

	public ShipBase ship;
	public bool dangerous;
	public bool addedToSensors;

	Projectile projectile;
	Drone drone;
	public FactionInstance faction;

	void OnDestroy()
	{
		Sensors.allThreatsInScene.Remove(this);
	}

	void Update () 
	{
		if(dangerous && !addedToSensors)
		{
			addedToSensors = true;
			Sensors.allThreatsInScene.Add(this);
		}
		else if(!dangerous && addedToSensors)
		{
			addedToSensors = false;
			Sensors.allThreatsInScene.Remove(this);
		}

		if(ship == null)
		{
			// The component is fetched on one frame and its owner read on a later one.
			if(projectile)
			{
				ship = projectile.fromShip;
				faction = projectile.faction;
			}
			else
				projectile = GetComponent<Projectile>();

			if(drone && drone.home.ship != null && drone.home.ship.faction != null)
			{
				ship = drone.home.ship;
				faction = drone.home.ship.faction;
			}
			else 
				drone = GetComponent<Drone>();
		} 
		else if(ship != null && ship.faction != null)
		{
			if(projectile)
				dangerous = projectile.enabled;
			
			if(drone)
				dangerous = ((!drone.atHome) && drone.enabled);
			
			faction = ship.faction;
		}
	}
}
