// Stand-in for the Aseprite importer (AtlasGenerator, LoadAseSettings): lays the frames of a parsed .ase file side
// by side on one texture and cuts a sprite for each; splits a slice into one slice per key.
using System.Collections.Generic;
using UnityEngine;

namespace Aseprite
{
    public class LoadAseSettings
    {
        public float pixelsPerUnit = 100f;
    }

    public static class AtlasGenerator
    {
        // One slice per key; a slice with several keys gives "name_frame" for each.
        public static IEnumerable<AseSlice> TrySubSlice(AseSlice slice)
        {
            if (slice.keys.Count <= 1)
            {
                yield return slice;
                yield break;
            }
            foreach (var key in slice.keys)
                yield return new AseSlice { name = $"{slice.name}_{key.frame}", keys = { key } };
        }

        // The sprite of each frame, in frame order, all on one point-filtered texture.
        public static Sprite[] GenerateFrameSprites(AseFile file, LoadAseSettings settings)
        {
            int w = file.width, h = file.height, count = file.frames.Count;
            var texture = new Texture2D(w * count, h);
            texture.filterMode = FilterMode.Point;
            var pixels = new Color[w * count * h];
            for (var f = 0; f < count; f++)
            {
                var src = file.frames[f].pixels;
                for (var y = 0; y < h; y++)
                for (var x = 0; x < w; x++)
                {
                    var i = (y * w + x) * 4;
                    // Unity's rows go from the bottom up
                    pixels[(h - 1 - y) * w * count + f * w + x] = new Color32(src[i], src[i + 1], src[i + 2], src[i + 3]);
                }
            }
            texture.SetPixels(pixels);
            texture.Apply();

            var sprites = new Sprite[count];
            for (var f = 0; f < count; f++)
            {
                sprites[f] = Sprite.Create(texture, new Rect(f * w, 0, w, h), new Vector2(0.5f, 0.5f), settings.pixelsPerUnit);
                sprites[f].name = f.ToString();
            }
            return sprites;
        }
    }
}
