// Stand-in for the engine's animation components (UnityEngine): Animator keeps its parameters and layer weights, moves each layer between the states of its controller asset each frame, plays a state's keyed local position of a transform and sends the animation messages; nothing else is animated.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum HumanBodyBones { Hips, LeftFoot, RightFoot, Head, LeftToes, RightToes }

    public struct AnimatorStateInfo
    {
        public int fullPathHash;
    }

    public class Animation : Behaviour
    {
    }

    // The controller asset as plain data. Per layer (by index) its states, the first the default one. A state
    // leaves by the first of its transitions whose conditions all hold; one with hasExitTime waits until the
    // state has played for length seconds. A state with keys moves the transform at path (under the animator's
    // object, "" the object itself) through their local positions, by time in seconds since the state began,
    // and holds the last one.
    public class RuntimeAnimatorController : Object
    {
        public List<Layer> layers = new List<Layer>();

        public class Layer
        {
            public string name;
            public List<State> states = new List<State>();
        }

        public class State
        {
            public string name;
            public float length;
            public string path;
            public List<Key> keys = new List<Key>();
            public List<Transition> transitions = new List<Transition>();
        }

        public class Transition
        {
            public string destination;
            public bool hasExitTime;
            public List<Condition> conditions = new List<Condition>();
        }

        public class Key
        {
            public float time;
            public Vector3 localPosition;
        }

        public enum ConditionMode { If, IfNot, Greater, Less, Equals, NotEqual }

        public class Condition
        {
            public string parameter;
            public ConditionMode mode;
            public float threshold;
        }
    }

    public class Animator : Behaviour
    {
        public bool applyRootMotion;
        public RuntimeAnimatorController runtimeAnimatorController;

        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly HashSet<string> triggers = new HashSet<string>();
        readonly Dictionary<int, RuntimeAnimatorController.State> states = new Dictionary<int, RuntimeAnimatorController.State>();
        readonly Dictionary<int, float> times = new Dictionary<int, float>();

        // Root motion velocity: no clip moves the character here.
        public Vector3 velocity => Vector3.zero;

        public Vector3 lookAtPosition { get; private set; }
        public float lookAtWeight { get; private set; }

        // FNV-1a over the UTF-8 bytes: the same name always gives the same id.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                hash ^= b;
                hash *= 16777619;
            }
            return unchecked((int)hash);
        }

        public void SetBool(string name, bool value) => bools[name] = value;
        public bool GetBool(string name) => bools.TryGetValue(name, out bool v) && v;
        public void SetTrigger(string name)
        {
            bools[name] = true;
            triggers.Add(name);
        }
        public void SetFloat(string name, float value) => floats[name] = value;
        // Damped: moves toward the value, closing the gap with time constant dampTime.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            floats[name] = dampTime <= 0f ? value : current + (value - current) * (1f - (float)System.Math.Exp(-deltaTime / dampTime));
        }
        public float GetFloat(string name) => floats.TryGetValue(name, out float v) ? v : 0f;
        public void SetInteger(string name, int value) => ints[name] = value;
        public int GetInteger(string name) => ints.TryGetValue(name, out int v) ? v : 0;

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out float w) ? w : (layerIndex == 0 ? 1f : 0f);

        // The full path ("Layer.State") of the layer's current state, hashed.
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            RuntimeAnimatorController.State state = Current(layerIndex);
            return state == null ? default : new AnimatorStateInfo { fullPathHash = StringToHash(runtimeAnimatorController.layers[layerIndex].name + "." + state.name) };
        }

        RuntimeAnimatorController.Layer Layer(int index) =>
            runtimeAnimatorController != null && index < runtimeAnimatorController.layers.Count ? runtimeAnimatorController.layers[index] : null;

        RuntimeAnimatorController.State Current(int layerIndex)
        {
            if (!states.TryGetValue(layerIndex, out RuntimeAnimatorController.State state))
            {
                RuntimeAnimatorController.Layer layer = Layer(layerIndex);
                if (layer == null || layer.states.Count == 0) return null;
                state = states[layerIndex] = layer.states[0];
                times[layerIndex] = 0f;
            }
            return state;
        }

        bool Holds(RuntimeAnimatorController.Condition c)
        {
            float value = ints.TryGetValue(c.parameter, out int i) ? i : GetFloat(c.parameter);
            switch (c.mode)
            {
                case RuntimeAnimatorController.ConditionMode.If: return GetBool(c.parameter);
                case RuntimeAnimatorController.ConditionMode.IfNot: return !GetBool(c.parameter);
                case RuntimeAnimatorController.ConditionMode.Greater: return value > c.threshold;
                case RuntimeAnimatorController.ConditionMode.Less: return value < c.threshold;
                case RuntimeAnimatorController.ConditionMode.Equals: return value == c.threshold;
                default: return value != c.threshold;
            }
        }

        // One step of each layer: the current state plays on, then the first transition that holds is taken and
        // the triggers its conditions read are used up.
        void Evaluate()
        {
            if (runtimeAnimatorController == null) return;
            for (int layer = 0; layer < runtimeAnimatorController.layers.Count; layer++)
            {
                RuntimeAnimatorController.State state = Current(layer);
                if (state == null) continue;
                times[layer] += Time.deltaTime;
                foreach (RuntimeAnimatorController.Transition t in state.transitions)
                {
                    if (t.hasExitTime && times[layer] < state.length || !t.conditions.TrueForAll(Holds)) continue;
                    foreach (RuntimeAnimatorController.Condition c in t.conditions)
                        if (triggers.Remove(c.parameter)) bools[c.parameter] = false;
                    states[layer] = Layer(layer).states.Find(s => s.name == t.destination);
                    times[layer] = 0f;
                    break;
                }
                Play(states[layer], times[layer]);
            }
        }

        // The state's keyed local position at time, straight between the keys on either side.
        void Play(RuntimeAnimatorController.State state, float time)
        {
            if (state == null || state.keys.Count == 0) return;
            Transform target = string.IsNullOrEmpty(state.path) ? transform : transform.Find(state.path);
            if (target == null) return;
            int next = state.keys.FindIndex(k => k.time > time);
            if (next <= 0)
            {
                target.localPosition = state.keys[next < 0 ? state.keys.Count - 1 : 0].localPosition;
                return;
            }
            RuntimeAnimatorController.Key from = state.keys[next - 1], to = state.keys[next];
            target.localPosition = Vector3.Lerp(from.localPosition, to.localPosition, (time - from.time) / (to.time - from.time));
        }

        // The bone is the child transform named after it (e.g. "Hips" or "mixamorig:Hips").
        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            string bone = humanBoneId.ToString();
            Transform suffixMatch = null;
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == bone) return t;
                if (suffixMatch == null && t.name.EndsWith(bone)) suffixMatch = t;
            }
            return suffixMatch;
        }

        public void SetLookAtPosition(Vector3 position) => lookAtPosition = position;
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) => lookAtWeight = weight;

        // After every Update, as the engine's animation pass: scripts on the object may move it themselves and set IK.
        void LateUpdate()
        {
            Evaluate();
            SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
            SendMessage("OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }
    }
}
