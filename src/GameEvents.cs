/*
 * Static event hub keyed by EventType, with two separate listener tables: one for game code and
 * one for event tree scripts. Listeners are combined as multicast delegates per type, and
 * InvokeGameEvent calls the game listeners first and then the event tree listeners for the same
 * type. Each table can be cleared on its own, leaving the other intact.
 */
using System.Collections.Generic;

/// <summary>
/// Events used for tiggering event tree script and event tree functions.
/// </summary>


public class GameEvents
{
    public enum EventType { None, OnPlayerSpawn, OnPickupExtinguisher, OnWarpEnter, OnWarpExit, OnDock, OnUndock, OnEnterCockpit,
        OnExitCockpit, ShipOnFire, ShipNotOnFire, ARoomOnFire, ARoomNotOnFire, ARoomHeald, ARoomBroken, OnDestroyContainer,
        OnAddItem, OnRemoveItem, OnCombatMode, OnDockingMode, OnCruiseMode, OnCruiseCharge, OnEnterShipBuilder, OnExitShipBuilder,
        OnPlaceObject, OnPlaceRoomTile, OnPopupDialog, OnNotification, OnFleetWarp, OnGivePart, 
        BuilderTakePart, BuilderGivePart, UnlockTemplate, BuildTemplate, OnEnterStation, OnExitStation, OnGameLoad, onGameReset, OnGameSave,
    OnPreGameSave, OnQuestUpdate, OnReloadAmmo, OnReloadRepairgun, OnContainerPinata, OnFadeToBlack, OnShipWrecked, OnHackSucces, OnFoundHackKey, OnGraphicsSettingsChange}

    public delegate void TriggerEvent();

    static Dictionary<EventType, TriggerEvent> gameEvents = new Dictionary<EventType, TriggerEvent>();
    static Dictionary<EventType, TriggerEvent> gameEventreeEvents = new Dictionary<EventType, TriggerEvent>();

    /// <summary>
    /// These expose the live dictionaries, so callers can change the tables directly.
    /// </summary>
    public static Dictionary<EventType, TriggerEvent> GameEventsDic { get{ return gameEvents; } }
    public static Dictionary<EventType, TriggerEvent> GameEventreeEventsDic { get { return gameEventreeEvents; } }

    public static void ClearAllGameEventTreeEvents()
    {
        gameEventreeEvents.Clear();
    }
    public static void ClearAllGameEvents()
    {
        gameEvents.Clear();
    }
    
    /// <summary>
    /// The first listener for a type creates the entry and later ones are appended to its delegate
    /// chain; adding the same handler twice makes it run twice.
    /// </summary>
    public static void AddListner(EventType type, TriggerEvent e)
    {
        if (gameEvents.ContainsKey(type))
        {
            gameEvents[type] += e;
        }
        else
        {
            gameEvents.Add(type, e);
        }
    }
    public static void RemoveListner(EventType type, TriggerEvent e)
    {
        if (gameEvents.ContainsKey(type))
        {
            // Removing the last handler leaves the key with a null delegate, which is why
            // InvokeGameEvent checks for null.
            gameEvents[type] -= e;
        }
    }

    public static void AddEventTreeListner(EventType type, TriggerEvent e)
    {
        if (gameEventreeEvents.ContainsKey(type))
        {
            gameEventreeEvents[type] += e;
        }
        else
        {
            gameEventreeEvents.Add(type, e);
        }
    }
    public static void RemoveEventTreeListner(EventType type, TriggerEvent e)
    {
        if (gameEventreeEvents.ContainsKey(type))
        {
            gameEventreeEvents[type] -= e;
        }
    }


    public static void InvokeGameEvent(EventType type)
    {
        // None is never dispatched, even if listeners were added for it.
        if (type != EventType.None)
        {
            if (gameEvents.ContainsKey(type))
            {
                // A type with no entry or with a null delegate is skipped silently.
                if (gameEvents[type] != null)
                {                   
                    gameEvents[type]();
                }
            }
            if (gameEventreeEvents.ContainsKey(type))
            {
                if (gameEventreeEvents[type] != null)
                {                    
                    gameEventreeEvents[type]();
                }
            }
        }
    }
}
