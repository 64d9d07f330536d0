/*
 * Names the phases of a day, from Preparation through Closed, plus RunComplete.
 */
namespace _Project.Develop.Runtime.Gameplay.Days
{
    public enum DayPhase
    {
        Preparation,
        ReceivingGuests,
        WaitingForGuestsToLeave,
        ReadyToClose,
        Closed,
        RunComplete
    }
}
