/*
 * Relays Unity's editor gizmo-drawing message to InvokeListeners with no arguments.
 */
using UnityEngine;

namespace GameCore
{

    public class OnDrawGizmosListener : ListenerComponent
    {
        private void OnDrawGizmos()
        {
            InvokeListeners();
        }
    }
}
