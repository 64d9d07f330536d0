/*
 * Chooses the interactable the player is aiming at. The scanner overlaps a sphere around the reach
 * origin and maps each collider to its parent IInteractable, evaluating each one once. It filters
 * by interaction-point distance, on-screen position, view angle, and line of sight from both the
 * camera and the reach origin. The survivor with the smallest view angle wins, and squared
 * distance breaks ties. The current target is kept unless the best candidate is better by more
 * than SwitchAngleAdvantage degrees. Overlap and raycast buffers are reused between calls and grow
 * on demand.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Scanning
{
    public class SphereInteractionScanner : IInteractionScanner
    {
        private readonly Transform _body;
        private readonly ICarrier _carrier;
        private readonly Transform _reachOrigin;
        private readonly Camera _camera;
        private readonly InteractionConfig _config;
        /// <summary>
        /// _visited is cleared on each call and stops an interactable reached through several
        /// colliders from being evaluated more than once.
        /// </summary>
        private readonly HashSet<IInteractable> _visited = new();
        /// <summary>
        /// Both buffers start at 16 entries and double whenever a query fills them.
        /// </summary>
        private Collider[] _overlaps = new Collider[16];
        private RaycastHit[] _rayHits = new RaycastHit[16];

        public SphereInteractionScanner(
            IInteractor interactor,
            Transform reachOrigin,
            Camera camera,
            InteractionConfig config)
        {
            if (interactor == null || interactor.BodyTransform == null)
                throw new ArgumentException("Interactor requires a body.", nameof(interactor));

            if (reachOrigin == null)
                throw new ArgumentNullException(nameof(reachOrigin));

            if (camera == null)
                throw new ArgumentNullException(nameof(camera));

            if (config == null)
                throw new ArgumentNullException(nameof(config));

            // NaN must be tested explicitly because NaN <= 0f is false and would pass the last
            // check.
            if (float.IsNaN(config.Radius) || float.IsInfinity(config.Radius) || config.Radius <= 0f)
                throw new ArgumentException("Interaction radius must be positive and finite.", nameof(config));

            _body = interactor.BodyTransform;
            // _carrier is null for interactors that cannot carry, and then IsOwnCollider filters
            // only the body.
            _carrier = interactor as ICarrier;
            _reachOrigin = reachOrigin;
            _camera = camera;
            _config = config;
        }

        public IInteractable FindTarget(IInteractable currentTarget)
        {
            // These are checked again on every call because Unity objects can be destroyed after
            // construction.
            if (_body == null || _reachOrigin == null || _camera == null)
                return null;

            int count = CollectColliders();
            _visited.Clear();

            IInteractable best = null;
            float bestAngle = float.PositiveInfinity;
            float bestDistance = float.PositiveInfinity;

            bool currentIsValid = false;
            float currentAngle = float.PositiveInfinity;

            for (int i = 0; i < count; i++)
            {
                Collider collider = _overlaps[i];
                // Colliders of the interactor's body and of its carried item are never candidates.
                if (collider == null || IsOwnCollider(collider))
                    continue;

                IInteractable candidate = collider.GetComponentInParent<IInteractable>();
                if (candidate == null || !_visited.Add(candidate))
                    continue;

                if (!TryEvaluate(candidate, out float angle, out float distance))
                    continue;

                // The current target's angle is recorded only when it passes TryEvaluate.
                // Otherwise currentIsValid stays false and the best candidate wins outright.
                if (ReferenceEquals(candidate, currentTarget))
                {
                    currentIsValid = true;
                    currentAngle = angle;
                }

                // Distance is a squared value, which is enough for comparison, and it decides only
                // when two angles are exactly equal.
                if (angle < bestAngle
                    || (angle == bestAngle && distance < bestDistance))
                {
                    best = candidate;
                    bestAngle = angle;
                    bestDistance = distance;
                }
            }

            // This is the switching threshold. With the current target at 8°, the best at 5° and
            // an advantage of 5, the gap is 3, which is at most 5, so the current target is kept.
            // A best of 2° gives a gap of 6, and the scanner switches. With no valid candidate the
            // result is null.
            if (currentIsValid
                && !ReferenceEquals(best, currentTarget)
                && currentAngle - bestAngle <= _config.SwitchAngleAdvantage)
            {
                return currentTarget;
            }

            return best;
        }

        private int CollectColliders()
        {
            while (true)
            {
                int count = Physics.OverlapSphereNonAlloc(
                    _reachOrigin.position,
                    _config.Radius,
                    _overlaps,
                    _config.DetectionMask,
                    QueryTriggerInteraction.Ignore);

                // A count equal to the buffer length means results may have been cut off, so the
                // buffer is doubled and the query repeated. checked makes an overflow throw
                // instead of wrapping.
                if (count < _overlaps.Length)
                    return count;

                Array.Resize(ref _overlaps, checked(_overlaps.Length * 2));
            }
        }

        private bool TryEvaluate(IInteractable target, out float angle, out float distance)
        {
            angle = 0f;
            distance = 0f;

            if (target is UnityEngine.Object unityObject && unityObject == null)
                return false;

            if (target is Behaviour behaviour && !behaviour.isActiveAndEnabled)
                return false;

            Transform point = target.InteractionPoint;
            if (point == null)
                return false;

            Vector3 position = point.position;
            // The sphere finds colliders, but the range test uses the interaction point. A
            // collider inside the sphere whose point lies outside the radius is rejected. Both
            // sides are squared, so no square root is taken.
            distance = (position - _reachOrigin.position).sqrMagnitude;

            if (distance > _config.Radius * _config.Radius)
                return false;

            Vector3 viewport = _camera.WorldToViewportPoint(position);
            // A z of 0 or less means the point is at or behind the camera plane. An x or y outside
            // [0, 1] means it is off screen.
            if (viewport.z <= 0f
                || viewport.x < 0f
                || viewport.x > 1f
                || viewport.y < 0f
                || viewport.y > 1f)
            {
                return false;
            }

            // Vector3.Angle returns the angle in degrees, between 0 and 180, from the camera's
            // forward axis to the point.
            angle = Vector3.Angle(
                _camera.transform.forward,
                position - _camera.transform.position);

            if (angle > _config.MaxViewAngle)
                return false;

            // The point must be unobstructed from both the camera and the reach origin, so a
            // target visible on screen but blocked from the hand is rejected.
            return HasLineOfSight(_camera.transform.position, position, target)
                   && HasLineOfSight(_reachOrigin.position, position, target);
        }

        private bool HasLineOfSight(
            Vector3 origin,
            Vector3 targetPosition,
            IInteractable target)
        {
            Vector3 direction = targetPosition - origin;
            float distance = direction.magnitude;

            // An origin sitting on the point counts as visible, and the division below is avoided.
            if (distance <= Mathf.Epsilon)
                return true;

            Ray ray = new(origin, direction / distance);
            int count;

            while (true)
            {
                count = Physics.RaycastNonAlloc(
                    ray,
                    _rayHits,
                    distance,
                    _config.ObstacleMask,
                    QueryTriggerInteraction.Ignore);

                // This repeats the same grow-and-retry rule used for the overlap buffer.
                if (count < _rayHits.Length)
                    break;

                Array.Resize(ref _rayHits, checked(_rayHits.Length * 2));
            }

            // The hits are not assumed to be sorted, so the closest one that is not the
            // interactor's own is found by scanning all of them.
            Collider nearest = null;
            float nearestDistance = float.PositiveInfinity;

            for (int i = 0; i < count; i++)
            {
                RaycastHit hit = _rayHits[i];
                if (hit.collider == null || IsOwnCollider(hit.collider) || hit.distance >= nearestDistance)
                    continue;

                nearest = hit.collider;
                nearestDistance = hit.distance;
            }

            // With no obstacle on the ray, the target is visible.
            if (nearest == null)
                return true;

            // The first blocker must belong to the target itself. Any other collider in between
            // hides it.
            return nearest.GetComponentInParent<IInteractable>() == target;
        }

        private bool IsOwnCollider(Collider collider)
        {
            // IsChildOf is also true for _body itself, so the body's own collider is excluded.
            if (collider.transform.IsChildOf(_body))
                return true;

            ICarryable carriedItem = _carrier?.CarriedItem;
            // Colliders attached to the carried item's Rigidbody are treated as the interactor's
            // own, so a held object does not block aiming or line of sight.
            return carriedItem != null && collider.attachedRigidbody == carriedItem.Body;
        }
    }
}
