/*
 * Plays a Yarn dialogue for the hero, picking the first-meeting node or the repeat node, and
 * records the meeting once a dialogue ends successfully.
 */
using System.Threading;
using System.Threading.Tasks;
using _Project.Develop.Runtime.Gameplay.Dialogues;
using _Project.Develop.Runtime.Gameplay.Hero;
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Development;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Actions
{
    public sealed class KorneevConversation : MonoBehaviour, IInteractionAction
    {
        [SerializeField] private YarnDialogueService _dialogues;
        private bool _met;
        /// <summary>
        /// Combines the in-memory flag with the saved MetKorneev flag, so the repeat node is still
        /// used after a reload.
        /// </summary>
        public bool HasSpoken => _met || ChurchDevelopment.Current != null && ChurchDevelopment.Current.Save.MetKorneev;

        public async Task<InteractionResult> ExecuteAsync(InteractionContext context, CancellationToken cancellationToken)
        {
            if (context.Interactor is not Hero.Hero || _dialogues == null)
                return InteractionResult.Unavailable("Сейчас нельзя поговорить.");
            InteractionResult result = await _dialogues.PlayAsync(HasSpoken ? "KorneevAgain" : "KorneevFirst", cancellationToken);
            // Only a successful dialogue marks the meeting, both in memory and in the save,
            // followed by a checkpoint; a failed one leaves the first-meeting node for next time.
            if (result.IsSuccess) { _met = true; if (ChurchDevelopment.Current != null) { ChurchDevelopment.Current.Save.MetKorneev = true; ChurchDevelopment.Current.Checkpoint(); } }
            return result;
        }
    }
}
