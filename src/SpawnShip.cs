/*
 * Requests a ship build at this object's position and rotation, on Start when SpawnOnStart is set
 * or whenever InitShip is called. The order is queued on ShipBuildController.buildOrders with
 * BuildShipComplete as its callback. The callback stores the ship, applies templateID, optionally
 * docks it, calls the spawner's SpawnOnShip and updates three integer conditions from the ship's
 * challenge ratings.
 */
using UnityEngine;

public class SpawnShip : MonoBehaviour {
		
	public GameObject shipAIPrefab;
	[HideInInspector]public GenericPaths path = GenericPaths.PlayerShipData;
	public bool SpawnOnStart = true;
	protected Ship newShip;
	public bool noPhysics;		
	public bool disableHull;
	[HideInInspector]public FactionInstance faction;	
	[HideInInspector]public int shipNameIndex;
	[HideInInspector]public string[] shipNames;
	public enum ShipPathType {Stations, AiShips, PlayerShips};
	[HideInInspector]public string shipName;
	[HideInInspector]public Ship ship;
	[HideInInspector]public ShipPathType ShipPahtType;
	public bool loaded;
	public bool AI;
	
	public bool dockWithHanger;

	public PlayerSpawner spawner;
    public int templateID;
	
	public void Start () 
	{		
		if(SpawnOnStart)
		{
			InitShip();
		}	
	}
		
	public void InitShip()
	{
		// The name is read when the order is queued, so shipNames must contain shipNameIndex.
		ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(faction, AI, shipNames[shipNameIndex], path, transform.position, transform.rotation, BuildShipComplete));
	}

	public void BuildShipComplete(Ship ship)
	{
		this.ship = ship;
        ship.shipGrid.TemplateID = templateID;
		loaded = true;		
		if(dockWithHanger)
		{
			ship.Dock(0);	
		}	
		
		if(spawner != null)
		{			
			spawner.SpawnOnShip();			
		}

		GameData.intConditions[-2].value = ship.CalculateChallangeRating(ShipClasses.StatModType.DPS);			
		GameData.intConditions[0].value = ship.CalculateChallangeRating(ShipClasses.StatModType.Shield);
		// The third condition is the integer average of the other two: 7 and 4 give 5.
		GameData.intConditions[-3].value = (GameData.intConditions[0].value + GameData.intConditions[-2].value) / 2; 
	}
}
