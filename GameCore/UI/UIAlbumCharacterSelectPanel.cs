/*
 * Lets the player page through a set of character configs, showing a portrait strip, a lock
 * overlay, a backstory and item details for the selected one, then confirm or close. Child widgets
 * are found on first access and cached. Awake wires the buttons once. Select moves the view's
 * selection and Refresh rebuilds everything from characters and that selection.
 */
using System;
using Cysharp.Text;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.UI;

namespace GameCore
{
    public class UIAlbumCharacterSelectPanel : AgsBehaviour
    {
        private Button _confirmButton;
        public Button confirmButton
        {
            get => this.FindChild(ref _confirmButton, nameof(confirmButton));
        }

        private Button _backButton;
        public Button backButton
        {
            get => this.FindChild(ref _backButton, nameof(backButton));
        }

        private Button _nextCharacterButton;
        public Button nextCharacterButton
        {
            get => this.FindChild(ref _nextCharacterButton, nameof(nextCharacterButton));
        }
        
        private Button _prevCharacterButton;
        public Button prevCharacterButton
        {
            get => this.FindChild(ref _prevCharacterButton, nameof(prevCharacterButton));
        }
        
        private UIInventoryItemDetail _itemDetail;
        public UIInventoryItemDetail itemDetail
        {
            get => this.FindChildOrAddComponent(ref _itemDetail);
        }

        private UIAlbumView _characterView;
        public UIAlbumView characterView
        {
            get => this.FindChildOrAddComponent(ref _characterView);
        }
        
        private Image _lockImage;
        public Image lockImage
        {
            // Found under characterView, not the panel, and wishlistButton is found under this
            // overlay, so the button lives inside the lock overlay.
            get => characterView.FindChild(ref _lockImage, nameof(lockImage));
        }
        
        private Button _wishlistButton;
        public Button wishlistButton
        {
            get => lockImage.FindChild(ref _wishlistButton, nameof(wishlistButton));
        }
        
        private TMPro.TMP_Text _titleText;
        public TMPro.TMP_Text titleText
        {
            get => this.FindChild(ref _titleText, nameof(titleText));
        }
        
        private TMPro.TMP_Text _backStoryText;
        public TMPro.TMP_Text backStoryText
        {
            get => this.FindChild(ref _backStoryText, nameof(backStoryText));
        }

        public Action onConfirm;
        public Action onClose;

        public ConfigAccessor[] characters;
        
        /// <summary>
        /// Recomputed on every access from the view's selectedIndex, so it follows the view after
        /// SelectDelta.
        /// </summary>
        public ConfigAccessor selectedCharacter => characters.Elem(characterView.selectedIndex);

        void Awake()
        {
            titleText.SetText("选择角色".Localize());
            
            // Each button fires its callback either on click or through the paired input action;
            // confirm and back only forward to the optional handlers.
            UIFactory.Bind(nextCharacterButton, "ui_arrowButtonR".AddRichTagSpriteName(), Util.inputManager.nextPageAction, () => Select(1));
            UIFactory.Bind(prevCharacterButton, "ui_arrowButtonL".AddRichTagSpriteName(), Util.inputManager.prevPageAction, () => Select(-1));
            UIFactory.Bind(confirmButton, "确认".Localize(), Util.inputManager.func2Action, () => onConfirm?.Invoke());
            UIFactory.Bind(backButton, "返回".Localize(), Util.inputManager.uiCancelAction, () => onClose?.Invoke());
        }
        
        private void Select(int delta)
        {
            // The view moves first so that Refresh reads the new selected index.
            characterView.SelectDelta(delta);
                
            Refresh();
        }

        public void Refresh()
        {
            // The overlay shows only for a selected character that is not unlocked; with no
            // selection it stays hidden.
            var showLockImage = selectedCharacter != null && !selectedCharacter.isUnlocked;
            
            characterView.itemCount = characters.Length;
            // Slot i gets no sprite when outside characters, the unknown portrait for a null
            // entry, otherwise the character's portrait; with 3 characters, i = 3 clears the icon.
            characterView.refreshItem = (e, i) =>
            {
                var icon = e.FindChild<Image>("portraitImage");
                var lockBg = e.FindChild<Image>("weaponImage");
                
                var c = characters.Elem(i);
                icon.SetSprite(i < 0 || i >= characters.Length ? null : c != null ? c.portraitSprite : Util.assetManager.Sprite.Get(BuiltinSpriteIds.portrait_playerChr_unknown));
            };
            characterView.Refresh();
            
            lockImage.SetShowHide(showLockImage);
            // Shown only while Util.isReleaseVersionOrDebugging is false and the selected
            // character has isUnlockInReleaseVersion set.
            UIFactory.Bind(wishlistButton.SetActive(!Util.isReleaseVersionOrDebugging && selectedCharacter?.isUnlockInReleaseVersion == true),
                "将在正式版解锁\n添加愿望单".Localize(), () => Util.OpenUrlToStore());
            
            // Locked characters or no selection give null text; literal \n sequences become real
            // line breaks.
            backStoryText.SetText(selectedCharacter?.isUnlocked ?? false ? selectedCharacter?.localizedBackStory?.Replace("\\n", "\n") : null);
            backStoryText.Show();
            
            itemDetail.allowShortcutSelect = true;
            itemDetail.allowMisty = true;
            itemDetail.SetItem(selectedCharacter?.id);
        }
    }
}
