/*
 * Records one quest by ID, its completed, failed and main-quest flags, and its objectives' saved
 * states.
 */
using System.Collections.Generic;

namespace EventTreeSystem
{
    public class QuestSave
    {
        public int ID;
        public bool completed;
        public bool failed;
        public bool isMainQuest;
        public List<ObjectiveSave> objectives = new List<ObjectiveSave>();
    }
}
