/*
 * Finds a renderer's material by name, either on one renderer or across an array of renderers.
 */
using System;
using UnityEngine;

namespace GameCore
{
    public static class RendererExtension
    {
        public static Material FindMaterial(this Renderer renderer, string name)
        {
            // Renderer.materials returns per-renderer instances whose names end in " (Instance)".
            // Stripping that suffix lets the name given in the asset match.
            return Array.Find(renderer.materials, x => x.name.Replace(" (Instance)", "") == name);
        }

        public static Material FindMaterial(this Renderer[] renderers, string name)
        {
            // Renderers are searched in array order, and the first matching material is returned.
            // Null means no renderer had one.
            foreach (var renderer in renderers)
            {
                foreach (var x in renderer.materials)
                {
                    if (x.name.Replace(" (Instance)", "") == name)
                    {
                        return x;
                    }
                }
            }
            return null;
        }

        public static Material FindSharedMaterial(this Renderer renderer, string name)
        {
            // Shared materials keep their asset names, so the names are compared unchanged.
            return Array.Find(renderer.sharedMaterials, x => x.name == name);
        }
    }
}
