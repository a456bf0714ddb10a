/*
 * Adds Task helpers that absorb failures. Canceled tasks are dropped silently, while other
 * exceptions go to a handler, to Unity's log or to a default value. Continuations can also be sent
 * to the main thread.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    public static class TaskExtension
    {
        /// <summary>
        /// The returned task completes normally after either branch, unless handleEx itself throws.
        /// </summary>
        public static async Task Catch(this Task task, Action<Exception> handleEx)
        {
            try
            {
                await task;
            }
            catch (TaskCanceledException) { }
            catch (Exception e)
            {
                handleEx(e);
            }
        }

        /// <summary>
        /// Fire-and-forget: async void lets callers skip awaiting, so faults are logged here
        /// instead.
        /// </summary>
        public static async void IgnoreResult(this Task task)
        {
            try
            {
                await task;
            }
            catch (TaskCanceledException) { }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// ContinueWith never rethrows, so faulted or canceled tasks give default(T), e.g. 0 for
        /// int.
        /// </summary>
        public static async Task<T> IgnoreErrors<T>(this Task<T> task)
        {
            T r = default;
            await task.ContinueWith(t =>
            {
                if (t.Status == TaskStatus.RanToCompletion)
                    r = t.Result;
            });
            return r;
        }

        public static Task ContinueWithInMainThread(this Task task, Action<Task> action)
        {
            return task.ContinueWith(t => TaskUtil.EnqueueToMainThread(() => action(t)));
        }

        public static Task ContinueWithInMainThread<T>(this Task<T> task, Action<Task<T>> action)
        {
            return task.ContinueWith(t => TaskUtil.EnqueueToMainThread(() => action(t)));
        }
    }
}
