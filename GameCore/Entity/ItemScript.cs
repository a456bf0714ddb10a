/*
 * An item script holds three optional delegates, for use, buff adding and initialization. Each
 * public method passes its argument to the matching delegate and does nothing when that delegate
 * is unassigned.
 */
using System;
using UnityEngine;

namespace GameCore {
    // ItemScript.cs，这个表示物体的脚本，通过脚本来实现物体的使用、给予buff、初始化的行为

    public class ItemScript : ConfigScript {

        public Action<ItemUseContext> onUse;
        public Action<ItemAddBuffContext> onAddBuff;
        public Action<Item> onInit;

        public void Use(ItemUseContext ctx) {
            onUse?.Invoke(ctx);
        }

        public void AddBuff(ItemAddBuffContext ctx) {
            onAddBuff?.Invoke(ctx);
        }

        public void Init(Item item) {
            onInit?.Invoke(item);
        }

        public ItemScript(string id) : base(id) {
        }
    }
}
