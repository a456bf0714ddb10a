using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Pool;
using TMPro;
namespace GameCore {
    [ExecuteAlways]
    public class UIInvertedMask : AgsBehaviour, IMaterialModifier {
        public Material GetModifiedMaterial(Material baseMaterial) {
            var m = new Material(baseMaterial);
            m.SetInt("_StencilComp", (int)UnityEngine.Rendering.CompareFunction.NotEqual);
            return m;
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
