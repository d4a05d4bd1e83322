/*
 * Event tree node that runs an ordered list of player modifications when its trigger anchor fires,
 * then passes the trigger on through its outgoing connection. Anchors and connections are rebuilt
 * as in the other trigger nodes: the anchor calls Activate, and the connection carries this node's
 * persistentID.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

namespace EventTreeSystem
{
    public class ModifyPlayer : EventTreeTrigger
    {
        public ConnectionData eConnection = new TriggerConnection();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        
        public List<PlayerMod> playerMods = new List<PlayerMod>();

        public ModifyPlayer()
        {
            name = "Modify Player";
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

        private void Trigger()
        {
            // Mods run in list order and only when a player character exists; the onward trigger
            // fires either way.
            if (PlayerData.player != null && PlayerData.player.character != null)
            {
                for (int i = 0; i < playerMods.Count; i++)
                {
                    playerMods[i].Execute();
                }
            }

            eventTree.ActiveTrigger(eConnection);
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
