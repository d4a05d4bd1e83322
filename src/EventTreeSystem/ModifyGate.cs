/*
 * Event tree node that, when its trigger anchor fires, sets a chosen state on a gate in a chosen
 * sector and then passes the trigger on through its single outgoing connection. GetAllAnchors
 * wires the incoming anchor to Activate, and GetAllConnections stamps this node's persistentID on
 * the outgoing connection.
 */
using UnityEngine;
using LitJson;

namespace EventTreeSystem
{
    public class ModifyGate : EventTreeTrigger
    {
        public string deathText;
        public int sectorID = -1;
        public int gateID = -1;
        public GateControll.GateState state;

        public ConnectionData eConnection = new TriggerConnection();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ModifyGate()
        {
            name = "Modify Gate";
        }

        public override void OnLoad()
        {

        }

        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            // Outside play mode nothing happens, including the onward trigger.
            if (Application.isPlaying)
            {
                // Every gate in the sector whose persistentID equals gateID is updated, not just
                // the first; with no match no gate changes, but the trigger still passes on.
                for (int i = 0; i < GameData.universeData.sectors[sectorID].Gates.Count; i++)
                {
                    if (GameData.universeData.sectors[sectorID].Gates[i].persistentID == gateID)
                    {
                        GameData.universeData.sectors[sectorID].Gates[i].GateState = state;
                    }
                }
                eventTree.ActiveTrigger(eConnection);
            }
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

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }
}
