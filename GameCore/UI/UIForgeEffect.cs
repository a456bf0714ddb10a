/*
 * Shows a forge result as an overlay with two input item slots, a result slot and an info text.
 * Awake makes the overlay's own button close it with an animation and sets up each slot. SetItems
 * fills the slots and the text. Open and Close pair window sounds with starting and stopping the
 * forge sound.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIForgeEffect : UIOverlay
    {
        Button _button;
        UIInventorySlot _uiItemA;
        UIInventorySlot _uiItemB;
        UIInventorySlot _uiResultItem;
        TMP_Text _forgeInfo;

        public RectTransform rectTransform => transform as RectTransform;
        public Button button => GetComponent(ref _button);
        public UIInventorySlot uiItemA => FindChildOrAddComponent(ref _uiItemA, "uiItemA");
        public UIInventorySlot uiItemB => FindChildOrAddComponent(ref _uiItemB, "uiItemB");
        public UIInventorySlot uiResultItem => FindChildOrAddComponent(ref _uiResultItem, "uiResultItem");
        /// <summary>
        /// The info text is searched inside the result slot's content, so it is null when the slot
        /// or its content is missing, and SetItems then skips the text.
        /// </summary>
        public TMP_Text forgeInfo => uiResultItem?.content?.FindChild(ref _forgeInfo, "forgeInfo");

        protected override void Awake()
        {
            base.Awake();

            button.Bind(() => CloseWithAnimation());

            SetupUISlot(uiItemA);
            SetupUISlot(uiItemB);
            SetupUISlot(uiResultItem);
        }

        void SetupUISlot(UIInventorySlot uiSlot)
        {
            uiSlot.allowPriceText = false;
            uiSlot.allowConnectionBrightness = false;

            // Passing true includes inactive children, so every graphic in the slot stops
            // receiving pointer raycasts.
            uiSlot?.GetComponentsInChildren<UnityEngine.UI.Graphic>(true).Foreach(x =>
            {
                x.raycastTarget = false;
            });
        }

        public void SetItems(Item itemA, Item itemB, Item resultItem, string forgeInfoStr)
        {
            uiItemA.SetItem(itemA);
            uiItemB.SetItem(itemB);
            uiResultItem.SetItem(resultItem);

            forgeInfo?.SetText(forgeInfoStr);
        }

        public override void Open()
        {
            base.Open();
            Util.PlaySound(SoundIds.uiWindowOpen);
            Util.PlaySound(SoundIds.forge);
        }

        public override void Close()
        {
            base.Close();

            Util.PlaySound(SoundIds.uiWindowClose);
            // The forge sound started in Open is stopped here, so it does not keep playing after
            // the overlay closes.
            Util.StopSound(SoundIds.forge);
        }
    }
}
