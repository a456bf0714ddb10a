/*
 * Shows a radial fill bar that follows a transform and animates its fill from a start value to an
 * end value over a duration. A static map keeps at most one bar per target. Spawn reuses that
 * target's bar or takes a new one from the pool, sets it up and runs Update once. Later frames
 * move the bar to the target and recycle it once the target is gone or inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace GameCore
{
    public class RadialBarEffect : Effect
    {
        private Image _bgSr;
        private Image bg
        {
            get => this.FindChild(ref _bgSr, nameof(bg));
        }
        
        private Image _fillSr;
        private Image fill
        {
            get => this.FindChild(ref _fillSr, nameof(fill));
        }

        /// <summary>
        /// Maps each follow target to the last bar spawned for it. An entry can point to a recycled
        /// bar, which Spawn detects through isLiving and the followTarget check.
        /// </summary>
        private static Dictionary<Transform, RadialBarEffect> radialBars = new Dictionary<Transform, RadialBarEffect>();

        public float startValue;
        public float endValue;
        public Transform followTarget;
        public Vector3 offset;

        protected override void Update()
        {
            base.Update();

            if (!this.GetActiveSelf()) return;
            if (followTarget == null || !followTarget.GetActiveSelf())
            {
                this.Recycle();
                return;
            }

            this.transform.position = followTarget.position + offset;
            // normalizedTime comes from the base effect; with start 1 and end 0, halfway through
            // gives a fillAmount of 0.5.
            fill.fillAmount = Mathf.Lerp(startValue, endValue, normalizedTime);
        }

        public static RadialBarEffect Spawn(float startValue, float endValue, float duration, Color color, Transform followTarget, Vector3 offset)
        {
            if (!radialBars.TryGetValue(followTarget, out var radialBar) || radialBar == null || !radialBar.isLiving || radialBar.followTarget != followTarget)
            {
                var prefab = Util.assetManager.Misc.Get<GameObject>("radialBar");
                radialBar = prefab is null ? null : PoolManagerUtil.Spawn(prefab.transform, null).GetOrAddComponent<RadialBarEffect>();
            }

            radialBar.Init();
            radialBar.offset = offset;
            radialBar.followTarget = followTarget;
            radialBar.startValue = startValue;
            radialBar.endValue = endValue;
            radialBar.duration = duration;
            radialBar.fill.color = color;
            // Runs one frame at once so position and fill match the new values before the next
            // frame.
            radialBar.Update();
            radialBars[followTarget] = radialBar;
            return radialBar;
        }
    }
}
