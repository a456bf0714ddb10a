/*
 * Forwards every 2D collision-stay message and its Collision2D data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionStay2DListener : ListenerComponent<Collision2D>
    {
        private void OnCollisionStay2D(Collision2D co)
        {
            InvokeListeners(co);
        }
    }
}
