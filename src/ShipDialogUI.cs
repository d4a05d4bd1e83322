/*
 * Shows a hailed ship's dialog. It rolls one weighted-random action per dialog button, spawns a
 * prefab button for each enabled pick and sets three fixed choices (power up weapons, threaten,
 * trade). The overloads chain down to the two-argument SetEventTreeText, which clears the UI, sets
 * the fixed buttons and builds the list. A click clears the UI, drops the stored picks of that
 * dialog and calls the clicked action's Update.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShipDialogUI : MonoBehaviour
{
    public Text dialogText;
    public Image NPCHead;
    public Text NPCName;
    public DialogButton DialogButtonPrefab;
    public RectTransform DialogButtonsRect;
    public Button powerUpWeaponsButton;
    public Button threatenButton;
    public Button tradeButton;

    /// <summary>
    /// Static, so the fixed-choice handlers and Update read it directly; PowerUpWeapons and
    /// Threaten dereference it without a null check.
    /// </summary>
    public static ShipBasic hailedShip;

    private EventTreeSystem.EventTree currentEventTree;
    public List<Button> currentButtons = new List<Button>();
    public delegate void OnHailDelegate();
    /// <summary>
    /// Set by the seven-argument overload so that the next build keeps the caller's fixed-button
    /// visibility; it is reset after one build.
    /// </summary>
    private bool overide = false;

    void OnEnable()
    {
        InputPlayer.inDialog = true;
    }
    void OnDisable()
    {
        InputPlayer.inDialog = false;
    }


    public void PowerUpWeapons()
    {
        PlayerData.player.currentMode = InputObject.ShipMode.Combat;
        hailedShip.MakeHostileToPlayer();
        ClearUI();
    }

    public void Threaten()
    {
        // The integer range gives 0 to 99, so values 0 to 49 (50 of 100) turn the ship hostile.
        if(Random.Range(0, 100) < 50)
        {
            PlayerData.player.currentMode = InputObject.ShipMode.Combat;
            hailedShip.MakeHostileToPlayer();
        }
        else
        {
            // The integer range excludes 3, so 1 or 2 crates, with hailedShip.lvl - 2 and
            // hailedShip.lvl passed on.
            CratePool.SpawnRandomCrates(hailedShip.transform.position, Random.Range(1, 3), hailedShip.lvl - 2, hailedShip.lvl);
            PlayerData.player.currentMode = InputObject.ShipMode.Default;
        }
        ClearUI();
    }

    /// <summary>
    /// Only returns to Default mode and clears the buttons.
    /// </summary>
    public void BuyGoods()
    {
        PlayerData.player.currentMode = InputObject.ShipMode.Default;
        ClearUI();
    }

    /// <summary>
    /// Runs each frame; while hailedShip is set and dead, it resets the mode and clears again on
    /// every frame.
    /// </summary>
    public void Update()
    {
        if(hailedShip != null)
        {
            if(hailedShip.shipHealth.dead)
            {
                PlayerData.player.currentMode = InputObject.ShipMode.Default;
                ClearUI();
            }
        }
    }

    public void SetEventTreeText(EventTreeSystem.EventTree EventTree, Sprite sprite, string npcName, bool trade, bool hostile, bool threat, EventTreeSystem.Dialog dialog)
    {
        this.powerUpWeaponsButton.gameObject.SetActive(hostile);
        this.tradeButton.gameObject.SetActive(trade);
        this.threatenButton.gameObject.SetActive(threat);
        overide = true;
        SetEventTreeText(EventTree, sprite, npcName, dialog);
    }

    /// <summary>
    /// Sets portrait and name, which the two-argument overload never sets, so calling that one
    /// directly keeps the previous ones.
    /// </summary>
    public void SetEventTreeText(EventTreeSystem.EventTree EventTree, Sprite sprite, string npcName, EventTreeSystem.Dialog dialog)
    {
        this.NPCHead.sprite = sprite;
        this.NPCName.text = npcName;
        SetEventTreeText(EventTree, dialog);
    }

    public void SetEventTreeText(EventTreeSystem.EventTree EventTree, EventTreeSystem.Dialog dialog)
    {
        ClearUI();
        // ClearUI has just emptied the list, so this block runs.
        if (currentButtons.Count == 0)
        {
            if (overide == false)
            {
                // No hailed ship hides all three; a friendly faction shows trade and power-up; any
                // other status shows threaten and power-up.
                if (hailedShip == null)
                {
                    this.threatenButton.gameObject.SetActive(false);
                    this.tradeButton.gameObject.SetActive(false);
                    this.powerUpWeaponsButton.gameObject.SetActive(false);
                }
                else if (hailedShip.faction.GetFactionStatusCompared(PlayerData.faction, null) == Faction.Status.Friendly)
                {
                    this.threatenButton.gameObject.SetActive(false);
                    this.tradeButton.gameObject.SetActive(true);
                    this.powerUpWeaponsButton.gameObject.SetActive(true);
                }
                else
                {
                    this.threatenButton.gameObject.SetActive(true);
                    this.tradeButton.gameObject.SetActive(false);
                    this.powerUpWeaponsButton.gameObject.SetActive(true);
                }

            }
            this.overide = false;

            currentEventTree = EventTree;

            int i = 0;
            for (int j = 0; j < dialog.dialogButtons.Count; j++)
            {

                // check if the dialog button has already a selected action
                if (dialog.dialogButtons[j].SelectedAction == null)
                {
                    // Calculate the max chance
                    int maxChance = 0;
                    // Each chance counts as at least 1, as in DialogUI, so all-zero chances
                    // still pick an action.
                    for (i = 0; i < dialog.dialogButtons[j].actions.Count; i++)
                    {
                        // Example: chances 0, 3 and 5 become 1, 3 and 5, so maxChance is 9 and the
                        // roll is 0 to 8.
                        maxChance += Mathf.Clamp(dialog.dialogButtons[j].actions[i].chance, 1, 9999999);
                    }

                    // Get a random number between 0 and the maxChance
                    int random = UnityEngine.Random.Range(0, maxChance);

                    // check in wich chance intervall the random number is and take this intervall action
                    for (i = 0; i < dialog.dialogButtons[j].actions.Count; i++)
                    {
                        // With the roll at 2: 2 >= 1 leaves 1, then 1 < 3 stops at i = 1. The roll
                        // is below maxChance, so a non-empty list always stops inside it; an empty
                        // list leaves i at 0 and actions[0] out of range.
                        if (random >= Mathf.Clamp(dialog.dialogButtons[j].actions[i].chance, 1, 9999999))
                        {
                            random -= Mathf.Clamp(dialog.dialogButtons[j].actions[i].chance, 1, 9999999);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // store the action
                    dialog.dialogButtons[j].SelectedAction = dialog.dialogButtons[j].actions[i];

                    // init the action and maybe this changes the actions state. That`s why it`s not possible at the moment to recalcute the chance each time
                    dialog.dialogButtons[j].SelectedAction.InitAction();
                }

                // check if the state of the action is enabled
                if (dialog.dialogButtons[j].SelectedAction.enabled)
                {
                    // SetDialog is not called here, so the type icon keeps the prefab's state.
                    DialogButton button = (DialogButton)Instantiate(DialogButtonPrefab);
                    // Set the Button to the panel
                    button.transform.SetParent(DialogButtonsRect, false);
                    button.transform.localPosition = new Vector3(0, 0, 0);
                    button.transform.localEulerAngles = new Vector3(0, 0, 0);
                    // Copies j, because the lambda would otherwise capture the one shared loop
                    // variable and see its final value.
                    int index = j;
                    // The pair is carried in a Vector2 of floats and cast back to int on click;
                    // integers are exact up to 2^24.
                    int EventTreePartIndex = dialog.persistentID;
                    button.button.onClick.AddListener(() => OnButtonClick(new Vector2(EventTreePartIndex, index)));
                    currentButtons.Add(button.button);

                    if (dialog.eventTree.readyForTranslation)
                    {
                        button.ButtonName.text = Language.Get("[Dialog] [Button] " + this.currentEventTree.persistentID + " " + dialog.persistentID + " " + j, "Events");
                    }
                    else
                    {
                        button.ButtonName.text = dialog.dialogButtons[j].name;
                    }

                    // The hotkey label is the 1-based position among shown buttons, so if button 0
                    // is disabled, button 1 reads "1.".
                    button.ButtonHotkey.text = this.currentButtons.Count.ToString() + ".";

                    // set if the button is interactable
                    button.button.interactable = dialog.dialogButtons[j].SelectedAction.interactable;
                }
            }

            // The flag comes from dialog.eventTree, but the key uses currentEventTree's
            // persistentID.
            if (dialog.eventTree.readyForTranslation)
            {
                this.dialogText.text = Language.Get("[Dialog] " + this.currentEventTree.persistentID + " " + dialog.persistentID, "Events");
            }
            else
            {
                this.dialogText.text = dialog.text;
            }

        }
    }

    /// <summary>
    /// Only the dynamic buttons and the text are reset; the fixed buttons and hailedShip are left
    /// as they are.
    /// </summary>
    public void ClearUI()
    {
        for (int i = 0; i < currentButtons.Count; i++)
        {
            Destroy(currentButtons[i].gameObject);
        }
        currentButtons.Clear();
        dialogText.text = string.Empty;
    }

    /// <summary>
    /// The same order as DialogUI: clear, drop the stored picks so they are rolled again, then
    /// Update, which may load the next dialog.
    /// </summary>
    void OnButtonClick(Vector2 value)
    {
        this.ClearUI();
        // get the selected dialog via the index 
        EventTreeSystem.Dialog nextDialog = (EventTreeSystem.Dialog)this.currentEventTree.GetPart((int)value.x);
        // Read before the loop below sets SelectedAction to null, otherwise this would be null.
        EventTreeSystem.ButtonAction clickedAction = nextDialog.dialogButtons[(int)value.y].SelectedAction;
        // clear all selcted actions
        for (int i = 0; i < nextDialog.dialogButtons.Count; i++)
        {
            nextDialog.dialogButtons[i].SelectedAction = null;
        }
        // update the action in this case it will load the next dialog
        clickedAction.Update(currentEventTree);
    }
}
