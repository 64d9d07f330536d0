/*
 * Stores look sensitivity and the pitch limits for a first-person camera as read-only values.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras
{
    [CreateAssetMenu(fileName = "FirstPersonCameraConfig", menuName = "Configs/Gameplay/Characters/Camera/NewFirstPersonCameraConfig")]
    public class FirstPersonCameraConfig : ScriptableObject
    {
        [SerializeField, Min(0f)] private float _baseLookSensitivity = 0.1f;
        /// <summary>
        /// Neither pitch limit has an attribute, so nothing here keeps MinPitch at or below
        /// MaxPitch.
        /// </summary>
        [SerializeField] private float _minPitch = -80f;
        [SerializeField] private float _maxPitch = 80f;

        public float BaseLookSensitivity => _baseLookSensitivity;
        public float MinPitch => _minPitch;
        public float MaxPitch => _maxPitch;
    }
}
