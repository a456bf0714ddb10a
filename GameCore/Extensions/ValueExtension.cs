using System;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// Formatting of values (format strings that don't throw, TextMeshPro rich-text tags, counts) and small value helpers.
	/// </summary>
	public static class ValueExtension
	{
		public static string TryFormat(this string format, params object[] args)
		{
			if (format == null) return null;
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}

		public static string AddRichTagSpriteName(this string spriteName) => $"<sprite name=\"{spriteName}\">";

		static string ToHex(float v) => Mathf.RoundToInt(Mathf.Clamp01(v) * 255).ToString("X2");

		public static string AddRichTagColor(this string str, Color color) =>
			$"<color=#{ToHex(color.r)}{ToHex(color.g)}{ToHex(color.b)}{ToHex(color.a)}>{str}</color>";

		public static string AddRichTagColorYellow(this string str) => str.AddRichTagColor(Color.yellow);

		public static string AddRichTagColorGrey(this string str) => str.AddRichTagColor(Color.gray);

		public static string AddRichTagAlpha(this string str, float alpha) => $"<alpha=#{ToHex(alpha)}>{str}<alpha=#FF>";

		public static string AddRichTagBold(this string str) => $"<b>{str}</b>";

		public static string AddRichTagItalic(this string str) => $"<i>{str}</i>";

		public static string AddRichTagFontScale(this string str, float scale) => $"<size={Mathf.RoundToInt(scale * 100)}%>{str}</size>";

		/// <summary>
		/// A count for display: up to the given decimals, large counts shortened with K/M/B.
		/// </summary>
		public static string FormatCount(this double value, int digits = 2)
		{
			var format = digits > 0 ? "0." + new string('#', digits) : "0";
			var abs = Math.Abs(value);
			if (abs >= 1e9) return (value / 1e9).ToString(format) + "B";
			if (abs >= 1e6) return (value / 1e6).ToString(format) + "M";
			if (abs >= 1e4) return (value / 1e3).ToString(format) + "K";
			return value.ToString(format);
		}

		public static string FormatCount(this int value, int digits = 2) => ((double)value).FormatCount(digits);

		public static float Ulong2Float(this ulong value) => value;

		public static double Round(this double value, float digits = 0) => Math.Round(value, (int)digits, MidpointRounding.AwayFromZero);

		public static float Round(this float value, float digits = 0) => (float)Math.Round(value, (int)digits, MidpointRounding.AwayFromZero);

		public static int Abs(this int value) => Math.Abs(value);

		public static float Abs(this float value) => Math.Abs(value);

		/// <summary>
		/// Stores the value in a field as well and returns it.
		/// </summary>
		public static T Action<T>(this T value, out T? field) where T : struct
		{
			field = value;
			return value;
		}

		public static T With<T>(this T obj, Action<T> action)
		{
			if (obj != null) action(obj);
			return obj;
		}

		/// <summary>
		/// What func makes of obj (default for null).
		/// </summary>
		public static TResult With<T, TResult>(this T obj, Func<T, TResult> func)
		{
			return obj != null ? func(obj) : default;
		}

		static bool IsNull(object obj) => obj == null || (obj is UnityEngine.Object o && !o);

		public static TResult IfNotNull<T, TResult>(this T obj, Func<T, TResult> func) => IsNull(obj) ? default : func(obj);

		public static void IfNotNull<T>(this T obj, Action<T> action)
		{
			if (!IsNull(obj)) action(obj);
		}

		public static bool Is(this Type type, Type baseType) => type != null && baseType.IsAssignableFrom(type);

		public static bool Is(this object obj, Type type) => obj != null && type.IsInstanceOfType(obj);
	}
}
