/*
 * Forwards jump presses to the character's jumper, but only in Gameplay input mode. The handler is
 * subscribed on enable and removed on disable. No per-frame work is done.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Jump;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers
{
    public class JumpController : Controller
    {
        private readonly ICharacterJumper _characterJumper;
        private readonly ICharacterInput _characterInput;

        public JumpController(ICharacterJumper characterJumper, ICharacterInput characterInput)
        {
            _characterJumper = characterJumper;
            _characterInput = characterInput;
        }

        protected override void UpdateLogic(float deltaTime) { }

        protected override void OnEnable() => _characterInput.JumpPressed += OnJumpPressed;
        private void OnJumpPressed()
        {
            // Presses in any other mode are dropped, not queued for later.
            if (_characterInput.CurrentMode == CommonInputMode.Gameplay)
                _characterJumper.Jump();
        }
        protected override void OnDisable() => _characterInput.JumpPressed -= OnJumpPressed;
    }
}
