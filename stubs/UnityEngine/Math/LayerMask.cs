// Stand-in for the engine's LayerMask (UnityEngine): a bit mask of layers, only what the game's scripts call.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        // A plain field so that data files can give the mask as one number.
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };
    }
}
