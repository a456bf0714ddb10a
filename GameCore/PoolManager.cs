/*
 * Keeps one Unity ObjectPool per prefab Transform so that spawned instances are reused rather than
 * created and destroyed each time. Spawn stores the requested parent and position in shared
 * fields, then takes an instance from the prefab's pool, and the pool's create and get callbacks
 * place it using those fields. A second map records which prefab each live instance came from, so
 * Recycle can return it to the right pool. The static extension methods route calls on a prefab or
 * an instance to the manager's Instance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;

namespace GameCore
{
    public class PoolManager : Singleton<PoolManager>
    {
        protected override bool dontDestroyOnLoad => false;
        /// <summary>
        /// Pools are keyed by the prefab's Transform, so two calls with the same prefab share one
        /// pool.
        /// </summary>
        private readonly Dictionary<Transform, ObjectPool<Transform>> pools = new();
        /// <summary>
        /// Maps each live instance to its source prefab. It is filled on create and get, and
        /// cleared on release and destroy, so only instances currently out of the pool are found
        /// here.
        /// </summary>
        private readonly Dictionary<Transform, Transform> instanceToPrefabDict = new();
        /// <summary>
        /// These two fields are set by Spawn just before each pool.Get, and the pool callbacks read
        /// them. Any Get that does not go through Spawn uses whatever values the last Spawn left
        /// behind.
        /// </summary>
        private Transform spawnParent;
        private Vector3 spawnPosition;

        private void Awake()
        {
            this.SetActive(false);
        }

        public ObjectPool<Transform> GetOrCreatePool(Transform prefab)
        {
            if (pools.TryGetValue(prefab, out var pool))
            {
                return pool;
            }

            return pool = pools[prefab] = new ObjectPool<Transform>(() =>
            {
                var tempTrans = Instantiate(prefab, spawnPosition, Quaternion.identity, spawnParent);
                instanceToPrefabDict[tempTrans] = prefab;
                return tempTrans;
            }, (ins) =>
            {
                // The implicit bool check on a Unity object is false once it has been destroyed,
                // so an instance destroyed while pooled is skipped here rather than re-placed.
                if (ins)
                {
                    ins.SetParent(spawnParent);
                    ins.position = spawnPosition;
                    instanceToPrefabDict[ins] = prefab;
                    ins.SetActive(true);
                }
            }, (ins) =>
            {
                if (ins)
                {
                    instanceToPrefabDict.Remove(ins);
                    ins.SetActive(false);
                }
            }, (ins) =>
            {
                if (ins)
                {
                    instanceToPrefabDict.Remove(ins);
                    // DestroyImmediate removes the object in the same call, rather than at the end
                    // of the frame.
                    DestroyImmediate(ins.gameObject);
                }
            });
        }

        public Transform Spawn(Transform prefab, Vector3 spawnPosition, Transform parent = null)
        {
            if (prefab == null)
            {
                return null;
            }

            spawnParent = parent;
            this.spawnPosition = spawnPosition;
            var pool = GetOrCreatePool(prefab);
            Transform instance = null;
            // An inactive instance that was destroyed by outside code still counts as inactive.
            // Get returns it without re-placing it, and it compares equal to null, so the loop
            // discards it and tries the next one until a live one is found or the pool is empty.
            while (pool.CountInactive > 0)
            {
                instance = pool.Get();
                if (instance != null)
                {
                    break;
                }
            }

            // No live pooled instance was found, so this Get makes the pool call the create
            // callback for a new one.
            if (instance == null)
            {
                instance = pool.Get();
            }

            return instance;
        }

        public void Recycle(Transform instance)
        {
            if (instance == null)
            {
                return;
            }

            // Recycling an instance with no recorded prefab destroys it instead. This covers
            // objects that were never spawned here, and also a second Recycle of an instance
            // already released, because release removes the mapping.
            if (instanceToPrefabDict.TryGetValue(instance, out var prefab))
            {
                GetOrCreatePool(prefab).Release(instance);
            }
            else
            {
                Destroy(instance.gameObject);
            }
        }
    }
/// <summary>
/// 附加工具方法
/// </summary>
internal static class PoolManagerUtil
{
    public static Transform Spawn(this Transform prefab, Transform parent = null)
    {
        // With a parent, the instance spawns at the parent's world position. Without one, it
        // spawns at the origin.
        return Spawn(prefab,parent != null ? parent.position : Vector3.zero, parent);
    }

    public static Transform Spawn(this Transform prefab, Vector3 position, Transform parent = null)
    {
        return Singleton<PoolManager>.Instance.Spawn(prefab, position, parent);
    }

    public static T Spawn<T>(this T prefab) where T : Component
    {
        return Spawn(prefab.transform, (Transform)null).GetComponent<T>();
    }

    public static void Recycle(this Transform instance)
    {
        // When no manager Instance exists, the call does nothing and the instance is left as it
        // is.
        Singleton<PoolManager>.Instance?.Recycle(instance);
    }
}
}
