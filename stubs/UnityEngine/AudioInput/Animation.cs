// Stand-in for the engine's animation components (UnityEngine): Animator keeps its parameters, layer weights and states and sends the animation messages each frame; nothing is animated.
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

    public class Animator : Behaviour
    {
        public bool applyRootMotion;

        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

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
        public void SetTrigger(string name) => bools[name] = true;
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

        // Enters a state by its full path ("Layer.State") on a layer.
        public void Play(string stateName, int layer = 0) => states[layer] = new AnimatorStateInfo { fullPathHash = StringToHash(stateName) };

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) =>
            states.TryGetValue(layerIndex, out AnimatorStateInfo info) ? info : default;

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
            SendMessage("OnAnimatorMove", SendMessageOptions.DontRequireReceiver);
            SendMessage("OnAnimatorIK", 0, SendMessageOptions.DontRequireReceiver);
        }
    }
}
