using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// Collection helpers that take a null collection as an empty one and an index out of range as a missing element.
	/// </summary>
	public static class CollectionsExtension
	{
		public static void Foreach<T>(this IEnumerable<T> list, Action<T> action)
		{
			if (list == null) return;
			foreach (var x in list) action(x);
		}

		public static IEnumerable<T> Foreach<T>(this IEnumerable<T> list, Action<T, int> action)
		{
			if (list == null) return null;
			var i = 0;
			foreach (var x in list) action(x, i++);
			return list;
		}

		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> list) => list ?? Enumerable.Empty<T>();

		public static T Elem<T>(this IList<T> list, int index) => list != null && index >= 0 && index < list.Count ? list[index] : default;

		public static char Elem(this string str, int index) => str != null && index >= 0 && index < str.Length ? str[index] : '\0';

		public static T FirstElem<T>(this IEnumerable<T> list) => list == null ? default : list.FirstOrDefault();

		public static T LastElem<T>(this IList<T> list) => list.Elem((list?.Count ?? 0) - 1);

		public static bool IsNullOrEmpty<T>(this IEnumerable<T> list) => list == null || !list.Any();

		public static bool IsNotNullOrEmpty<T>(this IEnumerable<T> list) => !list.IsNullOrEmpty();

		public static bool ContainsAny<T>(this ICollection<T> list, params T[] items) => list != null && items.Any(list.Contains);

		public static string JoinStrings<T>(this IEnumerable<T> list, string separator = ", ") => list == null ? "" : string.Join(separator, list);

		public static string JoinStrings<T>(this IEnumerable<T> list, char separator) => list == null ? "" : string.Join(separator, list);

		public static string JoinStringsIgnoreNullOrEmpty(this IEnumerable<string> list, string separator) =>
			list.EmptyIfNull().Where(x => !string.IsNullOrEmpty(x)).JoinStrings(separator);

		public static string ToLogString<T>(this IEnumerable<T> list) => list == null ? "null" : "[" + list.JoinStrings(", ") + "]";

		public static IEnumerable<TResult> SelectManyOrEmpty<T, TResult>(this IEnumerable<T> list, Func<T, IEnumerable<TResult>> selector) =>
			list.EmptyIfNull().SelectMany(x => selector(x).EmptyIfNull());

		public static IEnumerable<T> TryConcat<T>(this IEnumerable<T> list, IEnumerable<T> other) => list.EmptyIfNull().Concat(other.EmptyIfNull());

		public static IEnumerable<T> TryConcatAll<T>(this IEnumerable<IEnumerable<T>> lists) => lists.SelectManyOrEmpty(x => x);

		public static IEnumerable<T> TryCast<T>(this IEnumerable list) => list == null ? Enumerable.Empty<T>() : list.Cast<object>().Select(x => x is T t ? t : default);

		/// <summary>
		/// Skips null keys; of equal keys the first stays, or the last if overwrite.
		/// </summary>
		public static Dictionary<TKey, TValue> ToDictionarySafe<T, TKey, TValue>(this IEnumerable<T> list, Func<T, TKey> keySelector, Func<T, TValue> valueSelector, bool overwrite = false)
		{
			if (list == null) return null;
			var dict = new Dictionary<TKey, TValue>();
			foreach (var x in list)
			{
				var key = keySelector(x);
				if (key == null || (!overwrite && dict.ContainsKey(key))) continue;
				dict[key] = valueSelector(x);
			}
			return dict;
		}

		public static OrderedDictionary<TKey, TValue> ToOrderedDictionary<T, TKey, TValue>(this IEnumerable<T> list, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
		{
			var dict = new OrderedDictionary<TKey, TValue>();
			foreach (var x in list) dict.Add(keySelector(x), valueSelector(x));
			return dict;
		}

		public static OrderedDictionary<TKey, TValue> ToOrderedDictionarySafe<T, TKey, TValue>(this IEnumerable<T> list, Func<T, TKey> keySelector, Func<T, TValue> valueSelector)
		{
			var dict = new OrderedDictionary<TKey, TValue>();
			foreach (var x in list.EmptyIfNull())
			{
				var key = keySelector(x);
				if (key != null) dict.TryAdd(key, valueSelector(x));
			}
			return dict;
		}

		public static double SumSafe(this IEnumerable<double> list) => list?.Sum() ?? 0;

		public static int MaxSafe<T>(this IEnumerable<T> list, Func<T, int> selector) => list?.Select(selector).DefaultIfEmpty().Max() ?? 0;

		public static double SumSafe<T>(this IEnumerable<T> list, Func<T, double> selector, double defaultValue) => list == null ? defaultValue : list.Sum(selector);

		public static bool AddIfNotContains<T>(this List<T> list, T item)
		{
			if (list == null || list.Contains(item)) return false;
			list.Add(item);
			return true;
		}

		public static bool TrySet<T>(this IList<T> list, int index, T value)
		{
			if (list == null || index < 0 || index >= list.Count) return false;
			list[index] = value;
			return true;
		}

		public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key) =>
			dict != null && key != null && dict.TryGetValue(key, out var value) ? value : default;

		public static void RemoveAtSwapBack<T>(this List<T> list, int index)
		{
			var last = list.Count - 1;
			list[index] = list[last];
			list.RemoveAt(last);
		}

		public static bool TryContains<T>(this IEnumerable<T> list, T item) => list?.Contains(item) == true;

		public static int FindLastIndex<T>(this IList<T> list, Func<T, bool> match)
		{
			for (var i = (list?.Count ?? 0) - 1; i >= 0; i--)
				if (match(list[i])) return i;
			return -1;
		}

		public static int FindIndex<T>(this IList<T> list, Func<T, bool> match)
		{
			for (var i = 0; i < (list?.Count ?? 0); i++)
				if (match(list[i])) return i;
			return -1;
		}

		public static IEnumerable<JToken> DeepChildren(this JToken token) => (token as JContainer)?.Descendants() ?? Enumerable.Empty<JToken>();

		public static Bounds GetMergedBounds(this IEnumerable<Renderer> renderers)
		{
			Bounds? result = null;
			foreach (var r in renderers.EmptyIfNull())
			{
				if (!r) continue;
				if (result is { } b)
				{
					b.Encapsulate(r.bounds);
					result = b;
				}
				else result = r.bounds;
			}
			return result ?? default;
		}
	}
}
