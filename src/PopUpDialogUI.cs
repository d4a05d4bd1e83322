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

	void Start ()
    {
        
	}
	
    /// <summary>
    /// Resets the counter, so coroutines still waiting only run their callbacks and no longer hide
    /// the panel.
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

        // Grows the panel by the text size on every call, so repeated pop-ups keep widening it.
        this.rectTransfrom.sizeDelta = this.rectTransfrom.sizeDelta + this.dialogText.rectTransform.sizeDelta;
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
