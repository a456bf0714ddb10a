// Stand-in for Voxel2Unity (a MagicaVoxel-to-Unity converter): VoxData holds one node of a voxel scene
// (its voxels as palette indices + 1, 0 = empty; MagicaVoxel axes, z up).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Voxel2Unity
{
    public class VoxData
    {
        public string Name;
        public VoxData Parent;
        public List<VoxData> children;
        public Vector3Int LocalPosition;
        public byte RotationData;
        public int? ModelId;
        public int SizeX, SizeY, SizeZ;
        public int[,,] Voxels;
        public Color[] Palatte;
        // size of one voxel, in voxels of the full-detail model
        public int lodLevel = 1;

        public Vector3 Size => new Vector3(SizeX, SizeY, SizeZ);

        // A coarser copy: each block of level^3 voxels becomes one voxel of the block's most used colour.
        public VoxData GetLODVoxelData(int level)
        {
            if (Voxels == null) return null;
            if (level <= 1) return this;
            var lod = new VoxData
            {
                Name = Name, Parent = Parent, LocalPosition = LocalPosition / level, RotationData = RotationData,
                ModelId = ModelId, Palatte = Palatte, lodLevel = lodLevel * level,
                SizeX = (SizeX + level - 1) / level, SizeY = (SizeY + level - 1) / level, SizeZ = (SizeZ + level - 1) / level
            };
            lod.Voxels = new int[lod.SizeX, lod.SizeY, lod.SizeZ];
            var counts = new Dictionary<int, int>();
            for (var x = 0; x < lod.SizeX; x++)
            for (var y = 0; y < lod.SizeY; y++)
            for (var z = 0; z < lod.SizeZ; z++)
            {
                counts.Clear();
                for (var i = x * level; i < Mathf.Min((x + 1) * level, SizeX); i++)
                for (var j = y * level; j < Mathf.Min((y + 1) * level, SizeY); j++)
                for (var k = z * level; k < Mathf.Min((z + 1) * level, SizeZ); k++)
                    if (Voxels[i, j, k] != 0)
                        counts[Voxels[i, j, k]] = counts.GetValueOrDefault(Voxels[i, j, k]) + 1;
                lod.Voxels[x, y, z] = counts.Count == 0 ? 0 : counts.MaxBy(c => c.Value).Key;
            }
            return lod;
        }
    }
}
