/*
 * Parses text of bracketed sections into ConfigData entries, each linked back to this document,
 * and joins them back into text; lookups match by id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameCore {
public class ConfigDocData {

	public List<ConfigData> configs = new List<ConfigData>();
	public string filePath { get; private set; }

	public void SetFilePath(string filePath) {
		this.filePath = filePath;
	}

	public static ConfigDocData Parse(string text) {
		var doc = new ConfigDocData();
		doc._Parse(text);
		return doc;
	}

	void _Parse(string text) {
		//note. textAssetStandalone.text(windows): CF-LF換行符
		//  但是OperatingConfig.text(android): LF換行符
		//  所以最好先全轉成LF，讓分割行數跟斜線註解可正常
		if (text.IsNullOrEmpty()) {
			return;
		}
		// Doubling the newline between back-to-back sections means an empty section still splits
		// as "a]\n", so it parses as a header with no fields.
		var sb = new StringBuilder(text)
			.Replace("\r\n", "\n")
			.Replace("]\n[", "]\n\n[");
		// A leading newline lets the first header match the "\n[" separator too.
		if (sb[0] == '[') {
			sb.Insert(0, "\n");
		}
		if (sb[sb.Length-1] == ']') {
			sb.Append("\n");
		}
		text = sb.ToString();
		var lines = text.Split("\n[");

		configs = lines
			.SkipWhile(x => x?.Trim().IsNullOrEmpty() ?? false)
			.Select((x, i) => {
				// For example, "[a#b]\nx=1" becomes the chunk "a#b]\nx=1", giving header parts "a"
				// and "b" and the field code "x=1".
				var parts = x.Split("]\n", 2);
				var header = parts != null && parts.Length == 2 ? parts.Elem(0).Split("#", 2) : null;
				var fieldCode = parts != null && parts.Length == 2 ? parts.Elem(1) : parts?.Elem(0);
				var cfgData = ConfigData.Parse(header.Elem(0), header.Elem(1), fieldCode);
				cfgData?.SetDoc(this);
				return cfgData;
			})
			.ToList();
	}

	public override string ToString() {
		return string.Join("\n", configs?.Select(x => x.ToString()) ?? Enumerable.Empty<string>());
	}

	public ConfigData GetConfig(string id) {
		return configs.Find(x => x.id == id);
	}

}
}//end namespace
