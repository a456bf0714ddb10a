/*
 * Tints each vertex by a colour lerped from srcColor to destColor along the curve at the
 * character's progress. The tint is multiplied with the original vertex colour, so a white tint
 * keeps it unchanged.
 */
namespace GameCore {
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 进行颜色动画
    /// </summary>
    public class TELVIRIXTextLerpColorEffector : TELVIRIXTextEffector {
        public Color srcColor;
        public Color destColor;
        
        public override void UpdateVertex(ref UIVertex v,ref AGSUIVertexHelper h) {
            var c = Color.Lerp(srcColor,destColor, this.curve.Evaluate(h.character.charTime));
            v.color = h.initialVertex.color * c;
        }
    }
}
