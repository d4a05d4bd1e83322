/*
 * On every enable, rebuilds two parallel text columns, names in labels and values in stats, with
 * one line per Generic int condition except key 1.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PlayerStats : MonoBehaviour {

	public Text labels;
	public Text stats;

	void OnEnable() 
	{
		labels.text = string.Empty;
		stats.text = string.Empty;
		// Each match appends to both texts, so their lines stay aligned.
		foreach (KeyValuePair<int, EventTreeSystem.EventTree.IntCondition> pairs in GameData.intConditions)
		{
			if(pairs.Value.category == "Generic" && pairs.Key != 1)
			{
				
				labels.text += pairs.Value.name + "\n";
				stats.text += pairs.Value.value + "\n";
			}
		}
	}
}
