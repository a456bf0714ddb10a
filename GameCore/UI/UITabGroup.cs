/*
 * Shows a row of tab buttons and, under panelContainer, the child panel each tab names. SetOptions
 * drops null options, clamps the selected index, rebuilds the buttons and reselects a tab.
 * SelectTab hides the previous panel, shows the one found by name, records the index, passes the
 * panel to the tab's action and rebuilds the buttons so their on state follows the selection.
 * TabOption factories wrap typed or parameterless actions into one Action<Component>.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace GameCore
{
    public class UITabGroup : AgsBehaviour
    {
        private RectTransform _buttonGroup;

        public RectTransform buttonGroup => GetComponentOrFind(ref _buttonGroup, "buttonGroup");

        private Button _buttonPrefab;

        public Button buttonPrefab => buttonGroup.FindChild(ref _buttonPrefab, "buttonPrefab");

        private RectTransform _panelContainer;

        public RectTransform panelContainer => GetComponentOrFind(ref _panelContainer, "panelContainer");

        public int selectedTabIndex { get; private set; }

        public Transform currentPanel { get; private set; }

        /// <summary>
        /// A null panel, such as a name that Find does not match, leaves no panel shown.
        /// </summary>
        public void SwitchPanel(Transform panel)
        {
            if (currentPanel != null)
                currentPanel.Hide();
            this.currentPanel = panel;
            this.currentPanel?.Show();
        }

        void Awake()
        {
            // Panels start hidden so that only the one chosen by SwitchPanel is visible.
            panelContainer.GetChildren().Foreach(x => x.SetActive(false));
        }

        public IList<TabOption> options { get; private set; }

        public void SetOptions(IEnumerable<TabOption> _options)
        {
            options = _options?.Where(x => x != null).ToList() ?? new List<TabOption>();
            // Keeps the previous index while it is still valid; with 3 options an index of 4
            // becomes 2, and with none it becomes 0 and no tab is selected.
            if (selectedTabIndex >= options.Count)
                selectedTabIndex = Math.Max(0, options.Count - 1);
            Refresh();
            // Tabs without a panel name do not run their action here, only when their button is
            // pressed.
            if (options.Count > 0)
                SelectTab(selectedTabIndex, options?.Elem(selectedTabIndex)?.panelName != null);
        }

        public void SelectTab(int index, bool allowInvoke = true)
        {
            // The index must be within options.
            var option = options[index];
            this.SwitchPanel(option.panelName != null
                ? this.panelContainer.Find(option.panelName)
                : null);
            selectedTabIndex = index;
            if (allowInvoke)
                option.action?.Invoke(currentPanel);
            Refresh();
        }

        public void Refresh()
        {
            buttonPrefab.RefreshElements(options.Count, buttonGroup, (e, i) =>
            {
                var option = options[i];
                UIFactory.Bind(e, option.buttonText, () => { SelectTab(i); }).isOn = selectedTabIndex == i;
            });
        }
    }

    public class TabOption
    {
        public string buttonText;
        public string panelName;
        public Action<Component> action;

        private TabOption()
        {
        }

        /// <summary>
        /// The panel name defaults to the type name, so Create&lt;ShopPanel&gt; looks for a child
        /// named ShopPanel.
        /// </summary>
        public static TabOption Create<T>(string buttonText, Action<T> action) where T : Component
        {
            return Create(buttonText, typeof(T).Name, action);
        }

        public static TabOption Create<T>(string buttonText, string panelName, Action<T> action) where T : Component
        {
            return new TabOption()
            {
                buttonText = buttonText,
                panelName = panelName,
                action = (c) => { action?.Invoke(c.GetOrAddComponent<T>()); }
            };
        }

        public static TabOption Create(string buttonText, string panelName, Action<Component> action)
        {
            return new TabOption()
            {
                buttonText = buttonText,
                panelName = panelName,
                action = action
            };
        }

        public static TabOption Create(string buttonText, Action action)
        {
            return new TabOption()
            {
                buttonText = buttonText, action = (c) => { action?.Invoke(); }
            };
        }
    }
}
