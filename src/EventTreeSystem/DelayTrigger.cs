/*
 * A trigger part that, when its anchor is reached, waits delay through
 * LoadAssets.instance.DelayTimer and then fires its single trigger connection.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class DelayTrigger : EventTreeTrigger
    {
        public float delay;
        public ConnectionData eConnection = new TriggerConnection();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public DelayTrigger() { name = "Delay Trigger"; }

        public override void OnLoad()
        {

        }

        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            // Outside play mode, such as while the graph is edited, nothing is scheduled.
            if (Application.isPlaying)
            {
                LoadAssets.instance.DelayTimer(delay, Trigger);
            }
        }

        void Trigger()
        {
            eventTree.ActiveTrigger(eConnection);
        }

        public override void GetAllConnections()
        {
            connections.Clear();
            // Stamps this part's ID so the link records where it starts.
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
