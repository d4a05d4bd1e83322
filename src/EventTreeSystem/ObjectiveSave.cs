/*
 * Records one quest objective's ID and its completed, failed and active flags.
 */
namespace EventTreeSystem
{
    public class ObjectiveSave
    {
        public int ID;
        public bool completed;
        public bool failed;
        public bool isActive;
    }
}
