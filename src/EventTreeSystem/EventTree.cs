/*
 * Holds one event graph: its parts, its bool and int conditions, and the editor state saved with
 * it in XML. After loading, InitEventTree links every connected ConnectionData to its target part
 * and gives each part a back reference. LoadConditions publishes the tree's conditions into
 * GameData, where button actions read them. At run time GoToDialog opens a target part through
 * InitPart, while ActiveTrigger invokes the callback of the target anchor, which parts set to
 * their Activate. Static helpers check file and folder names exactly, and Errors collects
 * validation entries from every part.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace EventTreeSystem
{
    public class EventTree{

        public bool devMode;
        public bool readyForTranslation;
        public int persistentID = -1;
        public string filePath;
        public string name;
        public List<EventTreePart> eventTreeParts = new List<EventTreePart>();
        public List<Condition> conditions = new List<Condition>();
        public List<IntCondition> intConditions = new List<IntCondition>();
        [XmlIgnoreAttribute]
        public InputObject currentInput;
        [XmlIgnoreAttribute]
        public NPCScriptableObject currentNPC;
        public Rect windowRect = new Rect(245, 45, 630, 630);
        [XmlIgnoreAttribute]
        public Dictionary<string, int> errorList = new Dictionary<string, int>();

        public EventTree() { eventTreeParts = new List<EventTreePart>(); }

        public void LoadConditions()
        {
            // Registration is keyed by persistentID and skips IDs already in GameData, so the
            // first tree to load a given ID wins and the name prefix is applied once. For example,
            // in tree Intro a condition metCaptain becomes Intro/metCaptain.
            foreach (Condition condition in conditions)
            {
                if (!GameData.conditions.ContainsKey(condition.persistentID))
                {
                    condition.condition =  this.name +"/"+ condition.condition;
                    GameData.conditions.Add(condition.persistentID, condition);
                }
            }
            foreach (IntCondition condition in intConditions)
            {
                if (!GameData.intConditions.ContainsKey(condition.persistentID))
                {
                    // Int conditions keep their own name and take the tree name as their category.
                    condition.category = this.name;
                    GameData.intConditions.Add(condition.persistentID, condition);
                }
            }
        }

        public class Condition
        {
            public int persistentID = -1;
            public string condition;
            public bool conditionValue;

            public Condition() { }
            public Condition(string name)
            {
                this.condition = name;
            }
        }

        public class IntCondition
        {
            /// <summary>
            /// Operators IfDialog uses to compare a stored value with a wanted one.
            /// </summary>
            public enum type { LessThan, GreaterThan, Equal, LessThanOrEqual, GreaterThanOrEqual};
            public int persistentID = -1;
            public string name;
            public string category;
            public int value;

            public IntCondition() { }
            public IntCondition(string name)
            {
                this.name = name;
            }
            public IntCondition(string name, string category, int id)
            {
                this.name = name;
                this.category = category;
                this.persistentID = id;
            }
            public IntCondition(string name, string category,int id, int value)
            {
                this.name = name;
                this.category = category;
                this.persistentID = id;
                this.value = value;
            }
        }

        public void InitEventTree()
        {
            // Must run after loading and before GoToDialog, because toPart and eventTree are not
            // serialized and both are used at run time.
            for (int i = 0; i < eventTreeParts.Count; i++)
            {
                for (int b = 0; b < eventTreeParts[i].Connections.Count; b++)
                {
                    if (eventTreeParts[i].Connections[b].state == ConnectionData.connectionStatus.connected)
                    {
                        // Only connected links are resolved; GetPart returns null when no part has
                        // that toPartIndex.
                        eventTreeParts[i].Connections[b].toPart = GetPart(eventTreeParts[i].Connections[b].toPartIndex);
                    }
                }
                // The back reference is set before OnLoad, so a part's OnLoad can already reach
                // the tree.
                eventTreeParts[i].eventTree = this;
                eventTreeParts[i].OnLoad();
            }
        }

        public void GoToDialog(ConnectionData connection)
        {
            // Navigation follows the resolved toPart, so it depends on InitEventTree having run;
            // unconnected links are ignored.
            if (connection.state == ConnectionData.connectionStatus.connected)
            {
                GetPart(connection.toPart.persistentID).InitPart();
            }
        }

        public void ActiveTrigger(ConnectionData connection)
        {
            if (connection.state == ConnectionData.connectionStatus.connected)
            {
                // Looks up the target part by persistentID and the anchor by its position. Reading
                // ConnectionAnchors rebuilds that list, which also assigns connectedFunc.
                EventTreePart part = GetPart(connection.toPartIndex);
                if (part != null && part.ConnectionAnchors[connection.toSubPartIndex].connectedFunc != null)
                    part.ConnectionAnchors[connection.toSubPartIndex].connectedFunc();
                else
                    Debug.Log("Somthing is not connected!");
            }
        }

        public void ResetEventTree()
        {
            foreach (EventTreePart part in eventTreeParts)
            {
            }
        }

        /// <summary>
        /// Checks to see if file exists
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static bool FileExists(string file)
        {
            if (string.IsNullOrEmpty(file))
                return false;
            foreach (char c in Path.GetInvalidPathChars())
            {
                if (file.Contains(c.ToString()) || file == string.Empty || file == null)
                {
                    return false;
                }
            }

            // A bare file name gives an empty directory, which stands for the current one; a missing
            // directory counts as not found.
            var directory = System.IO.Path.GetDirectoryName(file);
            var filename = System.IO.Path.GetFileName(file);
            if (string.IsNullOrEmpty(directory))
                directory = ".";
            if (!System.IO.Directory.Exists(directory))
                return false;
            var files = System.IO.Directory.GetFiles(directory, filename, SearchOption.TopDirectoryOnly);
            if (files != null && files.Length > 0)
            {
                // GetFiles matches by pattern and may ignore case, so the first result's name is
                // compared exactly. Asking for Tree.xml when only tree.xml exists can list that
                // file and still return false.
                return System.IO.Path.GetFileName(files[0]) == filename;
            }

            return false;
        }

        /// <summary>
        /// Same exact-name rule as FileExists, for a folder named file directly inside path.
        /// A missing path counts as not found.
        /// </summary>
        public static bool FolderExists(string path, string file)
        {
            if (!System.IO.Directory.Exists(path))
                return false;
            var dir = System.IO.Directory.GetDirectories(path, file, SearchOption.TopDirectoryOnly);
            if (dir.Length > 0)
            {
                return System.IO.Path.GetFileName(dir[0]) == file;
            }
            return false;
        }

        public bool Errors()
        {
            if (eventTreeParts == null)
            {
                return false;
            }
            errorList.Clear();
            // dialogCount is each part's position in eventTreeParts and counts every part, not
            // only dialogs.
            int dialogCount = 0;
            foreach(EventTreePart part in eventTreeParts)
            {
                part.ErrorOnGUI(ref errorList, dialogCount);
                dialogCount++;
            }
            // Any entry from any part marks the tree as having errors.
            if(errorList.Count > 0)
                return true;
            return false;
        }
        public bool ContainsPart(int ID)
        {
            for(int i = 0; i < eventTreeParts.Count; i++)
            {
                if (eventTreeParts[i].persistentID == ID)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Linear search by persistentID that returns the first match, or null when none matches.
        /// </summary>
        public EventTreePart GetPart(int ID)
        {
            for (int i = 0; i < eventTreeParts.Count; i++)
            {
                if (eventTreeParts[i].persistentID == ID)
                    return eventTreeParts[i];
            }
            return null;
        }
    }
}
