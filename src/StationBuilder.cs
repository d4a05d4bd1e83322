/*
 * Once LoadAssets.Loaded is true, builds a ship of shipSize through the ship builder. The
 * resulting ShipBuilder.currentShip is then passed to the save/load component and the player
 * spawner, and ShipBuilder.inBuilder is set.
 */
using System.Collections;
using UnityEngine;

public class StationBuilder : MonoBehaviour
{
	public Vector2 shipSize;
	public ShipBuilder shipBuilder;
	public SaveLoadShip saveLoadShip;
	public CharacterSpawner playerSpawn;
	public GameObject saveload;

	private IEnumerator InitShip()
	{
		yield return new WaitWhile(() => !LoadAssets.Loaded);
		yield return this.shipBuilder.InitShip(shipSize);
		this.saveLoadShip.ship = ShipBuilder.currentShip;
		this.playerSpawn.ownedShip = ShipBuilder.currentShip;
		ShipBuilder.inBuilder = true;
	}


	private void Start()
	{
		base.StartCoroutine(InitShip());
	}

	private void Update()
	{
	}
}
