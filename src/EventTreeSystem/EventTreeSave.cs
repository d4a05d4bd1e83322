/*
 * Saves one event tree's progress: its ID and the save data of each currently active part.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using EventTreeSystem;

namespace EventTreeSystem
{
    public class EventTreeSave
    {        
        public int ID;
        public List<EventTreePart.SaveData> currentActive = new List<EventTreePart.SaveData>();
    }
}
