/*
 * Forwards each pointer click the EventSystem sends to this object, with its pointer data, to
 * InvokeListeners.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{

    public class UIPointerClickListener : ListenerComponent<PointerEventData>, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData data)
        {
            InvokeListeners(data);
        }
    }
}
