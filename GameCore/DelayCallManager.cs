/*
 * Runs callbacks after a delay measured either in frames or in scaled game seconds. The scheduling
 * methods only write a target frame or target time into one of two dictionaries, keyed by the
 * delegate itself. LateUpdate later collects every due entry, removes it and invokes it. Because
 * the delegate is the key, scheduling an equal delegate again replaces its earlier target instead
 * of adding a second call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public class DelayCallManager : Singleton<DelayCallManager>
    {
        /// <summary>
        /// Target Time.time per callback; Time.time stops advancing while the time scale is zero,
        /// so these calls wait during a pause.
        /// </summary>
        [ShowInInspector]
        private Dictionary<Action, float> actionToCallTimeDict = new Dictionary<Action, float>();

        [ShowInInspector]
        private Dictionary<Action, int> actionToCallFrameCountDict = new Dictionary<Action, int>();
        
        /// <summary>
        /// Scratch queue shared by both passes in LateUpdate; each pass empties it before the next
        /// pass starts.
        /// </summary>
        [ShowInInspector]
        private Queue<Action> removingActions = new Queue<Action>();

        /// <summary>
        /// 一帧后调用
        /// </summary>
        /// <param name="action"></param>
        public void SetDelayOneFrameCall(Action action)
        {
            SetDelayFramesCall(1, action);
        }

        /// <summary>
        /// 多少帧后调用
        /// </summary>
        /// <param name="frameCount"></param>
        /// <param name="action"></param>
        public void SetDelayFramesCall(int frameCount, Action action)
        {
            // Example: called on frame 100 with frameCount 1, the target is 101, so the action
            // runs in LateUpdate of frame 101 rather than in the current frame.
            SetActionCallFrameCount(Time.frameCount + frameCount, action);
        }

        /// <summary>
        /// 设置执行时间
        /// </summary>
        /// <param name="frameCount"></param>
        /// <param name="action"></param>
        public void SetActionCallFrameCount(int frameCount, Action action)
        {
            actionToCallFrameCountDict[action] = frameCount;
        }

        /// <summary>
        /// 设置延时
        /// </summary>
        /// <param name="action"></param>
        /// <param name="delaySeconds"></param>
        public void SetDelaySecondsCall(Action action, float delaySeconds)
        {
            SetActionCallTime(action, Time.time + delaySeconds);
        }

        /// <summary>
        /// 设置执行时间
        /// </summary>
        /// <param name="time"></param>
        /// <param name="action"></param>
        public void SetActionCallTime(Action action, float time)
        {
            actionToCallTimeDict[action] = time;
        }

        private void LateUpdate()
        {
            if (actionToCallFrameCountDict.Count > 0)
            {
                // Due entries are only queued here, because removing them from the dictionary
                // inside this foreach would break the enumeration.
                foreach (var kv in actionToCallFrameCountDict)
                {
                    if (Time.frameCount >= kv.Value)
                    {
                        removingActions.Enqueue(kv.Key);
                    }
                }

                while (removingActions.Count > 0)
                {
                    // The entry is removed before Invoke, so a callback that schedules itself
                    // again keeps its fresh entry instead of having it deleted afterwards.
                    var action = removingActions.Dequeue();
                    actionToCallFrameCountDict.Remove(action);
                    action.Invoke();
                }
            }

            if (actionToCallTimeDict.Count > 0)
            {
                foreach (var kv in actionToCallTimeDict)
                {
                    if (Time.time >= kv.Value)
                    {
                        removingActions.Enqueue(kv.Key);
                    }
                }

                while (removingActions.Count > 0)
                {
                    var action = removingActions.Dequeue();
                    actionToCallTimeDict.Remove(action);
                    action.Invoke();
                }
            }
        }
    }
}
