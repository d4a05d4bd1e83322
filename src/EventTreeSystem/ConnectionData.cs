/*
 * Holds one directed link between event tree parts, stored by part persistentID and anchor index
 * so it can be written to XML. The subclasses fix whether the link is a dialog link or a trigger
 * link.
 */
using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    public class ConnectionData // Serialed Data. Holds the relevant information for the next part
    {
        /// <summary>
        /// Type and color are not serialized; the concrete subclass constructor sets them again
        /// whenever an instance is created.
        /// </summary>
        [XmlIgnoreAttribute]
        public ConnectionType type;
        [XmlIgnoreAttribute]
        public Rect fromRect;
        /// <summary>
        /// Resolved from toPartIndex by InitEventTree, for connected links only.
        /// </summary>
        [XmlIgnoreAttribute]
        public EventTreePart toPart;
        public int toPartIndex;
        public int toSubPartIndex;
        public int fromPartIndex;
        public enum connectionStatus { notConnected, connected, connecting }
        public connectionStatus state;
        [XmlIgnoreAttribute]
        public Color color;

        public ConnectionData() { color = ConnectionAnchor.SetColor(type); }
    }

    public class DialogConnection : ConnectionData
    {
        public DialogConnection() { type = ConnectionType.Dialog; color = ConnectionAnchor.SetColor(type); }
    }

    public class TriggerConnection : ConnectionData
    {
        public TriggerConnection() { type = ConnectionType.Trigger; color = ConnectionAnchor.SetColor(type); }
    }
}
