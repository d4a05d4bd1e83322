/*
 * Repair screen for a ship: a 0–100 slider sets the health percentage to repair up to, and the
 * cost and button state refresh on each change. Cost and repair take one of two paths. With no
 * live shipHealth, they read and write the ship's saved template stats directly. With one, they
 * price against live hull and room health and hand the healing to RepairBay.
 */
using UnityEngine;
using UnityEngine.UI;
using EventTreeSystem;
public class RepairUI : MonoBehaviour {
	public Button repairButton;
	public Slider amount;
	public Text amountText;
	public Text cost;
	public Ship currentShip;
	public bool notShipyard = false;

	/// <summary>
	/// Outside a shipyard the slider opens at full repair, inside a shipyard at zero; OnValueChange
	/// is called directly so the labels refresh even when the value does not change.
	/// </summary>
	void OnEnable(){
		if(notShipyard){
			amount.value = 100;
			OnValueChange(100);
		}else{
			amount.value = 0;
			OnValueChange(0);
		}
	}

	public void Close(){
		PlayerUIManager.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShipUI);
	}

	public void OnValueChange(float value){
		amountText.text = Mathf.Round(value).ToString();
		int c = CalulateRepairCost(value);
		cost.text = c.ToString();

		// Enabled only when the cost is positive and strictly below the player's money.
		repairButton.interactable = c < PlayerData.Money && c > 0;
	}

	/// <summary>
	/// Cost is half the total health missing below the slider's target; each part already at or
	/// above the target adds nothing. E.g. a 50% target on 200 max HP with 60 HP misses 40 and
	/// costs 20. The sum is truncated before halving, so 41.6 becomes 41, then 20.
	/// </summary>
	public int CalulateRepairCost(float valueAmount){
		float cost = 0;
		if(currentShip == null)return 0; 

		if(currentShip.shipHealth == null){
			Template tempPlate = PlayerData.GetTempalte(currentShip.shipGrid.TemplateID);
			if(tempPlate != null){
				if(tempPlate.shipStats.hpHull < tempPlate.shipStats.maxHpHull * (amount.value / 100f)){
					cost += (tempPlate.shipStats.maxHpHull * (amount.value / 100f)) - tempPlate.shipStats.hpHull;
				}

				for(int i = 0; i < tempPlate.shipStats.hpRooms.Count; i++){

					if(tempPlate.shipStats.hpRooms[i] < tempPlate.shipStats.maxHpRooms[i] * (amount.value / 100f)){
						cost += (tempPlate.shipStats.maxHpRooms[i] * (amount.value / 100f)) - tempPlate.shipStats.hpRooms[i];
					}
				}

				return (int)cost/2;
			}

			return 0;
		}else{


			if(currentShip.shipHealth.hp < currentShip.shipHealth.maxHP * (amount.value / 100f)){
				cost += (currentShip.shipHealth.maxHP * (amount.value / 100f)) - currentShip.shipHealth.hp;
			}

			for(int i = 0; i < currentShip.shipGrid.rooms.Count; i++){

				if(currentShip.shipGrid.rooms[i].roomHealth.hp < currentShip.shipGrid.rooms[i].roomHealth.maxHP * (amount.value / 100f)){
					cost += (currentShip.shipGrid.rooms[i].roomHealth.maxHP * (amount.value / 100f)) - currentShip.shipGrid.rooms[i].roomHealth.hp;
				}
			}

			return (int)cost/2;
		}
	}

	public void RepairShip(){
		PlayerData.TakeMoney(CalulateRepairCost(amount.value), true);

		if(currentShip.shipHealth == null){
			Template tempPlate = PlayerData.GetTempalte(currentShip.shipGrid.TemplateID);
			if(tempPlate != null){
				if(tempPlate.shipStats.hpHull < tempPlate.shipStats.maxHpHull * (amount.value / 100f)){
					tempPlate.shipStats.hpHull = tempPlate.shipStats.maxHpHull * (amount.value / 100f);
				}

				for(int i = 0; i < tempPlate.shipStats.hpRooms.Count; i++){

					if(tempPlate.shipStats.hpRooms[i] < tempPlate.shipStats.maxHpRooms[i] * (amount.value / 100f)){
						tempPlate.shipStats.hpRooms[i] = tempPlate.shipStats.maxHpRooms[i] * (amount.value / 100f);
						// A room counts as no longer broken once its health reaches at least 10%
						// of its maximum.
						if(tempPlate.shipStats.hpRooms[i] >= tempPlate.shipStats.maxHpRooms[i] * 0.1f){
							tempPlate.shipStats.brokenRooms[i] = false;
						}
					}
				}
			}
		}else{
			// Live ships are not healed here: RepairBay receives 15 together with the slider
			// percent, plus permission to repair, and the view returns to the ship screen.
			RepairBay.repairAmount = new Vector2(15, amount.value);
			RepairBay.canRepair = true;
			PlayerUIManager.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.ShipUI);
		}
		// Money was taken at the top, so the slider is reset for the next use.
		amount.value = 0;
	}
}
