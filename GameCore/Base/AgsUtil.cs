using System;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCore
{
    /// <summary>
    /// Event listening and per-frame updaters tied to the lifetime of an owner (a component or game object).
    /// </summary>
    public static class AgsUtil
    {
        public struct ListenHandle
        {
            public Action remover;
        }

        public static void Log(string message) => Debug.Log(message);

        public static int CombineHash(int a, int b) => unchecked(a * 397 ^ b);

        static GameObject GetGameObject(Object owner) => owner is Component c ? (c ? c.gameObject : null) : owner as GameObject;

        static void OnOwnerDestroy(Object owner, Action action)
        {
            var go = GetGameObject(owner);
            if (go) go.GetOrAddComponent<OnDestroyListener>().AddListener(action);
        }

        public static void ListenEvent(this Object owner, AgsActionBase evt, Action callback)
        {
            evt.AddListener(callback);
            OnOwnerDestroy(owner, () => evt.RemoveListener(callback));
        }

        public static void ListenEvent<T0>(this Object owner, AgsAction<T0> evt, Action<T0> callback)
        {
            evt.AddListener(callback);
            OnOwnerDestroy(owner, () => evt.RemoveListener(callback));
        }

        public static void ListenEvent<T0, T1>(this Object owner, AgsAction<T0, T1> evt, Action<T0, T1> callback)
        {
            evt.AddListener(callback);
            OnOwnerDestroy(owner, () => evt.RemoveListener(callback));
        }

        public static void ListenEvent<T0, T1, T2>(this Object owner, AgsAction<T0, T1, T2> evt, Action<T0, T1, T2> callback)
        {
            evt.AddListener(callback);
            OnOwnerDestroy(owner, () => evt.RemoveListener(callback));
        }

        public static void ListenEvents(this Object owner, Action callback, params AgsActionBase[] evts) =>
            evts.Foreach(x => owner.ListenEvent(x, callback));

        public static void ListenEvents<T0>(this Object owner, Action<T0> callback, params AgsAction<T0>[] evts) =>
            evts.Foreach(x => owner.ListenEvent(x, callback));

        public static void ListenEvents<T0, T1>(this Object owner, Action<T0, T1> callback, params AgsAction<T0, T1>[] evts) =>
            evts.Foreach(x => owner.ListenEvent(x, callback));

        public static ListenHandle ListenEventsForUI(this Object owner, Action action, params AgsActionBase[] evts) =>
            ListenEventsForUI(owner, action, 0, evts);

        /// <summary>
        /// Calls action once, delayFrameCount frames after the last of the events fired (several events in between make one call).
        /// </summary>
        public static ListenHandle ListenEventsForUI(this Object owner, Action action, int delayFrameCount, params AgsActionBase[] evts)
        {
            var removed = false;
            Action call = () =>
            {
                if (!removed && owner) action();
            };
            Action request = () => DelayCallManager.Instance.SetDelayFramesCall(delayFrameCount, call);
            evts.Foreach(x => owner.ListenEvent(x, request));
            return new ListenHandle
            {
                remover = () =>
                {
                    removed = true;
                    evts.Foreach(x => x?.RemoveListener(request));
                }
            };
        }

        public static ListenHandle ListenEventsForUI<T0>(this Object owner, Action<T0> action, params AgsAction<T0>[] evts)
        {
            T0 lastArg = default;
            Action<T0> setArg = x => lastArg = x;
            evts.Foreach(x => x.AddListener(setArg, int.MinValue));
            var listen = ListenEventsForUI(owner, () => action(lastArg), 0, evts);
            return new ListenHandle
            {
                remover = () =>
                {
                    listen.remover();
                    evts.Foreach(x => x?.RemoveListener(setArg));
                }
            };
        }

        static void SetListener<TListener>(Object owner, object key, Action action) where TListener : ListenerComponent
        {
            var go = GetGameObject(owner);
            if (!go) return;
            var listener = go.GetOrAddComponent<TListener>();
            if (action == null)
            {
                listener.RemoveListener(key);
                return;
            }
            listener.SetListener(key, () =>
            {
                if (owner) action();
                else listener.RemoveListener(key);
            });
        }

        static void RemoveListener<TListener>(Object owner, object key) where TListener : ListenerComponent
        {
            var go = GetGameObject(owner);
            var listener = go ? go.GetComponent<TListener>() : null;
            if (listener) listener.RemoveListener(key);
        }

        /// <summary>
        /// Runs action every frame while the owner lives; replaces the updater of the same key.
        /// </summary>
        public static void SetUpdater(this Object owner, object key, Action action) => SetListener<UpdateListener>(owner, key, action);

        public static void RemoveUpdater(this Object owner, object key) => RemoveListener<UpdateListener>(owner, key);

        public static void SetLateUpdater(this Object owner, object key, Action action) => SetListener<LateUpdateListener>(owner, key, action);

        public static void SetIntervalUpdater(this Object owner, object key, float interval, Action action)
        {
            var next = Time.time + interval;
            owner.SetUpdater(key, () =>
            {
                if (Time.time < next) return;
                next = Time.time + interval;
                action();
            });
        }

        static void SetUpdaterForSeconds<TListener>(Object owner, object key, float seconds, Func<float> time, Action action, Action onDone)
            where TListener : ListenerComponent
        {
            var end = time() + seconds;
            SetListener<TListener>(owner, key, () =>
            {
                action?.Invoke();
                if (time() < end) return;
                RemoveListener<TListener>(owner, key);
                onDone?.Invoke();
            });
        }

        public static void SetUpdaterForSeconds(this Object owner, object key, float seconds, Action action = null, Action onDone = null) =>
            SetUpdaterForSeconds<UpdateListener>(owner, key, seconds, () => Time.time, action, onDone);

        public static void SetUpdaterForSecondsUnscaled(this Object owner, object key, float seconds, Action action = null, Action onDone = null) =>
            SetUpdaterForSeconds<UpdateListener>(owner, key, seconds, () => Time.unscaledTime, action, onDone);

        public static void SetLateUpdaterForSecondsUnscaled(this Object owner, object key, float seconds, Action action = null, Action onDone = null) =>
            SetUpdaterForSeconds<LateUpdateListener>(owner, key, seconds, () => Time.unscaledTime, action, onDone);
    }
}
