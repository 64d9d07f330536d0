/*
 * Lets a hero trigger one of three day-cycle steps on a DayCycleController, chosen per component:
 * using the entrance, starting the shift or sleeping.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Days;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    /// <summary>Day actions used by world objects such as a hall door and a bed.</summary>
    public class DayInteractionAction : MonoBehaviour, IInteractionAction
    {
        public enum ActionType { Entrance, Sleep, StartShift }

        [SerializeField] private DayCycleController _dayCycle;
        [SerializeField] private ActionType _action;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // An interactor that is not a hero is rejected, while a missing day controller is
            // reported as a setup failure.
            if (context.Interactor is not Hero.Hero)
                return InteractionResult.Rejected("Это действие доступно только игроку.");
            if (_dayCycle == null)
                return InteractionResult.Failed("Не назначен Day Cycle.");

            // Sleep uses the awaited SleepAsync only when the controller has a Development set. A
            // refusal is explained through CanSleepWithQuota: either wait for the shift to end, or
            // pay the quota first.
            if (_action == ActionType.Sleep && _dayCycle.Development != null)
            {
                bool slept = await _dayCycle.SleepAsync(cancellationToken);
                return slept
                    ? InteractionResult.Success()
                    : InteractionResult.Rejected(_dayCycle.CanSleepWithQuota ? "Дождитесь конца смены и ухода гостей." : "Один пропуск квоты уже использован. Сначала оплатите взнос.");
            }

            string message;
            // Without Development, Sleep falls to the default arm and uses the synchronous
            // TrySleep, whose own message is passed on when it refuses.
            bool ok = _action switch
            {
                ActionType.Entrance => _dayCycle.TryUseEntrance(out message),
                ActionType.StartShift => _dayCycle.TryStartShift(out message),
                _ => _dayCycle.TrySleep(out message)
            };
            return ok ? InteractionResult.Success() : InteractionResult.Rejected(message);
        }
    }
}
