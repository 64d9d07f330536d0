/*
 * Objective condition exposing completion state, a description, a Completed event that passes the
 * condition itself, and Activate and Deactivate calls.
 */
using System;

namespace _Project.Features.Objectives.Runtime.Core
{
    public interface IObjectiveCondition
    {
        bool IsCompleted { get; }
        string Description { get; }

        event Action<IObjectiveCondition> Completed;

        void Activate();
        void Deactivate();
    }
}
