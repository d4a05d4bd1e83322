// Stand-in for the engine's navigation (UnityEngine.AI): no nav mesh, so a path is the straight line to the destination and the agent walks it at its speed each frame.
namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float angularSpeed = 120f;
        public float stoppingDistance;
        public float radius = 0.5f;
        public bool isStopped;
        public bool updatePosition = true;
        public bool updateRotation = true;
        public bool pathPending => false;

        // Where the agent is on its path; it follows the transform while updatePosition is on.
        Vector3 position;
        Vector3 target;

        public bool hasPath { get; private set; }
        public Vector3 velocity { get; private set; }

        // Placed where its object stands when enabled, as the engine's agent is.
        void OnEnable() => position = transform.position;

        public Vector3 nextPosition { get => position; set => position = value; }

        public Vector3 destination
        {
            get => hasPath ? target : position;
            set { target = value; hasPath = true; }
        }

        public NavMeshPath path => new NavMeshPath { corners = hasPath ? new[] { position, target } : new Vector3[0] };
        public Vector3 steeringTarget => hasPath ? target : position;
        public float remainingDistance => hasPath ? Vector3.Distance(position, target) : 0f;

        public bool Warp(Vector3 newPosition)
        {
            position = newPosition;
            transform.position = newPosition;
            hasPath = false;
            velocity = Vector3.zero;
            return true;
        }

        void Update()
        {
            if (updatePosition) position = transform.position;
            velocity = Vector3.zero;
            if (!hasPath || isStopped || Time.deltaTime <= 0f) return;

            Vector3 from = position;
            float dist = Vector3.Distance(from, target);
            if (dist <= stoppingDistance) return;
            Vector3 next = Vector3.MoveTowards(from, target, System.Math.Min(speed * Time.deltaTime, dist - stoppingDistance));
            velocity = (next - from) / Time.deltaTime;
            position = next;

            if (updatePosition) transform.position = next;
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            if (updateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * Time.deltaTime);
        }
    }
}
