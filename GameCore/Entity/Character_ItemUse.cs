using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    partial class Character : ICharacter
    {
        #region Item Use
        public void AddMoney(double v)
        {
            AddItem(ConfigIds.item_moneyItem, v);
        }

        /// <summary>
        /// 拥有全部物品时一并扣除，并给出扣除的物品（每个一件）
        /// </summary>
        public bool TryTakeItems(GroupedStringList items, out List<Item> takenItems)
        {
            takenItems = new List<Item>();
            if (items == null) return false;
            foreach (var g in items)
            {
                if (!HasItem(g.key, g.count)) return false;
            }
            foreach (var g in items)
            {
                RemoveItem(g.key, g.count);
                for (var i = 0; i < g.count; i++)
                {
                    takenItems.Add(Item.Create(g.key));
                }
            }
            return true;
        }

        public AgsAction<DroppedItem> onPickDroppedItem => onPickupItem;

        public List<Character> peers => peerList ?? new List<Character>();

        public Item selfItemOrMasterItem => selfItem ?? master?.selfItem;

        public PlayerCharacter ownerPlayerCharacter => masterOrSelf.ownerOrSelf as PlayerCharacter;

        /// <summary>
        /// 自身道具的最大生命字段
        /// </summary>
        public EquippedField equippedField => selfItem?.GetEquippedField(ConfigIds.field_maxHp);

        /// <summary>
        /// 连接根道具的字段装备完成后，对树上每个道具调用
        /// </summary>
        public AgsAction<ItemPostEquipContext> onPostEquip { get { return (AgsAction<ItemPostEquipContext>)this.GetOrCreateEvent<AgsAction<ItemPostEquipContext>>(nameof(onPostEquip)); } }
        #endregion
    }
}
