/*
 * Models one node of a state machine: enter, update and exit callbacks plus an ordered list of
 * outgoing transitions. The owning StateMachine is expected to call Enter when the state becomes
 * active, then Update and UpdateTransitions repeatedly; each of those two is throttled by its own
 * interval, measured against Util.time. When UpdateTransitions finds the first transition whose
 * own condition and the target's transitionEnterCondition both pass, Exit records nextStateId,
 * runs the exit callback and asks the machine to enter the target. Time-based transitions compare
 * elapsed time against enterTime, so they depend on Enter having run first.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GameCore
{
    public class State
    {
        public State(string id, StateMachine stateMachine)
        {
            this.id = id;
            this.stateMachine = stateMachine;
        }

        public string id;

        public StateMachine stateMachine { get; private set; }

        public Action update;
        public Action exit;
        public Action enter;

        public string nextStateId { get; private set; }

        public float enterTime;
        public int enterFrameCount;
        /// <summary>
        /// Both local values are only meaningful after Enter has stamped enterTime and
        /// enterFrameCount; before that they measure from zero.
        /// </summary>
        public float localTime => Util.time - enterTime;
        public int localFrameCount => Util.frameCount - enterFrameCount;

        /// <summary>
        /// 更新的时间间隔，越小越频繁
        /// </summary>
        public float updateInterval;

        /// <summary>
        /// 检查转换的时间间隔，越小越频繁
        /// </summary>
        public float checkTransitionInterval;

        /// <summary>
        /// 自动检查转换到的条件
        /// </summary>
        public Func<bool> transitionEnterCondition;

        /// <summary>
        /// 上次检查转换的时间
        /// </summary>
        public float lastCheckTransitionTime { get; private set; }

        /// <summary>
        /// 上次更新的时间
        /// </summary>
        public float lastUpdateTime { get; private set; }

        public List<StateTransition> transitions { get; private set; }

        public void SetTransition(string stateId, float duration)
        {
            // The lambda reads enterTime when it runs, not now, so the timer restarts on every
            // Enter; with duration 2 it passes once 2 seconds have elapsed since the latest entry.
            SetTransition(stateId, () => Util.time - enterTime >= duration);
            // Lowers the check interval so the timeout is not overshot by a long check period:
            // interval 0.5 and duration 0.2 gives 0.2. With the field at its default of 0, any
            // non-negative duration leaves it at 0.
            checkTransitionInterval = Mathf.Min(checkTransitionInterval, duration);
        }

        public void SetTransitionToDefaultState(float duration)
        {
            // With no machine or no default state this passes a null id, which then matches and
            // replaces any transition already stored under null.
            SetTransition(stateMachine?.defaultState?.id, duration);
        }

        public void SetTransitionToDefaultState(Func<bool> condition)
        {
            SetTransition(stateMachine?.defaultState?.id, condition);
        }

        public void SetTransition(string stateId)
        {
            SetTransition(stateId, () => true);
        }

        /// <summary>
        /// A non-null condition adds a transition or replaces the one for the same id in place,
        /// keeping its priority slot; a null condition removes it. The list is dropped to null once
        /// emptied, which UpdateTransitions treats as having no transitions.
        /// </summary>
        public void SetTransition(string stateId, Func<bool> condition)
        {
            if(condition != null)
            {
                transitions ??= new List<StateTransition>();
                var transition = new StateTransition(stateId, condition);
                int index = FindTransitionIndex(stateId);
                if(index >= 0)
                {
                    transitions[index] = transition;
                }
                else
                {
                    transitions.Add(transition);
                }
            }
            else
            {
                int index = FindTransitionIndex(stateId);
                if(index >= 0)
                {
                    transitions?.RemoveAt(index);
                }
                if(transitions?.Count == 0)
                {
                    transitions = null;
                }
            }
        }

        /// <summary>
        /// 查找转换的下标，如果不存在则返回-1
        /// </summary>
        int FindTransitionIndex(string stateId)
        {
            if(transitions == null)
                return -1;

            for(int i = 0; i < transitions.Count; i++)
            {
                // Plain string equality; only the first match is returned, and SetTransition keeps
                // at most one entry per id.
                if(transitions[i].stateId == stateId)
                {
                    return i;
                }
            }
            return -1;
        }

        public void Enter()
        {
            enterTime = Util.time;
            enterFrameCount = Util.frameCount;
            InvokeAction(enter);
        }

        public void Update()
        {
            // lastUpdateTime starts at 0, so the first call runs only once Util.time has reached
            // updateInterval; an interval of 0 runs it on every call.
            if(Util.time - lastUpdateTime >= updateInterval)
            {
                InvokeAction(update);
                lastUpdateTime = Util.time;
            }
        }

        public void UpdateTransitions()
        {
            if(Util.time - lastCheckTransitionTime >= checkTransitionInterval)
            {
                if(transitions != null)
                {
                    // List order is priority: the loop stops at the first transition that passes,
                    // so later ones are not evaluated in that round.
                    for(int i = 0; i < transitions.Count; i++)
                    {
                        var transition = transitions[i];
                        if(transition == null)
                            continue;

                        // Transitions whose target GetState returns null for are skipped rather
                        // than taken.
                        var nextState = stateMachine.GetState(transition.stateId);
                        if(nextState == null)
                            continue;
                        
                        bool allow = true;

                        // 检查当前状态的转换条件
                        if(transition.enterCondition != null && !transition.enterCondition())
                            allow = false;

                        // 检查目标状态的转换条件
                        if(nextState.transitionEnterCondition != null && !nextState.transitionEnterCondition())
                            allow = false;

                        if(allow)
                        {
                            Exit(transition.stateId);
                            break;
                        }
                    }
                }

                // The timestamp advances even when nothing fires, so a condition is rechecked only
                // after another full interval.
                lastCheckTransitionTime = Util.time;
            }
        }

        public void Exit(string nextStateId = null)
        {
            // Stored before the exit callback runs so that callback can read where the machine is
            // heading.
            this.nextStateId = nextStateId;
            InvokeAction(exit);
            // The callback runs before the machine switches state; with no machine the state just
            // exits without entering anything.
            stateMachine?.ForceEnterState(nextStateId, false);
        }

        void InvokeAction(Action action)
        {
            if(action == null)
                return;

            action();
        }

        public override string ToString()
        {
            return id;
        }
    }

    /// <summary>
    /// 状态转换
    /// </summary>
    public class StateTransition
    {
        public StateTransition(string stateId, Func<bool> enterCondition)
        {
            this.stateId = stateId;
            this.enterCondition = enterCondition;
        }

        public string stateId;

        /// <summary>
        /// 进入该状态的条件
        /// </summary>
        public Func<bool> enterCondition;
    }
}
