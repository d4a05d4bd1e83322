/*
 * An event-tree part queues a ship build through ShipBuildController when the player is in the
 * chosen sector, then wires the built ship's events to outgoing connections. The ship type is
 * found by matching objectName against GameData.shipNames. OnSpawnConnection fires only from
 * BuildShipComplete, after the build has finished. The hail, hostility, surrender and destruction
 * handlers each forward to their own connections.
 */
using System;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public class SpawnShip : EventTreeTrigger
    {
        public int factionID = -1;
        public string objectName;
        /// <summary>
        /// Position of objectName in GameData.shipNames, resolved on load and again on each
        /// trigger.
        /// </summary>
        int objectIndex;
        public Vector3 pos;
        public ShipHullMaterials matType;

        /// <summary>
        /// Sector the player must be in for the ship to spawn.
        /// </summary>
        public int starIndex = 0;
        public bool ai;
        public bool dock = false;
        public bool canBeHailed;

        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ConnectionData OnSpawnConnection = new TriggerConnection();
        public ConnectionData OnDeathConnection = new TriggerConnection();
        public ConnectionData OnPlayerHailConnectionDialog = new DialogConnection();
        public ConnectionData OnPlayerHailConnectionTrigger = new TriggerConnection();
        public ConnectionData OnHostileConnection = new TriggerConnection();
        public ConnectionData OnHostileSecondConnection = new TriggerConnection();
        public ConnectionData OnSurrenderDialogConnectionDialog = new DialogConnection();
        public ConnectionData OnSurrenderDialogConnectionTrigger = new TriggerConnection();
        public ConnectionData OnSurrenderConnectionTrigger = new TriggerConnection();


        public SpawnShip()
        {
            name = ("Spawn Ship");
        }

        public override void OnLoad()
        {
            objectIndex = EventTreeSystem.EventTreePart.CheckIndex(objectName, GameData.shipNames);
        }

        public override void Trigger(InputObject input)
        {
            // Outside play mode or in another sector, the call does nothing and no connection
            // fires.
            if (Application.isPlaying && PlayerData.SectorID == starIndex)
            {
                
                // Resolved again so that a changed objectName or ship list is picked up at spawn
                // time.
                objectIndex = EventTreeSystem.EventTreePart.CheckIndex(objectName, GameData.shipNames);
                FactionInstance faction = new FactionInstance(factionID);
                // Spawn the ship object


                ShipBuildController.buildOrders.Add(new ShipBuildController.ShipBuildOrder(faction, ai, GameData.shipNames[objectIndex], GenericPaths.AIShipData, pos, Quaternion.identity, BuildShipComplete));
                // The part is marked inactive as soon as the build is queued, before
                // BuildShipComplete runs.
                isActive = false;
            }
        }

        /// <summary>
        /// Build callback. It hooks all ship events before firing OnSpawnConnection, so the
        /// handlers are already in place when parts connected to that connection run.
        /// </summary>
        public void BuildShipComplete(Ship ship)
        {

            ship.shipHealth.onShipDestroyEvent = OnShipDestroyed;
            ship.onHail = OnPlayerHail;
            ship.onHostile = OnHostile;

            ship.onSurrenderDialog = OnSurrenderDialog;
            ship.onSurrender = OnSurrender;

            eventTree.ActiveTrigger(OnSpawnConnection);

            ship.canBeHailed = canBeHailed;

            // When dock is set, the ship docks after the spawn connection has fired.
            if (dock)
            {
                ship.Dock(0);
            }
        }

        public void OnShipDestroyed(ShipBasic ship)
        {
            eventTree.ActiveTrigger(OnDeathConnection);
        }

        public void OnPlayerHail(ShipBasic ship)
        {
            ShipDialogUI.hailedShip = ship;
            eventTree.GoToDialog(OnPlayerHailConnectionDialog);

            eventTree.ActiveTrigger(OnPlayerHailConnectionTrigger);
        }

        /// <summary>
        /// Neutrality toward every existing faction and a threat reset happen only when the
        /// surrender connection is linked; the connection fires either way.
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
            // Same neutralizing as in OnSurrender, keyed on the dialog connection. It also records
            // the ship as the hailed ship for the dialog UI.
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
            // Ships that have already surrendered route to OnHostileSecondConnection.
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
        /// There is no blockActivate guard, so each activation in the right sector queues another
        /// ship.
        /// </summary>
        public override void Activate()
        {
            if (PlayerData.SectorID == starIndex)
            {
                isActive = false;
                Trigger(null);
            }
        }

        /// <summary>
        /// Lists all nine connections in a fixed order, each stamped with this part's persistentID
        /// as its source.
        /// </summary>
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


        }
    }
}
