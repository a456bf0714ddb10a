/*
 * Gives a character an inventory and routes item requests through it. The inventory is created on
 * first use with an item of the character's own id at the zero coordinate, forwards its add and
 * remove events, re-equips on refresh, and consults hooks first: the character's inject delegates,
 * then buff-system items kept as buffs, then immediate items used on arrival. The AddItem,
 * RemoveItem and count helpers wrap those inventory calls, and TryPickupItem moves dropped items
 * into it.
 */
using UnityEngine;

namespace GameCore
{
    partial class Character
    {
        #region Inventory
        /// <summary>
        /// Optional per-character hooks asked before the built-in rules in CreateInventory; a hook
        /// returning true decides the result through its out value. Sub-characters of the player
        /// character set them to share the master's items.
        /// </summary>
        public Inventory.InjectGetItemCountDelegate injectGetItemCount;
        public Inventory.InjectAddItemDelegate injectAddItem;
        public Inventory.InjectRemoveItemDelegate injectRemoveItem;

        [ShowMembersInInspector(foldout = false)]
        public Inventory inventory { get; set; }
        [HideInInspector]
        public Inventory inventoryOrCreate
        {
            get { return inventory ?? (inventory = CreateInventory()); }
        }

        /// <summary>
        /// Each hook below returns true with the out value filled when it handles the item, and
        /// false when no rule applies.
        /// </summary>
        protected virtual Inventory CreateInventory()
        {
            var r = new Inventory();
            r.ownerEntity = this;
            // The zero coordinate holds an item made from this character's own id, placed with
            // ForceSetItemMute.
            var selfItem = Item.Create(id);
            r.ForceSetItemMute(Vector3Int.zero, selfItem);
            // Every inventory refresh re-applies equipment from this inventory.
            r.onRefresh.AddListener(() => ReEquip(r));
            r.onAddItem.AddListener((item, count) => onAddItem?.Invoke(item?.config, count));
            r.onRemoveItem.AddListener((item, count) => onRemoveItem?.Invoke(item?.config, count));
            r.injectGetItemCount += (ConfigAccessor itemCfg, out double resultCount) =>
            {
                // An external hook answering true wins; otherwise buff-system items report the
                // buff count, and everything else returns false with count 0.
                if (injectGetItemCount != null)
                    if (injectGetItemCount(itemCfg, out resultCount))
                        return true;
                resultCount = default;
                if (itemCfg?.isUseBuffSystem == true)
                {
                    resultCount = GetBuffCount(itemCfg.id);
                    return true;
                }
                return false;
            };
            r.injectAddItem += (ConfigAccessor itemCfg, double count, bool checkOnly, out bool added) =>
            {
                // When the external hook handles the add, onAddItem is raised only if it reports
                // the item as added.
                if (injectAddItem != null)
                    if (injectAddItem(itemCfg, count, checkOnly, out added))
                    {
                        if (added) onAddItem?.Invoke(itemCfg, count);
                        return true;
                    }
                added = default;
                // Buff-system items become buffs and immediate items are used at once, count
                // times; a check-only call changes nothing and still reports success for both.
                if (itemCfg?.isUseBuffSystem == true)
                {
                    if (!checkOnly)
                    {
                        AddBuff(itemCfg.id, count);
                        onAddItem?.Invoke(itemCfg, count);
                    }
                    added = true;
                    return true;
                }
                if (itemCfg?.isImmedItem == true)
                {
                    if (!checkOnly)
                    {
                        UseItem(itemCfg.id, count);
                        onAddItem?.Invoke(itemCfg, count);
                    }
                    added = true;
                    return true;
                }
                return false;
            };
            r.injectRemoveItem += (ConfigAccessor itemCfg, double count, out bool removed) =>
            {
                if (injectRemoveItem != null)
                    if (injectRemoveItem(itemCfg, count, out removed))
                    {
                        if (removed) onRemoveItem?.Invoke(itemCfg, count);
                        return true;
                    }
                removed = default;
                if (itemCfg?.isUseBuffSystem == true)
                {
                    // onRemoveItem is raised whatever RemoveBuff returned.
                    removed = RemoveBuff(itemCfg.id, count);
                    onRemoveItem?.Invoke(itemCfg, count);
                    return true;
                }
                return false;
            };
            return r;
        }

