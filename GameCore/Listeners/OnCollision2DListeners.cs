/*
 * Forwards each 2D collision-enter message and its Collision2D data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionEnter2DListener : ListenerComponent<Collision2D>
    {
        private void OnCollisionEnter2D(Collision2D co)
        {
            InvokeListeners(co);
        }
    }

}
