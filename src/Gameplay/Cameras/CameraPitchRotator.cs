/*
 * Keeps a camera's local pitch inside a range, starting from its current local angle clamped into
 * that range.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Cameras
{
    public class CameraPitchRotator
    {
        private readonly Transform _cameraTransform;
        private readonly float _minPitch;
        private readonly float _maxPitch;

        private float _pitch;

        public CameraPitchRotator(Transform cameraTransform, float minPitch, float maxPitch)
        {
            _cameraTransform = cameraTransform;
            // Swapping the bounds when given in reverse order keeps Mathf.Clamp valid.
            _minPitch = Mathf.Min(minPitch, maxPitch);
            _maxPitch = Mathf.Max(minPitch, maxPitch);
            // localEulerAngles.x is reported in 0–360; DeltaAngle turns, for example, 350 into −10
            // before clamping.
            _pitch = Mathf.Clamp(NormalizeAngle(_cameraTransform.localEulerAngles.x), _minPitch, _maxPitch);
        }

        public void Rotate(float angle)
        {
            // Subtracting the input means a positive angle lowers pitch, which in Unity tilts the
            // camera up; only X rotation is set, and yaw and roll are zeroed.
            _pitch = Mathf.Clamp(_pitch - angle, _minPitch, _maxPitch);
            _cameraTransform.localRotation = Quaternion.Euler(_pitch, 0f, 0f);
        }

        private static float NormalizeAngle(float angle) => Mathf.DeltaAngle(0f, angle);
    }
}
