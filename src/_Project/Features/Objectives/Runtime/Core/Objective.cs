/*
 * Combines conditions into an objective that completes once all of them report completion.
 * Activate subscribes to each condition, activates it, and then checks completion right away. Each
 * condition's Completed event re-runs that check. Completion is one-way: it deactivates every
 * condition and then raises Completed.
 */
using System;
using System.Collections.Generic;

namespace _Project.Features.Objectives.Runtime.Core
{
    public class Objective
    {
        private readonly IReadOnlyList<IObjectiveCondition> _conditions;
        private bool _isActive;

        public Objective(string id, string description, IReadOnlyList<IObjectiveCondition> conditions)
        {
            Id = id;
            Description = description;
            _conditions = conditions;
        }

        public string Id { get; }

        public string Description { get; }

        public bool IsCompleted { get; private set; }

        public IReadOnlyList<IObjectiveCondition> Conditions => _conditions;

        public event Action<Objective> Completed;

        public event Action<Objective, IObjectiveCondition> ConditionCompleted;

        public void Activate()
        {
            // Activating again while active or after completion does nothing, so handlers are
            // never subscribed twice.
            if (IsCompleted || _isActive)
                return;

            _isActive = true;

            foreach (IObjectiveCondition condition in _conditions)
            {
                condition.Completed += OnConditionCompleted;
                condition.Activate();

                // A condition can complete inside its own Activate. If that finishes the
                // objective, Complete has already deactivated all conditions, so the loop stops
                // instead of subscribing the rest.
                if (IsCompleted)
                    return;
            }

            // This covers conditions that were already complete before activation. An empty
            // condition list completes here immediately.
            CheckCompletion();
        }

        public void Deactivate()
        {
            _isActive = false;

            foreach (IObjectiveCondition condition in _conditions)
            {
                condition.Completed -= OnConditionCompleted;
                condition.Deactivate();
            }
        }

        private void OnConditionCompleted(IObjectiveCondition condition)
        {
            ConditionCompleted?.Invoke(this, condition);
            CheckCompletion();
        }

        private void CheckCompletion()
        {
            if (IsCompleted)
                return;

            foreach (IObjectiveCondition condition in _conditions)
                if (condition.IsCompleted == false)
                    return;

            Complete();
        }

        private void Complete()
        {
            if (IsCompleted)
                return;

            IsCompleted = true;
            // Conditions are unsubscribed and deactivated before Completed is raised, so handlers
            // see an inactive objective.
            Deactivate();
            Completed?.Invoke(this);
        }
    }
}
