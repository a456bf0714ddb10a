/*
 * Pairs an icon image with a TMP text label, both found as named children, and lets callers
 * replace the label text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIIconText : AgsBehaviour
    {
        Image _iconImage;
        public Image iconImage => this.FindChildOrAddComponent(ref _iconImage, "iconImage");
        TMP_Text _text;
        public TMP_Text text => this.FindChildOrAddComponent(ref _text, "text");
        public void SetText(string text)
        {
            this.text.SetText(text);
        }
    }
}
