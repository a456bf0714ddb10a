/*
 * Forwards each pointer-exit event on this object, with its pointer data, to InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerExitListener : ListenerComponent<PointerEventData>, IPointerExitHandler
    {

        public void OnPointerExit(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
