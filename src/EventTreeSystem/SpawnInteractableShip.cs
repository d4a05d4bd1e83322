/*
 * An event-tree part spawns a fleet through FleetManager and hooks the resulting ship's hail,
 * hostility, surrender and destruction events to outgoing connections. It also lets other parts
 * steer or remove the ship. Its trigger anchors run Activate to spawn, OnEjectItem, OnScuttleShip
 * and OnDespawn to act on the ship, and one anchor per FleetDestination to set the fleet's target.
 * The only extra state saved is the index of the last destination applied. With it,
 * ActivateFromLoad can respawn the fleet and re-apply that destination after a load.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public class SpawnInteractableShip : EventTreeTrigger
    {
        /// <summary>
        /// A target the fleet can be sent to. anchor and parent are not XML-serialized;
        /// GetAllAnchors fills them in.
        /// </summary>
        [Serializable]
        [System.Xml.Serialization.XmlType("InteractableFleetDestination")]
        public class FleetDestination
        {
            [XmlIgnore]
            public ConnectionAnchor anchor;
            [XmlIgnore]
            public SpawnInteractableShip parent; 

            public Vector3 pos;
            public bool useTransportLanes = false;
            public bool followPlayer = false;
            public bool respawnNearPlayer = false;
            public bool ignoreTradeLanes = true;
            public bool stop = false;

            public int index;

            /// <summary>
            /// Applies this destination to the parent's fleet and records it as current. stop holds
            /// the fleet where it is and marks the destination reached; otherwise the fleet heads
            /// for pos, following the player when followPlayer is set. While parent or fleet is
            /// null, it only logs a warning.
            /// </summary>
            public void OnSetDestination()
            {
                if (parent == null || parent.fleet == null)
                {
                    Debug.LogWarning("Can't set Destination. Fleet not spawned yet!");
                    return;
                }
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

                // Respawning near the target applies only when following the player; any other
                // destination clears it.
                if (followPlayer)
                {
                    parent.fleet.respawnNearTarget = respawnNearPlayer;
                }
                else
                {
                    parent.fleet.respawnNearTarget = false;
                }
                // Recording the index lets Serialize save it. Recording the object lets
                // SetShipDelegates apply ignoreTradeLanes to ships that are set up later.
                parent.currentDest = this;
                parent.currentDestIndex = index;
                parent.fleet.useTransportLanes = useTransportLanes;
                // Ships already in the fleet get the trade-lane setting at once.
                for (int ii = 0; ii < parent.fleet.ships.Count; ii++)
                {
                    parent.fleet.ships[ii].physicsShip.IgnoreTradeLanes = ignoreTradeLanes;
                }
            }
        }

        public List<FleetDestination> destinations = new List<FleetDestination>();

        /// <summary>
        /// Position in destinations of the last destination applied, or -1 for none. The index is
        /// saved and restored, so reordering destinations changes which one is re-applied after a
        /// load.
        /// </summary>
        private int currentDestIndex = -1;
        private FleetDestination currentDest;
        public Vector3 pos;
        public int sectorID = -1;
        public bool spawnNearPlayer = false;
        public bool canBeHailed = true;
        public int factionID = -1;
        public int shipLevel = 1;
        /// <summary>
        /// Excluded from XML serialization. While it is null, OnSetDestination, Unload and
        /// OnDespawn leave the fleet alone.
        /// </summary>
        [XmlIgnore]
        public Fleet fleet;
        private Ship currentShip;
        public int itemID = -1;
        public string shipName;
        public int shipSceneNameID = -1;
        public bool canBeWracked = false;
        public int wrackChance = 100;

        /// <summary>
        /// Chooses between the two InteractableFleet constructors in Trigger: the shipLevel-based
        /// one when true, the shipSceneNameID-based one when false.
        /// </summary>
        public bool random = true;

        /// <summary>
        /// The ship's name before SetShipDelegates renamed it.
        /// </summary>
        private string tempName;
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        private ConnectionAnchor scuttleAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        private ConnectionAnchor ejectItemAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
        private ConnectionAnchor despawnAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ConnectionData OnSpawnConnection = new TriggerConnection();
        public ConnectionData OnDeathConnection = new TriggerConnection();
        public ConnectionData OnPlayerHailConnectionDialog = new DialogConnection();
        public ConnectionData OnPlayerHailConnectionTrigger = new TriggerConnection();
        public ConnectionData OnHostileConnection = new TriggerConnection();
        public ConnectionData OnHostileSecondConnection = new TriggerConnection();
        public ConnectionData OnSurrenderDialogConnectionDialog = new DialogConnection();
        public ConnectionData OnSurrenderDialogConnectionTrigger = new TriggerConnection();
        public ConnectionData OnSurrenderConnectionTrigger = new TriggerConnection();

        public SpawnInteractableShip()
        {
            name = ("Spawn Interactable Ship");
        }

        /// <summary>
        /// Saves only the persistent ID and currentDestIndex.
        /// </summary>
        public override EventTreePart.SaveData Serialize()
        {
            return new FleetSaveData()
            {
                ID = persistentID,
                currentDest = currentDestIndex
            };
        }

        public override void Deserialize(EventTreePart.SaveData value)
        {
            base.Deserialize(value);
            // Save data of another type still goes through the base Deserialize but leaves
            // currentDestIndex unchanged.
            if (value.GetType() == typeof(FleetSaveData))
            {
                currentDestIndex = ((FleetSaveData)value).currentDest;
            }
        }

        [System.Xml.Serialization.XmlType("InteractableFleetSaveData")]
        public class FleetSaveData : EventTreePart.SaveData
        {
            public int currentDest;
        }

        /// <summary>
        /// Despawns the fleet only while this part is active and a fleet exists.
        /// </summary>
        public override void Unload()
        {
            if (isActive && fleet != null)
                fleet.DespawnFleet();
        }

        public override void Trigger(InputObject input)
        {

            // The spawn connection fires before the fleet is created.
            eventTree.ActiveTrigger(OnSpawnConnection);
            this.Trigger();
        }
        

        /// <summary>
        /// Builds the fleet and adds it to FleetManager. Trigger and ActivateFromLoad share this
        /// step; ActivateFromLoad reaches it without firing OnSpawnConnection.
        /// </summary>
        void Trigger()
        {
            if (spawnNearPlayer)
            {
                pos = PlayerData.player.character.gameObject.transform.position;
                // Moves the spawn point 1000 units from the player in a random horizontal
                // direction. If both random components come out zero, normalized gives a zero
                // vector and the ship spawns at the player's position.
                pos += new Vector3( UnityEngine.Random.Range(-1f, 1f), 0.0f, UnityEngine.Random.Range(-1f, 1f)).normalized * 1000f;
            }

            if (random){
                // shipLevel is passed minus one, so the default level 1 is passed as 0.
                FleetManager.Instance.fleets.Add(new InteractableFleet(shipLevel - 1, 1, factionID, pos, sectorID, this));
            } else {
                FleetManager.Instance.fleets.Add(new InteractableFleet(shipSceneNameID, factionID, pos, sectorID, this));
            }
            

        }


        public void SetShipDelegates(Ship ship)
        {
                tempName = ship.shipName;
                currentShip = ship;
                // When translation is ready, the name comes from Language.Get with a key built
                // from the tree and part IDs; for example, tree 4 and part 12 give "[Ship Name] 4
                // 12" in the Events table. Otherwise the shipName field is used.
                if (eventTree.readyForTranslation){
                currentShip.shipName = Language.Get("[Ship Name] " + eventTree.persistentID + " " + this.persistentID, "Events");
                }else{
                    currentShip.shipName = shipName;
                }
                

                ship.shipHealth.onShipDestroyEvent = OnShipDestroyed;
                ship.onHail = OnPlayerHail;
                ship.onHostile = OnHostile;
                ship.onSurrenderDialog = OnSurrenderDialog;
                ship.onSurrender = OnSurrender;
                ship.canBeHailed = this.canBeHailed;
                if (currentDest != null)
                {
                    ship.physicsShip.IgnoreTradeLanes = currentDest.ignoreTradeLanes;
                }
        }

        public void OnShipDestroyed(ShipBasic ship)
        {
            eventTree.ActiveTrigger(OnDeathConnection);
            isActive = false;
        }

        public void OnPlayerHail(ShipBasic ship)
        {
            ShipDialogUI.hailedShip = ship;
            eventTree.GoToDialog(OnPlayerHailConnectionDialog);

            eventTree.ActiveTrigger(OnPlayerHailConnectionTrigger);
        }

        /// <summary>
        /// When the surrender connection is linked, the ship is set neutral toward every existing
        /// faction and its threat is reset before the connection fires. When it is not linked, the
        /// ship keeps its faction standing.
        /// </summary>
        public void OnSurrender(ShipBasic ship)
        {

            if (OnSurrenderConnectionTrigger.state == ConnectionData.connectionStatus.connected)
            {
                for (int ii = 0; ii < GameData.factions.exsitingFactions.Count; ii++)
                {
                    ship.faction.SetFactionStatus(GameData.factions.exsitingFactions[ii].factionID, Faction.Status.Neutral);
                }
                ship.ResetThreat();
            }

            eventTree.ActiveTrigger(OnSurrenderConnectionTrigger);
        }

        public void OnSurrenderDialog(ShipBasic ship)
        {


            // Same neutralizing as in OnSurrender, but keyed on the dialog connection. It also
            // records the ship as the hailed ship for the dialog UI.
            if (OnSurrenderDialogConnectionDialog.state == ConnectionData.connectionStatus.connected)
            {
                ShipDialogUI.hailedShip = ship;
                for (int ii = 0; ii < GameData.factions.exsitingFactions.Count; ii++)
                {
                    ship.faction.SetFactionStatus(GameData.factions.exsitingFactions[ii].factionID, Faction.Status.Neutral);
                }
                ship.ResetThreat();
            }
            eventTree.GoToDialog(OnSurrenderDialogConnectionDialog);

            eventTree.ActiveTrigger(OnSurrenderDialogConnectionTrigger);
        }

        public void OnHostile(ShipBasic ship)
        {
            // A ship that has already surrendered routes to OnHostileSecondConnection instead.
            if (ship.shipHealth.surrendered)
            {
                eventTree.ActiveTrigger(OnHostileSecondConnection);
            }
            else
            {
                eventTree.ActiveTrigger(OnHostileConnection);
            }
        }
        
        /// <summary>
        /// Drops one crate holding itemID at the ship's position, and does nothing before a ship
        /// has been set.
        /// </summary>
        public void OnEjectItem()
        {
            if (currentShip != null)
            {
                CratePool.SpawnCrates(currentShip.transform.position, 1, itemID);
            }
        }

        public void OnScuttleShip()
        {
            if (currentShip != null)
            {
                currentShip.shipHealth.ApplyDamage(1e+10f);
            }
        }

        public void OnDespawn()
        {
            if (fleet != null)
                fleet.DespawnFleet();
            isActive = false;
        }

        /// <summary>
        /// Spawns only when the player is in sectorID and the part has not spawned yet;
        /// blockActivate then stops repeat spawns.
        /// </summary>
        public override void Activate()
        {
            if (PlayerData.SectorID == sectorID && !blockActivate)
            {
                blockActivate = true;
                isActive = true;
                Trigger(null);
            }
        }

        public override void ActivateFromLoad()
        {

            if (!blockActivate)
            {
                // A saved destination that follows the player moves the spawn sector to the
                // player's current one, so the fleet reappears wherever the player is.
                if (currentDestIndex >= 0 && currentDestIndex < destinations.Count && destinations[currentDestIndex].followPlayer)
                {
                    sectorID = PlayerData.SectorID;
                }
                if (PlayerData.SectorID == sectorID)
                {
                    blockActivate = true;
                    isActive = true;
                    // Spawn the ship object
                    this.Trigger();
                    // Re-applies the saved destination after spawning. If fleet is still null at
                    // this point, OnSetDestination only logs a warning.
                    if (currentDestIndex >= 0 && currentDestIndex < destinations.Count)
                    {
                        destinations[currentDestIndex].OnSetDestination();
                    }
                }
            }
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            OnSpawnConnection.fromPartIndex = persistentID;
            connections.Add(OnSpawnConnection);

            OnDeathConnection.fromPartIndex = persistentID;
            connections.Add(OnDeathConnection);

            OnPlayerHailConnectionDialog.fromPartIndex = persistentID;
            connections.Add(OnPlayerHailConnectionDialog);

            OnPlayerHailConnectionTrigger.fromPartIndex = persistentID;
            connections.Add(OnPlayerHailConnectionTrigger);

            OnHostileConnection.fromPartIndex = persistentID;
            connections.Add(OnHostileConnection);

            OnHostileSecondConnection.fromPartIndex = persistentID;
            connections.Add(OnHostileSecondConnection);

            OnSurrenderDialogConnectionDialog.fromPartIndex = persistentID;
            connections.Add(OnSurrenderDialogConnectionDialog);

            OnSurrenderDialogConnectionTrigger.fromPartIndex = persistentID;
            connections.Add(OnSurrenderDialogConnectionTrigger);

            OnSurrenderConnectionTrigger.fromPartIndex = persistentID;
            connections.Add(OnSurrenderConnectionTrigger);
            
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);

            ejectItemAnchor.connectedFunc = OnEjectItem;
            connectionAnchors.Add(ejectItemAnchor);

            scuttleAnchor.connectedFunc = OnScuttleShip;
            connectionAnchors.Add(scuttleAnchor);

            despawnAnchor.connectedFunc = OnDespawn;
            connectionAnchors.Add(despawnAnchor);

            // Anchors after the fixed four follow the order of destinations. Each call reassigns
            // index, while anchor and parent are created only for destinations that have none yet.
            for (int ii = 0; ii < destinations.Count; ii++)
            {
                if (destinations[ii].anchor == null)
                {
                    destinations[ii].anchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));
                    destinations[ii].parent = this;
                }
                destinations[ii].anchor.connectedFunc = destinations[ii].OnSetDestination;
                destinations[ii].index = ii;
                
                connectionAnchors.Add(destinations[ii].anchor);
            }
              
              
        }
    }
}
