/*
 * Holds at most one carryable at a hold point by pushing it with spring-like force and torque.
 * TryPickUp takes an item that is within BreakDistance. FixedTick then pulls it toward the hold
 * pose, and drops it if it falls behind by more than BreakDistance. CaptureHoldMotion is called
 * once per frame to estimate how fast the hold point moves; FixedTick uses that as the target
 * velocity, so the item keeps up with a moving holder. Nothing works until
 * SetSimulationEnabled(true). Drop, Throw, ThrowAt and Dispose all release through Drop.
 */
using System;
using _Project.Develop.Runtime.Configs.Gameplay.Carrying;
using _Project.Develop.Runtime.Gameplay.Carrying.Contracts;
using _Project.Develop.Runtime.Gameplay.Offerings;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Carrying
{
    public class ItemCarrier : ICarrier, IDisposable
    {
        private readonly CarryConfig _config;
        /// <summary>
        /// Off by default: TryPickUp refuses and FixedTick returns until this is enabled.
        /// </summary>
        private bool _simulationEnabled;
        private readonly Transform _holdPoint;

        private Vector3 _previousHoldPosition;
        /// <summary>
        /// The hold point's velocity from the last frame-to-frame move.
        /// </summary>
        private Vector3 _holdVelocity;


        private ICarryable _carriedItem;
        /// <summary>
        /// The item's rotation relative to the hold point, fixed at pickup, so the item keeps
        /// whatever angle it had when grabbed.
        /// </summary>
        private Quaternion _rotationOffset;
        private bool _isDisposed;

        public ICarryable CarriedItem => _carriedItem;

        public ItemCarrier(Transform holdPoint, CarryConfig config)
        {
            if (holdPoint == null) throw new ArgumentNullException(nameof(holdPoint));
            if (config == null) throw new ArgumentNullException(nameof(config));

            _holdPoint = holdPoint;
            _config = config;
            _previousHoldPosition = holdPoint.position;
        }

        public void SetSimulationEnabled(bool enabled)
        {
            _simulationEnabled = enabled;
            _holdVelocity = Vector3.zero;
            // Resets the baseline so the next CaptureHoldMotion does not read a jump. Disabling
            // also drops the item.
            if (_holdPoint != null) _previousHoldPosition = GetHoldPosition(_carriedItem);
            if (!enabled) Drop();
        }

        public void CaptureHoldMotion(float deltaTime)
        {
            if (_isDisposed || _holdPoint == null || deltaTime <= 0f) return;

            Vector3 currentPosition = GetHoldPosition(_carriedItem);
            Vector3 positionDelta = currentPosition - _previousHoldPosition;
            _previousHoldPosition = currentPosition;
            // A move longer than BreakDistance, such as a teleport, gives zero velocity instead of
            // a spike. With BreakDistance 2, a move of 0.05 in 0.02 s gives 2.5 units/s; a move of
            // 3 gives zero.
            _holdVelocity = _simulationEnabled
                            && positionDelta.sqrMagnitude <= _config.BreakDistance * _config.BreakDistance
                ? positionDelta / deltaTime
                : Vector3.zero;
        }

        public bool TryPickUp(ICarryable item)
        {
            if (!_simulationEnabled || _isDisposed || _holdPoint == null) return false;
            // A dead or released item is cleared first so it does not block the new pickup.
            ClearInvalidItem();
            if (_carriedItem != null) return false;

            if (!IsAlive(item) || item.Body == null) return false;
            if ((item.Body.position - _holdPoint.position).sqrMagnitude > _config.BreakDistance * _config.BreakDistance)
                return false;
            // The item's own checks run last. Carrier state changes only after they succeed.
            if (!item.TryBeginCarry()) return false;

            _carriedItem = item;
            _rotationOffset = Quaternion.Inverse(_holdPoint.rotation) * item.Body.rotation;
            // A DonationStick is mounted to the hold point and is then skipped by FixedTick's
            // physics.
            if (item.Body.TryGetComponent(out DonationStick donationStick))
                donationStick.Mount(_holdPoint, item.HoldOffset);
            _previousHoldPosition = GetHoldPosition(item);
            _holdVelocity = Vector3.zero;
            return true;
        }

        public void Drop()
        {
            ICarryable item = _carriedItem;
            // State is reset first, so it is cleared even when the item is already destroyed and
            // EndCarry cannot be called.
            _carriedItem = null;
            _holdVelocity = Vector3.zero;
            // With nothing held, the baseline is the hold point itself, with no offset.
            if (_holdPoint != null) _previousHoldPosition = _holdPoint.position;
            if (IsAlive(item))
            {
                if (item.Body != null && item.Body.TryGetComponent(out DonationStick donationStick))
                    donationStick.Unmount();
                item.EndCarry();
            }
        }

        public void Dispose()
        {
            // Dispose can be called again safely. Afterwards, CaptureHoldMotion, TryPickUp and
            // FixedTick do nothing.
            if (_isDisposed) return;

            _isDisposed = true;
            Drop();
        }

        private void ClearInvalidItem()
        {
            if (_carriedItem == null)
                return;

            // A destroyed item is just forgotten. An item that is no longer carried, or has lost
            // its body, goes through Drop so its settings are restored.
            if (!IsAlive(_carriedItem))
            {
                _carriedItem = null;
                return;
            }

            if (!_carriedItem.IsCarried || _carriedItem.Body == null)
                Drop();
        }

        private static bool IsAlive(ICarryable item)
        {
            if (item == null) return false;
            // Objects that are not Unity objects count as alive whenever the reference is set.
            // Unity objects use Unity's overloaded null check.
            return item is not UnityEngine.Object unityObject || unityObject != null;
        }

        /// <summary> Launches the held item by releasing it and applying throw speed in the aim direction. </summary>
        public void Throw(Vector3 direction)
        {
            ClearInvalidItem();
            // A near-zero direction cannot be normalized, so the throw is ignored.
            if (_carriedItem == null || direction.sqrMagnitude < 0.001f) return;

            Rigidbody body = _carriedItem.Body;
            // The body is read before Drop, because Drop clears the held item. Drop also restores
            // gravity before the push.
            Drop();
            body.AddForce(direction.normalized * _config.ThrowSpeed, ForceMode.VelocityChange);
        }

        /// <summary> Throws the held item toward a world point by setting the initial projectile velocity. </summary>
        public void ThrowAt(Vector3 target)
        {
            ClearInvalidItem();
            if (_carriedItem == null) return;

            Rigidbody body = _carriedItem.Body;
            Drop();

            // Aims from the body's centre of mass. The speed floor of 0.1 keeps the later
            // divisions away from zero.
            Vector3 targetOffset = target - body.worldCenterOfMass;
            float speed = Mathf.Max(0.1f, _config.ThrowSpeed);
            // Gravity is read after Drop, so it reflects the body's restored gravity setting.
            Vector3 gravity = body.useGravity ? Physics.gravity : Vector3.zero;

            Vector3 horizontal = Vector3.ProjectOnPlane(targetOffset, Vector3.up);
            float gravityMagnitude = Mathf.Abs(gravity.y);
            float horizontalDistance = horizontal.magnitude;

            Vector3 velocity;
            // With no gravity, or a target almost straight above or below, the item goes straight
            // at it.
            if (gravityMagnitude < 0.001f || horizontalDistance < 0.01f)
            {
                velocity = targetOffset.normalized * speed;
            }
            else
            {
                // This is the smallest squared speed that can reach a point at horizontal distance
                // d and height y: g(y + sqrt(y² + d²)). Level target, d = 10, g = 9.81 gives 98.1.
                float heightBound = gravityMagnitude
                                    * (targetOffset.y + Mathf.Sqrt(targetOffset.y * targetOffset.y
                                                                   + horizontalDistance * horizontalDistance));
                // Uses ThrowSpeed squared, raised to 1.05 times the bound when that speed is too
                // low to reach. With ThrowSpeed 15, this gives 225.
                float energy = Mathf.Max(speed * speed, heightBound * 1.05f);
                float discriminant = Mathf.Max(0f,
                    energy * energy - gravityMagnitude
                    * (gravityMagnitude * horizontalDistance * horizontalDistance + 2f * targetOffset.y * energy));
                // This is the tangent of the lower of the two launch angles, from (v² − sqrt(v⁴ −
                // g(g·d² + 2y·v²))) / (g·d). In the example it is (225 − 202.49) / 98.1 ≈ 0.23.
                float tangent = (energy - Mathf.Sqrt(discriminant)) / (gravityMagnitude * horizontalDistance);
                // Horizontal speed is v·cos θ, computed as sqrt(v² / (1 + tan²)). Here that is ≈
                // 14.62, with a vertical part of ≈ 3.36, which lands back at height 0 after ≈ 0.68
                // s.
                float horizontalSpeed = Mathf.Sqrt(energy / (1f + tangent * tangent));

                velocity = horizontal.normalized * horizontalSpeed + Vector3.up * (horizontalSpeed * tangent);
            }

            // Damping is zeroed so the flight matches the drag-free calculation. Carryable
            // restores it at the next pickup.
            body.linearDamping = 0f;
            body.linearVelocity = velocity;
        }

        public void FixedTick(float deltaTime)
        {
            if (!_simulationEnabled || _isDisposed || deltaTime <= 0f)
                return;

            if (_holdPoint == null)
            {
                Drop();
                return;
            }

            ClearInvalidItem();
            if (_carriedItem == null)
                return;

            Rigidbody body = _carriedItem.Body;
            // A DonationStick is placed by Mount, so no forces are applied to it.
            if (body.TryGetComponent(out DonationStick _)) return;
            // A kinematic body cannot be pushed by forces, so it is dropped.
            if (body.isKinematic)
            {
                Drop(); return;
            }

            Vector3 targetPosition = GetHoldPosition(_carriedItem);
            Vector3 positionError = targetPosition - body.position;
            // The hold breaks when the item lags more than BreakDistance behind its target.
            if (positionError.sqrMagnitude > _config.BreakDistance * _config.BreakDistance)
            {
                Drop(); return;
            }

            ApplyPositionForce(body, positionError, _holdVelocity, deltaTime);
            ApplyRotationTorque(body, deltaTime);
        }

        private void ApplyPositionForce(Rigidbody body, Vector3 positionError, Vector3 targetVelocity, float deltaTime)
        {
            // This is an implicit spring-damper: a = (k·e − (c + k·dt)·v) / (1 + c·dt + k·dt²),
            // which stays stable even for stiff values. With k = 100, c = 10, dt = 0.02, error 0.1
            // and v = 0: divisor 1.24, a ≈ 8.06.
            float divisor = 1f + _config.PositionDamping * deltaTime
                          + _config.PositionStrength * deltaTime * deltaTime;
            // Damping works on velocity relative to the hold point's motion, so an item carried at
            // steady speed is not slowed.
            Vector3 relativeVelocity = body.linearVelocity - targetVelocity;
            Vector3 acceleration = (_config.PositionStrength * positionError
                                    - (_config.PositionDamping + _config.PositionStrength * deltaTime)
                                    * relativeVelocity) / divisor;
            // The result is capped at MaxAcceleration. ForceMode.Acceleration ignores mass, so
            // heavy and light items respond alike.
            acceleration = Vector3.ClampMagnitude(acceleration, _config.MaxAcceleration);
            body.AddForce(acceleration, ForceMode.Acceleration);
        }

        private void ApplyRotationTorque(Rigidbody body, float deltaTime)
        {
            Quaternion targetRotation = _holdPoint.rotation * _rotationOffset;
            Quaternion error = targetRotation * Quaternion.Inverse(body.rotation);
            // q and −q are the same rotation. Forcing w ≥ 0 picks the shorter arc, at most 180°.
            if (error.w < 0f)
                error = new Quaternion(-error.x, -error.y, -error.z, -error.w);

            error.ToAngleAxis(out float angleDegrees, out Vector3 axis);
            Vector3 rotationError = Vector3.zero;
            // The axis is undefined for tiny angles, so those give zero error. Otherwise the error
            // becomes a rotation vector in radians.
            if (angleDegrees > 0.001f && axis.sqrMagnitude > 1e-06f)
                rotationError = axis.normalized * (angleDegrees * Mathf.Deg2Rad);

            // Same implicit spring as for position, with a target angular velocity of zero.
            float divisor = 1f + _config.RotationDamping * deltaTime
                          + _config.RotationStrength * deltaTime * deltaTime;
            Vector3 angularAcceleration = (_config.RotationStrength * rotationError
                                           - (_config.RotationDamping + _config.RotationStrength * deltaTime)
                                           * body.angularVelocity) / divisor;
            angularAcceleration = Vector3.ClampMagnitude(angularAcceleration, _config.MaxAngularAcceleration);
            body.AddTorque(angularAcceleration, ForceMode.Acceleration);
        }

        private Vector3 GetHoldPosition(ICarryable item)
        {
            // With no live item, the target is the hold point itself.
            Vector3 offset = IsAlive(item) ? item.HoldOffset : Vector3.zero;
            return _holdPoint.TransformPoint(offset);
        }
    }
}
