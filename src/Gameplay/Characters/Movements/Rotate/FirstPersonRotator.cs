/*
 * Applies look input for a first-person character. Horizontal delta yaws the body direction around
 * world up, and vertical delta goes to a camera pitch rotator built with the given pitch limits.
 * Both use one sensitivity, the base value times the user value floored at 0, so a negative user
 * value freezes looking.
 */
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Cameras;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate
{
    public class FirstPersonRotator : ILookRotator
    {
        private readonly IRotatable _body;
        private readonly CameraPitchRotator _cameraPitchRotator;
        private readonly float _baseSensitivity;
        private float _sensitivity;

        public FirstPersonRotator(
            IRotatable body,
            Transform cameraTransform,
            float baseSensitivity,
            float userSensitivity,
            float minPitch,
            float maxPitch)
        {
            _body = body;
            _baseSensitivity = baseSensitivity;
            _cameraPitchRotator = new CameraPitchRotator(cameraTransform, minPitch, maxPitch);
            SetLookSensitivity(userSensitivity);
        }

        public void Rotate(Vector2 lookDelta)
        {
            var scaledLookDelta = lookDelta * _sensitivity;
            var bodyDirection = _body.CurrentRotation * Vector3.forward;
            // Rotates the body's current facing by the scaled delta; with lookDelta.x 10 and
            // sensitivity 0.5, that is 5° about world up.
            var rotatedDirection = Quaternion.AngleAxis(scaledLookDelta.x, Vector3.up) * bodyDirection;

            _body.SetRotateDirection(rotatedDirection);
            _cameraPitchRotator.Rotate(scaledLookDelta.y);
        }

        public void SetLookSensitivity(float sensitivity)
        {
            _sensitivity = _baseSensitivity * Mathf.Max(0f, sensitivity);
        }
    }
}
