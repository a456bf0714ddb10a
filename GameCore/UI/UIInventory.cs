/*
 * Builds the inventory screen and an item detail view. UIInventoryOverlay binds its close button
 * to the UI cancel input and configures the inventory panel. It shares one detail view between the
 * inventory panel and the stat panel, and Open binds the player's character and inventory.
 * UIInventoryItemDetail keeps a static list of enabled instances and draws a set of items as
 * sections: up to three items get one section each, while more items collapse into a single
 * section whose buttons each narrow the view to one item. UIInventoryItemDetailSectionFieldInfo
 * pairs a field info with its button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace GameCore
{
    public class UIInventoryOverlay : UIOverlay
    {
        Image _bg;
        public Image bg => this.FindChild(ref _bg, "bg");
        Button _closeButton;
        public Button closeButton => this.FindChildDeep(ref _closeButton, "closeButton");
        TMP_Text _titleText;
        public TMP_Text titleText => this.FindChildDeep(ref _titleText, "titleText");
        public Action onClose { get; set; }
        UIHudStatPanel _uiHudStatPanel;
        public UIHudStatPanel uiHudStatPanel => this.FindChildDeepOrAddComponent(ref _uiHudStatPanel, "uiHudStatPanel");
        UIInventoryPanel _uiInventoryPanel;
        public UIInventorySlot selectedUISlot => uiInventoryPanel?.uiInventoryItemGroup?.selectedUISlot;
        /// <summary>
        /// Coordinates at the backpack depth go to the second group and all others to the main
        /// group; for example, z equal to Inventory.backpackInventoryDepth resolves to
        /// uiSecondInventoryItemGroup.
        /// </summary>
        UIInventorySlotGroup GetUIGroup(Vector3Int coord) => coord.z != Inventory.backpackInventoryDepth ? uiInventoryPanel?.uiInventoryItemGroup : uiInventoryPanel?.uiSecondInventoryItemGroup;
        public void SelectItem(Vector3Int coord) => GetUIGroup(coord)?.SelectItem(coord);
        public void AnimateGainItem(Vector3Int coord) => GetUIGroup(coord)?.AnimateGainItem(coord);
        public UIInventoryPanel uiInventoryPanel => this.FindChildOrAddComponent(ref _uiInventoryPanel, "uiInventoryPanel");
        UIInventoryItemDetail _uiInventoryItemDetail;
        public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiInventoryItemDetail, "uiItemDetail");
        protected override void Awake()
        {
            base.Awake();
            // The localized close label is bound to the UI cancel action; pressing it starts the
            // closing transition first and then calls onClose.
            UIFactory.Bind(closeButton, LocalizationUtil.Localize("关闭"), Util.inputManager.uiCancelAction, () =>
            {
                CloseWithTransition();
                onClose?.Invoke();
            });
            uiItemDetail.allowShortcutSelect = true;
            uiInventoryPanel.SetUIItemDetail(uiItemDetail);
            uiInventoryPanel.allowTutorial = true;
            uiInventoryPanel.allowSealSlots = true;
            uiInventoryPanel.allowSecondInventory = true;
            uiInventoryPanel.titleText.SetActive(false);
            // Makes the stat panel use the overlay's detail view, so both panels show selections
            // in the same place.
            uiHudStatPanel.statPanel.overrideUIItemDetail = uiItemDetail;
            titleText?.SetText(LocalizationUtil.Localize("库存"));
        }
        public override void Open()
        {
            base.Open();
            // Rebinds on every Open, so the overlay follows whatever character and inventory the
            // player holds at that moment.
            uiHudStatPanel.SetCharacter(Util.player.character);
            uiInventoryPanel.inventory = Util.player.inventory;
        }
    }
    public class UIInventoryItemDetail : AgsBehaviour
    {
        Transform _itemPrefab;
        public Transform itemPrefab => itemGroup.FindChild(ref _itemPrefab, "itemPrefab");
        Transform _itemGroup;
        public Transform itemGroup => this.FindChild(ref _itemGroup, "itemGroup");
        public readonly AgsAction<UIInventoryItemDetailSectionFieldInfo> onShowFieldDetail = new();
        public bool allowMisty { get; set; }
        public bool allowShortcutSelect { get; set; }
        public static IReadOnlyList<UIInventoryItemDetail> all => _all;
        static List<UIInventoryItemDetail> _all = new();
        public UIInventoryItemDetailSectionFieldInfo lastShowDetailUIFieldInfo { get; private set; }
        void Awake()
        {
            // Draws the empty state when no items were set before Awake.
            if (items.IsNullOrEmpty()) SetItems(null);
        }
        void OnEnable()
        {
            // Only enabled instances are listed, since OnDisable removes them again.
            _all.Add(this);
        }
        void OnDisable()
        {
            _all.Remove(this);
        }
        public void Clear() => SetItems(null);
        public void SetItem(string itemId) => SetItem(Item.Create(itemId));
        public void SetItem(Item item) => SetItems(new Item[] { item });
        public void SetSlot(InventorySlot slot)
        {
            var extraItem = slot?.selfItem;
            // A default slot item with no affixes is dropped; a null slot gives an empty array,
            // and the view is cleared.
            if (extraItem?.IsType(ConfigIds.item_defaultSlot) == true && extraItem.affixes.IsNullOrEmpty()) extraItem = null;
            SetItems(new Item[] { slot?.item, extraItem }.Where(x => x != null).ToArray());
        }
        public Item[] items { get; private set; }
        public Item item => items?.FirstOrDefault();
        public void SetItems(Item[] items)
        {
            this.items = items;
            Refresh();
        }
        public Func<Item, List<MenuOption>> getMenuOptions { get; set; }
        void Refresh()
        {
            // Unity's overloaded == makes this true once the component is destroyed, so a late
            // call does nothing.
            if (this == null) return;
            // More than three items collapse into one summary section; for example, five items
            // where two share an id give four buttons.
            if (items?.Length > 3)
            {
                itemPrefab.RefreshElements(1, itemGroup, (x, i) =>
                {
                    var ins = x.GetOrAddComponent<UIInventoryItemDetailSection>();
                    ins.index = i;
                    ins.Clear();
                    ins.iconImage?.SetIconFromConfig(null);
                    ins.fieldInfoGroup.SetActive(true);
                    // Duplicates are removed by id, keeping the first item for each id in order.
                    var _items = items.DistinctBy(x => x?.id).ToArray();
                    ins.fieldInfo.RefreshElements(_items.Length, ins.fieldInfoGroup, (x, i) =>
                    {
                        var item = _items[i];
                        UIFactory.Bind(x.button, item.iconRichTextAndDisplayName + LocalizationUtil.Localize(" (点击查看)"), () =>
                        {
                            // Only the first button gets a shortcut, and only when
                            // allowShortcutSelect is on: the select action while it is not
                            // selected, then the submit action once it is.
                            if (i != 0 || !allowShortcutSelect) return null;
                            if (Util.uiSelectedGameObject != x.gameObject) return Util.inputManager.selectAction;
                            return Util.inputManager.uiSubmitAction;
                        }, () =>
                        {
                            // Replaces the list with this single item, which runs Refresh again
                            // and shows its full section.
                            SetItem(item);
                        });
                    });
                });
            }
            else
            itemPrefab.RefreshElements(items?.Length ?? 0, itemGroup, (x, i) =>
            {
                var item = items[i];
                var ins = x.GetOrAddComponent<UIInventoryItemDetailSection>();
                ins.index = i;
                ins.allowMisty = allowMisty;

                // Sections are minimal whenever more than one item is shown or the item is an
                // inventory-slot type; for example, a slot item plus its extra item gives two
                // minimal sections.
                ins.isMinimal = items?.Length > 1 || (item?.IsType(ConfigIds.type_InventorySlot) ?? false);
                // Only the first section may take the shortcut, mirroring the summary buttons.
                ins.allowShortcutSelect = i == 0 && allowShortcutSelect;
                ins.getMenuOptions = getMenuOptions;
                // SetListener keeps one handler per section across refreshes; it records the field
                // for lastShowDetailUIFieldInfo and raises it on this view's own event.
                ins.onShowFieldDetail.SetListener(f =>
                {
                    lastShowDetailUIFieldInfo = f;
                    onShowFieldDetail?.Invoke(f);
                });
                ins.SetItem(item);
            });
        }
    }

    public class UIInventoryItemDetailSectionFieldInfo : AgsBehaviour
    {
        Button _button;
        public ItemEquippedFieldUIInfo info;
        public Button button => this.GetComponent(ref _button);
    }
}
