/*
 * Holds one item with a fractional count, plus an optional selfItem whose ownerSlot is kept
 * pointing back at this slot. CanSetItem judges placement by the item config's types and the slot
 * depth (coord.z): seals go only to the seal or backpack depth, the seal depth refuses non-seals,
 * and characters are refused at backpack depth. GetData and CreateFromData convert to and from
 * InventorySlotData.
 */
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace GameCore
{
	public class InventorySlot
	{
		/// <summary>
		/// 库存项
		/// </summary>
		public Item item;

		/// <summary>
		/// 库存项数量
		/// </summary>
		public double itemCount;


		public InventorySlot()
		{
		}

		public InventorySlot(Item item)
		{
			this.item = item;
			// Count is 1 for an item and 0 when empty; item.ownerSlot is not set here, unlike in
			// Create.
			itemCount = item == null ? 0 : 1;
		}

		public string itemId => item?.id;

		public Vector3Int coord { get; set; }

		public Inventory ownerInventory { get; set; }

		public bool isEmpty => item == null;
		public bool hasItem => item != null;

		/// <summary>
		/// 格子在UI中对应的InventorySlot
		/// </summary>
		public UIInventorySlot ui { get; internal set; }

		/// <summary>
		/// 物品自己身上的item
		/// </summary>
		private Item _selfItem;
		public Item selfItem
		{
			get => _selfItem;
			set => SetSelfItem(value);
		}
		/// <summary>
		/// Clears the old selfItem's back-reference first, so a replaced item stops pointing at
		/// this slot.
		/// </summary>
		private void SetSelfItem(Item value)
		{
			if (_selfItem != null)
			{
				_selfItem.ownerSlot = null;
			}
			_selfItem = value;
			if (value != null)
			{
				value.ownerSlot = this;
			}
		}



		public ConfigAccessor selfItemConfig => selfItem?.config;
		public GroupedStringList slotLimitedItemTypeIds => selfItemConfig?.slotLimitedItemTypeIds;

		public bool CanSetItem(Item item, out string reason)
		{
			return CanSetItem(item?.config, out reason);
		}

		public bool CanSetItem(ConfigAccessor itemConfig, out string reason)
		{
			// This default reason comes with every false result except the seal-depth ones below.
			reason = "无法摆放到这里".Localize();
			// When selfItem lists allowed type ids, the item must match at least one key; a null
			// config skips the check.
			if (itemConfig != null && this.slotLimitedItemTypeIds != null && !this.slotLimitedItemTypeIds.Any(x => itemConfig.IsType(x.key)))
			{
				return false;
			}

			if (itemConfig?.IsType(ConfigIds.type_Seal) == true)
			{
				if (this.coord.z != Inventory.sealDepth && this.coord.z != Inventory.backpackInventoryDepth)
				{
					reason = "咒印无法摆放到这里".Localize();
					if (this.coord.z == Inventory.mainDepth)
					{
						reason += ", " + "请开启咒印选择模式".Localize();
					}
					return false;
				}
			}
			if (this.coord.z == Inventory.sealDepth)
			{
				// A null config passes, so emptying a seal-depth slot is allowed.
				if (itemConfig != null)
				{
					if (!itemConfig.IsType(ConfigIds.type_Seal))
					{
						return false;
					}
				}
			}
			if (itemConfig?.IsType(ConfigIds.type_Character) == true)
			{
				if (this.coord.z == Inventory.backpackInventoryDepth)
				{
					return false;
				}
			}
			return true;
		}


		public InventorySlotData GetData()
		{
			return new InventorySlotData
			{
				coord = coord,
				item = item?.GetData(),
				itemCount = itemCount,
				selfItem = selfItem?.GetData(),
			};
		}
		public static InventorySlot CreateFromData(InventorySlotData data)
		{
			if (data == null) return null;
			var result = Create(Item.CreateFromData(data.item));
			// The saved count replaces the default count that Create set.
			result.itemCount = data.itemCount;
			result.selfItem = Item.CreateFromData(data.selfItem);
			return result;
		}

		public static InventorySlot Create(string itemId, double? itemCount = null)
		{
			return Create(Item.Create(itemId), itemCount);
		}

		public static InventorySlot Create(Item item = null, double? itemCount = null)
		{
			var slot = new InventorySlot()
			{
				item = item,
				itemCount = itemCount ?? (item == null ? 0 : 1)
			};
			if (item != null)
			{
				item.ownerSlot = slot;
			}
			return slot;
		}

		public override string ToString()
		{
			if (item == null) return "<EMPTY>";
			return $"{item}x{itemCount}";
		}
	}

}
