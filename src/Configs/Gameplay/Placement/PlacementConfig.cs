/*
 * Shared placement tuning: preview material and the tints for valid and invalid spots, reach,
 * slope tolerance, rotation step and the masks for surfaces and obstacles.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Placement
{
    [CreateAssetMenu(fileName = "PlacementConfig", menuName = "Configs/Gameplay/Placement/NewPlacementConfig")]
    public class PlacementConfig : ScriptableObject
    {
        [SerializeField] private Material _previewMaterial;
        /// <summary>
        /// Both default tints use alpha 0.45, so the preview reads as see-through.
        /// </summary>
        [SerializeField] private Color _validColor = new Color(0.2f, 1f, 0.2f, 0.45f);
        [SerializeField] private Color _invalidColor = new Color(1f, 0.15f, 0.15f, 0.45f);

        [SerializeField, Min(0.1f)] private float _maxDistance = 4f;
        /// <summary>
        /// Slope tolerance in degrees, limited in the inspector to 0–45.
        /// </summary>
        [SerializeField, Range(0f, 45f)] private float _maxSlope = 5f;
        /// <summary>
        /// Rotation increment in degrees; with 15, a full turn takes 24 steps.
        /// </summary>
        [SerializeField, Range(1f, 90f)] private float _rotationStep = 15f;

        [SerializeField] private LayerMask _surfaceMask;
        [SerializeField] private LayerMask _obstacleMask;

        public Material PreviewMaterial => _previewMaterial;
        public Color ValidColor => _validColor;
        public Color InvalidColor => _invalidColor;
        public float MaxDistance => _maxDistance;
        public float MaxSlope => _maxSlope;
        public float RotationStep => _rotationStep;
        public LayerMask SurfaceMask => _surfaceMask;
        public LayerMask ObstacleMask => _obstacleMask;
    }
}
