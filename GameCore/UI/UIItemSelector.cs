/*
 * Shows an inventory in an overlay where the player picks one slot and confirms or cancels.
 * Refresh must run after the public fields are set. It binds both buttons to their input actions
 * and callbacks, configures the panel's slot group with the filter and the detail view, and
 * assigns the inventory. It then decides which buttons are visible. The selected slot, slot and
 * item properties read through the slot group's current selection and give null when any link is
 * missing.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;
namespace GameCore {
    public class UIItemSelector : UIOverlay {
        private UIInventoryPanel _uiInventory;
        public UIInventoryPanel uiInventory => this.FindChildOrAddComponent(ref _uiInventory);

        private UIInventoryItemDetail _uiItemDetail;
        public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiItemDetail);

        private RectTransform _buttonGroup;
        public RectTransform buttonGroup => this.FindChild(ref _buttonGroup);

        private Button _confirmButton;
        public Button confirmButton => buttonGroup.FindChild(ref _confirmButton);

        private Button _cancelButton;
        public Button cancelButton => buttonGroup.FindChild(ref _cancelButton);

        public UIInventorySlot selectedUISlot => uiInventory?.uiInventoryItemGroup?.selectedUISlot;
        public InventorySlot selectedSlot => selectedUISlot?.slot;
        public Item selectedItem => selectedSlot?.item;

        public Action onClose;
        public Action<UIInventorySlot> onConfirm;
        public Action onCancel;

        public Inventory inventory;
        public string title;
        public string cancelButtonText;
        public string confirmButtonText;
        public Func<InventorySlot, bool> filterSlot;
        public bool disallowSelectLockedItems = false;

        /// <summary>
        /// When false, confirming runs onConfirm but leaves the overlay open; cancelling always
        /// closes it.
        /// </summary>
        public bool allowCloseOnConfirm { get; set; } = true;
        /// <summary>
        /// When false, the cancel button shows only if no slot is selectable.
        /// </summary>
        public bool allowCancel { get; set; }

        protected override void Awake() {
            base.Awake();
        }

        public override void Close() {
            base.Close();
            onClose?.Invoke();
        }

        public void SelectItem(Vector3Int coord) {
            this.uiInventory?.uiInventoryItemGroup?.SelectItem(coord);
        }

        /// <summary>
        /// Null when any link is missing or the dictionary is empty, since FirstOrDefault then
        /// returns a default pair whose Value is null.
        /// </summary>
        public UIInventorySlot firstUISlot
            => this.uiInventory
                ?.uiInventoryItemGroup
                ?.uiSlots
                ?.FirstOrDefault()
                .Value;

        public void Refresh() {
            void setButtonsActive(bool v) {
                this.confirmButton.SetActive(v);
                this.cancelButton.SetActive(v);
            }
            // Selectable means the slot holds an item and, when locked items are disallowed, that
            // item's isUnlocked is not false.
            bool isSelectable(UIInventorySlot uiSlot) {
                if (uiSlot?.slot?.item == null) return false;
                if (disallowSelectLockedItems && uiSlot != null) {
                    var r = uiSlot.slot?.item?.isUnlocked == false;
                    if (r) return false;
                }
                return true;
            }
            confirmButton
                .Bind(act: Util.inputManager.func2Action, action: () => {
                    setButtonsActive(false);
                    onConfirm?.Invoke(selectedUISlot);
                    if (allowCloseOnConfirm) CloseWithAnimation();
                }, text: confirmButtonText ?? LocalizationUtil.Localize("确认"))
                .SetActive(true);

            cancelButton
                .Bind(act: Util.inputManager.uiCancelAction, action: () => {
                    setButtonsActive(false);
                    onCancel?.Invoke();
                    CloseWithAnimation();
                }, text: cancelButtonText ?? LocalizationUtil.Localize("取消"))
                .SetActive(true);

            uiInventory.titleText.SetText(title);

            var uiInvSlotGroup = this.uiInventory.uiInventoryItemGroup;
            // Empty slots are always filtered out; a null filterSlot lets every non-empty slot
            // through because null != false.
            uiInvSlotGroup.filterSlot = (slot) => slot?.hasItem == true && filterSlot?.Invoke(slot) != false;
            uiInvSlotGroup.useGridLayoutGroup = true;
            uiInvSlotGroup.allowDragAndDrop = false;
            uiInvSlotGroup.ignoreDepthCheck = true;
            uiInvSlotGroup.uiItemDetail = uiItemDetail;
            uiInvSlotGroup.onSelectedUISlot.SetListener(s => confirmButton.SetActive(isSelectable(s)));

            // The slot group's allowLockedAndUndiscovered takes the same value as
            // disallowSelectLockedItems.
            uiInventory.uiInventoryItemGroup.allowLockedAndUndiscovered = disallowSelectLockedItems;

            uiInventory.inventory = inventory;

            // Counts after the inventory is assigned. Count is null when the slot dictionary is
            // null, and null == 0 is false, so in that case only allowCancel can show cancel.
            int? count = uiInvSlotGroup
                ?.uiSlots
                ?.Where(x => isSelectable(x.Value))
                ?.Count();
            cancelButton.SetActive(allowCancel || count == 0);

            // Overrides the SetActive(true) above: confirm shows only when the current selection
            // is selectable.
            confirmButton.SetActive(selectedUISlot != null && isSelectable(selectedUISlot));
        }
    }
}
