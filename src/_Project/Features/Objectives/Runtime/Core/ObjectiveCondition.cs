/*
 * Serves as the base for objective conditions. Subclasses track progress in Activate and
 * Deactivate and call Complete when their goal is met.
 */
using System;

namespace _Project.Features.Objectives.Runtime.Core
{
    public abstract class ObjectiveCondition : IObjectiveCondition
    {
        protected ObjectiveCondition(string description)
        {
            Description = description;
        }

        public string Description { get; }

        public bool IsCompleted { get; private set; }

        public event Action<IObjectiveCondition> Completed;

        public abstract void Activate();

        public abstract void Deactivate();

        /// <summary>
        /// Later calls are ignored, so Completed fires at most once per instance.
        /// </summary>
        protected void Complete()
        {
            if (IsCompleted)
                return;

            IsCompleted = true;
            Completed?.Invoke(this);
        }
    }
}
