using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives the cockpit hack: every two seconds of progress rolls one success from a shuffled pool,
/// and filling the progress bar grants the template and part chosen in SetInfo.
/// </summary>
public class HackShipUI : MonoBehaviour
{
	public Image[] fragments;
	public Text hackingText;
	public Text hackingProgressText;
	public Slider hacking;
	public Slider hackingProgress;
	public Color unlocked;
	public Color locked;
	int hackProgress;
	public bool hack;
	public Transform reward;
	public Button hackButton;
	public Text chance;
	public HorizontalLayoutGroup horGroup;
	public RectTransform fragmentParent;
	public GameObject hackSucces;
	public GameObject rewardPanel;
	public GameObject fragmentPanel;
	CockpitObject cockpit;

	//Loot
	PartButtonBuilder partIcon;
	TemplateButton templateIcon;

	List<bool> randomNums = new List<bool>();

	//Falsh text
	float colAlpha;
	public Color fail;
	public Color sucess;
	bool lastSucces;

	//Current ship
	int currentShipID = -1;
  int itemID = -1;
  int templateID = -1;

	// Update is called once per frame
	void Update ()
	{
		if(hack)
		{
			//Progress bar
			hacking.value += Time.deltaTime;
			// One roll every 2 seconds of progress; the bar is reset to 0 after each roll, success
			// or fail.
			if(hacking.value >= 2)
			{
				if(GetRandomNum())
				{
					//Feedback
					hackingText.text = Language.Get("SUCCES", "MENU");
					lastSucces = true;
					colAlpha = 1;

					//Update hacking progress
					hackingProgress.value ++;
					hackingProgressText.text = hackingProgress.value + "/" + hackingProgress.maxValue;

					//Has all the frag. been found
					if(hackingProgress.value == hackingProgress.maxValue)
					{
						// Clearing the ship ID makes the next SetInfo roll new loot even for the
						// same ship.
						currentShipID = -1;

						//Stop the hack mode
						hack = false;
						LootShip();
						cockpit.hacked = true;
					}
				}
				else
				{
					//Feedback
					hackingText.text = Language.Get("FAIL", "MENU");
					lastSucces = false;
					colAlpha = 1;
				}
				//Reset progress bar
				hacking.value = 0;
			}

			//Set feedback to correct color
			colAlpha = Mathf.Clamp01(colAlpha - Time.deltaTime);
			// Both colours fade together, so the feedback text fades out over one second whichever
			// result was shown.
			fail.a = colAlpha;
			sucess.a = colAlpha;

			//Set color
			if(lastSucces)
				hackingText.color = sucess;
			else
				hackingText.color = fail;
		}
	}

	public void LootShip()
	{
	  GameEvents.InvokeGameEvent(GameEvents.EventType.OnHackSucces);
		//Hide the button, show good looking text and item reward
		hackButton.gameObject.SetActive(false);
		hackSucces.SetActive(true);
		fragmentPanel.SetActive(false);

	  // The template is granted only if it is still locked at the moment of looting.
	  if (templateID > 0 && !PlayerData.GetTempalte(templateID).unlocked)
	  {
	    PlayerData.UnlockTemplate(templateID);

	    Notifications.instance.CreateNewNotification(string.Empty + templateID, null, "You unlocked template " + Assets.shipTemplates[templateID].classType + " " + Assets.shipTemplates[templateID].shipName, 3);
	  }

	  //Lootitem, notify the player, add yt to inventory
	  if (itemID > 0)
	  {
	    PlayerData.GivePart(itemID, 1);
	    Notifications.instance.CreateNewNotification(string.Empty + itemID, null, "You received a " + Assets.GetShipObjectPlaceable(itemID).partName, 3);
	  }
	}

