/*
 * Per-frame HUD for one character that draws the ship layout and damaged-room health, highlights
 * the selected inventory slot, fills the ammo bars and shows a meltdown countdown on a wracked
 * ship. Init must be called first to bind the character and the camera. Update then runs each
 * refresh step in turn, and all of them read that character's state. The assigned canvas is
 * destroyed along with this component.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using Rewired;

public class CharacterUI : MonoBehaviour
{
	public Transform canvas;

	public Text			roomHealthText;
	public GameObject	disabled;
	public Slider		hpSlider;

	public List<ToolInventory> inventory;

	public ShipLayout shipLayout;

	public Slider  meltDownTimer;
	public Text meltDownTimerText;

	public Character character;

	private Camera cam;

	public void Init(Character character)
	{
		this.character = character;
		cam = Camera.main;
	}

	private void UpdateInventory()
	{
		if (inventory.Count == 0)
			return;

		for (int i = 0; i < inventory.Count; i++)
		{
			inventory [i].SetColor (GameData.uiColor.deselectedInventory);
		}

		// A negative index means no item is held, so every slot stays in the deselected colour.
		if(character.currentItemIndex >= 0)
			inventory[character.currentItemIndex].SetColor (GameData.uiColor.selectedInventory);
	}

	private void UpdateAmmo()
	{
		// Slot i reads character.items[i], so items needs at least as many entries as inventory; a
		// slot whose item is null keeps the ammo it last showed.
		for(int i = 0; i < inventory.Count; i++)
		{
			if (character.items [i] != null) {
				inventory[i].SetAmmo(character.items[i].ammo, 100);
			}
		}
	}

	private void UpdateBillBoard()
    {
		if (cam == null || canvas == null)
		{
			return;
		}
    }

    private void UpdateRoomHealthText()
    {
		if (character.currentRoom != null && !character.InStation) {
			// The layout is regenerated only when it is hidden or the character has moved to
			// another ship, not on every frame.
			if (!shipLayout.gameObject.activeSelf || shipLayout.currentShip != character.currentShip) {
				shipLayout.gameObject.SetActive (true);
				shipLayout.GenerateShipUi (character.currentShip, false);
			}
		} else {
			shipLayout.currentShip = null;
			shipLayout.gameObject.SetActive (false);
		}

		if (roomHealthText == null)
			return;
		
        // The bar is shown only for a damaged room, where hp is below maxHP, and only outside
        // stations.
        if (character != null && character.currentRoom != null && character.currentRoom.roomHealth != null && character.currentRoom.roomHealth.hp < character.currentRoom.roomHealth.maxHP && !character.InStation)
        {
			if (character.currentRoom.roomHealth == null) {
				return;
			}
			hpSlider.gameObject.SetActive (true);

			// Values are truncated to int, so hp 37.8 of 50 shows as "37/50".
			hpSlider.maxValue = (int)character.currentRoom.roomHealth.maxHP;

            roomHealthText.text = (int)character.currentRoom.roomHealth.hp + "/" + (int)character.currentRoom.roomHealth.maxHP;
			hpSlider.value = (int)character.currentRoom.roomHealth.hp;
			disabled.SetActive (character.currentRoom.roomHealth.broken);
        }
        else
        {
			disabled.SetActive (false);
            roomHealthText.text = string.Empty;
			hpSlider.gameObject.SetActive (false);
        }
    }

	private void UpdateShipMeltdown()
	{
		// The type comparison is exact, so a subclass of Ship does not match and the timer is
		// hidden.
		if (character.currentShip != null && character.currentShip.GetType () == typeof(Ship)) {
			Ship currentShip = (Ship)character.currentShip;

			if (currentShip.Wracked) {
				if (!meltDownTimer.transform.parent.gameObject.activeSelf) {
					meltDownTimer.transform.parent.gameObject.SetActive (true);
				}

				meltDownTimer.maxValue = currentShip.meltDownTime;
				meltDownTimer.value = currentShip.meltDownTimer;

				// Only the minute and second parts are shown: 125.7 seconds gives "02m:05s", and
				// whole hours are not shown.
				TimeSpan t = TimeSpan.FromSeconds( currentShip.meltDownTimer );
				meltDownTimerText.text = string.Format("{0:D2}m:{1:D2}s",
					t.Minutes,
					t.Seconds);
			} else if(meltDownTimer.transform.parent.gameObject.activeSelf){
				meltDownTimer.transform.parent.gameObject.SetActive (false);
			}
		}else if(meltDownTimer.transform.parent.gameObject.activeSelf){
			meltDownTimer.transform.parent.gameObject.SetActive (false);
		}
	}

	// Update is called once per frame
	void Update ()
	{
		 UpdateRoomHealthText();
		 UpdateBillBoard();
		 UpdateInventory ();
		 UpdateAmmo();
		 UpdateShipMeltdown ();
	}

    private void OnDestroy()
    {
		if (canvas != null) {
			Destroy (canvas.gameObject);
		}
    }

	[Serializable]
	public class ToolInventory
	{	
		public Image[] images;
		public Slider[] ammo;

		public void SetColor(Color col)
		{
			for (int i = 0; i < images.Length; i++)
			{
				images[i].color = col;
			}
		}

		public void SetAmmo(float value, float maxValue)
		{
			for (int i = 0; i < ammo.Length; i++)
			{
				// Splits maxValue evenly across the sliders and gives every slider the same value,
				// so they fill in order. With four sliders, max 100 and value 60, the ranges are
				// 0-25, 25-50, 50-75 and 75-100: the first two are full, the third is partly
				// filled and the fourth is empty.
				ammo [i].minValue = (maxValue / ammo.Length) * i;
				ammo [i].maxValue = (maxValue / ammo.Length) * (i +1);
				ammo [i].value = value;
			}
		}
	}
}
