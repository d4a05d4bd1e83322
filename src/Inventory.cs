/*
 * Keeps the part buttons in step with the player's parts inventory and shows stats for the
 * selected part. The amounts are refreshed on enable. GetActiveInfo runs every frame to keep the
 * stats panel matched to the one button that is toggled on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : MonoBehaviour
{
	public List<RectTransform> groups;
	public GameObject buttonPrefab;
	public List<PartButton> partButtons;
	public ToggleGroup toggleGroup;
	public PartStats partStats;
	bool nonActive;

	public void Filter(bool value)
	{
		for (int a = 0; a < partButtons.Count; a++)
		{
			// With value true, buttons with a zero amount are hidden; with false, every button is
			// shown.
			partButtons[a].gameObject.SetActive(!(partButtons[a].amount == 0 && value));
		}
	}

	public void OnEnable()
	{
		UpdateInventoryAmount();
	}

	public void UpdateInventoryAmount()
	{
		for (int a = 0; a < partButtons.Count; a++)
		{
			for (int b = 0; b < PlayerData.partsInventory.Count; b++)
			{
				// Matching is by ID. A button whose ID has no inventory entry keeps its previous
				// amount.
				if(partButtons[a].id == PlayerData.partsInventory[b].ID)
				{
					partButtons[a].amount = PlayerData.partsInventory[b].amount;
					partButtons[a].text.text = "X " + partButtons[a].amount;
					partButtons[a].SetColor();
				}
			}
			// Any button whose amount is zero is hidden, whatever the current filter setting is.
			partButtons[a].gameObject.SetActive(!(partButtons[a].amount == 0));
		}
	}

	public void GetActiveInfo()
	{
		nonActive = true;
		for (int a = 0; a < partButtons.Count; a++)
		{
			// A hidden button cannot stay selected, so its toggle is turned off before the checks
			// below.
			if(partButtons[a].toggle.isOn && !partButtons[a].gameObject.activeSelf)
			{
				partButtons[a].toggle.isOn = false;
			}

			if(partButtons[a].toggle.isOn && partStats.currentID != partButtons[a].id)
			{
				// Stats are rebuilt only when the selection changes, and the panel's visibility
				// follows the result of SetStats.
				partStats.gameObject.SetActive(partStats.SetStats(partButtons[a].id));
			}

			if(partButtons[a].toggle.isOn)
			{
				nonActive = false;
			}

		}

		if(nonActive)
			partStats.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		GetActiveInfo();
	}
}
