/*
 * Runs a two-sided part trading screen. Each side has main tab toggles, each paired by index with
 * a sub-group of per-part toggles: one side lists the player's parts, the other the trader's
 * stock. OnEnable rewires every toggle so that switching one on calls UpdateSelection, which
 * records the chosen part id, sets the unit price and slider bounds, and fills the stats panel.
 * Choosing a part on one side clears the other side's sub-toggles, so at most one side keeps a
 * selection. Update checks each frame whether buying is affordable, and Buy and Sell move parts
 * and money and then refresh counts and selection.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PartShopUI : MonoBehaviour
{
    /// <summary>
    /// Paired by index with inventorySubGroup: UpdateMainSelection and the selection scans read
    /// subGroup[i] for each main toggle i, so the sub-group list needs at least as many entries as
    /// this one.
    /// </summary>
    public List<Toggle> inventoryToggles = new List<Toggle>();
    public List<ToggleSubGroup> inventorySubGroup = new List<ToggleSubGroup>();
    public List<Toggle> traderToggles = new List<Toggle>();
    public List<ToggleSubGroup> traderSubGroup = new List<ToggleSubGroup>();
    public GameObject togglePrefab;
    public GameObject boxPrefab;
    public GameObject categoryPrefab;
    public GameObject partBoxPrefab;
    public ToggleGroup inventoryGroup;
    public RectTransform inventoryContent;
    public ToggleGroup traderGroup;
    public RectTransform traderContent;
    public PartStats partStats;
    public Slider amountSlider;
    public Button buy;
    public Button sell;
    public ToggleGroup toggleGroup;
    public GameObject sellPrice;
    public GameObject buyPrice;
    public GameObject amountGroup;
    public Text amountText;
    public Text costText;
    public Text playerMoney;
    /// <summary>
    /// Unit price set by UpdateSelection: the trader's buy cost when selling, its sell cost when
    /// buying. It is multiplied by the slider value and cast to int for both the shown and the
    /// charged total.
    /// </summary>
    int baseCost;
    /// <summary>
    /// True after a player-side part toggle switches on, false after a trader-side one. It picks
    /// the price source, the slider maximum and which of the two buttons Update enables.
    /// </summary>
    bool selling;

    [HideInInspector]
    public NPCPartShop npcTrader;

    /// <summary>
    /// Part id of the sub-toggle that is on, or -1 when neither side has one on; every panel and
    /// button branch keys off this value.
    /// </summary>
    int selectedpart = -1;

    /// <summary>
    /// Index of the main tab that is on for each side, or -1 when none is on. When the tab changes,
    /// it is used to clear the sub-toggles of the tab that was left.
    /// </summary>
    private int inventoryMain;
    /// <summary>
    /// Index of the sub-toggle that is on within the current tab, or -1 once it has been cleared.
    /// </summary>
    private int inventorySub;
    private int traderMain;
    private int traderSub;
    private int inventorySelection;
    private int traderSelection;

    Dictionary<string, Transform> inventoryTabCategorys = new Dictionary<string, Transform>();
    Dictionary<string, Transform> traderTabCategorys = new Dictionary<string, Transform>();

    public void CloseShop()
    {
        // Closing is handed to the trader's Trigger, passing the player it recorded as
        // inputPlayer.
        npcTrader.Trigger(npcTrader.inputPlayer);
    }

    private void OnEnable()
    {
        // Money is read again on every open, because it can change while the screen is hidden.
        playerMoney.text = "Ѥ " + PlayerData.Money;

        // Runs before the listeners are rewired, so the panel matches whatever toggles were left
        // on from the last time the shop was shown.
        UpdateSelection();

        for (int i =0; i < inventorySubGroup.Count;i++)
        {
            for (int j = 0; j< inventorySubGroup[i].toggles.Count;j++)
            {
                // OnEnable runs on every open. Without clearing the listeners first, each open
                // would add another one, and a single click would run the handler once per earlier
                // open.
                inventorySubGroup[i].toggles[j].toggle.onValueChanged.RemoveAllListeners();
                inventorySubGroup[i].toggles[j].toggle.onValueChanged.AddListener((value)
                    =>
                {
                    // Only the bool is forwarded. UpdateSelection later works out which toggle
                    // changed by scanning isOn.
                    PartInventorySelected(value);
                });

            }

        }

        for (int i = 0; i < traderSubGroup.Count; i++)
        {
            for (int j = 0; j < traderSubGroup[i].toggles.Count; j++)
            {
                traderSubGroup[i].toggles[j].toggle.onValueChanged.RemoveAllListeners();
                traderSubGroup[i].toggles[j].toggle.onValueChanged.AddListener((value)
                    =>
                {
                    PartTraderSelected(value);
                });

            }

        }

        // Tab toggles on both sides share SwitchTab, which only rescans when a tab switches on.
        for (int i = 0; i < traderToggles.Count; i++)
        {
            traderToggles[i].onValueChanged.RemoveAllListeners();
            traderToggles[i].onValueChanged.AddListener((value)
                =>
            {
                SwitchTab(value);
            });

        }

        for (int i = 0; i < inventoryToggles.Count; i++)
        {
            inventoryToggles[i].onValueChanged.RemoveAllListeners();
            inventoryToggles[i].onValueChanged.AddListener((value)
                =>
            {
                SwitchTab(value);
            });

        }

    }

    private void Update()
    {
        // Runs every frame, so each side shows only the content box of the tab that is currently
        // on.
        UpdateMainSelection(inventoryToggles, inventorySubGroup);
        UpdateMainSelection(traderToggles, traderSubGroup);

        if (selectedpart > -1)
        {
            // Selling never checks money: the slider maximum is the player's own count of the
            // part.
            if (selling)
            {
                sell.interactable = true;
                buy.interactable = false;
                costText.color = Color.white;
            }
            else
            {
                sell.interactable = false;

                // Buying is blocked when the trader has no stock (maximum 0) or the total is above
                // the player's money. For example, a price of 25 with 3 selected totals 75, so
                // with 60 money the button is off and the cost shows red.
                if (amountSlider.maxValue == 0 || (int)(baseCost * amountSlider.value) > PlayerData.Money) {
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
                // The amount label follows the slider only while the slider is visible. When it is
                // hidden, UpdateSelection has already written "1".
                amountText.text = amountSlider.value.ToString();
            }
            // The product is truncated toward zero by the int cast. Buy and Sell charge the same
            // truncated value.
            costText.text = ((int)(baseCost * amountSlider.value)).ToString();
        }
    }

    /// <summary>
    /// Toggles raise this for both on and off, and only switching on acts. Clearing the trader side
    /// sets its toggles off, which calls PartTraderSelected(false), and that call is ignored here.
    /// The clearing is needed because the selection scan prefers the player side when both sides
    /// report a part.
    /// </summary>
    public void PartInventorySelected(bool value)
    {
        if (value)
        {
            selling = true;
            DeselectCurrentSub(traderMain, ref traderSub, traderSubGroup);
            UpdateSelection();
        }
    }

    /// <summary>
    /// Mirror of PartInventorySelected: it clears the player side's sub-toggles so the trader's
    /// part is the one the scan finds.
    /// </summary>
    public void PartTraderSelected(bool value)
    {
        if (value)
        {
            selling = false;
            DeselectCurrentSub(inventoryMain, ref inventorySub, inventorySubGroup);
            UpdateSelection();
        }
    }

    public void SwitchTab(bool value)
    {
        if (value)
        {
            UpdateSelection();
        }
    }

    /// <summary>
    /// Scans both sides. If both report a part, the player-side id wins. Then the price, slider and
    /// panels are set for that part.
    /// </summary>
    void UpdateSelection()
    {
        int currentInventoryPartSelected =
            UpdateSelection(inventoryGroup, inventoryToggles, inventorySubGroup, ref inventoryMain, ref inventorySub);

        int currentTraderPartSelected =
            UpdateSelection(traderGroup, traderToggles, traderSubGroup, ref traderMain, ref traderSub);

        if (currentInventoryPartSelected >= 0)
        {
            selectedpart = currentInventoryPartSelected;
        }
        else if (currentTraderPartSelected >= 0)
        {
            selectedpart = currentTraderPartSelected;
        }
        else
        {
            selectedpart = -1;
        }


        //Update all currently selected part information
        if (selectedpart >= 0)
        {

            // If no placeable exists for the id, nothing below runs, and the price, slider and
            // panels keep their previous values.
            ShipObjectPlaceable shipObject = Assets.GetShipObjectPlaceable(selectedpart);

            if (shipObject != null)
            {
                partStats.SetStats(shipObject,0,0);
                partStats.gameObject.SetActive(true);

                if (selling)
                {
                    // Selling starts with the slider at the player's full count. Buying starts at
                    // one. As on the goods screen, the player sells at the trader's buy price and
                    // buys at its sell price.
                    baseCost = npcTrader.NpcDataObject.GetBuyCost(selectedpart);
                    // The slider upper bound is how many of this part the player owns, and the
                    // slider starts at that full count.
                    amountSlider.maxValue = PlayerData.AmountOfParts(selectedpart);
                    sellPrice.SetActive(true);
                    buyPrice.SetActive(false);
                    costText.gameObject.SetActive(true);
                    amountSlider.value = amountSlider.maxValue;
                }
                else
                {
                    baseCost = npcTrader.NpcDataObject.GetSellCost(selectedpart);
                    // The upper bound is the trader's stock of the part. This assumes the trader
                    // has a trade item for every part on its side.
                    amountSlider.maxValue = npcTrader.NpcDataObject.GetTradeItem(selectedpart).amount;
                    amountSlider.gameObject.SetActive(true);
                    costText.gameObject.SetActive(true);
                    buyPrice.SetActive(true);
                    sellPrice.SetActive(false);
                    amountSlider.value = 1;
                }

                // With exactly one unit available the slider is hidden and the amount is fixed at
                // "1". A maximum of 0 keeps the slider visible, and Update then disables buying.
                if (amountSlider.maxValue == 1)
                {
                    amountSlider.gameObject.SetActive(false);
                    amountText.text = "1";
                }
                else
                {
                    amountSlider.gameObject.SetActive(true);
                }


                amountGroup.SetActive(true);
            }

        }
        else
        {
            //Reset to defaults, nothing is selected
            partStats.gameObject.SetActive(false);
            amountGroup.SetActive(false);
            sell.interactable = false;
            buy.interactable = false;
        }
    }

    /// <summary>
    /// Shows the content box of each tab that is on and hides the rest. The shared index means
    /// subGroup[i] belongs to mainToggles[i].
    /// </summary>
    void UpdateMainSelection(List<Toggle> mainToggles, List<ToggleSubGroup> subGroup)
    {
        for (int i = 0; i < mainToggles.Count; i++)
        {
            if (mainToggles[i].isOn)
            {
                subGroup[i].box.SetActive(true);
            }
            else
            {
                subGroup[i].box.SetActive(false);
            }
        }
    }

    /// <summary>
    /// For the tab that is on, if it differs from currentMain, the sub-toggles of the old tab are
    /// cleared before currentMain moves. It then returns the id of the first sub-toggle that is on.
    /// For example, with tab 0 sub 3 on, switching to tab 2 clears tab 0 and sets currentMain to 2.
    /// If tab 2 has no sub-toggle on, currentSub becomes -1 and the method returns -1.
    /// </summary>
    int UpdateSelection(ToggleGroup mainGroup, List<Toggle> mainToggles, List<ToggleSubGroup> subGroup, ref int currentMain, ref int currentSub)
    {
        for (int i = 0; i < mainToggles.Count; i++)
        {
            if (mainToggles[i].isOn)
            {
                if (i != currentMain)
                {
                    DeselectCurrentSub(currentMain, ref currentSub, subGroup);
                    currentMain = i;
                }

                for (int k = 0; k < subGroup[i].toggles.Count; k++)
                {
                    if (subGroup[i].toggles[k].toggle.isOn)
                    {
                        currentSub = k;
                        return subGroup[i].toggles[k].id;
                    }
                }

                //if no sub toggles are selected, then set pointer to currentSub to negative
                if (subGroup[i].toggleGroup.AnyTogglesOn() == false)
                {
                    currentSub = -1;
                }
            }
        }

        // currentMain is only reset when the whole tab group has nothing on, so it survives a scan
        // that merely found no part.
        if (mainGroup.AnyTogglesOn() == false)
        {
            currentMain = -1;
        }

        return -1;
    }

    /// <summary>
    /// Does nothing when currentMain is -1. Otherwise it turns off both the group's registered
    /// toggles and each listed toggle directly, and sets the remembered sub index to -1. Each
    /// switch-off raises onValueChanged(false), which the selection handlers ignore.
    /// </summary>
    public void DeselectCurrentSub(int currentMain, ref int sub, List<ToggleSubGroup> subGroup)
    {
        if (currentMain >= 0)
        {
            subGroup[currentMain].toggleGroup.SetAllTogglesOff();

            for (int i = 0; i < subGroup[currentMain].toggles.Count; i++)
            {
                subGroup[currentMain].toggles[i].toggle.isOn = false;
            }

            sub = -1;
        }
    }

    /// <summary>
    /// Gives the player the selected number of parts and lowers the trader's stock, but only if the
    /// trader lists the part. It then charges the truncated total.
    /// </summary>
    public void Buy()
    {

        PlayerData.GivePart(selectedpart, (int)amountSlider.value);

        if(npcTrader.NpcDataObject.GetTradeItem(selectedpart) != null)
        {
            npcTrader.NpcDataObject.GetTradeItem(selectedpart).amount -= (int)amountSlider.value;
        }

        //Deduct the money
        PlayerData.TakeMoney((int)(baseCost * amountSlider.value), true);

        // Counts are refreshed before the selection is rescanned, so the new slider maximum
        // reflects stock after the purchase.
        updateInventoryList();
        UpdateSelection();

        playerMoney.text = "Ѥ " + PlayerData.Money;
    }

    /// <summary>
    /// Mirror of Buy. The trader's stock only rises when it already lists the part, but the player
    /// is paid either way.
    /// </summary>
    public void Sell()
    {
        PlayerData.TakePart(selectedpart, (int)amountSlider.value);

        if (npcTrader.NpcDataObject.GetTradeItem(selectedpart) != null)
        {
            npcTrader.NpcDataObject.GetTradeItem(selectedpart).amount += (int)amountSlider.value;
        }

        PlayerData.GiveMoney((int)(baseCost * amountSlider.value), true);

        updateInventoryList();
        UpdateSelection();

        playerMoney.text = "Ѥ " + PlayerData.Money;
    }

    /// <summary>
    /// Refreshes the count labels on both sides. It does not add or remove toggles.
    /// </summary>
    public void updateInventoryList()
    {
        UpdateInventoryPartAmount(inventoryToggles, inventorySubGroup);
        UpdateTraderPartAmount(traderToggles, traderSubGroup);
    }

    /// <summary>
    /// Looks each sub-toggle's part id up in the player's parts inventory. A match makes the toggle
    /// interactable, stores the count and shows it as "X n". With no match the amount becomes 0,
    /// while the label and interactable state are left as they were. The scan does not stop at a
    /// match, so with duplicate ids the last entry wins.
    /// </summary>
    public void UpdateInventoryPartAmount(List<Toggle> mainToggles, List<ToggleSubGroup> subGroup)
    {
        for (int i = 0; i < mainToggles.Count; i++)
        {
            for (int j = 0; j < subGroup[i].toggles.Count; j++)
            {
                bool found = false;
                for(int k = 0; k < PlayerData.partsInventory.Count; k++)
                {
                    if (subGroup[i].toggles[j].id == PlayerData.partsInventory[k].ID)
                    {
                        subGroup[i].toggles[j].toggle.interactable = true;
                        found = true;
                        subGroup[i].toggles[j].amount = PlayerData.partsInventory[k].amount;
                        subGroup[i].toggles[j].text.text = "X " + subGroup[i].toggles[j].amount;
                    }
                }

                if (!found)
                {
                    subGroup[i].toggles[j].amount = 0;
                }

                subGroup[i].toggles[j].SetColor();
            }
        }
    }

    /// <summary>
    /// Same lookup against the trader's supplier list by itemID. Unlike the player side, it never
    /// changes whether a toggle is interactable.
    /// </summary>
    public void UpdateTraderPartAmount(List<Toggle> mainToggles, List<ToggleSubGroup> subGroup)
    {
        for (int i = 0; i < mainToggles.Count; i++)
        {
            for (int j = 0; j < subGroup[i].toggles.Count; j++)
            {
                bool found = false;
                for(int k = 0; k < npcTrader.NpcDataObject.supplierList.Count; k++)
                {
                    if (subGroup[i].toggles[j].id == npcTrader.NpcDataObject.supplierList[k].itemID)
                    {
                        found = true;
                        subGroup[i].toggles[j].amount = npcTrader.NpcDataObject.supplierList[k].amount;
                        subGroup[i].toggles[j].text.text = "X " + subGroup[i].toggles[j].amount;
                    }
                }

                if (!found)
                {
                    subGroup[i].toggles[j].amount = 0;
                }

                subGroup[i].toggles[j].SetColor();
            }
        }
    }


}
