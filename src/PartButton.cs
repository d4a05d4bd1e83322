/*
 * Displays one part entry in a selection list. SetColor() tints the icon, background, toggle and
 * rarity border from the stock count. The five-argument SetColor calls it first, then sets the
 * name text and shows a marker for each nonzero power, fuel, heat and ammo value, coloured by its
 * sign.
 */
using UnityEngine;
using UnityEngine.UI;

public class PartButton : MonoBehaviour 
{

	public PartMouseOverTooltip toolTip;
	public Toggle toggle;
	public Image icon;
	public Image border;
	public Image layoutIcon;
	public Text text;
	public int id;
	public int amount;

	public PartRarity partRarity;

	public Image background;

	public GameObject powerObject;
	public Image powerIcon;
	public Text powerAmount;

	public GameObject fuelObject;
	public Image fuelIcon;
	public Text fuelAmount;

	public GameObject heatObject;
	public Image heatIcon;

	public GameObject ammoObject;
	public Image ammoIcon;

	public Text partName;

	/// <summary>
	/// Working copy of the toggle's ColorBlock. ColorBlock is a struct, so edits reach the toggle
	/// only when it is assigned back to toggle.colors.
	/// </summary>
	ColorBlock colors;

	/// <summary>
	/// All four resource blocks follow one rule: a positive value shows its marker in
	/// resourcePositive, a negative one in resourceNegaive, and zero hides it. Power and fuel write
	/// their number before the check, so a hidden marker still holds "0"; heat and ammo show only
	/// an icon. Example: power -3 shows "-3" in resourceNegaive.
	/// </summary>
	public void SetColor(int power, int fuel, int ammo, int heat, string partName)
	{
		// Runs first so the stock tint is in place before the name and resource markers are set.
		SetColor ();
		this.partName.text = partName;
		powerAmount.text = power.ToString ();
		if (power > 0) {
			powerObject.SetActive (true);
			powerIcon.color = GameData.uiColor.resourcePositive;
			powerAmount.color = GameData.uiColor.resourcePositive;
		} else if (power < 0) {
			powerObject.SetActive (true);
			powerIcon.color = GameData.uiColor.resourceNegaive;
			powerAmount.color = GameData.uiColor.resourceNegaive;
		} else {
			powerObject.SetActive (false);
		}

		fuelAmount.text = fuel.ToString ();
		if (fuel > 0) {
			fuelObject.SetActive (true);
			fuelIcon.color = GameData.uiColor.resourcePositive;
			fuelAmount.color = GameData.uiColor.resourcePositive;
		} else if (fuel < 0) {
			fuelObject.SetActive (true);
			fuelIcon.color = GameData.uiColor.resourceNegaive;
			fuelAmount.color = GameData.uiColor.resourceNegaive;
		} else {
			fuelObject.SetActive (false);
		}

		if (heat > 0) {
			heatObject.SetActive (true);
			heatIcon.color = GameData.uiColor.resourcePositive;
		} else if (heat < 0) {
			heatObject.SetActive (true);
			heatIcon.color = GameData.uiColor.resourceNegaive;
		} else {
			heatObject.SetActive (false);
		}

		if (ammo > 0) {
			ammoObject.SetActive (true);
			ammoIcon.color = GameData.uiColor.resourcePositive;
		} else if (ammo < 0) {
			ammoObject.SetActive (true);
			ammoIcon.color = GameData.uiColor.resourceNegaive;
		} else {
			ammoObject.SetActive (false);
		}

	}

	public virtual void SetColor()
	{
		// Without a toggle, colors keeps its last copy and nothing is assigned back below.
		if (toggle != null) {
			colors = toggle.colors;
		}

		// A layout icon wider than 100 units is moved 10 units left. Nothing here resets that
		// position, so a narrower icon keeps whatever position it already had.
		if (layoutIcon.rectTransform.GetWidth() > 100f) {
			layoutIcon.rectTransform.anchoredPosition = new Vector2 (-10, 0);
		}

		// Out of stock: icon, layout icon, background and toggle are tinted disabled, and the
		// border keeps its previous colour.
		if (amount == 0) {
			icon.color = GameData.uiColor.disabled;

			layoutIcon.color = GameData.uiColor.disabled;

			colors.normalColor = GameData.uiColor.disabled;

			background.color = GameData.uiColor.disabled;
			if (toggle != null) {
				toggle.colors = colors;
			}
		} else {
			icon.color = Color.white;
			background.color = Color.white;

			colors.normalColor = Color.white;

			if (toggle != null) {
				toggle.colors = colors;
			}
			layoutIcon.color = Color.white;
			// Rarities other than the three listed leave the border colour unchanged.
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
	}

}
