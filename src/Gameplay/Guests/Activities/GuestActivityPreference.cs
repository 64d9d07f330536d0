/*
 * Serializable pair of an activity type and a weight for how strongly a guest prefers it. The
 * selector skips entries whose weight is zero or below. Min only limits inspector input, so the
 * constructor can store any weight.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    [Serializable]
    public class GuestActivityPreference
    {
        [SerializeField] private GuestActivityType _type;
        [SerializeField, Min(0f)] private float _weight = 1f;

        public GuestActivityPreference(GuestActivityType type, float weight)
        {
            _type = type;
            _weight = weight;
        }

        public GuestActivityType Type => _type;
        public float Weight => _weight;
    }
}
