/*
 * Relays Unity's message that this transform's children changed to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnTransformChildrenChangedListener : ListenerComponent
    {
        void OnTransformChildrenChanged()
        {
            InvokeListeners();
        }
    }
}
