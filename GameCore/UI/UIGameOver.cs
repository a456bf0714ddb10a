/*
 * A game-over overlay that, on Refresh, pauses the music, plays a settle overlay and resumes music
 * when it closes. It then fills a stat panel and an inventory panel for the given character, with
 * both sharing one item-detail view, and binds restart and retry buttons. Restart opens character
 * selection and closes this overlay once a character is confirmed. Retry is shown and enabled
 * based on the failure counts passed in. Awake builds the general button row once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

namespace GameCore
{
    public class UIGameOver : UIOverlay
    {
        #region Cached Components
        private Button _backToTitleButton;
        public Button backToTitleButton => this.FindChildDeep(ref _backToTitleButton, nameof(backToTitleButton));
        private Button _retryButton;
        public Button retryButton => this.FindChildDeep(ref _retryButton, nameof(retryButton));
        private Button _restartButton;
        public Button restartButton => this.FindChildDeep(ref _restartButton, nameof(restartButton));
        private TMP_Text _titleText;
        public TMP_Text titleText => this.FindChildDeep(ref _titleText, nameof(titleText));
        private UIHudStatPanel _uiHudStatPanel;
        public UIHudStatPanel uiHudStatPanel => this.FindChildDeepOrAddComponent(ref _uiHudStatPanel, nameof(uiHudStatPanel));
        private UIInventoryPanel _uiInventoryPanel;
        public UIInventoryPanel uiInventoryPanel => this.FindChildOrAddComponent(ref _uiInventoryPanel, nameof(uiInventoryPanel));
        private UIInventoryItemDetail _uiInventoryItemDetail;
        public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiInventoryItemDetail, nameof(uiItemDetail));
        private UIGeneralButtonGroup _uiGeneralButtonGroup;
        #endregion
        public UIGeneralButtonGroup uiGeneralButtonGroup => this.FindChildOrAddComponent(ref _uiGeneralButtonGroup, nameof(uiGeneralButtonGroup));
        /// <summary>
        /// Music resumed after the settle overlay closes.
        /// </summary>
        public string musicId = MusicIds.failed;

        /// <summary>
        /// Optional source for the restart label; when null, a default localized label is used.
        /// </summary>
        public Func<string> getRestartButtonTextString;

        protected override void Awake()
        {
            base.Awake();

            uiGeneralButtonGroup.layoutGroup.childAlignment = TextAnchor.LowerLeft;

            uiGeneralButtonGroup.AddWishlistOptionIfNotReleaseVersion();
            uiGeneralButtonGroup.AddLeaderboardOption();
            uiGeneralButtonGroup.AddSocialOption();
            uiGeneralButtonGroup.Refresh();
        }

        private static UIGameOverSettle ShowSettle()
        {
            var uiSettle = Util.OpenUIOverlay<UIGameOverSettle>();
            uiSettle.Play();
            return uiSettle;
        }

        /// <summary>
        /// Passes allowRetry as false, which hides the retry button.
        /// </summary>
        public void Refresh(PlayerCharacter cha) => Refresh(cha, false);

        public void Refresh(PlayerCharacter cha, bool allowRetry, int failedCount = 0, int maxFailedCount = 0)
        {
            Singleton<AudioManager>.Instance.PauseMusic();
            // onClose is set after Play returns; the music id is read when the overlay closes, not
            // now.
            ShowSettle().onClose = () => Util.PlaybackMusic(musicId);

            uiHudStatPanel.allowText = true;
            uiHudStatPanel.SetCharacter(cha);
            uiHudStatPanel.statPanel.overrideUIItemDetail = uiItemDetail;

            uiItemDetail.allowShortcutSelect = true;

            uiInventoryPanel.titleText.SetText(LocalizationUtil.Localize("库存"));
            uiInventoryPanel.SetUIItemDetail(uiItemDetail);
            uiInventoryPanel.allowSecondInventory = true;
            uiInventoryPanel.inventory = cha.inventory;
            uiInventoryPanel.Refresh();

            UIFactory.Bind(restartButton, getRestartButtonTextString?.Invoke() ?? LocalizationUtil.Localize("初始场景"), onClick: () =>
            {
                var ui = Util.OpenUIOverlay<UICharacterSelect>();
                // Prefers the last unlocked character whose id is not in the discovered ids.
                // Comparing with == false makes a null anywhere in the chain count as no match, so
                // with no persistent data the index stays -1.
                var index = ui.characterPanel.characters?.FindLastIndex(x => x.isUnlocked && Util.app?.data?.persistentGame?.player?.discoveredItemIds?.Contains(x.id) == false) ?? -1;
                if (index == -1)
                {
                    // Fallback: select the character that just played.
                    index = ui.characterPanel.characters?.FindIndex(x => x?.id == cha?.id) ?? -1;
                }
                if (index != -1)
                {
                    ui.characterPanel.characterView.Select(index);
                }
                ui.characterPanel.Refresh();
                // Added with += so any existing confirm handlers still run before this overlay
                // closes.
                ui.onConfirm += () => Close();
            });

            var game = Util.game;
            // The button is visible only when retry is allowed and failedCount is at least 1. The
            // label subtracts one from both counts, so failedCount 2 and maxFailedCount 3 show
            // 1/2. It stays interactable while failedCount < maxFailedCount: 2 < 3 is clickable,
            // while 3 < 3 is not.
            UIFactory.Bind(retryButton.SetActive(allowRetry && failedCount >= 1), LocalizationUtil.Localize("重试({0}/{1})").TryFormat(failedCount - 1, maxFailedCount - 1), onClick: () => Util.app.RetryGame())
                .checkInteractable = () => allowRetry && failedCount < maxFailedCount;

            uiGeneralButtonGroup.enabled = true;
        }
    }
}
