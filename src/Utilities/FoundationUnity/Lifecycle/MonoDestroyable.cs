/*
 * Component that destroys its GameObject at most once and raises Destroyed exactly once when Unity
 * calls OnDestroy, then clears its handlers. IsDestroyed turns true as soon as Destroy is
 * requested, before Unity completes the destruction at the end of the frame.
 */
using System;
using UnityEngine;

namespace _Project.Develop.Runtime.Utilities.FoundationUnity.Lifecycle
{
    public class MonoDestroyable : MonoBehaviour
    {
        private bool _notified;

        public event Action<MonoDestroyable> Destroyed;
        public bool IsDestroyed { get; private set; }

        public void Destroy()
        {
            if (IsDestroyed)
                return;

            IsDestroyed = true;
            Destroy(gameObject);
        }

        public void OnDestroy()
        {
            IsDestroyed = true;

            if (_notified)
                return;

            _notified = true;

            Destroyed?.Invoke(this);
            Destroyed = null;
        }
    }
}
