/*
 * Wraps a HashSet so that each item actually added raises onAdd and each item actually removed
 * raises onRemove, followed by onChanged. AddRange mutes onChanged for its per-item Add calls and
 * fires it once afterwards. Clear reports each item through onRemove before emptying the set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore;
using UnityEngine;

namespace GameCore {
    public class ObservableHashSet<T> : IEnumerable<T> {
        private bool muteChanged;

        HashSet<T> hashSet = new HashSet<T>();
        [HideInInspector]
        public readonly TelvirixAction<T> onAdd = new TelvirixAction<T>();
        [HideInInspector]
        public readonly TelvirixAction<T> onRemove = new TelvirixAction<T>();
        [HideInInspector]
        public readonly TelvirixAction onChanged = new TelvirixAction();

        public ObservableHashSet() { }

        public ObservableHashSet(IEnumerable<T> collection) {
            AddRange(collection);
        }

        /// <summary>
        /// When collection is non-null this produces two onChanged calls, one from Clear and one
        /// from AddRange.
        /// </summary>
        public void Reset(IEnumerable<T> collection = null) {
            Clear();
            AddRange(collection);
        }

        /// <summary>
        /// A null collection returns with no event, while any non-null one, even empty or made only
        /// of items already present, ends with one onChanged.
        /// </summary>
        public void AddRange(IEnumerable<T> collection) {
            if (collection == null) {
                return;
            }

            muteChanged = true;
            foreach (var item in collection) {
                Add(item);
            }

            muteChanged = false;
            NotifyChanged();
        }

        public bool Add(T item) {
            // HashSet.Add returns false for an item already present, and in that case no event
            // fires.
            var res = hashSet.Add(item);
            if (res) {
                onAdd?.Invoke(item);
                NotifyChanged();
            }

            return res;
        }

        void NotifyChanged() {
            if (muteChanged) {
                return;
            }

            onChanged?.Invoke();
        }

        public bool Remove(T item) {
            var res = hashSet.Remove(item);
            if (res) {
                onRemove?.Invoke(item);
                NotifyChanged();
            }

            return res;
        }

        public bool Contains(T item) => hashSet.Contains(item);

        /// <summary>
        /// onRemove fires for every item before the set is emptied, and onChanged fires once even
        /// when the set was already empty.
        /// </summary>
        public void Clear() {
            foreach (var item in hashSet) {
                onRemove?.Invoke(item);
            }

            hashSet.Clear();
            NotifyChanged();
        }

        public IEnumerator<T> GetEnumerator() => hashSet.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => hashSet.GetEnumerator();
    }
}
