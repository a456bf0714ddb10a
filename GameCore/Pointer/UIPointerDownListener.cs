/*
 * Forwards each pointer-down event on this object, with its pointer data, to InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{

    public class UIPointerDownListener : ListenerComponent<PointerEventData>, IPointerDownHandler
    {
        public void OnPointerDown(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