        /// <summary>
        /// Runs the item's script count times with one shared context and returns the fresh item;
        /// with no script registered nothing runs. A count of 2.5 runs three times, and zero or
        /// less runs none.
        /// </summary>
        public Item UseItem(string itemId, double count = 1)
        {
            var item = Item.Create(itemId);
            var script = Singleton<ScriptManager>.Instance.itemScripts?.TryGetValue(itemId);
            var context = new ItemUseContext
            {
                user = this,
                item = item,
            };
            for (var i = 0; i < count; i++)
            {
                script?.Use(context);
            }
            return item;
        }

        /// <summary>
        /// Reads only an existing inventory and returns 0 instead of creating one.
        /// </summary>
        public double money
        {
            get { return inventory?.GetItemCount(ConfigIds.item_moneyItem) ?? 0; }
        }
        #endregion

        #region Inventory | Event
        public AgsAction<ConfigAccessor, double> onAddItem { get { return (AgsAction<ConfigAccessor, double>)this.GetOrCreateEvent<AgsAction<ConfigAccessor, double>>(nameof(onAddItem)); } }
        public AgsAction<ConfigAccessor, double> onRemoveItem { get { return (AgsAction<ConfigAccessor, double>)this.GetOrCreateEvent<AgsAction<ConfigAccessor, double>>(nameof(onRemoveItem)); } }
        public AgsAction<Item> onItemUpgradeStar { get { return (AgsAction<Item>)this.GetOrCreateEvent<AgsAction<Item>>(nameof(onItemUpgradeStar)); } }
        public AgsAction<Item> onSealActive { get { return (AgsAction<Item>)this.GetOrCreateEvent<AgsAction<Item>>(nameof(onSealActive)); } }
        #endregion

        #region Manage item count
        public bool CheckAddItem(string id, double count, out string reason, bool isForce = false)
        {
            return CheckAddItem(Util.GetConfig(id, true), count, out reason, isForce);
        }
        /// <summary>
        /// Buff configs always pass; without an inventory the answer is false, since this path does
        /// not create one.
        /// </summary>
        public bool CheckAddItem(ConfigAccessor cfg, double count, out string reason, bool isForce = false)
        {
            reason = null;
            if (cfg?.isBuff == true) return true;
            return inventory?.CheckAddItem(cfg?.id, count, out reason, isForce) == true;
        }
        public bool WillExceedMaxItemCount(string id, double addCount, out string reason)
        {
            return WillExceedMaxItemCount(Util.GetConfig(id, true), addCount, out reason);
        }
        /// <summary>
        /// For buffs only an existing buff can overflow: count 3 of max 5 plus 3 gives 6 &gt; 5. A
        /// missing buff, a null config or a missing inventory returns false.
        /// </summary>
        public bool WillExceedMaxItemCount(ConfigAccessor cfg, double addCount, out string reason)
        {
            reason = null;
            if (cfg == null) return false;
            if (cfg?.isBuff == true)
            {
                var buff = GetBuff(cfg.id);
                return buff != null && buff.count + addCount > buff.maxCount;
            }
            if (inventory == null) return false;
            return inventory.WillExceedMaxItemCount(cfg, addCount, out reason);
        }
        public bool CheckAddItem(Item item, double count, out string reason)
        {
            var itemCfg = Util.GetConfig(item?.id, true);
            reason = null;
            if (itemCfg?.isBuff == true) return true;
            return inventory?.CheckAddItem(item, count, out reason) == true;
        }

        public bool AddItemIfNotExists(string id, double count = 1)
        {
            if (HasItem(id)) return false;
            return AddItem(id, count);
        }
        public bool AddItem(string id, double count = 1)
        {
            return AddItem(id, count, out _);
        }
        public bool AddItem(ConfigAccessor cfg, double count = 1)
        {
            return AddItem(cfg?.id, count, out _);
        }
        /// <summary>
        /// Adds count × (mul - 1) so the total becomes count × mul: 4 items at mul 3 adds 8 for 12;
        /// mul 1 adds 0, and mul below 1 passes a negative count.
        /// </summary>
        public bool MultiplyItem(string id, double mul)
        {
            return AddItem(id, GetItemCount(id) * (mul - 1), out _);
        }

