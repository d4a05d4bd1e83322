/*
 * Replaces or extends an NPC's welcome messages when its anchor fires. The messages can be swapped
 * for their translations first. The node has no outgoing connections.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EventTreeSystem
{
    public class ModifyNPCMessage : EventTreeTrigger
    {
        int npcIndex;
        public bool overide;
        public float npcID = -1;
        public List<string> messagges = new List<string>();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public ModifyNPCMessage()
        {
            name = "Modify NPC Message";
        }
        public override void OnLoad()
        {
        }


        public override void Trigger(InputObject input)
        {
           
            // A missing NPC is logged with the tree name and this node's index, and nothing
            // changes.
            if (GameData.GetNpc(npcID) == null)
            {
                Debug.Log(eventTree.name + " " + index + " missing NPC");
                return;
            }

            if (eventTree.readyForTranslation)
            {
                // Each message is overwritten in place with the Events entry keyed by tree id,
                // node id and the message's position, so the list holds the translated text from
                // then on.
                for (int i = 0; i < messagges.Count; i++)
                {
                    messagges[i] = Language.Get("[NPC_Message] " + eventTree.persistentID + " " + persistentID + " " + i, "Events");
                }
            }


            if (overide)
            {
                GameData.GetNpc(npcID).WelcomeMessages = messagges;

            }
            else
            {
                // Without overide the messages are appended, so each run adds another copy.
                GameData.GetNpc(npcID).WelcomeMessages.AddRange(messagges);

            }
            isActive = false;


        }

        public override void Activate()
        {
            isActive = false;
            Trigger(null);
        }

        public override void GetAllConnections()
        {
            connections.Clear();
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }
}
