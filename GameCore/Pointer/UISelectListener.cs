/*
 * Forwards the EventSystem's select event and its data to InvokeListeners.
 */
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UISelectListener : ListenerComponent<BaseEventData>, ISelectHandler
    {
        public void OnSelect(BaseEventData data)
        {
            InvokeListeners(data);
        }
    }
}
