/*
 * Relays Unity's became-invisible message for this renderer to InvokeListeners without arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnBecameInvisibleListener : ListenerComponent
    {
        private void OnBecameInvisible()
        {
            InvokeListeners();
        }
    }
}
