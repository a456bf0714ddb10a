/*
 * Relays the camera's pre-render message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnPreRenderListener : ListenerComponent
    {
        void OnPreRender()
        {
            InvokeListeners();
        }
    }
}
