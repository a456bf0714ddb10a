/*
 * Forwards each CharacterController hit message, with its ControllerColliderHit data, to
 * InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnControllerColliderHitListener : ListenerComponent<ControllerColliderHit>
    {
        void OnControllerColliderHit(ControllerColliderHit hit)
        {
            InvokeListeners(hit);
        }
    }
}
