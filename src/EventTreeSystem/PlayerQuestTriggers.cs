/*
 * Event-tree parts change the player's quest state: activating a quest objective, completing a
 * quest and modifying an objective. The activate and modify parts can also attach a Destination to
 * the player's copy of the objective. Its onDestinationReached callback fires a second trigger
 * connection. Its unload callback lets the next part that takes over the same objective switch
 * this part off first. In play mode these two parts run once, guarded by blockActivate. Their
 * ActivateFromLoad rebuilds the destination hookup without repeating the quest change or firing
 * connections.
 */
using System;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public class SetQuestActive : EventTreeTrigger
    {
        public int selectedQuestID = -1; //Index of quest in gamedata. So it has to be the same as the GameData.quests array.
        public int selectedObjectiveID = -1;

        /// <summary>
        /// Destination offered to the objective; hasDestination decides whether it is attached at
        /// all.
        /// </summary>
        public Destination destiantion = new Destination();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2,50,10,10));

        public ConnectionData connection = new TriggerConnection();
        /// <summary>
        /// Fired from DestinationReached, and only while this part still owns the objective's
        /// destination.
        /// </summary>
        public ConnectionData destinationReachedConnection = new TriggerConnection();

        public SetQuestActive()
        {
            name = ("Set Quest Active");
        }

        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying && !blockActivate)
            {

                // Converts the objective ID into its position in the quest's objectiveNames, which
                // is the index used into the player's objectives array.
                int objectiveIndex = StringToID.NameAndIDMatchIndex(GameData.quests[selectedQuestID].objectiveNames, selectedObjectiveID);
                // Any destination already on the objective is unloaded first, so the part that
                // installed it sets isActive false and its DestinationReached no longer fires.
                if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion != null)
                {
                    if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload != null)
                        PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload();
                }

                // Without a destination the part has nothing to wait for, so it stays inactive
                // after firing its connection.
                if (destiantion.hasDestination)
                {
                    destiantion.unload = UnloadD;
                    destiantion.onDestinationReached = DestinationReached;
                    isActive = true;
                    PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion = destiantion;
                }
                else
                {
                    isActive = false;
                }
                // Set in both branches, so later Activate calls do nothing.
                blockActivate = true;
                PlayerData.ActivateQuest(selectedQuestID, selectedObjectiveID);
                eventTree.ActiveTrigger(connection);
                
            }
        }

        private void UnloadD()
        {
            isActive = false;
        }

        /// <summary>
        /// The isActive check makes this fire at most once, and never after UnloadD has run.
        /// </summary>
        private void DestinationReached()
        {
            if (isActive)
            {
                isActive = false;
                eventTree.ActiveTrigger(destinationReachedConnection);
            }
        }

        public override void Activate()
        {
            Trigger(null);
        }

        /// <summary>
        /// Restores the destination hookup after a load without calling PlayerData.ActivateQuest or
        /// firing connection. Unlike Trigger, it sets isActive true and installs the destination
        /// whether or not hasDestination is set, and it passes Unload rather than UnloadD as the
        /// unload callback.
        /// </summary>
        public override void ActivateFromLoad()
        {
            if (Application.isPlaying && !blockActivate)
            {
                isActive = true;
                int objectiveIndex = StringToID.NameAndIDMatchIndex(GameData.quests[selectedQuestID].objectiveNames, selectedObjectiveID);
                if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion != null)
                {
                    if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload != null)
                        PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload();
                }


                destiantion.onDestinationReached = DestinationReached;
                destiantion.unload = Unload;
                PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion = destiantion;
                
            }
            else
            {
                isActive = false;
            }
            // Set even when the part was already blocked or the game is not in play mode.
            blockActivate = true;
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            destinationReachedConnection.fromPartIndex = persistentID;
            connections.Add(destinationReachedConnection);

            connection.fromPartIndex = persistentID;
            connections.Add(connection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }

    [Serializable]
    public class SetQuestComplete : EventTreeTrigger
    {
        public int selectedQuestID = -1; //Index of quest in gamedata. So it has to be the same as the GameData.quests array.
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ConnectionData connection = new TriggerConnection();


        public SetQuestComplete()
        {
            name = ("Set Quest Complete");
        }

        /// <summary>
        /// Runs only in play mode. There is no blockActivate guard, so each call invokes
        /// PlayerData.CompleteQuest and fires the connection again.
        /// </summary>
        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying)
            {   
                PlayerData.CompleteQuest(selectedQuestID);
                eventTree.ActiveTrigger(connection);
                isActive = false;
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

            connection.fromPartIndex = persistentID;
            connections.Add(connection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }

    [Serializable]
    public class ModifyQuestObjective : EventTreeTrigger
    {
        /// <summary>
        /// Which change PlayerData.ModifyObjective applies to the selected objective.
        /// </summary>
        public Quest.ModifyObjective type;
        public int selectedQuestID = -1; //Index of quest in gamedata. So it has to be the same as the GameData.quests array.
        public int selectedObjectiveID = -1;

        public Destination destiantion = new Destination();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public ConnectionData connection = new TriggerConnection();
        public ConnectionData destinationReachedConnection = new TriggerConnection();

        public ModifyQuestObjective()
        {
            name = ("Modify Quest Objective");
        }

        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying && !blockActivate)
            {

                // The objective index is looked up only when a destination is attached; otherwise
                // only ModifyObjective runs.
                if (destiantion.hasDestination)
                {
                    int objectiveIndex = StringToID.NameAndIDMatchIndex(GameData.quests[selectedQuestID].objectiveNames, selectedObjectiveID);
                    if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion != null)
                    {
                        if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload != null)
                            PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload();
                    }

                    destiantion.unload = UnloadD;
                    destiantion.onDestinationReached = DestinationReached;
                    isActive = true;
                    PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion = destiantion;
                }
                else
                {
                    isActive = false;
                }
                blockActivate = true;
                // The objective is modified after the destination is installed, and the connection
                // fires last.
                PlayerData.ModifyObjective(type, selectedQuestID, selectedObjectiveID);
                eventTree.ActiveTrigger(connection);
            }
        }

        private void UnloadD()
        {
            isActive = false;
        }

        private void DestinationReached()
        {
            if (isActive)
            {
                isActive = false;
                eventTree.ActiveTrigger(destinationReachedConnection);
            }
        }

        public override void Activate()
        {
            Trigger(null);
        }

        /// <summary>
        /// Same restore as in SetQuestActive.ActivateFromLoad: ModifyObjective is not called again
        /// and no connection fires.
        /// </summary>
        public override void ActivateFromLoad()
        {
            if (Application.isPlaying && !blockActivate)
            {
                isActive = true;

                int objectiveIndex = StringToID.NameAndIDMatchIndex(GameData.quests[selectedQuestID].objectiveNames, selectedObjectiveID);
                // The callbacks are set before the previous destination is unloaded. When the
                // objective already holds this same destination object, the unload that runs is
                // the one just set here.
                destiantion.onDestinationReached = DestinationReached;
                destiantion.unload = Unload;
                if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion != null)
                {
                    if (PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload != null)
                        PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion.unload();
                }

                PlayerData.GetQuest(selectedQuestID).objectives[objectiveIndex].destiantion = destiantion;
                
            }
            else
            {
                isActive = false;
            }
            blockActivate = true;
        }

        /// <summary>
        /// destinationReachedConnection is listed before connection, the same order SetQuestActive
        /// uses.
        /// </summary>
        public override void GetAllConnections()
        {
            connections.Clear();

            destinationReachedConnection.fromPartIndex = persistentID;
            connections.Add(destinationReachedConnection);

            connection.fromPartIndex = persistentID;
            connections.Add(connection);
        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();

            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }



}
