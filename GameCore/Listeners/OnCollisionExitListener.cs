/*
 * Forwards each 3D collision-exit message and its Collision data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionExitListener : ListenerComponent<Collision>
    {
        private void OnCollisionExit(Collision co)
        {
            InvokeListeners(co);
        }
    }
}
