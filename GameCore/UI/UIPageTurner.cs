/*
 * Runs a page selector in which two arrow buttons step the selected page by -1 or +1, and Refresh
 * normalizes the index, writes the label and marks the current page dot. Start binds the buttons
 * and then refreshes. Setting allowShortcut rebinds them, so the previous/next page input actions
 * are attached or dropped. Move and Select both go through Refresh before onSelect fires, so
 * listeners always receive the normalized index. Callers set pageCount, repeat and optionally
 * getText before selecting.
 */
using System;
using TMPro;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine;

namespace GameCore
{
    public class UIPageTurner : AgsBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;

        private Button _prevButton;

        public Button prevButton =>
            GetComponentOrFind(ref _prevButton, "prevButton");

        private TMP_Text _text;

        public TMP_Text text => GetComponentOrFind(ref _text, "text");

        private Button _nextButton;

        public Button nextButton =>
            GetComponentOrFind(ref _nextButton, "nextButton");

        private RectTransform _pageDotGroup;

        public RectTransform pageDotGroup =>
            GetComponentOrFind(ref _pageDotGroup, "pageDotGroup");

        private RectTransform _pageDotPrefab;

        public RectTransform pageDotPrefab =>
            pageDotGroup.FindChild(ref _pageDotPrefab, "pageDotPrefab");

        /// <summary>
        /// Writing this directly does not normalize it; wrapping or clamping happens only on the
        /// next Refresh.
        /// </summary>
        public int selectedIndex { get; set; }

        public bool allowNavigation { get; set; } = true;

        public int pageCount { get; set; }

        public bool repeat { get; set; }

        public Func<string> getText { get; set; }

        public Action<int> onSelect { get; set; }

        void Start()
        {
            // Binding must come before Refresh so the arrow buttons carry their icons and handlers
            // when the first page is shown.
            BindButtons();
            Refresh();
        }

        private bool _allowShortcut;

        public bool allowShortcut
        {
            get { return _allowShortcut; }
            set
            {
                _allowShortcut = value;
                // The field is assigned first because BindButtons reads allowShortcut to decide
                // whether to pass the page actions or null.
                BindButtons();
            }
        }

        private void BindButtons()
        {
            Bind(prevButton, "ui_arrowButtonL".AddRichTagSpriteName(),
                allowShortcut ? Util.inputManager.prevPageAction : null, () => Move(-1));
            Bind(nextButton, "ui_arrowButtonR".AddRichTagSpriteName(),
                allowShortcut ? Util.inputManager.nextPageAction : null, () => Move(1));
        }

        private void Bind(Button button, string text, InputAction inputAction, Action onClick)
        {
            var b = UIFactory.Bind(button, text, inputAction, onClick);
            b.clickSoundIds = SoundIds.uiClick;
            b.shortcutIsClickOnly = true;
            // allowNavigation is read only at bind time, so changing it later has no effect until
            // BindButtons runs again, for example when allowShortcut is set.
            b.navigation = new Navigation()
            {
                mode = allowNavigation ? Navigation.Mode.Automatic : Navigation.Mode.None,
            };
        }

        public void SetPreferredWidth(float width)
        {
            gameObject.GetOrAddComponent<LayoutElement>().preferredWidth = width;
        }

        public void Move(int delta)
        {
            Select(selectedIndex + delta);
        }

        public void Select(int v)
        {
            selectedIndex = v;
            Refresh();
            onSelect?.Invoke(selectedIndex);
        }

        public void Refresh()
        {
            // With repeat and pageCount 5, an index of -1 wraps to 4 and 5 wraps to 0. Without
            // repeat, -1 clamps to 0 and 7 clamps to 4.
            selectedIndex = repeat
                ? (int)Mathf.Repeat(selectedIndex, pageCount)
                : Mathf.Clamp(selectedIndex, 0, pageCount - 1);

            // A getText delegate replaces the default label. Otherwise a zero-based index of 2 out
            // of 5 pages shows "3/5".
            this.text.SetText(getText != null ? getText() : $"{selectedIndex + 1}/{pageCount}");

            // Dots are hidden from 40 pages upward, leaving only the text label to show position.
            pageDotGroup.SetActive(pageCount < 40);
            if (pageDotGroup.GetActiveSelf())
            {
                // One dot is kept per page, and only the dot whose index matches selectedIndex
                // shows its fill. Dots without a pageDotFill child are skipped.
                pageDotPrefab.RefreshElements(pageCount, pageDotGroup, (e, i) =>
                {
                    var fill = e.Find("pageDotFill");
                    if (fill == null)
                        return;
                    fill.SetActive(selectedIndex == i);
                });
            }
        }
    }
}
