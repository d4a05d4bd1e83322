/*
 * Ends the run from an event tree. In play mode its trigger anchor reloads the player's ship after
 * death with an optional message. The node has no outgoing connections.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class GameOver : EventTreeTrigger
    {
        public string deathText;

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public GameOver()
        {
            name = "Game Over";
        }



        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {
          
        }

        public override void Activate()
        {
            if (Application.isPlaying)
            {
                // When translations are ready, a non-empty message is replaced by the Events entry
                // keyed by the tree's and this node's ids; an empty message stays empty.
                if (eventTree.readyForTranslation && !string.IsNullOrEmpty(deathText))
                {
                    deathText = Language.Get("[Fade Text] " + eventTree.persistentID + " " + persistentID, "Events");
                }
                PlayerData.player.ownedShip.shipHealth.DeathReload(deathText);
            }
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
