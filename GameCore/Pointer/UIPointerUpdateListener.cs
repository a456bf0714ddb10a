/*
 * Calls InvokeListeners every frame while the pointer is over this object, passing the data from
 * the enter event, and stops once exit clears it.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerUpdateListener : ListenerComponent<PointerEventData>, IPointerEnterHandler, IPointerExitHandler
    {
        private PointerEventData enterData = default;

        public void OnPointerEnter(PointerEventData eventData)
        {
            enterData = eventData;
        }

        private void Update()
        {
            if (enterData != null)
            {
                InvokeListeners(enterData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            enterData = null;
        }
    }
}
