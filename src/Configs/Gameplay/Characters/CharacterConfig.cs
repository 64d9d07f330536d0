/*
 * Describes a character body: which prefab to use, its move speed, how it turns, and whether it
 * can jump and how high. Other configs reference it.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "CharacterConfig", menuName = "Configs/Gameplay/Characters/NewCharacter")]
    public class CharacterConfig : ScriptableObject
    {
        [SerializeField] private Character _prefab;
        
        [Header("Movement")]
        [SerializeField, Min(0f)] private float _moveSpeed = 5f;
        
        [Header("Rotation")]
        [SerializeField] private CharacterRotationType _rotationType;
        /// <summary>
        /// Min(0f) allows a speed of zero in the Inspector. The value is stored whichever rotation
        /// type is chosen.
        /// </summary>
        [SerializeField, Min(0f)] private float _rotationSpeed = 720f;
        
        [Header("Jump")]
        [SerializeField] private bool _enableJump = true;
        /// <summary>
        /// The 0.01 Inspector floor applies even when EnableJump is off, so the stored height stays
        /// positive.
        /// </summary>
        [SerializeField, Min(0.01f)] private float _jumpHeight = 1.2f;

        public Character Prefab => _prefab;
        public float MoveSpeed => _moveSpeed;
        public CharacterRotationType RotationType => _rotationType;
        public float RotationSpeed => _rotationSpeed;
        public bool EnableJump => _enableJump;
        public float JumpHeight => _jumpHeight;
    }
}
