/*
 * Calls listeners with itself about once per second of Time.time, on the first frame after
 * nextUpdateTime.
 */
using UnityEngine;

namespace GameCore
{
    public class IntervalTimeUpdateListener : ListenerComponent<IntervalTimeUpdateListener>
    {
        public float nextUpdateTime;

        private void Update()
        {
            if (Time.time > nextUpdateTime)
            {
                nextUpdateTime = Time.time + 1;
                InvokeListeners(this);
            }
        }
    }
}
