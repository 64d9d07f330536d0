/*
 * Names guest activities; Sitting equals Rest, so the two compare equal and cannot both label one
 * switch.
 */
namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    public enum GuestActivityType
    {
        Rest,
        Confession,
        Donation,
        Offering,
        Sitting = Rest
    }
}
