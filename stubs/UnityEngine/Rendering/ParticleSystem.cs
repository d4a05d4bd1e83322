// Stand-in for the engine's ParticleSystem (UnityEngine): keeps play state and module settings, emits nothing.
namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local, World, Custom }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// A new system starts stopped here because there is no playOnAwake; with Unity's default
        /// settings a new system starts playing as soon as it wakes.
        /// </summary>
        bool playing;
        bool paused;
        float startedAt;
        float elapsedBefore;

        float duration = 5f;
        bool loop = true;
        float startSpeedMultiplier = 5f;
        ParticleSystemSimulationSpace simulationSpace;
        Transform customSimulationSpace;
        bool emissionEnabled = true;
        float rateOverTimeMultiplier = 10f;

        // Time the system has played since Play, paused time left out.
        float Elapsed => elapsedBefore + (paused ? 0f : Time.time - startedAt);

        // A looping system plays until stopped; a non-looping one stops once its duration has passed.
        public bool isPlaying => playing && !paused && (loop || Elapsed < duration);
        bool isPaused => playing && paused;
        public bool isStopped => !isPlaying && !isPaused;
        public bool isEmitting => isPlaying && emissionEnabled;

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);

        public void Play() => Play(true);

        public void Play(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (ps.isPaused)
                {
                    ps.paused = false;
                    ps.startedAt = Time.time;
                }
                else if (!ps.isPlaying)
                {
                    ps.playing = true;
                    ps.elapsedBefore = 0f;
                    ps.startedAt = Time.time;
                }
            }
        }

        public void Stop() => Stop(true);

        public void Stop(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                ps.playing = false;
                ps.paused = false;
            }
        }

        public void Pause() => Pause(true);

        public void Pause(bool withChildren)
        {
            foreach (ParticleSystem ps in Targets(withChildren))
            {
                if (!ps.isPlaying) continue;
                ps.elapsedBefore = ps.Elapsed;
                ps.paused = true;
            }
        }

        ParticleSystem[] Targets(bool withChildren) =>
            withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        // The modules are views on their system: setting a property on a copy writes to the system.
        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }

            public float duration { get => ps.duration; set => ps.duration = value; }
            public bool loop { get => ps.loop; set => ps.loop = value; }
            public float startSpeedMultiplier { get => ps.startSpeedMultiplier; set => ps.startSpeedMultiplier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => ps.simulationSpace; set => ps.simulationSpace = value; }
            public Transform customSimulationSpace { get => ps.customSimulationSpace; set => ps.customSimulationSpace = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }

            public bool enabled { get => ps.emissionEnabled; set => ps.emissionEnabled = value; }
            public float rateOverTimeMultiplier { get => ps.rateOverTimeMultiplier; set => ps.rateOverTimeMultiplier = value; }
        }
    }
}
