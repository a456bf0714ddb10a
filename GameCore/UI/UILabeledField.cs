/*
 * Wraps a label and a field group laid out horizontally and exposes width settings for each part.
 * The label and the group are found anywhere below this object and cached, and field is the
 * group's first child.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore {
    public class UILabeledField : AgsBehaviour {

        private TMP_Text _label;
        public TMP_Text label => this.FindChildDeep(ref _label);

        private RectTransform _fieldGroup;
        public RectTransform fieldGroup => this.FindChildDeep(ref _fieldGroup);

        private HorizontalLayoutGroup _fieldLayoutGroup;
        public HorizontalLayoutGroup fieldLayoutGroup => fieldGroup.GetComponent(ref _fieldLayoutGroup);

        private HorizontalLayoutGroup _layoutGroup;
        public HorizontalLayoutGroup layoutGroup => this.GetComponent(ref _layoutGroup);

        public Transform field => fieldGroup?.GetChild(0);

        public void SetLabelMinWidth(float w) {
            // Changes nothing when the label has no LayoutElement, whereas the other setters add
            // one.
            label?.GetComponent<LayoutElement>()
                    ?.With((x) => x.minWidth = w);
        }

        public void SetMinWidth(float w) {
            this.GetOrAddComponent<LayoutElement>().minWidth = w;
        }

        public void SetFieldMinWidth(float w) {
            // The LayoutElement goes on the field group, the object that holds fieldLayoutGroup.
            fieldLayoutGroup.GetOrAddComponent<LayoutElement>().minWidth = w;
        }

        public void SetFieldForceExpandWidth(bool b) {
            fieldLayoutGroup.childForceExpandWidth = b;
        }
    }
}
