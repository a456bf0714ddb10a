/*
 * Runs the character-selection overlay. On open, the panel is filled with player-character configs
 * that are initially selectable and not hidden, sorted by order. Confirming a locked or missing
 * character only shows a message strip and an error sound. Otherwise the music pauses and a
 * start-game screen transition runs; its callback records the character as discovered, destroys
 * this overlay, restarts the game with that character and then invokes onConfirm. Closing the
 * panel runs the closing transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static GameCore.UIFactory;

namespace GameCore
{
    public class UICharacterSelect : UIOverlay
    {
        private UIAlbumCharacterSelectPanel _characterPanel;

        /// <summary>
        /// Looks up the panel among children on first access, or adds one, and caches it in the
        /// backing field.
        /// </summary>
        public UIAlbumCharacterSelectPanel characterPanel => this.FindChildOrAddComponent(ref this._characterPanel);

        public UIAlbumView characterView => this.characterPanel.characterView;

        public GameObject selectedGameObject => EventSystem.current?.currentSelectedGameObject;

        /// <summary>
        /// Null when the current EventSystem has nothing selected or the selected object has no
        /// slot component.
        /// </summary>
        public UIInventorySlot selectedUISlot => this.selectedGameObject == null ? null : this.selectedGameObject.GetComponent<UIInventorySlot>();

        public Action onConfirm { get; set; }

        protected override void Awake()
        {
            base.Awake();

            this.characterPanel.lockImage.SetActive(false);

            this.characterPanel.onConfirm = async () =>
            {
                // Comparing with true makes a null selection fail the same way a locked character
                // does.
                if (this.characterPanel.selectedCharacter?.isUnlocked != true)
                {
                    Util.OpenUIMessageStrip("无法使用锁定的角色".Localize(), 0.5f);
                    Util.PlaySound(SoundIds.uiErrorMessage);
                    return;
                }

                Util.PauseMusic();
                Util.PlaySound(SoundIds.uiStartGame);
                await UIScreenTransition.Perform(UIScreenTransition.id_startGame, () =>
                {
                    // The id is read inside the transition callback, so it reflects the selection
                    // at that moment, and it may be null.
                    var characterId = this.characterPanel?.selectedCharacter?.id;
                    Util.AddDiscoveredItem(characterId);
                    this.DestroyGameObject();
                    Util.app.RestartGame(characterId);
                    onConfirm?.Invoke();
                });
            };
            this.characterPanel.onClose = () =>
            {
                this.CloseWithTransition();
            };
        }

        private void Restart()
        {
            var characterId = this.characterPanel?.selectedCharacter?.id;
            Util.AddDiscoveredItem(characterId);
            this.DestroyGameObject();
            Util.app.RestartGame(characterId);
            onConfirm?.Invoke();
        }

        public override void Open()
        {
            base.Open();

            // The list is assigned before Refresh so the panel redraws with the current sorted
            // configs.
            this.characterPanel.characters = GetSelectableCharacterConfigs().OrderBy(x => x.order).ToArray();
            this.characterPanel.Refresh();
        }

        public static IEnumerable<ConfigAccessor> GetSelectableCharacterConfigs()
        {
            // The null-conditional checks and comparisons with true drop null configs and any
            // config whose initialSelectable is not true, while a null hideInUI still passes.
            return Util.GetConfigs(ConfigIds.type_PlayerCharacter).Where(x => x?.initialSelectable == true && x?.hideInUI != true);
        }
    }
}
