/*
 * Places a crate, a filled container or a named prefab at a fixed position when its anchor is
 * reached. This happens only while the player is in the sector given by starIndex, and the part
 * then fires its trigger connection. Prefabs are looked up by name in Assets.editorPrefabs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace EventTreeSystem
{
    public class SpawnObject : EventTreeTrigger
    {
        public string objectName;
        private int objectIndex;
        public int starIndex =  -1;
        public Vector3 pos;
        [System.Xml.Serialization.XmlType("SpawnObjectType")]
        public enum Type { Crate, Container, Prefab }
        public Type type = Type.Prefab;
        public List<int> crateIds = new List<int>();
        public int containerChance = 25;
        public ConnectionData tConnection = new TriggerConnection();
        private ConnectionAnchor triggerAnchor = new ConnectionAnchor(ConnectionType.Trigger, new Rect(2, 50, 10, 10));

        public SpawnObject() { name = "Spawn Object"; }

        public override void OnLoad()
        {
            // objectIndex is the prefab's position among the dictionary keys, or 0 when the name
            // is absent.
            objectIndex = EventTreePart.CheckIndex(objectName, Assets.editorPrefabs.Keys.ToList());
        }

        public override void Trigger(InputObject input)
        {

        }

        public override void Activate()
        {
            isActive = true;
            // In any other sector nothing spawns, the trigger does not fire and isActive stays
            // true.
            if (PlayerData.SectorID == starIndex)
            {
                switch (type)
                {
                    case (Type.Crate):
                        {
                            // Only the first ID is used, so crateIds needs at least one entry.
                            CratePool.instance.GetFromPool(GameData.itemData.GetItemData(crateIds[0]), pos, false, true, false,true);
                            break;
                        }
                    case (Type.Container):
                        {
                            EjectableContainer temp = CratePool.instance.getFromPool(true);
                            // Every ID goes into the container before it is positioned and
                            // ejected, and containerChance is copied to its chance field.
                            for (int i = 0; i < crateIds.Count; i++)
                            {
                                temp.AddItem(crateIds[i]);
                            }
                            temp.transform.position = pos;
                            temp.chance = containerChance;
                            temp.EjectContainer();
                            temp.rigid.angularVelocity = new Vector3(Random.Range(-1, 1), Random.Range(-1, 1), Random.Range(-1, 1));
                            break;
                        }
                    case (Type.Prefab):
                        {
                            // objectName must be a key of Assets.editorPrefabs.
                            GameObject.Instantiate(Assets.editorPrefabs[objectName], pos, Quaternion.identity);
                            break;
                        }
                }
                // Fires only after the spawn, and the part then becomes inactive.
                eventTree.ActiveTrigger(tConnection);
                isActive = false;
            }
        }

        public override void GetAllConnections()
        {
            connections.Clear();
            tConnection.fromPartIndex = persistentID;
            connections.Add(tConnection);

        }

        public override void GetAllAnchors()
        {
            connectionAnchors.Clear();
            triggerAnchor.connectedFunc = Activate;
            connectionAnchors.Add(triggerAnchor);
        }
    }
}
