/*
 * Shop data for an NPC trading ship parts, holding a supplier list of priced items. The serialized
 * list is the one edited in the editor; in play mode, Reset makes a deep copy, which the
 * supplierList property reads and writes instead. Prices are an item's base value times its sell
 * or buy modifier. Items this supplier does not list fall back to the global placeable cost.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

public class NPCPartShopScriptableObject : NPCScriptableObject
{

    public ShipPlaceableObjectType PartType;
    public bool exludeFromAutoBalance = false;
    public bool dontChangeTiers = false;

    public int[] shopTiers;

    [SerializeField]
    List<NpcPartStandardItem> SupplierList = new List<NpcPartStandardItem>();
    List<NpcPartStandardItem> localSupplierList = new List<NpcPartStandardItem>();

    /// <summary>
    /// Copies an object by writing it to memory with XmlSerializer and reading it back, so its type
    /// must be XML-serializable; null gives null.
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

    public List<NpcPartStandardItem> supplierListBase
    {
        get
        {
            return SupplierList;
        }
    }

    /// <summary>
    /// Returns the play-mode copy while the game runs and the serialized list in the editor, so the
    /// same calls work in both.
    /// </summary>
    public List<NpcPartStandardItem> supplierList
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
                Debug.Log("test1");
                localSupplierList = value;
            }
            else
            {
                Debug.Log("test2");
                SupplierList = value;
            }
        }
    }

    public override void Reset()
    {
        base.Reset();
        // A copy, so play-mode changes to entries leave the serialized list as it is.
        localSupplierList = (List<NpcPartStandardItem>)DeepClone(SupplierList);
    }

    /// <summary>
    /// Linear scan: the first entry with the id wins, and null means this supplier does not list
    /// it.
    /// </summary>
    public NpcPartStandardItem GetTradeItem(int id)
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

        NpcPartStandardItem tradeItem = GetTradeItem(id);
        if (tradeItem == null)
        {
            // Items this supplier does not list are priced from the global placeable cost, e.g.
            // cost 100: the trader sells for 110 and buys for 90.
            ShipObjectPlaceable soP = Assets.GetShipObjectPlaceable(id);
            if (soP != null)
            {
                //sell a profit if you want to buy it back
                return (int)(soP.cost * 1.1f);
            }
            else
            {
                // A missing item prices at 0 instead of failing.
                Debug.LogError("Cant find item: " + id);
                return 0;
            }
        }
        // The product is truncated toward zero, e.g. base 99 with modifier 1.5 gives 148.5,
        // returned as 148.
        return (int)(tradeItem.baseValue * tradeItem.sellPriceModifier);
    }

    public int GetBuyCost(int id)
    {
        NpcPartStandardItem tradeItem = GetTradeItem(id);
        if (tradeItem == null)
        {
            ShipObjectPlaceable soP = Assets.GetShipObjectPlaceable(id);
            if (soP != null)
            {
                //sell at a loss
                return (int)(soP.cost * 0.9f);
            }
            else
            {
                Debug.LogError("Cant find item: " + id);
                return 0;
            }
        }
        return (int)(tradeItem.baseValue * tradeItem.buyPriceModifier);
    }
}
