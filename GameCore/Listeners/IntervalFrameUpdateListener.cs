/*
 * Calls listeners with itself every second frame: firing at frame 10 sets the next frame to 11, so
 * frame 12 fires next.
 */
using UnityEngine;

namespace GameCore
{
    public class IntervalFrameUpdateListener : ListenerComponent<IntervalFrameUpdateListener>
    {
        public int nextUpdateFrameCount;

        private void Update()
        {
            if (Time.frameCount > nextUpdateFrameCount)
            {
                nextUpdateFrameCount = Time.frameCount + 1;
                InvokeListeners(this);
            }
        }
    }
}
