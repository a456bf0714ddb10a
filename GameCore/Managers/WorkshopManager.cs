/*
 * Downloads workshop preview images by published id, turns them into sprites and caches them in
 * memory. A loading set allows one download per id at a time; callers that arrive meanwhile get
 * null instead of waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    public class WorkshopManager : Singleton<WorkshopManager>
    {
        public readonly Dictionary<ulong, Sprite> modPreviewSpriteCache = new();
        public readonly HashSet<ulong> modPreviewSpriteLoading = new();

        public bool TryGetModPreviewSprite(ulong publishedId, out Sprite sprite)
        {
            return modPreviewSpriteCache.TryGetValue(publishedId, out sprite);
        }

        public async Task<Sprite> DownloadModPreviewSpriteAsync(ulong publishedId, string previewUrl)
        {
            if (previewUrl.IsNullOrEmpty())
                return null;
            // A null cache entry counts as a miss and starts a new download.
            if (modPreviewSpriteCache.TryGetValue(publishedId, out var cached) && cached != null)
                return cached;
            if (!modPreviewSpriteLoading.Add(publishedId))
                return null;
            try
            {
                using var req = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(previewUrl);
                req.SendWebRequest();
                // Polls for completion, yielding between checks.
                while (!req.isDone)
                    await Task.Yield();

                // Failures return null without caching anything, so a later call retries the
                // download.
                if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                    return null;
                var tex = UnityEngine.Networking.DownloadHandlerTexture.GetContent(req);
                if (tex == null)
                    return null;
                tex.name = $"workshop_mod_preview_{publishedId}";
                // Centered pivot at 100 pixels per unit.
                var sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f),
                    100f);
                sprite.name = tex.name;
                modPreviewSpriteCache[publishedId] = sprite;
                return sprite;
            }
            catch
            {
                return null;
            }
            finally
            {
                // Runs on every exit from the try block, including early returns and caught
                // exceptions, so the id can be loaded again.
                modPreviewSpriteLoading.Remove(publishedId);
            }
        }

        public async Task LoadModPreviewSpriteAsync(ulong publishedId, string previewUrl, Action<Sprite> onLoaded)
        {
            var sprite = await DownloadModPreviewSpriteAsync(publishedId, previewUrl);
            // onLoaded fires only on success; failures call nothing.
            if (sprite != null)
                onLoaded?.Invoke(sprite);
        }
    }
}
