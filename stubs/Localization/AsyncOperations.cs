// Stand-in for Addressables ResourceManagement (async operations): handles of operations that complete at once.
using System;
using System.Collections;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    /// <summary>
    /// A finished operation. Completed handlers are called as soon as they are added. It is an IEnumerator,
    /// so a coroutine can yield it (MoveNext returns !IsDone).
    /// </summary>
    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        internal AsyncOperationHandle(TObject result, Exception exception)
        {
            Result = result;
            OperationException = exception;
            Status = exception == null ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public Exception OperationException { get; }
        public bool IsDone => Status != AsyncOperationStatus.None;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add { value?.Invoke(this); }
            remove { }
        }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
