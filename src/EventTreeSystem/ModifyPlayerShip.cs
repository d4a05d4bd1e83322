/*
 * Applies a list of modifications to the player's own ship when its anchor fires, then continues
 * the tree.
 */
using System.Collections.Generic;
using UnityEngine;
namespace EventTreeSystem
{
    public class ModifyPlayerShip : EventTreeTrigger
    {

        public List<ShipMods> shipMods = new List<ShipMods>();

        public ConnectionData eConnection = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ModifyPlayerShip()
        {
            name = " ModifyPlayerShip";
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

            if (PlayerData.player != null && PlayerData.player.ownedShip != null)
            {
                // Mods run in list order on the same ship; with no player or no ship they are all
                // skipped.
                for (int i = 0; i < shipMods.Count; i++)
                {
                    shipMods[i].Execute(PlayerData.player.ownedShip);
                }
            }

            // This connection fires even when the mods were skipped.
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
