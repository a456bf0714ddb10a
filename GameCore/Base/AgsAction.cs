using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Listeners kept in the order of their execution order (equal orders: in the order added).
    /// </summary>
    public abstract class AgsEventBase
    {
        struct Listener
        {
            public Delegate key;
            public Delegate call;
            public int order;
        }

        readonly List<Listener> listeners = new();

        protected void Add(Delegate key, Delegate call, int? executionOrder)
        {
            if (key == null) return;
            var order = executionOrder ?? 0;
            var i = listeners.Count;
            while (i > 0 && listeners[i - 1].order > order) i--;
            listeners.Insert(i, new Listener { key = key, call = call, order = order });
        }

        protected void Remove(Delegate key)
        {
            var i = listeners.FindIndex(x => Equals(x.key, key));
            if (i >= 0) listeners.RemoveAt(i);
        }

        protected void Set(Delegate key, Delegate call)
        {
            listeners.Clear();
            Add(key, call, null);
        }

        public void Clear() => listeners.Clear();

        protected Delegate[] GetCalls()
        {
            if (listeners.Count == 0) return Array.Empty<Delegate>();
            var result = new Delegate[listeners.Count];
            for (var i = 0; i < result.Length; i++) result[i] = listeners[i].call;
            return result;
        }
    }

    public abstract class AgsActionBase : AgsEventBase
    {
        public void AddListener(Action action, int? executionOrder = null) => Add(action, action == null ? null : Wrap(action), executionOrder);
        public void RemoveListener(Action action) => Remove(action);
        protected abstract Delegate Wrap(Action action);
    }

    public class AgsAction : AgsActionBase
    {
        protected override Delegate Wrap(Action action) => action;
        public void SetListener(Action action) => Set(action, action);

        public void Invoke()
        {
            foreach (Action call in GetCalls())
                try { call(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class AgsAction<T0> : AgsActionBase
    {
        protected override Delegate Wrap(Action action) => new Action<T0>(_ => action());
        public void AddListener(Action<T0> action, int? executionOrder = null) => Add(action, action, executionOrder);
        public void RemoveListener(Action<T0> action) => Remove(action);
        public void SetListener(Action<T0> action) => Set(action, action);

        public void Invoke(T0 arg0)
        {
            foreach (Action<T0> call in GetCalls())
                try { call(arg0); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class AgsAction<T0, T1> : AgsActionBase
    {
        protected override Delegate Wrap(Action action) => new Action<T0, T1>((_, _) => action());
        public void AddListener(Action<T0, T1> action, int? executionOrder = null) => Add(action, action, executionOrder);
        public void RemoveListener(Action<T0, T1> action) => Remove(action);

        public void Invoke(T0 arg0, T1 arg1)
        {
            foreach (Action<T0, T1> call in GetCalls())
                try { call(arg0, arg1); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    public class AgsAction<T0, T1, T2> : AgsActionBase
    {
        protected override Delegate Wrap(Action action) => new Action<T0, T1, T2>((_, _, _) => action());
        public void AddListener(Action<T0, T1, T2> action, int? executionOrder = null) => Add(action, action, executionOrder);
        public void RemoveListener(Action<T0, T1, T2> action) => Remove(action);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2)
        {
            foreach (Action<T0, T1, T2> call in GetCalls())
                try { call(arg0, arg1, arg2); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    /// <summary>
    /// Each listener takes the value (as the listener before it left it) and returns the new value.
    /// </summary>
    public class ProcessValueEvent<TValue> : AgsEventBase
    {
        public void AddListener(Func<TValue, TValue> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<TValue, TValue> func) => Remove(func);
        public void SetListener(Func<TValue, TValue> func) => Set(func, func);

        public TValue Invoke(TValue value)
        {
            foreach (Func<TValue, TValue> call in GetCalls())
                try { value = call(value); } catch (Exception e) { Debug.LogException(e); }
            return value;
        }
    }

    public class ProcessValueEvent<TValue, TArg0> : AgsEventBase
    {
        public void AddListener(Func<TValue, TArg0, TValue> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<TValue, TArg0, TValue> func) => Remove(func);

        public TValue Invoke(TValue value, TArg0 arg0)
        {
            foreach (Func<TValue, TArg0, TValue> call in GetCalls())
                try { value = call(value, arg0); } catch (Exception e) { Debug.LogException(e); }
            return value;
        }
    }

    public class ProcessValueEvent<TValue, TArg0, TArg1> : AgsEventBase
    {
        public void AddListener(Func<TValue, TArg0, TArg1, TValue> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<TValue, TArg0, TArg1, TValue> func) => Remove(func);

        public TValue Invoke(TValue value, TArg0 arg0, TArg1 arg1)
        {
            foreach (Func<TValue, TArg0, TArg1, TValue> call in GetCalls())
                try { value = call(value, arg0, arg1); } catch (Exception e) { Debug.LogException(e); }
            return value;
        }
    }

    /// <summary>
    /// Asks the listeners in order; the first that returns true takes the call over (Invoke returns true and the
    /// caller skips its own work); with none doing so, or none listening, Invoke returns false.
    /// </summary>
    public class InjectEvent : AgsEventBase
    {
        public void AddListener(Func<bool> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<bool> func) => Remove(func);

        public bool Invoke()
        {
            foreach (Func<bool> call in GetCalls())
                if (call()) return true;
            return false;
        }
    }

    public class InjectEvent<TArg0> : AgsEventBase
    {
        public void AddListener(Func<TArg0, bool> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<TArg0, bool> func) => Remove(func);

        public bool Invoke(TArg0 arg0)
        {
            foreach (Func<TArg0, bool> call in GetCalls())
                if (call(arg0)) return true;
            return false;
        }
    }

    public class InjectEvent<TArg0, TArg1> : AgsEventBase
    {
        public void AddListener(Func<TArg0, TArg1, bool> func, int? executionOrder = null) => Add(func, func, executionOrder);
        public void RemoveListener(Func<TArg0, TArg1, bool> func) => Remove(func);

        public bool Invoke(TArg0 arg0, TArg1 arg1)
        {
            foreach (Func<TArg0, TArg1, bool> call in GetCalls())
                if (call(arg0, arg1)) return true;
            return false;
        }
    }
}
