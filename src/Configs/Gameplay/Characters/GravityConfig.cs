/*
 * Holds the gravity, fall multiplier and grounded stick force for a character, all as read-only
 * values.
 */
using UnityEngine;
using UnityEngine.Scripting.APIUpdating;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "GravityConfig", menuName = "Configs/Gameplay/NewGravityConfig")]
    [MovedFrom(true, "_Project.Features.Characters.Runtime.Configuration", "GameJamKit.Characters", "GravityConfig")]
    public class GravityConfig : ScriptableObject
    {
        /// <summary>
        /// None of these fields is clamped, so the negative defaults keep whatever sign the asset
        /// stores.
        /// </summary>
        [SerializeField] private float _gravity = -20f;
        [SerializeField] private float _fallGravityMultiplier = 2f;
        [SerializeField] private float _groundedStickForce = -2f;

        public float Gravity => _gravity;
        public float FallGravityMultiplier => _fallGravityMultiplier;
        public float GroundedStickForce => _groundedStickForce;
    }
}
