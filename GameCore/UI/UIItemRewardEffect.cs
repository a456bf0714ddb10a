/*
 * Shows an overlay with a title, a description and a row of item slots, and closes it when the
 * button or the UI submit input fires. SetItems wraps each item clone in an InventorySlot and
 * hands the array to SetSlots. SetSlots rebuilds the slot elements from a prefab under the slot
 * group, refills uiSlots and plays the reward sound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Pool;
using TMPro;
using System.Linq;
using Le = System.Linq.Enumerable;

namespace GameCore {
    public class UIItemRewardEffect : UIOverlay {
        public List<UIInventorySlot> uiSlots = new();

        private Button _button;
        public RectTransform rectTransform => transform as RectTransform;
        public Button button => this.GetComponent(ref _button);

        private RectTransform _uiSlotGroup;
        public RectTransform uiSlotGroup
            => this.FindChild(ref _uiSlotGroup, nameof(uiSlotGroup));

        private TMP_Text _titleText;
        public TMP_Text titleText
            => this.FindChild(ref _titleText, nameof(titleText));

        private TMP_Text _descriptionText;
        public TMP_Text descriptionText
            => this.FindChild(ref _descriptionText, nameof(descriptionText));

        private UIInventorySlot _uiSlotPrefab;
        public UIInventorySlot uiSlotPrefab
            => uiSlotGroup.FindChildOrAddComponent(ref _uiSlotPrefab, nameof(uiSlotPrefab));

        public Action onClose;

        protected override void Awake() {
            base.Awake();
            // The lambda reads onClose when the close happens, not at bind time, so callers can
            // assign onClose after Awake.
            button.Bind(act: Util.inputManager.uiSubmitAction, action: () => CloseWithAnimation(onClose));
            // Both texts start empty until a caller sets them.
            SetTitle(null);
            SetDescription(null);
        }

        public void SetTitle(string title) {
            titleText.text = title;
        }

        public void SetDescription(string description) {
            descriptionText.text = description;
        }

        public void SetItems(Item[] items) {
            // A null array passes on as null, which SetSlots treats as zero slots; a null item
            // reaches InventorySlot.Create as null.
            this.SetSlots(items?.Select(e => InventorySlot.Create(e?.Clone()))?.ToArray());
        }

        public void SetSlots(InventorySlot[] slots) {
            // Clearing first makes uiSlots hold only this refresh's elements, added in slot index
            // order.
            uiSlots.Clear();
            UIUtility.RefreshElements(this.uiSlotPrefab, slots?.Length ?? 0, uiSlotGroup, (e, i) => {
                e.SetSlot(slots[i]);
                uiSlots.Add(e);
            });
            Util.PlaySound(SoundIds.rewardItem);
        }
    }
}
