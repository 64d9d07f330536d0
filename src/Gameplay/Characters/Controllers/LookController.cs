/*
 * Applies look input to the rotator every update, except in the Disabled and UI modes. While
 * enabled, it keeps the rotator's sensitivity equal to the setting.
 */
using _Project.Develop.Runtime.Gameplay.Characters.Movements.Rotate;
using _Project.Develop.Runtime.Utilities.Controllers;
using _Project.Develop.Runtime.Utilities.Input.Common;
using _Project.Develop.Runtime.Utilities.Input.Contracts;
using _Project.Develop.Runtime.Utilities.Settings;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Characters.Controllers
{
    public class LookController : Controller
    {
        private readonly ILookSensitivity _settingsService;
        private readonly ILookRotator _rotator;
        private readonly ICharacterInput _characterInput;

        public LookController(ILookSensitivity settingsService, ILookRotator rotator, ICharacterInput characterInput)
        {
            _settingsService = settingsService;
            _rotator = rotator;
            _characterInput = characterInput;
        }

        protected override void OnEnable()
        {
            // Subscribes with a method group. OnDisable removes an equal delegate, so the
            // unsubscription matches.
            _settingsService.MouseSensitivityChanged += _rotator.SetLookSensitivity;
            // The change event fires only on later changes, so the current value is applied once
            // here.
            _rotator.SetLookSensitivity(_settingsService.MouseSensitivity);
        }

        protected override void OnDisable() => _settingsService.MouseSensitivityChanged -= _rotator.SetLookSensitivity;

        protected override void UpdateLogic(float deltaTime)
        {
            // Look is applied in every mode except Disabled and UI.
            if (_characterInput.CurrentMode is CommonInputMode.Disabled or CommonInputMode.UI)
                return;

            Vector2 look = _characterInput.Look;
            // Skips input that is zero or nearly zero.
            if (look.sqrMagnitude <= Mathf.Epsilon) return;

            _rotator.Rotate(look);
        }
    }
}
