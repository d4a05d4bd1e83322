/*
 * Stores one NPC's ID, active and interactable flags, position and rotation.
 */
namespace EventTreeSystem
{
    public class NPCSave
    {
        public float ID;
        public bool active;
        public bool interacteble;
        public SerializableVector3 pos;
        public float rot;
    }
}
