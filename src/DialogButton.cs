using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class DialogButton : MonoBehaviour
{
    public Button button;
    public Text ButtonName;
    public Text ButtonHotkey;
    public Image typeImage;
    public Sprite[] sprites;

    /// <summary>
    /// Picks the icon from the action type by exact type match, so subclasses of these actions fall
    /// through to the hidden icon. sprites needs at least four entries, and con must not be empty
    /// for a close action.
    /// </summary>
    public void SetDialog(EventTreeSystem.ButtonAction action, List<EventTreeSystem.ConnectionData> con, EventTreeSystem.Dialog d)
    {
        // Set the default image to enabled
        typeImage.enabled = true;

        // Check if the action is of the type CloseDialog
        if (action.GetType() == typeof(EventTreeSystem.CloseDialog))
        {
            // Check if the button is connected to an if block
            if (con[0].state == EventTreeSystem.ConnectionData.connectionStatus.connected
                && d.eventTree.GetPart(con[0].toPartIndex).GetType() == typeof(EventTreeSystem.IfBlock))
            {
                // Disable the Image
                this.typeImage.enabled = false;
            }
            else
            {
                // Set the image to an image showing a door that close cause the action is of the type close dialog
                this.typeImage.sprite = sprites[1];
            }
        }
        else if (action.GetType() == typeof(EventTreeSystem.ModMoney))
        {
            this.typeImage.sprite = sprites[2];
        }
        else if (action.GetType() == typeof(EventTreeSystem.ModTradeItem))
        {
            this.typeImage.sprite = sprites[3];
        }
        else if (action.GetType() == typeof(EventTreeSystem.IfDialog))
        {
            this.typeImage.enabled = false;
        }
        else
        {
            this.typeImage.enabled = false;
        }
    }
}
