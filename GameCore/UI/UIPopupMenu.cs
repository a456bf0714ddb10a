/*
 * Shows a popup with one bound button per MenuOption, made from a prefab, and hides itself after
 * any option is chosen. Open sets the options and then shows the menu; Clear rebuilds the menu
 * with no options but does not hide it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPopupMenu : AgsBehaviour
    {
        void Awake()
        {
            this.SetActive(false);
        }

        private Button _optionPrefab;

        public Button optionPrefab => GetComponentOrFind(ref _optionPrefab, "optionPrefab");

        public IList<MenuOption> options { get; private set; }

        public bool isOpen => gameObject.GetActiveSelf();

        private void SetOptions(IList<MenuOption> options)
        {
            this.options = options;
            // A null list gives zero elements, which is how Clear empties the menu without
            // indexing into it.
            optionPrefab.RefreshElements(options?.Count ?? 0, transform, (e, i) =>
            {
                MenuOption option = options[i];
                var text = option.text;
                UIFactory.Bind(e, text, option.getShortcut, () =>
                {
                    option.action?.Invoke();
                    Close();
                });
                // Selecting the first button lets keyboard or controller navigation start at the
                // top of the menu.
                if (i == 0)
                    EventSystem.current.SetSelectedGameObject(e.gameObject);
            });
        }

        public void Open(params IList<MenuOption> options)
        {
            SetOptions(options);
            this.Show();
        }

        public void Close()
        {
            this.Hide();
        }

        public void Clear()
        {
            SetOptions(null);
        }
    }
}
