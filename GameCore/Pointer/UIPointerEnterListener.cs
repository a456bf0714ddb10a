/*
 * Forwards each pointer-enter event on this object, with its pointer data, to InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPointerEnterListener : ListenerComponent<PointerEventData>, IPointerEnterHandler
    {

        public void OnPointerEnter(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
