/*
 * Forwards each 3D trigger-exit message and the other Collider to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerExitListener : ListenerComponent<Collider>
    {
        private void OnTriggerExit(Collider co)
        {
            InvokeListeners(co);
        }
    }
}
