// Stand-in for UnityEngine.AI (navigation): the whole world is walkable; agents walk straight to their destination.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

    public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public sealed class NavMeshPath
    {
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

        /// <summary>
        /// Both points are ignored and no corners are kept; only the status changes, while Unity's
        /// path holds the corner points of the route it found.
        /// </summary>
        internal void Set(Vector3 from, Vector3 to)
        {
            status = NavMeshPathStatus.PathComplete;
        }

        public void ClearCorners()
        {
            status = NavMeshPathStatus.PathInvalid;
        }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        // Every point is on the mesh: the hit is the point itself.
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            // areaMask is ignored and any non-negative maxDistance succeeds, whereas Unity fails
            // when no mesh lies within maxDistance of the point.
            bool ok = maxDistance >= 0f;
            hit = new NavMeshHit { position = ok ? sourcePosition : Vector3.zero };
            return ok;
        }

        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
            => SamplePosition(sourcePosition, out hit, maxDistance, filter.areaMask);

        // A straight path from source to target.
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.Set(sourcePosition, targetPosition);
            return true;
        }

        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, NavMeshQueryFilter filter, NavMeshPath path)
            => CalculatePath(sourcePosition, targetPosition, filter.areaMask, path);
    }

    public class NavMeshAgent : Behaviour
    {
        [SerializeField] private int m_AgentTypeID;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private bool m_AutoBraking = true;
        [SerializeField] private bool m_AutoRepath = true;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_AreaMask = NavMesh.AllAreas;

        private bool _hasPath;
        private Vector3 _destination;
        private bool _isStopped;
        private Vector3 _nextPosition;
        private bool _nextPositionSet;
        private NavMeshPath _path = new NavMeshPath();

        public int agentTypeID { get => m_AgentTypeID; set => m_AgentTypeID = value; }
        public float baseOffset { get => m_BaseOffset; set => m_BaseOffset = value; }
        public float speed { get => m_Speed; set => m_Speed = value; }
        public float stoppingDistance { get => m_StoppingDistance; set => m_StoppingDistance = value; }
        public bool autoBraking { get => m_AutoBraking; set => m_AutoBraking = value; }
        public bool autoRepath { get => m_AutoRepath; set => m_AutoRepath = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        public int areaMask { get => m_AreaMask; set => m_AreaMask = value; }

        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool updateUpAxis { get; set; } = true;

        public bool isOnNavMesh => isActiveAndEnabled;
        /// <summary>
        /// Always false, since paths here are made at once; Unity may still be computing a path for
        /// some frames after SetDestination.
        /// </summary>
        public bool pathPending => false;
        public bool hasPath => _hasPath;
        public NavMeshPathStatus pathStatus => _hasPath ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathInvalid;

        public bool isStopped
        {
            get => _isStopped;
            set { _isStopped = value; }
        }

        // The agent's simulated position: the transform's when it drives it, else the last value given.
        public Vector3 nextPosition
        {
            get => Position;
            set { _nextPosition = value; _nextPositionSet = true; if (updatePosition) transform.position = value; }
        }

        private Vector3 Position => updatePosition || !_nextPositionSet ? transform.position : _nextPosition;

        // Distance left along the (straight) path, measured on the ground plane.
        public float remainingDistance => _hasPath ? Flat(_destination - Position).magnitude : 0f;

        public Vector3 desiredVelocity
        {
            get
            {
                if (!_hasPath || _isStopped || !isActiveAndEnabled) return Vector3.zero;
                Vector3 to = Flat(_destination - Position);
                float d = to.magnitude;
                if (d <= m_StoppingDistance || d < 1e-5f) return Vector3.zero;
                return to / d * m_Speed;
            }
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh) return false;
            _destination = target;
            _hasPath = true;
            _path.Set(Position, target);
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            _path.ClearCorners();
        }

        // Once a frame: walk the transform straight towards the destination at speed.
        internal void Tick(float dt)
        {
            if (!isActiveAndEnabled) return;
            // With updatePosition off, the simulated position never advances here, unlike Unity,
            // which keeps moving nextPosition and leaves the transform for the caller to sync.
            if (!updatePosition)
            {
                return;
            }
            Vector3 move = Vector3.zero;
            if (_hasPath && !_isStopped)
            {
                Vector3 to = _destination - transform.position;
                float flat = Flat(to).magnitude;
                if (flat > m_StoppingDistance && flat > 1e-5f)
                {
                    // Full speed is reached at once and the facing snaps to the motion, with no
                    // acceleration, turning rate or braking, unlike Unity's agent.
                    float step = Math.Min(m_Speed * dt, flat - m_StoppingDistance);
                    move = to * (step / flat); // height follows along the straight line
                    transform.position += move;
                    if (updateRotation)
                        transform.rotation = Quaternion.LookRotation(Flat(move), Vector3.up);
                }
            }
        }

        [ModuleInitializer]
        internal static void Init() => Engine.PreLateUpdate += TickAll;

        private static void TickAll()
        {
            float dt = Time.deltaTime;
            foreach (NavMeshAgent agent in Object.FindObjectsByType<NavMeshAgent>(FindObjectsSortMode.None))
                if (agent != null) agent.Tick(dt);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        [SerializeField] private NavMeshObstacleShape m_Shape = NavMeshObstacleShape.Box;
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Extents = new Vector3(0.5f, 0.5f, 0.5f);
        [SerializeField] private bool m_Carve;
        [SerializeField] private bool m_CarveOnlyStationary = true;

        public NavMeshObstacleShape shape { get => m_Shape; set => m_Shape = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Extents * 2f; set => m_Extents = value * 0.5f; }
        public bool carving { get => m_Carve; set => m_Carve = value; }
        public bool carveOnlyStationary { get => m_CarveOnlyStationary; set => m_CarveOnlyStationary = value; }
    }
}
