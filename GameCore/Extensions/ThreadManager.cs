using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// A queue of actions that other threads hand to the main thread; its Update (the frame loop) runs them.
    /// Background tasks kept by id: restarting one drops the result of the older run.
    /// </summary>
    public class ThreadManager : Singleton<ThreadManager>
    {
        static readonly ConcurrentQueue<Action> queue = new();
        static readonly Dictionary<object, Task> runningTasks = new();
        static readonly Dictionary<object, (Func<Task> task, Action<Exception> onError)> queuedTasks = new();
        static Thread mainThread;

        // Before the runner's first frame, the loop's thread is the one that carries a synchronization context.
        static bool isMainThread => mainThread != null ? Thread.CurrentThread == mainThread : SynchronizationContext.Current != null;

        void Awake() => mainThread = Thread.CurrentThread;

        void Update()
        {
            mainThread = Thread.CurrentThread;
            while (queue.TryDequeue(out var action))
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        public static void EnqueueToMainThread(Action action)
        {
            queue.Enqueue(action);
            if (isMainThread) _ = Instance;
        }

        public static T WrapToMainThread<T>(Func<T> func)
        {
            if (isMainThread) return func();
            var result = default(T);
            Exception error = null;
            using var done = new ManualResetEventSlim();
            EnqueueToMainThread(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = e; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null) throw error;
            return result;
        }

        public static void WrapToMainThread(Action action) => WrapToMainThread(() =>
        {
            action();
            return true;
        });

        public static Task<T> WrapToMainThread<T>(Func<Task<T>> func)
        {
            if (isMainThread) return func();
            var source = new TaskCompletionSource<T>();
            EnqueueToMainThread(() =>
            {
                Task<T> task;
                try { task = func(); }
                catch (Exception e) { source.SetException(e); return; }
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted) source.SetException(t.Exception.InnerExceptions);
                    else if (t.IsCanceled) source.SetCanceled();
                    else source.SetResult(t.Result);
                });
            });
            return source.Task;
        }

        public static bool IsThreadRunning(object id)
        {
            lock (runningTasks) return runningTasks.ContainsKey(id);
        }

        public static void RestartThreadTask(Func<Task> task, Action<Exception> onError = null) => RestartThreadTask(task, task, onError);

        public static void RestartThreadTask(object id, Func<Task> task, Action<Exception> onError = null)
        {
            Task run = null;
            lock (runningTasks)
            {
                queuedTasks.Remove(id);
                run = runningTasks[id] = Task.Run(task);
            }
            run.ContinueWith(t =>
            {
                (Func<Task> task, Action<Exception> onError) next = default;
                lock (runningTasks)
                {
                    if (!runningTasks.TryGetValue(id, out var current) || current != run) return;
                    runningTasks.Remove(id);
                    queuedTasks.Remove(id, out next);
                }
                if (t.IsFaulted && onError != null) EnqueueToMainThread(() => onError(t.Exception.GetBaseException()));
                else if (t.IsFaulted) Debug.LogException(t.Exception.GetBaseException());
                if (next.task != null) RestartThreadTask(id, next.task, next.onError);
            });
        }

        /// <summary>
        /// Starts the task now, or after the running task of the same id ends (only the latest queued one runs).
        /// </summary>
        public static void QueueRestartThreadTask(object id, Func<Task> task, Action<Exception> onError = null)
        {
            lock (runningTasks)
            {
                if (runningTasks.ContainsKey(id))
                {
                    queuedTasks[id] = (task, onError);
                    return;
                }
            }
            RestartThreadTask(id, task, onError);
        }
    }
}
