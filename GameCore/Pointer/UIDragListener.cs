/*
 * Forwards every drag event the EventSystem sends to this object, with its pointer data, to
 * InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{

    public class UIDragListener : ListenerComponent<PointerEventData>, IDragHandler
    {
        public void OnDrag(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
