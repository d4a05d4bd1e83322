/*
 * Unlocks a ship template for the player and sets its build flag when the anchor fires, in play
 * mode only, then continues the tree and announces the unlock.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class UnlockTemplate : EventTreeTrigger
    {
        public int templateID = 0;
        public bool build = false;
        public ConnectionData tConnection = new TriggerConnection();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public UnlockTemplate()
        {
            name = "Unlock Template";
        }


        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying)
            {
                PlayerData.UnlockTemplate(templateID);
                // build is written on every run, so false turns building off for that template.
                PlayerData.ToggleTemplateBuild(templateID, build);
                eventTree.ActiveTrigger(tConnection);
                
                isActive = false;

                GameEvents.InvokeGameEvent(GameEvents.EventType.UnlockTemplate);
                // The message reads the template's class and name from Assets.shipTemplates at
                // templateID, after the connection has fired.
                Notifications.instance.CreateNewNotification(string.Empty + templateID, null, "You unlocked template " + Assets.shipTemplates[templateID].classType+" "+ Assets.shipTemplates[templateID].shipName, 3);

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
