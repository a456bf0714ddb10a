using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// 库存中的一个道具：由配置创建，带有星级、接口、词缀和连接关系
    /// </summary>
    public partial class Item
    {
        public string id { get; private set; }

        public ConfigAccessor config { get; private set; }

        public bool isValid => config != null;

        public ItemFlags flags { get; set; }

        List<Item> _affixes;

        public IReadOnlyList<Item> affixes => _affixes;

        #region Create

        public static Item Create(string id)
        {
            if (id == null) return null;
            var item = new Item { id = id, config = Util.GetConfig(id, false) };
            item.ResetPortsFromConfig();
            item.InitScripts();
            return item;
        }

        public static Item CreateWithAffix(string id, string affixId, int seed = 0)
        {
            var item = Create(id);
            if (item == null) return null;
            if (affixId != null)
            {
                item.SetAffixes(new[] { Create(affixId) });
            }
            item.RotatePorts(new System.Random(seed).Next(item.portRing.Length));
            return item;
        }

        // the item of the id, or drawn from the pool of that id, by the world's seeded random
        public static Item Generate(GameWorld world, string idOrPoolId)
        {
            return world.randomizer.GenerateItemWithFieldsAndLevel(idOrPoolId);
        }

        public static Item CreateFromData(ItemData data)
        {
            if (data == null) return null;
            var item = Create(data.id);
            if (item == null) return null;
            item.star = data.star;
            item.efficiency = data.efficiency;
            item.connectionDirectionOffset = data.connectionDirectionOffset;
            if (data.ports != null)
            {
                item.ports = data.ports.Select(x => x?.Clone()).Where(x => x != null).ToList();
            }
            if (data.affixIds != null)
            {
                item.SetAffixes(data.affixIds.Select(Create));
            }
            return item;
        }

        public ItemData GetData()
        {
            return new ItemData
            {
                id = id,
                star = star,
                efficiency = efficiency,
                connectionDirectionOffset = connectionDirectionOffset,
                ports = ports?.Select(x => x.Clone()).ToList(),
                affixIds = _affixes?.Select(x => x.id).ToList(),
            };
        }

        public Item Clone()
        {
            var item = CreateFromData(GetData());
            item.flags = flags;
            return item;
        }

        /// <summary>
        /// 道具脚本和道具字段的脚本（以道具为对象的）在创建时初始化
        /// </summary>
        void InitScripts()
        {
            Singleton<ScriptManager>.Instance?.itemScripts?.TryGetValue(id)?.Init(this);
            if (config == null) return;
            foreach (var kv in config.fieldDict)
            {
                Util.GetConfig(kv.Key, false)?.fieldScript?.TryInit(this, kv.Value);
            }
        }

        #endregion

        #region Affix

        public void SetAffixes(IEnumerable<Item> affixes)
        {
            _affixes = affixes?.Where(x => x != null).ToList();
        }

        #endregion

        #region Config

        public bool IsType(string typeId)
        {
            return config?.IsType(typeId) == true;
        }

        public bool IsAnyType(GroupedStringList typeIds)
        {
            return config?.IsAnyType(typeIds) == true;
        }

        public bool IsInPool(string poolId)
        {
            if (poolId == null) return false;
            return config?.IsInPool(poolId, false) == true || resonanceId == poolId;
        }

        public bool IsInAnyPool(GroupedStringList poolIds)
        {
            return poolIds?.Any(x => IsInPool(x.key)) == true;
        }

        /// <summary>
        /// 配置的字段表，同种道具共用
        /// </summary>
        public OrderedDictionary<string, ConfigFieldValue> varRawDict => config?.fieldDict;

        public ConfigAccessor rarityConfig => config?.rarity;

        public string rarityId => config?.finalRarityId;

        public bool isUnlocked => config?.isUnlocked == true;

        public bool isDiscovered => config?.isDiscovered == true;

        public bool isMisty => !isUnlocked || !isDiscovered;

        public bool isTemp => flags.HasFlag(ItemFlags.TempItem) || config?.GetFieldBool(ConfigIds.field_isTempItem) == true;

        public bool allowSwap => !flags.HasFlag(ItemFlags.DisallowSwap) && config?.GetFieldBool(ConfigIds.field_disallowSwapInInventory) != true;

        public bool allowUIName
        {
            get => flags.HasFlag(ItemFlags.AllowUIName);
            set => flags = value ? flags | ItemFlags.AllowUIName : flags & ~ItemFlags.AllowUIName;
        }

        public int? maxBuyCountInSingleShop =>
            config != null && config.TryGetFieldValue(ConfigIds.field_maxBuyCountInSingleShop, out var v) ? (int)v : null;

        public GameWorld world => GameWorld.main;

        public bool TryGetFieldBool(out bool value)
        {
            value = false;
            if (config?.TryGetFieldValue(ConfigIds.field_value, out var v) != true) return false;
            value = v;
            return true;
        }

        #endregion

        public override string ToString()
        {
            return $"{config?.ToString() ?? id}{(star > 0 ? $"★{star}" : null)}";
        }
    }
}
