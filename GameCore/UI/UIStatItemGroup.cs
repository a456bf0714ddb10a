using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// A row of icon buttons made from a template child: each shows a config's icon, a count and a fill
    /// (a buff's time left); with allowText the name too.
    /// </summary>
    public class UIStatItemGroup : AgsBehaviour
    {
        Button _itemPrefab;
        public Button itemPrefab => FindChild(ref _itemPrefab, "itemPrefab");

        public bool allowText { get; set; }
        public bool allowNavigation { get; set; } = true;

        /// <summary>
        /// Called with the index of the entry selected.
        /// </summary>
        public Action<int> onSelect { get; set; }

        public void Refresh<T>(IReadOnlyList<T> items, Func<T, ConfigAccessor> getConfig, Func<T, double> getCount, Func<T, float> getFill)
        {
            itemPrefab.RefreshElements(items?.Count ?? 0, transform, (e, i) =>
            {
                var config = getConfig(items[i]);
                var count = getCount(items[i]);
                var countText = count != 1 ? count.FormatCount() : "";
                var b = e.Bind(allowText ? $"{config?.finalDisplayName} {countText}".Trim() : countText, () => onSelect?.Invoke(i));
                b.onSelect = () => onSelect?.Invoke(i);
                b.navigation = new Navigation { mode = allowNavigation ? Navigation.Mode.Automatic : Navigation.Mode.None };
                b.iconImage.SetIconFromConfig(config);
                var fillImage = e.FindChild<Image>("fillImage");
                if (fillImage) fillImage.fillAmount = getFill(items[i]);
            });
        }
    }
}
