/*
 * Spawns the "heal" effect on a target for one second, tracking its position 0.1 units toward
 * negative Z. It recycles early if the target becomes null.
 */
using UnityEngine;

namespace GameCore {
    public class HealEffect : Effect {
        public Transform followTarget;

        protected override void Update() {
            base.Update();
            if (followTarget != null) {
                transform.position = followTarget.position + Vector3.back * 0.1f;
            }
            else {
                Recycle();
            }
        }

        public static HealEffect Spawn(Transform followTarget) {
            var effect = Spawn<HealEffect>("heal", followTarget.position);
            effect.followTarget = followTarget;
            effect.duration = 1f;

            return effect;
        }
    }
}
