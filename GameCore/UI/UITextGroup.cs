using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace GameCore
{
    /// <summary>
    /// A column of texts made from a template child (UIRoot's input hints).
    /// </summary>
    public class UITextGroup : AgsBehaviour
    {
        TMP_Text _textPrefab;
        public TMP_Text textPrefab => FindChild(ref _textPrefab, "textPrefab");

        public void Set(IEnumerable<string> texts)
        {
            var list = texts?.ToList();
            textPrefab.RefreshElements(list?.Count ?? 0, transform, (e, i) => e.SetText(list[i]));
        }

        public void Clear() => Set(null);
    }
}
