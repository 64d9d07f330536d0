/*
 * Lists every sound cue the game can request, each with a fixed integer value, so inserting or
 * reordering members never shifts the stored numbers.
 */
namespace _Project.Develop.Runtime.Gameplay.Infrastructure
{
    public enum ChurchSound
    {
        PhoneRing = 0, PhonePickup = 1, DoorOpen = 2, DoorClose = 3, CandleIgnite = 4, Donation = 5, QuotaPaid = 6,
        Denied = 7, BoxFloor = 8, BoxStack = 9, BoxOpen = 10, ChairPlace = 11, Throw = 12, StickSwing = 13, StickHit = 14,
        GuestYelp = 15, GuestSigh = 16, GuestPleased = 17, GuestOffended = 18,
        Choir = 19, Sermon = 20, SermonEmphasis = 21, Footstep = 22, ChurchAmbience = 23, StreetAmbience = 24, Morning = 25,
        ShiftStart = 26, ShiftEnd = 27,
        UIHover = 28, UIClick = 29, ButtonPress = 30, LeverSwitch = 31,
        StampPress = 32, PaperHandling = 33, TubeDispatch = 34,
        TrashDrop = 35, OfferingSubmit = 36, ShopPurchase = 37,
        /// <summary>
        /// These three are aliases: ButtonRoom equals ButtonPress (30), and the other two equal
        /// Denied (7), so a switch cannot give them separate cases.
        /// </summary>
        ButtonRoom = ButtonPress, ButtonReject = Denied, UiUnavailable = Denied
    }
}
