/*
 * Lets the player pick a boost type with toggles whose index equals the BoostType value: OpenUI,
 * which must run before OnToggle, ticks the ship's type and disables engines it lacks; OnToggle
 * stores the ticked index on the ship and in PlayerData.
 */
using UnityEngine;
using UnityEngine.UI;

public class EngineUI : MonoBehaviour {
	public Toggle[] toggles;
	Ship ship;
	public void OpenUI(Ship ship){
		this.ship = ship;
		toggles[(int)ship.boostType].isOn = true;

		for(int i = 0; i < ship.hasEngine.Length; i++){
			toggles[i].interactable = ship.hasEngine[i] > 0;
			if(toggles[i].isOn && !toggles[i].interactable){
				for(int j = 0; j < ship.hasEngine.Length; j++){
					if(ship.hasEngine[j] > 0){
						toggles[j].isOn = true;
					}
				}
			}
		}
	}

	public void OnToggle(){
		for(int i = 0; i < toggles.Length; i++){
			if(toggles[i].isOn){
				ship.boostType = (EngineObject.BoostType)i;
				PlayerData.boostType = ship.boostType;
			}
		}
	}

	public void Close(){
		PlayerUIManager.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
	}
}
