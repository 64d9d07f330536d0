/*
 * Read-only value whose subscription handlers take two T arguments.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Foundation.Reactive
{
    public interface IReadOnlyVariable<out T>
    {
        T Value { get; }

        IDisposable Subscribe(Action<T, T> action);
    }
}
