using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Inventory
    {
        /// <summary>
        /// 只用来查看的库存（视图），不接受玩家的操作
        /// </summary>
        public bool noInput { get; private set; }

        public Vector3Int ForceAddItem(Item item)
        {
            return ForceAddItem(item, 1);
        }

        public IEnumerable<Item> EnumerateAllContents()
        {
            return GetSlots().Select(x => x.item).Where(x => x != null);
        }

        // the items whose id passes: the pool a random one is drawn from
        public List<Item> GetPoolItems(Func<string, bool> filter)
        {
            return EnumerateAllContents().Where(x => filter(x.id)).ToList();
        }

        public IEnumerable<InventorySlot> GetEmptySlots()
        {
            return GetSlots().Where(x => x.isEmpty);
        }

        /// <summary>
        /// 主栏（装备栏）的格子组成的视图
        /// </summary>
        public Inventory GetMainLayer()
        {
            return CreateView(GetSlots().Where(x => x.coord.z == mainDepth).Select(x => (x.coord, x)));
        }

        /// <summary>
        /// 道具满足条件的格子组成的视图
        /// </summary>
        public Inventory All(Func<Item, bool> filter)
        {
            return CreateView(GetSlots().Where(x => x.item != null && filter(x.item)).Select(x => (x.coord, x)));
        }

        /// <summary>
        /// 把元素转换成格子，依次排成一行的视图
        /// </summary>
        public static Inventory CreateFromItemConvert<T>(IEnumerable<T> elems, Func<T, InventorySlot> convert)
        {
            return CreateView(elems.EmptyIfNull().Select(convert).Where(x => x != null)
                .Select((x, i) => (new Vector3Int(i, 0, 0), x)));
        }

        /// <summary>
        /// 视图的格子引用原来的道具，道具仍属于原来的格子
        /// </summary>
        static Inventory CreateView(IEnumerable<(Vector3Int coord, InventorySlot slot)> source)
        {
            var view = new Inventory { noInput = true };
            foreach (var (coord, slot) in source)
            {
                view.slots[coord] = new InventorySlot
                {
                    item = slot.item,
                    itemCount = slot.itemCount,
                    coord = coord,
                    ownerInventory = view,
                };
                view.DeltaItemCache(slot.item, slot.itemCount, coord);
            }
            return view;
        }
    }
}
