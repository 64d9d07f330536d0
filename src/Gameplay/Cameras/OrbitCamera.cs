/*
 * Gives a third-person camera that circles a target. OrbitCameraRotator stores yaw and pitch.
 * Rotate only changes those angles, and LateUpdate turns them into a world position and rotation
 * behind a raised pivot. OrbitCameraDriver is the MonoBehaviour that calls LateUpdate every frame,
 * so input handled in Update shows in the same frame. The rotator also acts as the
 * movement-direction provider: GetMoveDirection turns input by the camera's yaw, so forward always
 * means away from the camera.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Movement;
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    [DisallowMultipleComponent]
    public sealed class OrbitCameraDriver : MonoBehaviour
    {
        private OrbitCameraRotator _rotator;

        public void Initialize(OrbitCameraRotator rotator)
        {
            _rotator = rotator ?? throw new ArgumentNullException(nameof(rotator));
        }

        private void LateUpdate()
        {
            // Does nothing until Initialize has supplied a rotator.
            _rotator?.LateUpdate();
        }
    }

    public class OrbitCameraRotator : IMovementDirectionProvider, ILookRotator
    {
        private readonly Transform _target;
        private readonly Transform _cameraTransform;
        private readonly float _baseSensitivity;
        private readonly float _minPitch;
        private readonly float _maxPitch;

        private float _sensitivity;
        private float _yaw;
        private float _pitch;
        private float _distance;
        private float _height;

        public OrbitCameraRotator(
            Transform target,
            Transform cameraTransform,
            float baseSensitivity,
            float userSensitivity,
            float minPitch,
            float maxPitch,
            float distance,
            float height)
        {
            _target = target;
            _cameraTransform = cameraTransform;
            _baseSensitivity = baseSensitivity;
            _minPitch = Mathf.Min(minPitch, maxPitch);
            _maxPitch = Mathf.Max(minPitch, maxPitch);
            _distance = Mathf.Max(0.1f, distance);
            _height = height;
            // Yaw and pitch start from the camera's world angles; at the start the camera is
            // usually aligned with the target it is parented to.
            _yaw = _cameraTransform.eulerAngles.y;
            _pitch = Mathf.Clamp(NormalizeAngle(_cameraTransform.eulerAngles.x), _minPitch, _maxPitch);
            SetLookSensitivity(userSensitivity);
            // Places the camera at once, so it is correct before the first LateUpdate runs.
            LateUpdate();
        }

        public Transform CameraTransform => _cameraTransform;

        public void Rotate(Vector2 lookDelta)
        {
            _yaw += lookDelta.x * _sensitivity;
            // Pitch is clamped but yaw is not, so yaw can grow without bound; Quaternion.Euler
            // still handles any value.
            _pitch = Mathf.Clamp(_pitch - lookDelta.y * _sensitivity, _minPitch, _maxPitch);
        }

        public void LateUpdate()
        {
            // Leaves the camera where it is if either transform has been destroyed.
            if (_target == null || _cameraTransform == null)
                return;

            Quaternion rotation = Quaternion.Euler(_pitch, _yaw, 0f);
            Vector3 pivot = _target.position + Vector3.up * _height;
            // With pitch 0, yaw 0, height 1.5, distance 4 and the target at the origin, the pivot
            // is (0, 1.5, 0) and the camera lands at (0, 1.5, −4), looking along +Z. World pose is
            // set directly, so the parent's rotation has no effect.
            Vector3 position = pivot - rotation * Vector3.forward * _distance;

            _cameraTransform.position = position;
            _cameraTransform.rotation = rotation;
        }

        public Vector3 GetMoveDirection(Vector2 input)
        {
            Vector3 local = new Vector3(input.x, 0f, input.y);
            // Clamping to length 1 keeps diagonal input (1, 1), of length about 1.41, from moving
            // faster than straight input; smaller analog input keeps its size.
            return Quaternion.Euler(0f, _yaw, 0f) * Vector3.ClampMagnitude(local, 1f);
        }

        public void SetLookSensitivity(float sensitivity)
        {
            // A negative user value becomes 0, which freezes looking instead of inverting it.
            _sensitivity = _baseSensitivity * Mathf.Max(0f, sensitivity);
        }

        /// <summary>
        /// Kept at 0.1 or more, as in the constructor, so the camera never collapses onto the
        /// pivot.
        /// </summary>
        public void SetDistance(float distance) => _distance = Mathf.Max(0.1f, distance);

        public void SetHeight(float height) => _height = height;

        /// <summary>
        /// Euler angles come in 0–360; values above 180 are moved into the negative range, for
        /// example 350 becomes −10, so the pitch clamp works on signed angles.
        /// </summary>
        private static float NormalizeAngle(float angle)
        {
            if (angle > 180f)
                angle -= 360f;
            return angle;
        }
    }
}
