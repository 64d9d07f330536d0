/*
 * Exposes the CharacterController's isGrounded through IGroundChecker; Unity updates that flag on
 * each Move call.
 */
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Movements.Ground
{
    public class CharacterControllerGroundChecker : IGroundChecker
    {
        private readonly CharacterController _controller;

        public CharacterControllerGroundChecker(CharacterController controller)
        {
            _controller = controller;
        }

        public bool IsGrounded => _controller.isGrounded;
    }
}
