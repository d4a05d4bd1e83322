// Stand-in for the engine's Light (UnityEngine): keeps its settings, lights nothing.
namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;
    }
}
