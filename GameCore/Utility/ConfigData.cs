/*
 * Holds one configuration entry as an ordered list of key-value fields plus an id and name, parses
 * it from text and writes it back. Parse splits the text into lines with ReadBlock, which keeps
 * newlines inside triple-quote marks as part of a value. Each line is then split at its first
 * ASCII or full-width colon, and the key and value are trimmed. Fields keep insertion order and
 * keys may repeat, so lookups act on the first match. ToString writes the fields through
 * ConfigFieldData.ToString, which re-quotes multiline values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameCore {
public class ConfigData {

	const string stringArraySplitter = "|";
	public const string multiLineStringMarkStart = "\"\"\"";
	public const string multiLineStringMarkEnd = "\"\"\"";

	public string id;
	public string name;

	List<ConfigFieldData> _fields = new List<ConfigFieldData>();
	public IReadOnlyList<ConfigFieldData> fields => _fields;
	public ConfigDocData doc { get; private set; }

	public void SetDoc(ConfigDocData doc) {
		this.doc = doc;
	}

	public static ConfigData Parse(string fieldCode) {
		var data = new ConfigData();
		data._Parse(null, null, fieldCode);
		return data;
	}

	public static ConfigData Parse(string id, string name, string fieldCode) {
		var data = new ConfigData();
		data._Parse(id, name, fieldCode);
		return data;
	}

	/// <summary>
	/// Both ASCII and full-width colons separate a key from its value.
	/// </summary>
	static char[] colons = new[] { ':', '：' };

	void _Parse(string id, string name, string fieldCode) {
		this.id = id;
		this.name = name;

		int segIndex = 0;
		// Each ReadBlock call scans forward from i. On success it leaves i on the separator, so
		// the loop's increment resumes after it. Once no separator is left, each later call
		// rescans to the end and fails.
		for (int i = 0; i < (fieldCode?.Length ?? 0); i++) {
			if (ReadBlock(fieldCode, ref i, "\n", out string fieldCodeBlock)) {
				TryAddFieldFromCode(fieldCodeBlock);
				// segIndex points at the last newline found, so the tail substring starts with it
				// and relies on trimming to drop it; e.g. "a:1\nb:2" gives block "a:1", then tail
				// "\nb:2", which parses as key "b", value "2".
				segIndex = i;
			}
		}
		//最後一段
		if (segIndex < (fieldCode?.Length ?? 0)) {
			// Also runs when no newline was found at all, so the whole text from index 0 becomes
			// one field.
			var fieldCodeBlock = fieldCode.Substring(segIndex);
			TryAddFieldFromCode(fieldCodeBlock);
		}
	}

	void TryAddFieldFromCode(string code) {
		if (TryParseFieldCode(code, out var key, out var value)) {
			AddField(key, value);
		}
	}

	bool TryParseFieldCode(string fieldCode, out string key, out string value) {
		//parse k-v
		var parts = fieldCode?.Split(colons, 2);
		// Splitting into at most 2 parts keeps later colons in the value: "url:a:b" gives key
		// "url" and value "a:b". A line without a colon splits into a single part.
		key = parts?.Elem(0);
		value = parts?.Elem(1);
		key = TrimValue(key);
		value = TrimValue(value);
		// Always succeeds, so every line, blank and // comment lines included, becomes a field.
		return true;
	}

	static string TrimValue(string text) {
		if (text == null) {
			return null;
		}

		text = text.Trim();
		// Strips one pair of surrounding triple quotes after trimming; the length guard needs at
		// least six characters, so a lone """ is not read as both marks. E.g. """a\nb""" becomes
		// a\nb.
		if (text.Length >= multiLineStringMarkStart.Length + multiLineStringMarkEnd.Length && text.StartsWith(multiLineStringMarkStart) && text.EndsWith(multiLineStringMarkEnd)) {
			text = text.Substring(multiLineStringMarkStart.Length, text.Length - multiLineStringMarkStart.Length - multiLineStringMarkEnd.Length);
		}
		return text;
	}

	/// <summary>
	/// from string.IndexOf(string value, int startIndex)
	/// </summary>
	/// <returns>whether 'str' present in text[index...]</returns>
	static bool ReadBlock(string text, ref int index, string str, out string block) {
		block = null;

		//case 處理多行文本
		bool insideMultilineText = false;
		// Triple-quote marks toggle insideMultilineText, and a separator met while inside is
		// skipped, so a multiline value comes back as one block.
		for (int i = index; i < text.Length; i++) {
			var multilineMark = insideMultilineText ? multiLineStringMarkEnd : multiLineStringMarkStart;
			if (Peek(text, i, multilineMark)) {
				insideMultilineText = !insideMultilineText;
				i += multilineMark.Length;
			}
			if (insideMultilineText == false && Peek(text, i, str)) {
				block = text.Substring(index, i - index);
				// index is left on the separator's last character; the caller's loop increment
				// steps past it.
				index = i + str.Length - 1;
				return true;
			}
		}
		return false;
	}

	static bool Peek(string text, int index, string pattern) {
		if (index + pattern.Length > text.Length) {
			return false;
		}
		for (int i = 0; i < pattern.Length; i++) {
			if (text[index + i] != pattern[i]) {
				return false;
			}
		}
		return true;
	}

	public string FieldsToString() {
		return string.Join("\n", fields?.Select(x => x.ToString()));
	}

	public override string ToString() {
		var sb = new StringBuilder();
		// When no field is valid (every key is empty or a // comment), the header is left out and
		// only the field lines are written.
		if (fields.Any(x => x?.isValid == true) == false) {
			//case what's ORIGINALLY written is only field pairs without id and name
			return FieldsToString();
		}
		// The header has the form [id#name], e.g. id "7" and name "Sword" give [7#Sword].
		sb.Append("[" + id + "#" + name + "]\n");
		sb.Append(FieldsToString());

		return sb.ToString();
	}

	public bool TryGetFieldString(string key, out string v) {
		v = GetFieldString(key);
		return v != null;
	}
	public string GetFieldString(string key) {
		return GetField(key)?.value;
	}
	public float GetFieldFloat(string key) {
		// Uses the invariant culture with thousands separators, so "1,234.5" gives 1234.5; missing
		// or unparseable text gives 0.
		if (float.TryParse(GetFieldString(key), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var v)) {
			return v;
		}
		return 0;
	}
	public ulong GetFieldUlong(string key) {
		// Uses the current culture's default rules; missing, negative or non-numeric text gives 0.
		if (ulong.TryParse(GetFieldString(key), out var v)) {
			return v;
		}
		return 0;
	}

	public ConfigFieldData GetField(string key) {
		// A linear scan that returns the first field whose key matches; later duplicates can be
		// reached only through fields.
		for (int i = 0; i < fields.Count; i++) {
			var field = fields[i];
			if (field?.key == key) {
				return field;
			}
		}
		return null;
	}

	public ConfigFieldData GetOrAddField(string key) {
		var field = GetField(key);
		if (field == null) {
			field = AddField(key, null);
		}
		return field;
	}

	public ConfigFieldData AddField(string key, string value) {
		// There is no duplicate check, so adding an existing key appends a second field that
		// GetField will not return.
		var field = new ConfigFieldData(key, value);
		_fields.Add(field);
		return field;
	}

	public ConfigFieldData InsertField(int index, string key, string value) {
		var field = new ConfigFieldData(key, value);
		_fields.Insert(index, field);
		return field;
	}

	public void RemoveField(string key) {
		// Removes every field with the key, while GetField and SetFieldString act only on the
		// first match.
		_fields.RemoveAll(x => x.key == key);
	}

	public void SetFieldString(string key, string value) {
		// Sets the first matching field, or appends a new one at the end.
		GetOrAddField(key).value = value;
	}

	public void SetFieldKey(string oldKey, string newKey) {
		if (oldKey == newKey) {
			return;
		}
		// Renames every field with oldKey, duplicates included.
		foreach (var field in _fields.EmptyIfNull()) {
			if (field.key == oldKey) {
				field.key = newKey;
			}
		}
	}

	public void Clear() {
		_fields.Clear();
	}

	public IEnumerable<ConfigFieldData> GetValidFields() {
		return _fields.Where(x => x.isValid);
	}

	public void ClearAndSetFields(IEnumerable<ConfigFieldData> fields) {
		// Copies each field into a new instance, so the two lists share no field objects and later
		// edits to one do not show in the other.
		_fields = fields.Select(x => new ConfigFieldData(x.key, x.value)).ToList();
	}

	public bool HasField(string key) {
		return GetField(key) != null;
	}
	
	public ConfigData Clone() {
		// doc is not carried over to the clone, and CopyTo does not carry it over either.
		var cfg = new ConfigData() {
			id = id,
			name = name,
		};
		foreach (var field in fields) {
			cfg.AddField(field.key, field.value);
		}
		return cfg;
	}

	public void CopyTo(ConfigData cfg) {
		cfg.id = id;
		cfg.name = name;
		CopyFieldsTo(cfg);
	}

	public void CopyFieldsTo(ConfigData cfg) {
		cfg.ClearAndSetFields(fields);
	}
}
}//end namespace
