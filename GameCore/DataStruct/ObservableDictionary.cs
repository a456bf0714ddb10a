/*
 * Wraps a Dictionary so that each insertion raises onAdd and each removal raises onRemove with the
 * key and value, then raises onChanged. AddRange sets muteChanged so its per-item Add calls stay
 * silent on onChanged, then fires it once at the end. Set replaces a value by a muted Remove
 * followed by an ordinary Add, so listeners see onRemove, then onAdd, then a single onChanged.
 * Reads pass straight through to the inner dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using UnityEngine;

namespace GameCore {
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>> {
        /// <summary>
        /// When true, NotifyChanged does nothing, but onAdd and onRemove still fire.
        /// </summary>
        private bool muteChanged;

        Dictionary<TKey, TValue> dictionary = new Dictionary<TKey, TValue>();
        [HideInInspector]
        public readonly TelvirixAction<TKey, TValue> onAdd = new TelvirixAction<TKey, TValue>();
        [HideInInspector]
        public readonly TelvirixAction<TKey, TValue> onRemove = new TelvirixAction<TKey, TValue>();
        [HideInInspector]
        public readonly TelvirixAction onChanged = new TelvirixAction();

        public TValue this[TKey key] {
            // Throws KeyNotFoundException for a missing key, as Dictionary does, while the setter
            // goes through Set and so raises events.
            get { return dictionary[key]; }
            set { Set(key, value); }
        }

        public ObservableDictionary() { }

        public ObservableDictionary(IEnumerable<KeyValuePair<TKey, TValue>> collection) {
            AddRange(collection);
        }

        public void Set(TKey key, TValue value) {
            if (dictionary.TryGetValue(key, out var old)) {
                muteChanged = true;
                Remove(key);
                muteChanged = false;
                Add(key, value);
            } else {
                Add(key, value);
            }
        }

        /// <summary>
        /// Clear raises onChanged, and a non-null collection raises it a second time through
        /// AddRange.
        /// </summary>
        public void Reset(IEnumerable<KeyValuePair<TKey, TValue>> collection = null) {
            Clear();
            AddRange(collection);
        }

        /// <summary>
        /// A null collection returns at once with no event, but any non-null one, even empty,
        /// raises onChanged exactly once. Keys already present are skipped because Add returns
        /// false for them.
        /// </summary>
        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> collection) {
            if (collection == null) {
                return;
            }

            muteChanged = true;
            foreach (var kv in collection) {
                Add(kv.Key, kv.Value);
            }

            muteChanged = false;
            NotifyChanged();
        }

        public bool Add(TKey key, TValue value) {
            if (dictionary.ContainsKey(key)) {
                return false;
            }

            dictionary.Add(key, value);
            onAdd?.Invoke(key, value);
            NotifyChanged();
            return true;
        }

        void NotifyChanged() {
            if (muteChanged) {
                return;
            }

            onChanged?.Invoke();
        }

        public bool Remove(TKey key) {
            if (dictionary.TryGetValue(key, out var value)) {
                dictionary.Remove(key);
                onRemove?.Invoke(key, value);
                NotifyChanged();
                return true;
            }

            return false;
        }

        public bool ContainsKey(TKey key) => dictionary.ContainsKey(key);

        public void Clear() {
            // onRemove fires for each entry before the entries are dropped, and onChanged follows
            // once even if the dictionary was already empty.
            foreach (var kv in dictionary) {
                onRemove?.Invoke(kv.Key, kv.Value);
            }

            dictionary.Clear();
            NotifyChanged();
        }

        public bool TryGetValue(TKey key, out TValue value) => dictionary.TryGetValue(key, out value);

        /// <summary>
        /// Returns default for a missing key, so a missing key and a stored default value look the
        /// same to the caller.
        /// </summary>
        public TValue TryGetValue(TKey key) => TryGetValue(key, out var res) ? res : default;

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
            return dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => dictionary.GetEnumerator();
    }
}
