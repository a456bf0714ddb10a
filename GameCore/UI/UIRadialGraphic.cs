/*
 * Draws a pie chart as a UI mesh in which each weight becomes a slice sized by its share of the
 * total. Each slice is followed by a darkened gap wedge, so the slices share what is left of 360
 * degrees after all the gaps. Because of the ExecuteAlways attribute the mesh is also rebuilt in
 * edit mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// 基于权重的扇形盘图形组件，支持不同颜色的分段
    /// </summary>
    [ExecuteAlways]
    public class UIRadialGraphic : Graphic
    {
        /// <summary>
        /// Weights at or below zero are raised to 0.0001 before normalizing, so every entry still
        /// produces a thin slice.
        /// </summary>
        [Tooltip("每个扇区的占比（自动归一化）")]
        public List<float> weights = new List<float>();

        /// <summary>
        /// Entries without a color fall back to the Graphic's own color, and listed colors are
        /// multiplied by it.
        /// </summary>
        [Tooltip("每个扇区的颜色")]
        public List<Color> sliceColors = new List<Color>();

        [Range(3, 128)]
        public int segmentsPerSlice = 20;
        /// <summary>
        /// Clockwise makes the angle step negative, because angles here increase counterclockwise
        /// from the positive x axis, where startAngle 0 lies.
        /// </summary>
        public bool clockwise = true;
        [Header("Pie Chart Settings")]
        public float startAngle = 0f;
        
        [Header("Gap Settings")]
        [Tooltip("每个分段之间的间隙角度（度）")]
        [Range(0f, 30f)]
        public float gapAngle = 2f;
        
        [Tooltip("间隙颜色变暗的倍数")]
        [Range(0.1f, 1f)]
        public float gapDarkenFactor = 0.7f;

        /// <summary>
        /// Each slice and gap is a triangle fan: a centre vertex, segments+1 rim vertices, and
        /// triangles (centre, s+1, s+2).
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            if (weights.Count == 0) return;

            float total = 0;
            foreach (var w in weights)
                total += Mathf.Max(0.0001f, w);

            float a1 = startAngle;
            float dir = clockwise ? -1 : 1;

            // The centre and radius come from the rect in local space, so the disc fits the
            // shorter side of the rect.
            Vector2 center = rectTransform.rect.center;
            float radius = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height) * 0.5f;
            
            // 计算总间隙角度
            float totalGapAngle = gapAngle * weights.Count;
            // 实际扇区角度（减去间隙）
            float effectiveAngle = 360f - totalGapAngle;

            // The gap count equals the slice count because a gap follows the last slice too,
            // closing the circle. For example, three weights 1, 1, 2 with a 2 degree gap leave 354
            // degrees, and the weight 2 slice gets 0.5 of that, or 177 degrees.
            for (int i = 0; i < weights.Count; i++)
            {
                float fraction = Mathf.Max(0.0001f, weights[i]) / total;
                float delta = effectiveAngle * fraction;

                Color c = i < sliceColors.Count ? sliceColors[i] * color : color;
                // The arc resolution scales with the share: 20 segments at a fraction of 0.25
                // gives 5, never fewer than 2.
                int segments = Mathf.Max(2, Mathf.CeilToInt(segmentsPerSlice * fraction));

                float start = a1 * Mathf.Deg2Rad;
                float end = (a1 + dir * delta) * Mathf.Deg2Rad;

                // --- 绘制扇区 ---
                int idxStart = vh.currentVertCount;
                vh.AddVert(center, c, Vector2.zero);

                for (int s = 0; s <= segments; s++)
                {
                    float t = (float)s / segments;
                    float angle = Mathf.Lerp(start, end, t);
                    Vector2 dir2 = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                    Vector2 pos = center + dir2 * radius;
                    vh.AddVert(pos, c, Vector2.zero);
                }

                for (int s = 0; s < segments; s++)
                {
                    vh.AddTriangle(idxStart, idxStart + s + 1, idxStart + s + 2);
                }

                a1 += dir * delta;
                
                // --- 绘制间隙 ---
                if (gapAngle > 0.01f)
                {
                    // 间隙颜色为扇区颜色的变暗版本
                    Color gapColor = new Color(
                        c.r * gapDarkenFactor,
                        c.g * gapDarkenFactor,
                        c.b * gapDarkenFactor,
                        c.a
                    );
                    
                    float gapStart = a1 * Mathf.Deg2Rad;
                    float gapEnd = (a1 + dir * gapAngle) * Mathf.Deg2Rad;
                    // This gives roughly one segment per 10 degrees: a 2 degree gap uses 1, and a
                    // 25 degree gap uses 3.
                    int gapSegments = Mathf.Max(1, Mathf.CeilToInt(gapAngle / 10f)); // 每10度一个分段
                    
                    int gapIdxStart = vh.currentVertCount;
                    vh.AddVert(center, gapColor, Vector2.zero);
                    
                    for (int s = 0; s <= gapSegments; s++)
                    {
                        float t = (float)s / gapSegments;
                        float angle = Mathf.Lerp(gapStart, gapEnd, t);
                        Vector2 dir2 = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
                        Vector2 pos = center + dir2 * radius;
                        vh.AddVert(pos, gapColor, Vector2.zero);
                    }
                    
                    for (int s = 0; s < gapSegments; s++)
                    {
                        vh.AddTriangle(gapIdxStart, gapIdxStart + s + 1, gapIdxStart + s + 2);
                    }
                }
                
                // The angle advances by the gap even when it is too small to draw, so slice
                // positions stay consistent.
                a1 += dir * gapAngle;
            }
        }
    }
}
