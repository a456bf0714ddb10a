using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// A row of tab buttons made from a template child; the selected one is on.
    /// </summary>
    public class UITabBar : AgsBehaviour
    {
        Button _buttonPrefab;
        public Button buttonPrefab => FindChild(ref _buttonPrefab, "buttonPrefab");

        public IList<string> tabNames { get; set; }
        public Action<int> onSelect { get; set; }
        public int selectedIndex { get; private set; }

        public void Refresh()
        {
            var count = tabNames?.Count ?? 0;
            selectedIndex = Mathf.Clamp(selectedIndex, 0, Mathf.Max(0, count - 1));
            buttonPrefab.RefreshElements(count, transform, (e, i) => e.Bind(tabNames[i], () => Select(i)).isOn = selectedIndex == i);
        }

        void Select(int index)
        {
            selectedIndex = index;
            Refresh();
            onSelect?.Invoke(index);
        }
    }
}
