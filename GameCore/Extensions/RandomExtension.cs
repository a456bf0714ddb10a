using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
	/// <summary>
	/// Random picks from collections; with a System.Random they repeat for the same seed, without one they use UnityEngine.Random.
	/// </summary>
	public static class RandomExtension
	{
		static float NextFloat(Random random) => random != null ? (float)random.NextDouble() : UnityEngine.Random.value;

		static int NextInt(Random random, int max) => random != null ? random.Next(max) : UnityEngine.Random.Range(0, max);

		public static T GetRandomElement<T>(this IEnumerable<T> list, Random random = null)
		{
			var arr = list as IList<T> ?? list?.ToArray();
			return arr == null || arr.Count == 0 ? default : arr[NextInt(random, arr.Count)];
		}

		/// <summary>
		/// The elements in a shuffled order.
		/// </summary>
		public static List<T> Randomize<T>(this IEnumerable<T> list, Random random = null)
		{
			var result = list?.ToList() ?? new List<T>();
			for (var i = result.Count - 1; i > 0; i--)
			{
				var j = NextInt(random, i + 1);
				(result[i], result[j]) = (result[j], result[i]);
			}
			return result;
		}

		/// <summary>
		/// count different elements (or all of them, if fewer).
		/// </summary>
		public static List<T> GetRandomElements<T>(this IEnumerable<T> list, Random random, int count)
		{
			var rest = list?.ToList() ?? new List<T>();
			var result = new List<T>();
			while (result.Count < count && rest.Count > 0)
			{
				var i = NextInt(random, rest.Count);
				result.Add(rest[i]);
				rest.RemoveAt(i);
			}
			return result;
		}

		/// <summary>
		/// An element with a chance in proportion to its weight; default if no weight is above zero.
		/// </summary>
		public static T GetRandomElementByWeight<T>(this IEnumerable<T> list, Func<T, float> getWeight, Random random = null)
		{
			var items = list?.Select(x => (x, w: Math.Max(getWeight(x), 0))).Where(x => x.w > 0).ToList();
			var total = items?.Sum(x => x.w) ?? 0;
			if (total <= 0) return default;
			var r = NextFloat(random) * total;
			foreach (var (x, w) in items)
			{
				if (r < w) return x;
				r -= w;
			}
			return items[^1].x;
		}

		/// <summary>
		/// count different elements picked one after another by weight.
		/// </summary>
		public static List<T> GetRandomElementsByWeight<T>(this IEnumerable<T> list, Func<T, float> getWeight, Random random, int count)
		{
			var rest = list?.Where(x => getWeight(x) > 0).ToList() ?? new List<T>();
			var result = new List<T>();
			while (result.Count < count && rest.Count > 0)
			{
				var index = Enumerable.Range(0, rest.Count).GetRandomElementByWeight(i => getWeight(rest[i]), random);
				result.Add(rest[index]);
				rest.RemoveAt(index);
			}
			return result;
		}
	}
}
