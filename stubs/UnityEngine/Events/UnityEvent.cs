// Stand-in for UnityEngine (events module): UnityEvent with runtime listeners added by code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // Only runtime listeners exist (AddListener); they are not serialized, so a cloned object's event starts empty.
    [Serializable]
    public abstract class UnityEventBase
    {
        private List<Delegate> _calls;

        protected void AddCall(Delegate call) { if (call != null) (_calls ??= new List<Delegate>()).Add(call); }
        protected void RemoveCall(Delegate call) => _calls?.RemoveAll(c => c.Equals(call));
        // A copy, so listeners may add or remove listeners while the event runs.
        protected Delegate[] Calls() => _calls == null ? Array.Empty<Delegate>() : _calls.ToArray();

        public void RemoveAllListeners() => _calls?.Clear();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);
        public void Invoke() { foreach (var call in Calls()) ((UnityAction)call)(); }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);
        public void Invoke(T0 arg0) { foreach (var call in Calls()) ((UnityAction<T0>)call)(arg0); }
    }
}
