/*
 * Makes a UI graphic act as an inverted mask: each material the graphic requests is copied with
 * its stencil comparison set to NotEqual, and every late update the object takes the rotation and
 * rect of its grandparent RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Pool;
using TMPro;
namespace GameCore {
    [ExecuteAlways]
    public class UIInvertedMask : AgsBehaviour, IMaterialModifier {
        Material m_InvertedMaterial;
        public Material GetModifiedMaterial(Material baseMaterial) {
            // Each call frees the copy made by the previous call, so at most one copy is owned at
            // a time.
            ReleaseInvertedMaterial();
            var m = new Material(baseMaterial);
            m_InvertedMaterial = m;
            m.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return m;
        }
        void ReleaseInvertedMaterial() {
            if (m_InvertedMaterial == null)
                return;
            if (Application.isPlaying)
                Destroy(m_InvertedMaterial);
            else
                DestroyImmediate(m_InvertedMaterial);
            m_InvertedMaterial = null;
        }
        void LateUpdate() {
            var rt = (transform as RectTransform);
            var parentRT = rt?.parent?.parent as RectTransform;
            if (parentRT == null)
                return;
            transform.eulerAngles = parentRT.eulerAngles;
            rt.SetActualRect(parentRT.GetActualRect());
        }
    }
}
