/*
 * Lootable dead pilot: Init rolls its money from the parent ship's level, a first Trigger shows
 * the dead pilot UI, and a second Trigger while that UI is open calls LootPilot, which pays out,
 * counts any key fragment and hands control back to the character.
 */
using UnityEngine;
using RootMotion.FinalIK;

public class DeadPilot : ShipObject
{
	int money;
	public bool hasKeyFragment;
	Ship parentShip;

	InputObject input;

	public Ship ParentShip { get { return parentShip; } }

	public void Init(Ship parentShip)
	{
		// Pays a random 10% to 40% of the money stat for the level above the ship's own.
		money = (int)(GameData.shipClasses.GetStat(parentShip.lvl + 1, ShipClasses.StatModType.Money) * Random.Range(0.1f, 0.4f));
		this.parentShip = parentShip;
		hasKeyFragment = false;
	}

	public void LootPilot()
	{
		if(hasKeyFragment)
		{
			parentShip.collectedKeyFragments++;
			GameEvents.InvokeGameEvent(GameEvents.EventType.OnFoundHackKey);
		}

		PlayerData.GiveMoney(money, true);

		input.SwitchToCharacter();
		triggerCol.enabled = false;
		input.character.shipTriggerObjects.Remove(this);
	}

	public override void Trigger(InputObject input)
	{
		if(this.input == null || input.playerUIManager.currentUI != PlayerUIManager.ActiveUI.DeadPilotUI)
		{
			this.input = input;
			this.input.playerUIManager.deadPilotUI.SetInfo(this, money, hasKeyFragment);
			this.input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.DeadPilotUI);
		}
		else
		{
			LootPilot();
		}
	}
}
