/*
 * Finds where a new delivery box can appear above a drop point by probing for overlaps with the
 * box collider's shape. The search starts dropHeight above the point. When everything in the way
 * is a delivery box, it lifts by one box height plus 0.05 and tries again, up to three times. Any
 * other collider in the way fails the search at once.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Delivery
{
    /// <summary>
    /// Ищет свободное место для новой коробки; над уже оставленными коробками
    /// точка сброса поднимается.
    /// </summary>
    public static class DeliveryDropPoint
    {
        public static bool TryGetPosition(Transform point, BoxCollider box, float dropHeight, out Vector3 position)
        {
            Quaternion rotation = point.rotation;
            Vector3 halfExtents = box.size * 0.5f;
            // The collider centre is rotated with the point, so the probe matches a box placed at
            // that rotation.
            Vector3 center = rotation * box.center;
            float liftStep = box.size.y + 0.05f;
            position = point.position + Vector3.up * dropHeight;
            // Flushes pending transform changes, so the overlap query sees boxes moved this frame.
            Physics.SyncTransforms();

            for (int attempt = 0; attempt < 3; attempt++)
            {
                Collider[] overlaps = Physics.OverlapBox(position + center, halfExtents, rotation, ~0, QueryTriggerInteraction.Ignore);
                if (overlaps.Length == 0)
                {
                    return true;
                }

                foreach (Collider overlap in overlaps)
                {
                    if (overlap.attachedRigidbody == null || !overlap.attachedRigidbody.TryGetComponent(out DeliveryBox _))
                    {
                        return false;
                    }
                }
                // Example: a box 0.5 high with dropHeight 1 is tried at heights 1.0, 1.55 and 2.1
                // above the point.
                position += Vector3.up * liftStep;
            }
            return false;
        }
    }
}
