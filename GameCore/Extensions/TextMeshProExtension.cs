/*
 * Resolves TextMesh Pro sprite-name requests at runtime by building sprite assets on demand from
 * sprites returned by a registered lookup function. On a request the name cache is checked first;
 * otherwise the sprite is fetched, grouped by its texture into one shared asset, and appended as a
 * glyph and character. Init hooks the request handler and must run before names can resolve;
 * Dispose unhooks it and calls DestroyCaches, which also empties TMP's internal reference lookups
 * via reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;
using TextElement = TMPro.TMP_TextElement;
using CollectionsExtension = GameCore.CollectionsExtension;
using DictionaryExtension = GameCore.DictionaryExtension;


namespace GameCore
{
    public static class TextMeshProExtension
    {
        /// <summary>
        /// Pairs an asset with the sprites already appended to it, so each sprite is added once.
        /// </summary>
        private class SpriteAssetInfo
        {
            public TMP_SpriteAsset asset;
            public HashSet<Sprite> sprites;
        }

        private static System.Func<string, Sprite> getSprite;
        public static readonly BindingFlags instanceBindingFlags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.FlattenHierarchy;
        private static Dictionary<string, TMP_SpriteAsset> spriteNameToSpriteAssetDict = new();
        /// <summary>
        /// Keyed by texture so sprites sharing an atlas share one sprite sheet and material.
        /// </summary>
        private static Dictionary<Texture2D, SpriteAssetInfo> textureToSpriteAssetInfoDict = new();

        private static TMP_SpriteAsset OnSpriteAssetRequest(int hash, string spriteName)
        {
            if (spriteNameToSpriteAssetDict.TryGetValue(spriteName, out var asset))
                return asset;

            var sprite = getSprite?.Invoke(spriteName);
            // With no lookup registered or no sprite found, null is returned and nothing is
            // cached, so the name is tried again on the next request.
            if (sprite == null) return null;
            var tex = sprite.texture;
            if (!textureToSpriteAssetInfoDict.TryGetValue(tex, out var info))
            {
                asset = CreateSpriteAsset(tex);
                textureToSpriteAssetInfoDict[tex] = info = new SpriteAssetInfo { asset = asset };
            }
            info.sprites ??= new();
            // Add returns false when the same Sprite arrives under a second name, so no duplicate
            // glyph is appended.
            if (info.sprites.Add(sprite))
            {
                info.asset.AddSprite(sprite);
            }
            spriteNameToSpriteAssetDict[spriteName] = info.asset;
            return spriteNameToSpriteAssetDict.TryGetValue(spriteName);
        }

        internal static void Init(Func<string, Sprite> getSprite)
        {
            // Lookups combine as a multicast delegate; with several registered, Invoke returns the
            // last one's result.
            TextMeshProExtension.getSprite += getSprite;
            TMP_Text.OnSpriteAssetRequest += OnSpriteAssetRequest;
        }

        internal static void Dispose(Func<string, Sprite> getSprite)
        {
            TextMeshProExtension.getSprite -= getSprite;
            TMP_Text.OnSpriteAssetRequest -= OnSpriteAssetRequest;
            DestroyCaches();
        }

        public static void DestroyCaches()
        {
            // Destroys each cached asset before the dictionaries are emptied.
            spriteNameToSpriteAssetDict.Foreach(kv => Object.DestroyImmediate(kv.Value));
            spriteNameToSpriteAssetDict.Clear();
            textureToSpriteAssetInfoDict.Clear();
            // These field names must match TMP's private fields in MaterialReferenceManager.
            var matDict = MaterialReferenceManager.instance.GetType().GetField("m_FontMaterialReferenceLookup", instanceBindingFlags).GetValue(MaterialReferenceManager.instance) as IDictionary<int, Material>;
            var assetDict = MaterialReferenceManager.instance.GetType().GetField("m_SpriteAssetReferenceLookup", instanceBindingFlags).GetValue(MaterialReferenceManager.instance) as IDictionary<int, TMP_SpriteAsset>;
            // Drops material entries sharing keys with sprite-asset entries, then empties the
            // sprite-asset lookup.
            assetDict.Foreach(kv => matDict.Remove(kv.Key));
            assetDict.Clear();
        }

        public static TMP_SpriteAsset CreateSpriteAsset(Texture2D tex)
        {
            var asset = ScriptableObject.CreateInstance<TMP_SpriteAsset>();
            asset.name = tex?.name;
            // Sets the non-public version property from config.
            asset.GetType().GetProperty("version", instanceBindingFlags).SetValue(asset, GlobalCoreConfig.Instance.textMeshProVersion);
            asset.spriteSheet = tex;
            asset.material = new Material(Shader.Find(GlobalCoreConfig.Instance.textMeshProSpriteShader));
            asset.material.SetTexture(ShaderUtilities.ID_MainTex, tex);
            // HideAndDontSave keeps the runtime material out of the hierarchy and out of saved
            // data.
            asset.material.hideFlags = HideFlags.HideAndDontSave;
            return asset;
        }

        private static void AddSprite(this TMP_SpriteAsset spriteAsset, Sprite sprite)
        {
            var spriteGlyphs = spriteAsset.spriteGlyphTable;
            var texRect = sprite.textureRect;
            // Index equals the count before adding, so glyphs are numbered 0, 1, 2 in insertion
            // order.
            var spriteGlyph = new TMP_SpriteGlyph()
            {
                index = (uint)spriteGlyphs.Count,
                metrics = new UnityEngine.TextCore.GlyphMetrics(
                    texRect.width,
                    texRect.height,
                    -sprite.pivot.x,
                    texRect.height - sprite.pivot.y,
                    texRect.width),
                glyphRect = new UnityEngine.TextCore.GlyphRect(texRect),
                scale = 1.0f,
                sprite = sprite,
            };
            // Replaces the pixel-based metrics just set, normalising every sprite to a height of
            // 12.
            spriteGlyph.FixSpriteGlyph();
            spriteGlyphs.Add(spriteGlyph);
            var spriteCharacter = new TMP_SpriteCharacter(0xFFFE, spriteGlyph);
            spriteCharacter.name = sprite.name;
            spriteCharacter.scale = 1.0f;
            spriteAsset.spriteCharacterTable.Add(spriteCharacter);
            spriteAsset.SortGlyphTable();
            // Rebuilds the name and index lookups so the new character can be found; the event
            // then tells text components the asset changed.
            spriteAsset.UpdateLookupTables();
            TMPro_EventManager.ON_SPRITE_ASSET_PROPERTY_CHANGED(true, spriteAsset);
        }

        /// <summary>
        /// 调整SpriteGlyph的相关字段
        /// </summary>
        private static void FixSpriteGlyph(this TMP_SpriteGlyph glyph)
        {
            // Example: a 24x48 rect gives rate 0.5, width 6, bearingY 9, and because rate2 is 2,
            // bearingX 12/2 - 6/2 = 3 and advance 12, centred in a 12-wide cell; a 48x24 rect
            // gives width 24, bearingX 0, advance 24.
            var rectWidth = (float)glyph.glyphRect.width;
            var rectHeight = glyph.glyphRect.height;
            var rate = rectWidth / rectHeight;
            var size = 12;
            var rate2 = rectHeight / rectWidth;
            var metrics = glyph.metrics;
            metrics.height = size;
            metrics.width = metrics.height * rate;
            metrics.horizontalBearingY = size - 3;
            if (rate2 > 1)
            {
                metrics.horizontalBearingX = size / 2 - metrics.width / 2;
                metrics.horizontalAdvance = size;
            }
            else
            {
                metrics.horizontalBearingX = 0;
                metrics.horizontalAdvance = metrics.width;
            }
            glyph.metrics = metrics;
        }
    }
}
