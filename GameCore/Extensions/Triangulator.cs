using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 把一个简单多边形（点按顺序排列）切成三角形（耳切法），结果是点的下标
    /// </summary>
    public class Triangulator
    {
        private readonly Vector2[] points;

        public Triangulator(Vector2[] points)
        {
            this.points = points ?? new Vector2[0];
        }

        public int[] Triangulate()
        {
            var n = points.Length;
            var triangles = new List<int>();
            if (n < 3)
            {
                return triangles.ToArray();
            }

            var indices = new List<int>(n);
            var counterClockwise = SignedArea() > 0;
            for (var i = 0; i < n; i++)
            {
                indices.Add(counterClockwise ? i : n - 1 - i);
            }

            var guard = 2 * n;
            var v = indices.Count - 1;
            while (indices.Count > 2 && guard-- > 0)
            {
                var count = indices.Count;
                var u = v % count;
                v = (u + 1) % count;
                var w = (v + 1) % count;
                if (!IsEar(indices, u, v, w))
                {
                    continue;
                }

                triangles.Add(indices[u]);
                triangles.Add(indices[v]);
                triangles.Add(indices[w]);
                indices.RemoveAt(v);
                guard = 2 * indices.Count;
            }

            if (!counterClockwise)
            {
                triangles.Reverse();
            }
            return triangles.ToArray();
        }

        private float SignedArea()
        {
            var area = 0f;
            for (int p = points.Length - 1, q = 0; q < points.Length; p = q++)
            {
                area += points[p].x * points[q].y - points[q].x * points[p].y;
            }
            return area * 0.5f;
        }

        private bool IsEar(List<int> indices, int u, int v, int w)
        {
            var a = points[indices[u]];
            var b = points[indices[v]];
            var c = points[indices[w]];
            if (Cross(a, b, c) <= 1e-7f)
            {
                return false;
            }

            for (var i = 0; i < indices.Count; i++)
            {
                if (i == u || i == v || i == w)
                {
                    continue;
                }
                if (InsideTriangle(a, b, c, points[indices[i]]))
                {
                    return false;
                }
            }
            return true;
        }

        private static float Cross(Vector2 a, Vector2 b, Vector2 c) => (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);

        private static bool InsideTriangle(Vector2 a, Vector2 b, Vector2 c, Vector2 p)
        {
            return Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
        }
    }
}
