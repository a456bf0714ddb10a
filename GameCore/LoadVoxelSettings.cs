/*
 * Unity-serializable bundle of voxel load options: shader, collider kind, pivot, scale, LOD count
 * and clone-name separator.
 */
using UnityEngine;

namespace GameCore
{
    [System.Serializable]
    public class LoadVoxelSettings
    {
        public enum ColliderType
        {
            None = 0,
            Box = 1,
            Mesh = 2,
        }

        public Shader shader;
        public ColliderType colliderType;

        public Vector3 pivot = new(0.5f, 0.5f, 0.5f);

        public float scale = 1f;

        public int lodCount = 1;

        public string cloneNamePostfixSeparator = "#";
    }
}
