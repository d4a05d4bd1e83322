/*
 * Each frame, finds every ship inside the bay's box footprint whose hull or any room is below
 * maximum HP, then repairs them. AI ships are repaired every frame. The player ship's rooms are
 * repaired only while the static canRepair flag is set, and the flag clears once every room
 * reports full. While the flag is off, the bay becomes hailable instead and the player ship is
 * dropped from the list. The static repairAmount, canRepair and currentRepairBay are shared by
 * every bay.
 */
using System.Collections.Generic;
using UnityEngine;

public class RepairBay : MonoBehaviour {

	public Vector3 bounds;
	/// <summary>
	/// Static, so every bay uses the same amount for player room repairs.
	/// </summary>
	public static Vector2 repairAmount;
	public Vector2 repairAmountAI = new Vector2(15, 100);

    public Ship playerShip;
    public SceneObject sceneObject;

    public static RepairBay currentRepairBay;
    public static bool canRepair = false;

    public List<ShipHealth> shipsToRepair = new List<ShipHealth>();

    void OnDrawGizmos() {
		Gizmos.DrawWireCube (transform.position, bounds);
    }

    void Start () {
        sceneObject = GetComponent<SceneObject>();
        // Marks this bay's scene object as a repair station.
        sceneObject.sceneObjectData.RepairStation = true;
    }

	/// <summary>
	/// Tests x and z only; height is ignored and the edges are exclusive. With bounds.x 20 at x =
	/// 100, only positions between 90 and 110 pass.
	/// </summary>
	bool ShipInBounds(Vector3 position) {
		if (position.x < transform.position.x + bounds.x / 2) {
			if (position.x > transform.position.x + -bounds.x / 2) {
				if (position.z < transform.position.z + bounds.z / 2) {
					if (position.z > transform.position.z + -bounds.z / 2) {
						return true;
					}
				}
			}
		}
		return false;
	}

	void Update() {
		// Rebuilt from scratch every frame from Sensors.allShipsInScene, skipping null entries.
		shipsToRepair.Clear ();

	    for (int i = 0; i < Sensors.allShipsInScene.Count; i++) {
	        if (Sensors.allShipsInScene[i] == null) continue;
	        if (ShipInBounds(Sensors.allShipsInScene[i].transform.position)) {
	            bool needsRepair = false;
	            if (Sensors.allShipsInScene[i].shipHealth.hp < Sensors.allShipsInScene[i].shipHealth.maxHP)
	            {
	                needsRepair = true;
	            }
	            for (int j = 0; j < Sensors.allShipsInScene[i].shipHealth.roomsHealth.Count; j++) {
	                if (Sensors.allShipsInScene[i].shipHealth.roomsHealth[j].hp <
	                    Sensors.allShipsInScene[i].shipHealth.roomsHealth[j].maxHP) {
	                        needsRepair = true;
	                    }
	            }
	            if(needsRepair) shipsToRepair.Add(Sensors.allShipsInScene[i].shipHealth);
			}
		}

	    // Reset every frame; it ends up true only when a damaged player ship is inside the bay and
	    // canRepair is off.
	    sceneObject.sceneObjectData.canBeHailed = false;
        for (int i = 0; i < shipsToRepair.Count; i++) {
            if(shipsToRepair[i].isPlayerShip) {
                playerShip = shipsToRepair[i].ship;
                // Points to the most recent bay that saw the damaged player ship.
                currentRepairBay = this;
                if (canRepair) {
                    bool fullyRepaired = true;
                    for (int j = 0; j < shipsToRepair[i].roomsHealth.Count; j++) {
                        // fullyRepaired stays true only if every room's Repair call returns true
                        // in this frame.
                        if (shipsToRepair[i].roomsHealth[j].Repair(repairAmount) == false) {
                            if(fullyRepaired == true)fullyRepaired = false;
                        }
                    }
                    if (fullyRepaired == true) canRepair = false;
                } else {
                    sceneObject.sceneObjectData.canBeHailed = true;
                    // Stepping i back after RemoveAt keeps the next entry from being skipped.
                    shipsToRepair.RemoveAt(i);
                    i--;
                }
            }
            else
            {
                // AI ships are repaired every frame without asking, hull and rooms at
                // repairAmountAI.
                shipsToRepair[i].Repair(repairAmountAI);
                for (int j = 0; j < shipsToRepair[i].roomsHealth.Count; j++) {
                    shipsToRepair[i].roomsHealth[j].Repair(repairAmountAI);
                }
            }
        }
    }

}
