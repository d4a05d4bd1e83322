/*
 * Picks a random loot id from one tier of three tiered lists. Each Get method rolls a number from
 * min to max inclusive, collects the entries of the clamped tier whose chance reaches the roll
 * into the shared selectedLoot list, and returns one of them at random, or -1 if none qualify.
 * Template loot also skips templates the player has already unlocked.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class LootTable : ScriptableObject {
    bool owned;

    [SerializeField]
    public List<PartTierdLoot> partsLoot = new List<PartTierdLoot>(10);
    [SerializeField]
    public List<TierdLoot> templateLoot = new List<TierdLoot>(10);
    [SerializeField]
    public List<TierdLoot> itemLoot = new List<TierdLoot>();


    List<Loot> selectedLoot = new List<Loot>();
    int randomNum;

    public int GetPartsLoot(int min, int max, int lvl) {
        selectedLoot.Clear();
        // The int overload excludes its maximum, hence max + 1. For example, min 1 and max 100
        // rolls 1 to 100, and an entry with chance 80 qualifies on 80 of those 100 rolls.
        randomNum = Random.Range(min, max + 1);
        // Tiers are clamped to 0 to 9, so partsLoot needs ten entries for levels of 9 or more.
        lvl = Mathf.Clamp(lvl, 0, 9);

        for (int i = 0; i < partsLoot[lvl].loot.Count; i++) {
            if (partsLoot[lvl].loot[i].chance >= randomNum) {
                selectedLoot.Add(partsLoot[lvl].loot[i]);
            }
        }

        if (selectedLoot.Count > 0) {
            // Every eligible entry has the same chance of being returned, whatever its chance
            // value.
            return selectedLoot[Random.Range(0, selectedLoot.Count)].id;
        }

        return -1;
    }

    public int GetTemplateLoot(int min, int max, int lvl)
    {
        selectedLoot.Clear();
        randomNum = Random.Range(min, max + 1);
        lvl = Mathf.Clamp(lvl, 0, 9);

        for (int i = 0; i < templateLoot[lvl].loot.Count; i++) {
            // Reset for each entry so that ownership of one template does not carry over to the
            // next.
            owned = false;

            for (int ii = 0; ii < PlayerData.templatesInventory.Count; ii++) {
                if (PlayerData.templatesInventory[ii].ID == templateLoot[lvl].loot[i].id && PlayerData.templatesInventory[ii].unlocked) {
                    owned = true;
                }
            }

            if (templateLoot[lvl].loot[i].chance >= randomNum && !owned) {
                selectedLoot.Add(templateLoot[lvl].loot[i]);
            }
        }

        if (selectedLoot.Count > 0) {
            return selectedLoot[Random.Range(0, selectedLoot.Count)].id;
        }

        return -1;
    }

    public int GetItemLoot(int min, int max, int lvl) {
        selectedLoot.Clear();
        randomNum = Random.Range(min, max + 1);
        // Unlike the other two lists, item tiers clamp to the list's actual size.
        lvl = Mathf.Clamp(lvl, 0, itemLoot.Count - 1);

        for (int i = 0; i < itemLoot[lvl].loot.Count; i++) {
            if (itemLoot[lvl].loot[i].chance >= randomNum) {
                selectedLoot.Add(itemLoot[lvl].loot[i]);
            }
        }

        if (selectedLoot.Count > 0) {
            return selectedLoot[Random.Range(0, selectedLoot.Count)].id;
        }

        return -1;
    }

    [System.Serializable]
    public class TierdLoot {
        public List<Loot> loot = new List<Loot>();
    }

    [System.Serializable]
    public class PartTierdLoot {
        public List<PartLoot> loot = new List<PartLoot>();
    }
}
