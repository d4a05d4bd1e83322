// Stand-in for the engine's audio components (UnityEngine, UnityEngine.Audio): they keep what is set and play nothing; a source counts as playing for its clip's length.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        // A blank placeholder sound: only its length (seconds) matters here.
        public float length { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spread;

        bool playing;
        float playStart;
        float oneShotEnd = float.NegativeInfinity;

        float Duration(AudioClip c) => pitch == 0f ? float.PositiveInfinity : c.length / Math.Abs(pitch);

        public bool isPlaying
        {
            get
            {
                if (playing && !loop && Time.unscaledTime - playStart >= Duration(clip)) playing = false;
                return playing || Time.unscaledTime < oneShotEnd;
            }
        }

        public void Play()
        {
            if (clip == null) return;
            playing = true;
            playStart = Time.unscaledTime;
        }

        public void Stop()
        {
            playing = false;
            oneShotEnd = float.NegativeInfinity;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null) return;
            oneShotEnd = Math.Max(oneShotEnd, Time.unscaledTime + Duration(oneShot));
        }
    }

    public class AudioReverbZone : Behaviour
    {
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        // The last transition asked for, for tests to read.
        public AudioMixerSnapshot[] transitionSnapshots;
        public float[] transitionWeights;
        public float transitionTime;

        /// <summary>
        /// Accepts any name and always gives true here, unlike Unity, which gives false when the
        /// name is not an exposed parameter.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        /// <summary>
        /// Gives false for any name not set yet, where Unity reads the current value of any exposed
        /// parameter.
        /// </summary>
        public bool GetFloat(string name, out float value) => parameters.TryGetValue(name, out value);

        /// <summary>
        /// Only records the request; Unity blends the mixer toward the weighted snapshots over
        /// timeToReach seconds.
        /// </summary>
        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            transitionSnapshots = snapshots;
            transitionWeights = weights;
            transitionTime = timeToReach;
        }
    }

    public class AudioMixerSnapshot : Object
    {
    }
}
