/*
 * Bitmask helpers on ints, with enum wrappers that unbox the enum to int, apply the int operation,
 * and box the result back to T.
 */
using System;
using System.Linq;

namespace GameCore
{
	public static class FlagExtension
	{
		public static bool HasFlag(int flags, int value)
		{
			// True only when every bit of value is set. Example: flags 5, value 4 gives true, and
			// value 0 always gives true.
			return (flags & value) == value;
		}
		public static int AddFlag(int flags, int value)
		{
			return flags | value;
		}
		public static int RemoveFlag(int flags, int value)
		{
			// Example: RemoveFlag(5, 4) gives 1.
			return flags & ~value;
		}

		public static bool HasFlag<T>(this T flags, T value) where T : Enum
		{
			try
			{
				// Unboxing to int fails for an enum whose underlying type is not int. Here that
				// failure is caught and reported as false.
				return HasFlag((int)(object)flags, (int)(object)value);
			}
			catch
			{
				return false;
			}
		}
		public static T AddFlag<T>(this T flags, T value) where T : Enum
		{
			try
			{
				return (T)(object)AddFlag((int)(object)flags, (int)(object)value);
			}
			catch (Exception ex)
			{
				// The cast failure is rethrown as an ArgumentException with the original exception
				// as its inner exception.
				throw new ArgumentException(string.Format("Could not append value from enumerated type '{0}'.", typeof(T).Name), ex);
			}
		}
		public static T RemoveFlag<T>(this T flags, T value) where T : Enum
		{
			try
			{
				return (T)(object)RemoveFlag((int)(object)flags, (int)(object)value);
			}
			catch (Exception ex)
			{
				throw new ArgumentException(string.Format("Could not remove value from enumerated type '{0}'.", typeof(T).Name), ex);
			}
		}
	}
}
