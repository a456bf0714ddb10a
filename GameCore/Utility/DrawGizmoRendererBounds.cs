/*
 * Draws a wire box matching the attached Renderer's world bounds as a scene gizmo, fetching the
 * Renderer once and skipping drawing without one.
 */
using UnityEngine;

namespace GameCore
{
    public class DrawGizmoRendererBounds : MonoBehaviour
    {
        private Renderer ren;

        void OnDrawGizmos()
        {
            if (ren == null)
                ren = GetComponent<Renderer>();

            if (ren == null)
                return;

            Gizmos.DrawWireCube(ren.bounds.center, ren.bounds.size);
        }
    }
}
