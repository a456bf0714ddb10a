/*
 * Moves a pooled sprite effect from its spawn point toward a target position that is re-read every
 * frame, and recycles it once it arrives or once the target provider returns null.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public class ItemFlyEffect : Effect
    {
        private Vector3 startPos;
        private Func<Vector3?> getEndPos;

        protected override void Update()
        {
            base.Update();
            var endPos = getEndPos?.Invoke();
            if (endPos == null)
            {
                Recycle();
                return;
            }

            // Closes a fixed share of the remaining gap each frame, e.g. about 13% at 60 fps
            // (0.0167 × 8), so the sprite slows down near the target.
            transform.position = Vector3.Lerp(transform.position, endPos.Value, Time.deltaTime * 8f);
            if (Vector3.Distance(transform.position, endPos.Value) < 0.5f)
            {
                Recycle();
            }
        }

        public static ItemFlyEffect Spawn(Sprite sprite, Vector3 startPos, Func<Vector3?> getEndPos)
        {
            var effect = Spawn<ItemFlyEffect>("itemFlyEffect", startPos);
            effect.sr.sprite = sprite;
            effect.startPos = startPos;
            effect.getEndPos = getEndPos;
            effect.transform.localScale = new Vector3(1f, 1.5f, 1f) * 0.5f * sprite.GetScaleByPixelsPerUnit();
            return effect;
        }
    }
}
