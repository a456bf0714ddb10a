// Stand-in for Voxel2Unity (a MagicaVoxel-to-Unity converter): VoxelMesh builds the mesh of a VoxData, one quad
// per visible voxel face, coloured through a palette texture of the colours used (one texel each).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Voxel2Unity
{
    public class VoxelMesh
    {
        // scale: size of one voxel in units; pivot: the model's origin as a fraction of its size (Unity axes, y up).
        // A node without voxels (a group) gets no mesh and an empty texture.
        public void CreateVoxelMesh(VoxData data, float scale, Vector3 pivot, ref Mesh[] meshes, ref Texture2D texture)
        {
            meshes = new Mesh[0];
            texture = new Texture2D(0, 0);
            if (data?.Voxels == null) return;
            // Unity axes: x = vox x, y = vox z, z = vox y
            var size = new Vector3Int(data.SizeX, data.SizeZ, data.SizeY);
            int Voxel(Vector3Int p) => p.x < 0 || p.y < 0 || p.z < 0 || p.x >= size.x || p.y >= size.y || p.z >= size.z
                ? 0
                : data.Voxels[p.x, p.z, p.y];

            var origin = Vector3.Scale(pivot, size);
            var texels = new Dictionary<int, int>();
            var colors = new List<Color>();
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var uvIndices = new List<int>();
            var triangles = new List<int>();
            for (var x = 0; x < size.x; x++)
            for (var y = 0; y < size.y; y++)
            for (var z = 0; z < size.z; z++)
            {
                var p = new Vector3Int(x, y, z);
                var value = Voxel(p);
                if (value == 0) continue;
                if (!texels.TryGetValue(value, out var texel))
                {
                    texels[value] = texel = colors.Count;
                    colors.Add(data.Palatte[value - 1]);
                }
                for (var axis = 0; axis < 3; axis++)
                for (var sign = -1; sign <= 1; sign += 2)
                {
                    var normal = Vector3Int.zero;
                    normal[axis] = sign;
                    if (Voxel(p + normal) != 0) continue;
                    // corners (0,0) (1,0) (1,1) (0,1) over the two other axes, taken so that the face looks along its normal
                    Vector3Int u = Vector3Int.zero, v = Vector3Int.zero;
                    u[(axis + 1) % 3] = 1;
                    v[(axis + 2) % 3] = 1;
                    var corner = sign > 0 ? p + normal : p;
                    var first = vertices.Count;
                    foreach (var c in new[] { corner, corner + u, corner + u + v, corner + v })
                    {
                        vertices.Add(((Vector3)c - origin) * scale);
                        normals.Add(normal);
                        uvIndices.Add(texel);
                    }
                    triangles.AddRange(sign > 0
                        ? new[] { first, first + 1, first + 2, first, first + 2, first + 3 }
                        : new[] { first, first + 2, first + 1, first, first + 3, first + 2 });
                }
            }
            if (vertices.Count == 0) return;

            texture = new Texture2D(colors.Count, 1);
            texture.filterMode = FilterMode.Point;
            texture.SetPixels(colors.ToArray());
            texture.Apply();
            var uv = uvIndices.ConvertAll(i => new Vector2((i + 0.5f) / colors.Count, 0.5f));

            var mesh = new Mesh();
            if (vertices.Count > 65535) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = vertices.ToArray();
            mesh.normals = normals.ToArray();
            mesh.uv = uv.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            meshes = new[] { mesh };
        }
    }
}
