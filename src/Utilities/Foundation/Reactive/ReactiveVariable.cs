/*
 * Holds a value and notifies subscribers with the old and the new value whenever an assignment
 * changes it according to the comparer. Subscription uses the same deferred scheme as the reactive
 * events: a subscriber returned by Subscribe joins or leaves only when the next change is
 * broadcast, and each broadcast walks a copy of the list.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.Foundation.Reactive
{
    public class ReactiveVariable<T> : IReadOnlyVariable<T>
    {
        private readonly List<Subscriber<T, T>> _subscribers = new();
        private readonly List<Subscriber<T, T>> _toAdd = new();
        private readonly List<Subscriber<T, T>> _toRemove = new();

        private T _value;
        private IEqualityComparer<T> _comparer;

        /// <summary>
        /// Starts at default(T) with the default equality comparer.
        /// </summary>
        public ReactiveVariable() : this(default)
        {
        }

        public ReactiveVariable(T value) : this(value, EqualityComparer<T>.Default)
        {
        }

        /// <summary>
        /// The comparer must not be null, since the Value setter calls it on every assignment.
        /// </summary>
        public ReactiveVariable(T value, IEqualityComparer<T> comparer)
        {
            _value = value;
            _comparer = comparer;
        }

        public T Value
        {
            get => _value;
            set
            {
                T oldValue = _value;
                // The value is stored before handlers run, so a handler reading Value sees the new
                // one, and a handler that assigns Value starts a nested broadcast.
                _value = value;

                // Assigning an equal value notifies no one: setting 5 when the value is already 5
                // calls no handler.
                if (!_comparer.Equals(oldValue, value))
                {
                    Invoke(oldValue, value);
                }
            }
        }

        public IDisposable Subscribe(Action<T, T> action)
        {
            var subscriber = new Subscriber<T, T>(action, Remove);
            _toAdd.Add(subscriber);
            return subscriber;
        }

        private void Remove(Subscriber<T, T> subscriber)
        {
            _toRemove.Add(subscriber);
        }

        private void Invoke(T oldValue, T newValue)
        {
            if (_toAdd.Count > 0)
            {
                _subscribers.AddRange(_toAdd);
                _toAdd.Clear();
            }

            if (_toRemove.Count > 0)
            {
                foreach (var subscriber in _toRemove)
                {
                    _subscribers.Remove(subscriber);
                }

                _toRemove.Clear();
            }

            foreach (Subscriber<T, T> subscriber in _subscribers.ToArray())
            {
                subscriber.Invoke(oldValue, newValue);
            }
        }
    }
}
