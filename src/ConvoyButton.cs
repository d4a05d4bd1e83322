/*
 * Extends the UI Button. After the base handling, each pointer enter, exit and click sends every
 * event type in the matching array, in order, through ConvoyUIEvents.InvokeGameEvent, but only
 * while the button is interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ConvoyButton : Button
{
    public ConvoyUIEvents.EventType[] onPointerEnterEvents = { ConvoyUIEvents.EventType.PlayOnEnterAudio, ConvoyUIEvents.EventType.TriggerOnPointerOverButton };
    public ConvoyUIEvents.EventType[] onPointerExitEvents = { ConvoyUIEvents.EventType.PlayOnExitAudio, ConvoyUIEvents.EventType.OnPointerExit };
    /// <summary>
    /// A click also sends OnPointerExit by default, which clears the shared mouseOverAnyButton flag
    /// even while the pointer is still over the button.
    /// </summary>
    public ConvoyUIEvents.EventType[] onPointerClickEvents = { ConvoyUIEvents.EventType.PlayOnClickAudio, ConvoyUIEvents.EventType.OnPointerExit };

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        // A non-interactable button still gets the base handling but sends nothing, so hovering it
        // never sets the hover flag.
        if (interactable)
        {
            for (int i = 0; i < onPointerEnterEvents.Length; i++)
            {
                ConvoyUIEvents.InvokeGameEvent(onPointerEnterEvents[i]);
            }
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        if (interactable)
        {
            for (int i = 0; i < onPointerExitEvents.Length; i++)
            {
                ConvoyUIEvents.InvokeGameEvent(onPointerExitEvents[i]);
            }
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        if (interactable)
        {
            for (int i = 0; i < onPointerClickEvents.Length; i++)
            {
                ConvoyUIEvents.InvokeGameEvent(onPointerClickEvents[i]);
            }
        }
    }
}
