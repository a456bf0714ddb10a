/*
 * Forwards Unity's application focus changes, with the new focus flag, to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnApplicationFocusListener : ListenerComponent<bool>
    {
        void OnApplicationFocus(bool hasFocus)
        {
            InvokeListeners(hasFocus);
        }
    }

}
