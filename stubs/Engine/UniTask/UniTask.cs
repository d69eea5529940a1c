// Stand-in for Cysharp.Threading.Tasks (UniTask): UniTask, UniTask<T> and UniTaskVoid over Task, so
// that awaits come back to the main thread's SynchronizationContext as Task awaits do; Delay, DelayFrame,
// Yield and NextFrame counted in the loop's time and frames and completed from EngineLoop.FrameWaits.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    /// <summary>
    /// Only Update is defined here, where UniTask has a timing for each phase of the player loop.
    /// </summary>
    public enum PlayerLoopTiming
    {
        Update
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder))]
    public readonly struct UniTask
    {
        private readonly Task _task;

        internal UniTask(Task task) => _task = task;

        public static UniTask CompletedTask => default;

        /// <summary>
        /// A UniTask here may be awaited any number of times, as a Task can, where a real UniTask
        /// may be awaited only once.
        /// </summary>
        public TaskAwaiter GetAwaiter() => (_task ?? Task.CompletedTask).GetAwaiter();

        public void Forget()
        {
            _task?.ContinueWith(t => LoopWaits.Report(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// ignoreTimeScale and delayTiming are ignored: the wait is always counted in Time.time,
        /// which here has no time scale, so both settings count the same.
        /// </summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            float end = Time.time + (float)delayTimeSpan.TotalSeconds;
            return LoopWaits.Add(() => Time.time >= end, cancellationToken);
        }

        public static UniTask DelayFrame(int delayFrameCount)
        {
            int end = Time.frameCount + Math.Max(delayFrameCount, 1);
            return LoopWaits.Add(() => Time.frameCount >= end, default);
        }

        public static UniTask Yield() => DelayFrame(1);

        public static UniTask NextFrame() => DelayFrame(1);

        public static UniTask WhenAll(params UniTask[] tasks) =>
            new(Task.WhenAll(tasks.Select(t => t._task ?? Task.CompletedTask)));

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) =>
            new(Task.WhenAll(tasks.Select(t => t.AsTask())));
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskMethodBuilder<>))]
    public readonly struct UniTask<T>
    {
        private readonly Task<T> _task;

        internal UniTask(Task<T> task) => _task = task;

        internal Task<T> AsTask() => _task ?? Task.FromResult(default(T));

        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    [AsyncMethodBuilder(typeof(AsyncUniTaskVoidMethodBuilder))]
    public readonly struct UniTaskVoid
    {
        public void Forget()
        {
        }
    }

    public struct AsyncUniTaskMethodBuilder
    {
        private AsyncTaskMethodBuilder _inner;

        public static AsyncUniTaskMethodBuilder Create() => new() { _inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new(_inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _inner.SetStateMachine(stateMachine);
        public void SetResult() => _inner.SetResult();
        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    public struct AsyncUniTaskMethodBuilder<T>
    {
        private AsyncTaskMethodBuilder<T> _inner;

        public static AsyncUniTaskMethodBuilder<T> Create() => new() { _inner = AsyncTaskMethodBuilder<T>.Create() };
        public UniTask<T> Task => new(_inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _inner.SetStateMachine(stateMachine);
        public void SetResult(T result) => _inner.SetResult(result);
        public void SetException(Exception exception) => _inner.SetException(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    // An async UniTaskVoid is fire and forget: its exceptions are logged, a cancellation is not.
    public struct AsyncUniTaskVoidMethodBuilder
    {
        private AsyncTaskMethodBuilder _inner;

        public static AsyncUniTaskVoidMethodBuilder Create() => new() { _inner = AsyncTaskMethodBuilder.Create() };
        public UniTaskVoid Task => default;
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => _inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => _inner.SetStateMachine(stateMachine);
        public void SetResult() => _inner.SetResult();
        public void SetException(Exception exception) => LoopWaits.Report(exception);

        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitOnCompleted(ref awaiter, ref stateMachine);

        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine =>
            _inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }

    // The pending waits, checked once a frame after Update; a due wait completes on the main thread.
    internal static class LoopWaits
    {
        private static readonly List<(Func<bool> due, TaskCompletionSource source)> Waits = new();

        static LoopWaits() => EngineLoop.FrameWaits += Tick;

        public static UniTask Add(Func<bool> due, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
                return new UniTask(Task.FromCanceled(cancellationToken));
            var source = new TaskCompletionSource();
            if (cancellationToken.CanBeCanceled)
            {
                CancellationTokenRegistration registration = cancellationToken.Register(() => source.TrySetCanceled(cancellationToken));
                source.Task.ContinueWith(_ => registration.Dispose(), TaskContinuationOptions.ExecuteSynchronously);
            }
            lock (Waits)
                Waits.Add((due, source));
            return new UniTask(source.Task);
        }

        public static void Report(Exception exception)
        {
            if (exception is AggregateException aggregate && aggregate.InnerExceptions.Count == 1)
                exception = aggregate.InnerExceptions[0];
            if (exception is not OperationCanceledException)
                Debug.LogException(exception);
        }

        private static void Tick()
        {
            List<TaskCompletionSource> due = new();
            lock (Waits)
            {
                Waits.RemoveAll(wait =>
                {
                    if (wait.source.Task.IsCompleted)
                        return true;
                    if (!wait.due())
                        return false;
                    due.Add(wait.source);
                    return true;
                });
            }
            foreach (TaskCompletionSource source in due)
                source.TrySetResult();
        }
    }
}
