/*
 * Turns encounters on or off from an event tree: true sets up the current scene's static
 * encounters, and false clears all active ones.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class ToggleEncounterSystem : EventTreeTrigger
    {
        public bool encounterSystem;

        public ConnectionData eConnection = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ToggleEncounterSystem()
        {
            name = "Toggle Encounter System";
        }

        public override void OnLoad()
        {

        }

        public override void Trigger(InputObject input)
        {
           
        }

        public override void Activate()
        {
            // The encounter controller is touched only in play mode.
            if (Application.isPlaying)
            {
                if (encounterSystem)
                {
                    EncounterController.instance.InitCurrentSceneStaticEncounters();
                }
                else
                {
                    EncounterController.instance.ClearAllActiveEncounters();
                }
            }
            // The connection fires in either mode, after the toggle.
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
