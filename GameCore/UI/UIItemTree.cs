/*
 * Shows an inventory in an overlay and lets the player confirm one item. Awake binds the close and
 * confirm buttons once. Open runs the init callback, refreshes, and resets the scroll at the end
 * of the frame. Confirm first asks checkConfirm and, if it refuses, shows the reason in a red
 * error strip and stays open. Otherwise it records the choice in talentData, fires onConfirm and
 * then onSelect with the item's config, and closes with animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore {
    public class UIItemTree : UIOverlay {
        /// <summary>
        /// Returns false to block confirmation, with reason set to the message shown to the player.
        /// </summary>
        public delegate bool CheckConfirmDelegate(out string reason);

        private Button _closeButton;
        public Button closeButton => this.FindChild(ref _closeButton);

        private Button _confirmButton;
        public Button confirmButton => this.FindChild(ref _confirmButton);

        public Action onClose;
        public Action onClickCloseButton;

        public Action onConfirm;
        public CheckConfirmDelegate checkConfirm;
        public Action<ConfigAccessor> onSelect;
        public Action<UIItemTree> init;

        /// <summary>
        /// 树的主人, 显示的余额 (灵识点) 是它的
        /// </summary>
        public PlayerCharacter cash;

        /// <summary>
        /// 有值时, 确认 (onConfirm 之前) 把选中的道具记为天赋数据中它那一类的选择
        /// </summary>
        public TalentData talentData;

        /// <summary>
        /// 显示 cash 的余额 (灵识点)
        /// </summary>
        public bool isAddBalanceEffect;

        public string title {
            get => uiInventory.titleText?.text;
            set => uiInventory.titleText?.SetText(value);
        }

        /// <summary>
        /// Selection is allowed exactly while the confirm button is active, so SetAsPreview also
        /// makes this read false.
        /// </summary>
        public bool allowSelect {
            get => confirmButton.GetActiveSelf();
            set => confirmButton.SetActive(value);
        }

        private UIInventoryPanel _uiInventory;
        public UIInventoryPanel uiInventory => this.FindChildOrAddComponent(ref _uiInventory);
        private UIInventoryItemDetail _uiItemDetail;
        public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiItemDetail);

        public UIInventorySlot selectedUISlot => uiInventory.uiInventoryItemGroup.selectedUISlot;
        public Item selectedItem => selectedUISlot?.item;

        public Inventory inventory {
            get => uiInventory.inventory;
            set => uiInventory.inventory = value;
        }

        protected override void Awake() {
            base.Awake();
            closeButton.Bind(text: LocalizationUtil.Localize("关闭"), act: Util.inputManager.uiCancelAction, action: () => {
                this.onClickCloseButton?.Invoke();
                CloseWithAnimation();
            });
            // The submit action is offered only while the UI's selected object carries an
            // inventory slot. Otherwise the activation delegate returns null, and submitting
            // elsewhere does not confirm.
            confirmButton.Bind(text: LocalizationUtil.Localize("确认"), activation: () => {
                if (Util.uiSelectedGameObject != null && Util.uiSelectedGameObject?.GetComponent<UIInventorySlot>() != null)
                    return Util.inputManager.uiSubmitAction;
                return null;
            }, action: () => {
                if (checkConfirm != null && !checkConfirm(out var reason)) {
                    Util.OpenUIErrorMessageStrip(reason.AddRichTagColor(ThemeColors.red));
                    return;
                }
                // Recorded before onConfirm, so its handlers already see the updated choice.
                SelectInTalentData(selectedItem);
                onConfirm?.Invoke();
                // onSelect receives null when nothing is selected.
                onSelect?.Invoke(selectedItem?.config);
                CloseWithAnimation();
            });
            uiItemDetail.allowShortcutSelect = true;

            this.uiInventory.uiInventoryItemGroup.uiItemDetail = this.uiItemDetail;

            this.uiInventory.uiInventoryItemGroup.allowTalentLine = true;
        }

        public Dictionary<Vector3Int, UIInventorySlot> uiSlots
            => this.uiInventory?
                .uiInventoryItemGroup
                ?.uiSlots;

        public void SelectItem(Vector3Int coord) {
            this.uiInventory?.uiInventoryItemGroup?.SelectItem(coord);
        }

        public override void Close() {
            base.Close();
            onClose?.Invoke();
        }

        public override void Open() {
            base.Open();
            init?.Invoke(this);
            Refresh();
            // A vertical normalized position of 0 puts the list at its bottom; this is applied
            // after the frame in which Refresh ran.
            this.StartWaitForEndOfFrame(() => {
                this.uiInventory.uiInventoryItemGroup.scrollRect.verticalNormalizedPosition = 0.0f;
            });
        }

        public void Refresh() {
            uiInventory.Refresh();
            if (isAddBalanceEffect && cash != null)
                uiInventory.infoText.SetText(LocalizationUtil.Localize("{0}灵识点:{1}").TryFormat(BuiltinSpriteIds.ui_talentPoint.AddRichTagSpriteName(), cash.talentData?.talentPoint));
        }

        void SelectInTalentData(Item item) {
            // Picks the first key of the dictionary whose type the item has, so only types already
            // present as keys can be recorded. Example: with keys A and B, an item of type B
            // overwrites entry B with its id. An item matching no key, or no talentData, leaves
            // nothing changed.
            var typeId = item == null ? null : talentData?.slotTypeIdToSelectedItemIdDict.Keys.FirstOrDefault(x => item.IsType(x));
            if (typeId != null)
                talentData.slotTypeIdToSelectedItemIdDict[typeId] = item.id;
        }

        public void SetAsPreview() {
            confirmButton.SetActive(false);
        }
    }
}
