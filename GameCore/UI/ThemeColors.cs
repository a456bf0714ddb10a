/*
 * Resolves named theme colours by sampling one pixel of a sprite named "color_" plus the id.
 * Results, misses included, are cached in a dictionary held by the asset manager. Each property
 * passes its own name as the id, and a missing colour falls back to white.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore {
	public static class ThemeColors {
		public static Color main => Get();
		public static Color red => Get();
		public static Color criticalDamage => Get();
		public static Color hp => Get();
		public static Color ground => Get();
		public static Color white => Get();
		public static Color green => Get();
		public static Color yellow => Get();
		public static Color mp => Get();
		public static Color armor => Get();
		public static Color lightShadow => Get();
		public static Color hideItem => Get();
		public static Color sealHighlight => Get();
		public static Color gameMapLine => Get();

		/// <summary>
		/// The id defaults to the calling member's name, so reading hp looks up "color_hp".
		/// </summary>
		public static Color Get([System.Runtime.CompilerServices.CallerMemberName] string id = null) {
			var color = _Get(id);
			if (!color.HasValue) {
				return Color.white;
			}

			return color.Value;
		}

		public static bool TryGet(string id, out Color result) {
			var value = _Get(id);
			if (!value.HasValue) {
				result = Color.white;
				return false;
			}

			result = value.Value;
			return true;
		}

		private static Color? _Get(string id) {
			if (!Util.assetManager.TryGetCache(typeof(ThemeColors), out Dictionary<string, Color?> dict)) {
				// Registers the new dictionary so later calls reuse it.
				Util.assetManager.SetCache(typeof(ThemeColors), dict ?? (dict = new Dictionary<string, Color?>()));
			}

			if (id == null) {
				return null;
			}

			if (dict.TryGetValue(id, out var color)) {
				return color;
			}
			var ui = Util.assetManager.Misc.Get<Sprite>("color_" + id, false);
			if (ui == null) {
				// The miss is cached so the sprite is not requested again.
				dict[id] = null;
				return null;
			}
			// Reads the pixel at the sprite's rectangle origin within its texture.
			color = ui.texture.GetPixel((int)ui.textureRect.x, (int)ui.textureRect.y);
			dict[id] = color;
			return color;
		}
	}
}
