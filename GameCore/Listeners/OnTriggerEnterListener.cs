/*
 * Forwards each 3D trigger-enter message and the other Collider to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerEnterListener : ListenerComponent<Collider>
    {
        private void OnTriggerEnter(Collider co)
        {
            InvokeListeners(co);
        }
    }
}
