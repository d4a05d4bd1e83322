/*
 * Base class of every graph node, holding its ID, editor rectangle, activity flag and the lists of
 * outgoing connections and incoming anchors. Subclasses override GetAllConnections and
 * GetAllAnchors to refill those shared lists, and the Connections and ConnectionAnchors properties
 * call them on every read. Lifecycle hooks such as OnLoad, InitPart, Activate and ActivateFromLoad
 * are empty here and filled in by the concrete parts.
 */
using UnityEngine;
using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using Rewired;
using System.Linq;

namespace EventTreeSystem
{
    public class EventTreePart
    {

        public int index;
        /// <summary>
        /// Graph-wide key used in ConnectionData indexes and by EventTree.GetPart; -1 by default.
        /// </summary>
        public int persistentID = -1;
        [XmlIgnoreAttribute]
        protected List<ConnectionData> connections = new List<ConnectionData>();
        protected List<ConnectionAnchor> connectionAnchors = new List<ConnectionAnchor>();
        public Rect graphRect;
        public string name;

        public bool isActive;
        [XmlIgnoreAttribute]
        public bool blockActivate;
        [XmlIgnoreAttribute]
        public EventTree eventTree;

        public EventTreePart() { }

        /// <summary>
        /// Connections that the part has
        /// </summary>
        [XmlIgnoreAttribute]
        public List<ConnectionData> Connections
        {
            get
            {
                GetAllConnections();
                return connections;
            }
        }

        /// <summary>
        /// Anchors that the part has
        /// </summary>
        [XmlIgnoreAttribute]
        public List<ConnectionAnchor> ConnectionAnchors
        {
            get
            {
                GetAllAnchors();
                return connectionAnchors;
            }
        }


        public virtual SaveData Serialize()
        {
            // Saves only the ID.
            SaveData data = new SaveData();
            data.ID = persistentID;
            return data;
        }

        public virtual void Deserialize(SaveData value)
        {
            // Restoring a part marks it active, whatever the saved data holds.
            isActive = true;
        }

        public virtual void Unload() { }

        /// <summary>
        /// Draws IMGUI up and down buttons that move the item at index past its neighbor, so it
        /// must be called during a GUI pass. The first item gets no up button and the last item
        /// gets no down button.
        /// </summary>
        public void MoveIndex<T>(List<T> list, int index)
        {
            if (index > list.Count)
                return;
            var item = list[index];
            GUILayout.BeginHorizontal(GUILayout.Width(50));
            if (index > 0 && GUILayout.Button("▲", GUILayout.Width(20)))
            {
                list.RemoveAt(index);
                list.Insert(index - 1, item);
            }
            if (index < list.Count - 1 && GUILayout.Button("▼", GUILayout.Width(20)))
            {
                list.RemoveAt(index);
                list.Insert(index + 1, item);
            }
            GUILayout.EndHorizontal();
        }

        public virtual void OnLoad() { }
        public virtual void OnFocus() { }
        public virtual void InitPart() { }
        public virtual void Activate() { }
        public virtual void ActivateFromLoad() { }
        public virtual void GetAllConnections() { }
        public virtual void GetAllAnchors() { }
        public virtual void ErrorOnGUI(ref Dictionary<string,int> errorList, int dialogCount) { }

        /// <summary>
        /// Returns the position of name in names, or 0 when it is absent, which is the same result
        /// as a match at the first entry.
        /// </summary>
        public static int CheckIndex(string name, List<string> names)
        {
            for(int i = 0; i < names.Count; i++)
            {
                if (name == names[i])
                    return i;
            }
            return 0;
        }

        public class SaveData
        {
            public SaveData() { }
            public int ID;
        }

        public virtual void DrawHandels() { }
    }
}
