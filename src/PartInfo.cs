/*
 * Shows details for one part: SetColor colours the border by rarity, and UpdateInfo has an empty
 * body.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartInfo : MonoBehaviour 
{

	public int ID;
	public Image icon;
	public Image border;
	public Text titel;
	public Text info;
	public Text description;

	public PartRarity partRarity;

	public void SetColor()
	{
		// Rarities outside Common, Rare and Epic leave the border as it was.
		switch (partRarity) {

		case PartRarity.Common:
			border.color = GameData.uiColor.common;
			break;

		case PartRarity.Rare:

			border.color = GameData.uiColor.rare;
			break;

		case PartRarity.Epic:

			border.color = GameData.uiColor.epic;

				break;

		}
	}

	public void UpdateInfo()
	{
	}

		
}
