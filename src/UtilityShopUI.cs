/*
 * Sells fuel and defence ammo through two sliders. updateItemList binds the shop NPC and destroys
 * the old buy and sell buttons. Each frame, Update recomputes the cost of each slider amount, caps
 * each slider at what the ship can still take, and enables each purchase button only when there is
 * room and the player can pay. refuelShip and restockShipDefenseAmmo charge the cost from the last
 * Update, apply the rounded slider amount and reset that slider to zero.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;

public class UtilityShopUI : MonoBehaviour
{
    public NPCShop npcTrigger;

    [Header("Refuel slider")]
    public Slider fuelSlider;
    public Button refuelButton;
    public Text refuelCostText;
    /// <summary>
    /// Price per unit: cost is price times the rounded slider value. For example, price 3 and
    /// slider 4.6 give 5 units for 15.
    /// </summary>
    public int fuelPrice = 1;
    private int fuelCost;

    [Header("Refuel slider")]
    public Slider ammoSlider;
    public Button restockAmmoButton;
    public Text restockAmmoCostText;
    public int ammoPrice = 1;
    private int ammoCost;

    public List<Drone> drones = new List<Drone>();

    private NPCShop currentNPC;
    public Text money;
    public Text slots;

    public Button baseButton;
    public List<Button> buyButtons = new List<Button>();
    public List<Button> sellButtons = new List<Button>();

    public Transform sellContentObject;
    public Transform buyContentObject;

    public Image itemIconImage;
    public Text itemTitleText;
    public Text itemDescriptionText;
    public Text priceInfoText;
    public Button tradeButton;

    /// <summary>
    /// Calls the bound NPC's Trigger with its stored player, so updateItemList must have run first.
    /// </summary>
    public void closeShop()
    {
        currentNPC.Trigger(currentNPC.inputPlayer);
    }

    void Update()
    {
        fuelCost = fuelPrice * Mathf.RoundToInt(fuelSlider.value);

        refuelCostText.text = "Refuel cost: " + fuelCost;

        // currentNPC is set by updateItemList, which the shop NPC calls before showing this
        // screen.
        if(currentNPC.inputPlayer.ownedShip.fuelFit() > 0)
        {
            // The slider's maximum is what the fuel tank can still take. When nothing fits, the
            // slider is zeroed and locked.
            fuelSlider.maxValue = currentNPC.inputPlayer.ownedShip.fuelFit();
            fuelSlider.interactable = true;
            refuelButton.interactable = fuelCost <= PlayerData.Money;
        }
        else
        {
            fuelSlider.interactable = false;
            fuelSlider.value = 0;
            refuelButton.interactable = false;
        }

        ammoCost = ammoPrice * Mathf.RoundToInt(ammoSlider.value);

        restockAmmoCostText.text = "Ammo cost: " + ammoCost;

        // Defence ammo follows the same rules as fuel: the slider reaches up to a full store.
        Ship ship = currentNPC.inputPlayer.ownedShip;
        // A full store gives a maximum of 0, which locks both the slider and the restock button.
        ammoSlider.maxValue = ship.maxDefenceAmmo - ship.defenceAmmo;
        ammoSlider.interactable = ammoSlider.maxValue > 0;
        restockAmmoButton.interactable = ammoSlider.maxValue > 0 && ammoCost <= PlayerData.Money;
    }

    public void updateItemList(NPCShop npc)
    {
        currentNPC = npc;

        // The money text is written only when both labels exist; slots itself is not written here.
        if (money != null && slots != null)
        {
            money.text = PlayerData.Money.ToString();
        }

        // The buy and sell buttons are destroyed and the lists cleared, so each call starts from
        // empty lists.
        for (int i = 0; i < buyButtons.Count; i++)
        {
            Destroy(buyButtons[i].gameObject);
        }

        buyButtons.Clear();

        for (int i = 0; i < sellButtons.Count; i++)
        {
            Destroy(sellButtons[i].gameObject);
        }

        sellButtons.Clear();
    }

    /// <summary>
    /// Buys the fuel set on the slider at the cost shown.
    /// </summary>
    public void refuelShip()
    {
        // Charges fuelCost from the last Update, which matches the price shown. It then refuels by
        // the same rounded unit count that price was based on.
        PlayerData.TakeMoney(fuelCost, true);
        currentNPC.inputPlayer.ownedShip.refuel(Mathf.RoundToInt(fuelSlider.value));
        fuelSlider.value = 0;
    }

    /// <summary>
    /// Buys the defence ammo set on the slider at the cost shown.
    /// </summary>
    public void restockShipDefenseAmmo()
    {
        PlayerData.TakeMoney(ammoCost, true);
        // The rounded slider amount is added directly to the ship's defence ammo.
        currentNPC.inputPlayer.ownedShip.defenceAmmo += Mathf.RoundToInt(ammoSlider.value);
        ammoSlider.value = 0;
    }
}
