/*
 * Runs the pause overlay. Open pauses the game and its music, then builds the close button and a
 * tab group of inventory, gallery and system panels. The close handler reverses both pauses before
 * closing with a transition. Refresh runs again on language change so tab labels and the close
 * binding are rebuilt in the new language.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GameCore
{
    public class UIPause : UIOverlay
    {
        private TMP_Text _titleText;

        public TMP_Text titleText => GetComponentOrFind(ref _titleText, "titleText");

        private Button _closeButton;

        public Button closeButton => GetComponentOrFindDeep(ref _closeButton, "closeButton");

        private UITabGroup _uiTabGroup;

        public UITabGroup uiTabGroup => GetComponentOrFind(ref _uiTabGroup, "uiTabGroup");

        protected override void Awake()
        {
            base.Awake();
            this.ListenEvent(LocalizationUtil.onChangeLanguage, () => Refresh());
        }

        public override void Open()
        {
            base.Open();
            Util.game.paused = true;
            Util.PauseMusic();
            Refresh();
        }

        private void Refresh()
        {
            // The cancel input action triggers the same handler as clicking, so pressing cancel
            // also unpauses the game and resumes music.
            UIFactory.Bind(closeButton, BuiltinSpriteIds.ui_closeButtonIcon.AddRichTagSpriteName(),
                Util.inputManager.uiCancelAction, () =>
                {
                    Util.game.paused = false;
                    Util.UnpauseMusic();
                    CloseWithTransition();
                });
            // Labels are localized when this runs, which is why Awake repeats the call after a
            // language change.
            uiTabGroup.SetOptions(new[]
            {
                TabOption.Create<UIPausePlayerInventoryPanel>("库存".Localize(), p => { }),
                TabOption.Create<UIGalleryPanel>("图鉴".Localize(), p => { }),
                TabOption.Create<UIPauseScreenSystemPanel>("系统".Localize(), p => { }),
            });
        }

        public UIPausePlayerInventoryPanel SwitchPanelUIPausePlayerInventoryPanel()
        {
            return SwitchPanel<UIPausePlayerInventoryPanel>();
        }

        public T SwitchPanel<T>()
        {
            // Tabs are matched by comparing panelName with the type's simple name. When options is
            // null, tab 0 is selected.
            uiTabGroup.SelectTab(uiTabGroup.options?.FindIndex(x => x.panelName == typeof(T).Name) ?? 0);
            // The component is read from whichever panel is current after the selection.
            return uiTabGroup.currentPanel.GetComponent<T>();
        }
    }
}
