/*
 * Moves this object so the combined renderer bounds of it and its children sit against the parent
 * position (or the world origin) according to pivot, as fractions of the bounds size, plus offset;
 * it reruns on Start, on inspector edits and on every gizmo draw.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GameCore
{
    public class PivotController : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances and refilled on each call to avoid allocating a new list.
        /// </summary>
        private static List<Renderer> buffer = new List<Renderer>();

        public Vector3 pivot = new Vector3(0.5f, 0f, 0.5f);
        public Vector3 offset = new Vector3(0f, 0f, 0f);

        void Start()
        {
            UpdatePivot();
        }

        void OnDrawGizmos()
        {
            UpdatePivot();
        }

        void OnValidate()
        {
            UpdatePivot();
        }

        public void UpdatePivot()
        {
            var target = this.transform;
            var parent = this.transform.parent;
            var basePos = parent ? parent.position : Vector3.zero;

            if (target == null) return;

            // Reset first so the measured bounds don't depend on where the previous call left the
            // object.
            target.localPosition = Vector3.zero;
            target.GetComponentsInChildren(buffer);
            var bounds = buffer.GetMergedBounds();
            var toOffsetPos = basePos - bounds.min;
            // Size is unchanged, so bounds.min now equals basePos and the expression below starts
            // from the parent position.
            bounds.center = basePos + bounds.size / 2;

            target.position =
                bounds.min + bounds.size.Multiply(Vector3.one - pivot - Vector3.one) + toOffsetPos + offset;
        }
    }
}
