/*
 * Relays the camera's post-render message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnPostRenderListener : ListenerComponent
    {
        void OnPostRender()
        {
            InvokeListeners();
        }
    }
}
