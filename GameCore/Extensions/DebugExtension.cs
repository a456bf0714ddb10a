/*
 * Logs any number of values to the Unity console as one tab-separated line, taking the first
 * UnityEngine.Object among them as the log context.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;

namespace GameCore
{
	public static class DebugExtension
	{
		public static void print(params object[] args)
		{
			// A null argument array becomes a single "null" entry, so the join and the context
			// lookup still run.
			args = args ?? new object[] { "null" };
			Debug.Log(args.Select(ToPrintString).ToArray().JoinStrings("\t"), args.FirstOrDefault(x => x is UnityEngine.Object) as UnityEngine.Object);
		}
		private static string ToPrintString(object obj)
		{
			// Strings are tested before IEnumerable because a string is itself enumerable.
			if (obj is string)
				return (string)obj;
			if (obj is IEnumerable pList)
				return obj.ToString() + "\n" + pList.TryCast<object>().Select(x => x?.ToString() ?? "null").JoinStrings("\n") + "\n";
			return (obj == null) ? "null" : obj.ToString();
		}
	}
}
