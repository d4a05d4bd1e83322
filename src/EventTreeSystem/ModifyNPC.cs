/*
 * Edits one NPC's state when its anchor fires: whether it is interactable and active, optional
 * removal of its trigger, and an optional position and rotation. The outgoing connection fires
 * whether or not the NPC was found.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class ModifyNPC : EventTreeTrigger
    {
        public int npcID =-1;

        public bool setInteractable;
        public bool setPosition;
        public Vector3 position;
        public float rotation;

        public bool setActive;
        public bool removeNPCTrigger;

        public TriggerConnection triggerConnaction = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ModifyNPC()
        {
            name = " ModifyNPC";
        }

        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {
            NPCScriptableObject currentNPC = GameData.GetNpc(npcID);

            if (currentNPC != null)
            {
                // Both flags are written on every run, so leaving one false switches it off on the
                // NPC.
                currentNPC.Intractable = setInteractable;
                currentNPC.Active = setActive;

                if (removeNPCTrigger)
                {
                   // The removal is keyed by npcID, not by the fetched object.
                   GameData.RemoveTrigger(npcID);
                }

                if (setPosition)
                {

                    // Position and rotation are written only when setPosition is set; otherwise
                    // the NPC keeps its current placement.
                    currentNPC.Pos = position;
                    currentNPC.Rot = rotation;
                   

                }
            }

            eventTree.ActiveTrigger(triggerConnaction);

        }

        public override void Activate()
        {
            Trigger(null);
        }

        public override void GetAllConnections()
        {
            connections.Clear();


            triggerConnaction.fromPartIndex = persistentID;
            connections.Add(triggerConnaction);

        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }

    }

}
