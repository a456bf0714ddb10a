/*
 * Moves each vertex by an offset lerped along the curve at the character's progress. For example,
 * srcOffset (0,-10,0), destOffset zero and a curve rising from 0 to 1 slide each character up 10
 * units.
 */
namespace GameCore {
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// 进行移动动画
    /// </summary>
    public class TELVIRIXTextLerpOffsetEffector : TELVIRIXTextEffector {
        
        public Vector3 srcOffset;
        public Vector3 destOffset;
        
        public override void UpdateVertex(ref UIVertex v,ref AGSUIVertexHelper h) {
            var offset = Vector3.Lerp(srcOffset,destOffset,this.curve.Evaluate(h.character.charTime));
            
            // Builds on the original position rather than the current one, so offsets never pile
            // up across rebuilds, and a later offset effector replaces this one's result.
            v.position = h.initialVertex.position + offset;
        }
    }
}
