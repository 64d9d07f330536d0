/*
 * Tuning data for picking an interactable: search radius, largest view angle, the switching
 * margin, hold duration and the masks for detection and blocking obstacles.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Interaction
{
    [CreateAssetMenu(fileName = "InteractionConfig", menuName = "Configs/Gameplay/Interaction/NewInteractionConfig")]
    public sealed class InteractionConfig : ScriptableObject
    {
        [SerializeField, Min(0.1f)] private float _radius = 2.5f;
        /// <summary>
        /// Angles are in degrees; the Range attributes bound inspector edits only, and the getters
        /// return raw values.
        /// </summary>
        [SerializeField, Range(0f, 90f)] private float _maxViewAngle = 25f;
        /// <summary>
        /// Limited to 0–10 degrees in the inspector; how the advantage is applied depends on the
        /// code that reads SwitchAngleAdvantage.
        /// </summary>
        [SerializeField, Range(0f, 10f)] private float _switchAngleAdvantage = 2f;
        [SerializeField, Min(0.1f)] private float _holdInteractionDuration = 2f;
        [SerializeField] private LayerMask _detectionMask;
        [SerializeField] private LayerMask _obstacleMask;

        public float HoldInteractionDuration => _holdInteractionDuration;
        public float Radius => _radius;
        public float MaxViewAngle => _maxViewAngle;
        public LayerMask DetectionMask => _detectionMask;
        public LayerMask ObstacleMask => _obstacleMask;
        public float SwitchAngleAdvantage => _switchAngleAdvantage;
    }
}
