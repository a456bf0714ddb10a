/*
 * Forwards every 3D collision-stay message and its Collision data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionStayListener : ListenerComponent<Collision>
    {
        private void OnCollisionStay(Collision co)
        {
            InvokeListeners(co);
        }
    }
}
