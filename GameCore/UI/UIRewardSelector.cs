/*
 * Shows an overlay that lists reward items as slots with one selected index. Confirm passes the
 * selected slot to onConfirm and then closes with animation. Cancel only closes, and the inventory
 * button opens the inventory overlay on top. SetItems stores the array and calls Refresh, which
 * rebuilds every slot. A click, or a highlight caused by navigation input, changes the index and
 * refreshes again. Close invokes onClose after the base close.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine;

namespace GameCore
{
    public class UIRewardSelector : UIOverlay
    {
        private RectTransform _buttonGroup;

        public RectTransform buttonGroup => GetComponentOrFind(ref _buttonGroup, "buttonGroup");

        private Button _confirmButton;

        public Button confirmButton => buttonGroup.FindChild(ref _confirmButton, "confirmButton");

        private Button _cancelButton;

        public Button cancelButton => buttonGroup.FindChild(ref _cancelButton, "cancelButton");

        private Button _restockButton;

        public Button restockButton => buttonGroup.FindChild(ref _restockButton, "restockButton");

        private Button _inventoryButton;

        public Button inventoryButton => buttonGroup.FindChild(ref _inventoryButton, "inventoryButton");

        private TMP_Text _titleText;

        public TMP_Text titleText => GetComponentOrFind(ref _titleText, "titleText");

        public Action onClose;

        public Action<UIInventorySlot> onConfirm;

        private List<UIInventorySlot> uiSlots = new List<UIInventorySlot>();

        /// <summary>
        /// The index is not reset by SetItems, so a new item list starts with the previous index
        /// selected.
        /// </summary>
        public int selectedIndex { get; private set; }

        public UIInventorySlot selectedUISlot => uiSlots?.Elem(selectedIndex);

        public InventorySlot selectedSlot => selectedUISlot?.slot;

        public Item selectedItem => selectedSlot?.item;

        private RectTransform _uiSlotGroup;

        public RectTransform uiSlotGroup => GetComponentOrFind(ref _uiSlotGroup, "uiSlotGroup");

        private UIInventorySlot _uiSlotPrefab;

        public UIInventorySlot uiSlotPrefab => uiSlotGroup.FindChild(ref _uiSlotPrefab, "uiSlotPrefab");

        protected override void Awake()
        {
            base.Awake();
            UIFactory.Bind(confirmButton, "确认".Localize(), Util.inputManager.func2Action, () =>
            {
                // The selected slot is handed over before the close animation starts.
                onConfirm?.Invoke(selectedUISlot);
                CloseWithAnimation();
            });
            UIFactory.Bind(cancelButton, "取消".Localize(), Util.inputManager.uiCancelAction, () => { CloseWithAnimation(); });

            UIFactory.Bind(inventoryButton, "库存".Localize(), Util.inputManager.func1Action, () => { Util.OpenUIInventoryOverlay(); });
        }

        public override void Close()
        {
            base.Close();
            // onClose runs after the base close, so handlers see the overlay already closed.
            onClose?.Invoke();
        }

        private Item[] items;

        public void SetItems(Item[] items)
        {
            this.items = items;
            Refresh();
        }

        /// <summary>
        /// This is true only when the navigate action fired this frame. A missing input manager or
        /// action yields false.
        /// </summary>
        private bool navButtonDown => Util.inputManager?.uiNavigateAction?.WasPerformedThisFrame() == true;

        public void Refresh()
        {
            // The list is refilled in element order, so position i in uiSlots matches the index
            // that selectedIndex refers to.
            uiSlots.Clear();
            // A null item array produces zero slots, which leaves the indexing lambda uncalled.
            uiSlotPrefab.RefreshElements(items?.Length ?? 0, uiSlotGroup, (e, i) =>
            {
                var item = items[i];
                e.SetItem(item);
                e.selected = selectedIndex == i;
                var uiItemDetail = e.FindChildOrAddComponent<UIInventoryItemDetail>("uiItemDetail");
                var detailImage = uiItemDetail.FindChildOrAddComponent<UIImageEx>("bg");
                // Only the selected slot's detail background gets an outline, at width 1. All
                // other slots get width 0.
                detailImage.SetOutline(e.selected ? 1 : 0, ThemeColors.white);
                uiItemDetail.SetItem(item);
                // A highlight changes the selection only when a navigate action fired in the same
                // frame. Other highlights leave the selection as it is.
                e.onHighlight = () =>
                {
                    if (navButtonDown)
                    {
                        selectedIndex = i;
                        Refresh();
                    }
                };
                e.onClick = () =>
                {
                    selectedIndex = i;
                    Refresh();
                };
                // The slot background is hidden so only the item and its detail panel are visible.
                e.slotBgImage.SetActive(false);
                uiSlots.Add(e);
            });
        }
    }
}
