/*
 * Immutable outcome of an interaction, made up of a status and a message, and created only through
 * the four factory methods. IsSuccess is true only for Succeeded.
 */
namespace _Project.Develop.Runtime.Gameplay.Interaction.Core
{
    public readonly struct InteractionResult
    {
        public InteractionStatus Status { get; }
        public string Message { get; }

        public bool IsSuccess =>
            Status == InteractionStatus.Succeeded;

        private InteractionResult(
            InteractionStatus status,
            string message)
        {
            Status = status;
            // A null message is stored as an empty string, so callers can read Message without a
            // null check. A default(InteractionResult) bypasses this constructor and has a null
            // Message.
            Message = message ?? string.Empty;
        }

        public static InteractionResult Success()
        {
            return new InteractionResult(
                InteractionStatus.Succeeded,
                string.Empty);
        }

        public static InteractionResult Unavailable(
            string message)
        {
            return new InteractionResult(
                InteractionStatus.Unavailable,
                message);
        }

        public static InteractionResult Rejected(
            string message)
        {
            return new InteractionResult(
                InteractionStatus.Rejected,
                message);
        }

        public static InteractionResult Failed(
            string message)
        {
            return new InteractionResult(
                InteractionStatus.Failed,
                message);
        }
    }
}
