/*
 * Replaces a UI graphic's material with one built from the UISprite shader and keeps its outline
 * color and width values in step with the serialized fields. The material is created on first
 * request and reused after that.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GameCore {
    public class UIOutlineEffect : UIBehaviour, IMaterialModifier {
        private Material mat;
        
        [SerializeField]
        private Color _color = Color.white;
        public Color color {
            get => _color;
            set {
                _color = value;
                if (mat) mat.SetColor("_OutlineColor", color);
            }
        }

        [SerializeField]
        private float _width = 1;
        public float width {
            get => _width;
            set { 
                _width = value;
                if (mat) mat.SetFloat("_OutlineWidth", width);
            }
        }


        public Material GetModifiedMaterial(Material baseMaterial) {
            // While disabled, the graphic keeps its own material.
            if (!isActiveAndEnabled)
                return baseMaterial;

            if (mat is null) {
                mat = new Material(Shader.Find("UISprite"));
                Refresh();
            }

            return mat;
        }

        protected override void OnEnable() {
            base.OnEnable();
            Refresh();
        }

        void Refresh() {
            if (mat == null)
                return;

            // Assigning each property to itself reruns its setter, which pushes the stored value
            // into the material.
            color = color;
            width = width;
        }
    }
}
