/*
 * Keeps items in slots keyed by integer 3D coordinates, where z picks a layer (main, seal,
 * backpack or the layer that grows slots on demand). Every add, remove and set goes through
 * _AddOrRemoveItem into __AddItem or __RemoveItem; these change the slot, update the count and
 * coordinate caches through DeltaItemCache, fire the item signals and call NotifyChangedEvent.
 * Notifications are held back while muteChangedEventDepth is positive, so the batched helpers fire
 * one notification when they finish. A notification calls Refresh, which either fires onRefresh at
 * once or queues the inventory on a shared manager that rebuilds item connections later in
 * LateUpdate. Injected delegates can take over count queries, adds and removes before the slot
 * logic runs.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System.Numerics;
using Quaternion = UnityEngine.Quaternion;
using Random = UnityEngine.Random;
using ArgumentException = System.ArgumentException;
using Object = UnityEngine.Object;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace GameCore
{
    public partial class Inventory
    {
        /// <summary>
        /// Slots by coordinate; z is the layer. Searches that take the first match
        /// (_TryGetItemCoord, FindItem, GetCoordForNewSlot) follow this collection's enumeration
        /// order, and GetSlotByIndex reads it by position.
        /// </summary>
        [ShowInInspector]
        internal OrderedDictionary<Vector3Int, InventorySlot> slots = new OrderedDictionary<Vector3Int, InventorySlot>();

        public int slotCount => slots?.Count ?? 0;

        public IEnumerable<InventorySlot> GetSlots()
        {
            // Gives null, not an empty sequence, when slots is null, so callers use ?. on the
            // result.
            return slots?.Values;
        }

        public IReadOnlyDictionary<Vector3Int, InventorySlot> GetSlotDict()
        {
            return slots;
        }

        public void ResetSlots(IEnumerable<InventorySlot> slots)
        {
            // The parameter shadows the field, so the loop reads the incoming sequence rather than
            // the dictionary being cleared. Clear starts its own batch, but the depth is already
            // raised here, so that inner notification is muted and only this outer batch notifies.
            DoActionWithBatchedChangedEvent(() =>
            {
                Clear();
                foreach (var item in slots.EmptyIfNull())
                {
                    // Each slot is stored at its own coord; _SetSlot re-adds any contents the slot
                    // already carries, which rebuilds the caches.
                    _SetSlot(item.coord, item);
                }
            });
        }

        #region Signals

        public readonly AgsAction<Item, double> onAddItem = new AgsAction<Item, double>();
        /// <summary>
        /// Fired from _DoRemoveItem after the slot count and cache have been lowered, but before an
        /// emptied slot drops its item.
        /// </summary>
        public readonly AgsAction<Item, double> onWillRemoveItem = new AgsAction<Item, double>();
        public readonly AgsAction<Item, double> onRemoveItem = new AgsAction<Item, double>();

        public readonly AgsAction<InventorySlot> onAddSlot = new AgsAction<InventorySlot>();
        public readonly AgsAction<InventorySlot> onWillRemoveSlot = new AgsAction<InventorySlot>();
        /// <summary>
        /// Gets only the coordinate, because the slot has left the dictionary by the time this
        /// fires.
        /// </summary>
        public readonly AgsAction<Vector3Int> onRemoveSlot = new AgsAction<Vector3Int>();

        #endregion

        /// <summary>
        /// Counts per config id, changed only through DeltaItemCache. Slot self items add one each
        /// as well (see _SetSlot), so they also show up in GetItemCount.
        /// </summary>
        private Dictionary<string, double> itemCountCache = new Dictionary<string, double>();

        /// <summary>
        /// One coordinate per id with a positive stack. It is the stacking target in __AddItem and
        /// the lookup for GetItem(string) and RemoveSlot(string).
        /// </summary>
        private Dictionary<string, Vector3Int> itemCoordCache = new Dictionary<string, Vector3Int>();
        /// <summary>
        /// In this code the buy and sell dictionaries are only copied in by ApplyData and copied
        /// out by GetData.
        /// </summary>
        public Dictionary<string, double> itemBuyCountDict = new Dictionary<string, double>();
        public Dictionary<string, double> itemSellCountDict = new Dictionary<string, double>();

        /// <summary>
        /// A delegate that returns true takes over the query, and its out value becomes the result;
        /// false falls through to the normal logic.
        /// </summary>
        public delegate bool InjectGetItemCountDelegate(ConfigAccessor itemCfg, out double resultCount);

        public InjectGetItemCountDelegate injectGetItemCount;

        /// <summary>
        /// Gets the checkOnly flag too, so an injected handler must not change state when asked
        /// only to check.
        /// </summary>
        public delegate bool InjectAddItemDelegate(ConfigAccessor itemCfg, double count, bool checkOnly, out bool added);

        public InjectAddItemDelegate injectAddItem;

        public delegate bool InjectRemoveItemDelegate(ConfigAccessor itemCfg, double count, out bool removed);

        public InjectRemoveItemDelegate injectRemoveItem;

        /// <summary>
        /// Nesting counter; NotifyChangedEvent does nothing while it is above zero.
        /// </summary>
        private int muteChangedEventDepth;

        #region Props

        public Entity ownerEntity { get; set; }

        public Character ownerCharacter => ownerEntity as Character;
        public PlayerCharacter ownerPlayerCharacter => ownerEntity as PlayerCharacter;

        #endregion

        [DebugInfo]
        public string itemCountDebugInfo =>
            itemCountCache.Select(x => $"{Util.GetConfig(x.Key, false)} x {x.Value}").JoinStrings("\n");

        [DebugInfo]
        public string itemCoordDebugInfo =>
            itemCoordCache.Select(x => $"{Util.GetConfig(x.Key, false)} = {x.Value}").JoinStrings("\n");

        [DebugInfo]
        public string slotsDebugInfo => slots.Select(x => $"{x.Key} = {x.Value}").JoinStrings("\n");

        public double GetItemCount(string itemId)
        {
            return GetItemCount(Util.GetConfig(itemId, false));
        }

        /// <summary>
        /// The order matters: null config gives 0, then the injected handler, then Resonance types,
        /// which sum live slot counts of every item whose resonanceId equals this id. For example,
        /// slots holding 2 and 3 of two items sharing that resonance give 5. Any other id reads the
        /// cache, and an unknown id gives 0.
        /// </summary>
        public double GetItemCount(ConfigAccessor itemCfg)
        {
            if (itemCfg == null)
            {
                return 0;
            }

            if (injectGetItemCount != null && injectGetItemCount.Invoke(itemCfg, out var resultCount))
            {
                return resultCount;
            }

            if (itemCfg.IsType(ConfigIds.type_Resonance))
            {
                return slots.Where(x => x.Value?.item?.resonanceId == itemCfg.id).Select(x => x.Value?.itemCount ?? 0)
                    .SumSafe();
            }

            if (itemCfg.id != null)
            {
                if (itemCountCache.TryGetValue(itemCfg.id, out var cachedValue))
                {
                    return cachedValue;
                }
            }

            return 0;
        }

        public Item GetItem(string id)
        {
            // Only the single cached coordinate is used, so with several stacks of one id this
            // returns the item of just one of them. A null id makes the Dictionary lookup throw
            // ArgumentNullException.
            if (!itemCoordCache.TryGetValue(id, out var coord))
            {
                return null;
            }

            return GetItem(coord);
        }

        public Item FindItem(Func<Item, bool> predicate)
        {
            // Returns the item of the first non-empty slot that matches, in slot enumeration
            // order.
            var conditionSlot = GetSlots()?.FirstOrDefault(x => x?.item != null && predicate(x.item));
            return conditionSlot?.item;
        }

        public InventorySlot GetSlotByIndex(int index)
        {
            // An index out of range returns null instead of throwing; the lookup is by position,
            // not by coordinate.
            if (index < 0 || index >= slots.Count)
            {
                return null;
            }
            else
            {
                return slots[index];
            }
        }

        public bool TryGetSlot(Vector3Int coord, out InventorySlot r)
        {
            return slots.TryGetValue(coord, out r);
        }

        public InventorySlot GetSlot(Vector3Int coord)
        {
            return slots.TryGetValue(coord, out InventorySlot res) ? res : null;
        }

        public Item GetItem(Vector3Int coord)
        {
            return GetSlot(coord)?.item ?? null;
        }

        public bool CanSetItem(Vector3Int coord, Item item)
        {
            return CanSetItem(coord, item, out _);
        }

        /// <summary>
        /// A check-only add of one item at the coordinate, through _AddItem; no state changes.
        /// </summary>
        public bool CanSetItem(Vector3Int coord, Item item, out string reason)
        {
            return CheckAddItem(item, coord, out reason);
        }

        public bool CanSetItem(Vector3Int coord, string itemId, out string reason)
        {
            return CheckAddItem(itemId, coord, out reason);
        }

        public bool CanSetItem(Vector3Int coord, string itemId)
        {
            return CheckAddItem(itemId, coord, out _);
        }

        public bool HasItem(Vector3Int coord)
        {
            return GetSlot(coord)?.hasItem ?? false;
        }

        public bool HasItem(string itemId)
        {
            // Goes through GetItemCount, so injected counts and slot self items also count as
            // owned.
            return GetItemCount(itemId) > 0;
        }

        public bool TryGetItem(Vector3Int coord, out Item r)
        {
            r = GetItem(coord);
            return r != null;
        }

        public double GetItemCount(Vector3Int coord)
        {
            return GetSlot(coord)?.itemCount ?? 0;
        }

        public bool AddItem(string itemId)
        {
            return AddItem(itemId, out _);
        }

        public bool AddItem(string itemId, out Vector3Int coord)
        {
            return AddItem(itemId, 1, out coord);
        }

        public bool AddItem(string itemId, double count)
        {
            return AddItem(itemId, count, out _);
        }

        public bool AddItem(string itemId, double count, out Vector3Int coord)
        {
            return _AddItem(itemId, count, out coord, out string _);
        }

        public bool AddItem(Item item)
        {
            // A null id makes __AddItem take the id from the item; this exact Item object is
            // placed rather than a new one.
            return _AddItem(null, 1, out _, out _, item: item);
        }

        public bool AddItem(Item item, out Vector3Int coord)
        {
            return _AddItem(null, 1, out coord, out _, item: item);
        }

        public bool AddItem(Item item, double count)
        {
            return _AddItem(null, count, out _, out _, item: item);
        }

        public bool AddItem(Item item, double count, out Vector3Int coord)
        {
            return _AddItem(null, count, out coord, out _, item: item);
        }

        /// <summary>
        /// Only items bound for the main layer are sent to the backpack first. With no accepting
        /// empty backpack slot, specifiedCoord stays null and normal placement runs. With a
        /// backpack coordinate, __AddItem takes its specified-slot branch, which skips the stacking
        /// and no-stack checks.
        /// </summary>
        public bool AddItemBackpackFirst(Item item, double count, out Vector3Int coord)
        {
            Vector3Int? specifiedCoord = null;
            if (GetSlotDepthForItem(item?.config) == mainDepth)
            {
                if (TryGetEmptySlotCoordWhoCanSetItem(backpackInventoryDepth, item?.config, out var backpackSlotCoord))
                {
                    specifiedCoord = backpackSlotCoord;
                }
            }

            return _AddItem(null, count, out coord, out _, item: item, specifiedCoord: specifiedCoord);
        }

        public void ForceAddItemIfNotExists(string itemId)
        {
            // The existence check includes self items and injected counts, as HasItem(string)
            // does.
            if (!HasItem(itemId))
            {
                ForceAddItem(itemId);
            }
        }

        public void ForceAddItemsMute(IEnumerable<Item> items)
        {
            // Each item is added with count 1. Nothing notifies afterwards, so onChanged and
            // Refresh do not run for these adds until some later notification.
            DoActionWithoutChangedEvent(() =>
            {
                items?.Foreach(x =>
                {
                    ForceAddItem(x, 1);
                });
            });
        }

        public void ForceAddItemsMute(IEnumerable<(string, double)> items)
        {
            DoActionWithoutChangedEvent(() =>
            {
                items?.Foreach(x =>
                {
                    ForceAddItem(x.Item1, x.Item2);
                });
            });
        }

        public void ForceSetItemMute(Vector3Int coord, Item item)
        {
            // The same muting as DoActionWithoutChangedEvent, done inline around one forced set.
            muteChangedEventDepth++;
            ForceSetItem(coord, item);
            muteChangedEventDepth--;
        }

        public Vector3Int ForceAddItem(string itemId)
        {
            return ForceAddItem(itemId, 1);
        }

        public Vector3Int ForceAddItem(string itemId, double count)
        {
            // Forced adds skip the max-count check and may create slots. On failure the result is
            // default, (0,0,0), which is also the coordinate a real slot at the origin would give.
            if (_AddItem(itemId, count, out var coord, out _, isForce: true))
            {
                return coord;
            }
            else
            {
                return default;
            }
        }

        public Vector3Int ForceAddItem(Item item, double count)
        {
            if (_AddItem(null, count, out var coord, out _, item: item, isForce: true))
            {
                return coord;
            }
            else
            {
                return default;
            }
        }

        /// <summary>
        /// Moves toward the target through the delta. For example, with 3 held, a target of 5
        /// force-adds 2 and a target of 1 removes 2; an equal target does nothing.
        /// </summary>
        public void ForceSetItemCount(string itemId, double count)
        {
            var old = GetItemCount(itemId);
            var delta = count - old;
            if (delta > 0)
            {
                ForceAddItem(itemId, delta);
            }
            else if (delta < 0)
            {
                RemoveItem(itemId, -delta);
            }
        }

        #region Slot Operation

        public void AddSlotIfEmpty(Vector3Int coord)
        {
            // Here "empty" means no slot at all; an existing slot, full or not, is left alone.
            if (GetSlot(coord) is not null)
            {
                return;
            }

            AddSlot(coord);
        }

        public void ForceSetItem(Vector3Int coord, string itemId)
        {
            // A non-null id always places a newly created Item; a null id empties the coordinate
            // but keeps its slot.
            SetItem(coord, itemId != null ? Item.Create(itemId) : null, true);
        }

        public void ForceSetItem(Vector3Int coord, Item item)
        {
            // Count 1 for an item and 0 for null, so null clears the slot's contents.
            ForceSetItem(coord, item, item != null ? 1 : 0);
        }

        public void ForceSetItem(Vector3Int coord, Item item, double itemCount)
        {
            SetItem(coord, item, itemCount, true);
        }

        public void SetItem(Vector3Int coord, string itemId)
        {
            SetItem(coord, itemId != null ? Item.Create(itemId) : null);
        }

        public void SetItem(Vector3Int coord, Item item)
        {
            SetItem(coord, item, false);
        }

        /// <summary>
        /// Every SetItem overload ends in _SetItem: the target is emptied first, then the item is
        /// moved or added there.
        /// </summary>
        private void SetItem(Vector3Int coord, Item item, bool isForce)
        {
            SetItem(coord, item, item != null ? 1 : 0, isForce);
        }

        private void SetItem(Vector3Int coord, Item item, double itemCount, bool isForce = false)
        {
            _SetItem(coord, item, itemCount, isForce);
        }

        // 0: 装备, -1: 不占背包, -2: 仓库
        public static int notOccupyInventoryDepth = -1;
        /// <summary>
        /// Never returned by GetSlotDepthForItem; items reach this layer only through the fallbacks
        /// in TryGetEmptySlotCoordWhoCanSetItem and AddItemBackpackFirst.
        /// </summary>
        public static int backpackInventoryDepth = -2;
        /// <summary>
        /// Seal items live on this layer; CheckOrEnchantSeal reads their maps only at this depth
        /// and projects them onto mainDepth.
        /// </summary>
        public static int sealDepth = 1;
        public static int mainDepth = 0;

        /// <summary>
        /// notOccupyInventory wins over the seal type. A null config falls to mainDepth because
        /// both null-conditional tests fail.
        /// </summary>
        public static int GetSlotDepthForItem(ConfigAccessor itemConfig)
        {
            if (itemConfig?.notOccupyInventory == true)
            {
                return notOccupyInventoryDepth;
            }

            if (itemConfig?.IsType(ConfigIds.type_Seal) == true)
            {
                return sealDepth;
            }

            return mainDepth;
        }

        /// <summary>
        /// Only this layer grows slots during a non-forced add; elsewhere new slots need isForce.
        /// </summary>
        private bool IsAutoAddSlotDepth(int depth)
        {
            return depth == notOccupyInventoryDepth;
        }

        /// <summary>
        /// Gives the right-hand neighbour of the first slot in this layer whose neighbour is free.
        /// For example, with slots at (0,0,-1) and (1,0,-1), (0,0,-1) is passed because (1,0,-1) is
        /// taken, and the result is (2,0,-1). A non-empty layer always has a slot with a free right
        /// side, so the origin fallback is reached only when the layer has no slots.
        /// </summary>
        private Vector3Int GetCoordForNewSlot(int depth)
        {
            foreach (var kv in slots)
            {
                if (kv.Key.z == depth)
                {
                    var newCoord = kv.Key + Vector3Int.right;
                    if (!slots.ContainsKey(newCoord))
                    {
                        return newCoord;
                    }
                }
            }

            return new Vector3Int(0, 0, depth);
        }

        public bool TryGetItemCoord(string itemId, out Vector3Int r)
        {
            return itemCoordCache.TryGetValue(itemId, out r);
        }

        public bool TryGetEmptySlotCoord(int depth, out Vector3Int r)
        {
            // Returns the first slot in the layer whose isEmpty is true; null slot values never
            // match.
            return _TryGetItemCoord(depth, x => x?.isEmpty ?? false, out r);
        }

        public bool TryGetEmptySlotCoordWhoCanSetItem(int depth, ConfigAccessor itemConfig, out Vector3Int r)
        {
            // Looks in the given layer first; a main-layer request then falls back to the
            // backpack. The recursion stops after one step because the backpack depth is not
            // mainDepth.
            return _TryGetItemCoord(depth, x => x?.isEmpty == true && (x?.CanSetItem(itemConfig, out _) ?? false),
                       out r)
                   || (depth == mainDepth &&
                       TryGetEmptySlotCoordWhoCanSetItem(backpackInventoryDepth, itemConfig, out r));
        }

        private bool _TryGetItemCoord(int depth, Func<InventorySlot, bool> filter, out Vector3Int r)
        {
            // r stays default when nothing matches, so callers must check the return value. The
            // filter receives slot values that may be null.
            r = default;
            foreach (var kv in slots)
            {
                if (kv.Key.z == depth)
                {
                    var slot = kv.Value;
                    if (filter(slot))
                    {
                        r = kv.Key;
                        return true;
                    }
                }
            }


            return false;
        }

        public bool CheckAddItem(string itemId, out string cantAddReason)
        {
            return CheckAddItem(itemId, 1, out cantAddReason);
        }

        public bool CheckAddItem(string itemId, double count, out string cantAddReason, bool isForce = false)
        {
            // The same path as a real add but with checkOnly, which returns before any slot is
            // created or filled.
            return _AddItem(itemId, count, out _, out cantAddReason, checkOnly: true, isForce: isForce);
        }

        public bool CheckAddItem(Item item, double count = 1)
        {
            return CheckAddItem(item, count, out _);
        }

        public bool CheckAddItem(Item item, out string cantAddReason)
        {
            return CheckAddItem(item, 1, out cantAddReason);
        }

        public bool CheckAddItem(Item item, double count, out string cantAddReason)
        {
            return _AddItem(null, count, out _, out cantAddReason, checkOnly: true, item: item);
        }

        /// <summary>
        /// Checks a specific coordinate, so the result depends on that slot's CanSetItem and, if
        /// the slot is missing, on whether the layer rule allows a new one.
        /// </summary>
        public bool CheckAddItem(Item item, Vector3Int coord, out string cantAddReason)
        {
            return _AddItem(null, 1, out _, out cantAddReason, checkOnly: true, item: item, specifiedCoord: coord);
        }

        public bool CheckAddItem(string itemId, Vector3Int coord, out string cantAddReason)
        {
            return _AddItem(itemId, 1, out _, out cantAddReason, checkOnly: true, specifiedCoord: coord);
        }

        public bool RemoveItem(string itemId, double count = 1)
        {
            // Returns true if any amount was removed. For example, holding 2 and asking for 5
            // removes 2 and still returns true.
            return _RemoveItem(itemId, count);
        }

        public bool RemoveItem(Vector3Int coord, double count = 1)
        {
            // Removes from this coordinate whatever item it holds, clamped to the slot's count.
            return _RemoveItem(null, count, coord);
        }

        public void RemoveSlot(Vector3Int coord)
        {
            // Deletes the slot itself; _SetSlot first removes its contents, which fires the item
            // removal signals.
            _RemoveSlot(coord);
        }

        public void RemoveSlot(string itemId)
        {
            // Only the slot at the cached coordinate is removed, so other stacks of the same id
            // stay.
            if (TryGetItemCoord(itemId, out var coord))
            {
                RemoveSlot(coord);
            }
        }

        public void RemoveItemsMute(IEnumerable<(string, double)> items)
        {
            DoActionWithoutChangedEvent(() =>
            {
                items?.Foreach(x =>
                {
                    RemoveItem(x.Item1, x.Item2);
                });
            });
        }

        #endregion

        #region Item Swap Operation

        public Vector3Int? lastSwapItemCoord1 { get; private set; }
        public Vector3Int? lastSwapItemCoord2 { get; private set; }
        /// <summary>
        /// Read live from the stored coordinates, so these return whatever is there now, not the
        /// objects that were swapped.
        /// </summary>
        public Item lastSwapItem1 => lastSwapItemCoord1.HasValue ? GetSlot(lastSwapItemCoord1.Value)?.item : null;
        public Item lastSwapItem2 => lastSwapItemCoord2.HasValue ? GetSlot(lastSwapItemCoord2.Value)?.item : null;

        public bool SwapItem(Vector3Int coord1, Vector3Int coord2, out string reason)
        {
            var slot1 = GetSlot(coord1);
            var slot2 = GetSlot(coord2);

            var item1 = slot1?.item;
            var item2 = slot2?.item;

            reason = null;
            // Each slot must accept the other's item. A missing slot skips its check because
            // null?. compared with false is false.
            if (slot1?.CanSetItem(item2, out reason) == false)
            {
                return false;
            }

            if (slot2?.CanSetItem(item1, out reason) == false)
            {
                return false;
            }

            // Counts are read before either set, because the first ForceSetItem empties coord1 and
            // the second depends on item1 being free.
            var count1 = slot1?.itemCount ?? 0;
            var count2 = slot2?.itemCount ?? 0;
            // Setting item2 at coord1 removes item1 there (which clears item1's ownerSlot) and
            // takes item2 out of slot2 through its ownerSlot. The second call then just places
            // item1 at coord2, creating a slot if needed, since forced adds may add slots.
            ForceSetItem(coord1, item2, count2);
            ForceSetItem(coord2, item1, count1);
            lastSwapItemCoord1 = coord1;
            lastSwapItemCoord2 = coord2;
            onSwapItem?.Invoke(coord1, coord2);
            return true;
        }

        public readonly AgsAction<Vector3Int, Vector3Int> onSwapItem = new AgsAction<Vector3Int, Vector3Int>();

        #endregion

        /// <summary>
        /// OrderBy is ascending and stable, so player characters (-3) build trees before characters
        /// (-2), then everything else in enumeration order. The player test comes first so it gets
        /// the lower key.
        /// </summary>
        private static Func<KeyValuePair<Vector3Int, InventorySlot>, int> getItemOrder = (kv) =>
        {
            var slot = kv.Value;
            if (slot?.item?.IsType(ConfigIds.type_PlayerCharacter) == true) return -3;
            if (slot?.item?.IsType(ConfigIds.type_Character) == true) return -2;
            return 0;
        };

        public void Clear()
        {
            DoActionWithBatchedChangedEvent(_Clear);
        }

        private void _Clear()
        {
            // Copied to an array first because _RemoveSlot deletes from the dictionary being
            // enumerated.
            slots.ToArray().Foreach(kv => { _RemoveSlot(kv.Key); });
        }

        public readonly AgsAction onChanged = new AgsAction();
        public readonly AgsAction<Item, int> onRotatePorts = new AgsAction<Item, int>();

        public bool ShouldClickAddInventorySlotButton()
        {
            // True while any slot outside the auto-slot layer holds an InventorySlot-type item.
            return GetSlots().Any(x => x?.item?.IsType(ConfigIds.type_InventorySlot) == true &&
                                       x.coord.z != notOccupyInventoryDepth);
        }

        /// <summary>
        /// Not batched, so every AddSlot here fires its own change notification.
        /// </summary>
        public void ShowAddSlotsButtons(Item srcItem, System.Action onClick)
        {
            if (srcItem is null)
            {
                return;
            }

            // A snapshot, so button slots added in this loop are not scanned for neighbours; the
            // live ContainsKey check stops two main slots from placing a button on the same free
            // coordinate.
            var slotsKvs = slots.ToList();
            foreach (var kv in slotsKvs)
            {
                if (kv.Key.z == mainDepth)
                {
                    foreach (var dir in Item.allPortDirections)
                    {
                        var newCoord = kv.Key + dir;
                        if (!slots.ContainsKey(newCoord))
                        {
                            var newButton = Item.Create(srcItem.id);
                            newButton.allowUIName = true;
                            newButton.flags = newButton.flags.AddFlag(ItemFlags.DisallowRemove);
                            newButton.displayNameOverrider = () => LocalizationUtil.Localize("点我");
                            // The click runs as one batch: it removes every slot whose item is of
                            // InventorySlot type, then adds a real slot at this coordinate with a
                            // new copy of srcItem (with its affixes) as the slot's self item.
                            newButton.onClick = () =>
                            {
                                DoActionWithBatchedChangedEvent(() =>
                                {
                                    slots
                                        .Where(x =>
                                        {
                                            return x.Value?.item?.IsType(ConfigIds.type_InventorySlot) == true;
                                        })
                                        .ToArray()
                                        .Foreach(x => { RemoveSlot(x.Key); });

                                    var newItem = Item.Create(srcItem.id);
                                    newItem.SetAffixes(srcItem.affixes);
                                    AddSlot(newCoord, newItem);
                                });
                                onClick?.Invoke();
                            };
                            // The button is both the slot's self item (counted once by _SetSlot)
                            // and, by direct assignment, its content; that assignment skips
                            // __AddItem, so no count, cache, ownerSlot or onAddItem update happens
                            // for it.
                            var newSlot = AddSlot(newCoord, newButton);
                            newSlot.item = newButton;
                        }
                    }
                }
            }
        }

        public IList<InventorySlot> ExpandSlots()
        {
            List<InventorySlot> addedSlots = new List<InventorySlot>();
            DoActionWithBatchedChangedEvent(() =>
            {
                // A snapshot stops new slots from being expanded in the same call, while GetSlot
                // checks the live dictionary, so a free coordinate next to two main slots is added
                // once. The whole expansion fires one notification.
                var slotsKvs = slots.ToList();
                foreach (var kv in slotsKvs)
                {
                    if (kv.Key.z == mainDepth)
                    {
                        foreach (var dir in Item.allPortDirections)
                        {
                            var newCoord = kv.Key + dir;
                            if (GetSlot(newCoord) is null)
                            {
                                var addedSlot = AddSlot(newCoord);
                                addedSlots.Add(addedSlot);
                            }
                        }
                    }
                }
            });
            return addedSlots;
        }

        private IList<InventorySlot> ExpandBottomSlots(int depth, int height)
        {
            List<InventorySlot> addedSlots = new List<InventorySlot>();
            DoActionWithBatchedChangedEvent(() =>
            {
                // Builds the bounding box of the layer. With an empty layer, min stays at MaxValue
                // and max at MinValue, so the x loop does not run and the list is empty.
                var min = Vector2Int.one * int.MaxValue;
                var max = Vector2Int.one * int.MinValue;
                foreach (var kv in slots)
                {
                    if (kv.Key.z == depth)
                    {
                        min = Vector2Int.Min(min, kv.Key.ToVector2Int());
                        max = Vector2Int.Max(max, kv.Key.ToVector2Int());
                    }
                }

                for (var x = min.x; x <= max.x; x++)
                {
                    for (var y = 0; y < height; y++)
                    {
                        // Rows start just below the lowest y, so no slot can exist there. For
                        // example, a layer covering x 0..2 and y 0..1 with height 1 gains (0,-1),
                        // (1,-1) and (2,-1).
                        var newCoord = new Vector3Int(x, min.y - y - 1, depth);
                        addedSlots.Add(AddSlot(newCoord));
                    }
                }
            });
            return addedSlots;
        }

        public IList<InventorySlot> ExpandEquipmentSlots()
        {
            return ExpandBottomSlots(mainDepth, 1);
        }

        public IList<InventorySlot> ExpandBackpackSlots()
        {
            return ExpandBottomSlots(backpackInventoryDepth, 1);
        }

        public IEnumerable<Item> GetNearbyItems(Vector3Int coord)
        {
            // One entry per port direction, null where no slot or item is there, in direction
            // order.
            return Item.allPortDirections.Select(x => GetItem(coord + x));
        }

        public void NotifyChangedEvent()
        {
            // Refresh runs before onChanged, so onChanged listeners may still see stale
            // connections while a refresh is only queued.
            if (muteChangedEventDepth <= 0)
            {
                Refresh();
                onChanged?.Invoke();
            }
        }

        public void DoActionWithBatchedChangedEvent(System.Action action)
        {
            // Nested batches only raise the depth further, so an inner batch's notification is
            // muted and only the outermost notifies.
            DoActionWithoutChangedEvent(action);
            NotifyChangedEvent();
        }

        public void DoActionWithoutChangedEvent(System.Action action)
        {
            // Changes made inside the action never notify on their own; no notification follows at
            // the end.
            muteChangedEventDepth++;
            action?.Invoke();
            muteChangedEventDepth--;
        }

        public void ApplyData(InventoryData data)
        {
            if (data?.slots is not null)
            {
                DoActionWithBatchedChangedEvent(() =>
                {
                    // _Clear is used because the batch already exists. Each data slot goes through
                    // _SetSlot, which re-adds its stored item with a forced add and rebuilds the
                    // caches.
                    _Clear();
                    data.slots.Foreach(x =>
                    {
                        var newSlot = InventorySlot.CreateFromData(x);
                        _SetSlot(x.coord.ToVector3Int(), newSlot);
                    });
                });
            }
            else
            {
                // Null data or null slot data empties the inventory, which still notifies.
                Clear();
            }

            // The dictionaries are copied so later edits to the data do not reach the inventory;
            // missing ones become empty.
            itemBuyCountDict = data?.itemBuyCountDict?.ToDictionary(x => x.Key, x => x.Value) ??
                               new Dictionary<string, double>();
            itemSellCountDict = data?.itemSellCountDict?.ToDictionary(x => x.Key, x => x.Value) ??
                                new Dictionary<string, double>();
        }

        public InventoryData GetData()
        {
            return new InventoryData
            {
                slots = slots?.Select(x =>
                {
                    // Null slots and slots whose item isTemp are left out entirely, so a temporary
                    // item also drops the slot holding it from the saved data.
                    if (x.Value == null)
                    {
                        return null;
                    }

                    if (x.Value?.item?.isTemp == true)
                    {
                        return null;
                    }

                    var slotData = x.Value.GetData();
                    // The coordinate is written from the dictionary key, so the saved coordinate
                    // matches where the slot is actually stored.
                    slotData.coord = x.Key;
                    return slotData;
                }).Where(x => x != null).ToList(),
                itemBuyCountDict = itemBuyCountDict?.ToDictionary(x => x.Key, x => x.Value),
                itemSellCountDict = itemSellCountDict?.ToDictionary(x => x.Key, x => x.Value)
            };
        }

        /// <summary>
        /// When false, Refresh only fires onRefresh and RefreshConnections does nothing.
        /// </summary>
        public bool allowRefreshConnections { get; set; }

        #region Private Functions

        private void _SetItem(Vector3Int coord, Item item, double count, bool isForce = false)
        {
            var oldSlot = GetSlot(coord);
            // The target is emptied first so the add below starts from a zero count instead of
            // adding onto the old stack.
            _RemoveItem(null, oldSlot?.itemCount ?? 0, coord);
            if (item != null)
            {
                if (item.ownerSlot != null)
                {
                    // An item already placed is taken out of its owner first, whole stack, so one
                    // Item object is never held by two slots; the owner can be this inventory.
                    item?.ownerInventory?._RemoveItem(null, item.ownerSlot.itemCount, item.ownerSlot.coord);
                }

                // isForce passes through: a forced set skips the max-count check and may create
                // the slot; a normal set can be refused by the slot's CanSetItem.
                _AddItem(null, count, out _, out _, item: item, specifiedCoord: coord, isForce: isForce);
            }
            else
            {
                // 留一个空位
                if (oldSlot is null)
                {
                    // Setting null at a coordinate with no slot still leaves an empty slot there.
                    AddSlot(coord);
                }
            }
        }

        /// <summary>
        /// Two limits. maxCount above 0 caps the item's own id: with max 3 and 2 held, adding 2
        /// gives 4 &gt; 3 and is refused. With the same-type flag, maxCount at or above 0 caps the
        /// count under inheritId, so 0 there refuses any add. A null config gives a null maxCount,
        /// so both patterns fail and &amp;&amp; skips the property read.
        /// </summary>
        public bool WillExceedMaxItemCount(ConfigAccessor itemConfig, double count, out string cantAddReason)
        {
            cantAddReason = null;
            var maxCount = itemConfig?.maxItemCountInInventory;
            if (maxCount is > 0)
            {
                if (GetItemCount(itemConfig?.id) + count > maxCount)
                {
                    cantAddReason = LocalizationUtil.Localize("最多只能拥有{0}个{1}")
                        .TryFormat(itemConfig?.maxItemCountInInventory, itemConfig?.iconRichTextAndDisplayName)
                        .AddRichTagColor(ThemeColors.red);
                    return true;
                }
            }

            if (maxCount is >= 0 && (itemConfig.maxItemCountInInventoryIncludeSameType))
            {
                if (GetItemCount(itemConfig.inheritId) + count > maxCount)
                {
                    cantAddReason = LocalizationUtil.Localize("最多只能拥有{0}个{1}")
                        .TryFormat(maxCount, Util.GetConfig(itemConfig.inheritId, true)?.iconRichTextAndDisplayName)
                        .AddRichTagColor(ThemeColors.red);
                    return true;
                }
            }

            return false;
        }

        private bool _AddItem(string itemId, double count, out Vector3Int coord, out string cantAddReason,
            bool checkOnly = false, Item item = null, Vector3Int? specifiedCoord = null, bool isForce = false)
        {
            return _AddOrRemoveItem(itemId, count, out coord, out cantAddReason, checkOnly, item, specifiedCoord,
                isForce);
        }

        private bool _RemoveItem(string itemId, double count, Vector3Int? specifiedCoord = null)
        {
            // Removal is sent as a negative count, so one dispatcher handles both directions.
            return _AddOrRemoveItem(itemId, -count, out _, out _, specifiedCoord: specifiedCoord);
        }

        private bool _AddOrRemoveItem(string itemId, double count, out Vector3Int coord, out string cantAddReason,
            bool checkOnly = false, Item item = null, Vector3Int? specifiedCoord = null, bool isForce = false)
        {
            coord = default;
            cantAddReason = null;
            // A zero count does nothing and returns false; the sign picks add or remove.
            if (count == 0)
            {
                return false;
            }

            if (count > 0)
            {
                return __AddItem(itemId, count, out coord, out cantAddReason, checkOnly, item, specifiedCoord,
                    isForce);
            }
            else
            {
                return __RemoveItem(itemId, -count, specifiedCoord);
            }
        }

        private bool __AddItem(string itemId, double count, out Vector3Int coord, out string cantAddReason,
            bool checkOnly = false, Item item = null, Vector3Int? specifiedCoord = null, bool isForce = false)
        {
            coord = default;
            cantAddReason = null;

            if (itemId == null)
            {
                // Calls that pass only an Item take the id from it.
                itemId = item?.id;
            }

            // Only forced adds may create slots, apart from the auto-slot layer below.
            var allowAddSlot = isForce;
            if (count <= 0)
            {
                return false;
            }

            // The config can be null for an unknown or null id; later steps use null-conditional
            // reads for that.
            var itemConfig = Util.GetConfig(itemId, false);

            if (injectAddItem != null && injectAddItem.Invoke(itemConfig, count, checkOnly, out var added))
            {
                return added;
            }

            var depth = GetSlotDepthForItem(itemConfig);
            // Items that take no inventory space always get a slot when none is found.
            if (IsAutoAddSlotDepth(depth))
            {
                allowAddSlot = true;
            }

            if (!isForce && WillExceedMaxItemCount(itemConfig, count, out cantAddReason))
            {
                return false;
            }

            var needAddSlot = false;
            if (specifiedCoord is null)
            {
                // 使用现有的非空格子
                var allowStack = itemConfig?.maxItemCountInSlot > 1 ||
                                 (itemConfig?.isInfiniteMaxItemCountInSlot ?? false);
                if (!allowStack && count > 1)
                {
                    cantAddReason = LocalizationUtil.Localize("不能获得物品{0}x{1}")
                        .TryFormat(itemConfig?.iconRichTextAndDisplayName, count).AddRichTagColor(ThemeColors.red);
                    return false;
                }

                // needAddSlot here means a target coordinate was found. A stackable item goes onto
                // the cached stack of its id before any empty slot is tried.
                if (allowStack && TryGetItemCoord(itemId, out coord))
                {
                    needAddSlot = true;
                }

                // 如果没有，使用空的格子
                if (!needAddSlot && TryGetEmptySlotCoordWhoCanSetItem(depth, itemConfig, out coord))
                {
                    needAddSlot = true;
                }

                // 如果还是没有，那么只能按需新增
                if (checkOnly)
                {
                    var result = allowAddSlot || needAddSlot;
                    if (!result)
                    {
                        cantAddReason = LocalizationUtil.Localize("没有空位").AddRichTagColor(ThemeColors.red);
                    }

                    return result;
                }

                if (!needAddSlot && allowAddSlot)
                {
                    // A new slot is placed in the item's layer at GetCoordForNewSlot's position.
                    coord = _AddSlot(depth).coord;
                    needAddSlot = true;
                }
            }
            else
            {
                // 指定了格子
                coord = specifiedCoord.Value;
                // With a specified coordinate there is no stacking or no-stack test. The count is
                // added to the slot's existing count while its item reference is replaced, which
                // is why _SetItem empties the slot first.
                var slot = GetSlot(coord);
                if (slot != null && !isForce && !slot.CanSetItem(itemConfig, out cantAddReason))
                {
                    return false;
                }

                // A missing slot is a target only if slots may be added for this call.
                needAddSlot = slot != null;
                if (checkOnly)
                {
                    var result = allowAddSlot || needAddSlot;
                    if (!result)
                    {
                        cantAddReason = LocalizationUtil.Localize("没有空位").AddRichTagColor(ThemeColors.red);
                    }

                    return result;
                }

                if (!needAddSlot && allowAddSlot)
                {
                    AddSlot(coord);
                    needAddSlot = true;
                }
            }

            // No target and no permission to add one: nothing changes.
            if (!needAddSlot)
            {
                return false;
            }

            if (item == null)
            {
                // Adds by id create a fresh Item, so stacking onto an existing slot replaces the
                // stored object with the new one.
                item = Item.Create(itemId);
            }

            var slotObj = GetSlot(coord);
            if (slotObj == null)
            {
                slotObj = AddSlot(coord);
            }

            // Compares object identity, so onSetOwnerSlot fires only when a different Item object
            // enters the slot, which includes every add by id onto an existing stack.
            var differItem = slotObj.item != item;
            slotObj.item = item;
            slotObj.itemCount += count;
            if (item != null)
            {
                item.ownerSlot = slotObj;
            }

            // The cache is updated before onAddItem so listeners already read the new counts.
            DeltaItemCache(item, count, coord);
            onAddItem?.Invoke(item, count);
            if (differItem && item != null)
            {
                item.onSetOwnerSlot?.Invoke();
            }

            NotifyChangedEvent();

            return true;
        }

        private bool __RemoveItem(string itemId, double count, Vector3Int? specifiedCoord = null)
        {
            // Removes at most the slot's count: a slot of 3 asked for 5 loses 3. The count and
            // cache drop before onWillRemoveItem, and an emptied slot drops its item and clears
            // ownerSlot before the change notification and onRemoveItem.
            bool _DoRemoveItem(InventorySlot slot, double l)
            {
                if (l == 0)
                {
                    return false;
                }

                l = Math.Min(l, slot.itemCount);
                slot.itemCount -= l;
                var item = slot.item;
                DeltaItemCache(item, -l, slot.coord);
                onWillRemoveItem.Invoke(item, l);
                if (slot.itemCount <= 0)
                {
                    item?.onWillRemoveFromOwnerSlot?.Invoke();
                    slot.item.ownerSlot = null;
                    slot.item = null;
                    slot.itemCount = 0;
                }

                NotifyChangedEvent();
                onRemoveItem.Invoke(item, l);
                return true;
            }

            if (count <= 0)
            {
                return false;
            }

            var itemConfig = Util.GetConfig(itemId, false);
            // An injected handler that returns true decides the result, and no slot is touched.
            if (injectRemoveItem != null && injectRemoveItem.Invoke(itemConfig, count, out var removed))
            {
                return removed;
            }

            var hasDone = false;

            if (specifiedCoord is not null)
            {
                // 移除指定格子（一般情况下是不允许的）
                var coord = specifiedCoord.Value;
                var slotObj = GetSlot(coord);
                if (slotObj is null)
                {
                    return false;
                }
                else
                {
                    // Callers check for an item here and in the loop because _DoRemoveItem reads
                    // slot.item without a null check.
                    if (slotObj.item is null)
                    {
                        return false;
                    }

                    hasDone = _DoRemoveItem(slotObj, count);
                }
            }
            else
            {
                // 移除任意格子
                double remainCount = 0;
                // remainCount holds the amount already taken. For example, asking for 5 across
                // stacks of 2 and 4 takes 2 (total 2), then min(3,4)=3 (total 5), and stops.
                // Matching is by exact itemId.
                foreach (var kv in slots)
                {
                    var slotObj = kv.Value;

                    if (slotObj?.item is null)
                    {
                        continue;
                    }

                    if (slotObj.itemId != itemId)
                    {
                        continue;
                    }

                    var c = Math.Min(count - remainCount, slotObj.itemCount);
                    remainCount += c;
                    if (_DoRemoveItem(slotObj, c))
                    {
                        hasDone = true;
                    }

                    if (remainCount >= count)
                    {
                        break;
                    }
                }
            }

            return hasDone;
        }

        private void DeltaItemCache(Item item, double deltaCount, Vector3Int? coord = null)
        {
            // Items without a config and zero deltas leave both caches unchanged.
            var itemConfig = item?.config;
            if (itemConfig == null)
            {
                return;
            }

            if (deltaCount == 0)
            {
                return;
            }

            // Counts go through the Util helper, which may update keys beyond the item's own id;
            // only the id's coordinate is kept here.
            Util.AddCountWithInheritChainAndTagsAndResonance(itemCountCache, item, deltaCount);
            if (itemCountCache.TryGetValue(itemConfig.id) > 0 && coord != null)
            {
                // While the id still has a count, the coordinate points at this slot if it was
                // added to or still holds some. Otherwise another slot with that id and a positive
                // count takes over. For example, with stacks at A(2) and B(1), removing 1 from B
                // points the cache at A. When no such slot exists, or the count reaches 0, the
                // entry is dropped.
                if (deltaCount > 0 || GetSlot(coord.Value)?.itemCount > 0)
                {
                    itemCoordCache[itemConfig.id] = coord.Value;
                }
                else
                {
                    var other = slots.FirstOrDefault(x =>
                        x.Key != coord.Value && x.Value?.itemId == itemConfig.id && x.Value.itemCount > 0);
                    if (other.Value != null)
                    {
                        itemCoordCache[itemConfig.id] = other.Key;
                    }
                    else
                    {
                        itemCoordCache.Remove(itemConfig.id);
                    }
                }
            }
            else
            {
                itemCoordCache.Remove(itemConfig.id);
            }
        }

        #endregion

        #region AddAndRemove slots

        /// <summary>
        /// Passes depth 0, so a null coordinate puts the new slot in the main layer. An existing
        /// slot at the coordinate is replaced, and its contents are removed first.
        /// </summary>
        public InventorySlot AddSlot(Vector3Int? specifiedCoord, Item slotSelfItem = null)
        {
            return _AddSlot(0, specifiedCoord, slotSelfItem);
        }

        private InventorySlot _AddSlot(int depth, Vector3Int? specifiedCoord = null, Item slotSelfItem = null)
        {
            var coord = specifiedCoord ?? GetCoordForNewSlot(depth);
            var slot = InventorySlot.Create();
            // Slots without a given self item get a default self item, which _SetSlot counts in
            // the item cache.
            slot.selfItem = slotSelfItem ?? Item.Create(ConfigIds.item_defaultSlot);
            _SetSlot(coord, slot);
            return slot;
        }

        private void _RemoveSlot(Vector3Int coord)
        {
            _SetSlot(coord, null);
        }

        private void _SetSlot(Vector3Int coord, InventorySlot slot)
        {
            // The old slot's contents are removed before the slot is replaced or deleted, so
            // removal signals fire and caches drop; its self item is then uncounted. oldSlot may
            // be null, and the null config returns early in DeltaItemCache.
            var oldSlot = GetSlot(coord);
            if (oldSlot?.item != null && oldSlot.itemCount > 0)
            {
                _RemoveItem(null, oldSlot.itemCount, coord);
            }

            DeltaItemCache(oldSlot?.selfItem, -1, coord);

            if (slot is null)
            {
                // Fires with null when no slot was at the coordinate.
                onWillRemoveSlot?.Invoke(oldSlot);
                slots.Remove(coord);
                onRemoveSlot?.Invoke(coord);
            }
            else
            {
                slot.ownerInventory = this;
                slot.coord = coord;
                slots[coord] = slot;
                onAddSlot?.Invoke(slot);

                DeltaItemCache(slot?.selfItem, 1, coord);

                // A slot that arrives already holding items (for example from saved data) is
                // emptied and refilled by a forced add at its coordinate, so ownerSlot, caches and
                // onAddItem match items added normally.
                var items = slot.item;
                var itemCount = slot.itemCount;
                if (items != null && itemCount > 0)
                {
                    slot.item = null;
                    slot.itemCount = 0;
                    _AddItem(items?.id, itemCount, out _, out _, item: items, specifiedCoord: coord, isForce: true);
                }
            }

            NotifyChangedEvent();
        }

        #endregion

        #region Rotate Ports

        public void RotatePorts(Item item, int delta)
        {
            // The item is placed again at its own coordinate, so the slot goes through removal and
            // addition and a change notification follows.
            item.RotatePorts(delta);
            SetItem(item.coord, item);
            onRotatePorts?.Invoke(item, delta);
        }

        #endregion

        #region 刷新

        /// <summary>
        /// Collects inventories that asked for a refresh and rebuilds their connections later in
        /// LateUpdate, so many changes in one frame lead to one rebuild.
        /// </summary>
        private class RefreshConnectionManager : Singleton<RefreshConnectionManager>
        {
            List<Inventory> requestedInventories = new List<Inventory>();

            public void Request(Inventory inv)
            {
                // isRefreshing stops an inventory from being queued twice before it is processed.
                if (inv.isRefreshing)
                {
                    return;
                }

                Util.assetManager.Seal.Preload();
                Util.assetManager.Sprite.Preload();

                inv.isRefreshing = true;
                requestedInventories.Add(inv);
            }

            private void LateUpdate()
            {
                // Walks backwards so RemoveAt does not shift the entries not yet visited.
                for (var i = requestedInventories.Count - 1; i >= 0; i--)
                {
                    var inv = requestedInventories[i];
                    requestedInventories.RemoveAt(i);
                    if (inv != null)
                    {
                        try
                        {
                            // A failing rebuild is logged, and onRefresh still fires and
                            // isRefreshing is reset, so the inventory can be queued again.
                            inv.RefreshConnections();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }

                        inv.onRefresh?.Invoke();
                        inv.isRefreshing = false;
                    }
                }
            }
        }

        public readonly AgsAction onRefresh = new AgsAction();
        public bool isRefreshing { get; private set; }

        public void Refresh()
        {
            if (!allowRefreshConnections)
            {
                onRefresh?.Invoke();
                return;
            }

            Singleton<RefreshConnectionManager>.Instance.Request(this);
        }

        /// <summary>
        /// Runs at once and does not touch the queue or isRefreshing.
        /// </summary>
        public void RefreshNow()
        {
            RefreshConnections();
            onRefresh?.Invoke();
        }

        /// <summary>
        /// An item is needed. Outside the main layer, only Buff, SystemItem and Seal items take
        /// part in connections.
        /// </summary>
        private bool CanBuildConnection(InventorySlot slot)
        {
            var item = slot?.item;
            if (item == null)
            {
                return false;
            }

            if (slot.coord.z != mainDepth)
            {
                if (!(item.IsType(ConfigIds.type_Buff)
                      || item.IsType(ConfigIds.type_SystemItem)
                      || item.IsType(ConfigIds.type_Seal)))
                {
                    return false;
                }
            }

            return true;
        }

        private void RefreshConnections()
        {
            if (!allowRefreshConnections)
            {
                return;
            }

            // Old connections are cleared for eligible slots and for every backpack slot, so items
            // moved to the backpack lose links built when they were elsewhere.
            foreach (var kv in slots)
            {
                var slot = kv.Value;
                if (!CanBuildConnection(slot))
                {
                    if (kv.Key.z != backpackInventoryDepth)
                    {
                        continue;
                    }
                }

                slot.item?.ClearConnections();
            }

            // Each player character in any slot gets every PassiveSkill or Artifact item in the
            // inventory as a child, whatever its layer.
            foreach (var kv in slots)
            {
                var slot = kv.Value;
                if (slot?.item?.IsType(ConfigIds.type_PlayerCharacter) == true)
                {
                    foreach (var kv2 in slots)
                    {
                        var item = kv2.Value?.item;
                        if (item != null)
                        {
                            if (item.IsType(ConfigIds.type_PassiveSkill) ||
                                item.IsType(ConfigIds.type_Artifact)
                            )
                            {
                                slot.item.AddChild(item);
                            }
                        }
                    }
                }
            }

            // Root trees are built in getItemOrder order, so player characters claim items before
            // other roots.
            foreach (var kv in slots.OrderBy(getItemOrder))
            {
                var slot = kv.Value;
                if (!CanBuildConnection(slot))
                {
                    continue;
                }

                if (slot?.item?.isConnectionRoot == true)
                {
                    slot?.item?.BuildConnectionTree();
                }
            }

            // Items not yet under another root start their own tree, after all root trees exist.
            foreach (var kv in slots)
            {
                var slot = kv.Value;
                if (!CanBuildConnection(slot))
                {
                    continue;
                }

                if (slot?.item?.isConnectionRoot != true)
                {
                    if (slot.item.connectionRoot == null || slot.item.connectionRoot == slot.item)
                    {
                        slot.item.BuildConnectionTree();
                    }
                }
            }

            foreach (var kv in slots)
            {
                var slot = kv.Value;
                if (!CanBuildConnection(slot))
                {
                    continue;
                }

                slot?.item?.BuildConnections();
            }

            // Each seal is checked first, and the map is written only if the whole check passes,
            // so a failing seal never partly changes items.
            foreach (var kv in slots)
            {
                var item = kv.Value?.item;
                if (item?.IsType(ConfigIds.type_Seal) == true)
                {
                    if (CheckOrEnchantSeal(item, true))
                    {
                        CheckOrEnchantSeal(item, false);
                        ownerCharacter?.onSealActive?.Invoke(item);
                    }
                }
            }

            // Each stage runs over all items before the next starts, so a later stage sees every
            // result of the one before. These passes have no eligibility filter.
            foreach (var kv in slots)
            {
                kv.Value.item?.BuildConnectionResonance();
            }

            foreach (var kv in slots)
            {
                kv.Value.item?.BuildConnectionResonanceEnchant();
            }

            foreach (var kv in slots)
            {
                kv.Value.item?.BuildConnectionEnchant();
            }

            foreach (var kv in slots)
            {
                kv.Value.item?.BuildConnectionFinal();
            }

            // Equipment info is cached again only on roots, after every connection stage is done.
            foreach (var kv in slots)
            {
                var slot = kv.Value;
                if (slot?.item?.isConnectionRoot == true)
                {
                    slot.item.ReCacheEquipInfo();
                }
            }
        }

        /// <summary>
        /// Each map key is an offset from the seal's coordinate taken onto the main layer. For
        /// example, a seal at (2,3,1) with key (1,0) checks (3,3,0), and direction (0,1) then needs
        /// an item at (3,4,0) that is that item's parent or child. Any missing item or link returns
        /// false.
        /// </summary>
        private bool CheckOrEnchantSeal(Item seal, bool isCheck)
        {
            var itemCoordToConnectionsDict = seal?.config?.sealMap?.itemCoordToConnectionsDict;
            if (itemCoordToConnectionsDict is null || itemCoordToConnectionsDict.Count == 0)
            {
                return false;
            }

            // Seals off the seal layer never match.
            if (seal.coord.z != sealDepth)
            {
                return false;
            }

            foreach (var kv in itemCoordToConnectionsDict)
            {
                var thisCoord = seal.coord.SetZ(mainDepth) + kv.Key.ToVector3Int();
                var dirs = kv.Value;
                var thisMatch = GetItem(thisCoord);
                if (thisMatch is null)
                {
                    return false;
                }

                foreach (var dir in dirs.EmptyIfNull())
                {
                    var match = thisCoord + dir.ToVector3Int();
                    var matchTarget = GetItem(match);
                    if (matchTarget is null)
                    {
                        return false;
                    }

                    if (matchTarget.parent != thisMatch && thisMatch.parent != matchTarget)
                    {
                        return false;
                    }
                }

                if (!isCheck)
                {
                    thisMatch.seal = seal;
                    // Only the opened ports listed in this map entry's directions become active.
                    thisMatch.activeSealPorts = thisMatch
                        .GetOpenedPorts()
                        .Where(x => dirs.Contains(x.ToVector2Int())).ToHashSet();
                    seal.itemsOnSeal.Add(thisMatch);
                    // Set once per map entry, so the last entry's root is the one that stays.
                    seal.connectionRoot = thisMatch.root;
                }
            }

            return true;
        }

        #endregion
    }
}
