// Stand-in for TMPro (TextMesh Pro): sprite assets built at run time (their glyph and character tables are
// kept), and the material registry the game clears. Nothing is rendered, so no renderer is told of changes.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;

namespace TMPro
{
	public class TMP_SpriteAsset : ScriptableObject
	{
		public string version { get; private set; }
		public Texture spriteSheet;
		public Material material;
		public List<TMP_SpriteGlyph> spriteGlyphTable { get; } = new();
		public List<TMP_SpriteCharacter> spriteCharacterTable { get; } = new();

		public void SortGlyphTable() => spriteGlyphTable.Sort((a, b) => a.index.CompareTo(b.index));

		// The lookup tables serve rendering only.
		public void UpdateLookupTables() { }
	}

	public class TMP_SpriteGlyph
	{
		public uint index { get; set; }
		public GlyphMetrics metrics { get; set; }
		public GlyphRect glyphRect { get; set; }
		public float scale { get; set; }
		public Sprite sprite;
	}

	public class TMP_TextElement
	{
		public uint unicode { get; set; }
		public float scale { get; set; }
	}

	public class TMP_SpriteCharacter : TMP_TextElement
	{
		public string name { get; set; }
		public TMP_SpriteGlyph glyph { get; }

		public TMP_SpriteCharacter(uint unicode, TMP_SpriteGlyph glyph)
		{
			this.unicode = unicode;
			this.glyph = glyph;
		}
	}

	public static class ShaderUtilities
	{
		public static int ID_MainTex = Shader.PropertyToID("_MainTex");
	}

	public static class TMPro_EventManager
	{
		public static void ON_SPRITE_ASSET_PROPERTY_CHANGED(bool isChanged, Object obj) { }
	}

	public class MaterialReferenceManager
	{
		public static MaterialReferenceManager instance { get; } = new();

		// Read by the game through reflection, by these names.
		Dictionary<int, Material> m_FontMaterialReferenceLookup = new();
		Dictionary<int, TMP_SpriteAsset> m_SpriteAssetReferenceLookup = new();
	}
}
