/*
 * Forwards every 2D trigger-stay message and the other Collider2D to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerStay2DListener : ListenerComponent<Collider2D>
    {
        private void OnTriggerStay2D(Collider2D co)
        {
            InvokeListeners(co);
        }
    }
}
