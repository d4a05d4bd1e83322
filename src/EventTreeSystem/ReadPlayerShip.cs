/*
 * Checks one property of the player's ship (room HP, hull HP, shield HP or an inventory item) and
 * branches the tree on the result. Activate starts a coroutine on the player character. The
 * coroutine reports a bool through a setter delegate and then calls Trigger, which fires onTrue or
 * onFalse. blockActivate stops a second check from starting while one is running. wait and
 * waitForFalse are passed to the coroutine and also decide which branches are exposed as
 * connections.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class ReadPlayerShip : EventTreeTrigger
    {
        public enum Type
        {
            RoomHP,
            ShipHp,
            ShieldHP,
            Inventory

        }
        public int roomNum = -1;
        public int hp;
        public int crateID = -1;
        public EventTree.IntCondition.type typeMath;
        public bool wait = true;
        public bool waitForFalse;
        /// <summary>
        /// Holds the result reported by the running check; Trigger reads it, so it must be written
        /// before the completion callback runs.
        /// </summary>
        bool callbackValue;

        public Type type;

        public ConnectionData onTrue = new TriggerConnection();
        public ConnectionData onFalse = new TriggerConnection();

        ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ReadPlayerShip()
        {
            name = "ReadPlayerShip";
        }

        public override void ActivateFromLoad()
        {
            // On load a check is restarted only in play mode; either way the node ends up blocked.
            if (Application.isPlaying && !blockActivate)
            {
                isActive = true;
                Activate();
            }
            else
            {
                isActive = false;
            }
            blockActivate = true;
        }

        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            if (!blockActivate)
            {
                blockActivate = true;
                isActive = true;
                // With no player the node is left blocked and active, and no check starts.
                if (PlayerData.player != null)
                {

                    switch (type)
                    {
                        case Type.RoomHP:
                            // The HP checks use hp and typeMath; Inventory uses crateID instead.
                            PlayerData.player.character.StartCoroutine(PlayerData.player.character.CheckRoomHP(roomNum, hp, typeMath, Trigger, delegate (bool value) { callbackValue = value; }, wait, waitForFalse));
                            break;
                        case Type.ShipHp:
                            PlayerData.player.character.StartCoroutine(PlayerData.player.character.CheckShipHP(hp, typeMath, Trigger, delegate (bool value) { callbackValue = value; }, wait, waitForFalse));
                            break;
                        case Type.ShieldHP:
                            PlayerData.player.character.StartCoroutine(PlayerData.player.character.CheckShieldHP(hp, typeMath, Trigger, delegate (bool value) { callbackValue = value; }, wait, waitForFalse));
                            break;
                        case Type.Inventory:
                            PlayerData.player.character.StartCoroutine(PlayerData.player.character.CheckInventory(crateID, Trigger, delegate (bool value) { callbackValue = value; }, wait, waitForFalse));
                        break;
                    }

                }
            }

        }
        void Trigger()
        {

            // Clearing the flags allows the check to be started again.
            blockActivate = false;
            isActive = false;
            if (callbackValue)
            {
                eventTree.ActiveTrigger(onTrue);
            }
            else
            {
                eventTree.ActiveTrigger(onFalse);
            }



        }

        public override void GetAllConnections()
        {
            connections.Clear();

            // With wait true and waitForFalse false, only onTrue is exposed; with both false,
            // onTrue and onFalse are exposed; with waitForFalse true, only onFalse is exposed.
            if (!waitForFalse)
            {
                onTrue.fromPartIndex = persistentID;
                connections.Add(onTrue);
            }

            if (!wait || waitForFalse)
            {
                onFalse.fromPartIndex = persistentID;
                connections.Add(onFalse);
            }

        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }






    }

}
