/*
 * Ties part of the event tree to an NPC. Activating the part registers its Trigger with GameData
 * under the NPC's ID. When that NPC later calls back, Trigger stores the input and NPC on the
 * tree, opens the linked dialog, fires the linked trigger and deactivates the part. Activation
 * comes through the anchor callback or, after a save is loaded, through ActivateFromLoad.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class NPCTriggerd : EventTreeTrigger
    {
        private int npcIndex;
        /// <summary>
        /// Stored as a float but cast to int for registration, so 12.0 registers under 12.
        /// </summary>
        public float npcID = -1f;

        public ConnectionData dConnection = new DialogConnection();
        public ConnectionData tConnection = new TriggerConnection();
        
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public NPCTriggerd() { name = "NPC Trigger"; }

        public override void OnLoad()
        {
        }

        /// <summary>
        /// Records the input and NPC before navigation, since DialogUI shows currentNPC.
        /// </summary>
        public override void Trigger(InputObject input)
        {
            eventTree.currentInput = input;
            eventTree.currentNPC = GameData.GetNpc(npcID);
            eventTree.GoToDialog(dConnection);
            eventTree.ActiveTrigger(tConnection);
            isActive = false;
        }

        public override void Activate()
        {
            if (Application.isPlaying)
            {
                try
                {
                    // isActive is set only when AddTrigger returns normally. Any exception is
                    // caught and logged together with the NPC's name.
                    GameData.AddTrigger((int)npcID, Trigger);
                    isActive = true;
                }
                catch
                {
                    Debug.Log("Can't find NPC with ID: " + npcID + " " + StringToID.NameOfID(GameData.npcNamesAll, (int)npcID));
                }
            }
        }


        /// <summary>
        /// Repeats Activate, so a restored save registers the NPC callback again.
        /// </summary>
        public override void ActivateFromLoad()
        {
            if (Application.isPlaying)
            {
                try
                {
                    GameData.AddTrigger((int)npcID, Trigger);
                    isActive = true;
                }
                catch
                {
                    Debug.Log("Can't find NPC with ID: " + npcID + " " + StringToID.NameOfID(GameData.npcNamesAll, (int)npcID));
                }
            }
        }

        public override void GetAllConnections()
        {
            connections.Clear();
            dConnection.fromPartIndex = persistentID;
            connections.Add(dConnection);
            tConnection.fromPartIndex = persistentID;
            connections.Add(tConnection);

        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }
}
