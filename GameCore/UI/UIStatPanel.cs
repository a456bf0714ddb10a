using System;
using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    /// <summary>
    /// A character's items that take no inventory cell (money and the like) and its buffs; selecting one shows it
    /// in the item detail (the one set in overrideUIItemDetail, else the panel's own if its prefab holds one).
    /// </summary>
    public class UIStatPanel : AgsBehaviour
    {
        UIStatItemGroup _itemGroup;
        public UIStatItemGroup itemGroup => FindChildOrAddComponent(ref _itemGroup, "itemGroup");
        UIStatItemGroup _buffGroup;
        public UIStatItemGroup buffGroup => FindChildOrAddComponent(ref _buffGroup, "buffGroup");
        UIInventoryItemDetail _uiItemDetail;
        public UIInventoryItemDetail uiItemDetail => this.TryFindChild(ref _uiItemDetail, "uiItemDetail");

        public UIInventoryItemDetail overrideUIItemDetail { get; set; }
        public Func<bool> checkCanShowUIItemDetail { get; set; }

        public bool allowText
        {
            get => itemGroup.allowText;
            set
            {
                itemGroup.allowText = buffGroup.allowText = value;
                Refresh();
            }
        }

        public bool allowNavigation
        {
            get => itemGroup.allowNavigation;
            set
            {
                itemGroup.allowNavigation = buffGroup.allowNavigation = value;
                Refresh();
            }
        }

        Character character;
        List<InventorySlot> slots;
        IReadOnlyList<Buff> buffs;

        public void Setup(Character character)
        {
            this.character = character;
            itemGroup.onSelect = i => ShowDetail(x => x.SetSlot(slots?.ElementAtOrDefault(i)));
            buffGroup.onSelect = i => ShowDetail(x => x.SetItem(buffs?.ElementAtOrDefault(i)?.config?.id));
            Refresh();
        }

        void Refresh()
        {
            RefreshItems();
            RefreshBuffs();
        }

        public void RefreshItems()
        {
            slots = character?.inventory?.GetSlots()
                ?.Where(x => x?.coord.z == Inventory.notOccupyInventoryDepth && x.item != null && x.item.config?.hideInHUD != true)
                .ToList();
            itemGroup.Refresh(slots, x => x.item?.config, x => x.itemCount, x => 1);
        }

        public void RefreshBuffs()
        {
            buffs = character?.buffs;
            buffGroup.Refresh(buffs, b => b?.config, b => b?.count ?? 0, b => (float)(1 - (b?.normalizedTime ?? 0)));
        }

        void ShowDetail(Action<UIInventoryItemDetail> set)
        {
            var detail = overrideUIItemDetail ? overrideUIItemDetail : uiItemDetail;
            if (!detail || checkCanShowUIItemDetail?.Invoke() == false) return;
            set(detail);
            detail.Show();
        }
    }
}
