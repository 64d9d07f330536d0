/*
 * Subscription handles for handlers taking zero, one or two arguments. Each holds the handler to
 * call and a callback run on Dispose, which the reactive types use to queue the handle for
 * removal. Dispose itself does not stop Invoke from calling the handler; the handler keeps running
 * until its owner drops the handle from the live list. A null handler or a null callback is
 * skipped rather than throwing.
 */
using System;

namespace _Project.Develop.Runtime.Utilities.Foundation.Reactive
{
    public class Subscriber : IDisposable
    {
        private Action _action;
        private Action<Subscriber> _onDispose;

        public Subscriber(Action action, Action<Subscriber> onDispose)
        {
            _action = action;
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke(this);
        }

        public void Invoke()
        {
            _action?.Invoke();
        }
    }

    public class Subscriber<T> : IDisposable
    {
        private Action<T> _action;
        private Action<Subscriber<T>> _onDispose;

        public Subscriber(Action<T> action, Action<Subscriber<T>> onDispose)
        {
            _action = action;
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke(this);
        }

        public void Invoke(T arg1)
        {
            _action?.Invoke(arg1);
        }
    }

    public class Subscriber<T, K> : IDisposable
    {
        private Action<T, K> _action;
        private Action<Subscriber<T, K>> _onDispose;

        public Subscriber(Action<T, K> action, Action<Subscriber<T, K>> onDispose)
        {
            _action = action;
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke(this);
        }

        public void Invoke(T arg1, K arg2)
        {
            _action?.Invoke(arg1, arg2);
        }
    }
}
