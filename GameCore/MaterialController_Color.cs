/*
 * Applies color to the shader property named propertyName on this object's Renderer through a
 * MaterialPropertyBlock, both on enable and whenever inspector values change, so the shared
 * material asset is left untouched.
 */
using UnityEngine;

namespace GameCore
{
    public class MaterialController_Color : MonoBehaviour
    {
        public string propertyName = "_Color";
        [ColorUsage(true, true)] public Color color = default;
        private Renderer _ren = default;
        private Renderer ren => _ren ? _ren : (_ren = GetComponent<Renderer>());
        private MaterialPropertyBlock block = null;

        void OnValidate()
        {
            block = block != null ? block : new MaterialPropertyBlock();
            // Reading the current block first keeps any other overrides already set on the
            // renderer.
            ren.GetPropertyBlock(block);
            block.SetColor(propertyName, color);
            ren.SetPropertyBlock(block);
        }

        private void OnEnable()
        {
            OnValidate();
        }
    }
}
