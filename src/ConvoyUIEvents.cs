/*
 * Static hub for UI events. InvokeGameEvent first updates the shared mouseOverAnyButton flag for
 * the hover and exit types, then passes the type to every subscribed listener, so listeners
 * already see the new flag value.
 */
using UnityEngine;

public class ConvoyUIEvents
{
    public enum EventType
    {
        None,
        PlayOnEnterAudio,
        PlayOnExitAudio,
        PlayOnClickAudio,
        TriggerOnPointerOverButton,
        OnPointerExit,
        OnPointerEnterShip
    }

    public delegate void TriggerEvent(EventType type);
    private static TriggerEvent events;

    public static bool mouseOverAnyButton;

    public static void ClearAllGameEvents()
    {
    }

    public static void AddListner(TriggerEvent e)
    {
        // Adding the same handler twice makes it run twice per event, and each removal takes off
        // one copy.
        events += e;
    }

    public static void RemoveListner(TriggerEvent e)
    {
        events -= e;
    }

    public static void InvokeGameEvent(EventType type)
    {
        switch (type)
        {
            case EventType.TriggerOnPointerOverButton:
                mouseOverAnyButton = true;
                break;
            case EventType.OnPointerExit:
                mouseOverAnyButton = false;
                break;
        }
        if (events != null)
        {
            events(type);
        }
    }
}
