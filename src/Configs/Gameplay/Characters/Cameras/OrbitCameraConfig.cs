/*
 * Stores an orbiting camera's look sensitivity, pitch limits, distance and height as read-only
 * values.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras
{
    [CreateAssetMenu(fileName = "OrbitCameraConfig", menuName = "Configs/Gameplay/Characters/Camera/NewOrbitCameraConfig")]
    public class OrbitCameraConfig : ScriptableObject
    {
        [SerializeField, Min(0f)] private float _baseLookSensitivity = 0.1f;
        [SerializeField] private float _minPitch = -30f;
        [SerializeField] private float _maxPitch = 70f;
        /// <summary>
        /// Min(0.1f) keeps the distance above zero in the Inspector. Height has no bound and may be
        /// negative.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _cameraDistance = 4f;
        [SerializeField] private float _cameraHeight = 1.5f;

        public float BaseLookSensitivity => _baseLookSensitivity;
        public float MinPitch => _minPitch;
        public float MaxPitch => _maxPitch;
        public float CameraDistance => _cameraDistance;
        public float CameraHeight => _cameraHeight;
    }
}
