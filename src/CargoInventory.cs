/*
 * Builds the cargo list UI from the containers of the player's owned ship. The list has two
 * layouts: one UI group per container, or one flat list that merges all containers. In both,
 * identical item IDs share a single button and its quantity goes up. The list is rebuilt on enable
 * and whenever the add-item or remove-item game events fire. viewContainerInventory sets the clamp
 * that the rows' eject buttons use. viewItemInContainer fills the detail icon and texts, and
 * ResetProperties clears them again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CargoInventory : MonoBehaviour {
	public ContainerUIGroup buttonGroupPrefab;
	public InventoryButton buttonPrefab;
	public Transform contentObject;
    public InventoryItem currentItem;
    public Image itemIconImage;
    public Text itemTitleText;
    public Text itemDescriptionText;
    public Container currentContainer;
    /// <summary>
    /// Holds the icon's starting sprite, taken in Start, so ResetProperties can put it back after
    /// an item has been viewed.
    /// </summary>
    private Sprite tempSprite;
    /// <summary>
    /// Chooses which layout updateInventoryList rebuilds. It stays false, the flat item list, until
    /// updateContainerMode is called with true.
    /// </summary>
    private bool containerMode;
    /// <summary>
    /// Read only when an eject button is clicked, so rows built before viewContainerInventory runs
    /// still eject through the clamp that is current at click time.
    /// </summary>
    private ContainerClampObject currentClamp;

    /// <summary>
    /// Tracks what the next rebuild has to destroy. In container mode each entry owns a group
    /// object. In item-list mode the single entry has no group and its buttons sit directly under
    /// contentObject.
    /// </summary>
    public List<ContainerUI> buttonGroups = new List<ContainerUI>();

	void Start () {
        if (itemIconImage != null){ tempSprite = itemIconImage.sprite; }
        if (itemTitleText != null) { itemTitleText.text = string.Empty; }
        if (itemDescriptionText != null) { itemDescriptionText.text = string.Empty; }
    }

    /// <summary>
    /// The list is filled immediately, so it is current even if items changed while the object was
    /// disabled; the listeners then keep it current, and OnDisable removes the same two.
    /// </summary>
    public void OnEnable() {
        updateInventoryList();
        GameEvents.AddListner(GameEvents.EventType.OnAddItem, updateInventoryList);
        GameEvents.AddListner(GameEvents.EventType.OnRemoveItem, updateInventoryList);
    }

    public void OnDisable() {
        GameEvents.RemoveListner(GameEvents.EventType.OnAddItem, updateInventoryList);
        GameEvents.RemoveListner(GameEvents.EventType.OnRemoveItem, updateInventoryList);
    }

    /// <summary>
    /// Does nothing when value is false, so a toggle that is switched off leaves the list alone.
    /// The mode is recorded before the rebuild.
    /// </summary>
    public void updateContainerMode(bool value)
    {
        if (!value) { return; }
        containerMode = true;

        // Destroying a group also destroys the buttons parented under it, so the per-button loop
        // is needed only for the groupless entry left by item-list mode.
        foreach (ContainerUI i in buttonGroups)
        {
            if (i.uiGroup != null)
            {
                Destroy(i.uiGroup.gameObject);
                continue;
            }
            foreach (InventoryButton j in i.buttonList)
            {
                Destroy(j.gameObject);
            }
        }
        buttonGroups.Clear();
        // With no owned ship, or a ship without containers, the list stays empty after the
        // teardown.
        if (PlayerData.player.ownedShip != null && PlayerData.player.ownedShip.containers.Count > 0)
        {
            foreach (Container a in PlayerData.player.ownedShip.containers)
            {
                ContainerUI tempContainer = new ContainerUI();
                tempContainer.uiGroup = Instantiate(buttonGroupPrefab, contentObject.position, contentObject.rotation, contentObject);
                // The title shows used slots against capacity; for example, 3 items in a 10-slot
                // container reads "3/10".
                tempContainer.uiGroup.titel.text = a.inventory.Count + "/" + a.inventorySize;

                if (a.inventory.Count > 0)
                {
                    for (int i = 0; i < a.inventory.Count; i++)
                    {
                        bool unitsAdded = false;
                        // Each ID merges into the first matching button only. For inventory [3, 3,
                        // 7], the second 3 raises the quantity of the existing button, so the
                        // group ends with two buttons.
                        for (int j = 0; j < tempContainer.buttonList.Count; j++)
                        {
                            if (unitsAdded == false && tempContainer.buttonList[j].ID == a.inventory[i])
                            {
                                ++tempContainer.buttonList[j].amount;
                                tempContainer.buttonList[j].amountText.text = "Quantity: " + tempContainer.buttonList[j].amount;
                                unitsAdded = true;
                            }
                        }
                        if (unitsAdded == false)
                        {
                            InventoryButton tempButton = Instantiate(buttonPrefab, tempContainer.uiGroup.transform);
                            TradeItem tempItem = GameData.itemData.GetItemData(a.inventory[i]);
                            tempButton.title.text = tempItem.ItemName;
                            tempButton.icon.sprite = tempItem.icon;
                            ++tempButton.amount;
                            tempButton.ID = a.inventory[i];
                            tempButton.amountText.text = "Quantity: " + tempButton.amount;
                            tempButton.tooltip.DescriptionToShow = tempItem.ItemDescription;
                            // The lambda captures this button and reads its ID when clicked, so it
                            // always ejects the ID this row was made for.
                            tempButton.eject.onClick.AddListener(() => currentClamp.EjectItem(tempButton.ID));
                            tempContainer.buttonList.Add(tempButton);
                        }
                    }
                }
                buttonGroups.Add(tempContainer);
            }
        }
    }

    /// <summary>
    /// The counterpart of updateContainerMode, and it also returns early when value is false. It
    /// uses one shared ContainerUI for all containers, so the same ID found in two containers adds
    /// up in one button.
    /// </summary>
    public void updateItemListMode(bool value)
    {
        if (!value) { return; }
        containerMode = false;
        foreach (ContainerUI i in buttonGroups)
        {
            if (i.uiGroup != null)
            {
                Destroy(i.uiGroup.gameObject);
                continue;
            }
            foreach (InventoryButton j in i.buttonList)
            {
                Destroy(j.gameObject);
            }
        }
        buttonGroups.Clear();
        if (PlayerData.player.ownedShip != null && PlayerData.player.ownedShip.containers.Count > 0)
        {
            // This entry has no uiGroup, which is why the teardown destroys its buttons one by
            // one.
            ContainerUI tempContainer = new ContainerUI();
            buttonGroups.Add(tempContainer);
            foreach (Container a in PlayerData.player.ownedShip.containers)
            {
                if (a.inventory.Count > 0)
                {
                    for (int i = 0; i < a.inventory.Count; i++)
                    {
                        bool unitsAdded = false;
                        for (int j = 0; j < tempContainer.buttonList.Count; j++)
                        {
                            if (unitsAdded == false && tempContainer.buttonList[j].ID == a.inventory[i])
                            {
                                ++tempContainer.buttonList[j].amount;
                                tempContainer.buttonList[j].amountText.text = "Quantity: " + tempContainer.buttonList[j].amount;
                                unitsAdded = true;
                            }
                        }
                        if (unitsAdded == false)
                        {
                            InventoryButton tempButton = Instantiate(buttonPrefab, contentObject);
                            TradeItem tempItem = GameData.itemData.GetItemData(a.inventory[i]);
                            tempButton.title.text = tempItem.ItemName;
                            tempButton.icon.sprite = tempItem.icon;
                            tempButton.ID = a.inventory[i];
                            ++tempButton.amount;
                            tempButton.amountText.text = "Quantity: " + tempButton.amount;
                            tempButton.tooltip.DescriptionToShow = tempItem.ItemDescription;
                            tempButton.eject.onClick.AddListener(() => currentClamp.EjectItem(tempButton.ID));
                            tempContainer.buttonList.Add(tempButton);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only one of the two rebuilds runs, because each returns early on false; this keeps the
    /// current layout.
    /// </summary>
    public void updateInventoryList()
    {
        if (PlayerData.player.ownedShip != null)
        {
            updateContainerMode(containerMode);
            updateItemListMode(!containerMode);
        }
    }

    public void viewItemInContainer(Container container, InventoryItem itemToView)
    {
        // When the passed container tests false, the ship's first container is used, which
        // requires the ship to have at least one container.
        if (container) { currentContainer = container; }
        else { currentContainer = PlayerData.player.ownedShip.containers[0]; }
        currentItem = itemToView;
        TradeItem displayItem = GameData.itemData.GetItemData(itemToView.itemID);
        itemIconImage.sprite = displayItem.icon;
        itemTitleText.text = displayItem.ItemName;
        itemDescriptionText.text = displayItem.ItemDescription;
    }

    /// <summary>
    /// Opened from a cargo clamp: that clamp's container becomes the current one, and the rows'
    /// eject buttons eject through that clamp.
    /// </summary>
    public void viewContainerInventory(Container container, ContainerClampObject clamp)
    {
        currentContainer = container;
        currentClamp = clamp;
        updateInventoryList();
    }

    /// <summary>
    /// Returns the detail panel to its state after Start: the cached sprite and no text.
    /// </summary>
    public void ResetProperties()
    {
        currentContainer = null;
        currentItem = null;
        itemIconImage.sprite = tempSprite;
        itemTitleText.text = null;
        itemDescriptionText.text = null;
    }

    /// <summary>
    /// Pairs an optional group object with the buttons created for it.
    /// </summary>
    public class ContainerUI {
		public ContainerUIGroup uiGroup = null;
		public List<InventoryButton> buttonList = new List<InventoryButton>();
	}

}
