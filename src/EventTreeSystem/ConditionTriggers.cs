/*
 * Two event-tree trigger parts act on the game conditions held in GameData. ModifyCondition writes
 * a bool condition, or sets, adds to or subtracts from an int condition, then fires its outgoing
 * trigger connection. WaitForCondition registers a callback with LoadAssets.instance. When that
 * wait completes, the callback moves the tree to its dialog connection and fires its trigger
 * connection. Each part exposes one trigger anchor whose connected function is Activate, wired up
 * in GetAllAnchors.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public class ModifyCondition : EventTreeTrigger
    {
        /// <summary>
        /// Index into GameData.conditions or GameData.intConditions, depending on intCondition. The
        /// default -1 is not a valid index, so a condition must be chosen before Trigger runs in
        /// play mode.
        /// </summary>
        public int selectedConditionID = -1;
        public bool value = false;
        public bool intCondition = false;
        public int wantedValue = 0;
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ConnectionData eConnection = new TriggerConnection();

        public enum ModInt { Set, Add, Subtract };
        public ModInt modInt = ModInt.Set;

        public ModifyCondition()
        {
            name = "ModifyCondition";
        }

        /// <summary>
        /// When the part was saved as active, the modification is run again on load so the
        /// condition value is re-applied.
        /// </summary>
        public override void OnLoad()
        {
            if (isActive)
                Trigger(null);
        }

        /// <summary>
        /// Game data changes only in play mode, but the outgoing trigger connection fires in either
        /// case. Example: an int condition at 5 with wantedValue 2 and Subtract is left at 3; Set
        /// would leave it at 2.
        /// </summary>
        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying)
            {
                if (intCondition)
                {
                    switch (modInt)
                    {
                        case ModInt.Set:
                            GameData.intConditions[selectedConditionID].value = wantedValue;
                            break;
                        case ModInt.Add:
                            GameData.intConditions[selectedConditionID].value += wantedValue;
                            break;
                        case ModInt.Subtract:
                            GameData.intConditions[selectedConditionID].value -= wantedValue;
                            break;
                        default:
                            break;
                    }
                }
                else
                {
                    GameData.conditions[selectedConditionID].conditionValue = value;
                }
                isActive = false;
            }
            eventTree.ActiveTrigger(eConnection);
        }

        /// <summary>
        /// Entry point for the trigger anchor; it clears isActive before applying the change.
        /// </summary>
        public override void Activate()
        {
            isActive = false;
            Trigger(null);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            eConnection.fromPartIndex = persistentID;
            connections.Add(eConnection);
        }
    }


    [Serializable]
    public class WaitForCondition : EventTreeTrigger
    {
        public bool intCondition = false;
        public EventTree.IntCondition.type type = EventTree.IntCondition.type.Equal;
        public int wantedValue = 0;
        public bool invert = false;
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        private ConnectionAnchor dialogAnchor = new ConnectionAnchor(ConnectionType.Dialog, new Rect(2, 50, 10, 10));

        public int selectedConditionID = -1;

        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData eConnection = new TriggerConnection();

        public WaitForCondition()
        {
            name = "WaitForCondition";
        }

        public override void OnLoad()
        {
        }

        /// <summary>
        /// blockActivate keeps a second call from registering another wait while one is pending;
        /// only the parameterless Trigger callback clears it. Outside play mode nothing is
        /// registered.
        /// </summary>
        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying && !blockActivate)
            {
                if (intCondition)
                    LoadAssets.instance.WaitIntForCondition(selectedConditionID, Trigger, type, wantedValue);
                else
                    LoadAssets.instance.WaitForCondition(selectedConditionID, Trigger, invert);
                isActive = true;
                blockActivate = true;
            }
        }

        public override void Activate()
        {
            Trigger(null);
        }

        /// <summary>
        /// Registers the wait again after a load, using the same blockActivate check as Activate.
        /// </summary>
        public override void ActivateFromLoad()
        {
            Trigger(null);
        }


        /// <summary>
        /// Callback handed to LoadAssets. It resets both flags so the part can wait again, then
        /// opens the dialog connection before firing the trigger connection.
        /// </summary>
        private void Trigger()
        {
            isActive = false;
            blockActivate = false;
            eventTree.GoToDialog(dConnection);
            eventTree.ActiveTrigger(eConnection);
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            dConnection.fromPartIndex = persistentID;
            connections.Add(dConnection);

            eConnection.fromPartIndex = persistentID;
            connections.Add(eConnection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);

            // The dialog anchor is added without a connected function, unlike the trigger anchor.
            connectionAnchors.Add(dialogAnchor);

        }
    }
}
