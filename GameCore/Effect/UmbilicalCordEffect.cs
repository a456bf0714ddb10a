/*
 * Stretches a tiled sprite between two points that callbacks supply and that are read again on
 * every LateUpdate. The effect has infinite duration, so it ends only when either point is
 * unavailable: a null callback or a callback returning null recycles it.
 */
using UnityEngine;
using static GameCore.Util;

namespace GameCore {
    public class UmbilicalCordEffect : Effect {

        public System.Func<Vector3?> getStartPoint;
        public System.Func<Vector3?> getEndPoint;
        /// <summary>
        /// A missing getter yields null here, which LateUpdate treats like a lost endpoint.
        /// </summary>
        public Vector3? startPoint => getStartPoint?.Invoke();
        public Vector3? endPoint => getEndPoint?.Invoke();

        public Model model => this.GetComponent(ref _model);
        private Model _model;

        private void LateUpdate() {
            var s = startPoint;
            var e = endPoint;
            if (s.HasValue && e.HasValue) {
                // Both ends move 0.01 toward negative Z, so the cord draws just in front of what
                // it connects.
                var c = s.Value + Vector3.back * 0.01f;
                var d = e.Value + Vector3.back * 0.01f;
                transform.position = c;
                transform.localRotation = (d - c).LookRotation2D() * Quaternion.LookRotation(Vector3.up, Vector3.up);
                // The width is the start-to-end distance, which tiling repeats rather than
                // stretches; points 3 apart give size (3, 1).
                sr.size = new Vector2(Vector3.Distance(c, e.Value), 1);
            }
            else {
                Recycle();
            }
        }

        public static UmbilicalCordEffect Spawn(System.Func<Vector3?> getStartPoint, System.Func<Vector3?> getEndPoint) {
            // Falls back to the origin if there is no start getter; LateUpdate overwrites this
            // position anyway.
            var effect = Spawn<UmbilicalCordEffect>("umbilicalCord", getStartPoint?.Invoke() ?? Vector3.zero);
            effect.SetToInfiniteDuration();
            effect.getStartPoint = getStartPoint;
            effect.getEndPoint = getEndPoint;
            effect.sr.drawMode = SpriteDrawMode.Tiled;

            return effect;
        }
    }
}