	//States that there is a new ship to search through
	public void SetInfo(Ship ship, CockpitObject cockpit)
	{
    //Hide the succes text
		fail.a = 0;
		sucess.a = 0;
		colAlpha = 0;
		hackingText.color = sucess;
		hackButton.interactable = true;
		hackButton.gameObject.SetActive(true);
		hackSucces.SetActive(false);
		fragmentPanel.SetActive(true);

	  // Loot is rolled once per ship, so reopening the same ship shows the same rewards.
	  if (ship.persistentID != currentShipID)
	  {
	    currentShipID = ship.persistentID;
	    templateID = ship.shipGrid.templateID;

	    // The second argument to the loot roll is 50 while the template is still locked and 20
	    // otherwise.
	    if (templateID > 0 && !PlayerData.GetTempalte(templateID).unlocked)
	    {
	      itemID = GameData.lootTable.GetPartsLoot(0, 50, ship.lvl);
	    }
	    else
	    {
	      itemID = GameData.lootTable.GetPartsLoot(0, 20, ship.lvl);
	    }
	  }


    //Set the new info to the UI
		if (templateID > 0 && !PlayerData.GetTempalte(templateID).unlocked)
		{
			templateIcon = PlayerData.player.playerUIManager.partIconPool.GetTemplate(templateID);
			if(templateIcon != null)
				templateIcon.transform.SetParent(reward, false);
		}

		if (itemID > 0)
	  {
	    partIcon = PlayerData.player.playerUIManager.partIconPool.GetPart(itemID);

	    if(partIcon != null)
	    {
	      partIcon.transform.SetParent(reward, false);
	      partIcon.amount = 1;
	    }
	  }

		chance.text = Language.Get("SUCCES_CHANCE", "MENU") + ": " + GameData.intConditions[14].value + "%";
		this.cockpit = cockpit;

	  hacking.value = 0;
		// Each collected key fragment is worth 5 progress; the maximum adds a base of 5. With 2
		// fragments, 1 collected: 5/15. The maximum is set first, since the slider clamps its
		// value to the current maximum.
		hackingProgress.maxValue = 5 + (ship.keyFragments * 5);
		hackingProgress.value = ship.collectedKeyFragments * 5;
		hackingProgressText.text = hackingProgress.value + "/" + hackingProgress.maxValue;
		hack = false;

		//Set key fragments
		StartCoroutine(SetKeyFragments(ship.keyFragments, ship.collectedKeyFragments));
	}

	//This needs to be an corotine so that the rect position exist
	IEnumerator SetKeyFragments(int keyFragments, int collectedKeyFragments)
	{
		//Wait a frame once
		yield return null;

		//An padding is a posetion
		horGroup.padding.left = (int)(fragmentParent.GetWidth() / (keyFragments + 1) - (19.5f));
		// Both values are derived from the parent width divided by keyFragments + 1. With a width
		// of 300 and 2 fragments: padding 80, spacing 66.
		horGroup.spacing = fragmentParent.GetWidth() / (keyFragments + 1) - 34;
		//For as many keys as need to be displayed
		for (int a = 0; a < fragments.Length; a++)
		{
			//If there is more slot than, Active this slot differently
			fragments[a].transform.parent.gameObject.SetActive(a < keyFragments);

			//If the fragment has been collected from plain sight, then is will be unlocked
			if(a < collectedKeyFragments)
				fragments[a].color = unlocked;
			else
				fragments[a].color = locked;
		}
	}

	/// <summary>
	/// Draws without replacement from ten outcomes, so every 10 rolls give exactly the skill-based
	/// number of successes. With a condition value of 45, a = 1..4 pass (10..40 &lt; 45), giving 4
	/// of 10.
	/// </summary>
	bool GetRandomNum()
	{
		// The pool refills only when empty; OnHack clears it so each hack starts a fresh set of
		// ten.
		if(randomNums.Count == 0)
		{
			//Get a random bool bassed on the hacking skill
			for (int a = 1; a < 11; a++)
			{
				if(a * 10 < GameData.intConditions[14].value)
					randomNums.Add(true);
				else
					randomNums.Add(false);
			}
		}

		int tmpInt = Random.Range(0, randomNums.Count);
		bool success = randomNums[tmpInt];

		randomNums.RemoveAt(tmpInt);

		return success;
	}


	//Start the hacking
	public void OnHack()
	{
		// Clearing the pool discards outcomes left over from an earlier hack.
		randomNums.Clear();
		//Disable button
		hack = true;
		hackButton.interactable = false;
		hackButton.gameObject.SetActive(false);
	}

	//When the hacking menu is close
	public void OnClose()
	{
		// The reward icons go back to the pool on close, so SetInfo can fetch them again on the
		// next open. TriggerWracked calls this method, so the player is handed back directly.
		cockpit.input.SwitchToCharacter();
	  if (partIcon != null)
	  {
	    PlayerData.player.playerUIManager.partIconPool.SetPart(partIcon);
	    partIcon = null;
	  }
	  if (templateIcon != null)
	  {
	    PlayerData.player.playerUIManager.partIconPool.SetTemplate(templateIcon);
	    templateIcon = null;
	  }

		// Once hacked, the trigger is disabled and removed from the character, so the cockpit
		// cannot be hacked again.
		if(cockpit.hacked)
		{
			cockpit.triggerCol.enabled = false;
			cockpit.input.character.shipTriggerObjects.Remove(cockpit);
			cockpit.hacked = false;
		}
	}
}
