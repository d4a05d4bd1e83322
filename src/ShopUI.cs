/*
 * Runs the goods trading screen between the player's ship cargo and an NPC trader.
 * updateInventoryList rebuilds the button lists: cargo appears either as one titled group per
 * container or as one merged list, depending on containerMode, and the trader's sellable goods go
 * into a second list. Buttons from both sides share one ToggleGroup and are collected in
 * inventoryButtons. Switching a button calls ItemCargoSelected or ItemTraderSelected, which set
 * selling and let UpdateSelection find the button that is on and set the description, price and
 * slider bounds. Update gates buying each frame, and Buy and Sell move goods one unit at a time,
 * then rebuild everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour
{
    /// <summary>
    /// In container mode uiGroup holds the instantiated group, with its buttons as children, so
    /// destroying the group removes them too. In merged-list mode uiGroup is null and each button
    /// is destroyed on its own.
    /// </summary>
    public class ContainerUI
    {
        public ContainerUIGroup uiGroup;
        public List<InventoryButton> buttonList = new List<InventoryButton>();
    }
    public List<PartButton> buttons;
    public ContainerUIGroup buttonGroupPrefab;
    public InventoryButton buttonPrefab;
    public Transform cargoHoldContent;
    public Transform traderContent;
    public Image itemIconImage;
    public Text itemTitleText;
    public Text itemDescriptionText;

    public Container currentContainer;
    public Slider amountSlider;
    public Button buy;
    public Button sell;
    public ToggleGroup toggleGroup;
    public GameObject sellPrice;
    public GameObject buyPrice;
    public GameObject amountGroup;
    public Text amountText;
    public Text costText;
    public GameObject cargoFull;
    public Text playerMoney;

    /// <summary>
    /// Cargo-side groups, destroyed and rebuilt by whichever mode builder runs.
    /// </summary>
    public List<ContainerUI> buttonGroups = new List<ContainerUI>();
    /// <summary>
    /// Trader-side groups, always a single entry holding every trader button.
    /// </summary>
    public List<ContainerUI> traderButtonGroups = new List<ContainerUI>();
    /// <summary>
    /// Every button from both sides. UpdateSelection scans this list, and updateInventoryList
    /// clears it before the builders append to it.
    /// </summary>
    public List<InventoryButton> inventoryButtons = new List<InventoryButton>();

    [HideInInspector]
    public NPCShop npcTrader;

    /// <summary>
    /// Item ID of the button that is on, or -1 after a scan finds none.
    /// </summary>
    int selectedItem;
    int baseCost;

    /// <summary>
    /// Picks the cargo layout: true groups by container, false merges everything into one list.
    /// </summary>
    bool containerMode = true;

    bool selling;

    public void CloseShop()
    {
        npcTrader.Trigger(npcTrader.inputPlayer);
    }

    private void OnEnable()
    {
        // Opening only refreshes money and the selection. The button lists are rebuilt by
        // updateInventoryList, not here.
        playerMoney.text = "Ѥ " + PlayerData.Money;
        UpdateSelection();
    }

    private void Update()
    {
        if (selectedItem > -1)
        {
            if (selling)
            {
                sell.interactable = true;
                buy.interactable = false;
                costText.color = Color.white;
            }
            else
            {
                sell.interactable = false;

                // Buying is blocked when nothing can be taken (maximum 0) or the total is above
                // the player's money. For example, 4 units at 30 cost 120, which is red and
                // disabled with 100 money.
                if (amountSlider.maxValue == 0 || (int)(baseCost * amountSlider.value) > PlayerData.Money)
                {
                    buy.interactable = false;
                    costText.color = Color.red;
                }
                else
                {
                    buy.interactable = true;
                    costText.color = Color.white;
                }
            }

            if (amountSlider.gameObject.activeSelf)
            {
                amountText.text = amountSlider.value.ToString();
            }
            costText.text = ((int)(baseCost * amountSlider.value)).ToString();
        }
    }

    /// <summary>
    /// Listeners pass no value, so switching a button off also triggers a full rescan.
    /// </summary>
    public void ItemCargoSelected()
    {
        selling = true;
        UpdateSelection();
    }

    public void ItemTraderSelected()
    {
        selling = false;
        UpdateSelection();
    }

    /// <summary>
    /// Scans every button on both sides. With the shared ToggleGroup at most one should be on, but
    /// if several were, the last one found would set the final state.
    /// </summary>
    void UpdateSelection()
    {
        //Reset the description panel to default
        selectedItem = -1;

        for (int i = 0; i < inventoryButtons.Count; i++)
        {
            if (inventoryButtons[i].toggle.isOn)
            {
                selectedItem = inventoryButtons[i].ID;

                TradeItem _item = GameData.itemData.GetItemData(selectedItem);

                itemTitleText.text = _item.ItemName;
                itemDescriptionText.text = _item.ItemDescription;
                itemIconImage.enabled = true;
                itemIconImage.sprite = _item.icon;

                if (selling)
                {
                    baseCost = npcTrader.NpcDataObject.GetBuyCost(selectedItem);
                    // When selling, the maximum is the number of inventory entries with this ID
                    // across all containers of the ship.
                    amountSlider.maxValue = GetAmountItemsInShip(selectedItem);

                    if (amountSlider.maxValue == 1)
                    {
                        amountSlider.gameObject.SetActive(false);
                        amountText.text = "1";
                    }
                    else
                    {
                        amountSlider.gameObject.SetActive(true);
                    }


                    sellPrice.SetActive(true);
                    buyPrice.SetActive(false);
                    cargoFull.gameObject.SetActive(false);
                    costText.gameObject.SetActive(true);
                }
                else
                {
                    baseCost = npcTrader.NpcDataObject.GetSellCost(selectedItem);

                    // When buying, the maximum is the smaller of the free space for the item's
                    // type and the trader's stock. For example, 5 free slots and 3 in stock give
                    // 3, while 8 in stock gives 5.
                    int totalInEmptySpaces = PlayerData.player.ownedShip.totalSpaceLeftInInventory(GameData.itemData.GetItemData(selectedItem).type);

                    if (npcTrader.NpcDataObject.GetTradeItem(selectedItem).amount < totalInEmptySpaces)
                    {
                        totalInEmptySpaces = npcTrader.NpcDataObject.GetTradeItem(selectedItem).amount;
                    }

                    // With nothing to take, the cargo-full notice replaces the price and slider
                    // and the amount shows "0". Update then also disables buying because the
                    // maximum is 0.
                    if (totalInEmptySpaces == 0)
                    {
                        cargoFull.gameObject.SetActive(true);
                        buyPrice.SetActive(false);
                        amountSlider.gameObject.SetActive(false);
                        costText.gameObject.SetActive(false);
                        amountText.text = "0";
                    }
                    else if (totalInEmptySpaces == 1)
                    {
                        cargoFull.gameObject.SetActive(false);
                        amountSlider.gameObject.SetActive(false);
                        costText.gameObject.SetActive(true);
                        amountText.text = "1";
                        buyPrice.SetActive(true);
                    }
                    else
                    {
                        cargoFull.gameObject.SetActive(false);
                        amountSlider.gameObject.SetActive(true);
                        costText.gameObject.SetActive(true);
                        buyPrice.SetActive(true);
                    }

                    // Set after the branches so that each of the three cases shares the same upper
                    // bound.
                    amountSlider.maxValue = totalInEmptySpaces;
                    sellPrice.SetActive(false);
                }

                // Both sides start at the maximum: everything the ship holds when selling, and as
                // much as fits and is stocked when buying.
                amountSlider.value = amountSlider.maxValue;
                amountGroup.SetActive(true);
            }
        }



        // No button is on, so the description and amount panel are cleared and both actions are
        // disabled.
        if (selectedItem < 0)
        { 
            itemTitleText.text = string.Empty;
            itemDescriptionText.text = string.Empty;
            itemIconImage.enabled = false;
            amountGroup.SetActive(false);
            sell.interactable = false;
            buy.interactable = false;
        }
    }

    /// <summary>
    /// Each inventory entry is one unit, so this counts the entries equal to id across every
    /// container. An empty container just adds 0.
    /// </summary>
    private int GetAmountItemsInShip(int id)
    {
        int returnedValue = 0;

        foreach(Container container in PlayerData.player.ownedShip.containers)
        {
            if (container.inventory.Count > 0)
            {
                for(int i = 0; i < container.inventory.Count; i++)
                {
                    if (container.inventory[i] == id)
                    {
                        returnedValue += 1;
                    }
                }
            }
        }

        return returnedValue;
    }

    /// <summary>
    /// The loop runs once per whole unit on the slider, adding one item to the ship and removing
    /// one from the trader's stock each time. Money is then taken once for the whole truncated
    /// total.
    /// </summary>
    public void Buy()
    {
        for (int i = 0; i < amountSlider.value; i++) {
            PlayerData.player.ownedShip.AddItem(selectedItem);
            npcTrader.NpcDataObject.GetTradeItem(selectedItem).amount--;
        }
        PlayerData.TakeMoney((int)(baseCost * amountSlider.value),true);
        
        // The lists are rebuilt before the selection is rescanned, so labels and slider bounds
        // reflect the new cargo and stock.
        updateInventoryList();
        UpdateSelection();

        playerMoney.text = "Ѥ " + PlayerData.Money;
    }

    /// <summary>
    /// One unit is removed and the trader's stock rises per pass. Cargo buttons can only be
    /// switched on when the trader lists the item and buys it, so the trade item exists here.
    /// </summary>
    public void Sell()
    {
        for(int i = 0; i < amountSlider.value; i++)
        {
            PlayerData.player.ownedShip.RemoveItem(selectedItem);
            npcTrader.NpcDataObject.GetTradeItem(selectedItem).amount++;
        }
        PlayerData.GiveMoney((int)(baseCost * amountSlider.value),true);

        updateInventoryList();
        UpdateSelection();

        playerMoney.text = "Ѥ " + PlayerData.Money;
    }

    /// <summary>
    /// Only acts when switched on. It destroys the old cargo groups and then builds one titled
    /// group per container, labelled "count/size Seats" if the container allows pilot crates and
    /// "count/size Cargo" otherwise.
    /// </summary>
    public void updateContainerMode(bool value)
    {
        if (value)
        {
            containerMode = true;

            foreach(ContainerUI containerUIGroup in buttonGroups)
            {
                if (containerUIGroup.uiGroup != null)
                {
                    Destroy(containerUIGroup.uiGroup.gameObject);
                }
                else
                {
                    foreach (InventoryButton inventoryButton in containerUIGroup.buttonList)
                    {
                        Destroy(inventoryButton.gameObject);
                    }
                }
            }

            buttonGroups.Clear();

            if (PlayerData.player.ownedShip != null)
            {
                if (PlayerData.player.ownedShip.containers.Count > 0)
                {
                    foreach (var container in PlayerData.player.ownedShip.containers)
                    {
                        ContainerUI containerUI = new ContainerUI();

                        containerUI.uiGroup = Instantiate(buttonGroupPrefab, cargoHoldContent.transform.position,
                        cargoHoldContent.rotation, cargoHoldContent);

                        if (container.isCrateAllowed(CrateType.Pilot))
                        {
                            containerUI.uiGroup.titel.text = container.inventory.Count + "/" + container.inventorySize + " Seats";
                        }
                        else
                        {
                            containerUI.uiGroup.titel.text = container.inventory.Count + "/" + container.inventorySize + " Cargo";
                        }

                        if (container.inventory.Count > 0)
                        {
                            for (int j = 0; j < container.inventory.Count; j++)
                            {

                                bool found = false;

                                // Merges repeated IDs within a container into one button. For
                                // example, inventory [4, 4, 7] yields button 4 with amount 2 and
                                // button 7 with amount 1, and found stops further matches for the
                                // same entry.
                                for (int z = 0; z < containerUI.buttonList.Count; z++)
                                {
                                    if (!found && containerUI.buttonList[z].ID == container.inventory[j])
                                    {
                                        containerUI.buttonList[z].amount++;

                                        // Only items the trader buys show a price; others show a
                                        // dash in place of the price.
                                        if (containerUI.buttonList[z].toggle.interactable){
                                            containerUI.buttonList[z].amountText.text = "Ѥ " +
                                            npcTrader.NpcDataObject.GetBuyCost(container.inventory[j]) +
                                            "  Quantity: " + containerUI.buttonList[z].amount;
                                        }
                                        else
                                        {
                                            containerUI.buttonList[z].amountText.text = "Ѥ - " +
                                            " Quantity: " + containerUI.buttonList[z].amount;
                                        }

                                        found = true;
                                    }
                                
                                }

                                if (!found)
                                {
                                    InventoryButton _newButton = Instantiate(buttonPrefab, containerUI.uiGroup.transform);
                                    TradeItem _item = GameData.itemData.GetItemData(container.inventory[j]);

                                    _newButton.title.text = _item.ItemName;
                                    _newButton.icon.sprite = _item.icon;
                                    _newButton.amount++;
                                    _newButton.ID = container.inventory[j];

                                    // A cargo item can be picked only if the trader lists it and
                                    // buysItem is set.
                                    if (npcTrader.NpcDataObject.GetTradeItem(_newButton.ID) == null)
                                    {
                                        _newButton.toggle.interactable = false;
                                    }
                                    else
                                    {
                                        _newButton.toggle.interactable = npcTrader.NpcDataObject.GetTradeItem(_newButton.ID).buysItem;
                                    }

                                    if (_newButton.toggle.interactable)
                                    {
                                        _newButton.amountText.text = "Ѥ " +
                                        npcTrader.NpcDataObject.GetBuyCost(_newButton.ID) 
                                        + "  Quantity: " + _newButton.amount;
                                    }
                                    else
                                    {
                                        _newButton.amountText.text = "Ѥ - " +
                                        " Quantity: " + _newButton.amount;
                                    }

                                    _newButton.toggle.onValueChanged.AddListener((a) => {
                                        ItemCargoSelected();
                                    });
                                    inventoryButtons.Add(_newButton);
                                    // One ToggleGroup spans cargo and trader buttons, so switching
                                    // on any button turns the previous one off.
                                    _newButton.toggle.group = toggleGroup;
                                    containerUI.buttonList.Add(_newButton);
                                }
                            }
                        }

                        buttonGroups.Add(containerUI);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same teardown and merge as container mode, but one ContainerUI with no group object collects
    /// items from every container, with buttons placed straight under cargoHoldContent. For
    /// example, two containers holding [4] and [4, 4] give one button 4 with amount 3.
    /// </summary>
    public void updateItemListMode(bool value)
    {
        if (value)
        {
            containerMode = false;

            foreach (ContainerUI containerUIGroup in buttonGroups)
            {
                if (containerUIGroup.uiGroup != null)
                {
                    Destroy(containerUIGroup.uiGroup.gameObject);
                }
                else
                {
                    foreach (InventoryButton inventoryButton in containerUIGroup.buttonList)
                    {
                        Destroy(inventoryButton.gameObject);
                    }
                }
            }

            buttonGroups.Clear();

            if (PlayerData.player.ownedShip != null)
            {
                if (PlayerData.player.ownedShip.containers.Count > 0)
                {
                    ContainerUI containerUI = new ContainerUI();

                    buttonGroups.Add(containerUI);

                    foreach (var container in PlayerData.player.ownedShip.containers)
                    {

                        if (container.inventory.Count > 0)
                        {
                            for (int j = 0; j < container.inventory.Count; j++)
                            {

                                bool found = false;

                                for (int z = 0; z < containerUI.buttonList.Count; z++)
                                {
                                    if (!found && containerUI.buttonList[z].ID == container.inventory[j])
                                    {
                                        containerUI.buttonList[z].amount++;

                                        if (containerUI.buttonList[z].toggle.interactable)
                                        {
                                            containerUI.buttonList[z].amountText.text = "Ѥ " +
                                            npcTrader.NpcDataObject.GetBuyCost(container.inventory[j]) +
                                            "  Quantity: " + containerUI.buttonList[z].amount;
                                        }
                                        else
                                        {
                                            containerUI.buttonList[z].amountText.text = "Ѥ - " +
                                            " Quantity: " + containerUI.buttonList[z].amount;
                                        }

                                        found = true;
                                    }

                                }

                                if (!found)
                                {
                                    InventoryButton _newButton = Instantiate(buttonPrefab, cargoHoldContent);
                                    TradeItem _item = GameData.itemData.GetItemData(container.inventory[j]);

                                    _newButton.title.text = _item.ItemName;
                                    _newButton.icon.sprite = _item.icon;
                                    _newButton.ID = container.inventory[j];
                                    _newButton.amount++;

                                    if (npcTrader.NpcDataObject.GetTradeItem(_newButton.ID) == null)
                                    {
                                        _newButton.toggle.interactable = false;
                                    }
                                    else
                                    {
                                        _newButton.toggle.interactable = npcTrader.NpcDataObject.GetTradeItem(_newButton.ID).buysItem;
                                    }

                                    if (_newButton.toggle.interactable)
                                    {
                                        _newButton.amountText.text = "Ѥ " +
                                        npcTrader.NpcDataObject.GetBuyCost(_newButton.ID) + "  Quantity: " + _newButton.amount;
                                    }
                                    else
                                    {
                                        _newButton.amountText.text = "Ѥ - " +
                                        " Quantity: " + _newButton.amount;
                                    }

                                    _newButton.toggle.onValueChanged.AddListener((a) => {
                                        ItemCargoSelected();
                                    });

                                    _newButton.toggle.group = toggleGroup;
                                    inventoryButtons.Add(_newButton);
                                    containerUI.buttonList.Add(_newButton);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Always tears down and rebuilds the trader side. Each supplier entry marked sellsItem becomes
    /// a button under traderContent, carrying the trader's stock and sell price.
    /// </summary>
    public void updateItemListModeTrader()
    {
        foreach (ContainerUI containerUIGroup in traderButtonGroups)
        {
            if (containerUIGroup.uiGroup != null)
            {
                Destroy(containerUIGroup.uiGroup.gameObject);
            }
            else
            {
                foreach (InventoryButton inventoryButton in containerUIGroup.buttonList)
                {
                    Destroy(inventoryButton.gameObject);
                }
            }
        }

        traderButtonGroups.Clear();

        ContainerUI containerUI = new ContainerUI();

        traderButtonGroups.Add(containerUI);

        
        for(int i = 0; i < npcTrader.NpcDataObject.supplierList.Count; i++)
        {
            
            if (npcTrader.NpcDataObject.supplierList[i].sellsItem)
            {

                InventoryButton _newButton = Instantiate(buttonPrefab, traderContent);
                TradeItem _item = GameData.itemData.GetItemData(npcTrader.NpcDataObject.supplierList[i].itemID);

                _newButton.title.text = _item.ItemName;
                _newButton.icon.sprite = _item.icon;
                _newButton.ID = _item.ID;

                // Trader buttons join the same list as cargo buttons, so one scan in
                // UpdateSelection covers both sides.
                inventoryButtons.Add(_newButton);
                _newButton.amount = npcTrader.NpcDataObject.supplierList[i].amount;
                // Stock of 0 or less leaves the button visible but disabled, labelled out of
                // stock.
                if (_newButton.amount > 0)
                {
                    _newButton.toggle.interactable = true;
                    _newButton.amountText.text = "Ѥ " +
                    npcTrader.NpcDataObject.GetSellCost(_item.ID) + "  Quantity: " + _newButton.amount;
                }
                else
                {
                    _newButton.toggle.interactable = false;
                    _newButton.amountText.text = "Out of stock!";
                }

                _newButton.toggle.onValueChanged.AddListener((a) =>
                {
                    ItemTraderSelected();
                });
                _newButton.toggle.group = toggleGroup;
                containerUI.buttonList.Add(_newButton);
            }

        }
    }

    /// <summary>
    /// Switches to the merged list, then rebuilds. Buttons from the old layout are still tracked in
    /// buttonGroups, so the rebuild destroys them.
    /// </summary>
    public void SetToList(bool value)
    {
        if (value)
        {
            containerMode = false;
            updateInventoryList();

        }
    }

    /// <summary>
    /// Switches to per-container groups and rebuilds, the same way as SetToList.
    /// </summary>
    public void SetToContainer(bool value)
    {
        if (value)
        {
            containerMode = true;
            updateInventoryList();
        }
    }



    /// <summary>
    /// Clears the shared list first because every builder appends to it. The cargo side is rebuilt
    /// only when the player owns a ship, and the trader side only when a trader is set.
    /// </summary>
    public void updateInventoryList()
    {
        inventoryButtons.Clear();

        if (PlayerData.player.ownedShip != null)
        {
            // Of these two calls, only the builder that receives true does any work, so exactly
            // one cargo layout is built.
            updateContainerMode(containerMode);
            updateItemListMode(!containerMode);
        }

        if (npcTrader != null)
        {
            updateItemListModeTrader();
        }
    }
}
