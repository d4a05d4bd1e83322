/*
 * Fans one trigger out to several: when its anchor fires, every connection in its list is fired in
 * list order.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class TriggerSwitch : EventTreeTrigger
    {
        public List<ConnectionData> connectionsList = new List<ConnectionData>();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));



        public TriggerSwitch()
        {
            name = "TriggerSwitch";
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


        void Trigger()
        {

            // An empty list fires nothing, and each duplicate entry fires again.
            for (int i = 0; i < connectionsList.Count; i++)
            {
                eventTree.ActiveTrigger(connectionsList[i]);
            }

        }


        public override void GetAllConnections()
        {
            connections.Clear();

            for (int i = 0; i < connectionsList.Count; i++)
            {
                // Each entry is stamped with this node's id when connections are gathered.
                connectionsList[i].fromPartIndex = persistentID;
                connections.Add(connectionsList[i]);
            }


        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }



    }

}
