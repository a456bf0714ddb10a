/*
 * Shows a sprite above a followed transform that fades in, holds, rises and fades out over one
 * second, driven by three animation curves evaluated against normalized time. Spawn keeps one
 * effect per followed transform in a static map and reuses it while it is still active and
 * following that transform. Otherwise it spawns a new one and sizes it from the sprite. Each frame
 * Update samples the curves at the local time and moves to the target, recycling once the target
 * is gone. The editor properties replay the same curves by hand: OnDrawGizmos advances editorTime.
 */
using static GameCore.Util;
using UnityEngine;

namespace GameCore {
    public class AddBuffEffect : Effect {
        private static System.Collections.Generic.Dictionary<Transform, AddBuffEffect> followTsmToEffect = new System.Collections.Generic.Dictionary<Transform, AddBuffEffect>();

        /// <summary>
        /// The time of the editor playback
        /// </summary>
        public float editorTime {
            get => _editorTime;
            set {
                // Clamped to [0, duration], so with the fixed duration of 1 any value outside 0..1
                // second is pinned to an end of the animation before the curves are sampled.
                _editorTime = Mathf.Clamp(value, 0f, duration.GetValueOrDefault());
                _Update(_editorTime);
            }
        }
        private float _editorTime;

        /// <summary>
        /// Whether it is playing on the editor
        /// </summary>
        public bool editorPlaying {
            get => _editorPlaying;
            set {
                _editorPlaying = value;
                // Toggling playback, on or off, always rewinds the preview to the first frame.
                editorTime = 0;
            }
        }
        private bool _editorPlaying = false;

        public override float? duration => 1;
        public AnimationCurve alphaCurve { get; set; } = new AnimationCurve() {
            keys = new Keyframe[] {
                new Keyframe(0, 0, 0, 0), new Keyframe(0.2f, 1, 0, 0),
                new Keyframe(0.8f, 1, 0, 0), new Keyframe(1, 0, 0, 0),
            }
        };
        public AnimationCurve scaleCurve { get; set; } = new AnimationCurve() {
            keys = new Keyframe[] {
                new Keyframe(0, 0, 0, 0), new Keyframe(0.2f, 1, 0, 0),
                new Keyframe(0.8f, 1, 0, 0), new Keyframe(1, 0, 0, 0),
            }
        };
        public AnimationCurve positionYCurve { get; set; } = new AnimationCurve() {
            keys = new Keyframe[] {
                new Keyframe(0, 0, 0, 0), new Keyframe(0.4f, 0, 0, 0),
                new Keyframe(1, 1, 0, 0),
            }
        };
        public float scale = 1;
        protected override void Update() {
            base.Update();
            _Update(localTime);
            // A destroyed Unity transform compares equal to null, so losing the target ends the
            // effect through Recycle.
            if (followTsm != null) {
                transform.position = followTsm.position;
            }
            else {
                Recycle();
            }
        }
        private Transform followTsm;

        public SpriteRenderer modelSr => this.FindChild(ref _modelSr, "modelSr");
        private SpriteRenderer _modelSr;

        private void _Update(float t) {
            // Normalizes time to 0..1; with duration 1, t = 0.1 gives v = 0.1, inside the 0 to 0.2
            // fade-in, so alpha and scale are between 0 and 1.
            float v = t / (duration ?? 0.01f);
            modelSr.color = modelSr.color.SetA(alphaCurve.Evaluate(v));
            modelSr.transform.localScale = Vector3.one * scale * scaleCurve.Evaluate(v);
            // Y stays at 0.5 until v reaches 0.4, then eases up to 1.5 at v = 1; Z is pinned to
            // -0.1.
            modelSr.transform.localPosition = modelSr.transform.localPosition.SetY(positionYCurve.Evaluate(v) + 0.5f).SetZ(-0.1f);
        }

        private void OnDrawGizmos() {
            if (editorPlaying) {
                editorTime += Time.deltaTime;
            }
        }

        public static AddBuffEffect Spawn(Sprite sprite, Transform followTsm) {
            var preEffect = followTsmToEffect.TryGetValue(followTsm);
            // Reuse requires the stored effect to be active and still pointing at the same
            // transform, since a recycled effect may since have been spawned for another target.
            if (preEffect != null && preEffect.GetActiveSelf() && preEffect.followTsm == followTsm) {
                preEffect.Init();
                return preEffect;
            }
            var effect = Spawn<AddBuffEffect>("addBuffEffect", followTsm.position);
            effect.modelSr.sprite = sprite;
            effect.scale = GetScaleByPixelsPerUnit(sprite);
            effect.followTsm = followTsm;
            followTsmToEffect[followTsm] = effect;

            return effect;
        }
    }
}