        /// <summary>
        /// Creates the inventory if needed; coord stays null unless the add succeeds.
        /// </summary>
        public bool AddItem(string id, double count, out Vector3Int? coord)
        {
            coord = default;
            var r = inventoryOrCreate.AddItem(id, count, out var c);
            if (r) coord = c;
            return r;
        }

        public bool AddItem(Item item, double count = 1)
        {
            return AddItem(item, count, out _);
        }

        public bool AddItem(Item item, double count, out Vector3Int? coord)
        {
            coord = default;
            var r = inventoryOrCreate.AddItem(item, count, out var c);
            if (r) coord = c;
            return r;
        }

        public bool AddItemBackpackFirst(Item item, double count, out Vector3Int? coord)
        {
            coord = default;
            var r = inventoryOrCreate.AddItemBackpackFirst(item, count, out var c);
            if (r) coord = c;
            return r;
        }

        public bool RemoveItem(string id, double count = 1)
        {
            return inventoryOrCreate?.RemoveItem(id, count) == true;
        }
        public bool RemoveItem(Vector3Int coord, double count = 1)
        {
            return inventoryOrCreate?.RemoveItem(coord, count) == true;
        }
        public bool RemoveItem(ConfigAccessor cfg, double count = 1)
        {
            return inventoryOrCreate?.RemoveItem(cfg?.id, count) == true;
        }

        /// <summary>
        /// Each entry is added on its own and failures are ignored, so a list can end up partly
        /// applied.
        /// </summary>
        public void AddItems(GroupedStringList list)
        {
            if (list == null) return;
            foreach (var kv in list)
            {
                AddItem(kv.key, kv.count);
            }
        }
        public void RemoveItems(GroupedStringList list)
        {
            if (list == null) return;
            foreach (var kv in list)
            {
                RemoveItem(kv.key, kv.count);
            }
        }

        public double GetItemCount(string id)
        {
            return GetItemCount(Util.GetConfig(id, true));
        }
        public double GetItemCount(ConfigAccessor cfg)
        {
            return inventoryOrCreate?.GetItemCount(cfg) ?? 0;
        }
        public void SetItemCount(string id, double v)
        {
            inventoryOrCreate?.ForceSetItemCount(id, v);
        }
        /// <summary>
        /// Uses the owner's inventory when there is one.
        /// </summary>
        public double GetOwnerOrSelfItemCount(string id)
        {
            return ownerOrSelf.GetItemCount(id);
        }
        public void SetOwnerOrSelfItemCount(string id, double v)
        {
            ownerOrSelf.SetItemCount(id, v);
        }

        public bool HasItem(string id, double count = 1)
        {
            return GetItemCount(id) >= count;
        }
        public AgsAction<DroppedItem> onPickupItem { get { return (AgsAction<DroppedItem>)this.GetOrCreateEvent<AgsAction<DroppedItem>>(nameof(onPickupItem)); } }
        /// <summary>
        /// Refuses null, already picked or disabled drops and drops CheckAddItem rejects, showing
        /// the reason only to the player character. On success the drop is marked picked before the
        /// item is added backpack first; the add result is not checked, and buff-system items
        /// report a null coord.
        /// </summary>
        public bool TryPickupItem(DroppedItem droppedItem, out Vector3Int? coord)
        {
            coord = default;
            if (droppedItem == null) return false;
            if (droppedItem.picked) return false;
            if (!droppedItem.pickupEnabled) return false;
            var canAdd = CheckAddItem(droppedItem.item, droppedItem.itemCount, out var reason);
            if (!canAdd)
            {
                if (isPlayerCharacter) Util.OpenUIMessageStrip(reason, .5f);
                return false;
            }
            droppedItem.PickupBy(this);
            AddItemBackpackFirst(droppedItem.item, droppedItem.itemCount, out coord);
            var cfg = droppedItem?.item?.config;
            if (cfg?.isUseBuffSystem == true)
            {
                coord = null;
            }
            droppedItem?.item?.RotateToConnect();
            onPickupItem?.Invoke(droppedItem);
            return true;
        }
        #endregion
    }
}
