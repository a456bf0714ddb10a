/*
 * Draws a pooled ground marker for an incoming circular attack: a faint outer ring plus an inner
 * fill that grows from nothing to full size over the effect's duration. Spawn sets rotation,
 * duration, radius and color after the base Spawn has run Init, and LateUpdate copies
 * normalizedTime into the fill scale every frame.
 */
using UnityEngine;
using static GameCore.Util;

namespace GameCore {
    public class CircleAttackWarningEffect : Effect {
        public SpriteRenderer fillSr => this.FindChild(ref _fillSr, "fillSr");
        private SpriteRenderer _fillSr;

        public float fillNormalizedPos {
            get => fillSr.transform.localScale.x;
            set {
                if (fillSr) {
                    // Clamping keeps the fill inside the ring; for example, normalizedTime 0.4
                    // gives a fill scale of 0.4.
                    fillSr.transform.localScale = Vector3.one * Mathf.Clamp01(value);
                }
            }
        }

        public float radius {
            get => transform.localScale.x / 2;
            // The diameter is used as the scale and floored at 2, so any radius below 1 draws as
            // radius 1; radius 3 gives scale 6.
            set => transform.localScale = Vector3.one * Mathf.Max(value * 2, 2);
        }

        public Color color {
            get => fillSr?.color ?? Color.white;
            set {
                if (sr) {
                    // The ring keeps the hue at 30% of the alpha; alpha 1 becomes 0.3.
                    sr.color = value.SetA(value.a * 0.3f);
                }
                if (fillSr) {
                    fillSr.color = value;
                }
            }
        }

        private void LateUpdate() {
            fillNormalizedPos = this.normalizedTime;
        }

        public static CircleAttackWarningEffect Spawn(Vector3 pos, float duration, float radius, Color color) {
            var effect = Spawn<CircleAttackWarningEffect>("circleAttackWarningEffect", pos);
            effect.transform.localEulerAngles = new Vector3(90, 0, 0);
            effect.duration = duration;
            effect.radius = radius;
            effect.color = color;

            return effect;
        }
    }
}
