/*
 * Base component for one text effect, attached next to the animator on the same GameObject. It
 * registers with the animator while enabled and leaves when disabled. When the animator rebuilds
 * its mesh it calls UpdateVertices, which sends every vertex through UpdateVertex. Subclasses
 * override UpdateVertex, and the base version leaves the vertex unchanged.
 */
namespace GameCore {
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    [ExecuteAlways]
    /// <summary>
    /// 文本特效
    /// </summary>
    public class TELVIRIXTextEffector : MonoBehaviour {
        private TELVIRIXTextAnimator animator;

        public AnimationCurve curve;

        public float time => animator.time;


        protected void OnEnable() {
            animator = GetComponent<TELVIRIXTextAnimator>();

            this.animator?.effectors?.AddIfNotContains(this);
        }

        protected void OnDisable() {
            this.animator?.effectors?.Remove(this);
        }

        /// <summary>
        /// Inspector edits force a mesh rebuild so the change shows at once.
        /// </summary>
        protected void OnValidate() {
            this.animator?.SetDirty();
        }


        /// <summary>
        /// Copies each helper and its vertex, lets UpdateVertex change both by ref, then writes the
        /// vertex back into the animator's shared list and the helper back into hs.
        /// </summary>
        public virtual void UpdateVertices(ref List<AGSUIVertexHelper> hs) {
            for(int i=0;i<hs.Count;i++) {
                var h = hs[i];
                
                var v = h.vertex;
                UpdateVertex(ref v,ref h);

                h.vertex = v;
                hs[i] = h;
            }
        }

        public virtual void UpdateVertex(ref UIVertex v,ref AGSUIVertexHelper h) {
            
        }
    }
}
