/*
 * Relays the collider's mouse-enter message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseEnterListener : ListenerComponent
    {
        void OnMouseEnter ()
        {
            InvokeListeners();
        }
    }
}
