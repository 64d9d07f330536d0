/*
 * Decides which activities a guest wants during one visit and tracks patience and dissatisfaction.
 * Rest is requested when a sermon is wanted and Offering when the guest carries one. Optional
 * needs are then rolled one by one against their probabilities. Only requested types count as
 * completed, and patience only drains, from 100 down to 0.
 */
using System.Collections.Generic;
using _Project.Develop.Runtime.Gameplay.Guests.Activities;
using UnityEngine;

namespace _Project.Develop.Runtime.Gameplay.Guests
{
    [System.Serializable]
    public class GuestNeedOption
    {
        [SerializeField] private GuestActivityType _type;
        [Tooltip("Вероятность появления потребности: 0 — никогда, 1 — всегда.")]
        [SerializeField, Range(0f, 1f)] private float _probability = 0.5f;
        public GuestActivityType Type => _type;
        /// <summary>
        /// Clamped again in case the serialized value falls outside 0–1.
        /// </summary>
        public float Probability => Mathf.Clamp01(_probability);
    }
    
    public class GuestVisitNeeds
    {
        public const float MaxPatience = 100f;
        public const float TravelPatiencePerSecond = 1f;
        public const float WaitPatiencePerSecond = 3f;
        public bool HasPatience => Patience > 0f;
        public IReadOnlyList<GuestActivityPreference> Preferences => _preferences;
        public HashSet<GuestActivityType> Completed { get; } = new();
        public float Patience { get; private set; } = MaxPatience;
        /// <summary>
        /// Completed only gains requested types, so equal counts mean every need is met; with no
        /// requests this is true from the start.
        /// </summary>
        public bool AllSatisfied => Completed.Count == _requested.Count;
        
        private readonly HashSet<GuestActivityType> _requested = new();
        private readonly List<GuestActivityPreference> _preferences = new();
        public bool IsDissatisfied { get; private set; }
        public string DissatisfactionReason { get; private set; } = string.Empty;
        
        public GuestVisitNeeds(bool hasOffering, IReadOnlyList<GuestNeedOption> optionalNeeds, bool wantsSermon = true)
        {
            if (wantsSermon)
                Add(GuestActivityType.Rest);
            if (hasOffering)
                Add(GuestActivityType.Offering);

            if (optionalNeeds == null)
                return;

            // Pre-seeding Rest, Offering and Donation keeps the optional list from adding them.
            // Only the first entry for any other type is rolled, and later duplicates are skipped.
            HashSet<GuestActivityType> inspected = new() { GuestActivityType.Rest, GuestActivityType.Offering, GuestActivityType.Donation };
            foreach (GuestNeedOption option in optionalNeeds)
            {
                if (option == null || !inspected.Add(option.Type))
                    continue;

                float probability = option.Probability;
                // A probability of 1 is added without rolling, and 0 is never added. A probability
                // of 0.3 is added when Random.value falls below 0.3.
                if (probability >= 1f || probability > 0f && Random.value < probability)
                    Add(option.Type);
            }
        }
        
        /// <summary>
        /// Negative amounts are ignored, and patience never drops below 0.
        /// </summary>
        public void SpendPatience(float amount) => Patience = Mathf.Max(0f, Patience - Mathf.Max(0f, amount));

        public void Complete(GuestActivityType type)
        {
            if (_requested.Contains(type))
                Completed.Add(type);
        }

        /// <summary>
        /// Only the first reason is kept; a null reason is stored as an empty string.
        /// </summary>
        public void MarkDissatisfied(string reason)
        {
            if (IsDissatisfied)
                return;

            IsDissatisfied = true;
            DissatisfactionReason = reason ?? string.Empty;
        }

        private void Add(GuestActivityType type)
        {
            if (!_requested.Add(type))
                return;

            // Each requested activity gets an equal preference weight of 1.
            _preferences.Add(new GuestActivityPreference(type, 1f));
        }
    }
}
