using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameCore
{
	/// <summary>
	/// String helpers: emptiness, substrings and parsing, and file paths named by a string.
	/// </summary>
	public static class StringExtension
	{
		public static bool IsNullOrEmpty(this string str) => string.IsNullOrEmpty(str);

		public static bool IsNotNullOrEmpty(this string str) => !string.IsNullOrEmpty(str);

		public static char GetFirstChar(this string str) => string.IsNullOrEmpty(str) ? '\0' : str[0];

		public static char GetLastChar(this string str) => string.IsNullOrEmpty(str) ? '\0' : str[^1];

		/// <summary>
		/// The characters from start to end (both included), within the string; null if none.
		/// </summary>
		public static string TrySubStringByIndex(this string str, int start, int end)
		{
			if (str == null) return null;
			start = Math.Max(start, 0);
			end = Math.Min(end, str.Length - 1);
			return end < start ? null : str.Substring(start, end - start + 1);
		}

		/// <summary>
		/// The first characters of text, as many as t goes from start to end.
		/// </summary>
		public static string Lerp(this string text, int start, int end, float t) =>
			text?.Substring(0, Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(start, end, t)), 0, text.Length));

		/// <summary>
		/// "x,y,z" (brackets and spaces allowed) to a Vector3; missing or bad parts are 0.
		/// </summary>
		public static Vector3 ParseVector3(this string str)
		{
			var parts = (str ?? "").Trim('(', ')', '[', ']', ' ').Split(',');
			float Part(int i) => i < parts.Length && float.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0;
			return new Vector3(Part(0), Part(1), Part(2));
		}

		/// <summary>
		/// Replaces each {command} of the text by what format returns for the parsed command ({0}-style placeholders stay).
		/// </summary>
		public static string FormatCommand(this string str, Func<Command, string> format)
		{
			if (str == null) return null;
			var sb = new StringBuilder();
			var depth = 0;
			var start = 0;
			for (var i = 0; i < str.Length; i++)
			{
				if (str[i] == '{')
				{
					if (depth++ == 0) start = i;
				}
				else if (str[i] == '}' && depth > 0 && --depth == 0)
				{
					var code = str.Substring(start + 1, i - start - 1);
					sb.Append(int.TryParse(code, out _) ? "{" + code + "}" : format(Command.Parse(code)));
				}
				else if (depth == 0) sb.Append(str[i]);
			}
			if (depth > 0) sb.Append(str, start, str.Length - start);
			return sb.ToString();
		}

		public static string FixPath(this string path) => path?.Replace('\\', '/');

		public static void TryCreateDirectoryForFile(this string filePath)
		{
			var dir = Path.GetDirectoryName(filePath);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
		}

		public static void TryCreateDirectoryAndWriteAllText(this string filePath, string text)
		{
			filePath.TryCreateDirectoryForFile();
			File.WriteAllText(filePath, text ?? "");
		}

		public static void TryCreateFolder(this string path) => Directory.CreateDirectory(path);

		public static void TryDeleteFolder(this string path)
		{
			if (Directory.Exists(path)) Directory.Delete(path, true);
		}

		/// <summary>
		/// Copies the files and sub-folders that pass their filters (a null filter passes all).
		/// </summary>
		public static void CopyFolder(this string src, string dest, Func<string, bool> fileFilter = null, Func<string, bool> folderFilter = null)
		{
			if (!Directory.Exists(src)) return;
			Directory.CreateDirectory(dest);
			foreach (var file in Directory.GetFiles(src))
				if (fileFilter?.Invoke(file) != false)
					File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
			foreach (var folder in Directory.GetDirectories(src))
				if (folderFilter?.Invoke(folder) != false)
					folder.CopyFolder(Path.Combine(dest, Path.GetFileName(folder)), fileFilter, folderFilter);
		}

		/// <summary>
		/// In the file, replaces the given group of each match (pattern in multiline mode) by replacement.
		/// </summary>
		public static void FileTextRegexReplaceByGroup(this string filePath, string pattern, int group, string replacement)
		{
			var text = File.ReadAllText(filePath);
			var result = Regex.Replace(text, pattern, m =>
			{
				var g = m.Groups[group];
				return m.Value.Substring(0, g.Index - m.Index) + replacement + m.Value.Substring(g.Index - m.Index + g.Length);
			}, RegexOptions.Multiline);
			if (result != text) File.WriteAllText(filePath, result);
		}
	}
}
