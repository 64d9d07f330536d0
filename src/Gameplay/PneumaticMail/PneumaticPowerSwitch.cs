/*
 * Lets the hero switch a PneumaticMailController on or off through the shared interactable base.
 * The prompt text reads the current IsPowered state, and Perform asks the machine for the opposite
 * state, then reports the outcome with a sound cue and a result.
 */
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Infrastructure;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    /// <summary>
    /// The machine's power lever: switches the pneumatic mail on or off while the shift runs.
    /// </summary>
    public sealed class PneumaticPowerSwitch : PneumaticInteractable
    {
        [SerializeField] private PneumaticMailController _machine;

        public override string InteractionText =>
            _machine != null && _machine.IsPowered ? "Выключить пневмопочту" : "Запустить пневмопочту";

        public override InteractionResult Perform(Hero.Hero hero)
        {
            if (_machine == null)
                return InteractionResult.Unavailable("Пневмопочта не назначена.");

            // The requested state is the inverse of the one just read; a false return selects the
            // reject cue and the rejected result below.
            bool done = _machine.TrySetPowered(!_machine.IsPowered);
            ChurchAudio.PlayCueAt(done ? ChurchSound.LeverSwitch : ChurchSound.ButtonReject, transform.position);
            return done ? InteractionResult.Success() : InteractionResult.Rejected("Пневмопочта работает только во время смены.");
        }
    }
}
