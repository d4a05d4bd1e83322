// Stand-in for RootMotion's Final IK (BipedIK, GrounderBipedIK, RagdollUtility): components that keep what is set on them.
using UnityEngine;

namespace RootMotion.FinalIK
{
    public class IKSolverTarget
    {
        public Vector3 IKPosition;
        public float IKPositionWeight;
    }

    public class BipedIK : MonoBehaviour
    {
        public class Solvers
        {
            public IKSolverTarget aim = new IKSolverTarget();
            public IKSolverTarget lookAt = new IKSolverTarget();
        }

        // Serialized with the component, so a copied character keeps its bones (pointing at the copy's).
        [System.Serializable]
        public class References
        {
            public Transform[] spine = new Transform[0];
        }

        public Solvers solvers = new Solvers();
        public References references = new References();
    }

    public class GrounderBipedIK : MonoBehaviour { }

    public class RagdollUtility : MonoBehaviour
    {
        public bool isRagdoll { get; private set; }
        private bool isLocked;

        public void Start() { }

        public void EnableRagdoll()
        {
            if (!isLocked) isRagdoll = true;
        }

        public void DisableRagdoll()
        {
            if (!isLocked) isRagdoll = false;
        }

        // Fixes the ragdoll in its current state for good.
        public void Lock() => isLocked = true;
    }
}
