/*
 * Holds references to a ship, builder, builder menu and light; its Unity callbacks do nothing.
 */
using UnityEngine;

public class TempGameState : MonoBehaviour
{
	public Ship ship;
	public ShipBuilder shipBuilder;
	public GameObject shipBuilderMenu;
	public Light buildLight;

	private void Start()
	{
	}

	private void Update()
	{
	}
}
