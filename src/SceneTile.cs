/*
 * Serializable flags for one sector grid tile: mission spawn, random encounter and blocked.
 */
using UnityEngine;

[System.Serializable]
public class SceneTile
{		
	public enum Type{Mission,Encounter};
	public bool missionSpawn;
	public bool randomEncounter;
	public bool blocked;
}
