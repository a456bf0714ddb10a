/*
 * Forwards each pointer-up event on this object, with its pointer data, to InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerUpListener : ListenerComponent<PointerEventData>, IPointerUpHandler
    {
        public void OnPointerUp(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
