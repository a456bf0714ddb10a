using System.Collections.Generic;
using System.Linq;

namespace GameCore
{
    partial class PlayerCharacter
    {
        static readonly string[] talentTreeTypeIds = { ConfigIds.type_Skill, ConfigIds.type_DifficultyItem, ConfigIds.type_Weapon, ConfigIds.type_Armor };

        /// <summary>
        /// 各个天赋树中的天赋道具（按id去重）
        /// </summary>
        public IEnumerable<Item> GetDistinctTalentTreeInventory()
        {
            return talentTreeTypeIds
                .SelectMany(x => GetTalentInventory(x)?.GetSlots() ?? Enumerable.Empty<InventorySlot>())
                .Select(x => x.item)
                .Where(x => x != null)
                .DistinctBy(x => x.id);
        }

        /// <summary>
        /// 商店补货（出现）时
        /// </summary>
        public AgsAction<UIShop, bool> onShopAppeared => onRestockShop;

        /// <summary>
        /// 确保库存和天赋已经创建
        /// </summary>
        public void NotifyEnsureCreated()
        {
            inventoryOrCreate.ToString();
            talent?.ToString();
        }
    }
}
