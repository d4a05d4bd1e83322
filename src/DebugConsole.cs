/*
 * Runs an in-game debug panel that F1 shows or hides, refreshing its three dropdowns from the
 * part, template and trade-item lists each time it is toggled, and rewriting the threat, cooldown
 * and ship-count readouts every frame while it is open. UI callbacks then act on game state:
 * unlocking the debug panel by password, setting time scale, and granting money, parts, templates
 * and cargo. The grant methods use the dropdown index directly as an index into the name lists
 * that UpdateValues filled, so those lists and the dropdown options must stay in the same order.
 * The debugMode flag is static, so it outlives this component's enable cycles.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DebugConsole : MonoBehaviour {
    public GameObject console;
    public GameObject debug;
    public Text timeScaleText;
    public Slider threatSlider;
    public Text threatText;
    public Slider encounterCooldownSlider;
    public Text encountCooldownText;
    public Text currentShips;
    public Slider timeScale;
    public Dropdown items;
    public Slider itemAmount;
    public Text itemAmountText;
    public Dropdown templates;
    public Dropdown tradeItems;
    public Slider tradeAmount;
    public Text tradeAmountText;
    public Toggle devMode;
    public InputField debugPassword;
    /// <summary>
    /// Static, so every DebugConsole shares it and it keeps its value across disable and enable;
    /// OnEnable reads it to refill the password field.
    /// </summary>
    public static bool debugMode = false;
    /// <summary>
    /// These lists are kept parallel to the dropdown options, so index n of a dropdown is entry n
    /// of its list, which the grant methods rely on.
    /// </summary>
    List<string> itemNames = new List<string>();
    List<string> templatesNames = new List<string>();
    List<string> tradeNames = new List<string>();
    // Use this for initialization
    void Start() {
        // The panel starts hidden, and only F1 in Update opens it.
        console.SetActive(false);
    }

    void OnEnable() {
        devMode.gameObject.SetActive(false);
        debugPassword.transform.gameObject.SetActive(true);
        // When debug mode is already on, the field shows the accepted phrase again. The text
        // component is set as well so the visible label matches at once.
        if (debugMode) {
            debugPassword.text = "Hacks!";
            debugPassword.textComponent.text = debugPassword.text;
        }
        // The slider opens at the current time scale rather than at a stale value.
        timeScale.value = Time.timeScale;
    }

    /// <summary>
    /// Rebuilds each dropdown from scratch: it clears the backing list and the options, copies
    /// names in source order, then adds them. No stale entries remain, and each option index equals
    /// its source index.
    /// </summary>
    void UpdateValues() {
        itemNames.Clear();
        items.ClearOptions();
        for (int i = 0; i < Assets.partPaths.Count; i++) {
            itemNames.Add(Assets.partPaths[i].name);
        }
        items.AddOptions(itemNames);

        templatesNames.Clear();
        templates.ClearOptions();
        for (int i = 0; i < Assets.templatePaths.Count; i++) {
            templatesNames.Add(Assets.templatePaths[i].name);
        }
        templates.AddOptions(templatesNames);

        tradeNames.Clear();
        tradeItems.ClearOptions();
        for (int i = 0; i < GameData.itemNames.Count; i++) {
            tradeNames.Add(GameData.itemNames[i].name);
        }
        tradeItems.AddOptions(tradeNames);
    }

    // Update is called once per frame
    void Update() {
        // This runs on both opening and closing, so the dropdowns are refreshed on every F1 press.
        if (Input.GetKeyDown(KeyCode.F1)) {
            console.SetActive(!(console.activeSelf));
            UpdateValues();
        }
        // The readouts are rewritten every frame, but only while the panel is visible.
        if (console.activeSelf) {
            threatSlider.value = PlayerData.currentThreat;
            threatText.text = "Threat: " + PlayerData.currentThreat;
            encounterCooldownSlider.value = EncounterController.cooldown;
            encountCooldownText.text = "Encounter Cooldown: " + EncounterController.cooldown;
            currentShips.text = "Enemys: " + PlayerData.currentEnemys +
            "\nNeutrals: " + PlayerData.currentNeutral +
            "\nFriendly's: " + PlayerData.currentFriendlys +
            "\nHazerds: " + PlayerData.currentHazerds +
            "\nTraders in range: " + TradeFleet.currentActiveFleets +
            "\nPatroles in range: " + PatrollFleet.currentActiveFleets +
            "\nWracks in range: " + ShipHealth.amountOfWracks;
        }
    }

    /// <summary>
    /// Any text other than the exact phrase turns debug mode off and hides the debug panel, so
    /// editing the field away from it locks the panel again.
    /// </summary>
    public void SetText(string text) {
        if (text == "Hacks!") {
            debugMode = true;
            debug.SetActive(debugMode);
        }
        else {
            debugMode = false;
            debug.SetActive(debugMode);
        }
    }

    /// <summary>
    /// Changes only the flag; the debug panel's visibility stays as SetText last set it.
    /// </summary>
    public void OnToggleDevMode(bool value) {
        debugMode = value;
    }

    /// <summary>
    /// Rounds to one decimal before applying and displaying, so a slider at 1.26 sets a time scale
    /// of 1.3.
    /// </summary>
    public void TimeScale(float value) {
        Time.timeScale = (float)System.Math.Round(value, 1);
        timeScaleText.text = "Time Scale: " + (float)System.Math.Round(value, 1);
    }

    public void GiveMoney() {
        PlayerData.GiveMoney(10000, false);
    }

    public void UpdateItemValue() {
        itemAmountText.text = itemAmount.value.ToString();
    }

    public void UpdateTradeValue() {
        tradeAmountText.text = tradeAmount.value.ToString();
    }

    public void UnlockAll() {
        // Sets every owned part stack to exactly 100, lowering any larger stack, and marks every
        // template both unlocked and buildable.
        for (int i = 0; i < PlayerData.partsInventory.Count; i++) {
            PlayerData.partsInventory[i].amount = 100;
        }
        for (int i = 0; i < PlayerData.templatesInventory.Count; i++) {
            PlayerData.templatesInventory[i].unlocked = true;
            PlayerData.templatesInventory[i].build = true;
        }
    }

    public void GiveItems() {
        // Needs UpdateValues to have run on an F1 press so that itemNames is filled. The chosen
        // name is turned back into an ID with StringToID.IDofName, and the slider value is
        // truncated to an int.
        PlayerData.GivePart(StringToID.IDofName(Assets.partPaths, itemNames[items.value]), (int)itemAmount.value);
    }

    public void GiveTemplate() {
        PlayerData.UnlockTemplate(StringToID.IDofName(Assets.templatePaths, templatesNames[templates.value]));
    }

    public void GiveTrade() {
        // Adds one item per pass. The int counter is compared with the float slider, so a value of
        // 3 gives three items, and 2.5 also gives three (passes 0, 1, 2).
        for (int i = 0; i < tradeAmount.value; i++) {
            PlayerData.player.ownedShip.AddItem(StringToID.IDofName(GameData.itemNames, tradeNames[tradeItems.value]));
        }
    }
}
