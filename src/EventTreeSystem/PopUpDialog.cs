/*
 * Shows a timed pop-up message from a pilot or an NPC when its anchor is reached. Once the pop-up
 * UI calls back, it fires its single connection for both navigation and triggering.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class PopUpDialog : EventTreePart {
        public string text = string.Empty;
        public float delay;
        public float npcID = -1f;
        public int pilotID = -1;
        public bool pilotPortait;
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public string npcName;
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Sprite npcPortait;
        public ConnectionData eConnection = new TriggerConnection();
        private ConnectionAnchor dialogAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public PopUpDialog() { name = " PopUp Dialog"; }

        public override void OnLoad()
        {

        }

        public override void GetAllConnections()
        {
            connections.Clear();
            eConnection.fromPartIndex = persistentID;
            connections.Add(eConnection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            dialogAnchor.connectedFunc = Activate;
            connectionAnchors.Add(dialogAnchor);
        }


        public override void Activate()
        {
            isActive = true;
            // The name and portrait come from the pilot table when pilotPortait is set, and
            // otherwise from the NPC looked up by npcID.
            if (pilotPortait)
            {
                npcName = GameData.GetPilot(pilotID).name;
                npcPortait = GameData.GetPilot(pilotID).portrait;
            }
            else
            {
                npcName = GameData.GetNpc(npcID).name;
                npcPortait = GameData.GetNpc(npcID).portrait;
            }
            // The UI receives this part, the delay and Trigger as its callback.
            PlayerUIManager.playerUIManager.popUpDialogUI.SetText(this, delay ,Trigger);
        }

        public override void ActivateFromLoad()
        {
            Activate();
        }


        void Trigger()
        {
            isActive = false;
            // Both calls use eConnection: GoToDialog opens its target through InitPart, and
            // ActiveTrigger runs the target anchor's callback.
            eventTree.GoToDialog(eConnection);
            eventTree.ActiveTrigger(eConnection);
        }
    }
}
