/*
 * A weighted random branch for an event tree: when its trigger anchor fires, it picks one of its
 * outgoing trigger connections with a probability proportional to that entry's chance and fires
 * only that one. Activate is the anchor's callback and runs the private Trigger, which does the
 * pick. GetAllConnections exposes every entry's connection with this node as the source.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class ChanceSwitch : EventTreeTrigger
    {

        public List<ChanceConnection> connectionsList = new List<ChanceConnection>();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));



        public ChanceSwitch()
        {
            name = "ChanceSwitch";
        }



        public override void OnLoad()
        {

        }
        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            Trigger();
        }


        /// <summary>
        /// Sums the weights, draws an integer in [0, total), then walks the list subtracting each
        /// weight until the draw falls inside one. Example: chances 1 and 3 give a total of 4; a
        /// draw of 0 picks the first entry, and draws 1 to 3 pick the second.
        /// </summary>
        void Trigger()
        {
            int total = 0;
            int j=0;
            for (int i = 0; i < connectionsList.Count; i++)
            {
                total += connectionsList[i].chance;
            }

            int randomNumber = Random.Range(0, total);
            j = 0;
            for (; j < connectionsList.Count; j++)
            {

              
                if (randomNumber >= connectionsList[j].chance)
                {
                    randomNumber -= connectionsList[j].chance;
                }
                else
                {
                    break;
                }
                
            }

            // An empty list, or one whose chances are all zero, runs past the end, so nothing
            // fires.
            if (j >= connectionsList.Count)
            {
                return;
            }

            eventTree.ActiveTrigger(connectionsList[j].connection);

        }

        public override void GetAllConnections()
        {
            connections.Clear();

            for (int i = 0; i < connectionsList.Count; i++)
            {
                // Stamps each connection with this node's id so the tree knows where it starts.
                connectionsList[i].connection.fromPartIndex = persistentID;
                connections.Add(connectionsList[i].connection);
            }


        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }

        public class ChanceConnection
        {
            public int chance = 1;
            public ConnectionData connection = new TriggerConnection();
        }



    }

}
