using UnityEngine;
using System.Xml.Serialization;

namespace EventTreeSystem
{
    /// <summary>
    /// A bounty from a job board: a pirate fleet waits at a mission spawn point of a sector, and
    /// destroying every ship of it pays the reward and completes the job's quest. Accepted jobs
    /// live in PlayerData.activeJobs and are saved with the game; the quest shares the job's
    /// persistentID and is rebuilt from the saved copy by ReLoadJob, since bounty quests are not
    /// saved with the other quests.
    /// </summary>
    public class Job
    {
        public int persistentID = -1;
        /// <summary>
        /// Level from 0; boards show it plus one as the rank.
        /// </summary>
        public int difficulty;
        public int reward;
        /// <summary>
        /// Part and template given on completion; 0 or less means none.
        /// </summary>
        public int partReward = -1;
        public int templateReward = -1;
        public int sector;
        /// <summary>
        /// Map square of the fleet, as the sector map labels it: column letter and row number, e.g.
        /// "C12".
        /// </summary>
        public string gridLocation;
        public SerializableVector3 position;
        public bool completed;
        public Quest quest;

        [XmlIgnore]
        public BountyFleet fleet;

        /// <summary>
        /// The sector grid is 40 by 40 squares of 1000 units, centred on the sector origin.
        /// </summary>
        const int gridSize = 40;
        const float gridSquare = 1000f;

        public Job()
        {
        }

        /// <summary>
        /// Rolls a job in sectorID: a free mission spawn point of the sector, a reward of two to four
        /// times the money stat at the job's rank (difficulty + 1), and a part and a template from
        /// the loot table at this difficulty (-1 when the roll gives none).
        /// </summary>
        public Job(int difficulty, int sectorID)
        {
            this.difficulty = Mathf.Max(0, difficulty);
            sector = sectorID;
            persistentID = RandomID.GetRandomID();

            Vector3 cell = GameData.universeData.sectors[sector].sectorGrid.GetRandomMissionSpawnPoint();
            position = CellToWorld(cell);
            gridLocation = GridName((int)cell.x, (int)cell.z);

            reward = (int)(GameData.shipClasses.GetStat(this.difficulty + 1, ShipClasses.StatModType.Money) * Random.Range(2f, 4f));
            partReward = GameData.lootTable.GetPartsLoot(1, 100, this.difficulty);
            templateReward = GameData.lootTable.GetTemplateLoot(1, 300, this.difficulty);

            quest = CreateQuest();
            SetDestination();
        }

        /// <summary>
        /// Puts the job's fleet into the fleet manager. The fleet leaves when the player warps, so
        /// it is put back each time the player arrives in the job's sector until the job is done.
        /// </summary>
        public void SpawnFleet()
        {
            if (completed)
            {
                return;
            }

            fleet = new BountyFleet(reward, position, sector, this);
            FleetManager.Instance.fleets.Add(fleet);

            GameEvents.RemoveListner(GameEvents.EventType.OnWarpExit, OnSectorEnter);
            GameEvents.AddListner(GameEvents.EventType.OnWarpExit, OnSectorEnter);
        }

        /// <summary>
        /// Called by the fleet when its last ship is destroyed: pays the reward, counts the job in
        /// the "Jobs Completed" conditions (key 2 for all jobs, 3 + difficulty per rank) and
        /// completes the quest. The job stays in the journal until the player removes it.
        /// </summary>
        public void OnShipDestroyed()
        {
            if (completed || !PlayerData.activeJobs.Contains(this))
            {
                return;
            }

            completed = true;
            fleet = null;
            GameEvents.RemoveListner(GameEvents.EventType.OnWarpExit, OnSectorEnter);

            PlayerData.GiveMoney(reward, true);

            if (partReward > 0)
            {
                PlayerData.GivePart(partReward, 1);
            }

            if (templateReward > 0 && !PlayerData.HasTemplate(templateReward))
            {
                PlayerData.UnlockTemplate(templateReward);
            }

            AddToCondition(2);
            AddToCondition(3 + difficulty);

            PlayerData.ModifyObjective(Quest.ModifyObjective.Complete, persistentID, quest.objectives[0].persistentID);
        }

