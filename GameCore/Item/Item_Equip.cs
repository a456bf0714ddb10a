using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    partial class Item
    {
        #region Equip Info

        /// <summary>
        /// 缓存的装备信息：连接根包含了树上所有道具的字段
        /// </summary>
        EquippedFieldGroup equipInfo;

        public EquippedFieldGroup GetEquipInfo()
        {
            if (equipInfo == null)
            {
                if (isConnectionRoot) ReCacheEquipInfo();
                else equipInfo = CreateEquipInfoNoConnection(true, true, true, true);
            }
            return equipInfo;
        }

        static void AddConfigFields(EquippedFieldGroup group, OrderedDictionary<string, ConfigFieldValue> fieldDict)
        {
            foreach (var kv in fieldDict.EmptyIfNull())
            {
                var field = group.GetOrCreateField(kv.Key);
                if (kv.Value.children != null)
                {
                    AddConfigFields(field.childGroupOrNew, kv.Value.children);
                }
                else
                {
                    field.EquipFromConfigFieldValue(kv.Value, true);
                }
            }
        }

        EquippedFieldGroup CreateFieldGroup(OrderedDictionary<string, ConfigFieldValue> fieldDict, Item source)
        {
            var group = new EquippedFieldGroup { selfItem = this, sourceItem = source };
            AddConfigFields(group, fieldDict);
            return group;
        }

        /// <summary>
        /// 只由自己（及词缀、附魔）得到的装备信息，不含连接的道具
        /// </summary>
        public EquippedFieldGroup CreateEquipInfoNoConnection(bool withAffix, bool withEnchant, bool withEfficiency, bool withPostEquip)
        {
            var group = CreateFieldGroup(config?.fieldDict, this);
            if (withAffix)
            {
                foreach (var affix in _affixes.EmptyIfNull())
                {
                    group.EquipFrom(CreateFieldGroup(affix.config?.fieldDict, affix),
                        filter: f => CanEquipField(f.fieldConfig, config, false));
                }
            }
            if (withEnchant)
            {
                foreach (var e in enchantFromItems.ToArray())
                {
                    var enchantGroup = CreateFieldGroup(e.fieldDict, e.sourceItem);
                    if (e.efficiency != 1)
                    {
                        enchantGroup.GetFields().Foreach(f => f.Multiply(e.efficiency));
                    }
                    group.EquipFrom(enchantGroup, filter: e.fieldFilter, makeOperationSpriteId: _ => e.sourceIconId);
                }
            }
            if (withEfficiency && efficiency != 1)
            {
                group.GetFields().Where(f => f.fieldConfig?.canProcessFieldValue == true).Foreach(f => f.Multiply(efficiency));
            }
            if (withPostEquip)
            {
                var onEquipEnded = new AgsAction();
                PostEquip(group, group.GetFields(), this, withAffix, withEnchant, onEquipEnded);
                onEquipEnded.Invoke();
            }
            return group;
        }

        static void PostEquip(EquippedFieldGroup target, IEnumerable<EquippedField> fields, Item selfItem, bool withAffix, bool withEnchant,
            AgsAction onEquipEnded)
        {
            foreach (var field in fields.ToArray())
            {
                field.PostEquip(new ItemPostEquipContext
                {
                    equipInfo = target,
                    selfItem = selfItem,
                    field = field,
                    withAffix = withAffix,
                    withEnchant = withEnchant,
                    onEquipEnded = onEquipEnded,
                });
            }
        }

        IEnumerable<Item> GetTreeItemsForEquip()
        {
            foreach (var child in children)
            {
                if (child.isConnectionRoot) continue;
                yield return child;
                foreach (var x in child.GetTreeItemsForEquip())
                {
                    yield return x;
                }
            }
        }

        /// <summary>
        /// 重新计算连接根的装备信息：自己的字段加上连接树上每个道具可以装备的字段
        /// </summary>
        public void ReCacheEquipInfo()
        {
            var info = CreateEquipInfoNoConnection(true, true, true, false);
            var ownFields = info.GetFields().ToArray();
            var hasWeapon = GetWeapons().Any();
            var items = GetTreeItemsForEquip().ToList();
            var itemInfos = items.Select(x => x.CreateEquipInfoNoConnection(true, true, true, false)).ToList();
            for (var i = 0; i < items.Count; i++)
            {
                info.EquipFrom(itemInfos[i], filter: f => CanEquipField(f.fieldConfig, config, hasWeapon)
                                                          && f.fieldConfig?.disallowEquipToConnectionRoot != true);
            }
            var onEquipEnded = new AgsAction();
            for (var i = 0; i < items.Count; i++)
            {
                PostEquip(info, itemInfos[i].GetFields(), items[i], true, true, onEquipEnded);
            }
            PostEquip(info, ownFields, this, true, true, onEquipEnded);
            var owner = ownerCharacter;
            if (owner != null && owner.id == id)
            {
                foreach (var item in items.Prepend(this))
                {
                    owner.onPostEquip.Invoke(new ItemPostEquipContext
                    {
                        equipInfo = info, selfItem = item, withAffix = true, withEnchant = true, onEquipEnded = onEquipEnded,
                    });
                }
            }
            equipInfo = info;
            onEquipEnded.Invoke();
        }

        public void EquipTo(VarDict varDict)
        {
            if (varDict == null) return;
            GetEquipInfo()?.EquipTo(varDict);
        }

        public EquippedField GetEquippedField(string fieldId) => GetEquipInfo()?.FindField(fieldId);

        public double GetEquippedFieldNumber(string fieldId) => GetEquippedField(fieldId)?.GetFinalValueNumber() ?? 0;

        public GroupedStringList GetEquippedFieldGroupedStringList(string fieldId) =>
            GetEquippedField(fieldId)?.GetFinalValueGroupedStringList();

        /// <summary>
        /// 字段能否装备到目标上：禁止装备的不行；有武器时，武器的字段只装备到武器上；角色专属字段不装备到武器上
        /// </summary>
        public static bool CanEquipField(ConfigAccessor fieldConfig, ConfigAccessor targetConfig, bool hasWeapon)
        {
            if (fieldConfig == null || fieldConfig.disallowEquip) return false;
            if (targetConfig?.IsType(ConfigIds.type_Weapon) == true) return !fieldConfig.characterOnlyField;
            if (hasWeapon && !fieldConfig.characterOnlyField &&
                Util.GetConfig(ConfigIds.type_Weapon, false)?.HasField(fieldConfig.id) == true) return false;
            return true;
        }

        public bool CanEquipField(ConfigAccessor fieldConfig) => CanEquipField(fieldConfig, config, GetWeapons().Any());

        /// <summary>
        /// 武器的攻击耗蓝占持有者最大蓝量的比例
        /// </summary>
        public double GetMpCostPercentInOwner()
        {
            var maxMp = ownerCharacter?.maxMp?.value ?? 0;
            if (maxMp <= 0) return 0;
            return GetEquippedFieldNumber(ConfigIds.field_attackMpCost) / maxMp;
        }

        #endregion

        #region UI Infos

        public Func<List<ItemEquippedFieldUIInfo>> getEquippedFieldUIInfosOverrider;

        public List<ItemEquippedFieldUIInfo> GetEquippedFieldUIInfos()
        {
            if (getEquippedFieldUIInfosOverrider != null) return getEquippedFieldUIInfosOverrider();
            if (config?.hideFieldsInUI == true) return new List<ItemEquippedFieldUIInfo>();
            var info = GetEquipInfo();
            return info?.GetFields()
                .Where(f => f.fieldConfig != null && !f.fieldConfig.hideInUI
                            && (!f.fieldConfig.hideInUIIfNotEquipped || f.equippedValue != null))
                .Select(f => new ItemEquippedFieldUIInfo
                {
                    field = f,
                    selfItem = this,
                    target = root,
                    enabled = !f.disallowPowerup,
                })
                .OrderBy(x => x.order)
                .ToList() ?? new List<ItemEquippedFieldUIInfo>();
        }

        #endregion
    }
}
