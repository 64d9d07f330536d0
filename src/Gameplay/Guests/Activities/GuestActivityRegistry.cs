/*
 * Holds registered guest activities without duplicates and answers queries about them.
 * GetActivities yields usable activities of a type, and GetAvailable yields only those whose point
 * is also free. Both are lazy, so their checks run during enumeration. SeatCount counts distinct
 * sitting points whose interaction target has an active SitOnChairAction. Dispose only clears the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;

namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    public class GuestActivityRegistry : IDisposable
    {
        private readonly List<GuestActivity> _activities = new();
        private readonly HashSet<GuestPoint> _seats = new();

        public int Count => _activities.Count;
        public int SeatCount
        {
            get
            {
                // _seats is reused scratch space, cleared on every read. The set counts a point
                // once even if several activities share it.
                _seats.Clear();

                foreach (var activity in _activities)
                {
                    if (activity == null || !activity.IsUsable || activity.Type != GuestActivityType.Sitting || !activity.Point.HasInteraction)
                        continue;

                    var sitting = activity.Point.InteractionTarget.GetComponent<SitOnChairAction>();
                    if (sitting != null && sitting.isActiveAndEnabled)
                        _seats.Add(activity.Point);
                }

                return _seats.Count;
            }
        }

        public bool Register(GuestActivity activity)
        {
            if (activity == null)
                throw new ArgumentNullException(nameof(activity));

            // Registering twice returns false and leaves the list unchanged.
            if (_activities.Contains(activity))
                return false;

            _activities.Add(activity);
            return true;
        }

        public bool Unregister(GuestActivity activity)
        {
            return _activities.Remove(activity);
        }

        /// <summary>
        /// These iterators walk _activities directly. Registering or unregistering while a caller
        /// enumerates makes the List enumerator throw.
        /// </summary>
        public IEnumerable<GuestActivity> GetAvailable(GuestActivityType type)
        {
            foreach (var activity in _activities)
            {
                if (activity != null && activity.Type == type && activity.IsAvailable)
                    yield return activity;
            }
        }

        public IEnumerable<GuestActivity> GetActivities(GuestActivityType type)
        {
            foreach (var activity in _activities)
            {
                if (activity != null && activity.Type == type && activity.IsUsable)
                    yield return activity;
            }
        }

        /// <summary>
        /// Clearing drops the entries without notifying the activities, which keep their registry
        /// reference.
        /// </summary>
        public void Dispose()
        {
            _activities.Clear();
        }
    }
}
