/*
 * Holds a quest's data: its name, description, objectives, rank and completion flags, laid out for
 * XML serialization, with fields marked XmlIgnore left out of the XML. The Name and Discription
 * properties on both quests and objectives return translated text from the "Missions" table, keyed
 * by persistentID, once readyForTranslation is set; otherwise they return the raw fields. Each
 * objective keeps a back reference to its owning quest, which its translation keys depend on, and
 * Clone rebuilds that link for the copy.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace EventTreeSystem
{
    public class Quest : System.ICloneable
    {
        #region Variables
        public int persistentID = -1;

        public bool readyForTranslation = false;

        public int rank = -1;
        public string name = string.Empty;
        public string discription = string.Empty;
        public string filePath = string.Empty;
        public List<QuestObjective> objectives = new List<QuestObjective>();
        [XmlIgnore]
        public List<StringToID> objectiveNames = new List<StringToID>();

        public bool completed = false;
        public bool failed = false;
        public bool isMainQuest = false;
        public bool isBounty = false;

        /// <summary>
        /// Not serialized, so a quest loaded from XML has no callback until code assigns one.
        /// </summary>
        [XmlIgnore]
        public OnQuestComplete onQuestComplete;
        #endregion

        #region Constructers
        #endregion

        public enum ModifyObjective
        {
            Active,
            Failed,
            Complete,
        }

        #region Cloned
        object ICloneable.Clone()
        {
            return this.Clone();
        }
        public Quest Clone()
        {
            // The objectives are copied too, so progress on the copy leaves the original's
            // objectives as they are; onQuestComplete is still shared.
            Quest quest = (Quest)this.MemberwiseClone();
            quest.objectives = new List<QuestObjective>();
            // Passing the copy makes each cloned objective's quest reference point to the new
            // quest rather than the original.
            foreach (QuestObjective objective in objectives) quest.objectives.Add(objective.Clone(quest));
            return quest;
        }
        #endregion

        #region Translation access
        public string Name {
            get {
                if(readyForTranslation) {
                    // For example, persistentID 7 looks up the key "[Mission] 7" in the "Missions"
                    // table.
                    return Language.Get("[Mission] " + persistentID, "Missions");
                }
                return name;
            }
        }

        public string Discription {
            get {
                if (readyForTranslation) {
                    return Language.Get("[Missions_Discription] " + persistentID, "Missions");
                }
                return discription;
            }
        }
        #endregion

        /// <summary>
        /// Linear search that returns the first objective whose persistentID matches. If none
        /// matches it logs an error and returns null, so callers must handle null.
        /// </summary>
        public QuestObjective GetObjective(int ID) {
            for (int i = 0; i < objectives.Count; i++) {
                if(objectives[i].persistentID == ID) {return objectives[i];}
            }
            Debug.LogError("Missing objective with ID: " + ID + " in quest: " + name);
            return null;
        }

        public List<string> GetObjectiveNames()
        {
            List<string> returner = new List<string>();
            foreach (QuestObjective objective in objectives)
            {
                returner.Add(objective.name);
            }
            return returner;
        }

        public class QuestObjective
        {
            [XmlIgnore]
            public Destination destiantion;
            [XmlIgnore]
            public Quest quest = null;

            public int persistentID = -1;

            public string name = "Objective Name";
            public string discription = "Discription";
            public bool completed = false;
            public bool failed = false;
            public bool isActive = false;

            #region Constructers
            public QuestObjective()
            {
            }

            /// <summary>
            /// For example, index 2 gives the name "Objective 2".
            /// </summary>
            public QuestObjective(int index)
            {
                name = "Objective " + index;
            }
            #endregion

            public QuestObjective Clone(Quest quest) {
                // The copy shares the same destiantion object as the original.
                QuestObjective objective = (QuestObjective)this.MemberwiseClone();
                objective.quest = quest;
                return objective;
            }

            /// <summary>
            /// Returns true only when there is a destination with hasDestination set, the objective
            /// is active, and it is neither completed nor failed.
            /// </summary>
            public bool cantTrack() {
                if (destiantion != null && destiantion.hasDestination && !completed && !failed && isActive) { return true; }
                return false;
            }

            #region Translation access
            public string Name {
                get {
                    if (quest != null && quest.readyForTranslation) {
                        // The key combines both IDs; quest 3 with objective 5 gives "[Objective] 3
                        // 5".
                        return Language.Get("[Objective] " + quest.persistentID + " " + persistentID, "Missions");
                    }
                    return name;
                }
            }

            public string Discription {
                get {
                    if (quest != null && quest.readyForTranslation) {
                        return Language.Get("[Objective_Discription] " + quest.persistentID + " " + persistentID, "Missions");
                    }
                    return discription;
                }
            }
            #endregion
        }
    }
}
