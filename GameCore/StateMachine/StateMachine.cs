/*
 * Keeps named states in a dictionary, tracks the current, last and default state, and switches
 * between them, exiting the old state before entering the new one. States made through CreateState
 * copy the machine's transition-check interval, and the first one created becomes the default.
 * Each Update call runs the current state's update and then checks its transitions. Entering a
 * null state falls back to the default state.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace GameCore
{
    public class StateMachine
    {
        /// <summary>
        /// 检查转换的时间间隔，越小越频繁
        /// </summary>
        public float checkTransitionInterval;

        [ShowMembersInInspector]
        public State currentState { get; private set; }

        public State defaultState { get; private set; }

        public State lastState { get; private set; }

        /// <summary>
        /// Set only while the current state's Exit runs, so a state change requested from inside
        /// Exit is ignored rather than re-entering the machine.
        /// </summary>
        private bool isExitingState;

        [ShowMembersInInspector]
        public Dictionary<string, State> states = new Dictionary<string, State>();

        public readonly AgsAction<State> onEnterState = new AgsAction<State>();

        public State GetState(string id)
        {
            if(id != null && states.TryGetValue(id, out State state))
            {
                return state;
            }
            else
            {
                return null;
            }
        }

        public State GetOrCreateState(string id, Action<State> init = null)
        {
            if(id != null && states.TryGetValue(id, out State state))
            {
                return state;
            }
            else
            {
                return CreateState(id, init);
            }
        }

        public State CreateState(string id, Action<State> init = null)
        {
            var state = new State(id, this);
            state.checkTransitionInterval = this.checkTransitionInterval;
            init?.Invoke(state);
            if(defaultState == null)
            {
                defaultState = state;
            }
            // An existing id is overwritten here; GetOrCreateState avoids this by looking the id
            // up first.
            states[id] = state;
            return state;
        }

        /// <summary>
        /// 设置检查转换的时间间隔
        /// </summary>
        public void SetAllCheckTransitionInterval(float interval)
        {
            checkTransitionInterval = interval;
            foreach(var state in states.Values)
            {
                state.checkTransitionInterval = interval;
            }
        }

        public void SetDefaultState(string id)
        {
            defaultState = GetState(id);
        }

        public void EnterState(string stateId)
        {
            EnterState(GetState(stateId));
        }

        public void EnterState(State state)
        {
            // Asking for the state that is already current does nothing; ForceEnterState exits and
            // re-enters it instead.
            if(currentState == state)
                return;

            ForceEnterState(state);
        }

        public void ForceEnterState(string stateId, bool allowExitCurrentState = true)
        {
            ForceEnterState(GetState(stateId), allowExitCurrentState);
        }

        public void ForceEnterState(State state, bool allowExitCurrentState = true)
        {
            if(isExitingState)
                return;

            lastState = currentState;
            // When false, the old state gets no Exit call but still stops being current.
            if(allowExitCurrentState)
            {
                isExitingState = true;
                try
                {
                    currentState?.Exit();
                }
                finally
                {
                    // The flag is cleared even if Exit throws, so later transitions are not
                    // blocked for good.
                    isExitingState = false;
                }
            }
            currentState = state;
            currentState?.Enter();
            onEnterState.Invoke(currentState);
            // A null target, such as an id not in the dictionary, still fires onEnterState with
            // null, then moves to the default state, which leaves lastState null.
            if(currentState == null && defaultState != null)
            {
                EnterState(defaultState);
            }
        }

        public void Update()
        {
            if(currentState != null)
            {
                currentState.Update();
                // Transitions are checked after the state's own update in the same tick.
                currentState.UpdateTransitions();
            }
        }
    }
}
