/*
 * One directional relation to another faction. Its clone copies both value-type fields, so copies
 * change independently.
 */
using UnityEngine;

[System.Serializable]
public class FactionStatus : System.ICloneable {
	public int factionID;
	public Faction.Status status;

	public FactionStatus(int id){
		factionID = id;
	}
	
	object System.ICloneable.Clone(){
		return this.Clone();
	}
	
	public FactionStatus Clone(){
		return (FactionStatus)this.MemberwiseClone();
	}
}
