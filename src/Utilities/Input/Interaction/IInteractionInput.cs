/*
 * Interaction input with events for placement, confirm, cancel, pick-up, throw, drop and interact,
 * plus held and placement-mode state, a rotation value and a placement-mode setter.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Input.Interaction
{
    public interface IInteractionInput
    {
        event Action PlacementPressed;
        event Action PlacementConfirmPressed;
        event Action PlacementCancelPressed;
        event Action PickUpPressed;
        event Action ThrowPressed;
        event Action DropPressed;
        event Action InteractPressed;

        bool IsInteractHeld { get; }
        bool IsPlacementMode { get; }
        float PlacementRotation { get; }

        void SetPlacementMode(bool active);
    }
}
