/*
 * Defines the actions a dialog button can carry. In InitAction each action decides whether its
 * button is on and clickable, and in Update it decides where the event tree goes when the button
 * is clicked. Every action exposes its outgoing links through Connections, which rebuilds one
 * shared list from its DialogConnection and TriggerConnection fields on each read. On a click, an
 * action first either opens the next dialog through GoToDialog or closes the conversation. It then
 * fires its trigger connection through ActiveTrigger, and only after that applies its own effect,
 * such as changing money or cargo. Closing returns to the character UI when the player has no
 * ship, and otherwise resets the ship input mode to Default.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Rewired;

namespace EventTreeSystem
{
    /// <summary>
    /// Base action with no links and no effect; subclasses gate the button by writing enabled or
    /// interactable in InitAction.
    /// </summary>
    public class ButtonAction // Button Data
    {
        public int chance = 0;
        public bool enabled = true;
        public bool interactable = true;

        /// <summary>
        /// Shared by every read of Connections, since subclasses clear and refill this one list. A
        /// caller that holds an earlier result will see it change on the next read.
        /// </summary>
        protected List<ConnectionData> connections = new List<ConnectionData>();

        public ButtonAction() { }
        public virtual void OnLoad() { }

        public virtual List<ConnectionData> Connections
        {
            get { return connections; }
        }

        public virtual void InitAction() { }
        public virtual void Update(EventTree eventTree) { }
        public virtual void SettingsGUI(EventTree eventTree) { }
        public virtual string ErrorReport() { return string.Empty; }
    }

    public class CloseDialog : ButtonAction
    {
        public ConnectionData connection = new TriggerConnection();

        public CloseDialog() { }
        public override List<ConnectionData> Connections
        {
            get 
            { 
                // Rebuilt on every read so the list always holds the current connection object,
                // even after the field is reassigned.
                connections.Clear();
                connections.Add(connection);
                return connections;
            }
        }

        public override void Update(EventTree eventTree)
        {
            // A null ship selects the character UI; with a ship, the conversation ends by
            // returning the ship input mode to Default.
            if (PlayerData.player.ship == null)
            {
                PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
            }
            else
            {
                PlayerData.player.currentMode = InputObject.ShipMode.Default;
            }
            // The trigger fires after the UI change, so whatever it activates runs with the dialog
            // already closed.
            eventTree.ActiveTrigger(connection);
        }
    }

    public class NextDialog : ButtonAction
    {
        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData eConnection = new TriggerConnection();

        public NextDialog() { }
        public override List<ConnectionData> Connections
        {
            get
            {
                connections.Clear();
                connections.Add(dConnection);
                connections.Add(eConnection);
                return connections;
            }
        }

        public override void Update(EventTree eventTree)
        {
            // Opens the linked dialog before firing the trigger; each call does nothing when its
            // connection is not in the connected state.
            eventTree.GoToDialog(dConnection);
            eventTree.ActiveTrigger(eConnection);
        }
    }

    public class IfDialog : ButtonAction
    {
        public bool close;
        public bool intCondition;
        /// <summary>
        /// With invert true the button is enabled when the bool condition is true; with invert
        /// false it is enabled when the condition is false.
        /// </summary>
        public bool invert = true;
        /// <summary>
        /// Key into GameData.conditions or GameData.intConditions, depending on intCondition. It
        /// must match a condition registered by LoadConditions before InitAction runs.
        /// </summary>
        public int selectedConditionID = -1;

        public EventTree.IntCondition.type type;
        public int wantedValue;

        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData eConnection = new TriggerConnection();

        public IfDialog() { }

        public override void OnLoad() { }

        public override void InitAction()
        {
            if (intCondition)
                enabled = GetIntConditionResults();
            else
            {
                if(invert)
                enabled = GameData.conditions[selectedConditionID].conditionValue;
                else
                enabled = !GameData.conditions[selectedConditionID].conditionValue;
            }
            base.InitAction();
        }

        bool GetIntConditionResults()
        {
            // Compares the stored value with wantedValue using the chosen operator. For example,
            // with value 5 and wantedValue 3, GreaterThan gives true and LessThanOrEqual gives
            // false.
            int newvalue = GameData.intConditions[selectedConditionID].value;
            switch (type)
            {
                case EventTree.IntCondition.type.Equal:
                    {
                        return (wantedValue == newvalue);
                    }
                case EventTree.IntCondition.type.LessThan:
                    {
                        return (newvalue < wantedValue);
                    }
                case EventTree.IntCondition.type.GreaterThan:
                    {
                        return (newvalue > wantedValue);
                    }
                case EventTree.IntCondition.type.LessThanOrEqual:
                    {
                        return (newvalue <= wantedValue);
                    }
                case EventTree.IntCondition.type.GreaterThanOrEqual:
                    {
                        return (newvalue >= wantedValue);

                    }

            }
            // Reached only for a type value outside the five handled operators.
            return false;
        }

        public override List<ConnectionData> Connections
        {
            get
            {
                connections.Clear();
                // A closing button has no dialog link, so only the trigger connection is listed.
                if(!close)
                    connections.Add(dConnection);
                connections.Add(eConnection);
                return connections;
            }
        }

        public override void Update(EventTree eventTree)
        {
            if(!close)
                eventTree.GoToDialog(dConnection);
            else if (PlayerData.player.ship == null)
            {
                PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
            }
            else
            {
                PlayerData.player.currentMode = InputObject.ShipMode.Default;
            }
            eventTree.ActiveTrigger(eConnection);
        }
    }

    public class ModMoney : ButtonAction
    {
        public int money;
        public bool showNotification = true;
        public bool close;
        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData eConnection = new TriggerConnection();

        public ModMoney() { }

        public override void InitAction()
        {
            // Only costs are checked. For money -50 and a balance of 30 the button becomes
            // non-interactable; a gain leaves interactable as it was.
            if (money < 0)
                interactable = PlayerData.Money >= Mathf.Abs(money);
            base.InitAction();
        }

        public override List<ConnectionData> Connections
        {
            get
            {
                connections.Clear();
                if(!close)
                    connections.Add(dConnection);
                connections.Add(eConnection);
                return connections;
            }
        }

        public override void Update(EventTree eventTree)
        {
            if(!close)
                eventTree.GoToDialog(dConnection);
            else if (PlayerData.player.ship == null)
            {
                PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
            }
            else
            {
                PlayerData.player.currentMode = InputObject.ShipMode.Default;
            }
            eventTree.ActiveTrigger(eConnection);
            // The money change comes after navigation and the trigger. Zero and negative amounts
            // both go to TakeMoney with the absolute value.
            if(money > 0)
                 PlayerData.GiveMoney(money, showNotification);
            else
                PlayerData.TakeMoney(Mathf.Abs(money), showNotification);
        }
    }

    public class ModTradeItem : ButtonAction
    {
        public enum Options {Take, Give}
        public int itemID;
        public Options options;
        /// <summary>
        /// invisButton picks which flag InitAction clears: enabled when set, interactable
        /// otherwise.
        /// </summary>
        public bool close, invisButton;
        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData eConnection = new TriggerConnection();

        public ModTradeItem() { }

        public override void InitAction()
        {
            // Without an owned ship the button is gated, and the method returns before
            // base.InitAction.
            if (PlayerData.player.ownedShip == null)
            {
                if (invisButton)
                    enabled = false;
                else
                    interactable = false;
                return;
            }
            if (options == Options.Give)
            {
                TradeItem item = GameData.itemData.GetItemData(itemID);
                if(item == null)
                {
                    if (invisButton)
                        enabled = false;
                    else
                        interactable = false;
                    return;
                }
                // Give needs totalSpaceLeftInInventory above zero for the item's type. An unknown
                // itemID gates the button earlier.
                if (invisButton)
                    enabled = PlayerData.player.ownedShip.totalSpaceLeftInInventory(item.type) > 0;
                else
                    interactable = PlayerData.player.ownedShip.totalSpaceLeftInInventory(item.type) > 0;
            }
            else
            {
                List<Crate> items = PlayerData.player.ownedShip.getInventory();
                // Take starts gated and is reopened only if some crate in the inventory carries
                // itemID; the first match ends the scan.
                if (invisButton)
                    enabled = false;
                else
                    interactable = false;
                for (int i = 0; i < items.Count; i++)
                {
                    if (items[i].ID == itemID)
                    {
                        if (invisButton)
                            enabled = true;
                        else
                            interactable = true;
                        break;
                    }
                }
            }
            base.InitAction();
        }

        public override List<ConnectionData> Connections
        {
            get
            {
                connections.Clear();
                if (!close)
                    connections.Add(dConnection);
                connections.Add(eConnection);
                return connections;
            }
        }

        public override void Update(EventTree eventTree)
        {
            if(!close)
                eventTree.GoToDialog(dConnection);
            else if (PlayerData.player.ship == null)
            {
                PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.CharacterUI);
            }
            else
            {
                PlayerData.player.currentMode = InputObject.ShipMode.Default;
            }
            eventTree.ActiveTrigger(eConnection);
            // The cargo change runs after navigation and the trigger, the same order ModMoney
            // uses.
            if (options == Options.Give)
                PlayerData.player.ownedShip.AddItem(itemID);
            else
                PlayerData.player.ownedShip.RemoveItem(itemID);
        }
    }
}
