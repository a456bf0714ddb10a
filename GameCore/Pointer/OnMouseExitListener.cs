/*
 * Relays the collider's mouse-exit message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseExitListener : ListenerComponent
    {
        void OnMouseExit ()
        {
            InvokeListeners();
        }
    }
}
