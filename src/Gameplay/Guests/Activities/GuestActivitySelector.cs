/*
 * Chooses and reserves an activity for one guest. Preferences with positive weight that match
 * whether the guest carries an offering contribute candidates. A candidate must be available,
 * interactable, reachable, not completed by type and not recently rejected. Each candidate is
 * weighted by closeness, and each group is scaled so that it sums to its preference weight.
 * Candidates are then drawn at random by weight, without replacement, until a point reservation
 * succeeds. Reject blocks an activity for the retry delay.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using _Project.Develop.Runtime.Gameplay.Guests.Routing;
using _Project.Develop.Runtime.Gameplay.Interaction.Actions;

namespace _Project.Develop.Runtime.Gameplay.Guests.Activities
{
    public class GuestActivitySelector
    {
        private readonly GuestActivityRegistry _registry;
        private readonly Guest _guest;
        private readonly NavMeshAgent _agent;
        private readonly float _retryDelay;
        private readonly NavMeshPath _path = new();
        private readonly List<GuestActivity> _candidates = new();
        private readonly List<float> _weights = new();
        private readonly Dictionary<GuestActivity, float> _blockedUntil = new();

        public GuestActivitySelector(
            GuestActivityRegistry registry,
            Guest guest,
            float retryDelay)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
            _guest = guest ?? throw new ArgumentNullException(nameof(guest));
            // CanReach uses this agent's type, area mask and state for every path query.
            _agent = guest.Character.GetComponent<NavMeshAgent>();
            _retryDelay = retryDelay;
        }

        public bool HasPotentialActivities(
            IReadOnlyList<GuestActivityPreference> preferences,
            HashSet<GuestActivityType> completed)
        {
            foreach (var preference in preferences)
            {
                if (preference == null || preference.Weight <= 0f)
                    continue;

                // == and != bind at the same level, left to right. Offering preferences therefore
                // count only when the guest has an offering, and all other types only when it has
                // none.
                if (preference.Type == GuestActivityType.Offering != _guest.HasOffering)
                    continue;

                foreach (var activity in _registry.GetActivities(preference.Type))
                {
                    // This is a looser check than selection: it ignores free points, reachability
                    // and rejections.
                    if (!IsCompleted(activity, completed))
                        return true;
                }
            }

            return false;
        }

        public bool TrySelectAndReserve(
            IReadOnlyList<GuestActivityPreference> preferences,
            HashSet<GuestActivityType> completed,
            out GuestActivity selected)
        {
            selected = null;
            _candidates.Clear();
            _weights.Clear();
            float totalWeight = 0f;

            foreach (var preference in preferences)
            {
                if (preference == null || preference.Weight <= 0f)
                    continue;

                if (preference.Type == GuestActivityType.Offering != _guest.HasOffering)
                    continue;

                int firstCandidate = _candidates.Count;
                float groupWeight = 0f;

                foreach (var activity in _registry.GetAvailable(preference.Type))
                {
                    // Only donation activities may lack an interaction target.
                    if (!activity.Point.HasInteraction && activity.Type != GuestActivityType.Donation)
                        continue;
                    if (activity.Type == GuestActivityType.Sitting && activity.Point.InteractionTarget.GetComponent<SitOnChairAction>() == null)
                        continue;

                    // The Contains check stops a type listed in two preferences from adding the
                    // same activity twice. A rejection blocks the activity until Time.time passes
                    // the stored moment.
                    if (IsCompleted(activity, completed) ||
                        _candidates.Contains(activity) ||
                        _blockedUntil.TryGetValue(activity, out float blockedUntil) && Time.time < blockedUntil ||
                        activity.Point.HasInteraction && !activity.Point.InteractionTarget.CanInteract(_guest) ||
                        !CanReach(activity.Point))
                        continue;

                    // Closer points weigh more: distance 0 gives 1, and distance 9 gives 0.1.
                    float weight = 1f / (1f + Vector3.Distance(_guest.Position, activity.Point.Position));
                    _candidates.Add(activity);
                    _weights.Add(weight);
                    groupWeight += weight;
                }

                // A group with no candidates adds nothing to totalWeight.
                if (groupWeight <= 0f)
                    continue;

                // With preference weight 2 and raw weights 1 and 0.25 (sum 1.25), the scaled
                // weights are 1.6 and 0.4.
                for (int i = firstCandidate; i < _weights.Count; i++)
                    _weights[i] = preference.Weight * _weights[i] / groupWeight;

                totalWeight += preference.Weight;
            }

            while (_candidates.Count > 0)
            {
                // This is a roulette draw: weights are subtracted until the remainder is 0 or
                // below. The default of the last index covers float rounding that leaves a little
                // over.
                float random = UnityEngine.Random.value * totalWeight;
                int index = _candidates.Count - 1;

                for (int i = 0; i < _weights.Count; i++)
                {
                    random -= _weights[i];
                    if (random <= 0f)
                    {
                        index = i;
                        break;
                    }
                }

                var activity = _candidates[index];
                // The drawn candidate and its weight are removed, so a failed reservation cannot
                // draw it again.
                totalWeight -= _weights[index];
                _candidates.RemoveAt(index);
                _weights.RemoveAt(index);

                // The reservation can still fail, for example when another guest has taken the
                // point; the draw then continues.
                if (!activity.Point.TryReserve(_guest))
                    continue;

                selected = activity;
                return true;
            }

            return false;
        }

        public void Reject(GuestActivity activity)
        {
            // Later rejections overwrite the earlier time.
            if (activity != null)
                _blockedUntil[activity] = Time.time + _retryDelay;
        }

        private bool CanReach(GuestPoint point)
        {
            // A disabled agent, or one off the NavMesh, can reach nothing.
            if (!_agent.isActiveAndEnabled || !_agent.isOnNavMesh)
                return false;

            var filter = new NavMeshQueryFilter
            {
                agentTypeID = _agent.agentTypeID,
                areaMask = _agent.areaMask,
            };

            // The guest's position must lie within 0.5 of the NavMesh.
            if (!NavMesh.SamplePosition(_guest.Position, out var guestPosition, 0.5f, filter))
                return false;

            var source = guestPosition.position;

            // The route is chained: each leg starts where the previous one ended, after snapping.
            // Any null approach point or failed leg fails the whole route.
            foreach (var approachPoint in point.ApproachPoints)
            {
                if (approachPoint == null ||
                    !CanReachSegment(source, approachPoint.position, filter, out source))
                {
                    return false;
                }
            }

            return CanReachSegment(source, point.Position, filter, out source);
        }

        private bool CanReachSegment(
            Vector3 from,
            Vector3 target,
            NavMeshQueryFilter filter,
            out Vector3 destination)
        {
            destination = from;

            // Targets must lie within 0.25 of the NavMesh, and only complete paths count; partial
            // paths are rejected.
            if (!NavMesh.SamplePosition(target, out var targetPosition, 0.25f, filter))
                return false;

            destination = targetPosition.position;
            return NavMesh.CalculatePath(from, destination, filter, _path)
                && _path.status == NavMeshPathStatus.PathComplete;
        }

        /// <summary>
        /// Completion is tracked by type, so finishing one activity of a type excludes every
        /// activity of that type.
        /// </summary>
        private static bool IsCompleted(GuestActivity activity, HashSet<GuestActivityType> completed)
        {
            return completed.Contains(activity.Type);
        }
    }
}
