/*
 * Spawns a scripted fleet for an event tree and routes what happens to it back into the tree.
 * Activating in the matching sector builds a CustomFleet from the selection list, passes this node
 * to it, and adds it to the fleet manager. OnShipDestroyed and OnAllShipsDestroyed fire the
 * matching connections. Extra anchors let the tree scuttle or despawn the fleet, or send it to one
 * of the destinations. The chosen destination index is saved so that ActivateFromLoad can rebuild
 * the fleet and reissue its order after a load, and blockActivate keeps one node from spawning
 * twice.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Xml.Serialization;
namespace EventTreeSystem
{
    public class CreateFleet : EventTreeTrigger
    {
        public Vector3 pos;
        public bool spawnNearPlayer;
        [XmlIgnore]
        public Fleet fleet;

        public bool canBeWracked = true;
        public int wrackChance = 30;


        public ConnectionData eConnection = new TriggerConnection();
        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public List<FleetDestination> destinations = new List<FleetDestination>();
        /// <summary>
        /// Index into destinations of the last order given, or -1 for none; it is saved and
        /// restored so ActivateFromLoad can reissue it.
        /// </summary>
        public int currentDestIndex=-1;
        ConnectionAnchor scuttleAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        ConnectionAnchor despawnAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        public int sectorID =-1;
        public int factionID = -1;
        public int shipLevel =1;
        /// <summary>
        /// OnShipDestroyed looks up a connection by this list's index, and the list's length is the
        /// ship count handed to the fleet.
        /// </summary>
        public List<ShipSelection> selection = new List<ShipSelection>();

        public ConnectionData onAllDestroyd = new TriggerConnection();


        public CreateFleet()
        {
            name = "CreateFleet";
        }


        public override SaveData Serialize()
        {
            // Only the id and the destination index are saved; the spawn itself is redone by
            // ActivateFromLoad.
            return new FleetSaveData { ID = persistentID, currentDest = currentDestIndex };
        }

        public override void Deserialize(SaveData value)
        {
            base.Deserialize(value);

            // Exact type match, so save data of any other type leaves currentDestIndex unchanged.
            if (value.GetType() == typeof(FleetSaveData))
            {
                currentDestIndex = ((FleetSaveData)value).currentDest;
            }
        }



        public class FleetSaveData : SaveData
        {
            public int currentDest;

        }

        public override void Unload()
        {
            // Despawns the live fleet when the tree unloads; the flags are left as they are.
            if (isActive)
            {
                if (fleet != null)
                {
                    fleet.DespawnFleet();
                }
            }
        }
        public override void OnLoad()
        {

        }


        public override void Trigger(InputObject input)
        {
            // The start connection fires before the fleet is built.
            eventTree.ActiveTrigger(eConnection);
            Trigger();

        }

        void Trigger()
        {

            if (spawnNearPlayer)
            {
                // With spawnNearPlayer, pos becomes a point 1000 units from the player in a random
                // horizontal direction; the random vector is normalized, so only its direction
                // counts.
                pos = PlayerData.player.character.transform.position;
                pos += new Vector3(Random.Range(-1f, 1), 0, Random.Range(-1f, 1)).normalized * 1000;
            }

            // The level is shifted down by one here, so shipLevel 3 is passed as 2.
            FleetManager.Instance.fleets.Add(new CustomFleet(shipLevel - 1, selection.Count, factionID, pos, sectorID, this));

        }

        [System.Serializable]
        public class ShipSelection
        {
            public int shipID;
            public ConnectionData onDestroy = new TriggerConnection();

        }
        public void OnAllShipsDestroyed()
        {
            eventTree.ActiveTrigger(onAllDestroyd);
            // blockActivate stays set, so a later Activate does not spawn the fleet again.
            isActive = false;
        }

        public void OnShipDestroyed(int i)
        {
            // Precondition: i must be a valid index into selection.
            eventTree.ActiveTrigger(selection[i].onDestroy);
        }

        public void OnScuttleShip()
        {
            // Reads fleet directly, so it needs a spawned fleet.
            for (int i = 0; i < fleet.ships.Count; i++)
            {


                fleet.ships[i].shipHealth.ApplyDamage(1e10f);

            }
        }

        public void OnDespawn()
        {
            if (fleet != null)
            {
                fleet.DespawnFleet();

            }
            // Only isActive is cleared; blockActivate stays set, so Activate will not respawn the
            // fleet.
            isActive = false;
        }
        public override void Activate()
        {
            // Does nothing unless the player is in this node's sector, and once the node is
            // blocked, repeat calls are ignored.
            if (PlayerData.SectorID == sectorID && !blockActivate)
            {
                // Goes through Trigger(null), so the start connection fires too, unlike on load.
                Trigger(null);
                isActive = true;
                blockActivate = true;
            }

        }

        public override void ActivateFromLoad()
        {
            if (!blockActivate)
            {
                if(currentDestIndex>=0 &&  currentDestIndex < destinations.Count)
                {
                    // A restored order that follows the player, on a fleet spawned near the
                    // player, moves the fleet's sector to wherever the player is now, so the fleet
                    // respawns with them.
                    if (destinations[currentDestIndex].followPlayer && spawnNearPlayer)
                    {
                        sectorID = PlayerData.SectorID;
                    }
                }
                

                if (PlayerData.SectorID == sectorID)
                {
                    // The private Trigger skips the start connection, so a load does not replay
                    // it.
                    Trigger();

                    if (currentDestIndex >= 0 && currentDestIndex < destinations.Count)
                    {
                        // Reissues the saved order; OnSetDestination dereferences parent.fleet, so
                        // fleet must be assigned by this point.
                        destinations[currentDestIndex].OnSetDestination();
                    }
                    blockActivate = true;
                    isActive = true;
                }
            }

        }
        public override void GetAllConnections()
        {
            // Connection order: start, all-destroyed, then one per selection entry.
            connections.Clear();

            eConnection.fromPartIndex = persistentID;
            connections.Add(eConnection);

            onAllDestroyd.fromPartIndex = persistentID;
            connections.Add(onAllDestroyd);

            for (int i = 0; i < selection.Count; i++)
            {
                selection[i].onDestroy.fromPartIndex = persistentID;
                connections.Add(selection[i].onDestroy);
            }
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
            scuttleAnchor.connectedFunc = OnScuttleShip;
            connectionAnchors.Add(scuttleAnchor);
            despawnAnchor.connectedFunc = OnDespawn;
            connectionAnchors.Add(despawnAnchor);


            // Destination anchors are not serialized, so they are created on first use after a
            // load, and index is reset on every call so it equals the list position.
            for (int i = 0; i < destinations.Count; i++)
            {
                if (destinations[i].anchor == null)
                {
                    destinations[i].anchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
                    destinations[i].parent = this;
                }
                destinations[i].anchor.connectedFunc = destinations[i].OnSetDestination;
                destinations[i].index = i;
                connectionAnchors.Add(destinations[i].anchor);
            }


        }

        /// <summary>
        /// A movement order that the tree triggers through the destination's own anchor.
        /// </summary>
        public class FleetDestination
        {
            [XmlIgnore]
            public ConnectionAnchor anchor;
            [XmlIgnore]
            public CreateFleet parent;
            public Vector3 pos;
            public bool useTransportLanes;
            public bool followPlayer;
            public bool stop;
            public int index;
            public bool ignoreTradeLanes = true;


            public void OnSetDestination()
            {

                // A stop order holds the fleet at its current position and marks it as arrived;
                // otherwise the fleet heads for pos, following the player if followPlayer is set.
                if (stop)
                {
                    parent.fleet.destination = parent.fleet.currentPosition;
                    parent.fleet.followTarget = false;
                    parent.fleet.destinationReached = true;

                }
                else
                {
                    parent.fleet.destination = pos;
                    parent.fleet.followTarget = followPlayer;
                    parent.fleet.destinationReached = false;


                }
                // Stored on the parent so the order survives a save.
                parent.currentDestIndex = index;
                parent.fleet.useTransportLanes = useTransportLanes;
                // The trade-lane flag is applied to each ship in turn.
                for (int i = 0; i < parent.fleet.ships.Count; i++)
                {
                    parent.fleet.ships[i].physicsShip.IgnoreTradeLanes = ignoreTradeLanes;
                }

            }

        }

    }

}
