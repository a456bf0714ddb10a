/*
 * Each LateUpdate, takes the position change since the previous frame, normalizes it and snaps it
 * with Vector3Extension.Snap, then calls InvokeListeners only when that snapped direction differs
 * from the last one sent.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTransformSnappedVelocityChangedListener : ListenerComponent<Vector3>
    {
        private Vector3 lastVelocity = default;
        /// <summary>
        /// Starts at the origin, so the first frame's delta is the whole world position.
        /// </summary>
        private Vector3 lastPosition = default;

        private void LateUpdate()
        {
            var velocity = this.transform.position - lastPosition;
            velocity = Vector3Extension.Snap(velocity.normalized, 1);
            if (lastVelocity != velocity)
            {
                InvokeListeners(velocity);
                lastVelocity = velocity;
            }
            lastPosition = this.transform.position;
        }
    }
}
