/*
 * Groups the assets needed to set up a player-controlled character: a body CharacterConfig, a
 * PlayerCharacterType, one camera config for each view and a GravityConfig. It only holds
 * references and adds no logic of its own.
 */
using _Project.Develop.Runtime.Configs.Gameplay.Characters.Cameras;
using UnityEngine;

namespace _Project.Develop.Runtime.Configs.Gameplay.Characters
{
    [CreateAssetMenu(fileName = "ControlledCharacterConfig", menuName = "Configs/Gameplay/NewControlledCharacterConfig")]
    public class ControlledCharacterConfig : ScriptableObject
    {
        [SerializeField] private CharacterConfig _bodyConfig;
        [SerializeField] private PlayerCharacterType _characterType;
        [SerializeField] private FirstPersonCameraConfig _firstPersonConfig;
        /// <summary>
        /// The third-person and top-down views share the OrbitCameraConfig type, so only the asset
        /// each field references tells them apart.
        /// </summary>
        [SerializeField] private OrbitCameraConfig _thirdPersonConfig;
        [SerializeField] private OrbitCameraConfig _topDownConfig;
        [SerializeField] private GravityConfig _gravityConfig;

        public CharacterConfig BodyConfig => _bodyConfig;
        public PlayerCharacterType CharacterType => _characterType;
        public FirstPersonCameraConfig FirstPersonConfig => _firstPersonConfig;
        public OrbitCameraConfig ThirdPersonConfig => _thirdPersonConfig;
        public OrbitCameraConfig TopDownConfig => _topDownConfig;
        public GravityConfig GravityConfig => _gravityConfig;
    }
}
