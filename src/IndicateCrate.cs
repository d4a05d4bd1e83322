/*
 * Marker for a crate: its border takes the crate item's bracket colour, hovering shows the item's
 * icon and name in the shared tag, and a click hides the tag and picks the crate up.
 */
using UnityEngine;

public class IndicateCrate : IndicateObject {
	public Crate crate;
	public TradeItem itemData;

	public override void InitIndicator(){
		base.InitIndicator();
		itemData = GameData.itemData.GetItemData(crate.ID);
		currentIndicator.border.color = itemData.bracketColor;
	}

	public override void OnPointerEnter ()
	{
		base.OnPointerEnter ();
		PlayerData.player.playerUIManager.indicatorManager.SelectThis(currentIndicator.transform,itemData.icon, itemData.ItemName);
	}

	public override void OnPointerExit ()
	{
		base.OnPointerExit ();
		PlayerData.player.playerUIManager.indicatorManager.UnSelect();
	}
	public override void OnButtonClick ()
	{
		base.OnButtonClick ();
		PlayerData.player.playerUIManager.indicatorManager.UnSelect();
		PlayerData.player.PickupItem(crate);
	}
}
