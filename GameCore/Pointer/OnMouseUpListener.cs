/*
 * Relays the collider's mouse-up message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseUpListener : ListenerComponent
    {
        void OnMouseUp ()
        {
            InvokeListeners();
        }
    }
}
