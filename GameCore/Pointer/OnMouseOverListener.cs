/*
 * Relays the collider's every-frame mouse-over message to InvokeListeners without arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnMouseOverListener : ListenerComponent
    {
        void OnMouseOver ()
        {
            InvokeListeners();
        }
    }
}
