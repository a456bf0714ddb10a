/*
 * Forwards the camera's render-image message, with its source and destination textures, to
 * InvokeListeners.
 */
using UnityEngine;

namespace GameCore
{
    public class OnRenderImageListener : ListenerComponent<RenderTexture, RenderTexture>
    {
        void OnRenderImage(RenderTexture src, RenderTexture dest)
        {
            InvokeListeners(src, dest);
        }
    }
}
