/*
 * Represents a conversation screen: its text, an optional pilot portrait and a list of buttons
 * whose actions hold the outgoing links. InitPart opens the right dialog UI for the current
 * context. GetAllConnections gathers every link from every button action so the tree can resolve
 * and draw them. Button actions are built from type names at run time through ButtonType.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EventTreeSystem
{
    public class Dialog : EventTreePart
    {
        public string text = string.Empty;
        public bool pilotPortait;
        public int pilotID = -1;

        private string npcName;
        private Sprite npcPortait;
        public bool showThreat, showPowerUpWeapons, showTrade;
        public List<DialogButton> dialogButtons = new List<DialogButton>();
        private ConnectionAnchor dialogAnchor = new ConnectionAnchor(ConnectionType.Dialog, new Rect(2, 50, 10, 10));

        public Dialog() { name = "Dialog"; text = "place text here."; }
        /// <summary>
        /// Leaves name null and text empty, unlike the parameterless constructor.
        /// </summary>
        public Dialog(Rect graphRect) { this.graphRect = graphRect; }

        public override void OnLoad()
        {
            for(int i = 0; i < dialogButtons.Count; i++)
            {
                dialogButtons[i].OnLoad();
            }
        }

        /// <summary>
        /// Opens in the player's UI, so a dialog reached by a hail or a pop-up works as well as one
        /// reached by an NPC trigger.
        /// </summary>
        public override void InitPart()
        {
            // With a pilot portrait, the dialog follows the current UI. In the ship UI it switches
            // to coms mode and shows the ship dialog with its trade, weapon and threat options;
            // elsewhere it switches to the regular dialog UI with the portrait and name.
            if (pilotPortait)
            {
                // pilotID must name an existing pilot, since the result of GetPilot is
                // dereferenced directly.
                npcName =GameData.GetPilot(pilotID).name;
                npcPortait = GameData.GetPilot(pilotID).portrait;
                if(PlayerData.player.playerUIManager.currentUI != PlayerUIManager.ActiveUI.ShipUI)
                {
                     PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.DialogUI);
                     PlayerData.player.playerUIManager.dialogUI.SetEventTreeText(eventTree, this, npcPortait, npcName);
                }
                else
                {
                    PlayerData.player.currentMode = InputObject.ShipMode.Coms;
                    PlayerData.player.playerUIManager.shipDialogUI.SetEventTreeText(eventTree, npcPortait, npcName, showTrade, showPowerUpWeapons, showThreat, this);
                }
            }
            else
            {
                // Without a portrait the regular dialog UI is always used, and no name or portrait
                // is passed.
                PlayerData.player.playerUIManager.SwitchToUI(PlayerUIManager.ActiveUI.DialogUI);
                PlayerData.player.playerUIManager.dialogUI.SetEventTreeText(eventTree, this);
            }
        }

        public override void GetAllConnections()
        {
            connections.Clear();
            for (int i = 0; i < dialogButtons.Count; i++)
            {
                for(int x = 0; x < dialogButtons[i].actions.Count; x++)
                {
                    // Reading Connections rebuilds the action's list around the same
                    // ConnectionData objects. Stamping fromPartIndex on them marks this dialog as
                    // the source of every button link.
                    for (int y = 0; y < dialogButtons[i].actions[x].Connections.Count; y++)
                    {
                        dialogButtons[i].actions[x].Connections[y].fromPartIndex = persistentID;
                        connections.Add(dialogButtons[i].actions[x].Connections[y]);
                    }
                }
            }
        }
        public override void GetAllAnchors()
        {
            // The dialog anchor gets no connectedFunc, so dialogs are entered through GoToDialog
            // and InitPart rather than through ActiveTrigger.
            connectionAnchors.Clear();
            connectionAnchors.Add(dialogAnchor);
        }

    }

    public class DialogButton
    {
        [System.Xml.Serialization.XmlIgnoreAttribute]
        private ButtonAction selectedAction;
        public string name = string.Empty;
        public List<ButtonAction> actions = new List<ButtonAction>();

        public DialogButton() { }
        public DialogButton(string name) { this.name = name; }

        [System.Xml.Serialization.XmlIgnoreAttribute]
        public ButtonAction SelectedAction
        {
            get { return selectedAction; }
            set { selectedAction = value; }
        }
        
        public void AddAction(ButtonAction action) { actions.Add(action); }
        public ButtonAction ButtonType(string type) { 
               // Type.GetType needs the namespace-qualified name, such as
               // EventTreeSystem.CloseDialog. An unknown name gives null, and CreateInstance then
               // throws.
               System.Type class_type = System.Type.GetType(type);

                return (ButtonAction)System.Activator.CreateInstance(class_type);
        }

        public void OnLoad()
        {
            for(int i = 0; i < actions.Count; i++)
            {
                actions[i].OnLoad();
            }

        }

    }
}
