/*
 * Places a trigger volume in a given sector and continues the tree when the volume calls back.
 * OnLoad must run first in play mode, because it loads the prefab that Activate instantiates.
 * Activation in the sector named by starIndex spawns the volume and, for waypoints, adds a marker
 * to the player's sensor. The volume's callback removes the marker, fires the connection and
 * clears the flags so the node can be armed again. Unload destroys a live volume so that a reload
 * can rebuild it.
 */
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class OnTrigger : EventTreeTrigger
    {

        public ConnectionData eConnection = new TriggerConnection();

        Trigger trigger;

        public bool isShipTrigger;

        public bool isSphere;
        public float radius;
        public Vector3 bounds;
        public Vector3 position;

        public bool isWayPoint;
        /// <summary>
        /// Also the key used to remove the marker, so it must be the same when the marker is added
        /// and when it is removed.
        /// </summary>
        public string waypointName = string.Empty;

        GameObject prefab;
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public int starIndex = -1;

        public OnTrigger()
        {
            name = "OnTrigger";
        }

        public override void OnLoad()
        {
            if (Application.isPlaying)
            {
                // prefab stays null outside play mode, or until this runs.
                prefab = Resources.Load<GameObject>("Prefabs/Trigger/Trigger");
            }
        }
        public override void Unload()
        {
            if (isActive)
            {
                if (trigger != null)
                {
                    Object.Destroy(trigger.gameObject);
                    // The flags are reset so ActivateFromLoad can rebuild the volume after a
                    // reload.
                    blockActivate = false;
                    isActive = false;
                }
            }
        }
        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            // Outside the matching sector the call does nothing.
            if (PlayerData.SectorID == starIndex)
            {
                isActive = true;
                Trigger();
                blockActivate = true;
            }
        }

        void Trigger()
        {
            trigger = Object.Instantiate(prefab, position, Quaternion.identity).GetComponent<Trigger>();
            // OnTriggerFunc is handed over as the volume's callback.
            trigger.SetTrigger(isSphere, isShipTrigger, radius, bounds, OnTriggerFunc);

            if (isWayPoint)
            {
                // The translation happens before the marker is added, so the removal in
                // OnTriggerFunc uses the same name.
                if (eventTree.readyForTranslation)
                {
                    waypointName = Language.Get("[Waypoint Name] " + eventTree.persistentID + " " + persistentID,"Events");

                }

                PlayerData.player.ownedShip.sensor.AddCustomtarget(new ShipTarget(waypointName, position, true));
            }
        }
        public override void ActivateFromLoad()
        {
            if (PlayerData.SectorID == starIndex)
            {
                isActive = true;
                Trigger();
                blockActivate = true;
            }
        }



        void OnTriggerFunc()
        {
            if (isWayPoint)
            {
                PlayerData.player.ownedShip.sensor.RemoveCustomTarget(waypointName);
               
            }

            // Clearing both flags lets a later Activate place the volume again.
            eventTree.ActiveTrigger(eConnection);
            isActive = false;
            blockActivate = false;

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
