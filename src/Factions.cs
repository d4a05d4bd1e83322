/*
 * Asset holding all known factions, with lookups by ID and a one-way status change between two of
 * them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Factions : ScriptableObject {
	public List<Faction> exsitingFactions = new List<Faction>();
	
	public int GetFactionIndex(int id){
        for(int a = 0; a < exsitingFactions.Count; a++){
            if (exsitingFactions[a].factionID == id) {
                return a;
            }
        }
        // An unknown ID falls back to index 0, so ChangeAllFactionStatus then edits the first
        // faction.
        return 0;
	}

	public void ChangeAllFactionStatus(Faction.Status status, int fromID, int targetID) {
		int index = GetFactionIndex(fromID);
		for(int a = 0; a < exsitingFactions[index].otherFactionStatus.Count; a++){
			if(exsitingFactions[index].otherFactionStatus[a].factionID == targetID){
				exsitingFactions[index].otherFactionStatus[a].status = status;
			}
		}
	}

	public Faction GetFaction(int ID){
		for(int a = 0; a < exsitingFactions.Count; a++){
			if(exsitingFactions[a].factionID == ID){
				return exsitingFactions[a];
			}
		}
		// Returns null when no faction has this ID.
		return null;
	}
}
