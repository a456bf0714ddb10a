/*
 * Forwards each particle collision message, with the other GameObject involved, to
 * InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnParticleCollisionListener : ListenerComponent<GameObject>
    {
        private void OnParticleCollision(GameObject other)
        {
            InvokeListeners(other);
        }
    }
}
