/*
 * Adds money to, or removes money from, the player when its anchor fires, continuing the tree
 * first.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class ModifyCashPlayer : EventTreeTrigger
    {
        public int amount;
        public bool showNotification = true;

        public ConnectionData eConnection = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public ModifyCashPlayer()
        {
            name = "ModifyCashPlayer";
        }

        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {
            // The next connection fires before the money changes.
            eventTree.ActiveTrigger(eConnection);

            // Positive amounts are given; zero and negative amounts go to TakeMoney by magnitude,
            // so -50 takes 50 and 0 takes 0.
            if (amount > 0)
            {
                PlayerData.GiveMoney(amount, showNotification);
            }
            else
            {
                PlayerData.TakeMoney(Mathf.Abs(amount), showNotification);
            }
        }

        public override void Activate()
        {
            Trigger(null);
            isActive = false;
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
