/*
 * Plain data record for a travel target: a point or a station in a sector, with callbacks that XML
 * serialization skips.
 */
using UnityEngine;

public class Destination
{
    public bool hasDestination;
    public Vector3 destination;
    public int destinationSector = -1;
    public bool inStation;
    public int stationID = -1;
    public float onDestinationRange;
    public delegate void OnDestinationReached();
    [System.Xml.Serialization.XmlIgnoreAttribute]
    public OnDestinationReached onDestinationReached;
    [System.Xml.Serialization.XmlIgnoreAttribute]
    public OnDestinationReached unload;
}
