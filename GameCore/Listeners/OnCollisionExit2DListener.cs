/*
 * Forwards each 2D collision-exit message and its Collision2D data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionExit2DListener : ListenerComponent<Collision2D>
    {
        private void OnCollisionExit2D(Collision2D co)
        {
            InvokeListeners(co);
        }
    }
}
