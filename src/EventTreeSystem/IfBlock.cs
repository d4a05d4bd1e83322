/*
 * A branching event-tree part checks an ordered list of comparisons against GameData and follows
 * the first one that holds. Each entry carries its own trigger and dialog connections. On a match
 * the tree fires the trigger connection, goes to the dialog connection and stops evaluating. For
 * bool entries, the last entry of a list with two or more entries acts as an unconditional else
 * branch. GetAllConnections exposes both connections of every entry, and GetAllAnchors exposes one
 * trigger anchor that runs Activate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EventTreeSystem
{
    [Serializable]
    public class IfBlock : EventTreeTrigger
    {
        
        
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public List<ComparisonConnection> comparisonConnections = new List<ComparisonConnection>();
        /// <summary>
        /// One branch of the block: which condition to test, how to compare it when it is an int,
        /// and where to go when the test holds.
        /// </summary>
        public class ComparisonConnection
        {
            /// <summary>
            /// Index into GameData.conditions for bool entries, or into GameData.intConditions for
            /// int entries.
            /// </summary>
            public int selectedConditionID = -1;
            public bool intCondition = false;
            /// <summary>
            /// The comparison is applied as condition value against wantedValue; for example,
            /// LessThan with wantedValue 3 holds for any value below 3.
            /// </summary>
            public EventTree.IntCondition.type type = EventTree.IntCondition.type.Equal;
            public int wantedValue = 0;

            public ConnectionData tConnection = new TriggerConnection();
            public ConnectionData dConnection = new DialogConnection();


        }

        public IfBlock()
        {
            name = "If";
        }

        public override void OnLoad()
        {
            
        }

        public override void Trigger(InputObject input)
        {
            if (Application.isPlaying)
            {
                // Position of the current entry, used to tell whether it is the last one. It is
                // incremented only after an entry fails to match.
                int ii = 0;
                foreach (ComparisonConnection it in comparisonConnections)
                {
                    if (!it.intCondition)
                    {
                        // A bool entry is tested unless it is the last of two or more entries.
                        // Example with three entries: entries 0 and 1 test their condition, and
                        // entry 2 fires without a test, like an else.
                        if (comparisonConnections.Count <= 1 || comparisonConnections.Count != ii+1)
                        {
                            if (GameData.conditions[it.selectedConditionID].conditionValue)
                            {
                                eventTree.ActiveTrigger(it.tConnection);
                                eventTree.GoToDialog(it.dConnection);
                                break;
                            }
                        }
                        else
                        {
                            // Else branch, reached only for the last bool entry in a list of two
                            // or more.
                            eventTree.ActiveTrigger(it.tConnection);
                            eventTree.GoToDialog(it.dConnection);
                            break;
                        }

                    }
                    else
                    {
                        if (comparisonConnections.Count > 1 && comparisonConnections.Count == ii + 1)
                            break;

                        // The int comparison reads the condition's current value each time the
                        // block triggers. A failed comparison falls through to the next entry.
                        EventTree.IntCondition condition = GameData.intConditions[it.selectedConditionID];
                        switch (it.type)
                        {
                            case EventTree.IntCondition.type.Equal:
                                if (it.wantedValue == condition.value)
                                {
                                    eventTree.ActiveTrigger(it.tConnection);
                                    eventTree.GoToDialog(it.dConnection);
                                    // return is needed here rather than break, because break would
                                    // only leave the switch and the loop would go on to test later
                                    // entries.
                                    return;
                                }
                                break;
                            case EventTree.IntCondition.type.LessThan:
                                if (condition.value < it.wantedValue)
                                {
                                    eventTree.ActiveTrigger(it.tConnection);
                                    eventTree.GoToDialog(it.dConnection);
                                    return;
                                }
                                break;
                            case EventTree.IntCondition.type.GreaterThan:
                                if (condition.value > it.wantedValue)
                                {
                                    eventTree.ActiveTrigger(it.tConnection);
                                    eventTree.GoToDialog(it.dConnection);
                                    return;
                                }
                                break;
                            case EventTree.IntCondition.type.LessThanOrEqual:
                                if (condition.value <= it.wantedValue)
                                {
                                    eventTree.ActiveTrigger(it.tConnection);
                                    eventTree.GoToDialog(it.dConnection);
                                    return;
                                }
                                break;
                            case EventTree.IntCondition.type.GreaterThanOrEqual:
                                if (condition.value >= it.wantedValue)
                                {
                                    eventTree.ActiveTrigger(it.tConnection);
                                    eventTree.GoToDialog(it.dConnection);
                                    return;
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    ii++;
                }

            }
        }

        public override void Activate()
        {
            Trigger(null);
        }

        public override void GetAllConnections()
        {
            connections.Clear();

            // Connections are added per entry in list order, dialog then trigger, so an entry's
            // position in comparisonConnections fixes its place in connections.
            foreach (ComparisonConnection it in comparisonConnections)
            {
                it.dConnection.fromPartIndex = persistentID;
                connections.Add(it.dConnection);

                it.tConnection.fromPartIndex = persistentID;
                connections.Add(it.tConnection);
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
