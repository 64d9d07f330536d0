/*
 * Runs the carrier's physics each step and stops the carrier's own colliders from hitting the held
 * item. FixedUpdate refreshes the ignored collider pairs and then calls ItemCarrier.FixedTick.
 * LateUpdate first records how the hold point moved this frame and then refreshes the pairs again.
 * When a new body is carried, every solid collider on it is paired with every solid owner collider
 * and their contact is switched off. Pairs from a body that is no longer held are switched back on
 * once the two colliders stop overlapping. Until Initialize runs, the carrier is null and nothing
 * happens.
 */
using System.Collections.Generic;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying
{
    /// <summary> Runs item carry physics; ignores owner↔held collider pairs. </summary>
    [DisallowMultipleComponent]
    public sealed class CarryPhysicsDriver : MonoBehaviour
    {
        /// <summary>
        /// Each pair records the body it was made for, so pairs for the body still held are kept.
        /// </summary>
        private readonly List<CollisionPair> _ignoredPairs = new();
        private ItemCarrier _carrier;
        private Collider[] _ownerColliders;
        /// <summary>
        /// New pairs are made only when the held body differs from this one. It becomes null while
        /// nothing is held, so picking the same item up again pairs it anew.
        /// </summary>
        private Rigidbody _lastBody;

        public void Initialize(ItemCarrier carrier)
        {
            _carrier = carrier;
            // The owner's colliders are read once, including inactive ones. Colliders added to the
            // owner later are not paired.
            _ownerColliders = GetComponentsInChildren<Collider>(true);
        }

        private void FixedUpdate()
        {
            RefreshCollisions();
            _carrier?.FixedTick(Time.fixedDeltaTime);
        }

        private void LateUpdate()
        {
            _carrier?.CaptureHoldMotion(Time.deltaTime);
            RefreshCollisions();
        }

        private void RefreshCollisions()
        {
            ICarryable held = _carrier?.CarriedItem;
            // A destroyed Unity object compares equal to null even though the reference is still
            // set, so it counts as nothing held.
            if (held is Object unityObject && unityObject == null) held = null;
            Rigidbody body = held != null && held.IsCarried ? held.Body : null;
            if (body != null && body != _lastBody)
            {
                Collider[] itemColliders = body.GetComponentsInChildren<Collider>(true);
                foreach (Collider itemCollider in itemColliders)
                {
                    // Skips colliders that belong to a nested rigidbody, and skips triggers.
                    if (itemCollider.attachedRigidbody != body || itemCollider.isTrigger) continue;
                    foreach (Collider ownerCollider in _ownerColliders)
                    {
                        if (ownerCollider == null || ownerCollider.isTrigger || ownerCollider == itemCollider) continue;
                        // Pairs already ignored are left out, so this driver never records them or
                        // turns them back on.
                        if (Physics.GetIgnoreCollision(itemCollider, ownerCollider)) continue;

                        Physics.IgnoreCollision(itemCollider, ownerCollider, true);
                        _ignoredPairs.Add(new CollisionPair(itemCollider, ownerCollider, body));
                    }
                }
            }
            _lastBody = body;

            // The loop runs backward so that RemoveAt does not skip the next entry.
            for (int i = _ignoredPairs.Count - 1; i >= 0; i--)
            {
                CollisionPair pair = _ignoredPairs[i];
                // A pair whose collider was destroyed is just forgotten, because there is nothing
                // left to restore.
                if (pair.Item == null || pair.Owner == null)
                {
                    _ignoredPairs.RemoveAt(i); continue;
                }

                // Pairs for the body still held stay ignored.
                if (body != null && pair.Body == body) continue;
                // A dropped item keeps ignoring the owner while both colliders are enabled, both
                // are active and their bounds overlap. Collision comes back only after any of
                // these fails, so it is never switched on while the two are inside each other.
                if (pair.Item.enabled && pair.Owner.enabled && pair.Item.gameObject.activeInHierarchy
                    && pair.Owner.gameObject.activeInHierarchy && pair.Item.bounds.Intersects(pair.Owner.bounds))
                    continue;

                Physics.IgnoreCollision(pair.Item, pair.Owner, false);
                _ignoredPairs.RemoveAt(i);
            }
        }

        private void OnDisable()
        {
            // On disable, the item is dropped and every recorded pair is restored at once, even if
            // the colliders still overlap.
            _carrier?.Drop();
            foreach (CollisionPair pair in _ignoredPairs)
                if (pair.Item != null && pair.Owner != null)
                    Physics.IgnoreCollision(pair.Item, pair.Owner, false);
            _ignoredPairs.Clear();
            _lastBody = null;
        }

        /// <summary>
        /// Holds one item collider, one owner collider and the body they were paired for.
        /// </summary>
        private readonly struct CollisionPair
        {
            public readonly Collider Item, Owner;
            public readonly Rigidbody Body;

            public CollisionPair(Collider item, Collider owner, Rigidbody body) { Item = item; Owner = owner; Body = body; }
        }
    }
}
