using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class PopUpDialogUI : MonoBehaviour
{
    public Text dialogText;
    public Image NPCHead;
    public Text NPCName;
    public RectTransform rectTransfrom;

    public int amountOfPopups = 0;

    private Vector2 baseSize;
    private bool baseSizeStored = false;

	void Start ()
    {
        
	}
	
    /// <summary>
    /// Hides the panel and resets the counter. Hiding stops the coroutines still waiting, so their
    /// callbacks are dropped; a load activates the pop-ups that were still open again.
    /// </summary>
    public void Close()
    {
        this.gameObject.SetActive(false);
        amountOfPopups = 0;
    }

    public void SetText(EventTreeSystem.PopUpDialog dialog, float delayTime, LoadAssets.EventTriggerDelegate delay)
    {
         if (dialog.eventTree.readyForTranslation)
        {
            this.dialogText.text = Language.Get("[Dialog] " + dialog.eventTree.persistentID + " " + dialog.persistentID, "Events");
        }
        else
        {
            this.dialogText.text = dialog.text;
        }
        NPCHead.sprite = dialog.npcPortait;
        NPCName.text = dialog.npcName;
        this.gameObject.SetActive(true);
        // Only delays above 0.3 seconds raise OnPopupDialog. A delay of 0.3 or less waits
        // silently, and zero or less raises the event and calls back at once.
        if (delayTime > 0)
        {
            if (delayTime > 0.3f)
            {
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnPopupDialog);
            }
            StartCoroutine(Delay(delayTime, delay));
        }
        else
        {
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnPopupDialog);
            delay();
        }

        // Sizes the panel as its original size plus the text size.
        if (!baseSizeStored)
        {
            baseSize = this.rectTransfrom.sizeDelta;
            baseSizeStored = true;
        }
        this.rectTransfrom.sizeDelta = baseSize + this.dialogText.rectTransform.sizeDelta;
    }

    /// <summary>
    /// Counts open pop-ups, so the panel hides only when the last overlapping delay ends. The
    /// callback runs either way.
    /// </summary>
    IEnumerator Delay(float delay, LoadAssets.EventTriggerDelegate delayDel)
    {
        amountOfPopups += 1;
        yield return new WaitForSeconds(delay);
        amountOfPopups -= 1;
        if (amountOfPopups == 0)
        {
            this.gameObject.SetActive(false);
        }
        delayDel();
    }
}
