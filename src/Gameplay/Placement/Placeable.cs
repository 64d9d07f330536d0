/*
 * Makes a carryable rigidbody stay where it is put by freezing it, and reports placed or lifted
 * through PlacementChanged. TryPlace moves the body to a given pose and locks it. While this
 * component is enabled, a carry start from the Carryable clears the placed flag again. A config
 * with a preview prefab must be assigned before Awake. The config's check box is drawn as a gizmo
 * in local space.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Placement;
using _Project.Develop.Runtime.Gameplay.Carrying;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Placement
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Carryable))]
    public class Placeable : MonoBehaviour
    {
        [SerializeField] private PlaceableConfig _config;
        [SerializeField] private bool _startPlaced;

        private Carryable _carryable;
        private Rigidbody _body;

        public bool IsPlaced { get; private set; }
        public GameObject PreviewPrefab => _config.PreviewPrefab;
        public Vector3 CheckCenter => _config.CheckCenter;
        public Vector3 CheckSize => _config.CheckSize;
        public event System.Action<bool> PlacementChanged;

        private void Awake()
        {
            _carryable = GetComponent<Carryable>();
            // The body comes from the Carryable, so placing and carrying act on the same
            // rigidbody.
            _body = _carryable.Body;

            if (_config == null || _config.PreviewPrefab == null)
                throw new System.InvalidOperationException("В Placeable не назначены конфиг или префаб предпросмотра.");

            // Objects that start placed are locked here. The true event reaches only handlers
            // already attached at this point.
            if (_startPlaced)
                LockBody();
        }

        private void OnEnable()
        {
            _carryable.CarryStarted += OnCarryStarted;
        }

        private void OnDisable()
        {
            _carryable.CarryStarted -= OnCarryStarted;
        }

        public bool TryPlace(Vector3 position, Quaternion rotation)
        {
            // Placement is refused while the object is carried or inactive, and for kinematic
            // bodies.
            if (!isActiveAndEnabled || _carryable.IsCarried || _body.isKinematic)
                return false;

            // With interpolation off, the drawn transform jumps straight to the new pose instead
            // of blending from the old one.
            _body.interpolation = RigidbodyInterpolation.None;
            _body.linearVelocity = Vector3.zero;
            _body.angularVelocity = Vector3.zero;
            _body.position = position;
            _body.rotation = rotation;
            // The body and the transform are both set, then synced, so physics queries in the same
            // frame see the new pose.
            _body.transform.SetPositionAndRotation(position, rotation);
            Physics.SyncTransforms();
            LockBody();

            return true;
        }

        private void LockBody()
        {
            _body.linearVelocity = Vector3.zero;
            _body.angularVelocity = Vector3.zero;
            // FreezeAll pins the body without making it kinematic, so a later TryPlace still
            // passes its kinematic check.
            _body.constraints = RigidbodyConstraints.FreezeAll;
            _body.Sleep();
            IsPlaced = true;
            PlacementChanged?.Invoke(true);
        }

        private void OnCarryStarted()
        {
            IsPlaced = false;
            PlacementChanged?.Invoke(false);
        }

        private void OnDrawGizmosSelected()
        {
            if (_config == null)
                return;

            Matrix4x4 previousMatrix = Gizmos.matrix;
            // Drawing under the local matrix makes the gizmo box follow the object's rotation and
            // scale.
            Gizmos.matrix = transform.localToWorldMatrix;
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireCube(_config.CheckCenter, _config.CheckSize);
            Gizmos.matrix = previousMatrix;
        }
    }
}
