/*
 * Relays the collider's mouse-up-as-button message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseUpAsButtonListener : ListenerComponent
    {
        void OnMouseUpAsButton()
        {
            InvokeListeners();
        }
    }
}
