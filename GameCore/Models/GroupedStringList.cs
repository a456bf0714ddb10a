/*
 * Holds an ordered list of key/count groups, a multiset of string keys with double counts, whose
 * text form is "key:count|key:count". Add merges into an existing group for the same key, so lists
 * built through Add, AddRange, the constructors and ConcatElements keep one group per key. Remove
 * subtracts and drops a group once its count reaches zero or below. totalCount is a lazily
 * computed sum cached in _totalCount, and every path that changes a count or adds a group clears
 * that cache. The static helpers ConcatElements, Multiply and RemoveElements return new lists and
 * leave their inputs' groups unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// 极度优化过的类，使用时切勿多线程读写！
    /// </summary>
    public class GroupedStringList : IEqualityComparer<GroupedStringList>, IEquatable<GroupedStringList>, IEnumerable<GroupedStringList.Group>
    {
        /// <summary>
        /// Group is a struct, so an element read from this list is a copy; a change only persists
        /// once it is written back with groups[index] = v, as Add and Remove do.
        /// </summary>
        private List<Group> groups = new List<Group>();
        /// <summary>
        /// Null means the sum must be recomputed; SetGroupCount, the appending of a new group and
        /// the indexer setter all reset it to null.
        /// </summary>
        private double? _totalCount;
        public int groupCount => groups.Count;
        /// <summary>
        /// Computed on the first read after a change and then served from the cache; for example,
        /// groups a:2 and b:1.5 give 3.5.
        /// </summary>
        public double totalCount
        {
            get
            {
                if(_totalCount == null)
                {
                    var result = GetTotalCount();
                    _totalCount = result;
                    return result;
                }
                return _totalCount.Value;
            }
        }

        public IReadOnlyList<Group> GetGroups()
        {
            return groups;
        }

        private double GetTotalCount()
        {
            double num = 0;
            for(int i = 0; i < groups.Count; i++)
            {
                num += groups[i].count;
            }
            return num;
        }

        /// <summary>
        /// Passes a null list, which AddRange ignores, so the result is empty.
        /// </summary>
        public GroupedStringList() : this((IList<string>)null) { }

        /// <summary>
        /// Splits on arrayStringSplitter and merges repeated keys through Add, so
        /// "wood:3|stone|wood:2" gives wood 5 and stone 1. A trailing splitter adds nothing,
        /// because the final segment is only parsed when start &lt; length. An empty segment, such
        /// as the middle of "a||b", parses to key "" with count 1. A null string leaves the list
        /// empty.
        /// </summary>
        public GroupedStringList(string str)
        {
            //使用ReadOnlySpan<char>可以避免大量string.Substring调用
            this.groups = new List<Group>();
            if(str == null)
                return;
            var span = str.AsSpan();
            int start = 0;
            for(int i = 0; i < span.Length; i++)
            {
                if(str[i] == arrayStringSplitter)
                {
                    var group = span.Slice(start, i - start);
                    Parse(group, out var key, out var count);
                    this.Add(key, count);
                    start = i + 1;
                }
            }
            if(start < span.Length)
            {
                var group = span.Slice(start, span.Length - start);
                Parse(group, out var key, out var count);
                this.Add(key, count);
            }
        }

        /// <summary>
        /// Both splitters are static and mutable, so changing either one alters parsing and
        /// ToString for every instance at once.
        /// </summary>
        public static char arrayStringSplitter = '|';
        public static char keyCountSplitter = ':';

        /// <summary>
        /// An out-of-range index returns default(Group), whose key is null and count is 0, instead
        /// of throwing; GetKey therefore returns null for such an index.
        /// </summary>
        public Group GetGroup(int index)
        {
            if(index < 0 || index >= groups.Count)
                return default;
            return groups[index];
        }
        public string GetKey(int index)
        {
            return GetGroup(index).key;
        }

        public GroupedStringList(IList<string> value)
        {
            AddRange(value);
        }

        public GroupedStringList(IEnumerable<Group> value)
        {
            AddRange(value);
        }

        public GroupedStringList(string key, double count)
        {
            Add(key, count);
        }

        public struct Group
        {
            public string key { get; set; }
            public double count { get; set; }

            public Group(string key, double count)
            {
                this.key = key;
                this.count = count;
            }

            public override string ToString()
            {
                return $"{key}{GroupedStringList.keyCountSplitter}{count}";
            }
        }

        /// <summary>
        /// Unlike GetGroup, this throws on a bad index. The setter stores the group as given,
        /// without merging it into a group that has the same key, and clears the cached total.
        /// </summary>
        public Group this[int index]
        {
            get
            {
                return groups[index];
            }
            set
            {
                groups[index] = value;
                _totalCount = null;
            }
        }

        /// <summary>
        /// Performs a linear scan with ordinal string equality and returns the first match, or -1
        /// if there is none.
        /// </summary>
        public int FindGroupIndex(string value)
        {
            if(groups == null)
                return -1;

            for(int i = 0; i < groups.Count; i++)
            {
                if(groups[i].key == value)
                    return i;
            }

            return -1;
        }
        public void Add(string value)
        {
            Add(value, 1);
        }
        /// <summary>
        /// A null key is ignored. For an existing key, count is added even when the result is zero
        /// or negative, because only Remove drops groups. A new key is appended at the end.
        /// </summary>
        public void Add(string value, double count)
        {
            if(value == null)
                return;

            var index = FindGroupIndex(value);
            if(index >= 0)
            {
                var v = groups[index];
                SetGroupCount(ref v, v.count + count);
                groups[index] = v;
                return;
            }

            _totalCount = null;
            groups.Add(new Group
            {
                key = value,
                count = count,
            });
        }
        /// <summary>
        /// Keys that are not present are ignored. A count that falls to zero or below removes the
        /// group: with a:3, Remove("a", 2) leaves a:1, and a second Remove("a", 2) drops a.
        /// </summary>
        public void Remove(string value, double count = 1)
        {
            if(value == null)
                return;

            var index = FindGroupIndex(value);
            if(index >= 0)
            {
                var v = groups[index];
                SetGroupCount(ref v, v.count - count);
                if(v.count <= 0)
                {
                    groups.RemoveAtSwapBack(index);
                }
                else
                {
                    groups[index] = v;
                }
            }
        }
        public bool Contains(string value)
        {
            if(value == null)
                return false;
            return FindGroupIndex(value) >= 0;
        }
        /// <summary>
        /// 克隆仅克隆groups，不克隆其它任何东西。
        /// </summary>
        public GroupedStringList Clone()
        {
            var result = new GroupedStringList();
            // ToList builds a new list of struct values, so edits to the clone's groups do not
            // touch this instance. The clone starts with no cached total.
            result.groups = this.groups.ToList();
            return result;
        }

        /// <summary>
        /// Goes through the IEnumerable&lt;Group&gt; constructor, so duplicate keys in the array
        /// are merged by summing their counts.
        /// </summary>
        public static implicit operator GroupedStringList(Group[] value)
        {
            return new GroupedStringList(value);
        }
        /// <summary>
        /// Produces the "key:count|key:count" form that the string constructor reads, using
        /// Group.ToString for each entry.
        /// </summary>
        public override string ToString()
        {
            return string.Join(arrayStringSplitter, this.groups.Select(x => x.ToString()));
        }

        /// <summary>
        /// Groups are matched by position, so a:1|b:2 and b:2|a:1 compare unequal even though they
        /// hold the same groups.
        /// </summary>
        public bool Equals(GroupedStringList x, GroupedStringList y)
        {
            if(x?.groups?.Count != y?.groups?.Count)
                return false;
            for(int i = 0; i < x.groups.Count; i++)
            {
                var a = x.groups[i];
                var b = y.groups[i];
                if(a.key != b.key)
                    return false;
                if(a.count != b.count)
                    return false;
            }
            return true;
        }

        public bool Equals(GroupedStringList other)
        {
            return this.Equals(this, other);
        }

        /// <summary>
        /// XORs the key hash and count hash of every group in this instance, so the result does not
        /// depend on group order.
        /// </summary>
        public int GetHashCode(GroupedStringList obj)
        {
            int hashcode = 0;
            for(int i = 0; i < groups.Count; i++)
            {
                var v = groups[i];
                hashcode ^= v.key.GetHashCode();
                hashcode ^= v.count.GetHashCode();
            }
            return hashcode;
        }

        public IEnumerator<Group> GetEnumerator()
        {
            return ((IEnumerable<Group>)groups).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Yields lazily by index from the live list, so adding or removing groups during iteration
        /// changes what is read rather than throwing.
        /// </summary>
        public IEnumerable<(string key, double count)> GetKeyCountPairs()
        {
            for(int i = 0; i < groups.Count; i++)
            {
                var v = groups[i];
                yield return (v.key, v.count);
            }
        }

        /// <summary>
        /// Each string is parsed as a single "key:count" entry and is not split on
        /// arrayStringSplitter. For example, "a:1|b:2" yields key "a" with count 0, because "1|b:2"
        /// does not parse as a number.
        /// </summary>
        public void AddRange(IEnumerable<string> other)
        {
            if(other == null)
                return;
            foreach(var v in other)
            {
                var span = v.AsSpan();
                Parse(span, out var key, out var count);
                Add(key, count);
            }
        }
        /// <summary>
        /// Text before the first keyCountSplitter is the key and the rest is the count. The count
        /// is parsed with invariant culture, allowing exponents and thousands separators, so
        /// "gold:1,500" gives 1500. An unparsable count becomes 0, and a segment without the
        /// splitter counts as 1.
        /// </summary>
        private void Parse(ReadOnlySpan<char> span, out string key, out double count)
        {
            var index = span.IndexOf(keyCountSplitter);
            if(index >= 0)
            {
                key = span.Slice(0, index).ToString();
                count = double.TryParse(span.Slice(index + 1, span.Length - (index + 1)), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var c) ? c : 0;
            }
            else
            {
                key = span.ToString();
                count = 1;
            }
        }

        public void AddRange(IEnumerable<Group> other)
        {
            if(other == null)
                return;
            foreach(var g in other)
            {
                Add(g.key, g.count);
            }
        }
        /// <summary>
        /// Null inputs contribute nothing, and shared keys are summed: x:1 combined with x:2 and
        /// y:1 gives x:3 and y:1.
        /// </summary>
        public static GroupedStringList ConcatElements(GroupedStringList a, GroupedStringList b)
        {
            var result = new GroupedStringList();
            result.AddRange(a?.groups);
            result.AddRange(b?.groups);
            return result;
        }

        /// <summary>
        /// Scales every count into a new list, so a:2 times 1.5 gives a:3. g is a local copy, so
        /// self's groups stay unchanged, although self's cached total is cleared. A multiplier of 0
        /// keeps every key with count 0.
        /// </summary>
        public static GroupedStringList Multiply(GroupedStringList self, double multiplier)
        {
            if(self == null)
                return null;
            var newoutputs = new GroupedStringList();
            for(var i = 0; i < self.groups.Count; i++)
            {
                var g = self.groups[i];
                self.SetGroupCount(ref g, g.count * multiplier);
                newoutputs.Add(g.key, g.count);
            }
            return newoutputs;
        }

        /// <summary>
        /// Works on a clone, so self is left as it was. A null other returns a plain clone, and a
        /// null self returns null.
        /// </summary>
        public static GroupedStringList RemoveElements(GroupedStringList self, GroupedStringList other)
        {
            if(self == null)
                return null;
            if(other == null)
                return self.Clone();
            var result = self.Clone();
            result.RemoveElements(other);
            return result;
        }

        /// <summary>
        /// Changes only the caller's copy of the group; the caller must store it back into groups
        /// for the change to persist.
        /// </summary>
        private void SetGroupCount(ref Group g, double count)
        {
            g.count = count;
            _totalCount = null;
        }

        /// <summary>
        /// Subtracts each of other's counts through Remove, dropping keys that reach zero or below
        /// and ignoring keys this list lacks.
        /// </summary>
        public void RemoveElements(GroupedStringList other)
        {
            if(other == null)
                return;
            foreach(var g in other)
            {
                this.Remove(g.key, g.count);
            }
        }

        /// <summary>
        /// Repeats each key once for every j below count, so a:2.5 yields a three times and a count
        /// of zero or below yields nothing.
        /// </summary>
        public IEnumerable<string> GetKeys()
        {
            for(int i = 0; i < groups.Count; i++)
            {
                var g = groups[i];
                for(int j = 0; j < g.count; j++)
                {
                    yield return g.key;
                }
            }
        }
    }
}
