/*
 * Waits for a chosen game event and continues the tree once the event occurs in the right sector.
 * Activate subscribes Trigger to the event. Each time the event fires, Trigger checks the sector
 * and either keeps waiting, or unsubscribes, fires the connection and clears the flags.
 */
using UnityEngine;
using EventTreeSystem;
namespace EventTreeSystem
{
    public class WaitForGameEvent : EventTreeTrigger
    {

        public GameEvents.EventType type;
        public bool globelTrigger;
        public int starIndex = -1;

        public ConnectionData eConnection = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public WaitForGameEvent()
        {
            name = "WaitForGameEvent";
        }

        public override void OnLoad()
        {

        }
        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            // blockActivate keeps a second activation from subscribing Trigger twice.
            if (!blockActivate)
            {
                isActive = true;
                GameEvents.AddEventTreeListner(type, Trigger);
                blockActivate = true;
            }
        }

        public override void ActivateFromLoad()
        {
            // The subscription is not saved, so it is made again after a load.
            if (!blockActivate)
            {
                isActive = true;
                GameEvents.AddEventTreeListner(type, Trigger);
                blockActivate = true;
            }
        }

        void Trigger()
        {
            // With globelTrigger set, the sector is ignored; otherwise an event in another sector
            // leaves the listener in place.
            if (PlayerData.SectorID == starIndex || globelTrigger)
            {
                GameEvents.RemoveEventTreeListner(type, Trigger);
                eventTree.ActiveTrigger(eConnection);
                blockActivate = false;
                isActive = false;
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
