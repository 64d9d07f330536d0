/*
 * Contract exposing a health maximum, an observable current value and whether it is empty.
 */
using _Project.Develop.Runtime.Utilities.Foundation.Reactive;

namespace _Project.Develop.Runtime.Gameplay.Features.Health
{
    public interface IHealth
    {
        bool IsEmpty { get; }
        float MaxValue { get; }
        IReadOnlyVariable<float> CurrentValue { get; }
    }
}
