// Stand-in for Yarn Spinner (Yarn.Unity tasks): YarnTask, an awaitable usable as an async return type, and frame-based waits.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Yarn.Unity
{
    [AsyncMethodBuilder(typeof(YarnTaskMethodBuilder))]
    public readonly struct YarnTask
    {
        private readonly Task _task;

        public YarnTask(Task task) => _task = task;

        public static YarnTask CompletedTask => default;

        public Task AsTask() => _task ?? Task.CompletedTask;
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();

        // Completes after the given milliseconds of unscaled game time (counted by frames); throws OperationCanceledException when cancelled.
        public static YarnTask Delay(int milliseconds, CancellationToken cancellationToken = default) =>
            new YarnTask(YarnFrames.Wait(milliseconds / 1000f, cancellationToken));

        // Completes when this task does; true if it was cancelled (the cancellation is not thrown).
        public YarnTask<bool> SuppressCancellationThrow() => new YarnTask<bool>(Suppress(AsTask()));

        private static async Task<bool> Suppress(Task task)
        {
            try
            {
                await task;
                return false;
            }
            catch (OperationCanceledException)
            {
                return true;
            }
        }
    }

    public readonly struct YarnTask<T>
    {
        private readonly Task<T> _task;

        public YarnTask(Task<T> task) => _task = task;

        public Task<T> AsTask() => _task ?? Task.FromResult(default(T));
        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    public struct YarnTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _builder;

        public static YarnTaskMethodBuilder Create() => new YarnTaskMethodBuilder { _builder = AsyncTaskMethodBuilder.Create() };

        public YarnTask Task => new YarnTask(_builder.Task);

        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _builder.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _builder.SetStateMachine(stateMachine);
        public void SetResult() => _builder.SetResult();
        public void SetException(Exception exception) => _builder.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _builder.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _builder.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    // Waits measured on the frame loop: each is completed (or cancelled) from Engine.PreLateUpdate, on the main thread,
    // never inside the call that cancels it. Clock is the unscaled time seen by these waits.
    internal static class YarnFrames
    {
        private sealed class Waiter
        {
            public TaskCompletionSource<bool> Source;
            public float Remaining;
            public long Frame;
            public CancellationToken Token;
            public bool ResultOnCancel;
        }

        private static readonly List<Waiter> Waiters = new List<Waiter>();
        private static long _frame;

        public static double Clock { get; private set; }

        [ModuleInitializer]
        internal static void Init()
        {
            Engine.PreLateUpdate += Pump;
            Engine.Resetting += () =>
            {
                Waiters.Clear();
                Clock = 0;
            };
        }

        public static Task Wait(float seconds, CancellationToken token) => Add(seconds, token, false);

        public static Task NextFrame() => Add(0f, default, false);

        // Completes (without throwing) once the token is cancelled.
        public static Task UntilCancelled(CancellationToken token) => Add(float.PositiveInfinity, token, true);

        private static Task Add(float seconds, CancellationToken token, bool resultOnCancel)
        {
            if (token.IsCancellationRequested)
                return resultOnCancel ? Task.CompletedTask : Task.FromCanceled(token);
            var w = new Waiter { Source = new TaskCompletionSource<bool>(), Remaining = seconds, Frame = _frame, Token = token, ResultOnCancel = resultOnCancel };
            Waiters.Add(w);
            return w.Source.Task;
        }

        private static void Pump()
        {
            _frame++;
            float dt = Time.unscaledDeltaTime;
            Clock += dt;
            if (Waiters.Count == 0)
                return;
            foreach (var w in Waiters.ToArray())
            {
                if (w.Frame >= _frame)
                    continue;
                if (w.Token.IsCancellationRequested)
                {
                    Waiters.Remove(w);
                    if (w.ResultOnCancel)
                        w.Source.TrySetResult(true);
                    else
                        w.Source.TrySetCanceled(w.Token);
                    continue;
                }
                w.Remaining -= dt;
                if (w.Remaining <= 0f)
                {
                    Waiters.Remove(w);
                    w.Source.TrySetResult(true);
                }
            }
        }
    }
}
