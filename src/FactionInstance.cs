/*
 * Gives an object its own copy of a faction's relations, cloned from the shared faction list in
 * GameData so changes stay local to this instance. Status lookups and updates work on that copy. A
 * comparison with another instance works out mutual hostility with a surrender exception, and a
 * coroutine can restore the original relations after a delay. It can also pick a random faction
 * that is hostile to it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class FactionInstance{
	public int factionID = -1;
	public List<FactionStatus> otherFactionStatus = new List<FactionStatus>();
	public bool useCustomStatus = false;
    /// <summary>
    /// Set while ResetStatusOverTime is waiting, so repeated calls during the delay do not start a
    /// second timer.
    /// </summary>
    public bool triggerd = false;
    public FactionInstance() { }

	public FactionInstance(int ID){
		factionID = ID;
		ResetStatusToOriginalFaction();
	}

	public FactionInstance(string name){
		factionID = StringToID.IDofName(GameData.factionNames, name);
		ResetStatusToOriginalFaction();
	}

    public IEnumerator ResetStatusOverTime() {
        if (!triggerd) {
            triggerd = true;
            yield return new WaitForSeconds(60f);
            ResetStatusToOriginalFaction();
            triggerd = false;
        }
        yield return null;
    }

	public void ResetStatusToOriginalFaction(){
		for(int a = 0; a < GameData.factions.exsitingFactions.Count; a++){
			if(GameData.factions.exsitingFactions[a].factionID == factionID){
				// Each entry is cloned so that edits through SetFactionStatus do not change the
				// shared faction data. With no matching ID the current list is kept.
				otherFactionStatus = GameData.factions.exsitingFactions[a].otherFactionStatus.ConvertAll((item) => item.Clone());
			}
		}
	}
	
	public Faction.Status GetFactionStatus(int ID){
		for(int a = 0; a < otherFactionStatus.Count; a++){
			if(otherFactionStatus[a].factionID == ID){
				return otherFactionStatus[a].status;
			}
		}
		return Faction.Status.Neutral;
	}

	/// <summary>
	/// Does nothing when this instance has no entry for ID.
	/// </summary>
	public void SetFactionStatus(int ID, Faction.Status newStatus){
		for(int a = 0; a < otherFactionStatus.Count; a++){
			if(otherFactionStatus[a].factionID == ID){
				otherFactionStatus[a].status = newStatus;
				break;
			}
		}
	}

	public Faction.Status GetFactionStatusCompared(FactionInstance f, ShipBase ship = null){
        bool surrendered = false;
        if (ship != null && ship.shipHealth != null) {
            surrendered = ship.shipHealth.surrendered;
        }

        for (int a = 0; a < otherFactionStatus.Count; a++){
			if(otherFactionStatus[a].factionID == f.factionID){
				Faction.Status thisAwayStatus = f.GetFactionStatus(factionID);
				if(otherFactionStatus[a].status == thisAwayStatus){
					return thisAwayStatus;
				}else{
                    // A surrendered ship turns disagreement into Neutral, but agreed statuses,
                    // including mutual Hostile, are still returned unchanged.
                    if (surrendered) {
                        return Faction.Status.Neutral;
                    }
					if(thisAwayStatus == Faction.Status.Hostile || otherFactionStatus[a].status == Faction.Status.Hostile){
						return Faction.Status.Hostile;
					}
					if(thisAwayStatus == Faction.Status.Friendly || otherFactionStatus[a].status == Faction.Status.Friendly){
						return Faction.Status.Friendly;
					}
					return Faction.Status.Neutral;
				}
			}
		}
		return Faction.Status.Neutral;
	}

    public FactionInstance GetRandomEnemyFaction() {
        List<int> hostileFactions = new List<int>();
        // The loop starts at index 1, so the first listed faction is never chosen, and two
        // specific IDs are also excluded. Hostility is judged from each faction's shared view
        // compared with this instance.
        for (int a = 1; a < GameData.factions.exsitingFactions.Count; a++) {
            if (GameData.factions.exsitingFactions[a].factionID != 94233 && GameData.factions.exsitingFactions[a].factionID != 99285) {
                if (GameData.factions.exsitingFactions[a].GetFactionStatusCompared(this) == Faction.Status.Hostile) {
                    hostileFactions.Add(GameData.factions.exsitingFactions[a].factionID);
                }
            }
        }
        // If no faction is hostile, the list is empty and null is returned.
        if (hostileFactions.Count == 0) {
            return null;
        }
        return new FactionInstance(hostileFactions[Random.Range(0,hostileFactions.Count)]);
    }
}
