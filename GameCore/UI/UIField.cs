/*
 * Exposes a label text component, found deep among children once, then cached.
 */
using TMPro;

namespace GameCore
{
    public class UIField : AgsBehaviour
    {
        private TMP_Text _labelText;

        public TMP_Text labelText => this.FindChildDeep(ref this._labelText);
    }
}
