/*
 * Pooled effect that follows a transform each frame, sitting 0.1 units toward negative Z. It
 * recycles itself when the target becomes null or the duration ends.
 */
using UnityEngine;

namespace GameCore {
    public class FollowingEffect : Effect {
        public Transform followTarget;

        protected override void Update() {
            base.Update();
            if (followTarget != null) {
                // The offset toward negative Z keeps the effect drawn in front of the target.
                transform.position = followTarget.position + Vector3.back * 0.1f;
            }
            else {
                Recycle();
            }
        }

        public static FollowingEffect Spawn(string id, float duration, Transform followTarget) {
            var effect = Spawn<FollowingEffect>(id, followTarget.position);
            effect.followTarget = followTarget;
            effect.duration = duration;

            return effect;
        }
    }
}
