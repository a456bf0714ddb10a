/*
 * From pointer down until pointer up on this object, calls InvokeListeners every frame with the
 * data captured at the press; OnPointerUp clears that data, which stops the calls.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerHoldListener : ListenerComponent<PointerEventData>, IPointerDownHandler, IPointerUpHandler
    {
        private PointerEventData downData = default;

        public void OnPointerDown(PointerEventData data)
        {
            downData = data;
        }

        private void Update()
        {
            if (downData != null)
            {
                InvokeListeners(downData);
            }
        }

        public void OnPointerUp(PointerEventData data)
        {
            downData = null;
        }
    }
}
