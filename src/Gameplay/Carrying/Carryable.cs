/*
 * Lets a Rigidbody be picked up. TryBeginCarry checks every ICarryCondition on the object and the
 * state of the body, then sets the body up for carrying: no gravity, interpolation on, continuous
 * dynamic collision. EndCarry puts back the gravity, interpolation and collision settings saved at
 * pickup. The linear damping read in Awake is applied again at every pickup, because a throw sets
 * it to zero.
 */
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Rigidbody))]
    public class Carryable : MonoBehaviour, ICarryable
    {
        [Header("Положение в руках")]
        [SerializeField] private Vector3 _holdOffset = Vector3.zero;

        private Rigidbody _body;
        private ICarryCondition[] _carryConditions;
        private bool _usedGravity;
        private float _linearDamping;
        private RigidbodyInterpolation _previousInterpolation;
        private CollisionDetectionMode _previousCollisionMode;

        public event Action CarryStarted;

        public Vector3 HoldOffset => _holdOffset;
        public Rigidbody Body
        {
            get
            {
                // The body is fetched lazily so that Body works even if it is read before Awake.
                if (_body == null) _body = GetComponent<Rigidbody>();
                return _body;
            }
        }

        public bool IsCarried { get; private set; }

        public bool TryBeginCarry()
        {
            // Refuses if the item is disabled or already carried.
            if (!isActiveAndEnabled || IsCarried) return false;
            // The conditions are read again on every attempt, so components added after Awake also
            // count. A single false condition vetoes the pickup.
            _carryConditions = GetComponents<ICarryCondition>();
            foreach (ICarryCondition condition in _carryConditions)
                if (!condition.CanCarry) return false;

            Rigidbody body = Body;
            // Kinematic bodies and bodies with collisions off cannot be driven by forces, so they
            // are refused.
            if (body.isKinematic || !body.detectCollisions) return false;

            // Constraints are cleared for the carry. EndCarry leaves them cleared.
            body.constraints = RigidbodyConstraints.None;
            _usedGravity = body.useGravity;
            // A throw zeroes the damping for its flight; each carry brings the authored value back.
            body.linearDamping = _linearDamping;
            _previousInterpolation = body.interpolation;
            _previousCollisionMode = body.collisionDetectionMode;
            body.useGravity = false;
            body.interpolation = RigidbodyInterpolation.Interpolate;
            body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            IsCarried = true;
            body.WakeUp();
            CarryStarted?.Invoke();
            return true;
        }

        public void EndCarry()
        {
            if (!IsCarried) return;
            IsCarried = false;
            // The carried flag is cleared even when the body is gone, so a later TryBeginCarry is
            // not blocked.
            if (_body == null) return;

            _body.useGravity = _usedGravity;
            _body.interpolation = _previousInterpolation;
            _body.collisionDetectionMode = _previousCollisionMode;
            _body.WakeUp();
        }

        private void Awake()
        {
            _carryConditions = GetComponents<ICarryCondition>();
            _linearDamping = Body.linearDamping;
        }

        /// <summary>
        /// Disabling the item ends the carry. The carrier then sees IsCarried as false in
        /// ClearInvalidItem and drops it.
        /// </summary>
        private void OnDisable() => EndCarry();
    }
}
