/*
 * Runs the in-game pause menu. Save buttons can only be used while the character is in a station;
 * this state is set once in Start and then follows the enter-station and exit-station events. Each
 * frame it shows the portrait that matches the player's gender and, while the root is active, the
 * wallet amount. It also switches tabs and forwards quit, reset and main-menu requests to
 * MenuController.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameMenu : MonoBehaviour
{
	public GameObject root;
	public Text wallet;
	public Button[] saveButtons;
	public MouseOverTooltip[] saveButtonTooltips;
	public int openTab;
	public GameObject malePortrait;
	public GameObject femalePortrait;
	public GameObject noSaveText;
	public List<GameObject> tabs = new List<GameObject>();
	public List<Toggle> tabButtons = new List<Toggle>();

	void Start()
	{
		// Start sets the current state because the events only report later changes.
		if(PlayerData.player.character.InStation)
			ToggleButtonOn();
		else
			ToggleButtonOff();

		GameEvents.AddListner(GameEvents.EventType.OnEnterStation, ToggleButtonOn);
		GameEvents.AddListner(GameEvents.EventType.OnExitStation, ToggleButtonOff);
	}

	void ToggleButtonOn()
	{
		for (int a = 0; a < saveButtons.Length; a++)
		{
			saveButtons[a].interactable = true;
			// saveButtonTooltips is indexed in step with saveButtons, so it needs at least as many
			// entries. A tooltip is only active while saving is blocked.
			if(saveButtonTooltips[a] != null)
				saveButtonTooltips[a].enabled = false;
		}

		noSaveText.SetActive(false);
	}
	void ToggleButtonOff()
	{
		for (int a = 0; a < saveButtons.Length; a++)
		{
			saveButtons[a].interactable = false;
			if(saveButtonTooltips[a] != null)
				saveButtonTooltips[a].enabled = true;
		}

		noSaveText.SetActive(true);
	}

	void Update()
	{
    malePortrait.SetActive(!PlayerData.isFemale);
    femalePortrait.SetActive(PlayerData.isFemale);
    
    // The wallet text is refreshed only while the menu root is shown.
    if(root.activeSelf)
		  wallet.text = "Ѥ: " + PlayerData.Money;
	}

	/// <summary>
	/// Turns every toggle off and then the chosen one on, so exactly that tab button ends up on;
	/// index must be in range.
	/// </summary>
	public void OpenTab(int index)
	{
		for (int a = 0; a < tabButtons.Count; a++)
		{
			tabButtons[a].isOn = false;
		}

		tabButtons[index].isOn = true;
	}

	/// <summary>
	/// Hides every tab page and then shows the page at value, which must be a valid index into
	/// tabs.
	/// </summary>
	public void SelectTab(int value)
	{
		openTab = value;
		for (int a = 0; a < tabs.Count; a++)
		{
			tabs[a].SetActive(false);
		}

		tabs[value].SetActive(true);
	}

	public void Quit()
	{
	  MenuController.Quit();
	}
	public void ResetDemo()
	{
	  MenuController.ResetDemo();
	}
	public void ToMainMenu()
	{
	  MenuController.ToMainMenu();
	}
}
