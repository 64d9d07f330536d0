/*
 * A drop-off point that holds one offering at a time. TryPlace snaps a loose physics item onto
 * _offeringPoint and listens for it being picked up again; that frees the spot and raises
 * OfferingTaken. TryRemove frees the spot silently, and disabling the component drops the claim
 * too. NeedsService stays true while an offering waits there.
 */
using System;
using _Project.Develop.Runtime.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Offerings
{
    public class OfferingReception : MonoBehaviour, IServiceRequestSource
    {
        [SerializeField] private Transform _offeringPoint;

        private Carryable _currentOffering;

        public bool IsOccupied => _currentOffering != null;
        public bool NeedsService => IsOccupied;

        public event Action OfferingTaken;

        public bool TryPlace(Carryable offering)
        {
            if (!isActiveAndEnabled || _offeringPoint == null || IsOccupied || offering == null ||
                !offering.isActiveAndEnabled || offering.IsCarried)
            {
                return false;
            }

            var body = offering.Body;
            // Only a free dynamic body is accepted: kinematic, non-colliding or constrained bodies
            // are refused.
            if (body == null || body.isKinematic || !body.detectCollisions ||
                body.constraints != RigidbodyConstraints.None)
            {
                return false;
            }

            // Телепортируем предмет сразу в точку приема.
            body.position = _offeringPoint.position;
            body.rotation = _offeringPoint.rotation;
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
            // Waking the body makes it simulate again from the new pose.
            body.WakeUp();
            _currentOffering = offering;
            _currentOffering.CarryStarted += OnOfferingPickedUp;
            return true;
        }

        /// <summary>
        /// Освобождает точку приема без события OfferingTaken.
        /// </summary>
        public bool TryRemove(Carryable offering)
        {
            if (offering == null || _currentOffering != offering)
            {
                return false;
            }

            ClearOffering();
            return true;
        }

        private void OnOfferingPickedUp()
        {
            ClearOffering();
            OfferingTaken?.Invoke();
            Development.ChurchTutorials.Record("offering_taken");
        }

        private void ClearOffering()
        {
            // Unsubscribing before forgetting the item stops a later pickup of it from clearing a
            // newer offering or raising OfferingTaken again.
            if (_currentOffering != null)
            {
                _currentOffering.CarryStarted -= OnOfferingPickedUp;
            }
            _currentOffering = null;
        }

        private void OnDisable()
        {
            ClearOffering();
        }
    }
}
