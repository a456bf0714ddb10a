/*
 * Title-screen overlay. On Awake it registers itself as the static main instance and starts the
 * title music. Each Open rebuilds the menu through Refresh, and the splash screen is shown only
 * the first time any title overlay opens. Refresh builds the central menu options, drops any whose
 * checkActive returns false, creates one button per remaining option from a prefab inside the
 * button group, and then refills the left and right side button groups.
 */
namespace GameCore
{
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;

    public class UITitle : UIOverlay
    {
        public static UITitle main { get; private set; }
        private RectTransform _buttonGroup;
        public RectTransform buttonGroup => this.FindChildDeep<RectTransform>(ref _buttonGroup);
        private Button _buttonPrefab;
        public Button buttonPrefab => buttonGroup.FindChild<Button>(ref _buttonPrefab);
        private UIGeneralButtonGroup _uiGeneralButtonGroupLeft;
        public UIGeneralButtonGroup uiGeneralButtonGroupLeft => this.FindChildOrAddComponent(ref _uiGeneralButtonGroupLeft);
        private UIGeneralButtonGroup _uiGeneralButtonGroupRight;
        public UIGeneralButtonGroup uiGeneralButtonGroupRight => this.FindChildOrAddComponent(ref _uiGeneralButtonGroupRight);
        private UISplashScreen _uiSplashScreen;
        public UISplashScreen uiSplashScreen => this.FindChildOrAddComponent(ref _uiSplashScreen);
        protected override void Awake()
        {
            base.Awake();
            // main always points to the most recently awoken instance; a later Awake replaces it.
            main = this;
            Util.PlaybackMusic(MusicIds.title);
        }
        /// <summary>
        /// Static, so the splash is shown once across all title instances; the flag is set only
        /// after Show returns.
        /// </summary>
        public static bool showedSplashScreen;
        public override void Open()
        {
            base.Open();
            // Refresh runs on every Open, so the Continue option reflects the game state at that
            // moment.
            this.Refresh();
            if (!showedSplashScreen)
            {
                uiSplashScreen.Show();
                showedSplashScreen = true;
            }
        }
        public void Refresh()
        {
            // Continue needs a player character, a stage number above zero and failedCount below
            // maxFailedCount; for example, failedCount 3 with maxFailedCount 3 hides the option.
            bool CanContinue()
            {
                if (Util.playerCharacter == null)
                {
                    return false;
                }
                if (Util.game.currentStageNumber <= 0)
                {
                    return false;
                }
                if (Util.game.failedCount >= Util.game.maxFailedCount)
                {
                    return false;
                }
                return true;
            }
            try
            {
                // The null-conditional chain skips the refresh if the player, character or
                // inventory is null; any exception is logged so the menu is still built.
                Util.player?.character?.inventoryOrCreate?.Refresh();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
            var options = new[]
            {
                new MenuOption(
                    LocalizationUtil.Localize("开始游戏"),
                    () =>
                    {
                        Util.OpenUIOverlay<UICharacterSelect>(ui =>
                        {
                            // The title closes only when the character selection is confirmed, not
                            // when the select overlay merely opens.
                            ui.onConfirm = () =>
                            {
                                Close();
                            };
                        });
                    }
                ),
                new MenuOption(
                    LocalizationUtil.Localize("继续游戏"),
                    () =>
                    {
                        // The music stops at once, while closing the title and starting the stage
                        // wait for the transition callback.
                        Util.StopMusic();
                        UIScreenTransition.Perform(() =>
                        {
                            Close();
                            Util.app.LoadDataAndStartStage(0);
                        });
                    }
                )
                {
                    // Only Continue has a check; options without one are kept because the filter
                    // falls back to true.
                    checkActive = CanContinue
                }
            }.Where(x => x.checkActive?.Invoke() ?? true).ToArray();
            // The binder receives indexes into the filtered array, so button i gets the text and
            // action of options[i].
            buttonPrefab.RefreshElements(options.Length, buttonGroup, (b, i) =>
            {
                var menuOption = options[i];
                b.Bind(menuOption.text, menuOption.action);
            });

            // Each side group is enabled, cleared and refilled, so repeated Refresh calls rebuild
            // the options from scratch; its Refresh runs after all options are added.
            uiGeneralButtonGroupLeft.enabled = true;
            uiGeneralButtonGroupLeft.ClearOptions();
            uiGeneralButtonGroupLeft.AddGalleryOption();
            uiGeneralButtonGroupLeft.AddGameSettingsOption();
            uiGeneralButtonGroupLeft.AddModOption();
            uiGeneralButtonGroupLeft.AddCreditsOption();
            uiGeneralButtonGroupLeft.Refresh();

            uiGeneralButtonGroupRight.enabled = true;
            uiGeneralButtonGroupRight.ClearOptions();
            uiGeneralButtonGroupRight.AddWishlistOptionIfNotReleaseVersion();
            uiGeneralButtonGroupRight.AddLeaderboardOption();
            uiGeneralButtonGroupRight.AddSocialOption();
            uiGeneralButtonGroupRight.AddQuitOption();
            uiGeneralButtonGroupRight.Refresh();
        }
    }
}
