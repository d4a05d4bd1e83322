using UnityEngine;

//! Defines a value and information type for a trade good.
/*!
 * It is intended to be primarily used as a value/metadata side for inventories,
 * allowing code to take care of object logic.
*/
[System.Serializable]
public class TradeItem
{
    [Header("General info")]
    public string itemName;
    /// <summary>
    /// At runtime the name becomes a localisation key: upper-cased, dots removed, spaces turned to
    /// underscores. In the editor the raw name is shown.
    /// </summary>
    public string ItemName
    {
        get
        {
            if(Application.isPlaying)
            {
                return Language.Get(itemName.ToUpper().Replace(".", string.Empty).Replace(' ', '_'), "TRADE_GOODS");
            }
            else
            {
                return itemName;
            }
        }
        set
        {
            itemName = value;
        }
    }
    public string ItemDescription
    {
        get
        {
            // Uses the same key as ItemName, looked up in the description table.
            return Language.Get(itemName.ToUpper().Replace(".", string.Empty).Replace(' ', '_'), "TRADE_GOODS_DESC");
        }
    }
    public Sprite icon;
    public CrateType type;
    public Color bracketColor;

    public int ID;
    public int[] lootLevels; //! What levels the good is commonly found/spawned at.

    [Header("Economic info")]
    [Tooltip("Base value (price) for this particular item. (Actual price will be dynamic based on this value)")]
    public float baseValue; //! Base price value.
    /// <summary>
    /// The stored base value, scaled by the ship-class money stat and the trade-good money
    /// modifier.
    /// </summary>
    public float BaseValue
    {
        get {
            return GameData.shipClasses.GetStat(baseValue, ShipClasses.StatModType.Money) * GameData.shipClasses.tradeGoodMoneyMod;
        }
        set
        {
            baseValue = value;
        }
    }
}

[System.Serializable]
public class InventoryItem
{
    public int itemID;
    public int amount;
}
