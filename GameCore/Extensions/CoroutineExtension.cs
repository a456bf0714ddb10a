/*
 * Extension methods that start Unity coroutines on a MonoBehaviour for common waits, per-frame
 * loops, animator waits, typing and value tweens, each finishing by invoking an optional callback.
 * Most Start* methods build an IEnumerator from a matching static method and hand it to
 * CheckAndStartCoroutine, which declines to start on a null or inactive object and then returns
 * null. Restart* methods go through CheckAndRestartCoroutine instead: it keeps an id-to-Coroutine
 * dictionary in a CoroutineHandler component and stops the coroutine stored under an id before
 * starting and storing its replacement. So at most one coroutine per id is tracked at a time, and
 * callers can cancel it with TryStopCoroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;


namespace GameCore
{
    public static class CoroutineExtension
    {
        /// <summary>
        /// Cache keyed by exact float value: WaitForSeconds(0.5f) called twice returns the same
        /// instance, while 0.5f and 0.50001f get separate entries. Entries are never removed.
        /// </summary>
        public static Dictionary<float, WaitForSeconds> waitForSecondsCache = new Dictionary<float, WaitForSeconds>();

        public static WaitForSeconds WaitForSeconds(float seconds)
        {
            // On a miss, the assignment expression both stores the new instance and yields it as
            // the result.
            return waitForSecondsCache.TryGetValue(seconds, out var val) ? val : (waitForSecondsCache[seconds] = new(seconds));
        }


        #region 协程的基础功能


        /// <summary>
        /// The IEnumerator is only started inside the lambda, after any coroutine already stored
        /// under this id has been stopped.
        /// </summary>
        public static Coroutine RestartCoroutine(this MonoBehaviour handler, object id, IEnumerator routine) => CheckAndRestartCoroutine(handler, id, () => handler.StartCoroutine(routine));

        /// <summary>
        /// 只记录一个协程对象. 
        /// </summary>
        public static Coroutine RestartCoroutine(this MonoBehaviour handler, ref Coroutine co, IEnumerator routine)
        {
            // The caller's ref field is the only record, so restarting stops the previous run
            // before overwriting it. Unlike the id-based overloads, there is no check for an
            // inactive GameObject here.
            if (co != null)
                handler.StopCoroutine(co);
            co = handler.StartCoroutine(routine);
            return co;
        }

        public static Coroutine RestartCoroutine(this MonoBehaviour handler, object id, System.Func<Coroutine> routine) => CheckAndRestartCoroutine(handler, id, routine);


        /// <summary>
        /// Returns null instead of throwing when either the routine or the handler is null.
        /// </summary>
        public static Coroutine Start(this IEnumerator routine, MonoBehaviour handler) => routine is not null && handler is not null ? handler.StartCoroutine(routine) : null;

        public static void Stop(this Coroutine coroutine, MonoBehaviour handler)
        {
            if (coroutine is not null && handler is not null)
                handler.StopCoroutine(coroutine);
        }
        #endregion


        #region 通用的协程
        /// <summary>
        /// Polls task.IsCompleted every frame; a faulted or cancelled task also counts as
        /// completed, so onFinished runs in those cases too.
        /// </summary>
        public static Coroutine RestartWaitUntil(this MonoBehaviour handler, object id, Task task, System.Action onFinished = null) => CheckAndRestartCoroutine(handler, id, () => StartWaitUntil(handler, () => task.IsCompleted, onFinished));

        public static Coroutine RestartWaitUntil(this MonoBehaviour handler, object id, System.Func<bool> predicate, System.Action onFinished = null) => CheckAndRestartCoroutine(handler, id, () => StartWaitUntil(handler, predicate, onFinished));

        public static Coroutine StartWaitUntil(this MonoBehaviour handler, System.Func<bool> predicate, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitFor(predicate, onFinished));

        /// <summary>
        /// The predicate is checked before the first yield, so if it is already true, onFinished
        /// runs synchronously inside the StartCoroutine call.
        /// </summary>
        public static IEnumerator WaitFor(System.Func<bool> gotoFinishedIfTrue, System.Action onFinished)
        {
            while (!gotoFinishedIfTrue())
                yield return null;

            onFinished?.Invoke();
        }



        public static Coroutine RestartWaitForSeconds(this MonoBehaviour handler, object id, float time, System.Action onFinished = null) => CheckAndRestartCoroutine(handler, id, () => StartWaitForSeconds(handler, time, onFinished));

        /// <summary>
        /// <para>等待一段时间. 会受到缩放影响. </para>
        /// </summary>
        public static Coroutine StartWaitForSeconds(this MonoBehaviour handler, float time, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForSeconds(time, false, onFinished));

        /// <summary>
        /// 等待一段时间. 不会受到缩放影响. 
        /// </summary>
        public static Coroutine StartWaitForSecondsUnscaled(this MonoBehaviour handler, float time, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForSeconds(time, true, onFinished));


        public static IEnumerator WaitForSeconds(float time, System.Action onFinished)
        {
            return WaitForSeconds(time, false, onFinished);
        }
        /// <summary>
        /// Counts down with per-frame delta time rather than yielding a UnityEngine.WaitForSeconds.
        /// For example, time 0.1 with frames of 0.016 needs seven subtractions before the timer
        /// drops to -0.012, and onFinished runs on the frame after the seventh yield. Zero or
        /// negative time invokes onFinished at once without yielding.
        /// </summary>
        public static IEnumerator WaitForSeconds(float time, bool unscaled, System.Action onFinished)
        {
            float timer = time;
            while (timer > 0f)
            {
                // Chosen per frame, so unscaled keeps counting while Time.timeScale is 0.
                timer -= unscaled ? Time.unscaledDeltaTime : Time.deltaTime;
                yield return null;
            }

            onFinished?.Invoke();
        }



        /// <summary>
        /// onFinished runs after the current frame has finished rendering, not in the normal Update
        /// order.
        /// </summary>
        public static Coroutine StartWaitForEndOfFrame(this MonoBehaviour handler, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForEndOfFrame(onFinished));

        public static IEnumerator WaitForEndOfFrame(System.Action onFinished)
        {
            yield return new WaitForEndOfFrame();
            onFinished?.Invoke();
        }


        /// <summary>
        /// onFinished runs after the next physics step, which may be in this frame or a later one
        /// depending on the fixed timestep.
        /// </summary>
        public static Coroutine StartWaitForFixedUpdate(this MonoBehaviour handler, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForFixedUpdate(onFinished));
        public static IEnumerator WaitForFixedUpdate(System.Action onFinished)
        {
            yield return new WaitForFixedUpdate();
            onFinished?.Invoke();
        }




        public static Coroutine RestartUpdateForSecondsUnscaled(this MonoBehaviour handler, object id, float duration, System.Action action, System.Action onFinished = null) => CheckAndRestartCoroutine(handler, id, () => StartUpdateForSecondsUnscaled(handler, duration, action, onFinished));

        public static Coroutine StartUpdateForSecondsUnscaled(this MonoBehaviour handler, float duration, System.Action action, System.Action onFinished = null) => handler.CheckAndStartCoroutine(UpdateForSeconds(duration, action, () => Time.unscaledDeltaTime, onFinished));

        public static Coroutine RestartUpdateForSeconds(this MonoBehaviour handler, object id, float duration, System.Action action, System.Action onFinished = null) => CheckAndRestartCoroutine(handler, id, () => StartUpdateForSeconds(handler, duration, action, onFinished));

        public static Coroutine StartUpdateForSeconds(this MonoBehaviour handler, float duration, System.Action action, System.Action onFinished = null) => handler.CheckAndStartCoroutine(UpdateForSeconds(duration, action, () => Time.deltaTime, onFinished));


        /// <summary>
        /// The countdown is subtracted before action runs, so action runs at least once for any
        /// positive duration; zero or negative duration skips action and invokes onFinished
        /// immediately. getDeltaTime lets callers pick scaled or unscaled time.
        /// </summary>
        public static IEnumerator UpdateForSeconds(float duration, System.Action action, System.Func<float> getDeltaTime, System.Action onFinished = null)
        {
            float t = duration;
            while (t > 0)
            {
                t -= getDeltaTime();
                action?.Invoke();
                yield return null;
            }
            onFinished?.Invoke();
        }





        /// <summary>
        /// The loop never ends on its own; keep the returned Coroutine to stop it, or it runs until
        /// the handler is disabled or destroyed.
        /// </summary>
        public static Coroutine StartUpdate(this MonoBehaviour handler, System.Action action) => handler.CheckAndStartCoroutine(Update(action));

        public static IEnumerator Update(System.Action action)
        {
            while (true)
            {
                action?.Invoke();
                yield return null;
            }
        }




        public static Coroutine StartUpdateUntil(this MonoBehaviour handler, System.Func<bool> until, System.Action action) => handler.CheckAndStartCoroutine(UpdateUntil(until, action));
        /// <summary>
        /// The condition is tested before each action, so if until is already true, action never
        /// runs. No completion callback exists.
        /// </summary>
        public static IEnumerator UpdateUntil(System.Func<bool> until, System.Action action)
        {
            while (!until())
            {
                action?.Invoke();
                yield return null;
            }
        }



        public static Coroutine StartLateUpdate(this MonoBehaviour handler, System.Action action) => handler.CheckAndStartCoroutine(LateUpdate(action));

        /// <summary>
        /// Each iteration waits for end of frame first, so the first action runs at the end of the
        /// frame the coroutine was started in.
        /// </summary>
        public static IEnumerator LateUpdate(System.Action action)
        {
            while (true)
            {
                yield return new WaitForEndOfFrame();
                action?.Invoke();
            }
        }



        public static Coroutine StartWaitForAnimatorCurrentStateEnd(this MonoBehaviour handler, Animator animator, System.Action onFinished = null)
        {
            return handler.CheckAndStartCoroutine(WaitForAnimatorCurrentStateEnd(animator, onFinished));
        }

        /// <summary>
        /// The two initial yields give the Animator time to apply a state change made just before
        /// this call; without them layer 0 could still report the previous state. A looping state
        /// passes normalizedTime 1 at the end of its first cycle, which also ends the wait.
        /// </summary>
        public static IEnumerator WaitForAnimatorCurrentStateEnd(Animator animator, System.Action onFinished)
        {
            yield return null;
            yield return null;
            // Only layer 0 is inspected, and the animator is not checked for destruction here.
            while (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                yield return null;

            onFinished?.Invoke();
        }

        public static Coroutine StartPlayAnimationAndWaitForEnd(this MonoBehaviour handler, Animator animator, int stateHash, System.Action onFinished = null)
        {
            return handler.CheckAndStartCoroutine(PlayAndWaitForStateEnd(animator, stateHash, onFinished));
        }
        public static Coroutine StartPlayAnimationAndWaitForEnd(this MonoBehaviour handler, Animator animator, string stateName, System.Action onFinished = null)
        {
            return handler.CheckAndStartCoroutine(PlayAndWaitForStateEnd(animator, Animator.StringToHash(stateName), onFinished));
        }

        /// <summary>
        /// A null or destroyed animator ends the coroutine at once and onFinished is never invoked.
        /// Play restarts the state from normalized time 0 on layer 0.
        /// </summary>
        public static IEnumerator PlayAndWaitForStateEnd(Animator animator, int stateHash, System.Action onFinished)
        {
            if (!animator) yield break;
            animator.Play(stateHash, 0, 0f);

            yield return null;
            yield return null;
            // The wait also ends early when layer 0 moves to another state or the animator is
            // destroyed; onFinished is still invoked in those cases.
            while (animator && animator.GetCurrentAnimatorStateInfo(0).shortNameHash == stateHash && animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                yield return null;

            onFinished?.Invoke();
        }





        public static Coroutine StartWaitForFrames(this MonoBehaviour handler, int frameCount, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForFrames(frameCount, onFinished));
        /// <summary>
        /// Yields exactly count frames, e.g. 3 means onFinished runs on the third frame after
        /// start; zero or negative runs it immediately.
        /// </summary>
        public static IEnumerator WaitForFrames(int count, System.Action onFinished)
        {
            for (int i = count; i > 0; i--)
                yield return null;
            onFinished?.Invoke();
        }



        public static Coroutine StartWaitForCoroutine(this MonoBehaviour handler, IEnumerator routine, System.Action onFinished) => handler.CheckAndStartCoroutine(WaitForCoroutine(routine, onFinished));
        public static IEnumerator WaitForCoroutine(IEnumerator routine, System.Action onFinished)
        {
            // Yielding an IEnumerator makes Unity run it as a nested routine and resume only when
            // it has finished.
            yield return routine;
            onFinished?.Invoke();
        }





        public static Coroutine StartWaitForCoroutines(this MonoBehaviour handler, IEnumerator[] coroutines, System.Action onFinished = null) => handler.CheckAndStartCoroutine(WaitForCoroutines(handler, coroutines, onFinished));

        /// <summary>
        /// Runs the routines one after another, not in parallel: each is started on the handler and
        /// must finish before the next starts.
        /// </summary>
        public static IEnumerator WaitForCoroutines(MonoBehaviour handler, IEnumerator[] coroutines, System.Action onFinished)
        {
            foreach (var c in coroutines)
                yield return handler.StartCoroutine(c);
            onFinished?.Invoke();
        }


        public static Coroutine StartWaitForCoroutine<T>(this MonoBehaviour handler, System.Func<T> coroutineGetter, System.Action onFinished = null) where T : YieldInstruction => handler.CheckAndStartCoroutine(WaitForCoroutine<T>(coroutineGetter, onFinished));
        /// <summary>
        /// The getter is called when the coroutine first runs, not when it is started, so the yield
        /// instruction is created at that moment.
        /// </summary>
        public static IEnumerator WaitForCoroutine<T>(System.Func<T> coroutineGetter, System.Action onFinished) where T : YieldInstruction
        {
            yield return coroutineGetter();
            onFinished?.Invoke();
        }



        public static Coroutine StartWaitForCoroutines<T>(this MonoBehaviour handler, params System.Func<T>[] coroutineGetters) where T : YieldInstruction => handler.CheckAndStartCoroutine(WaitForCoroutines<T>(coroutineGetters, null));
        public static Coroutine StartWaitForCoroutines<T>(this MonoBehaviour handler, System.Func<T>[] coroutineGetters, System.Action onFinished = null) where T : YieldInstruction => handler.CheckAndStartCoroutine(WaitForCoroutines<T>(coroutineGetters, onFinished));
        /// <summary>
        /// Each getter is invoked only after the previous instruction has completed, so the waits
        /// are sequential and their total time is the sum.
        /// </summary>
        static IEnumerator WaitForCoroutines<T>(System.Func<T>[] coroutineGetters, System.Action onFinished) where T : YieldInstruction
        {
            foreach (var c in coroutineGetters)
                yield return c();
            onFinished?.Invoke();
        }


        public static Coroutine StartTypingEffect(this MonoBehaviour handler, string text, System.Action<string> resultGetter, System.Func<float> typingSpeedSetter, System.Action onFinisthed = null) => handler.CheckAndStartCoroutine(TypingEffect(text, resultGetter, typingSpeedSetter, onFinisthed));
        /// <summary>
        /// typingEffectSpeed is characters per second and timer is the fraction of the text shown.
        /// With 20 characters at speed 10, the text takes 2 seconds, so each 0.016-second frame
        /// adds 0.008. A null resultGetter ends at once without calling onFinisthed.
        /// </summary>
        public static IEnumerator TypingEffect(string text, System.Action<string> resultGetter, System.Func<float> typingSpeedSetter, System.Action onFinisthed = null)
        {
            if (resultGetter == null)
            {
                yield break;
            }
            float typingEffectSpeed = 10;
            float timer = 0;
            while (timer <= 1f)
            {
                // Re-read every frame so speed can change mid-effect. The floor of 0.001 keeps
                // text.Length / typingEffectSpeed from dividing by zero.
                if (typingSpeedSetter != null) typingEffectSpeed = Mathf.Max(typingSpeedSetter(), 0.0010f);
                // For empty text the divisor is 0, so a positive deltaTime makes timer infinite
                // and the loop ends after one pass.
                timer += Time.deltaTime / (text.Length / typingEffectSpeed);
                // The loop continues while timer is at most 1, so the final call receives a
                // fraction above 1.
                resultGetter(text.Lerp(0, text.Length, timer));
                yield return null;
            }
            onFinisthed?.Invoke();
        }






        /// <summary>
        /// Every Start* tween below fixes its start and end values in lambdas and uses scaled
        /// Time.deltaTime. Where no curve is given, a linear 0-to-1 AnimationCurve is used.
        /// </summary>
        public static Coroutine StartAnimateRect(this MonoBehaviour starter, Rect startValue, Rect endValue, float duration, System.Action<Rect> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Rect>(() => startValue, () => endValue, duration, () => Time.deltaTime, (s, e, t) => RectExtension.Lerp(s, e, t), AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));



        public static Coroutine StartAnimateColor(this MonoBehaviour starter, Color startValue, Color endValue, float duration, System.Action<Color> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Color>(() => startValue, () => endValue, duration, () => Time.deltaTime, Color.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));



        /// <summary>
        /// The getters are re-invoked every frame, so a moving target such as another object's
        /// position is followed while the tween runs.
        /// </summary>
        public static Coroutine StartAnimateVector3(this MonoBehaviour starter, System.Func<Vector3> startValueGetter, System.Func<Vector3> endValueGetter, float duration, System.Action<Vector3> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Vector3>(startValueGetter, endValueGetter, duration, () => Time.deltaTime, Vector3.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));
        public static Coroutine StartAnimateVector3(this MonoBehaviour starter, Vector3 startValue, System.Func<Vector3> endValueGetter, float duration, System.Action<Vector3> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Vector3>(() => startValue, endValueGetter, duration, () => Time.deltaTime, Vector3.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));

        public static Coroutine StartAnimateVector3(this MonoBehaviour starter, Vector3 startValue, Vector3 endValue, float duration, System.Action<Vector3> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Vector3>(() => startValue, () => endValue, duration, () => Time.deltaTime, Vector3.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));
        public static Coroutine StartAnimateVector3(this MonoBehaviour starter, Vector3 startValue, Vector3 endValue, float duration, AnimationCurve curve, System.Action<Vector3> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<Vector3>(() => startValue, () => endValue, duration, () => Time.deltaTime, Vector3.Lerp, curve, onGetValue, onFinished));



        /// <summary>
        /// Interpolation is done in float and rounded each frame, so intermediate values jump in
        /// whole steps.
        /// </summary>
        public static Coroutine StartAnimateInt(this MonoBehaviour starter, int startValue, int endValue, float duration, System.Action<int> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<int>(() => startValue, () => endValue, duration, () => Time.deltaTime, (s, e, t) => Mathf.RoundToInt(Mathf.Lerp(s, e, t)), AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));






        /// <summary>
        /// getDeltaTime lets the caller pass Time.unscaledDeltaTime or a custom clock.
        /// </summary>
        public static Coroutine StartAnimateFloat(this MonoBehaviour starter, float startValue, float endValue, float duration, System.Func<float> getDeltaTime, System.Action<float> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<float>(() => startValue, () => endValue, duration, getDeltaTime, Mathf.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));

        public static Coroutine StartAnimateFloat(this MonoBehaviour starter, float startValue, float endValue, float duration, System.Func<float> getDeltaTime, AnimationCurve curve, System.Action<float> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<float>(() => startValue, () => endValue, duration, getDeltaTime, Mathf.Lerp, curve, onGetValue, onFinished));

        public static Coroutine StartAnimateFloat(this MonoBehaviour starter, float startValue, float endValue, float duration, System.Action<float> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<float>(() => startValue, () => endValue, duration, () => Time.deltaTime, Mathf.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));
        public static Coroutine StartAnimateFloat(this MonoBehaviour starter, float startValue, float endValue, float duration, AnimationCurve curve, System.Action<float> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<float>(() => startValue, () => endValue, duration, () => Time.deltaTime, Mathf.Lerp, curve, onGetValue, onFinished));



        public static IEnumerator AnimateFloat(float startValue, float endValue, float duration, System.Action<float> onGetValue, System.Action onFinished = null)
        {
            // Yields the inner enumerator so it runs nested inside whatever coroutine drives this
            // one.
            yield return AnimateValue<float>(() => startValue, () => endValue, duration, () => Time.deltaTime, Mathf.Lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished);
        }





        public static Coroutine StartAnimate<T>(this MonoBehaviour starter, T startValue, T endValue, float duration, System.Func<float> getDeltaTime, System.Func<T, T, float, T> lerp, System.Action<T> onGetValue, System.Action onFinished = null) => starter.CheckAndStartCoroutine(AnimateValue<T>(() => startValue, () => endValue, duration, getDeltaTime, lerp, AnimationCurve.Linear(0, 0, 1, 1), onGetValue, onFinished));
        /// <summary>
        /// Returns immediately, without onFinished, if any delegate argument is null; curve itself
        /// is not checked. Start and end are read again through their getters every frame.
        /// </summary>
        public static IEnumerator AnimateValue<T>(System.Func<T> startValue, System.Func<T> endValue, float duration, System.Func<float> deltaTime, System.Func<T, T, float, T> lerpMethod, AnimationCurve curve, System.Action<T> onGetValue, System.Action onFinished = null)
        {
            if (lerpMethod is null || onGetValue is null || deltaTime is null || startValue is null || endValue is null) yield break;
            // Clamping duration keeps timer / duration from dividing by zero. A zero duration then
            // finishes after one frame.
            duration = Mathf.Max(duration, 0.00001f);
            float timer = 0;
            // This initial value is overwritten before it is ever passed to onGetValue.
            T result = startValue();

            // Timer advances before evaluation, so curve(0) is never sampled and the last pass
            // uses a ratio above 1. With duration 1 and 0.25-second frames, onGetValue receives
            // ratios 0.25, 0.5, 0.75, 1.0 and 1.25, and the curve decides how the final value is
            // treated.
            while (timer <= duration)
            {
                timer += deltaTime();
                float t = curve.Evaluate(timer / duration);
                result = lerpMethod(startValue(), endValue(), t);
                onGetValue(result);
                yield return null;
            }
            onFinished?.Invoke();
        }



        #endregion


        #region 扩展功能
        /// <summary>
        /// Component that holds the id-to-Coroutine map. Every Restart* call and TryStopCoroutine
        /// that resolves to the same component shares one map, so ids must be unique among those
        /// callers.
        /// </summary>
        class CoroutineHandler : MonoBehaviour
        {
            public Dictionary<object, Coroutine> dict = new();
        }
        /// <summary>
        /// Unity's == on a destroyed MonoBehaviour compares equal to null, and starting a coroutine
        /// on an inactive GameObject is refused. Both cases return null, so callers must allow for
        /// a null Coroutine.
        /// </summary>
        public static Coroutine CheckAndStartCoroutine(this MonoBehaviour starter, IEnumerator routine)
        {
            if (starter == null || starter.gameObject.activeInHierarchy == false) return null;
            return starter.StartCoroutine(routine);
        }




        /// <summary>
        /// Animates 0 to 1 over duration, handy for driving any normalized progress.
        /// </summary>
        public static Coroutine RestartAnimateFloat(this MonoBehaviour starter, object id, float duration, System.Action<float> onGetValue, System.Action onFinished = null) => CheckAndRestartCoroutine(starter, id, () => StartAnimateFloat(starter, 0, 1, duration, () => Time.deltaTime, onGetValue, onFinished));

        public static Coroutine RestartAnimateFloat(this MonoBehaviour starter, object id, float startValue, float endValue, float duration, System.Func<float> getDeltaTime, System.Action<float> onGetValue, System.Action onFinished = null) => CheckAndRestartCoroutine(starter, id, () => StartAnimateFloat(starter, startValue, endValue, duration, getDeltaTime, onGetValue, onFinished));

        public static Coroutine RestartAnimateFloat(this MonoBehaviour starter, object id, float startValue, float endValue, float duration, System.Func<float> getDeltaTime, AnimationCurve curve, System.Action<float> onGetValue, System.Action onFinished = null) => CheckAndRestartCoroutine(starter, id, () => StartAnimateFloat(starter, startValue, endValue, duration, getDeltaTime, curve, onGetValue, onFinished));


        public static Coroutine RestartAnimateFloat(this MonoBehaviour starter, object id, float startValue, float endValue, float duration, System.Action<float> onGetValue, System.Action onFinished = null) => CheckAndRestartCoroutine(starter, id, () => StartAnimateFloat(starter, startValue, endValue, duration, onGetValue, onFinished));
        public static Coroutine RestartAnimateFloat(this MonoBehaviour starter, object id, float startValue, float endValue, float duration, AnimationCurve curve, System.Action<float> onGetValue, System.Action onFinished = null) => CheckAndRestartCoroutine(starter, id, () => StartAnimateFloat(starter, startValue, endValue, duration, curve, onGetValue, onFinished));

        /// <summary>
        /// Adds the CoroutineHandler component if it is missing. The stopped entry is left in the
        /// dictionary; a later restart with the same id stops it again before starting anew.
        /// </summary>
        public static void TryStopCoroutine(this MonoBehaviour starter, object id)
        {
            var dict = starter.GetOrAddComponent<CoroutineHandler>().dict;

            var co = dict.TryGetValue(id);
            if (co != null) starter.StopCoroutine(co);
        }

        /// <summary>
        /// An inactive or destroyed starter returns null and leaves the stored entry untouched.
        /// Stopping the old coroutine before starting the new one keeps two runs under one id from
        /// ever overlapping.
        /// </summary>
        static Coroutine CheckAndRestartCoroutine(this MonoBehaviour starter, object id, System.Func<Coroutine> startCoroutine)
        {
            if (starter == null || starter.gameObject.activeInHierarchy == false) return null;
            var dict = starter.GetOrAddComponent<CoroutineHandler>().dict;

            var co = dict.TryGetValue(id);
            if (co != null) starter.StopCoroutine(co);

            co = startCoroutine();
            // Stored even when startCoroutine returned null, so the id then maps to no running
            // coroutine.
            dict[id] = co;
            return co;

        }
        #endregion
    }
}
