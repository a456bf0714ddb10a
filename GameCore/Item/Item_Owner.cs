using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Owner

        /// <summary>
        /// 道具所在的格子（由Inventory设置）
        /// </summary>
        public InventorySlot ownerSlot { get; set; }

        public Inventory ownerInventory => ownerSlot?.ownerInventory;

        public Character ownerCharacter => ownerInventory?.ownerCharacter;

        public PlayerCharacter ownerPlayerCharacter => ownerInventory?.ownerPlayerCharacter;

        public Inventory ownerPlayerInventory => ownerPlayerCharacter != null ? ownerInventory : null;

        public bool isOwnedByPlayer => ownerPlayerCharacter != null;

        public PlayerCharacter sourcePlayer => ownerPlayerCharacter;

        public Vector3Int coord => ownerSlot?.coord ?? default;

        public double countInSlot => ownerSlot?.item == this ? ownerSlot.itemCount : 0;

        public readonly AgsAction onSetOwnerSlot = new AgsAction();
        public readonly AgsAction onWillRemoveFromOwnerSlot = new AgsAction();

        /// <summary>
        /// 监听持有者的事件：放进库存时开始监听，移出时停止
        /// </summary>
        public void ListenOwner(Func<Character, AgsAction> getEvt, Action action)
        {
            AgsAction evt = null;
            void Detach()
            {
                evt?.RemoveListener(action);
                evt = null;
            }
            void Attach()
            {
                Detach();
                evt = getEvt(ownerCharacter);
                evt?.AddListener(action);
            }
            Attach();
            onSetOwnerSlot.AddListener(Attach);
            onWillRemoveFromOwnerSlot.AddListener(Detach);
        }

        public void ListenOwner<T0>(Func<Character, AgsAction<T0>> getEvt, Action<T0> action)
        {
            AgsAction<T0> evt = null;
            void Detach()
            {
                evt?.RemoveListener(action);
                evt = null;
            }
            void Attach()
            {
                Detach();
                evt = getEvt(ownerCharacter);
                evt?.AddListener(action);
            }
            Attach();
            onSetOwnerSlot.AddListener(Attach);
            onWillRemoveFromOwnerSlot.AddListener(Detach);
        }

        public bool CanRemoveFromInventory(out string reason)
        {
            reason = null;
            if (flags.HasFlag(ItemFlags.DisallowRemove) || config?.disallowRemove == true || IsType(ConfigIds.type_PlayerCharacter))
            {
                reason = "无法移除".Localize();
                return false;
            }
            return true;
        }

        #endregion

        public Action onClick;

        public Func<Item, List<(string, Action)>> getDragAndDropToUseItemOptions;
    }
}
