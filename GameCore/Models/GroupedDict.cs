/*
 * Groups supplied values into lists under every key a selector returns for each one, building the
 * lookup lazily on first use and caching it, so later changes in the supplier are not seen.
 */
using System;
using System.Collections.Generic;

namespace GameCore
{
    public class GroupedDict<TKey, TValue>
    {
        private Func<IEnumerable<TValue>> getConfigs;
        private Func<TValue, IEnumerable<TKey>> getKeys;
        private Dictionary<TKey, List<TValue>> _dict;
        public GroupedDict(Func<IEnumerable<TValue>> getConfigs, Func<TValue, IEnumerable<TKey>> getKeys)
        {
            this.getConfigs = getConfigs;
            this.getKeys = getKeys;
        }

        /// <summary>
        /// The ??= builds the dictionary on the first read through keys, TryGet or Get and reuses
        /// it afterwards.
        /// </summary>
        internal Dictionary<TKey, List<TValue>> dict => _dict ??= GetDict();

        private Dictionary<TKey, List<TValue>> GetDict()
        {
            var result = new Dictionary<TKey, List<TValue>>();
            foreach(var config in getConfigs.Invoke().EmptyIfNull())
            {
                foreach(var key in getKeys.Invoke(config).EmptyIfNull())
                {
                    // Dictionary rejects null keys, so the value is filed only under its other
                    // keys.
                    if(key == null)
                        continue;

                    // A value with keys A and B ends up in both lists.
                    result.GetOrSet(key, () => new()).Add(config);
                }
            }
            return result;
        }
        public IEnumerable<TKey> keys => dict.Keys;

        public bool TryGet(TKey key, out IReadOnlyCollection<TValue> result)
        {
            if(key != null && dict.TryGetValue(key, out var list))
            {
                result = list;
                return true;
            }
            result = default;
            return false;
        }
        /// <summary>
        /// Gives null, not an empty collection, for a null or unknown key.
        /// </summary>
        public IReadOnlyCollection<TValue> Get(TKey key)
        {
            if(!TryGet(key, out var result))
                return null;
            return result;
        }
    }
}
