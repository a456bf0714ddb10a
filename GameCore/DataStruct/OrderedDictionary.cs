using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GameCore {
    // A dictionary whose keys keep their insertion order and can be read by index.
    // Enumerating goes by index, and Keys/Values are copies, so the dictionary may change meanwhile.
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue> {
        readonly List<TKey> keys = new List<TKey>();
        readonly Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();

        public int Count => keys.Count;
        public bool IsReadOnly => false;

        public TValue this[TKey key] {
            get => dictionary[key];
            set {
                if (!dictionary.ContainsKey(key)) keys.Add(key);
                dictionary[key] = value;
            }
        }

        public TValue this[int index] => dictionary[keys[index]];

        public ICollection<TKey> Keys => keys.ToArray();
        public ICollection<TValue> Values => keys.Select(x => dictionary[x]).ToArray();
        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => Values;

        public void Add(TKey key, TValue value) {
            dictionary.Add(key, value);
            keys.Add(key);
        }

        public bool TryAdd(TKey key, TValue value) {
            if (dictionary.ContainsKey(key)) return false;
            Add(key, value);
            return true;
        }

        public bool Remove(TKey key) => dictionary.Remove(key) && keys.Remove(key);
        public bool ContainsKey(TKey key) => dictionary.ContainsKey(key);
        public bool TryGetValue(TKey key, out TValue value) => dictionary.TryGetValue(key, out value);

        public void Clear() {
            keys.Clear();
            dictionary.Clear();
        }

        public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)dictionary).Contains(item);
        public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int index) {
            foreach (var kv in this) array[index++] = kv;
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            for (var i = 0; i < keys.Count; i++) yield return new KeyValuePair<TKey, TValue>(keys[i], dictionary[keys[i]]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
