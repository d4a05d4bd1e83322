/*
 * Holds a faction's ID, name and its status toward other factions, and resolves a mutual status by
 * combining its own view with another instance's view.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Faction{
	public enum Status{Neutral, Hostile, Friendly};
	public int factionID;
	public string name = "New faction";
	public List<FactionStatus> otherFactionStatus = new List<FactionStatus>();

	public Faction(int id){
		factionID = id;
	}

	public Status GetFactionStatus(int ID){
		for(int a = 0; a < otherFactionStatus.Count; a++){
			if(otherFactionStatus[a].factionID == ID){
				return otherFactionStatus[a].status;
			}
		}
		return Status.Neutral;
	}

	/// <summary>
	/// Equal views are returned as they are; otherwise Hostile beats Friendly, which beats Neutral.
	/// For example, Friendly against Hostile gives Hostile, and Friendly against Neutral gives
	/// Friendly. Without an entry for f the result is Neutral.
	/// </summary>
	public Status GetFactionStatusCompared(FactionInstance f){
		for(int a = 0; a < otherFactionStatus.Count; a++){
			if(otherFactionStatus[a].factionID == f.factionID){
				Status thisAwayStatus = f.GetFactionStatus(factionID);
				if(otherFactionStatus[a].status == thisAwayStatus){
					return thisAwayStatus;
				}else{
					if(thisAwayStatus == Status.Hostile || otherFactionStatus[a].status == Status.Hostile){
						return Status.Hostile;
					}
					if(thisAwayStatus == Status.Friendly || otherFactionStatus[a].status == Status.Friendly){
						return Status.Friendly;
					}
					return Status.Neutral;
				}
			}
		}
		return Status.Neutral;
	}
}
