/*
 * Outcome categories for an interaction attempt, from unavailable to failed.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public enum InteractionStatus
    {
        Unavailable,
        Succeeded,
        Rejected,
        Failed
    }
}
