/*
 * Holds the list of trade goods and finds one by ID with a linear search.
 */
using System.Collections.Generic;
using UnityEngine;

public class TradeItemData : MonoBehaviour
{
    public List<TradeItem> items = new List<TradeItem>();

    public TradeItem GetItemData(int itemId)
    {        
        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].ID == itemId)
            {
                return items[i];
            }
        }
        
        // An unknown ID yields a placeholder item rather than null, so callers always get an
        // object; its ID stays 0.
        return new TradeItem { ItemName = "Error wrong ID"};
    }
}
