/*
 * Requirement that compares a chosen GameObject's activeInHierarchy with the expected flag, and
 * reports the configured reason on a mismatch.
 */
using _Project.Develop.Runtime.Gameplay.Interaction.Contracts;
using _Project.Develop.Runtime.Gameplay.Interaction.Core;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Interaction.Requirements
{
    [AddComponentMenu("Interaction/Requirements/Object Active")]
    public class ObjectActiveRequirement : MonoBehaviour, IInteractionRequirement
    {
        [SerializeField] private GameObject _target;
        [SerializeField] private bool _expectedActive = true;
        [SerializeField] private string _failureReason =
            "Условие не выполнено";

        public bool IsSatisfied(
            InteractionContext context,
            out string failureReason)
        {
            // An unassigned target always fails with its own message, whatever the expected state.
            if (_target == null)
            {
                failureReason = "В условии не назначен объект.";
                return false;
            }

            // activeInHierarchy is false when any parent is inactive. With _expectedActive false,
            // an object that is active itself but has an inactive parent satisfies this
            // requirement.
            bool isSatisfied = _target.activeInHierarchy == _expectedActive;
            failureReason = isSatisfied
                ? string.Empty
                : _failureReason;

            return isSatisfied;
        }
    }
}
