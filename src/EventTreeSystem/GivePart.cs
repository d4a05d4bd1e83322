/*
 * Gives the player a quantity of one part when its anchor fires, then continues the tree and
 * announces the gift. Nothing happens outside play mode.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class GivePart : EventTreeTrigger
    {
        int objectIndex = 0;
        public int partID = -1;
        public int amount = 0;
        public ConnectionData tConnection = new TriggerConnection();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public GivePart()
        {
            name = "Give Part";
        }

        public override void OnLoad()
        {
        }


        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying)
            {
                // The part is given and the next connection fires before the game event and the
                // notification.
                PlayerData.GivePart(partID, amount);
                eventTree.ActiveTrigger(tConnection);
                isActive = false;
                GameEvents.InvokeGameEvent(GameEvents.EventType.OnGivePart);

                // The notification needs the part's name; any exception while building it is
                // logged instead of raised, and by then the part has already been given and the
                // connection fired.
                try
                {
                    Notifications.instance.CreateNewNotification(string.Empty + partID, null, "You received a " + Assets.GetShipObjectPlaceable(partID).partName, 3);
                }
                catch
                {
                    Debug.Log("Cant create notification!part id" + partID + "eventree: " + eventTree.name);
                }

            }

        }

        public override void Activate()
        {
            isActive = false;
            Trigger(null);
        }

        public override void GetAllConnections()
        {
            connections.Clear();
            tConnection.fromPartIndex = persistentID;
            connections.Add(tConnection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }


    }

}
