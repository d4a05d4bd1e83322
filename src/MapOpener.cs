/*
 * Enables the station map tab only while PlayerData.currentStation is set, and otherwise forces
 * the sector map on.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapOpener : MonoBehaviour {

    public Toggle stationMap;
    public Toggle sectorMap;

    void OnEnable() {
        if(PlayerData.currentStation == null) {
            stationMap.isOn = false;
            sectorMap.isOn = true;
        } else {
            stationMap.isOn = true;
            sectorMap.isOn = false;
        }
    }

    void Update() {
        stationMap.interactable = PlayerData.currentStation != null;
        if(PlayerData.currentStation == null && stationMap.isOn) {
            stationMap.isOn = false;
            sectorMap.isOn = true;
        }
    }
}
