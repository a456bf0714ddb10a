/*
 * Looks up public methods by name and argument count through a per-type, case-insensitive index,
 * and invokes them with arguments pulled from a callback. Every InvokeMethod overload ends in the
 * seven-argument one, which fills defaults for null optional arguments and wraps failures. Fields
 * are cached per type in the same way, and CopyFields uses that cache. Both caches are static
 * dictionaries shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GameCore
{
	public static class CodeUtility
	{
		static Dictionary<Type, Dictionary<string, MethodInfo[]>> typeMethodCache = new();
		public static Dictionary<Type, Dictionary<string, FieldInfo>> fieldsCache = new();

		static bool IsParams(ParameterInfo param) => param.GetCustomAttributes(typeof(ParamArrayAttribute), false).Length > 0;

		/// <summary>
		/// Yields one key per callable argument count: a shorter count at each parameter with a
		/// default, plus the full count. For Foo(int a, int b = 1, int c = 2) that gives Foo`1,
		/// Foo`2 and Foo`3.
		/// </summary>
		static IEnumerable<string> GetMethodNames(MethodInfo m)
		{
			var ps = m.GetParameters();

			// Methods with optional parameters
			for (var i = 0; i < ps.Length; i++)
			{
				if (!ps[i].HasDefaultValue)
				{
					continue;
				}

				yield return $"{m.Name}`{i}";
			}

			yield return $"{m.Name}`{ps.Length}";
		}

		public static MethodInfo GetMethod(Type type, string funcName, int parameterCount, Type[] paramTypes = null)
		{
			if (type == null)
			{
				return null;
			}

			var methodDict = typeMethodCache.TryGetValue(type);
			if (methodDict == null)
			{
				// Built once per type, with overloads sharing a key grouped together, so foo`1
				// also finds Foo`1.
				typeMethodCache[type] = methodDict = type.GetMethods()
					.SelectMany(m => GetMethodNames(m).Select(x => new { name = x, method = m }))
					.GroupBy(x => x.name)
					.ToDictionary(x => x.Key, x => x.Select(m => m.method).ToArray(), StringComparer.OrdinalIgnoreCase);
			}

			var name = $"{funcName}`{parameterCount}";
			var methods = methodDict.TryGetValue(name);
			MethodInfo m2 = null;
			if (paramTypes != null)
			{
				// An exact parameter-type match wins. A method reached through optional parameters
				// has more parameters than paramTypes, so only the fallback below can pick it.
				m2 = methods?.FirstOrDefault(m => m.GetParameters().Select(x => x.ParameterType).SequenceEqual(paramTypes));
			}

			if (m2 is null)
			{
				m2 = methods?.FirstOrDefault();
			}

			return m2;
		}

		public static Dictionary<string, FieldInfo> GetFieldDict(this Type type)
		{
			if (type == null)
			{
				return null;
			}

			var dict = fieldsCache.TryGetValue(type);
			if (dict is null)
			{
				fieldsCache[type] = dict = type.GetAllFields().ToDictionarySafe(x => x.Name, x => x, true);
			}

			return dict;
		}

		public static void CopyFields(object source, object destination)
		{
			// copy all fields of `source` to `destination`
			foreach (var (key, info) in GetFieldDict(source.GetType()))
			{
				// Fields come from the source's runtime type, so the destination must be that type
				// or derive from it.
				info.SetValue(destination, info.GetValue(source));
			}
		}

		public static object InvokeMethod(Type type, object obj, Command cmd)
		{
			return InvokeMethod(type, obj, cmd.name, cmd.childCount, (i, t) => cmd?.GetChild(i)?.GetValueByType(t));
		}

		public static bool TryInvokeMethod(Type type, string methodName, Type[] paramTypes, object[] args, out object returnValue)
		{
			var success = false;
			returnValue = null;
			try
			{
				returnValue = InvokeMethod(type, methodName, paramTypes, args);
				success = true;
			}
			catch
			{
			}

			return success;
		}

		public static object InvokeMethod(Type type, object obj, string methodName, int parameterCount, Func<int, Type, object> getArg, bool throwError = true)
		{
			return InvokeMethod(type, obj, methodName, parameterCount, null, getArg, throwError);
		}

		public static object InvokeMethod(Type type, string methodName, Type[] paramTypes, object[] args, bool throwError = true)
		{
			// The count is the length of paramTypes, or zero when it is null. An index past the
			// end of args yields null.
			return InvokeMethod(type, null, methodName, paramTypes?.Length ?? 0, paramTypes, (x, _) => x < args.Length ? args[x] : null, throwError);
		}

		public static object InvokeMethod(Type type, object obj, string methodName, int parameterCount, Type[] paramTypes, Func<int, Type, object> getArg, bool throwError = true)
		{
			var method = GetMethod(type, methodName, parameterCount, paramTypes);
			if (method != null)
			{
				var ps = method.GetParameters();
				var arguments = new object[ps.Length];
				for (var i = 0; i < arguments.Length; i++)
				{
					var param = ps[i];
					// getArg is called for every declared parameter, not just parameterCount of
					// them, so a null answer for an optional one takes its default. With Foo(int
					// a, int b = 1) found as Foo`1, b becomes 1.
					var arg = getArg(i, param.ParameterType);

					arguments[i] = arg;
					if (param.HasDefaultValue)
					{
						if (arguments[i] is null)
							arguments[i] = param.DefaultValue;
					}
				}

				try
				{
					return method.Invoke(obj, arguments);
				}
				catch (Exception e)
				{
					// With throwError off, control falls through to return null, which looks the
					// same as a method that returned null.
					if (throwError)
						throw new Exception($"Failed to InvokeMethod: '{GetMethodDebugString(type, methodName, parameterCount, paramTypes)}'. args:'{ArgsToString(arguments)}'\n{e}");
				}
			}
			else
			{
				if (throwError)
					throw new Exception($"Unknown method: '{GetMethodDebugString(type, methodName, parameterCount, paramTypes)}'.");
			}

			return null;
		}

		static string GetMethodDebugString(Type methodDeclaringType, string methodName, int paramCount, Type[] paramTypes)
		{
			return $"({methodDeclaringType}) {GetMethodSignature(methodName, paramCount, paramTypes)}";
		}

		static string GetMethodSignature(string methodName, int paramCount, Type[] paramTypes)
		{
			return $"{methodName}{(paramTypes is null ? $"`{paramCount}" : null)}{(paramTypes is not null ? $"({paramTypes.Select(x => x.Name).JoinStrings(",")})" : null)}";
		}

		static string ArgsToString(object[] args)
		{
			return args.Select(x => x?.ToString()).JoinStrings(", ");
		}
	}
}
