/*
 * Station scene object listing its NPCs by role; RestockShops resets every job board's jobs and
 * resupplies every shop and part shop.
 */
using UnityEngine;
using System.Collections.Generic;

public class StationSceneObject : SceneObject {
	
	public GameObject childStation;	
	public List<NPC> npcs = new List<NPC>();
	public List<NPC> shops = new List<NPC>();
	public List<NPC> partShops = new List<NPC>();
	public List<NPC> jobBoards = new List<NPC>();
	
	public void RestockShops()
	{		
		// Entries are cast to their concrete type, so each list must hold only that subtype or the
		// cast throws.
		for(int i = 0; i < jobBoards.Count; i++)
		{				
			((JobBoard)jobBoards[i]).ResetJobs();			
		}
		
		for(int i = 0; i < shops.Count; i++)
		{				
			((NPCShop)shops[i]).Resupply();
		}
		
		for(int i = 0; i < partShops.Count; i++)
		{				
			((NPCPartShop)partShops[i]).Resupply();
		}
	}
}
