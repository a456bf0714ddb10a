/*
 * Relays Unity's message that this transform's parent changed to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnTransformParentChangedListener : ListenerComponent
    {
        private void OnTransformParentChanged()
        {
            InvokeListeners();
        }
    }
}
