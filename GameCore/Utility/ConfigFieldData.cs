/*
 * Holds one key-value line of a config entry. It reads the value as a float, classifies the line
 * as a comment or a valid field, and formats it back to text, wrapping multiline values in triple
 * quotes.
 */
using System;
using System.Globalization;
using System.Linq;

namespace GameCore {
public class ConfigFieldData {

	string _key;
	public string value;

	public ConfigFieldData(string key, string value) {
		this.key = key;
		this.value = value;
	}

	public string key {
		get { return _key; }
		set { _key = value; }
	}

	public float valueFloat {
		get {
			if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var floatValue)) {
				return floatValue;
			}
			return 0;
		}
	}

	public bool hasMultilineQuoteMark => value != null && value.StartsWith("\"\"\"") && value.EndsWith("\"\"\"");
	public bool hasMultilineReturnMark => value != null && (value.Contains("\n") || value.Contains("\r"));
	public bool isComment => IsComment(key);
	/// <summary>
	/// Valid means a non-empty key that does not start with //.
	/// </summary>
	public bool isValid => !isComment && key.IsNotNullOrEmpty();
	public ConfigFieldData Clone() {
		return new ConfigFieldData(key, value);
	}

	static bool IsComment(string str) {
		return str != null && (str.Length >= 2 && str[0] == '/' && str[1] == '/');
	}

	public override string ToString() {
		// A value with a line break and no surrounding triple quotes gets wrapped in them, so
		// parsing reads it back as one field; a null value writes the key alone.
		if (!hasMultilineReturnMark || hasMultilineQuoteMark) {
			return value == null ? key : key + ":" + value;
		} else {
			//如果v有\n，且沒有包住用雙的封閉 -> 包住封閉符號
			return key + ":\"\"\"" + value + "\"\"\"";
		}
	}
}
}//end namespace
