/*
 * Keeps a HashSet for use at run time and mirrors it into the values list, which Unity serializes
 * in its place. OnBeforeSerialize copies the set into the list, and OnAfterDeserialize rebuilds
 * the set from that list, so duplicate entries in the list collapse into one. The collection
 * interfaces forward to the inner set, and the ISerializable and IDeserializationCallback members
 * forward to the HashSet's own implementations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;

namespace GameCore {
    [Serializable]
    public class SerializableHashSet<T> : ISerializationCallbackReceiver, ICollection<T>, IEnumerable<T>, IEnumerable, IReadOnlyCollection<T>, ICollection, ISerializable, IDeserializationCallback {
        [SerializeField]
        private List<T> values = new List<T>();

        private HashSet<T> hashSet = new HashSet<T>();

        public SerializableHashSet() { }

        // Create a constructor for passing the collection variable to this class. In this constructor, we are adding the elements of the passed collection into the new HashSet.
        public SerializableHashSet(IEnumerable<T> collection) {
            // A null collection throws when it is enumerated.
            foreach (var item in collection) {
                Add(item);
            }
        }

        /// <inheritdoc />
        public void OnAfterDeserialize() {
            hashSet = new HashSet<T>(values);
        }

        /// <inheritdoc />
        public void OnBeforeSerialize() {
            values = hashSet.ToList();
        }

        /// <inheritdoc />
        public int Count => hashSet.Count;

        /// <inheritdoc />
        public bool IsReadOnly => ((ICollection<T>)hashSet).IsReadOnly;

        /// <inheritdoc />
        public bool IsSynchronized => ((ICollection)(object)hashSet).IsSynchronized;

        /// <inheritdoc />
        public object SyncRoot => ((ICollection)(object)hashSet).SyncRoot;

        /// <inheritdoc />
        public void Add(T item) {
            // Adding an item already present leaves the set unchanged, and the bool that
            // HashSet.Add returns is dropped.
            hashSet.Add(item);
        }

        /// <inheritdoc />
        public void Clear() {
            hashSet.Clear();
        }

        /// <inheritdoc />
        public bool Contains(T item) {
            return hashSet.Contains(item);
        }

        /// <inheritdoc />
        public void CopyTo(T[] array, int arrayIndex) {
            hashSet.CopyTo(array, arrayIndex);
        }

        /// <inheritdoc />
        public bool Remove(T item) {
            return hashSet.Remove(item);
        }

        /// <inheritdoc />
        public IEnumerator<T> GetEnumerator() {
            return hashSet.GetEnumerator();
        }

        /// <inheritdoc />
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return hashSet.GetEnumerator();
        }

        /// <inheritdoc />
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            // Writes the inner HashSet's data into info and does not touch the values list.
            hashSet.GetObjectData(info, context);
        }

        /// <inheritdoc />
        public void OnDeserialization(object sender) {
            hashSet.OnDeserialization(sender);
        }

        /// <inheritdoc />
        public void CopyTo(Array array, int index) {
            ((ICollection)(object)hashSet).CopyTo(array, index);
        }
    }
}
