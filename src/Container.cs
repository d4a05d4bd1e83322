/*
 * Keeps up to inventorySize item IDs in inventory and their crate objects in crateInventory, with
 * the two lists aligned by index. AddCrate appends to both lists, and RemoveCrate and EjectItem
 * remove the same index from both, so an index from GetCrateIndex is valid for either list. Crates
 * come from CratePool and go back to it, and each removal fires OnRemoveItem. A crate sits on a
 * free authored crate point or in a vertical stack above the container.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Container : MonoBehaviour
{
	/// <summary>
	/// One authored slot; crate is null while the slot is free and otherwise refers to the crate
	/// sitting there.
	/// </summary>
	[System.Serializable]
	public class CratePoints
	{
		public Transform transform;
		public Crate crate;
	}

	public int inventorySize;
	public List<int> inventory = new List<int> ();
	public List<Crate> crateInventory = new List<Crate>();

	public bool visibleStackingStorage;
	public bool cratesNeedsSorting;
	public List<CratePoints> cratePoints = new List<CratePoints>();

	[EnumFlags]
	public CrateType crateFilter;

	/// <summary>
	/// Random.Range(0, 100) yields 0 to 99, so rolls of 31 to 99 pass and each slot has a 69 in 100
	/// chance to try adding loot; AddItemWithCrate may still reject the item.
	/// </summary>
	public virtual void FillInventory(int lvl)
	{
		for (int i = 0; i < inventorySize; i++)
		{
			if (UnityEngine.Random.Range(0, 100) > 30)
			{
				 AddItemWithCrate(GameData.lootTable.GetItemLoot(0, 100, lvl));
			}
		}
	}

	// Use this for initialization
	public void Start ()
	{
	}
	
	// Update is called once per frame
	public void Update ()
	{
	}

	/// <summary>
	/// Linear scan that returns the first match, so with duplicate IDs the earlier crate wins; null
	/// when nothing matches.
	/// </summary>
	public Crate GetCrateFromID (int itemId)
	{
		for (int i = 0; i < crateInventory.Count; i++)
		{
			if (crateInventory[i].ID == itemId)
			{
				return crateInventory[i];
			}
		}

		return null;
	}
	
	/// <summary>
	/// Same first-match scan as GetCrateFromID but returns the position, or -1 when absent, which
	/// callers test with index &gt;= 0.
	/// </summary>
	public int GetCrateIndex(int itemId)
	{
		for (int i = 0; i < crateInventory.Count; i++)
		{
			if (crateInventory[i].ID == itemId)
			{
				return i;
			}
		}

		return -1;
	}

	public bool RemoveCrate(int itemId)
	{
		int index = GetCrateIndex(itemId);

		if (index >= 0)
		{
			//Purge the crate from CratePoints
			if (cratePoints.Count == inventorySize)
            {
				for (int j = 0; j < cratePoints.Count; j++)
				{
					if (cratePoints[j].crate == crateInventory[index])
					{
						cratePoints[j].crate = null;
					}
				}
			}

			//Re-add crate to pool
			CratePool.instance.AddToPool (crateInventory[index]);
			crateInventory.RemoveAt(index);
            // Restacking runs after the crate has left crateInventory, so the remaining crates
            // close the gap from index 0 upward.
            ResetCratesPositions();
			inventory.RemoveAt(index);
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnRemoveItem);
			
			return true;

		}

		return false;
	}
	
	public bool isCrateAllowed(CrateType type)
	{
		return crateFilter.IsSet(type);
	}

	public bool AddItem (int ID)
	{
		if (inventory.Count < inventorySize)
		{
			inventory.Add(ID);
			
			return true;
		}

		return false;
	}

	public bool AddItemWithCrate (int ID)
	{
		if (crateInventory.Count < inventorySize)
		{
			TradeItem td = GameData.itemData.GetItemData(ID);

			if (!isCrateAllowed(td.type) || td.ID <= 100 /* NO ORE */) { return false; }
			
			Crate c = CratePool.instance.GetFromPool(td);

			if (c != null)
			{
				return AddCrate(c);
			}
		}

		return false;
	}

	public bool AddCrate (Crate crate)
	{
		// The crate is placed before it is appended, so during placement crateInventory.Count
		// equals the new crate's index and serves as its stack height.
		if (crateInventory.Count < inventorySize && isCrateAllowed(crate.type) == true)
		{
			crate.NotPickAble = true;

			inventory.Add(crate.ID);
			
			//Spawning method
            SetCratePosition(crate);

			crateInventory.Add(crate);

			return true;
		}

		return false;
	}

    private void SetCratePosition(Crate crate)
    {
        if (cratePoints.Count == inventorySize)
        {
            for (int j = 0; j < cratePoints.Count; j++)
            {
                if (cratePoints[j].crate == null)
                {
                    crate.SetInContainer(cratePoints[j].transform);
                    cratePoints[j].crate = crate;
                    break;
                }
            }
        }
        else
        {
            // The crate at index n sits at y = 0.5 + n, so the first is at 0.5 and the third at
            // 2.5, the same formula ResetCratesPositions reapplies.
            crate.SetInContainer(transform, new Vector3(0, 0.5f, 0) + Vector3.up * crateInventory.Count);
        }
    }

    private void ResetCratesPositions()
    {
        if (cratesNeedsSorting)
        {
            for (int i = 0; i < crateInventory.Count; i++)
            {
                crateInventory[i].transform.localPosition = new Vector3(0, 0.5f, 0) + Vector3.up * i;
            }
        }
    }

	public void EjectItem (int itemId, Ship ship)
	{
		int index = GetCrateIndex(itemId);

		if (index >= 0)
		{
            //Purge the crate from CratePoints
            if (cratePoints.Count == inventorySize)
            {
                for (int j = 0; j < cratePoints.Count; j++)
                {
                    // Unlike RemoveCrate, this matches by ID rather than by reference and clears
                    // only the first matching point.
                    if (cratePoints[j].crate != null && cratePoints[j].crate.ID == crateInventory[index].ID)
                    {
                        cratePoints[j].crate = null;
                        break;
                    }
                }
            }

			crateInventory[index].gameObject.SetActive(true);
			// The coroutine runs on the crate itself, so it keeps going after the container drops
			// its reference on the next lines.
			crateInventory[index].StartCoroutine(crateInventory[index].EjectSequence(ship));
			crateInventory.RemoveAt(index);

            inventory.RemoveAt(index);
            ResetCratesPositions();

            GameEvents.InvokeGameEvent(GameEvents.EventType.OnRemoveItem);
        }
	}
}
