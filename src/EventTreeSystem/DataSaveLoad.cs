/*
 * Plain data classes that hold one save game. DataSaveLoad is the root and holds money, location,
 * quests, jobs, inventories, event tree progress, conditions, NPC states, ship stats, scene
 * objects, sectors, and character and ship positions with checkpoints. Part, Template,
 * SceneObjectSaveData and SectorSaveData record single entries by ID. LoadGame and SaveGame pass a
 * DataSaveLoad to XmlParser; every list starts empty so a fresh save has no null collections.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EventTreeSystem
{
	[System.Serializable]
	public class Part{

		public int ID;
		public int amount;

		public Part(){}
		public Part(int ID, int amount)
		{
			this.ID = ID;
			this.amount = amount;
		}
	}

	public class Template{

		public int ID;
		public bool build;
		public bool unlocked;
		/// <summary>
		/// shipStats is not initialised here and stays null until assigned.
		/// </summary>
		public ShipHP shipStats;

		public Template(){}
		public Template(int ID)
		{
			this.ID = ID;
		}

		public class ShipHP{
			public float hpHull;
			public float maxHpHull;
            public List<float> hpRooms = new List<float>();
			public List<float> maxHpRooms = new List<float>();
            public List<bool> brokenRooms = new List<bool>();
		}
	}
	
	public class SceneObjectSaveData{
		
		public int sectorID;
		/// <summary>
		/// Paired with sectorID to locate the object; state and visible hold the same kinds of
		/// value as SceneObjectData's GateState and Visible.
		/// </summary>
		public int persistantID;
		public GateControll.GateState state;	
		public bool visible;
	}

	public class SectorSaveData{

		public bool visible;
		public int sectorID;

	}

	public class DataSaveLoad{
		public int money;
		public int sectorID;	
		public bool isFemale;	
		public List<QuestSave> quests = new List<QuestSave>();		
		public float repairGunAmmo;		
        public bool warpSave;
        public bool characterOnShip;
        public List<Job> activeJobs = new List<Job>();                
		public List<Part> partsInventory = new List<Part>();	
		public List<Template> templatesInventory = new List<Template>();	
		public List<EventTreeSave> eventTrees = new List<EventTreeSave>();
		public List<EventTree.Condition> conditions = new List<EventTree.Condition>();
        public List<EventTree.IntCondition> intCondition = new List<EventTree.IntCondition>();
        public List<NPCSave> npcs = new List<NPCSave>();                       
        public ShipStats shipStats = new ShipStats();
		public List<SceneObjectSaveData> sceneObjects = new List<SceneObjectSaveData>();
		public EngineObject.BoostType boostType;
		public List<SectorSaveData> sectors = new List<SectorSaveData>();
		public int version;
		public int shipHull;
		public bool encountersActive;
		public int trackedQuest;
		public List<PersistenCrate> persitentCrates = new List<PersistenCrate>();
		public List<PersistenContainer> persitentContainers = new List<PersistenContainer>();
        /// <summary>
        /// Each saved position is paired with a single float rotation.
        /// </summary>
        public SerializableVector3 characterPos;
        public float characterRot;
        public SerializableVector3 characterCheckpoint;
        public float characterCheckpointRot;
        public SerializableVector3 shipCheckpoint;
        public float shipCheckpointRot;
		public ShipGrid ownedShip;
	}		
}
