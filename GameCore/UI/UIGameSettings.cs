/*
 * Provides the game settings overlay that hosts a UIGameSettingsPanel child and enables that panel
 * on Awake. It sets the localized title and close button, and repeats that whenever the language
 * changes.
 */
using TMPro;
using UnityEngine.UI;

namespace GameCore
{
    public class UIGameSettings : UIOverlay
    {
        TMP_Text _titleText;
        public TMP_Text titleText => _titleText ? _titleText : (_titleText = gameObject.FindChildDeep<TMP_Text>("titleText"));

        Button _closeButton;
        public Button closeButton => _closeButton ? _closeButton : (_closeButton = gameObject.FindChildDeep<Button>("closeButton"));

        UIGameSettingsPanel _uiGameSettingsPanel;
        public UIGameSettingsPanel uiGameSettingsPanel => _uiGameSettingsPanel ? _uiGameSettingsPanel : (_uiGameSettingsPanel = gameObject.FindChildOrAddComponent<UIGameSettingsPanel>("uiGameSettingsPanel"));

        protected override void Awake()
        {
            base.Awake();

            uiGameSettingsPanel.enabled = true;

            Refresh();
            AgsUtil.ListenEvent(this, LocalizationUtil.onChangeLanguage, () =>
            {
                Refresh();
            });
        }

        void Refresh()
        {
            titleText.SetText("游戏设置".Localize());
            // Closing is bound to both a click and the input manager's UI cancel action, and each
            // Refresh rebinds it with the current language's label.
            closeButton.Bind("关闭".Localize(), Util.inputManager.uiCancelAction, () => CloseWithTransition());
        }
    }
}
