/*
 * Relays the collider's mouse-down message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseDownListener : ListenerComponent
    {
        void OnMouseDown ()
        {
            InvokeListeners();
        }
    }
}
