/*
 * Carves a box-shaped hole in the navmesh while the object is not carried, and lifts the hole
 * while it is. The box comes from an assigned BoxCollider, or else from Placeable's check box. If
 * neither is available, the component logs an error and disables itself. LateUpdate compares the
 * carried state every frame.
 */
using _Project.Develop.Runtime.Gameplay.Carrying;
using UnityEngine;
using UnityEngine.AI;

namespace _Project.Develop.Runtime.Gameplay.Placement
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Carryable), typeof(NavMeshObstacle))]
    public class PlacedNavMeshObstacle : MonoBehaviour
    {
        [SerializeField] private BoxCollider _boxCollider;

        private Carryable _carryable;
        private NavMeshObstacle _obstacle;

        private void Awake()
        {
            _carryable = GetComponent<Carryable>();
            _obstacle = GetComponent<NavMeshObstacle>();
            // The obstacle stays off until Start has sized it, so nothing is carved with the
            // default shape.
            _obstacle.enabled = false;
        }

        private void Start()
        {
            _obstacle.shape = NavMeshObstacleShape.Box;
            _obstacle.carving = true;
            // Carving waits until the obstacle stops moving, so a moving object does not recarve
            // constantly.
            _obstacle.carveOnlyStationary = true;

            if (_boxCollider != null)
                FitToBoxCollider();
            else if (TryGetComponent(out Placeable placeable))
            {
                _obstacle.center = placeable.CheckCenter;
                _obstacle.size = placeable.CheckSize;
            }
            else
            {
                Debug.LogError("Назначь Box Collider для препятствия.", this);
                enabled = false;
                return;
            }

            RefreshObstacle();
        }

        private void LateUpdate()
        {
            RefreshObstacle();
        }

        private void OnDisable()
        {
            _obstacle.enabled = false;
        }

        private void RefreshObstacle()
        {
            bool shouldCarve = !_carryable.IsCarried;

            // The obstacle is written only on a change, which avoids toggling it every frame.
            if (_obstacle.enabled != shouldCarve)
                _obstacle.enabled = shouldCarve;
        }

        private void FitToBoxCollider()
        {
            // The collider may sit on a child. This matrix maps the collider's local space into
            // this object's local space.
            Matrix4x4 toObstacleSpace = transform.worldToLocalMatrix * _boxCollider.transform.localToWorldMatrix;
            Vector3 size = _boxCollider.size;
            Vector3 xAxis = toObstacleSpace.MultiplyVector(Vector3.right * size.x);
            Vector3 yAxis = toObstacleSpace.MultiplyVector(Vector3.up * size.y);
            Vector3 zAxis = toObstacleSpace.MultiplyVector(Vector3.forward * size.z);

            _obstacle.center = toObstacleSpace.MultiplyPoint3x4(_boxCollider.center);
            // Summing the absolute edge vectors gives the axis-aligned box around a rotated box.
            // Example: a 2×1×1 collider turned 90° about Y gives edges (0,0,-2), (0,1,0) and
            // (1,0,0), so the size is (1,1,2).
            _obstacle.size = Abs(xAxis) + Abs(yAxis) + Abs(zAxis);
        }

        private static Vector3 Abs(Vector3 value)
        {
            return new Vector3(Mathf.Abs(value.x), Mathf.Abs(value.y), Mathf.Abs(value.z));
        }
    }
}
