/*
 * Relays Unity's became-visible message for this renderer to InvokeListeners without arguments.
 */
using UnityEngine;

namespace GameCore
{
    public class OnBecameVisibleListener : ListenerComponent
    {
        private void OnBecameVisible()
        {
            InvokeListeners();
        }
    }
}
