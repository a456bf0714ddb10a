/*
 * Calls InvokeListeners once per press, with the press data, after the pointer has stayed down for
 * more than 0.2 unscaled seconds, so time scale and pause don't affect it; releasing earlier
 * clears the data and nothing fires.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerLongPressListener : ListenerComponent<PointerEventData>, IPointerDownHandler, IPointerUpHandler
    {
        private PointerEventData downData = default;
        private float downDelayedDuration = 0.2f;
        private float downDelayed_endTime = -1f;

        public void OnPointerDown(PointerEventData data)
        {
            downDelayed_endTime = Time.unscaledTime + downDelayedDuration;
            downData = data;
        }

        private void Update()
        {
            if (downData != null && Time.unscaledTime > downDelayed_endTime && downDelayed_endTime > 0)
            {
                InvokeListeners(downData);
                // Set to -1 so the same press fires only once, since the > 0 check then blocks
                // further calls.
                downDelayed_endTime = -1f;
            }
        }

        public void OnPointerUp(PointerEventData data)
        {
            downData = null;
        }
    }
}
