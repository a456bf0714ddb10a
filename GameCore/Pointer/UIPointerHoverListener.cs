using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    /// <summary>
    /// Between pointer enter and exit, calls InvokeListeners every frame with the enter data, but
    /// pauses while a press is held; a fresh enter also clears the pressed flag, so hovering
    /// resumes even if the release was missed.
    /// </summary>
    public class UIPointerHoverListener : ListenerComponent<PointerEventData>, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
    {
        private PointerEventData enterData = default;
        private bool down;

        public void OnPointerEnter(PointerEventData eventData)
        {
            enterData = eventData;
            down = false;
        }

        private void Update()
        {
            if (enterData != null && !down)
            {
                InvokeListeners(enterData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            enterData = null;
        }

        /// <summary>
        /// Implemented explicitly, so these two handlers are reachable only through their
        /// interfaces, which is how the EventSystem calls them.
        /// </summary>
        void IPointerDownHandler.OnPointerDown(PointerEventData eventData)
        {
            down = true;
        }

        void IPointerUpHandler.OnPointerUp(PointerEventData eventData)
        {
            down = false;
        }

    }
}
