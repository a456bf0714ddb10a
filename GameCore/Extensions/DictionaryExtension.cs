/*
 * Null-tolerant dictionary helpers: reads that return default instead of throwing, lazy insertion
 * of missing entries, additive counters, and a dump of entries in collection-initializer syntax.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	public static class DictionaryExtension
	{
		public static void SetAll<TElem, TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<TElem> list, System.Func<TElem, TKey> keySelector, System.Func<TElem, TValue> valueSelector)
		{
			// Later elements that map to an already used key overwrite the earlier value.
			list.Foreach(elem => dict[keySelector(elem)] = valueSelector(elem));
		}
		public static string ToInitializerString<T1, T2>(this KeyValuePair<T1, T2> t)
		{
			return ToInitializerString(t.Key) + "," + ToInitializerString(t.Value);
		}

		public static string ToInitializerString<T1, T2>(this IDictionary<T1, T2> t)
		{
			// Example: a dictionary holding "hp" to 1.5f yields {"hp",1.5f}, with entries
			// separated by a comma and a newline.
			return string.Join(",\n", t.Select(x => "{" + x.ToInitializerString() + "}"));
		}
		/// <summary>
		/// The generic methods above reach this object overload for each key and value, so strings
		/// get quotes and floats get an f suffix.
		/// </summary>
		private static string ToInitializerString(object obj)
		{
			if (obj is string)
				return "\"" + obj + "\"";
			if (obj is float)
				return obj + "f";
			return (obj == null) ? "null" : obj.ToString();
		}

		public static TValue Set<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key, TValue value)
		{
			// A null key is skipped without storing anything, but the value is still returned, so
			// callers can chain it.
			if (key == null)
				return value;

			dic[key] = value;
			return value;
		}

		public static TValue GetOrSetNew<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key) where TValue : new()
		{
			// A new TValue is constructed only when the key is missing, and it is stored before
			// being returned.
			return dic.GetOrSet(key, () => new TValue());
		}
		public static TValue GetOrSet<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key, System.Func<TValue> defaultValueGetter)
		{
			// A null dictionary or null key returns default and inserts nothing.
			if (key == null || dic == null)
				return default;

			if (dic.TryGetValue(key, out TValue value))
				return value;
			return dic[key] = defaultValueGetter();
		}
		public static TValue GetOrSet<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key, TValue defaultValue)
		{
			if (key == null || dic == null)
				return default;

			if (dic.TryGetValue(key, out TValue value))
				return value;
			return dic[key] = defaultValue;
		}

		/// <summary>
		/// An existing key is left unchanged, unlike the indexer, which would overwrite it.
		/// </summary>
		public static void TryAdd<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key, TValue value)
		{
			if (key == null || dic == null)
				return;

			if (dic.ContainsKey(key))
				return;

			dic.Add(key, value);
		}
		public static TValue TryGetValue<Tkey, TValue>(this IDictionary<Tkey, TValue> dic, Tkey key)
		{
			if (key == null || dic == null)
				return default;

			dic.TryGetValue(key, out TValue value);
			return value;
		}

		public static double Plus(this IDictionary<string, double> dic, string key, double value)
		{
			if (key == null || dic == null)
				return 0;

			// A missing key starts from default, zero. Example: on an empty dictionary,
			// Plus("gold", 5) stores and returns 5, and a second call returns 10.
			var val = dic.TryGetValue(key);
			val += value;
			dic[key] = val;
			return val;
		}
		public static float Plus(this IDictionary<string, float> dic, string key, float value)
		{
			if (key == null || dic == null)
				return 0;

			var val = dic.TryGetValue(key);
			val += value;
			dic[key] = val;
			return val;
		}
		public static int Plus(this IDictionary<string, int> dic, string key, int value)
		{
			if (key == null || dic == null)
				return 0;

			var val = dic.TryGetValue(key);
			val += value;
			dic[key] = val;
			return val;
		}
	}
}
