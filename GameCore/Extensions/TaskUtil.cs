/*
 * Provides async waits polled against Unity time and forwards thread scheduling to ThreadManager.
 * Wait, WaitUnscaled and UpdateForSeconds all build on WaitUntil, which loops until a predicate
 * holds. WaitUntil throws when play mode stops or a timeout passes. Those TaskCanceledExceptions
 * are what TaskExtension's Catch and IgnoreResult drop silently.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    public class TaskUtil
    {
        /// <summary>
        /// The predicate is tested before each pause, so if it already holds, finishAction runs at
        /// once and updateAction never runs; timeout is in real seconds, and only a positive value
        /// enables it.
        /// </summary>
        public static async Task WaitUntil(Func<bool> p, 
            Action updateAction = null, Action finishAction = null, 
            float timeout = -1f, float checkInterval  = -1f)
        {
            float startTimer = Time.realtimeSinceStartup;
            while (!p())
            {
                if (!Application.isPlaying)
                    throw new TaskCanceledException();
                if(timeout > 0 && Time.realtimeSinceStartup > startTimer + timeout)
                    throw new TimeoutException();
                updateAction?.Invoke();
                // Any value other than -1 pauses by milliseconds, e.g. 0.5 gives 500; otherwise it
                // yields once per pass.
                if(checkInterval!=-1)
                    await Task.Delay((int) (checkInterval * 1000));
                else
                    await Task.Yield();
            }

            finishAction?.Invoke();
        }

        public static async Task Wait(float v)
        {
            // Uses scaled time, so a timeScale of 0.5 makes a 1-second wait take 2 real seconds;
            // WaitUnscaled ignores timeScale.
            var t = Time.time + v;
            await WaitUntil(() => Time.time >= t);
        }

        public static async Task WaitUnscaled(float v)
        {
            var t = Time.unscaledTime + v;
            await WaitUntil(() => Time.unscaledTime >= t);
        }

        public static async Task WaitOneFrame()
        {
            await Task.Yield();
        }

        public static async Task WaitForEndOfFrame()
        {
            await Task.Yield();
        }

        public static async Task WaitFrames(int frameCount)
        {
            // Zero or negative counts return without yielding.
            for(int i=0;i<frameCount;++i)
                await WaitOneFrame();
        }

        public static async Task UpdateForSeconds(float sec, Action action)
        {
            var endTime = Time.time + sec;
            // action runs on each pass until time strictly exceeds the end.
            await WaitUntil(() => Time.time > endTime, action);
        }

        public static void EnqueueToMainThread(Action action)
        {
            ThreadManager.EnqueueToMainThread(action);
        }

        public static T WrapToMainThread<T>(Func<T> func) 
            => ThreadManager.WrapToMainThread(func);
        public static async Task<T> WrapToMainThread<T>(Func<Task<T>> func) 
            => await ThreadManager.WrapToMainThread(func);
        public static void WrapToMainThread(Action action) 
            => ThreadManager.WrapToMainThread(action);

        public static bool IsThreadRunning(object id) 
            => ThreadManager.IsThreadRunning(id);

        public static void RestartThreadTask(Func<Task> task, Action<Exception> onError = null) 
            => ThreadManager.RestartThreadTask(task, onError);
        public static void RestartThreadTask(object id, Func<Task> task, Action<Exception> onError = null)
            => ThreadManager.RestartThreadTask(id, task, onError);

        public static void QueueRestartThreadTask(object id, Func<Task> task, Action<Exception> onError=null)
            => ThreadManager.QueueRestartThreadTask(id, task, onError);
    }
}
