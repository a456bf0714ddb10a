/*
 * Sizes and places a SpriteRenderer from a Rect, and sets its alpha. Each method returns the
 * renderer for chaining and does nothing when the renderer or its sprite is missing.
 */
using UnityEngine;

namespace GameCore
{
    public static class SpriteRendererExtension
    {
        public static SpriteRenderer SetRect(this SpriteRenderer obj, Rect v)
        {
            if (obj == null || obj.sprite == null)
            {
                return obj;
            }

            obj.size = v.size;
            // The Rect position is offset by GetPercentPivot() scaled component-wise by the new
            // size. If that returns (0.5, 0.5) and the size is (4, 2), a Rect at (10, 0) places
            // the sprite at (12, 1).
            obj.transform.position = v.position + obj.sprite.GetPercentPivot().Multiply(obj.size);
            return obj;
        }

        public static SpriteRenderer SetRectXZ(this SpriteRenderer obj, Rect v)
        {
            if (obj == null || obj.sprite == null)
            {
                return obj;
            }

            obj.size = v.size;
            // Same placement as SetRect, with both the Rect position and the pivot offset mapped
            // onto the XZ plane through ToVector3XZ.
            obj.transform.position = v.position.ToVector3XZ() + obj.sprite.GetPercentPivot().Multiply(obj.size).ToVector3XZ();
            return obj;
        }

        public static SpriteRenderer SetAlpha(this SpriteRenderer obj, float v)
        {
            // Unity's bool conversion is also false for destroyed renderers, which are returned
            // unchanged.
            if (obj)
            {
                obj.color = obj.color.SetA(v);
            }

            return obj;
        }
    }
}
