// Stand-in for the post-processing package's layer, volume and profile (UnityEngine.Rendering.PostProcessing): they keep their settings.
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
    }

    public class PostProcessVolume : MonoBehaviour
    {
        /// <summary>
        /// Reading this gives back the assigned profile itself, while the package's profile
        /// property returns a copy made from sharedProfile.
        /// </summary>
        public PostProcessProfile profile;
    }

    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing
        {
            None,
            FastApproximateAntialiasing,
            SubpixelMorphologicalAntialiasing,
            TemporalAntialiasing
        }

        public Antialiasing antialiasingMode = Antialiasing.None;
    }
}
