/*
 * UI Image that renders with its own copy of the base rendering material, made once, and sets that
 * copy's _StencilComp to NotEqual on every request.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class HoleImage : Image
    {
        private Material mat;
        
        public override Material materialForRendering
        {
            get
            {
                if (mat == null)
                {
                    mat = Instantiate(base.materialForRendering);
                }
                mat.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);

                return mat;
            }
        }
    }
}
