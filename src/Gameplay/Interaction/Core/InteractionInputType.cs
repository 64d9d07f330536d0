/*
 * The input an interactable responds to: interact or pick up.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public enum InteractionInputType
    {
        Interact,
        PickUp
    }
}
