/*
 * Describes the small rectangles on a part's graph node that connections attach to. Each anchor
 * has a color per connection type and a callback that ActiveTrigger invokes when a trigger reaches
 * it.
 */
using UnityEngine;

namespace EventTreeSystem
{
    public class ConnectionAnchor
    {
        public Color color;
        public Rect rect;
        public Rect boxRect;
        public ConnectionType type;

        /// <summary>
        /// Not serialized; parts assign it afresh in GetAllAnchors, usually to their Activate
        /// method.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute]
        public Delegates.ConnectedFunc connectedFunc;

        public ConnectionAnchor() { }

        public ConnectionAnchor(ConnectionType type, Rect rect)
        {
            this.type = type;
            this.rect = rect;
            this.color = SetColor(type);
        }

        public static Color SetColor(ConnectionType type)
        {
            // Dialog and any unlisted type come out white; Trigger gets a light blue.
            Color col = Color.white;
            switch (type)
            {
                case (ConnectionType.Dialog):
                    col = Color.white;
                    break;
                case (ConnectionType.Trigger):
                    col = new Color(0f, 0.8f, 1f);
                    break;
                default:
                    col = Color.white;
                    break;

            }
            return col;
        }  
    }
}

public class Delegates {
    public delegate void ConnectedFunc();
    
}
