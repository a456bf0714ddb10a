/*
 * Forwards each 2D trigger-enter message and the other Collider2D to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnTriggerEnter2DListener : ListenerComponent<Collider2D>
    {
        private void OnTriggerEnter2D(Collider2D co)
        {
            InvokeListeners(co);
        }
    }
}
