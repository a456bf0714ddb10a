/*
 * Shows progress as dot elements made from a dot prefab, switching each dot's fill by its index.
 */
using UnityEngine;

namespace GameCore
{
    public class UIItemProgressBar: AgsBehaviour
    {
        private UIDot _prefab;
        private UIDot dotPrefab => this.FindChildOrAddComponent(ref _prefab, "dotPrefab");

        public void SetProgress(int progress, int max)
        {
            dotPrefab.RefreshElements(max, transform, (e, i) =>
            {
                // With progress 2, only indices 0 and 1 pass i < progress, so only those fills are
                // on.
                e.fill.SetActive(i < progress);
            });
        }

        class UIDot: AgsBehaviour
        {
            private RectTransform _fill;
            public RectTransform fill => this.FindChild(ref _fill, "fill");
        }
    }
}
