/*
 * Places child RectTransforms on a circle, giving each an arc proportional to its weight and
 * centering the child in that arc. Weights pair with children by index; children beyond the list
 * count as 1, and every weight is raised to at least 0.0001. All three layout callbacks run the
 * same Arrange, which also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    [ExecuteAlways]
    public class UIRadialLayoutGroup : LayoutGroup
    {
        [Tooltip("圆的半径")]
        public float radius = 100f;

        [Tooltip("起始角度 (度数)")]
        public float startAngle = 0f;

        [Tooltip("是否顺时针")]
        public bool clockwise = true;

        [Tooltip("子元素是否朝向旋转的方向")]
        public bool rotateChildren = false;

        [Tooltip("每个元素的占比 (与子物体一一对应)，自动归一化")]
        public List<float> weights = new List<float>();

        public override void SetLayoutHorizontal() => Arrange();
        public override void SetLayoutVertical() => Arrange();
        public override void CalculateLayoutInputVertical() => Arrange();

        private void Arrange()
        {
            if (rectChildren.Count == 0) return;

            float total = 0;
            for (int i = 0; i < rectChildren.Count; i++)
                total += Mathf.Max(0.0001f, i < weights.Count ? weights[i] : 1f);

            if (total <= 0f)
                total = rectChildren.Count;

            float angle = startAngle;
            float dir = clockwise ? 1 : -1;

            // The center is measured from the top-left corner because SetChildAlongAxis positions
            // along axis 1 downward from the top edge; a positive sine therefore moves a child
            // down, so increasing angles run clockwise on screen.
            Vector2 center = new Vector2(
                rectTransform.rect.width * rectTransform.pivot.x,
                rectTransform.rect.height * (1f - rectTransform.pivot.y)
            );

            for (int i = 0; i < rectChildren.Count; i++)
            {
                var child = rectChildren[i];
                float w = i < weights.Count ? weights[i] : 1f;
                float fraction = Mathf.Max(0.0001f, w) / total;

                float delta = 360f * fraction;
                // Example: four equal weights, startAngle 0, clockwise: the first child sits at 45
                // degrees and the second at 135.
                float midAngle = angle + dir * delta / 2;

                float rad = midAngle * Mathf.Deg2Rad;
                Vector2 offset = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius;

                Vector2 pos = center + offset;

                SetChildAlongAxis(child, 0, pos.x - child.sizeDelta.x * child.pivot.x);
                SetChildAlongAxis(child, 1, pos.y - child.sizeDelta.y * child.pivot.y);

                if (rotateChildren)
                {
                    // Wraps the mid angle into 0 to 360 and adds 90; a child at 45 degrees gets a
                    // world rotation of -135.
                    float rotAngle = (midAngle % 360f + 360f) % 360f + 90f;
                    child.rotation = Quaternion.Euler(0, 0, -rotAngle);
                }

                angle += dir * delta;
            }
        }
    }
}
