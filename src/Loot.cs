/*
 * Serializable loot entries holding an id, a name and a chance threshold; PartLoot adds a part
 * type and an amount.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Loot {
    public int id;
    /// <summary>
    /// LootTable treats this as a threshold: an entry is eligible when chance is at least the
    /// rolled number.
    /// </summary>
    public int chance;
    public string name;

    public Loot() {
    }

    public Loot(int id, string name) {
        this.id = id;
        this.name = name;
    }
}

[System.Serializable]
public class PartLoot : Loot {
    public ShipPlaceableObjectType type;
    public int amount;

    public PartLoot(int id, string name, ShipPlaceableObjectType type, int amount) {
        this.id = id;
        this.name = name;
        this.type = type;
        this.amount = amount;
    }
}
