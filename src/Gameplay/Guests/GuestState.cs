/*
 * Holds the seated and offering flags shared by Guest and GuestSpriteAnimator. Each Mark method
 * raises Changed only when its flag actually flips, so repeated calls are silent. The offering
 * flag can only go from true to false.
 */
using System;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    public class GuestState
    {
        public bool HasOffering { get; private set; }
        public bool IsSeated { get; private set; }
        public event Action Changed;

        public GuestState(bool hasOffering) => HasOffering = hasOffering;

        public void MarkOfferingPlaced()
        {
            if (!HasOffering)
                return;

            HasOffering = false;
            Changed?.Invoke();
        }

        public void MarkSeated()
        {
            if (IsSeated)
                return;

            IsSeated = true;
            Changed?.Invoke();
        }

        public void MarkStanding()
        {
            if (!IsSeated)
                return;

            IsSeated = false;
            Changed?.Invoke();
        }
    }
}
