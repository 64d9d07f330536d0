/*
 * Two events, one passing a value to its handlers and one passing none, that callers subscribe to
 * and the owner fires with Invoke. Subscribe returns the subscriber object itself as the
 * IDisposable, and disposing it calls back into the event's Remove through the delegate given at
 * construction. Both classes keep the same three lists and follow the same Invoke steps.
 * Subscribing the same action twice creates two subscribers, and it is then called twice per
 * Invoke.
 */
using System;
using System.Collections.Generic;

namespace _Project.Develop.Runtime.Utilities.Foundation.Reactive
{
    /// <summary>
    /// New subscribers join, and disposed ones leave, only at the start of the next Invoke, and
    /// each Invoke walks a copy, so a nested Invoke that applies them cannot break an outer walk.
    /// </summary>
    public class ReactiveEvent<T> : IReadOnlyEvent<T>
    {
        /// <summary>
        /// The live list walked by Invoke; the two lists below hold pending joins and leaves until
        /// the next Invoke applies them.
        /// </summary>
        private readonly List<Subscriber<T>> _subscribers = new();
        private readonly List<Subscriber<T>> _toAdd = new();
        private readonly List<Subscriber<T>> _toRemove = new();

        public IDisposable Subscribe(Action<T> action)
        {
            var subscriber = new Subscriber<T>(action, Remove);
            _toAdd.Add(subscriber);
            return subscriber;
        }

        private void Remove(Subscriber<T> subscriber)
        {
            // Disposing twice queues the subscriber twice; the second removal finds nothing and
            // List.Remove simply returns false.
            _toRemove.Add(subscriber);
        }

        public void Invoke(T arg)
        {
            if (_toAdd.Count > 0)
            {
                // Joins are applied before leaves, so a subscriber created and disposed between
                // two Invokes is added and removed in the same pass and never called.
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

            // A subscriber disposed during this walk is still called in this walk, because the
            // copy already holds it.
            foreach (Subscriber<T> subscriber in _subscribers.ToArray())
            {
                subscriber.Invoke(arg);
            }
        }
    }

    /// <summary>
    /// Same mechanism as the generic event, for handlers that take no argument.
    /// </summary>
    public class ReactiveEvent : IReadOnlyEvent
    {
        private readonly List<Subscriber> _subscribers = new();
        private readonly List<Subscriber> _toAdd = new();
        private readonly List<Subscriber> _toRemove = new();

        public IDisposable Subscribe(Action action)
        {
            var subscriber = new Subscriber(action, Remove);
            _toAdd.Add(subscriber);
            return subscriber;
        }

        private void Remove(Subscriber subscriber)
        {
            _toRemove.Add(subscriber);
        }

        public void Invoke()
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

            foreach (Subscriber subscriber in _subscribers.ToArray())
            {
                subscriber.Invoke();
            }
        }
    }
}
