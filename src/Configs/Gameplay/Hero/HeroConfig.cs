/*
 * Groups what a hero needs: a character config, maximum health, sub-configs for interaction and
 * carrying, and shooting reach with a raycast layer mask, each exposed as a read-only property.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Carrying;
using _Project.Develop.Runtime.Configs.Gameplay.Characters;
using _Project.Develop.Runtime.Configs.Gameplay.Interaction;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Hero
{
    [CreateAssetMenu(fileName = "HeroConfig", menuName = "Configs/Gameplay/Hero/NewHeroConfig")]
    public class HeroConfig : ScriptableObject
    {
        [SerializeField] private ControlledCharacterConfig _characterConfig;

        /// <summary>
        /// The Min attribute only limits edits made in the inspector; the getter returns the stored
        /// value without clamping.
        /// </summary>
        [Header("Health"), SerializeField, Min(0.01f)] private float _maxHealth = 100f;

        [Header("Interaction"), SerializeField] private InteractionConfig _interactionConfig;

        [Header("Carrying"), SerializeField] private CarryConfig _carryConfig;

        [Header("Shooting"), SerializeField, Min(0.1f)] private float _shootRange = 100f;
        /// <summary>
        /// Sets every layer bit except bit 2, which is Unity's built-in Ignore Raycast layer, so
        /// hits on that layer are excluded by default.
        /// </summary>
        [SerializeField] private LayerMask _shootHitMask = ~(1 << 2);

        public ControlledCharacterConfig CharacterConfig => _characterConfig;
        public float MaxHealth => _maxHealth;
        public float ShootRange => _shootRange;
        public LayerMask ShootHitMask => _shootHitMask;
        public InteractionConfig InteractionConfig => _interactionConfig;
        public CarryConfig CarryConfig => _carryConfig;
    }
}
