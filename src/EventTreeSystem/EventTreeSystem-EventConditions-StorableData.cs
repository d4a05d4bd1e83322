/*
 * Holds the saved record of a placed ship object: its ID, grid position, rotiation, room and biome
 * types, plus a link back to the live object that XML serialization skips; the laser subclass adds
 * three direction vectors.
 */
using System;
using UnityEngine;

namespace EventTreeSystem
{
    [System.Serializable]
    public class ShipObjectData
    {
        public ShipObjectData()
        {

        }

        public int ID;
        public SerializableVector3 gridPosition;
        public int rotiation;
        public ShipRoomObjectType objectRoomType;
        public RoomBiomeType roomBiomeType;
        [System.Xml.Serialization.XmlIgnore]
        public ShipObject shipObject;

    }

    [System.Serializable]
    public class LaserBenderData : ShipObjectData
    {
        public LaserBenderData()
        {

        }
        public SerializableVector2 recieveLaserDirection;
        public SerializableVector2 dir;
        public SerializableVector2 setDirection;
    }
}
