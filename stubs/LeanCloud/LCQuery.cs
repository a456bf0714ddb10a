// Stand-in for LeanCloud (the LeanCloud storage client, LeanCloud.Storage): LCQuery<T>, run over the JSON files
// that LCStore keeps under Application.persistentDataPath/.leancloud/<ClassName>/.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LeanCloud.LiveQuery;
using Newtonsoft.Json.Linq;

namespace LeanCloud.Storage
{
    public class LCQuery<T> where T : LCObject
    {
        readonly List<Func<JObject, bool>> conditions = new List<Func<JObject, bool>>();
        readonly HashSet<string> include = new HashSet<string>();
        readonly HashSet<string> select = new HashSet<string>();
        string orderKey;
        bool descending;
        int skip;
        int limit = -1;

        readonly string className;

        public LCQuery(string className)
        {
            this.className = className;
        }

        LCQuery<T> Where(string key, Func<List<object>, bool> test)
        {
            conditions.Add(json => test(Values(json[key])));
            return this;
        }

        // A field's values: the elements of an array, else the value itself; objects count by their id.
        static List<object> Values(JToken token)
        {
            var value = token == null ? null : LCStore.Decode(token);
            return value is List<object> list ? list.Select(Key).ToList() : new List<object> { Key(value) };
        }

        static object Key(object value) => value switch
        {
            LCObject obj => obj.ObjectId,
            string s => s,
            bool b => b,
            DateTime d => d.ToUniversalTime(),
            IConvertible n => Convert.ToDouble(n),
            _ => value,
        };

        static List<object> Keys(IEnumerable values) => values.Cast<object>().Select(Key).ToList();

        public LCQuery<T> WhereEqualTo(string key, object value) => Where(key, x => x.Contains(Key(value)));
        public LCQuery<T> WhereNotEqualTo(string key, object value) => Where(key, x => !x.Contains(Key(value)));
        public LCQuery<T> WhereContainedIn(string key, IEnumerable values) => Where(key, x => x.Intersect(Keys(values)).Any());
        public LCQuery<T> WhereContainsAll(string key, IEnumerable values) => Where(key, x => Keys(values).All(x.Contains));
        public LCQuery<T> WhereContains(string key, string subString) => Where(key, x => x.OfType<string>().Any(s => s.Contains(subString)));
        public LCQuery<T> WhereStartsWith(string key, string prefix) => Where(key, x => x.OfType<string>().Any(s => s.StartsWith(prefix)));

        public LCQuery<T> Include(string key)
        {
            include.Add(key);
            return this;
        }

        public LCQuery<T> Select(string key)
        {
            select.Add(key);
            return this;
        }

        public LCQuery<T> OrderByAscending(string key)
        {
            (orderKey, descending) = (key, false);
            return this;
        }

        public LCQuery<T> OrderByDescending(string key)
        {
            (orderKey, descending) = (key, true);
            return this;
        }

        public LCQuery<T> Skip(int value)
        {
            skip = value;
            return this;
        }

        public LCQuery<T> Limit(int value)
        {
            limit = value;
            return this;
        }

        List<JObject> Matching() => LCStore.LoadAll(className).Where(x => conditions.All(c => c(x))).ToList();

        public Task<int> Count() => LCStore.Run(() => Matching().Count);

        public Task<List<T>> Find() => LCStore.Run(() =>
        {
            IEnumerable<JObject> found = Matching();
            if (orderKey != null)
            {
                Func<JObject, object> key = x => Values(x[orderKey]).FirstOrDefault();
                found = descending ? found.OrderByDescending(key, Order.instance) : found.OrderBy(key, Order.instance);
            }
            found = found.Skip(skip);
            if (limit >= 0) found = found.Take(limit);
            return found.Select(x => (T)LCStore.Build(className, x, include, select)).ToList();
        });

        public async Task<T> First()
        {
            var saved = limit;
            limit = 1;
            var found = await Find();
            limit = saved;
            return found.FirstOrDefault();
        }

        public Task<LCLiveQuery> Subscribe() => Task.FromResult(new LCLiveQuery());

        class Order : IComparer<object>
        {
            public static readonly Order instance = new Order();

            public int Compare(object a, object b)
            {
                if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
                if (a is double x && b is double y) return x.CompareTo(y);
                if (a is DateTime d && b is DateTime e) return d.CompareTo(e);
                return string.CompareOrdinal(a.ToString(), b.ToString());
            }
        }
    }
}
