/*
 * Describes one item an NPC trades, with stock limits and price modifiers; its base price is
 * looked up in the global trade item list by itemID.
 */
using UnityEngine;

[System.Serializable]
public class NpcStandardItem
{
    public string itemName;
    public int itemID;
    public bool sellsItem;
    public bool buysItem;
    public int amount;
    int maxAmount;
    public float sellPriceModifier = 1;
    public float buyPriceModifier = 1;

    public virtual float baseValue 
    {
        get
        {
            // Linear search: the first item with a matching ID gives its scaled BaseValue, and an
            // unknown ID is priced at 0.
            for (int i = 0; i < GameData.itemData.items.Count; i++)
            {
                if(GameData.itemData.items[i].ID == itemID)
                {
                    return GameData.itemData.items[i].BaseValue;
                }
            }
            return 0;
        }
    }

    public int MaxAmount
    {
        get
        {
            return maxAmount;
        }

        set
        {
            maxAmount = value;
        }
    }
}
