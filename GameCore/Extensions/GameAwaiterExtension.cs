/*
 * Lets Unity yield instructions and coroutine enumerators be awaited with async/await, and lets a
 * Task be yielded from a coroutine. An awaited instruction is wrapped in a one-step enumerator and
 * handed to the singleton handler with a callback that sets a local flag. The returned Task
 * completes once TaskUtil.WaitUntil sees that flag.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    public static class GameAwaiterExtension
    {
        private class AwaiterHandler : Singleton<AwaiterHandler>
        {
            public System.Collections.Generic.Dictionary<object, Coroutine> dict = 
                new System.Collections.Generic.Dictionary<object, Coroutine>();
        }

        public static TaskAwaiter GetAwaiter(this YieldInstruction instruction)
        {
            return GetAwaiter(ToIEnumerator(instruction));
        }

        public static TaskAwaiter GetAwaiter(this IEnumerator routine)
        {
            return WaitCoroutine(routine).GetAwaiter();
        }

        /// <summary>
        /// Yields the instruction once, so Unity waits on it as one coroutine step, then the
        /// enumerator ends.
        /// </summary>
        static IEnumerator ToIEnumerator(object instruction)
        {
            yield return instruction;
        }

        public static IEnumerator ToIEnumerator(this Task task)
        {
            while (!task.IsCompleted)
            {
                // Rethrows the task's AggregateException inside the coroutine. While the task is
                // pending, yielding null resumes the loop on the next frame.
                if (task.Exception != null)
                    throw task.Exception;
                yield return null;
            }
            if (task.Exception != null)
                throw task.Exception;
        }

        public static async Task WaitCoroutine(IEnumerator coroutine)
        {
            bool w = false;
            try
            {
                AwaiterHandler.Instance.StartWaitForCoroutine(coroutine, () => { w = true; });
            }
            catch (Exception e)
            {
                // A failure to start is only logged here, not rethrown to the awaiting caller.
                Debug.LogException(e);
            }

            await TaskUtil.WaitUntil(() => w);
        }

        public static async Task WaitCoroutine<T>(Func<T> coroutine) where T : YieldInstruction
        {
            bool w = false;
            try
            {
                AwaiterHandler.Instance.StartWaitForCoroutine(coroutine, () => { w = true; });
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            await TaskUtil.WaitUntil(() => w);
        }
    }
}
