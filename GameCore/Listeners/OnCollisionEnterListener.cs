/*
 * Forwards each 3D collision-enter message and its Collision data to InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{

    public class OnCollisionEnterListener : ListenerComponent<Collision>
    {
        private void OnCollisionEnter(Collision co)
        {
            InvokeListeners(co);
        }
    }
}
