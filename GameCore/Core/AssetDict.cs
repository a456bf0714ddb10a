/*
 * Keeps a per-category, lazily built index from string ids to lists of AssetInfo entries and
 * resolves typed assets from it. The first lookup fills the index from the loadAllInfos delegate
 * when one is set, and otherwise from the manager's per-category infos; ClearCache empties it so
 * the next lookup reloads. Lookups search an id's entries newest first and, on a miss, ask
 * getFallback and append any result to the index. AssetDictBase lets callers clear caches without
 * knowing T.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    public abstract class AssetDictBase
    {
        public string categoryId { get; protected set; }
        public abstract void ClearCache();
    }
    public class AssetDict<T> : AssetDictBase
    {
        [HideInInspector]
        public AssetManager manager { get; private set; }

        [DebugInfo]
        internal string debugInfo  =>dict.Select(x=>$"{x.Key}:{x.Value.Count}").JoinStrings("\n");
        internal Func<string, System.Type, UnityEngine.Object> getFallback;
        internal Dictionary<string, List<AssetInfo>> dict = new();

        public AssetDict(AssetManager manager,string category)
        {
            this.manager = manager;
            this.categoryId = category;
        }

        /// <summary>
        /// Set only after a successful load, so if a loader throws, the next lookup retries the
        /// whole load.
        /// </summary>
        bool allLoaded;
        public override void ClearCache()
        {
            allLoaded = false;
            dict.Clear();
        }
        /// <summary>
        /// The null id makes GetAssets load the index and then return null. The fallback is still
        /// asked with a null id and no error is logged, but Add drops null ids, so nothing extra is
        /// stored.
        /// </summary>
        public void Preload()
        {
            Get(null, false);
        }
        [HideInInspector]
        public Func<Dictionary<string, List<AssetInfo>>> loadAllInfos;

        public virtual T Get(string id, bool logError = true)
        {
            return Get<T>(id, logError);
        }

        /// <summary>
        /// instanced: a copy of the asset of its own, not the shared one
        /// </summary>
        public T Get(string id, bool instanced, bool logError = true)
        {
            var asset = Get(id, logError);
            // The Unity null check skips destroyed objects, and non-Object assets are returned
            // unchanged; the double cast lets a generic T carry the clone.
            return instanced && asset is UnityEngine.Object o && o != null ? (T)(object)UnityEngine.Object.Instantiate(o) : asset;
        }

        public virtual T2 Get<T2>(string id, bool logError = true)
        {
            // Yields default when the lookup finds nothing or the result is not a T2.
            return Get(id, typeof(T2), logError) is T2 t ? t : default;
        }

        public virtual object Get(string id, System.Type type, bool logError = true)
        {
            // Errors are suppressed here so that a miss is reported only once, after the fallback
            // has also been tried.
            object asset = GetNoFallback(id, type, false);
            if (asset != null)
                return asset;
            if (getFallback != null)
            {
                asset = getFallback(id, type);
                if (asset != null)
                    Add(id, new() { loadedAssets = new object[] { asset } });
            }
            if (asset == null && logError)
                Debug.LogError(LocalizationUtil.Localize("没有找到资源：{0}").TryFormat($"{categoryId}/{id}({type.Name})"));
            return asset;
        }

        public virtual T GetNoFallback(string id, bool logError = true)
        {
            return GetNoFallback<T>(id, logError);
        }

        public virtual T2 GetNoFallback<T2>(string id, bool logError = true)
        {
            return GetNoFallback(id, typeof(T2), logError) is T2 t ? t : default;
        }

        public virtual object GetNoFallback(string id, System.Type type, bool logError = true)
        {
            var list = GetAssets(id);
            // Walks backwards so later-added entries shadow earlier ones: with [A, B] under one
            // id, B is asked first and A only if B has nothing of that type.
            for (int i = (list?.Count ?? 0) - 1; i >= 0; i--)
            {
                var asset = list[i].GetAsset(type);
                if (asset != null)
                    return asset;
            }
            return null;
        }
        public List<AssetInfo> GetAssets(string id)
        {
            TryLoadAllInfos();
            return id != null && dict.TryGetValue(id, out var list) ? list : null;
        }
        public void TryLoadAllInfos()
        {
            if (allLoaded)
                return;
            if (loadAllInfos != null)
            {
                // The delegate's dictionary replaces the index wholesale, and its lists are used
                // as returned.
                dict = loadAllInfos();
            }
            else
            {
                dict = new();
                manager.LoadAllAssetInfos(categoryId).Foreach(info => Add(info.id, info));
            }
            allLoaded = true;
        }

        void Add(string id, AssetInfo asset)
        {
            if (id == null)
                return;
            if (!dict.TryGetValue(id, out var list))
            {
                list = new();
                dict.Add(id, list);
            }
            list.Add(asset);
        }

        public IEnumerable<T> GetAll()
        {
            return GetAll<T>();
        }

        public IEnumerable<T2> GetAll<T2>()
        {
            TryLoadAllInfos();
            foreach (var list in dict)
            {
                for (int j = (list.Value?.Count ?? 0) - 1; j >= 0; j--)
                {
                    var av = list.Value[j];
                    if (av.assets != null)
                        foreach (var asset in av.assets)
                        {
                            if (asset is T2 t)
                                yield return t;
                        }
                }
            }
        }

        public IEnumerable<KeyValuePair<string, List<AssetInfo>>> GetAllInfos()
        {
            TryLoadAllInfos();
            // The index is yielded live, so Add or ClearCache during enumeration invalidates the
            // enumerator.
            foreach (var list in dict)
            {
                yield return list;
            }
        }

        public override string ToString()
        {
            return $"{categoryId}({typeof(T).Name}):{dict.Count}";
        }
    }
}
