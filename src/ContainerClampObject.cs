/*
 * Holds a cargo container on a ship part. The container is either assigned directly or, when
 * ejectableContainer is set, taken from the crate pool during FillInventory and clamped at
 * clampPos. The container is added to the ship's containers list on OnPlace or on filling and
 * removed on DestroyObject. Trigger toggles the inventory UI, loadAmmo and reloadRepairGun use up
 * a crate by item id to refill weapons, and when the room is destroyed the items or the whole
 * ejectable container are thrown out.
 */
using UnityEngine;

public class ContainerClampObject : ShipObjectPlaceable
{
    /// <summary>
    /// Origin of the ray that returnClamp casts along this transform's negative right axis.
    /// </summary>
    public Transform containerClampingPosition;

    public Container container;

    public AudioSource ammoReload;

    public AudioSource repairReload;

    public bool ejectableContainer;

    public Transform clampPos;

    public override void Init(bool switchLayer)
    {
        base.Init(switchLayer);
        // Resolved from the root at Init, so FillInventory can read parentShip.lvl before OnPlace
        // runs.
        parentShip = transform.root.GetComponent<Ship>();
    }

    /// <summary>
    /// The parameter differs from the field of the same stem. An existing container is filled only
    /// when the parameter is false; otherwise the pooled path runs if the field is set, and it
    /// replaces container.
    /// </summary>
    public void FillInventory(bool ejectableContainers)
    {
        if (container != null && !ejectableContainers)
        {
            // The integer Random.Range excludes its upper bound, so a ship at lvl 5 fills at level
            // 3 or 4.
            container.FillInventory(UnityEngine.Random.Range(parentShip.lvl - 2, parentShip.lvl));
        }
        else if (ejectableContainer == true)
        {
            EjectableContainer ejectableContainer = CratePool.instance.getFromPool(false);

            // When the pool returns nothing, the clamp stays empty and nothing is registered.
            if (ejectableContainer != null)
            {
                container = ejectableContainer;

                ((EjectableContainer)ejectableContainer).SetContainer(clampPos, (Mathf.RoundToInt(this.transform.localEulerAngles.y) == 90), this);
                ejectableContainer.FillInventory(UnityEngine.Random.Range(parentShip.lvl - 2, parentShip.lvl));

                ((Ship)parentShip).containers.Add(container);
            }
        }
    }

    public override void OnPlace(Ship parentShip)
    {
        base.OnPlace(parentShip);

        if (container != null)
        {
            parentShip.containers.Add(container);
        }

        this.parentShip = parentShip;
    }

    public override void DestroyObject(ref ShipGrid shipGrid, bool updateWalls, bool givePart)
    {
        ((Ship)parentShip).containers.Remove(container);

        // The container is removed from the ship list before the base destroy runs.
        base.DestroyObject(ref shipGrid, updateWalls, givePart);
    }

    public ContainerClampObject returnClamp(Container containerToCheck)
    {
        if (containerClampingPosition != null)
        {
            Debug.DrawRay(containerClampingPosition.transform.position, -containerClampingPosition.transform.right * 20);

            // Only an empty clamp can match. The first hit within 20 units on the given layer mask
            // must be the container being checked.
            if (container == null && Physics.Raycast(containerClampingPosition.transform.position, -containerClampingPosition.transform.right, out RaycastHit hit, 20f, 2097152))
            {
                print(hit.transform + "/" + containerToCheck.transform);
                if (hit.transform == containerToCheck.transform)
                {
                    return this;
                }
            }
        }

        return null;
    }

    public override void OnRoomDestroyed()
    {
        if (!ejectableContainer)
        {
            // Runs from the last index down, which keeps the remaining indices valid if ejecting
            // shrinks the inventory.
            for (int i = container.inventory.Count - 1; i >= 0; i--)
            {
                EjectItem(container.inventory[i]);
            }
        }
        else
        {
            if (container != null)
            {
                ((EjectableContainer)container).EjectContainer();
            }
        }
    }

    public override void Trigger(InputObject input)
    {
        // Acts as a toggle: it opens the inventory view of this container, or returns to the
        // character if that view is already open.
        if(input.playerUIManager.currentUI != PlayerUIManager.ActiveUI.InventoryUI)
        {
            input.character.SwitchToItem(-1);
            input.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.InventoryUI);
            input.playerUIManager.inventoryUI.viewContainerInventory(container, this);
        }
        else
        {
            input.SwitchToCharacter();
        }
    }

    public void loadAmmo(int itemId)
    {
        // Every weapon in every group is refilled to maxAmmo, and defence ammo is refilled too.
        // itemId only picks which crate is removed.
        for (int i = 0; i < ((Ship)parentShip).shipGrid.weaponGroups.Count; i++)
        {
            for (int j = 0; j < ((Ship)parentShip).shipGrid.weaponGroups[i].weapons.Count; j++)
            {
                ((Ship)parentShip).shipGrid.weaponGroups[i].weapons[j].ammo = ((Ship)parentShip).shipGrid.weaponGroups[i].weapons[j].maxAmmo;
            }
        }

        parentShip.defenceAmmo = parentShip.maxDefenceAmmo;

        container.RemoveCrate(itemId);

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnReloadAmmo);

        if (ammoReload != null)
        {
            ammoReload.Play();
        }
    }

    public void reloadRepairGun(int itemId)
    {
        // Default of 33 for any other crate id. The two ids below give 100 and 66.
        int ammoCount = 33;

        if (itemId == 53670)
        {
            ammoCount = 100;
        }
        else if (itemId == 55021)
        {
            ammoCount = 66;
        }

        // Added to slot 0 of the player's items with no upper limit applied here.
        PlayerData.player.character.items[0].ammo += ammoCount;

        container.RemoveCrate(itemId);

        GameEvents.InvokeGameEvent(GameEvents.EventType.OnReloadRepairgun);

        if (repairReload != null)
        {
            repairReload.Play();
        }
    }
  
    public void EjectItem(int itemId)
    {
        container.EjectItem(itemId, (Ship)parentShip);
    }

}
