// Stand-in for UnityEngine (physics module): colliders as world boxes, queries, trigger messages, simple rigidbodies and the character controller.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        private Collider m_Collider;

        internal RaycastHit(Collider collider, float distance, Vector3 point, Vector3 normal)
        {
            m_Collider = collider;
            this.distance = distance;
            this.point = point;
            this.normal = normal;
        }

        public Collider collider => m_Collider;
        public float distance { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody body = m_Collider.attachedRigidbody;
                return body != null ? body.transform : m_Collider.transform;
            }
        }
    }

    // What OnCollisionEnter receives: the other collider and the relative velocity at the impact.
    public class Collision
    {
        internal Collision(Collider collider, Vector3 relativeVelocity)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
        }

        public Collider collider { get; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Vector3 relativeVelocity { get; }
    }

    // A collider is a box in its transform's space; queries and contacts use its world axis-aligned bounds.
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private bool m_IsTrigger;
        [SerializeField] private LayerMask m_IncludeLayers;
        [SerializeField] private LayerMask m_ExcludeLayers;
        [SerializeField] private int m_LayerOverridePriority;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public LayerMask includeLayers { get => m_IncludeLayers; set => m_IncludeLayers = value; }
        public LayerMask excludeLayers { get => m_ExcludeLayers; set => m_ExcludeLayers = value; }
        public int layerOverridePriority { get => m_LayerOverridePriority; set => m_LayerOverridePriority = value; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        public Bounds bounds => ComputeWorldBounds();

        // The shape's box in the transform's local space.
        internal virtual Vector3 LocalBoxCenter => Vector3.zero;
        internal virtual Vector3 LocalBoxSize => Vector3.zero;

        internal virtual Bounds ComputeWorldBounds()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 c = m.MultiplyPoint3x4(LocalBoxCenter);
            Vector3 h = LocalBoxSize * 0.5f;
            // Extent of a transformed box along each world axis: sum of the absolute projected half axes.
            Vector3 ax = m.MultiplyVector(new Vector3(h.x, 0f, 0f));
            Vector3 ay = m.MultiplyVector(new Vector3(0f, h.y, 0f));
            Vector3 az = m.MultiplyVector(new Vector3(0f, 0f, h.z));
            var e = new Vector3(
                Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x),
                Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(c, e * 2f);
        }

        // Enabled, on an active object in a scene, and not switched off through its rigidbody.
        internal bool IsLive
        {
            get
            {
                if (this == null || !m_Enabled || !gameObject.activeInHierarchy) return false;
                Rigidbody body = attachedRigidbody;
                return body == null || body.detectCollisions;
            }
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }

        internal override Vector3 LocalBoxCenter => m_Center;
        internal override Vector3 LocalBoxSize => new Vector3(Math.Abs(m_Size.x), Math.Abs(m_Size.y), Math.Abs(m_Size.z));
    }

    public class SphereCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;

        internal override Vector3 LocalBoxCenter => m_Center;
        internal override Vector3 LocalBoxSize => Vector3.one * (2f * m_Radius);

        internal override Bounds ComputeWorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private int m_Direction = 1;

        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }

        internal override Vector3 LocalBoxCenter => m_Center;
        internal override Vector3 LocalBoxSize
        {
            get
            {
                float d = 2f * m_Radius;
                var size = new Vector3(d, d, d);
                size[Mathf.Clamp(m_Direction, 0, 2)] = Math.Max(m_Height, d);
                return size;
            }
        }
    }

    public class Rigidbody : Component
    {
        [SerializeField] private float m_Mass = 1f;
        [SerializeField] private float m_LinearDamping;
        [SerializeField] private float m_AngularDamping = 0.05f;
        [SerializeField] private bool m_UseGravity = true;
        [SerializeField] private bool m_IsKinematic;
        /// <summary>
        /// Step never reads interpolation or collisionDetectionMode, so these settings change
        /// nothing here, unlike Unity.
        /// </summary>
        [SerializeField] private RigidbodyInterpolation m_Interpolate;
        [SerializeField] private RigidbodyConstraints m_Constraints;
        [SerializeField] private CollisionDetectionMode m_CollisionDetection;
        [SerializeField] private bool m_DetectCollisions = true;

        private Vector3 _linearVelocity;
        private Vector3 _angularVelocity;
        private Vector3 _accelerationSum; // pending Force/Acceleration, as acceleration
        private Vector3 _angularAccelerationSum;
        /// <summary>
        /// Only Sleep sets this. Bodies here never fall asleep on their own at low speed, as
        /// Unity's do. A sleeping body wakes only through WakeUp, AddForce, AddTorque or a velocity
        /// setter, not when something hits it.
        /// </summary>
        private bool _sleeping;

        public float mass { get => m_Mass; set => m_Mass = Math.Max(1e-7f, value); }
        public float linearDamping { get => m_LinearDamping; set => m_LinearDamping = value; }
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyInterpolation interpolation { get => m_Interpolate; set => m_Interpolate = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public bool detectCollisions { get => m_DetectCollisions; set => m_DetectCollisions = value; }

        public Vector3 linearVelocity { get => _linearVelocity; set { _linearVelocity = value; _sleeping = false; } }
        public Vector3 angularVelocity { get => _angularVelocity; set { _angularVelocity = value; _sleeping = false; } }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        // The centre of the body's own colliders, else its origin.
        public Vector3 worldCenterOfMass
        {
            get
            {
                // Unity places the centre of mass from each collider's volume. This is just the
                // middle of the box around all the body's colliders, so the two differ when
                // colliders are uneven in size.
                bool any = false;
                Bounds b = default;
                foreach (Collider c in GetComponentsInChildren<Collider>())
                {
                    if (c.isTrigger || c.attachedRigidbody != this) continue;
                    if (!any) { b = c.bounds; any = true; } else b.Encapsulate(c.bounds);
                }
                return any ? b.center : transform.position;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // Impulse and VelocityChange change the stored velocity even on a kinematic body,
            // which then moves with it once it is made non-kinematic. Unity ignores forces on
            // kinematic bodies. Force and Acceleration are dropped at the next Step either way.
            switch (mode)
            {
                case ForceMode.Force: _accelerationSum += force / m_Mass; break;
                case ForceMode.Acceleration: _accelerationSum += force; break;
                case ForceMode.Impulse: _linearVelocity += force / m_Mass; break;
                case ForceMode.VelocityChange: _linearVelocity += force; break;
            }
            _sleeping = false;
        }

        // Unit inertia per unit mass: torques act like forces on a unit sphere.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: _angularAccelerationSum += torque / m_Mass; break;
                case ForceMode.Acceleration: _angularAccelerationSum += torque; break;
                case ForceMode.Impulse: _angularVelocity += torque / m_Mass; break;
                case ForceMode.VelocityChange: _angularVelocity += torque; break;
            }
            _sleeping = false;
        }

        public void WakeUp() => _sleeping = false;
        public void Sleep() { _sleeping = true; _linearVelocity = Vector3.zero; _angularVelocity = Vector3.zero; }

        // One fixed step: gravity and forces into velocity, velocity into pose, stopped by other colliders.
        internal void Step(float dt, List<Collider> world)
        {
            Vector3 acc = _accelerationSum, angAcc = _angularAccelerationSum;
            _accelerationSum = Vector3.zero;
            _angularAccelerationSum = Vector3.zero;
            if (m_IsKinematic || _sleeping || dt <= 0f) return;

            Vector3 v = _linearVelocity + acc * dt;
            if (m_UseGravity) v += Physics.gravity * dt;
            v *= 1f / (1f + m_LinearDamping * dt);
            Vector3 w = (_angularVelocity + angAcc * dt) * (1f / (1f + m_AngularDamping * dt));
            if ((m_Constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((m_Constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((m_Constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((m_Constraints & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((m_Constraints & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((m_Constraints & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;

            if (w.sqrMagnitude > 1e-12f)
                transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * transform.rotation;

            var own = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (!c.isTrigger && c.IsLive && c.attachedRigidbody == this) own.Add(c);

            Vector3 motion = v * dt, impact = v;
            CollisionFlags flags = CollisionFlags.None;
            // Contact here only stops or slows linear motion. It gives no bounce, no push on the
            // other body and no spin, all of which Unity's solver produces. Another rigidbody acts
            // as a fixed wall for the body being stepped.
            if (own.Count > 0 && m_DetectCollisions)
            {
                Bounds box = own[0].bounds;
                for (int i = 1; i < own.Count; i++) box.Encapsulate(own[i].bounds);
                flags = Physics.SweepBox(box, ref motion, own, world, c => c.attachedRigidbody != this);
                if ((flags & (CollisionFlags.Below | CollisionFlags.Above)) != 0) v.y = 0f;
                if ((flags & CollisionFlags.Sides) != 0)
                {
                    if (Math.Abs(motion.x) < Math.Abs(v.x * dt) - 1e-6f) v.x = 0f;
                    if (Math.Abs(motion.z) < Math.Abs(v.z * dt) - 1e-6f) v.z = 0f;
                }
                if ((flags & CollisionFlags.Below) != 0)
                {
                    // Resting contact: friction slows sliding and spinning.
                    var horizontal = new Vector3(v.x, 0f, v.z);
                    float speed = horizontal.magnitude;
                    float slowed = Math.Max(0f, speed - 0.6f * Math.Abs(Physics.gravity.y) * dt);
                    if (speed > 0f) { v.x *= slowed / speed; v.z *= slowed / speed; }
                    w *= Math.Max(0f, 1f - 5f * dt);
                }
            }
            transform.position += motion;
            _linearVelocity = v;
            _angularVelocity = w;
            UpdateContacts(own, world, flags != CollisionFlags.None, impact);
        }

        private readonly HashSet<Collider> _contacts = new HashSet<Collider>();

        // The colliders that stopped this step's motion and touch the body now; each new one gets OnCollisionEnter on both sides.
        private void UpdateContacts(List<Collider> own, List<Collider> world, bool blocked, Vector3 velocity)
        {
            // Only OnCollisionEnter is ever sent. Unity also sends OnCollisionStay while contact
            // lasts and OnCollisionExit when it ends, and no code here sends either.
            var touching = new HashSet<Collider>();
            if (blocked)
            {
                Bounds box = own[0].bounds;
                for (int i = 1; i < own.Count; i++) box.Encapsulate(own[i].bounds);
                box.Expand(0.002f);
                foreach (Collider o in world)
                    if (!o.isTrigger && !own.Contains(o) && o.attachedRigidbody != this && Physics.Overlaps(box, o.bounds) && Physics.CanCollide(own[0], o))
                        touching.Add(o);
            }
            foreach (Collider o in touching)
                if (!_contacts.Contains(o))
                    Physics.SendCollision(own[0], o, velocity - (o.attachedRigidbody != null ? o.attachedRigidbody.linearVelocity : Vector3.zero));
            _contacts.Clear();
            _contacts.UnionWith(touching);
        }
    }

    public class CharacterController : Collider
    {
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private Vector3 m_Center = Vector3.zero;
        [SerializeField] private float m_StepOffset = 0.3f;

        private bool _isGrounded;
        private Vector3 _velocity;

        public float height { get => m_Height; set => m_Height = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public Vector3 center { get => m_Center; set => m_Center = value; }

        public bool isGrounded => _isGrounded;
        public Vector3 velocity => _velocity;

        // An upright capsule whatever the rotation; scaled like Unity's (radius by the larger horizontal scale).
        internal override Bounds ComputeWorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float h = Math.Max(m_Height * Math.Abs(s.y), 2f * r);
            return new Bounds(transform.TransformPoint(m_Center), new Vector3(2f * r, h, 2f * r));
        }

        // Moves by motion, stopping at other non-trigger colliders: vertical first (ground/ceiling), then sideways.
        public CollisionFlags Move(Vector3 motion)
        {
            // Unity's Move has a slope limit, slides along slanted surfaces and sends
            // OnControllerColliderHit. This one clamps each world axis against boxes and sends no
            // message.
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var self = new List<Collider> { this };
            Transform root = transform;
            CollisionFlags flags = Physics.SweepBox(bounds, ref motion, self, Physics.LiveColliders(),
                c => !c.transform.IsChildOf(root), m_StepOffset);
            transform.position += motion;
            _isGrounded = (flags & CollisionFlags.Below) != 0;
            float dt = Time.deltaTime;
            _velocity = dt > 0f ? motion / dt : Vector3.zero;
            return flags;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);
        public static Vector3 gravity { get; set; } = DefaultGravity;
        public static bool queriesHitTriggers { get; set; } = true;

        // Transforms are read live, so there is nothing to sync.
        public static void SyncTransforms() { }

        // ---- ignored pairs ----
        private sealed class RefComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) a, (Collider, Collider) b) => ReferenceEquals(a.Item1, b.Item1) && ReferenceEquals(a.Item2, b.Item2);
            public int GetHashCode((Collider, Collider) p) => HashCode.Combine(RuntimeHelpers.GetHashCode(p.Item1), RuntimeHelpers.GetHashCode(p.Item2));
        }

        private static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>(new RefComparer());

        private static (Collider, Collider) Key(Collider a, Collider b)
            => RuntimeHelpers.GetHashCode(a) <= RuntimeHelpers.GetHashCode(b) ? (a, b) : (b, a);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (collider1 is null || collider2 is null) return;
            if (ignore) s_ignored.Add(Key(collider1, collider2));
            else s_ignored.Remove(Key(collider1, collider2));
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
            => !(collider1 is null) && !(collider2 is null) && s_ignored.Contains(Key(collider1, collider2));

        // Pair filter: ignored pairs, then the per-collider layer overrides (higher priority decides first).
        internal static bool CanCollide(Collider a, Collider b)
        {
            // Unity also checks the layer collision matrix. Here there is none, so any two layers
            // collide unless the pair is ignored or a collider's include or exclude mask decides
            // it.
            if (ReferenceEquals(a, b) || GetIgnoreCollision(a, b)) return false;
            Collider first = a.layerOverridePriority >= b.layerOverridePriority ? a : b;
            Collider second = ReferenceEquals(first, a) ? b : a;
            int? r = Override(first, second) ?? Override(second, first);
            return r != 0;
        }

        private static int? Override(Collider self, Collider other)
        {
            int bit = 1 << other.gameObject.layer;
            if ((self.includeLayers.value & bit) != 0) return 1;
            if ((self.excludeLayers.value & bit) != 0) return 0;
            return null;
        }

        // ---- world ----
        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c.IsLive) list.Add(c);
            return list;
        }

        private static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (!c.isTrigger) return true;
            return q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
        }

        private const float Touch = 1e-5f;

        // Strict overlap: boxes that only touch do not overlap.
        internal static bool Overlaps(Bounds a, Bounds b)
        {
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x - Touch && amax.x > bmin.x + Touch
                && amin.y < bmax.y - Touch && amax.y > bmin.y + Touch
                && amin.z < bmax.z - Touch && amax.z > bmin.z + Touch;
        }

        // Moves a box by motion, axis by axis (y, then x, then z), against the non-trigger colliders it is not already inside.
        // Sideways, an obstacle whose top is at most stepOffset above the box's bottom is climbed when there is room.
        internal static CollisionFlags SweepBox(Bounds box, ref Vector3 motion, List<Collider> self, List<Collider> world, Func<Collider, bool> extraFilter, float stepOffset = 0f)
        {
            var candidates = new List<Bounds>();
            foreach (Collider o in world)
            {
                if (o.isTrigger || self.Contains(o) || !extraFilter(o)) continue;
                bool blocked = true;
                foreach (Collider s in self)
                    if (!CanCollide(s, o)) { blocked = false; break; }
                if (blocked) candidates.Add(o.bounds);
            }

            CollisionFlags flags = CollisionFlags.None;
            Vector3 result = Vector3.zero;

            // Sunk into something with the centre above its top (spawned or dropped into it): stand on it.
            float lift = 0f;
            foreach (Bounds ob in candidates)
                if (Overlaps(box, ob) && box.center.y >= ob.max.y) lift = Math.Max(lift, ob.max.y - box.min.y);
            if (lift > 0f)
            {
                box.center += new Vector3(0f, lift, 0f);
                result.y = lift;
                if (motion.y <= 0f) flags |= CollisionFlags.Below;
            }

            // Colliders it is still inside do not block (it can move out of them).
            var obstacles = new List<Bounds>();
            foreach (Bounds ob in candidates)
                if (!Overlaps(box, ob)) obstacles.Add(ob);
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = motion[axis];
                if (d == 0f) continue;
                float allowed = Clamp(box, axis, d, obstacles, out float rise);
                if (allowed != d && axis != 1 && stepOffset > 0f && rise > 0f && rise <= stepOffset)
                {
                    // Try the same move from on top of the step.
                    Bounds raised = box;
                    raised.center += new Vector3(0f, rise + Touch, 0f);
                    if (Clamp(box, 1, rise + Touch, obstacles, out _) == rise + Touch && Clamp(raised, axis, d, obstacles, out _) == d)
                    {
                        box = raised;
                        result.y += rise + Touch;
                        allowed = d;
                    }
                }
                if (allowed != d)
                    flags |= axis != 1 ? CollisionFlags.Sides : d < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                Vector3 shift = Vector3.zero;
                shift[axis] = allowed;
                box.center += shift;
                result[axis] += allowed;
            }
            motion = result;
            return flags;
        }

        // How far the box can go along one axis before it enters an obstacle; rise = how high the highest blocker's top is above the box's bottom.
        private static float Clamp(Bounds box, int axis, float d, List<Bounds> obstacles, out float rise)
        {
            rise = 0f;
            Bounds swept = box;
            Vector3 shift = Vector3.zero;
            shift[axis] = d;
            Bounds moved = box;
            moved.center += shift;
            swept.Encapsulate(moved); // the whole path, so thin obstacles are not skipped
            foreach (Bounds ob in obstacles)
            {
                if (Overlaps(box, ob) || !Overlaps(swept, ob)) continue;
                float limit = d > 0f ? ob.min[axis] - box.max[axis] : ob.max[axis] - box.min[axis];
                if (d > 0f ? limit < d : limit > d) d = d > 0f ? Math.Max(0f, limit) : Math.Min(0f, limit);
                rise = Math.Max(rise, ob.max.y - box.min.y);
            }
            return d;
        }

        // Ray against a collider's world box; a ray starting inside the box does not hit it (as Unity's).
        internal static bool RayBounds(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // Unity intersects the collider's real shape. Here the ray is tested against its world
            // box, so a ray passing a SphereCollider's box corner hits it, and the normal always
            // points along a world axis.
            Bounds b = c.bounds;
            Vector3 o = ray.origin, d = ray.direction, bmin = b.min, bmax = b.max;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < bmin[i] || o[i] > bmax[i]) return false;
                    continue;
                }
                float t1 = (bmin[i] - o[i]) / d[i], t2 = (bmax[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (axis < 0 || tmin < 0f || tmin > maxDistance) return false;
            Vector3 normal = Vector3.zero;
            normal[axis] = d[axis] > 0f ? -1f : 1f;
            hit = new RaycastHit(c, tmin, ray.GetPoint(tmin), normal);
            return true;
        }

        private static List<RaycastHit> CastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 0.5f) return hits;
            foreach (Collider c in LiveColliders())
                if (Accepts(c, layerMask, q) && RayBounds(c, ray, maxDistance, out RaycastHit h))
                    hits.Add(h);
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        // ---- raycasts ----
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = CastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(ray, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);

        // Fills results nearest first; returns how many were written.
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = CastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // ---- overlaps ----
        private static List<Collider> OverlapWhere(int layerMask, QueryTriggerInteraction q, Func<Bounds, bool> test)
        {
            var found = new List<Collider>();
            foreach (Collider c in LiveColliders())
                if (Accepts(c, layerMask, q) && test(c.bounds)) found.Add(c);
            return found;
        }

        /// <summary>
        /// The query sphere is exact, but each collider counts as its world box. So a sphere near
        /// the corner of a SphereCollider's box is found here where Unity would not report it.
        /// </summary>
        private static bool SphereTouches(Bounds b, Vector3 center, float radius) => b.SqrDistance(center) <= radius * radius;

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapWhere(layerMask, queryTriggerInteraction, b => SphereTouches(b, position, radius)), results);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapWhere(layerMask, queryTriggerInteraction, b => BoxTouches(b, center, halfExtents, orientation)).ToArray();

        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Fill(OverlapWhere(mask, queryTriggerInteraction, b => BoxTouches(b, center, halfExtents, orientation)), results);

        private static int Fill(List<Collider> found, Collider[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // Oriented query box against an axis-aligned box: separating axis test (3 + 3 + 9 axes).
        private static bool BoxTouches(Bounds b, Vector3 center, Vector3 half, Quaternion rotation)
        {
            Vector3[] qa = { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
            Vector3[] wa = { Vector3.right, Vector3.up, Vector3.forward };
            Vector3 t = center - b.center, e = b.extents;
            var axes = new List<Vector3>(15);
            axes.AddRange(wa);
            axes.AddRange(qa);
            foreach (Vector3 a in wa)
                foreach (Vector3 q in qa)
                {
                    Vector3 c = Vector3.Cross(a, q);
                    if (c.sqrMagnitude > 1e-8f) axes.Add(c);
                }
            foreach (Vector3 axis in axes)
            {
                float ra = Math.Abs(axis.x) * e.x + Math.Abs(axis.y) * e.y + Math.Abs(axis.z) * e.z;
                float rb = Math.Abs(Vector3.Dot(qa[0], axis)) * half.x + Math.Abs(Vector3.Dot(qa[1], axis)) * half.y + Math.Abs(Vector3.Dot(qa[2], axis)) * half.z;
                if (Math.Abs(Vector3.Dot(t, axis)) >= ra + rb) return false; // touching faces do not overlap
            }
            return true;
        }

        // ---- simulation step ----
        [ModuleInitializer]
        internal static void Init()
        {
            Engine.PhysicsUpdate += Step;
            Engine.Resetting += ResetState;
        }

        private static void ResetState()
        {
            gravity = DefaultGravity;
            queriesHitTriggers = true;
            s_ignored.Clear();
            s_triggerPairs.Clear();
        }

        private static void Step()
        {
            List<Collider> world = LiveColliders();
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
                if (body != null && body.gameObject.activeInHierarchy)
                    body.Step(Time.fixedDeltaTime, world);
            UpdateTriggers(world);
            PruneIgnored();
        }

        private static void PruneIgnored()
        {
            if (s_ignored.Count == 0) return;
            s_ignored.RemoveWhere(p => p.Item1 == null || p.Item2 == null);
        }

        // ---- trigger messages ----
        private static readonly HashSet<(Collider, Collider)> s_triggerPairs = new HashSet<(Collider, Collider)>(new RefComparer());

        // A pair needs a rigidbody or character controller on at least one side, as Unity's.
        private static void UpdateTriggers(List<Collider> world)
        {
            var current = new HashSet<(Collider, Collider)>(new RefComparer());
            var order = new List<(Collider, Collider)>();
            int n = world.Count;
            var boxes = new Bounds[n];
            var bodies = new Rigidbody[n];
            var hasBody = new bool[n];
            bool anyTrigger = false;
            for (int i = 0; i < n; i++)
            {
                anyTrigger |= world[i].isTrigger;
                boxes[i] = world[i].bounds;
                bodies[i] = world[i].attachedRigidbody;
                hasBody[i] = bodies[i] != null || world[i] is CharacterController;
            }
            for (int i = 0; anyTrigger && i < n; i++)
            {
                Collider trigger = world[i];
                if (!trigger.isTrigger) continue;
                for (int j = 0; j < n; j++)
                {
                    // A trigger is paired with triggers as well as solid colliders. Touching boxes
                    // count here, since Intersects is inclusive, while SweepBox's Overlaps is
                    // strict.
                    if (i == j || (!hasBody[i] && !hasBody[j])) continue;
                    if (bodies[i] != null && ReferenceEquals(bodies[i], bodies[j])) continue; // parts of one body
                    if (!boxes[i].Intersects(boxes[j]) || !CanCollide(trigger, world[j])) continue;
                    var key = Key(trigger, world[j]);
                    if (current.Add(key)) order.Add(key);
                }
            }

            var exits = new List<(Collider, Collider)>();
            foreach (var pair in s_triggerPairs)
                if (!current.Contains(pair)) exits.Add(pair);
            var previous = new HashSet<(Collider, Collider)>(s_triggerPairs, new RefComparer());
            s_triggerPairs.Clear();
            foreach (var pair in current) s_triggerPairs.Add(pair);

            foreach (var (a, b) in exits)
            {
                // A destroyed or switched-off collider leaves silently.
                if (a.IsLive && b.IsLive) SendPair(a, b, "OnTriggerExit");
            }
            foreach (var pair in order)
                SendPair(pair.Item1, pair.Item2, previous.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
        }

        private static void SendPair(Collider a, Collider b, string message)
        {
            SendTo(a, b, message);
            if (a != null && b != null) SendTo(b, a, message);
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        private static void SendTo(Collider self, Collider other, string message)
        {
            if (self == null) return;
            GameObject target = self.gameObject;
            Invoke(target, message, other);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != target) Invoke(body.gameObject, message, other);
        }

        // OnCollisionEnter to each side's rigidbody object (else its collider's), with the other side in the Collision.
        internal static void SendCollision(Collider a, Collider b, Vector3 relativeVelocity)
        {
            Invoke(a.attachedRigidbody != null ? a.attachedRigidbody.gameObject : a.gameObject, "OnCollisionEnter", new Collision(b, relativeVelocity));
            if (a != null && b != null) Invoke(b.attachedRigidbody != null ? b.attachedRigidbody.gameObject : b.gameObject, "OnCollisionEnter", new Collision(a, -relativeVelocity));
        }

        // Sent to every MonoBehaviour on the object, enabled or not (as Unity's), through the core's message dispatch.
        private static void Invoke(GameObject target, string message, object other)
        {
            if (target == null || !target.activeInHierarchy) return;
            foreach (MonoBehaviour behaviour in target.GetComponents<MonoBehaviour>())
                if (behaviour != null) Messages.Send(behaviour, message, other);
        }
    }
}
