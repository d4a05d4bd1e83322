/*
 * Shop data with a list of trade items. The serialized list is for the editor; a deep-copied list
 * is used in play mode, and supplierList picks between them by whether the game is running. Prices
 * are an item's base value times its sell or buy modifier, truncated to an int.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class NPCShopScriptableObject : NPCScriptableObject
{
    [SerializeField]
    List<NpcStandardItem> SupplierList = new List<NpcStandardItem>();
    List<NpcStandardItem> localSupplierList = new List<NpcStandardItem>();

    public List<NpcStandardItem> supplierListBase
    {
        get
        {
            return SupplierList;
        }
    }

    /// <summary>
    /// Copies through XmlSerializer in memory, so the object's type must be XML-serializable; null
    /// gives null.
    /// </summary>
    public static System.Object DeepClone(System.Object obj)
    {
        if (obj == null)
        {
            return null;
        }
        System.Object cloneObj = null;
        MemoryStream ms = new MemoryStream();
        XmlSerializer xs = new XmlSerializer(obj.GetType());
        xs.Serialize(ms, obj);
        ms.Position = 0;
        cloneObj = xs.Deserialize(ms);
        ms.Close();
        return cloneObj;
    }

    public List<NpcStandardItem> supplierList
    {
        get
        {
            if (Application.isPlaying)
            {
                return localSupplierList;
            }
            else
            {
                return SupplierList;
            }
        }
        set
        {
            if (Application.isPlaying)
            {
                localSupplierList = value;
            }
            else
            {
                SupplierList = value;
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        // A copy, so play-mode stock changes leave the asset's list as it is.
        localSupplierList = (List<NpcStandardItem>)DeepClone(SupplierList);
    }

    /// <summary>
    /// The first entry with a matching id wins; an id the shop doesn't list gives null.
    /// </summary>
    public NpcStandardItem GetTradeItem(int id)
    {
        for (int i = 0; i < supplierList.Count; i++)
        {
            if (supplierList[i].itemID == id)
            {
                return supplierList[i];
            }
        }
        return null;
    }


    public int GetSellCost(int id)
    {

        NpcStandardItem tradeItem = GetTradeItem(id);
        if (tradeItem == null)
        {

            // Unlisted items price at 0, with no fallback cost.
            return 0;
        }
        return (int)(tradeItem.baseValue * tradeItem.sellPriceModifier);
    }

    public int GetBuyCost(int id)
    {
        NpcStandardItem tradeItem = GetTradeItem(id);
        if (tradeItem == null)
        {

            return 0;
        }
        return (int)(tradeItem.baseValue * tradeItem.buyPriceModifier);
    }
}
