/*
 * Extension methods for Unity sprites that derive geometry and texture coordinates from them:
 * bounds and triangle meshes built from the sprite's physics shapes, UV rectangles, and a flat
 * quad mesh. Polygon meshes can be extruded along +Z and then transformed by an optional matrix.
 * GetOrCreatePolygonMesh and GetUVRectCached store their results in static dictionaries and return
 * the stored instance on later calls. Static vertex buffers are shared and overwritten by each
 * call that uses them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public static class SpriteExtension
    {
        /// <summary>
        /// Scratch list for GetBoundsFromPhysicsShape, filled by GetPhysicsShape so no list is
        /// allocated per call.
        /// </summary>
        private static List<Vector2> physicsShapeBuffer = new List<Vector2>();
        /// <summary>
        /// The transform and thickness are part of the key, so one sprite with a different matrix
        /// or thickness gets its own mesh; entries are never removed here.
        /// </summary>
        private static Dictionary<(Sprite, Matrix4x4?, float), Mesh> spriteToMeshDict = new Dictionary<(Sprite, Matrix4x4?, float), Mesh>();
        /// <summary>
        /// Scratch list for CreatePolygonMesh, cleared before each physics shape is read into it.
        /// </summary>
        private static List<Vector2> shapeBuffer = new List<Vector2>();
        /// <summary>
        /// Entries are never removed, so a sprite keeps its first computed UV rect.
        /// </summary>
        private static Dictionary<Sprite, Rect> spriteToUVRectDict = new Dictionary<Sprite, Rect>();
        /// <summary>
        /// Only physics shape 0 is read. The result starts as default Bounds (zero size at the
        /// origin), so the origin is always enclosed: points (1,1) and (3,2) give min (0,0), max
        /// (3,2), and a sprite with no shapes gets the zero bounds.
        /// </summary>
        public static Bounds GetBoundsFromPhysicsShape(this Sprite sprite)
        {
            Bounds result = default(Bounds);

            var physicsShapeCount = sprite.GetPhysicsShapeCount();

            var count = physicsShapeCount > 0 ? sprite.GetPhysicsShape(0, physicsShapeBuffer) : 0;
            for (var i = 0; i < count; i++)
            {
                var v = physicsShapeBuffer[i];
                result.Encapsulate(v);
            }

            return result;
        }

        public static float GetScaleByPixelsPerUnit(this Sprite sprite) => Util.GetScaleByPixelsPerUnit(sprite);

        /// <summary>
        /// Turns the pixel pivot into a fraction of the sprite rect by dividing it by the rect
        /// size.
        /// </summary>
        public static Vector2 GetPercentPivot(this Sprite obj)
        {
            return obj.pivot.Divide(obj.rect.size);
        }

        public static Mesh GetOrCreatePolygonMesh(this Sprite sprite, Matrix4x4? transform = null, float thickness = 0)
        {
            if (sprite == null)
            {
                return null;
            }

            Mesh mesh;
            var key = (sprite, transform, thickness);
            // A cached mesh that was destroyed compares equal to null under Unity's operator, so
            // it is rebuilt and replaced.
            if (spriteToMeshDict.TryGetValue(key, out mesh) && mesh != null)
            {
                return mesh;
            }

            mesh = sprite.CreatePolygonMesh(transform, thickness);
            spriteToMeshDict[key] = mesh;
            return mesh;
        }

        public static Mesh CreatePolygonMesh(this Sprite sprite, Matrix4x4? transform, float thickness)
        {
            if (sprite == null)
            {
                return null;
            }

            var mesh = new Mesh();
            mesh.name = sprite.name;

            var shapeCount = sprite.GetPhysicsShapeCount();

            var triangleList = new List<int>();
            var vertexList = new List<Vector3>();
            // Offset added to each shape's triangle indices so they point into the combined vertex
            // list; with shapes of 4 and 5 points, the second shape's indices start at 4.
            var startIndex = 0;
            for (var i = 0; i < shapeCount; i++)
            {
                shapeBuffer.Clear();
                sprite.GetPhysicsShape(i, shapeBuffer);

                vertexList.AddRange(shapeBuffer.Select(v => new Vector3(v.x, v.y, 0)));

                Triangulator tr = new Triangulator(shapeBuffer.ToArray());
                triangleList.AddRange(tr.Triangulate().Select(x => x + startIndex));

                startIndex += shapeBuffer.Count;
            }

            // Extrusion runs before the transform, so the thickness lies along local +Z and is
            // then transformed with the rest.
            if (thickness > 0)
            {
                // Extrude mesh
                ExtrudeMesh(triangleList, vertexList, Vector3.forward * thickness);
            }

            if (transform != null)
            {
                for (var i = 0; i < vertexList.Count; i++)
                {
                    vertexList[i] = transform.Value.MultiplyPoint(vertexList[i]);
                }
            }
            mesh.vertices = vertexList.ToArray();
            mesh.triangles = triangleList.ToArray();
            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            mesh.RecalculateTangents();
            return mesh;
        }

        /// <summary>
        /// Appends a copy of every vertex shifted by thickness, so vertex i's copy sits at i +
        /// vertexCount. Each original triangle adds a reversed back face plus six triangles forming
        /// walls along its three edges, so n triangles become 8n.
        /// </summary>
        private static void ExtrudeMesh(List<int> triangleList, List<Vector3> vertexList,
            Vector3 thickness)
        {
            // Counts are taken before the loops because both loops append to these same lists.
            var vertexCount = vertexList.Count;
            var triangleCount = triangleList.Count;

            for (var i = 0; i < vertexCount; i++)
            {
                var newVert = vertexList[i] + thickness;
                vertexList.Add(newVert);
            }

            for (var i = 0; i < triangleCount; i += 3)
            {
                var triangle1 = triangleList[i];
                var triangle2 = triangleList[i + 1];
                var triangle3 = triangleList[i + 2];

                // Order 1, 3, 2 reverses the winding so the back face points the opposite way.
                triangleList.Add(triangle1 + vertexCount);
                triangleList.Add(triangle3 + vertexCount);
                triangleList.Add(triangle2 + vertexCount);

                triangleList.Add(triangle1);
                triangleList.Add(triangle1 + vertexCount);
                triangleList.Add(triangle2);

                triangleList.Add(triangle2);
                triangleList.Add(triangle1 + vertexCount);
                triangleList.Add(triangle2 + vertexCount);

                triangleList.Add(triangle2);
                triangleList.Add(triangle2 + vertexCount);
                triangleList.Add(triangle3);

                triangleList.Add(triangle3);
                triangleList.Add(triangle2 + vertexCount);
                triangleList.Add(triangle3 + vertexCount);

                triangleList.Add(triangle3);
                triangleList.Add(triangle3 + vertexCount);
                triangleList.Add(triangle1);

                triangleList.Add(triangle1);
                triangleList.Add(triangle3 + vertexCount);
                triangleList.Add(triangle1 + vertexCount);
            }
        }

        public static Rect GetUVRectCached(this Sprite sprite)
        {
            // A null sprite returns an empty Rect and is not cached.
            if (sprite == null)
            {
                return default(Rect);
            }

            Rect result;
            if (spriteToUVRectDict.TryGetValue(sprite, out result))
            {
                return result;
            }

            result = sprite.GetUVRect();
            spriteToUVRectDict[sprite] = result;
            return result;
        }

        public static Rect GetUVRect(this Sprite sprite)
        {
            // textureRect is the sprite's area within its texture; with x from 64 to 128 in a
            // 256-wide texture, u spans 0.25 to 0.5.
            Rect spriteRect = sprite.textureRect;
            int textureWidth = sprite.texture.width;
            int textureHeight = sprite.texture.height;

            var min = new Vector2((float)spriteRect.xMin / textureWidth, (float)spriteRect.yMin / textureHeight);
            var max = new Vector2((float)spriteRect.xMax / textureWidth, (float)spriteRect.yMax / textureHeight);

            return new Rect()
            {
                min = min,
                max = max,
            };
        }

        /// <summary>
        /// Vertices run from bounds min up the left side and across the top, and triangles 0,1,2
        /// and 2,3,0 cover the quad.
        /// </summary>
        public static Mesh CreateQuadMesh(this Sprite sprite)
        {
            Mesh mesh = new Mesh();

            //bounds
            var b = sprite.bounds;

            mesh.vertices = new Vector3[]
            {
                new Vector3(b.min.x, b.min.y), new Vector3(b.min.x, b.max.y), new Vector3(b.max.x, b.max.y), new Vector3(b.max.x, b.min.y)
            };

            mesh.triangles = new int[] {0, 1, 2, 2, 3, 0};

            // uv
            var pixelUv = new Vector2(1f / sprite.texture.width, 1f / sprite.texture.height);
            // UVs come from sprite.rect; tl holds the rect minimum and bl its (x, yMax) corner, so
            // each UV matches the vertex at the same index.
            var tl = new Vector2(sprite.rect.x, sprite.rect.y);
            var bl = new Vector2(sprite.rect.x, sprite.rect.yMax);
            var tr = new Vector2(sprite.rect.xMax, sprite.rect.yMax);
            var br = new Vector2(sprite.rect.xMax, sprite.rect.y);
            tl.Scale(pixelUv);
            bl.Scale(pixelUv);
            tr.Scale(pixelUv);
            br.Scale(pixelUv);

            mesh.uv = new Vector2[] {tl, bl, tr, br};

            // colors
            mesh.colors = new Color[] {
                Color.white,
                Color.white,
                Color.white,
                Color.white
            };
            return mesh;
        }
    }
}
