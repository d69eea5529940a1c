// Stand-in for Unity's player loop, the host's part: one main thread with a SynchronizationContext,
// so that awaits and Progress<T> callbacks come back to it, and frames that run, in order: Time,
// Start, Update, the frame waits of UniTask, tweens, LateUpdate, posted continuations, end-of-frame
// destroys. The start runs frames in real time; tests may run frames with a fixed step.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> Behaviours = new();
        private static readonly List<Object> PendingDestroys = new();
        private static MainThreadContext _context;
        private static double _time;

        /// <summary>UniTask's frame waits and delays, run after Update.</summary>
        public static event Action FrameWaits;

        /// <summary>Tweens, run after the frame waits.</summary>
        public static event Action Tweens;

        public static bool IsMainThread => _context != null && Thread.CurrentThread.ManagedThreadId == _context.ThreadId;

        /// <summary>Makes the calling thread the main thread, with its SynchronizationContext.</summary>
        public static void Initialize()
        {
            _context = new MainThreadContext(Thread.CurrentThread.ManagedThreadId);
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        internal static void Track(MonoBehaviour behaviour)
        {
            lock (Behaviours)
                Behaviours.Add(behaviour);
        }

        internal static void ScheduleDestroy(Object obj)
        {
            lock (PendingDestroys)
                PendingDestroys.Add(obj);
        }

        public static void RunFrame(float deltaTime)
        {
            if (_context == null || !IsMainThread)
                Initialize();
            SynchronizationContext.SetSynchronizationContext(_context);
            Time.deltaTime = deltaTime;
            // Summed in double: a float sum of many frames loses whole frames.
            _time += deltaTime;
            Time.time = (float)_time;
            Time.frameCount++;

            MonoBehaviour[] live = Snapshot();
            foreach (MonoBehaviour behaviour in live)
            {
                if (!behaviour.Started && behaviour.isActiveAndEnabled && !behaviour.Destroyed)
                {
                    behaviour.Started = true;
                    behaviour.Send("Start");
                }
            }
            Each(live, "Update");
            Guard(FrameWaits);
            Guard(Tweens);
            Each(live, "LateUpdate");
            // Continuations posted here run after LateUpdate, while Unity's main-thread context
            // runs its posted work in the Update phase, before LateUpdate.
            _context.Drain();
            DestroyPending();
        }

        /// <summary>Runs frames in real time until the token is cancelled, then sends OnApplicationQuit.</summary>
        public static void Run(CancellationToken cancellationToken, int framesPerSecond = 60)
        {
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!cancellationToken.IsCancellationRequested)
            {
                double now = clock.Elapsed.TotalSeconds;
                // No cap on deltaTime: a long stall gives one long frame, where Unity limits it to
                // Time.maximumDeltaTime.
                RunFrame((float)Math.Max(now - last, 1e-4));
                last = now;
                double wait = 1.0 / framesPerSecond - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0)
                    cancellationToken.WaitHandle.WaitOne(TimeSpan.FromSeconds(wait));
            }
            Quit();
        }

        public static void Quit()
        {
            Each(Snapshot(), "OnApplicationQuit");
        }

        private static MonoBehaviour[] Snapshot()
        {
            lock (Behaviours)
            {
                Behaviours.RemoveAll(b => b.Destroyed);
                return Behaviours.ToArray();
            }
        }

        private static void Each(IEnumerable<MonoBehaviour> behaviours, string message)
        {
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour.isActiveAndEnabled && !behaviour.Destroyed && (message != "Update" && message != "LateUpdate" || behaviour.Started))
                    behaviour.Send(message);
            }
        }

        private static void Guard(Action action)
        {
            if (action == null)
                return;
            foreach (Action handler in action.GetInvocationList().Cast<Action>())
            {
                try
                {
                    handler();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private static void DestroyPending()
        {
            Object[] pending;
            lock (PendingDestroys)
            {
                pending = PendingDestroys.ToArray();
                PendingDestroys.Clear();
            }
            foreach (Object obj in pending)
                Object.DestroyImmediate(obj);
        }

        private sealed class MainThreadContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new();

            public MainThreadContext(int threadId) => ThreadId = threadId;

            public int ThreadId { get; }

            public override void Post(SendOrPostCallback callback, object state) => _queue.Enqueue((callback, state));

            public override void Send(SendOrPostCallback callback, object state)
            {
                if (Thread.CurrentThread.ManagedThreadId == ThreadId)
                {
                    callback(state);
                    return;
                }
                using var done = new ManualResetEventSlim();
                Post(s =>
                {
                    try
                    {
                        callback(s);
                    }
                    finally
                    {
                        done.Set();
                    }
                }, state);
                done.Wait();
            }

            public override SynchronizationContext CreateCopy() => this;

            public void Drain()
            {
                // Work posted while draining runs in this same drain, up to the count cap; Unity
                // runs only what was queued when its drain began and leaves the rest for the next
                // frame.
                for (int i = 0; i < 100000 && _queue.TryDequeue(out (SendOrPostCallback callback, object state) item); i++)
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }
}
