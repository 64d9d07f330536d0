/*
 * A scene slot that at most one guest holds at a time, with an optional interaction target and
 * approach points. A destroyed owner counts as absent, so the slot frees itself without a Release
 * call.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Interaction.Objects;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Routing
{
    public class GuestPoint : MonoBehaviour
    {
        [SerializeField] private InteractableObject _interactionTarget;
        [SerializeField] private Transform[] _approachPoints = Array.Empty<Transform>();

        private Guest _owner;

        public bool HasInteraction => _interactionTarget != null;
        public Vector3 Position => transform.position;
        public Quaternion Rotation => transform.rotation;
        public InteractableObject InteractionTarget => _interactionTarget;
        public Transform[] ApproachPoints => _approachPoints;
        public bool IsFree => _owner == null || _owner.IsDestroyed;

        /// <summary>
        /// Reserving again by the current owner succeeds. It fails when the point is inactive or
        /// disabled, when the guest is null or not available, or when another live guest holds the
        /// point.
        /// </summary>
        public bool TryReserve(Guest guest)
        {
            if (!isActiveAndEnabled || guest == null || !guest.IsAvailable)
                return false;

            if (!IsFree && _owner != guest)
                return false;

            _owner = guest;
            return true;
        }

        public void Release(Guest guest)
        {
            if (_owner == guest)
                _owner = null;
        }

        public bool IsReservedBy(Guest guest)
        {
            return guest != null && !IsFree && _owner == guest;
        }
    }
}
