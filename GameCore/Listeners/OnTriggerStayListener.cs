/*
 * Forwards every 3D trigger-stay message and the other Collider to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerStayListener : ListenerComponent<Collider>
    {
        private void OnTriggerStay(Collider co)
        {
            InvokeListeners(co);
        }
    }
}
