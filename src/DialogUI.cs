using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DialogUI : MonoBehaviour
{

    public Text dialogText;
    public Image NPCHead;
    public Text NPCName;
    public DialogButton DialogButtonPrefab;
    public RectTransform DialogButtonsRect;

    private EventTreeSystem.EventTree currentEventTree;
    public List<Button> currentButtons = new List<Button>();
    private bool pilotNpc = false;
    void OnEnable()
    {
        InputPlayer.inDialog = true;
    }
    void OnDisable()
    {
        InputPlayer.inDialog = false;
    }

    /// <summary>
    /// Sets pilotNpc so the overload below keeps this portrait and name instead of taking them from
    /// the tree's current NPC.
    /// </summary>
    public void SetEventTreeText(EventTreeSystem.EventTree EventTree, EventTreeSystem.Dialog dialog, Sprite sprite, string npcName)
    {
        this.NPCHead.sprite = sprite;
        this.NPCName.text = npcName;
        pilotNpc = true;
        SetEventTreeText(EventTree, dialog);
    }

    public void SetEventTreeText(EventTreeSystem.EventTree EventTree, EventTreeSystem.Dialog dialog)
    {
        // ClearUI empties currentButtons, so the check below always passes after it.
        ClearUI();
        if (currentButtons.Count == 0)
        {
            currentEventTree = EventTree;

            if (pilotNpc == false)
            {
                this.NPCHead.sprite = currentEventTree.currentNPC.portrait;
                this.NPCName.text = this.currentEventTree.currentNPC.name;
            }
            // Reset here so the next call without a portrait goes back to the tree's NPC.
            pilotNpc = false;

            int i = 0;
			for (int j = 0; j < dialog.dialogButtons.Count; j++)
			{

                // check if the dialog button has already a selected action
                if (dialog.dialogButtons[j].SelectedAction == null)
                {
                    // Calculate the max chance
                    int maxChance = 0;
                    // Each chance is clamped to at least 1, so zero or negative chances still get
                    // a slot and maxChance stays above zero for a non-empty list. Example: chances
                    // 0, 3 and 6 give 1 + 3 + 6 = 10, and Range returns 0 to 9.
                    for (i = 0; i < dialog.dialogButtons[j].actions.Count; i++)
                    {
                        maxChance += Mathf.Clamp(dialog.dialogButtons[j].actions[i].chance, 1, 9999999);
                    }

                    // Get a random number between 0 and the maxChance
                    int random = UnityEngine.Random.Range(0, maxChance);

                    // check in wich chance intervall the random number is and take this intervall action
                    for (i = 0; i < dialog.dialogButtons[j].actions.Count; i++)
                    {
                        // Walks the intervals by subtracting each weight. With weights 1, 3 and 6,
                        // a roll of 5 skips the first (4 left), then the second (1 left), and
                        // lands on the third.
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
                    // Chance picks are stored on the button and reused until a click clears them,
                    // so reopening the same dialog shows the same replies.
                    DialogButton button = (DialogButton)Instantiate(DialogButtonPrefab);
                    button.SetDialog(dialog.dialogButtons[j].SelectedAction, dialog.dialogButtons[j].SelectedAction.Connections,dialog);
                    // Set the Button to the panel
                    button.transform.SetParent(DialogButtonsRect, false);
                    button.transform.localPosition = new Vector3(0, 0, 0);
                    button.transform.localEulerAngles = new Vector3(0, 0, 0);
                    // Copies into locals so each listener captures its own index rather than the
                    // shared loop variable.
                    int index = j;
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

                    // Hotkey numbers count only the buttons shown, so hidden actions leave no gaps
                    // in the numbering.
                    button.ButtonHotkey.text = this.currentButtons.Count.ToString() + ".";

                    // set if the button is interactable
                    button.button.interactable = dialog.dialogButtons[j].SelectedAction.interactable;
                }
            }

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
    /// value.x is the dialog's persistentID, used as a part index, and value.y is the button index.
    /// The UI is cleared before Update, because Update may open the next dialog and that would
    /// otherwise be wiped.
    /// </summary>
    void OnButtonClick(Vector2 value)
    {
        this.ClearUI();
        // get the selected dialog via the index 
        EventTreeSystem.Dialog nextDialog = (EventTreeSystem.Dialog)this.currentEventTree.GetPart((int)value.x);
        EventTreeSystem.ButtonAction clickedAction = nextDialog.dialogButtons[(int)value.y].SelectedAction;
        // clear all selcted actions
        for (int i = 0; i < nextDialog.dialogButtons.Count; i++)
        {
            // Clearing before Update makes the next visit to this dialog roll its chances again.
            nextDialog.dialogButtons[i].SelectedAction = null;
        }
        // update the action in this case it will load the next dialog
        clickedAction.Update(currentEventTree);
    }
}
