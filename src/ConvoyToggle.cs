/*
 * Toggle counterpart of ConvoyButton that forwards the configured event types for pointer enter,
 * exit and click to ConvoyUIEvents.InvokeGameEvent after the base handling. It has no interactable
 * check, so a disabled toggle still plays audio and sets the hover flag.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ConvoyToggle : Toggle
{
    public ConvoyUIEvents.EventType[] onPointerEnterEvents = { ConvoyUIEvents.EventType.PlayOnEnterAudio, ConvoyUIEvents.EventType.TriggerOnPointerOverButton };
    public ConvoyUIEvents.EventType[] onPointerExitEvents = { ConvoyUIEvents.EventType.PlayOnExitAudio, ConvoyUIEvents.EventType.OnPointerExit };
    /// <summary>
    /// Unlike the button, a click sends only the click audio by default, so mouseOverAnyButton
    /// stays true until the pointer leaves.
    /// </summary>
    public ConvoyUIEvents.EventType[] onPointerClickEvents = { ConvoyUIEvents.EventType.PlayOnClickAudio };

    public override void OnPointerEnter(PointerEventData eventData)
    {
        base.OnPointerEnter(eventData);
        for (int i = 0; i < onPointerEnterEvents.Length; i++)
        {
            ConvoyUIEvents.InvokeGameEvent(onPointerEnterEvents[i]);
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        base.OnPointerExit(eventData);
        for (int i = 0; i < onPointerExitEvents.Length; i++)
        {
            ConvoyUIEvents.InvokeGameEvent(onPointerExitEvents[i]);
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        base.OnPointerClick(eventData);
        for (int i = 0; i < onPointerClickEvents.Length; i++)
        {
            ConvoyUIEvents.InvokeGameEvent(onPointerClickEvents[i]);
        }
    }
}
