// Stand-in for TMPro (TextMesh Pro): TMP_Text holds its text and settings; its parsed text drops the rich-text
// tags. No glyph is laid out or drawn, so no point of the screen lies on a link.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextOverflowModes { Overflow, Ellipsis }

	public enum TextAlignmentOptions { TopLeft = 257, Center = 514 }

	public class TMP_Text : MaskableGraphic
	{
		// Raised by text layout for a <sprite> tag of an unknown asset; no text is laid out here.
#pragma warning disable CS0067
		public static event Func<int, string, TMP_SpriteAsset> OnSpriteAssetRequest;
#pragma warning restore CS0067

		static readonly Regex tagRegex = new("<[^<>]*>");

		public string text { get; set; }
		public int maxVisibleCharacters { get; set; } = 99999;
		public float fontSize { get; set; } = 36;
		public bool enableWordWrapping { get; set; } = true;
		public TextOverflowModes overflowMode { get; set; }
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public TMP_TextInfo textInfo => new TMP_TextInfo(text);

		public void SetText(string sourceText) => text = sourceText;
		public void SetText(string sourceText, bool syncTextInputBox) => text = sourceText;

		public float alpha
		{
			get => color.a;
			set { var c = color; c.a = value; color = c; }
		}

		// The text as shown: rich-text tags taken out.
		public string GetParsedText() => tagRegex.Replace(text ?? "", "");
	}

	public struct TMP_LinkInfo
	{
		internal string linkId;

		public string GetLinkID() => linkId;
	}

	public class TMP_TextInfo
	{
		static readonly Regex linkRegex = new("<link=\"?([^\">]*)\"?>");

		public TMP_LinkInfo[] linkInfo;

		public TMP_TextInfo(string text)
		{
			var matches = linkRegex.Matches(text ?? "");
			linkInfo = new TMP_LinkInfo[matches.Count];
			for (var i = 0; i < matches.Count; i++)
				linkInfo[i].linkId = matches[i].Groups[1].Value;
		}
	}

	public static class TMP_TextUtilities
	{
		// No glyph is laid out, so no link lies under any point.
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
	}

	public class TMP_InputField : Selectable
	{
		public string text { get; set; } = "";
		public Graphic placeholder { get; set; }
	}
}
