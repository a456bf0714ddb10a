/*
 * Renders a camera into a render texture and fills a render texture with a solid color. The
 * camera's or the GPU's previous target is restored after each call.
 */
using UnityEngine;

namespace GameCore
{
    public static class RenderTextureExtension
    {
        private static Material spriteDefaultMat;

        /// <summary>
        /// A null camera does nothing. The camera's own target texture is put back after the single
        /// Render call.
        /// </summary>
        public static void RenderTo(this Camera cam, RenderTexture rt)
        {
            if (cam == null) return;
            var olrt = cam.targetTexture;
            cam.targetTexture = rt;
            cam.Render();
            cam.targetTexture = olrt;
        }

        static RenderTextureExtension()
        {
            // Runs once, on first use of the class, so every BlitTo shares one material.
            spriteDefaultMat = new Material(Shader.Find("Sprites/Default"));
        }

        // transparent背景簡単にblitできる
        public static void BlitTo(this Camera cam, RenderTexture rt)
        {
            // The temporary texture matches rt in size, with a 24-bit depth buffer. It is always
            // released after the blit, so nothing from the pool is kept.
            var rt_ = RenderTexture.GetTemporary(rt.width, rt.height, 24, RenderTextureFormat.Default);
            rt_.filterMode = FilterMode.Bilinear;
            cam.RenderTo(rt_);
            Graphics.Blit(rt_, rt, spriteDefaultMat);
            RenderTexture.ReleaseTemporary(rt_);
        }

        public static void FillColor(this RenderTexture rt, Color color)
        {
            var oldrt = RenderTexture.active;
            RenderTexture.active = rt;

            // Clears both depth and color of the active target, which is rt until the next line
            // restores the previous one.
            GL.Clear(true, true, color);

            RenderTexture.active = oldrt;
        }
    }
}
