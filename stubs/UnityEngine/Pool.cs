// Stand-in for UnityEngine.Pool (the Unity engine's object pools): working pools.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public interface IObjectPool<T> where T : class
    {
        void Release(T element);
    }

    public struct PooledObject<T> : IDisposable where T : class
    {
        readonly T m_Object;
        readonly IObjectPool<T> m_Pool;
        internal PooledObject(T value, IObjectPool<T> pool) { m_Object = value; m_Pool = pool; }
        void IDisposable.Dispose() => m_Pool.Release(m_Object);
    }

    public class ObjectPool<T> : IObjectPool<T>, IDisposable where T : class
    {
        readonly Stack<T> m_Stack;
        readonly Func<T> m_Create;
        readonly Action<T> m_OnGet, m_OnRelease, m_OnDestroy;
        readonly bool m_CollectionCheck;
        readonly int m_MaxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            if (createFunc == null) throw new ArgumentNullException(nameof(createFunc));
            if (maxSize <= 0) throw new ArgumentException("Max Size must be greater than 0", nameof(maxSize));
            m_Stack = new Stack<T>(defaultCapacity);
            m_Create = createFunc; m_OnGet = actionOnGet; m_OnRelease = actionOnRelease; m_OnDestroy = actionOnDestroy;
            m_CollectionCheck = collectionCheck; m_MaxSize = maxSize;
        }

        int CountAll { get; set; }
        public int CountInactive => m_Stack.Count;

        public T Get()
        {
            T e;
            if (m_Stack.Count == 0) { e = m_Create(); CountAll++; }
            else e = m_Stack.Pop();
            m_OnGet?.Invoke(e);
            return e;
        }

        public PooledObject<T> Get(out T v) => new(v = Get(), this);

        public void Release(T element)
        {
            if (m_CollectionCheck && m_Stack.Count > 0 && m_Stack.Contains(element))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            m_OnRelease?.Invoke(element);
            if (CountInactive < m_MaxSize) m_Stack.Push(element);
            else { CountAll--; m_OnDestroy?.Invoke(element); }
        }

        public void Clear()
        {
            if (m_OnDestroy != null) foreach (var e in m_Stack) m_OnDestroy(e);
            m_Stack.Clear();
            CountAll = 0;
        }

        public void Dispose() => Clear();
    }

    public class CollectionPool<TCollection, TItem> where TCollection : class, ICollection<TItem>, new()
    {
        static readonly ObjectPool<TCollection> s_Pool = new(() => new TCollection(), null, l => l.Clear());
        public static PooledObject<TCollection> Get(out TCollection value) => s_Pool.Get(out value);
    }

    public class ListPool<T> : CollectionPool<List<T>, T> { }
}
