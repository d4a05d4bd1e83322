/*
 * Sets the star map waypoint to a given star index when its anchor fires, continuing the tree
 * first.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class SetWaypoint : EventTreeTrigger
    {
    
        public int starIndex =0;
    

        public ConnectionData eConnection = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public SetWaypoint()
        {
            name = "SetWaypoint";
        }

        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {
            eventTree.ActiveTrigger(eConnection);

            // Needs a player with a UI manager; starIndex is passed to the star map unchanged.
            PlayerData.player.playerUIManager.starmapUI.setWaypoint(starIndex);

        }

        public override void Activate()
        {
            Trigger(null);
            // isActive is cleared only after both steps have run.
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
