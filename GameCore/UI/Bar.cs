/*
 * Draws a value bar that follows a target at an offset, with one bar per target and colour pair
 * kept in a static map. UpdateOrSpawn either reuses a matching living bar or takes a fresh one
 * from the pool, then writes the new value, colour and duration and runs Update once. Each frame
 * Update moves the bar to the target and eases the fill width toward value over maxValue. It
 * recycles the bar when the target is null or inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using static GameCore.Util;

namespace GameCore {
    /// <summary>
    /// Bar shown above a followed target
    /// </summary>
    public partial class BarEffect : Effect {
        private static Dictionary<(Transform followTarget, Color color), BarEffect> bars = new Dictionary<(Transform followTarget, Color color), BarEffect>();

        public SpriteRenderer bg => this.FindChildOrAddComponent(ref _bgSr, "bg");
        private SpriteRenderer _bgSr;
        public SpriteRenderer fill => this.FindChildOrAddComponent(ref _fillSr, "fill");
        private SpriteRenderer _fillSr;
        public double value, maxValue;
        public Transform followTarget;
        public Vector3 offset;

        private void Awake() {
            bg.sprite = assetManager.Sprite.Get("ui_barBg");
            bg.size = new Vector2(1.2f, 0.1f);
            // Shifts the background left by half its 1.2 width, to x = -0.6. The fill copies this
            // position, so both start at the same edge.
            bg.transform.localPosition = bg.size.x / 2 * new Vector3(-1, 0, 0);

            fill.sprite = assetManager.Sprite.Get("ui_barFill");
            fill.size = bg.size;
            fill.transform.localPosition = bg.transform.localPosition;
        }

        private float? _initSizeX;
        /// <summary>
        /// Caches the fill width on first read, so later shrinking of the fill does not change what
        /// counts as full.
        /// </summary>
        private float initSizeX {
            get {
                if (_initSizeX == null) {
                    var x = fill.size.x;
                    _initSizeX = x;
                    return x;
                }
                else {
                    return _initSizeX.Value;
                }

            }
        }

        protected override void Update() {
            base.Update();

            if (!this.GetActiveSelf()) {
                return;
            }
            if (followTarget == null || !followTarget.GetActiveSelf()) {
                Recycle();
                return;
            }
            transform.position = followTarget.position + offset;
            // For example, value 30 and maxValue 120 give t = 0.25 and a target of 0.3 when the
            // full width is 1.2. At 60 fps the factor is about 0.2, closing a fifth of the gap per
            // frame. maxValue 0 targets an empty bar.
            fill.size = new Vector2(Mathf.Lerp(fill.size.x, GetFillX(maxValue == 0 ? 0 : (float)(value / maxValue)), Time.deltaTime * 12), fill.size.y);
        }

        /// <summary>
        /// t from 0.0f to 1.0f
        /// </summary>
        private float GetFillX(float t) {
            return Mathf.Clamp01(t) * initSizeX;
        }

        /// <summary>
        /// Create or Update the bar.
        /// Only one bar per followTarget and color.
        /// UpdateOrSpawn -> Update time, color, value and offset of the bar.
        /// </summary>
        public static BarEffect UpdateOrSpawn(Transform followTarget, double value, double maxValue, Vector3 offset, Color color, float duration = 5) {
            var key = (followTarget, color);
            // A bar is reused only while it is living and still matches both the target and the
            // fill colour; otherwise a new one is pooled.
            if (!bars.TryGetValue(key, out var bar) || bar == null || !bar.isLiving || bar.followTarget != followTarget || bar.fill.color != color) {
                var barView = assetManager.Misc.Get<GameObject>("bar");
                bar = PoolManagerUtil.Spawn(barView.transform, null).GetOrAddComponent<BarEffect>();
                // A freshly spawned bar starts full, so it eases down toward the value instead of
                // growing from its prefab width.
                bar.fill.size = bar.fill.size.SetX(bar.GetFillX(1));
            }
            bar.Init();
            bar.bg?.SetActive(true);

            bar.fill.color = color;
            bar.offset = offset;
            bar.followTarget = followTarget;
            bar.value = value;
            bar.maxValue = maxValue;
            bar.duration = duration;
            // Running Update immediately applies position and fill in the same frame as the call.
            bar.Update();
            bars[key] = bar;

            return bar;
        }
    }
}
