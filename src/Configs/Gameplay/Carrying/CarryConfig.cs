/*
 * Holds tuning values for carrying a physics object: a hold offset, position and rotation gains
 * with damping and acceleration caps, a break distance and a throw speed. Each value is exposed as
 * a read-only property that returns the stored field unchanged.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Carrying
{
    [CreateAssetMenu(fileName = "CarryConfig", menuName = "Configs/Gameplay/Carrying/NewCarryConfig")]
    public class CarryConfig : ScriptableObject
    {
        [Header("Hold Point")]
        [SerializeField] private Vector3 _holdOffset = new Vector3 (0.35f, -0.3f, 0.9f);

        [Header("Position")]
        [SerializeField, Min(0f)] private float _positionStrength = 100f;
        [SerializeField, Min(0f)] private float _positionDamping = 20f;
        /// <summary>
        /// Min(0.01f) stops the Inspector from setting this cap to zero. The getter does not clamp
        /// again, so a value written outside the Inspector is returned as stored.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _maxAcceleration = 60f;

        [Header("Rotation")]
        [SerializeField, Min(0f)] private float _rotationStrength = 60f;
        [SerializeField, Min(0f)] private float _rotationDamping = 16f;
        [SerializeField, Min(0.01f)] private float _maxAngularAcceleration = 50f;

        [Header("Limits")]
        [SerializeField, Min(0.01f)] private float _breakDistance = 3f;

        [Header("Throw")]
        [SerializeField, Min(0f)] private float _throwSpeed = 6f;

        public float ThrowSpeed => _throwSpeed;
        public Vector3 HoldOffset => _holdOffset;
        public float PositionStrength => _positionStrength;
        public float PositionDamping => _positionDamping;
        public float MaxAcceleration => _maxAcceleration;
        public float RotationStrength => _rotationStrength;
        public float RotationDamping => _rotationDamping;
        public float MaxAngularAcceleration => _maxAngularAcceleration;
        public float BreakDistance => _breakDistance;
    }
}
