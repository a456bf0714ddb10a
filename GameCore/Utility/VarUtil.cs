/*
 * Extension methods that tie behaviour to a Var's value. When adds an onChanged listener that runs
 * trueAction on entering a condition and falseAction on leaving it, only on transitions. WhenNot
 * negates the condition. WhenNotDefault and every Listen overload use WhenNot with IsDefault,
 * which subscribes a handler while the Var holds a non-default value and unsubscribes it on return
 * to default. IntervalUpdate uses the same pattern to attach a throttled updater to a host entity.
 * Nothing runs until the Var next changes.
 */
using System;

namespace GameCore {
    public static partial class VarUtil {
        #region Var
        #region WhenNot
        /// <summary>
        /// Defaults to a one-second interval on battle time.
        /// </summary>
        public static void IntervalUpdate<T>(this Var<T> va, Entity host, Action action) {
            IntervalUpdate(va, host, 1, true, action);
        }

        public static void IntervalUpdate<T>(this Var<T> va, Entity host, bool useBattleTime, Action action) {
            IntervalUpdate(va, host, 1, useBattleTime, action);
        }

        public static void IntervalUpdate<T>(this Var<T> va, Entity host, float interval, Action action) {
            IntervalUpdate(va, host, interval, true, action);
        }

        // declare: useBattleTime -> battle cooldown.
        public static void IntervalUpdate<T>(this Var<T> va, Entity host, float interval, bool useBattleTime, Action action) {
            // Starting at float.MinValue makes the first tick fire at once.
            float lastTime = float.MinValue;
            // Starts from Util.time and then advances only by its own accumulated deltas, and only
            // while the updater is registered.
            var time = Util.time;
            Action intervalAction = () => {
                // With battle time the clock stands still outside battle; otherwise it always
                // advances by deltaTime.
                time += useBattleTime ? Util.isBattling ? Util.deltaTime : 0 : Util.deltaTime;
                // With interval 1 and deltaTime 0.016, this fires about every 63 ticks.
                if (time - lastTime >= interval) {
                    lastTime = time;
                    action();
                }
            };
            // The same delegate instance is added and removed so the host can match it. time and
            // lastTime live in the closure, so re-adding resumes the old count instead of firing
            // at once.
            va.WhenNot(IsDefault, () => { host.AddUpdater(intervalAction); }, () => { host.RemoveUpdater(intervalAction); });
        }

        /// <summary>
        /// Var 值改动时, 不满足 condition, 执行 trueAction 一次. 满足 condition, 执行 falseAction 一次.
        /// </summary>
        public static void WhenNot<T>(this Var<T> va, Func<T, bool> condition, Action trueAction, Action falseAction = null) {
            va.When(v => !condition(v), trueAction, falseAction);
        }

        public static void When<T>(this Var<T> va, Func<T, bool> condition, Action trueAction, Action falseAction) {
            // Null means no transition yet, so the first change always runs one action. A first
            // default value therefore runs the remove side before any add.
            bool? state = null;
            Action<T, T> action = (v, prev) => {
                if (condition(v)) {
                    // Written as !(state == true) so that both null and false pass.
                    if (!(state == true)) {
                        trueAction?.Invoke();
                        state = true;
                    }
                }
                else {
                    if (!(state == false)) {
                        falseAction?.Invoke();
                        state = false;
                    }
                }
            };

            // A null Var or a null onChanged registers nothing, with no error.
            va?.onChanged?.AddListener(action);
        }
        #endregion

        #region Listen // Var 处于某个状态时, 监听 Event
        /// <summary>
        /// Var 不处于默认状态时, 监听 Event, 状态消失后取消监听
        /// </summary>
        public static void Listen<TVar, TValue>(this Var<TVar> va, ProcessValueEvent<TValue> evt, Func<TValue, TValue> func, int? executionOrder = null) {
            // The same func goes to both add and remove so the remove can find it; executionOrder
            // applies only when adding.
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar, TValue, TArg0>(this Var<TVar> va, ProcessValueEvent<TValue, TArg0> evt, Func<TValue, TArg0, TValue> func, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar, TValue, TArg0, TArg1>(this Var<TVar> va, ProcessValueEvent<TValue, TArg0, TArg1> evt, Func<TValue, TArg0, TArg1, TValue> func, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar>(this Var<TVar> va, InjectEvent evt, Func<bool> func, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar, TArg0>(this Var<TVar> va, InjectEvent<TArg0> evt, Func<TArg0, bool> func, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar, TArg0, TArg1>(this Var<TVar> va, InjectEvent<TArg0, TArg1> evt, Func<TArg0, TArg1, bool> func, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(func, executionOrder); }, () => { evt.RemoveListener(func); });
        }

        public static void Listen<TVar>(this Var<TVar> va, AgsAction evt, Action action, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(action, executionOrder); }, () => { evt.RemoveListener(action); });
        }

        public static void Listen<TVar, TArg0>(this Var<TVar> va, AgsAction<TArg0> evt, Action<TArg0> action, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(action, executionOrder); }, () => { evt.RemoveListener(action); });
        }

        public static void Listen<TVar, TArg0, TArg1>(this Var<TVar> va, AgsAction<TArg0, TArg1> evt, Action<TArg0, TArg1> action, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(action, executionOrder); }, () => { evt.RemoveListener(action); });
        }

        public static void Listen<TVar, TArg0, TArg1, TArg2>(this Var<TVar> va, AgsAction<TArg0, TArg1, TArg2> evt, Action<TArg0, TArg1, TArg2> action, int? executionOrder = null) {
            va.WhenNot(IsDefault, () => { evt.AddListener(action, executionOrder); }, () => { evt.RemoveListener(action); });
        }
        #endregion
        #endregion

        #region NotNull/Null
        /// <summary>
        /// Shorthand for WhenNot(IsDefault, ...): trueAction runs on changing to a non-default
        /// value and falseAction on changing back.
        /// </summary>
        public static void WhenNotDefault<TVar>(this Var<TVar> va, Action trueAction, Action falseAction = null) {
            va.WhenNot(IsDefault, trueAction, falseAction);
        }
        #endregion
    }
}
