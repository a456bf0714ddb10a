/*
 * Each LateUpdate, reads the camera's world-space view rectangle relative to this transform,
 * clamps it inside rectTransform's area and writes it back; OnValidate runs the same step.
 */
using UnityEngine;

namespace GameCore
{
    public class CameraClamp : MonoBehaviour
    {
        public Camera cam;
        public RectTransform rectTransform;

        private void LateUpdate()
        {
            if (!cam || !rectTransform) return;

            var camRect = cam.GetWorldRect(transform);
            var rect = rectTransform.GetActualRect();
            // A zero-size area turns clamping off, and a zero width or height frees only that
            // axis, keeping the camera's own x or y.
            if (rect.size != Vector2.zero)
            {
                var clamped = camRect.ClampPosition(rect);
                if (rect.width == 0)
                {
                    clamped.x = camRect.x;
                }
                if (rect.height == 0)
                {
                    clamped.y = camRect.y;
                }
                
                camRect = clamped;
            }

            cam.SetWorldRect(camRect, transform);
        }

        private void OnValidate()
        {
            LateUpdate();
        }

        private void OnDrawGizmos()
        {
            if (!rectTransform) return;

        }
    }
}