        /// <summary>
        /// Drops the job: its fleet leaves, and its quest is taken out of the journal.
        /// </summary>
        public void RemoveJob()
        {
            GameEvents.RemoveListner(GameEvents.EventType.OnWarpExit, OnSectorEnter);

            if (fleet != null && !fleet.destroy)
            {
                fleet.DespawnFleet();
            }
            fleet = null;

            if (PlayerData.activeQuests.ContainsKey(persistentID))
            {
                if (Journal.TrackedQuest == PlayerData.activeQuests[persistentID])
                {
                    Journal.TrackedQuest = null;
                    if (PlayerData.questDestination != null)
                    {
                        PlayerData.questDestination.Clear();
                    }
                }
                PlayerData.activeQuests.Remove(persistentID);
            }

            PlayerData.activeJobs.Remove(this);
            RandomID.RemoveID(persistentID);
            GameEvents.InvokeGameEvent(GameEvents.EventType.OnQuestUpdate);
        }

        /// <summary>
        /// After a load: puts the quest back in the journal and, while the job is open, its
        /// destination and fleet.
        /// </summary>
        public void ReLoadJob()
        {
            if (completed)
            {
                // Already done, so it returns without a "new mission" notice.
                PlayerData.activeQuests[persistentID] = quest;
                return;
            }

            SetDestination();
            PlayerData.AddQuest(quest, persistentID);
            SpawnFleet();
        }

        void OnSectorEnter()
        {
            // A job dropped without RemoveJob, e.g. by a reset, stops listening here.
            if (!PlayerData.activeJobs.Contains(this))
            {
                GameEvents.RemoveListner(GameEvents.EventType.OnWarpExit, OnSectorEnter);
                return;
            }

            if (!completed && PlayerData.SectorID == sector && (fleet == null || fleet.destroy))
            {
                SpawnFleet();
            }
        }

        Quest CreateQuest()
        {
            Quest newQuest = new Quest();
            newQuest.persistentID = persistentID;
            newQuest.isBounty = true;
            newQuest.rank = difficulty + 1;
            newQuest.name = "Bounty: Pirate Fleet";
            newQuest.discription = "A pirate fleet has been sighted in " + GameData.universeData.sectors[sector].sectorName + ", square " + gridLocation + ". Destroy all of its ships to collect the bounty of " + reward + " credits.";

            Quest.QuestObjective objective = new Quest.QuestObjective();
            objective.persistentID = 0;
            objective.name = "Destroy the pirate fleet";
            objective.discription = "Find the pirate fleet in " + GameData.universeData.sectors[sector].sectorName + ", square " + gridLocation + ", and destroy it.";
            newQuest.objectives.Add(objective);

            return newQuest;
        }

        /// <summary>
        /// The objective's destination is not saved, so it is set again after every load.
        /// </summary>
        void SetDestination()
        {
            Quest.QuestObjective objective = quest.objectives[0];
            objective.quest = quest;
            objective.destiantion = new Destination();
            objective.destiantion.hasDestination = true;
            objective.destiantion.destination = position;
            objective.destiantion.destinationSector = sector;
            objective.destiantion.inStation = false;
            objective.destiantion.onDestinationRange = gridSquare;
        }

        void AddToCondition(int key)
        {
            if (GameData.intConditions.ContainsKey(key))
            {
                GameData.intConditions[key].value++;
            }
        }

        /// <summary>
        /// Same layout as SectorGrid.GetRandomEncounterPoint: square x 0 is world x -19500, and z
        /// is mirrored, so square z 0 is world z 19500.
        /// </summary>
        static Vector3 CellToWorld(Vector3 cell)
        {
            return new Vector3((cell.x - gridSize / 2) * gridSquare + gridSquare / 2, 0, (gridSize - cell.z - gridSize / 2) * gridSquare - gridSquare / 2);
        }

        /// <summary>
        /// Columns are lettered A to Z, then AA onward; rows are numbered from 1.
        /// </summary>
        static string GridName(int x, int z)
        {
            string column = string.Empty;
            int value = x + 1;
            while (value > 0)
            {
                value--;
                column = (char)('A' + value % 26) + column;
                value /= 26;
            }
            return column + (z + 1);
        }
    }
}
