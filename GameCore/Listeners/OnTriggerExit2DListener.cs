/*
 * Forwards each 2D trigger-exit message and the other Collider2D to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerExit2DListener : ListenerComponent<Collider2D>
    {
        private void OnTriggerExit2D(Collider2D co)
        {
            InvokeListeners(co);
        }
    }
}
