/*
 * Extension methods that implement effect logic by hooking item, character and equipped-field
 * events. Most methods register callbacks that run later, such as OnGetOutFinalizeBanAbilityArgs,
 * OnPostEquip and OnPostAwakeReal, and their closures capture the owner and config value at
 * registration time. The equip hooks count matching inventory slots and pass that count to
 * PowerupAll or BoostAll. Two methods return factories that build labelled menu actions for a
 * target item. State shared across calls lives only in captured locals such as the hint timestamp
 * and the rotation counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GameCore;

namespace GameContent
{
    // 类的作用:  Effect的具体逻辑，会被Effect引用
    public static partial class FieldScripts
    {
        /// <summary>
        /// Enchants each item in the owner's inventory that is in any pool named by va, passing
        /// va.children as the enchant payload; returns quietly when self is not effective or has no
        /// owner inventory.
        /// </summary>
        public static void OnEnchantToItem(this Item self, Item item, ConfigFieldValue va)
        {
            if (!self.isEffective) return;

            var inventory = self.ownerPlayerInventory;
            if (inventory == null) return;
            
            var slots = inventory.GetSlots();
            if (slots == null) return;
            slots.Foreach(slot=>{
                var currentItem = slot?.item;
                // The return only ends this slot's iteration, so null slots and empty slots are
                // skipped.
                if (currentItem == null) return;
                if(!currentItem.IsInAnyPool(va)) return;
                self.EnchantTo(currentItem, va.children);
            });
        }
        /// <summary>
        /// Blocks main attacks while any ammo requirement in va is unmet, and consumes the listed
        /// items after each ultimate ability.
        /// </summary>
        public static void BanEvadeAndNotEnoughAmmoIfUltimateAttack(this Character self, Var<GroupedStringList> va, bool showNotEnoughHint)
        {
            // The closure below captures this, so it persists across every ban check for this
            // character; starting at 0 lets the first shortage show a hint.
            float lastShowNotEnoughHintTime = 0;

            // The first group whose owned count is below grp.count is reported; for example, a
            // group needing 3 of A with 2 owned fails with ammoId A. A null va.value counts as no
            // requirements.
            bool HasEnoughAmmo(out string ammoId)
            {
                foreach (var grp in (va.value).EmptyIfNull())
                {
                    if (self.ownerOrSelf.GetItemCount(grp.key) < grp.count)
                    {
                        ammoId = grp.key;
                        return false;
                    }
                }
                ammoId = null;
                return true;
            }
            self.OnGetOutFinalizeBanAbilityArgs(args=>{
                // Sub abilities are never banned here.
                if (!args.isSub)
                {
                    if(!HasEnoughAmmo(out var lackAmmoId))
                    {
                        args.banAttack = true;
                        // Throttles the floating text to at most once per 1 unit of Util.time, so
                        // repeated attack attempts do not spam it.
                        if((Util.time - lastShowNotEnoughHintTime) > 1f)
                        {
                            lastShowNotEnoughHintTime = Util.time;
                            WorldTextEffect.SpawnLimitRate($"{Util.GetConfig(lackAmmoId)?.finalDisplayName}不足".TryFormat(), ThemeColors.red, self.center);
                        }
                    }
                }
                return args;
            });
            self.OnAfterUltimateAbility(args=>{
                // Runs after the ultimate ability and removes the items described by va from the
                // owner.
                self.ownerOrSelf.RemoveItems(va);
                return args;
            });
        }
        public static void MaxHpPlusMonsterHpAndAtkPlusMonsterAtk(this Character self)
        {
            // Overrides atk and maxHp only when the current battle's callbacks return a value; a
            // missing battle or callback leaves the stats unchanged.
            self.OnPostAwakeReal(()=>{
                var b = Util.game?.currentBattle;
                double? newAtk = b?.getMonsterAtk?.Invoke(self);
                if(newAtk != null) self.atk.value = newAtk.Value;
                double? newHp = b?.getMonsterHp?.Invoke(self);
                if(newHp != null) self.maxHp.value = newHp.Value;
            });
            self.OnBossAtkGrow(()=>{
                // Characters with zero move speed stay still; all others gain 0.1 move speed on
                // each boss attack growth event.
                if(self.moveSpeed == 0) return;
                self.moveSpeed.value += 0.1f;
            });
        }
        public static void BanMove(this EquippedField @field)
        {
            // On equip, every field of the equip info except this one and those in its grouped
            // string list is set to disallow powerups.
            @field.OnPostEquip(equipCtx=>{
                var otherFieldIds = @field.GetFinalValueGroupedStringList();
                equipCtx.equipInfo?.GetFields()?.Foreach(f =>
                {
                    if (otherFieldIds?.Contains(f.fieldId) == true) return;
                    if(f.fieldId == @field.fieldId) return;
                    f.SetToDisallowPowerup();
                });
            });
        }
        public static void BanMoveBack(this EquippedField @field)
        {
            // Exempts this field and any listed field ids; all other fields in the equip info are
            // set to disallow powerups.
            @field.OnPostEquip(equipCtx=>{
                var otherFieldIds = @field.GetFinalValueGroupedStringList();
                equipCtx.equipInfo?.GetFields()?.Foreach(f=>{
                    if(otherFieldIds?.Contains(f.fieldId) == true) return;
                    if(f.fieldId == @field.fieldId) return;
                    f.SetToDisallowPowerup();
                });
            });
        }
        public static void BanMoveParallel(this EquippedField @field)
        {
            // Exempts this field and any listed field ids; all other fields in the equip info are
            // set to disallow powerups.
            @field.OnPostEquip(equipCtx=>{
                var otherFieldIds = @field.GetFinalValueGroupedStringList();
                equipCtx.equipInfo?.GetFields()?.Foreach(f=>{
                    if(otherFieldIds?.Contains(f.fieldId) == true) return;
                    if(f.fieldId == @field.fieldId) return;
                    f.SetToDisallowPowerup();
                });
            });
        }
        public static void MultiPowerupPerBagItemInGroup(this EquippedField @field)
        {
            @field.OnPostEquip(args=>{
                string itemId = @field.valueString;
                // Counts slots rather than enchants: three slots each enchanted from an item in
                // the valueString pool give PowerupAll(3), however many enchants a slot holds.
                // With no inventory, the count is 0.
                int itemCount = args.selfItem?.ownerPlayerInventory?.GetSlots()?.Count(slot=> slot?.item?.enchantFromItems?.Any(e=>e?.sourceItem?.IsInPool(itemId) == true) == true)
                    ?? 0;
                args.PowerupAll(itemCount);
            });
        }
        public static void MultiBoostPerBagItemInGroup(this EquippedField @field)
        {
            @field.OnPostEquip(args=>{
                string itemId = @field.valueString;
                // Uses the same slot count as the powerup variant but feeds it to BoostAll.
                int itemCount = args.selfItem?.ownerPlayerInventory?.GetSlots()?.Count(slot=> slot?.item?.enchantFromItems?.Any(e=>e?.sourceItem?.IsInPool(itemId) == true) == true)
                ?? 0;
                args.BoostAll(itemCount);
            });
        }
        public static void MultiPowerupPerBagItemInteractWithRefinementRuneInGroup(this EquippedField @field)
        {
            @field.OnPostEquip(args=>{
                string itemId = @field.valueString;
                // Counts slots whose item is of type itemId and has at least one resonance item.
                int itemCount = args.selfItem?.ownerPlayerInventory?.GetSlots()?.Count(slot=> slot?.item?.IsType(itemId) == true && slot?.item?.resonanceItems?.Any() == true) ?? 0;
                args.PowerupAll(itemCount);
            });
        }
        public static void MultiBoostPerBagItemInteractWithRefinementRuneInGroup(this EquippedField @field)
        {
            @field.OnPostEquip(args=>{
                string itemId = @field.valueString;
                // Uses the same type-and-resonance count, applied through BoostAll.
                int itemCount = args.selfItem?.ownerPlayerInventory?.GetSlots()?.Count(slot=> slot?.item?.IsType(itemId) == true && slot?.item?.resonanceItems?.Any() == true) ?? 0;
                args.BoostAll(itemCount);
            });
        }
        public static void MultiPowerupPerEmptyInventoryGridInAllDepth(this EquippedField @field)
        {
            @field.OnPostEquip(args=>{
                var inventory = args.selfItem?.ownerPlayerInventory;
                // Counts only empty slots in the main depth and scales by valueNumber; for
                // example, 4 empty slots with valueNumber 2 give PowerupAll(8).
                int itemCount = inventory != null ? Util.GetEmptySlotCountInMainDepth(inventory) : 0;
                args.PowerupAll(itemCount * @field.valueNumber);
            });
        }
        /// <summary>
        /// Returns a factory that builds a single menu action for a target item: it upgrades the
        /// target's star (int)va times, then removes one of the source item.
        /// </summary>
        public static Func<Item, List<(string, Action)>> GetUpgradeStarActions(this Item item, ConfigFieldValue va, string genericArg)
        {
            return dest =>
            {
                var actions = new List<(string, Action)>();
                actions.Add(("升星", () =>
                {
                    if (dest?.canUpgradeStar == true && dest?.IsInPool(genericArg) == true)
                    {
                        dest?.DoUpgradeActionWithEffect(item, () =>
                        {
                            string message = null;
                            // Iterations after isStarMax becomes true do nothing, so a large va
                            // cannot push past the max.
                            for (int i = 0; i < (int)va; i++)
                            {
                                if (!dest.isStarMax) dest?.UpgradeStar(ref message);
                            }
                            item?.ownerCharacter.RemoveItem(item.coord, 1);
                        });
                        return;
                    }
                    // Reached when the target cannot upgrade its star or is not in the genericArg
                    // pool; nothing is consumed.
                    Util.OpenUIErrorMessageStrip("无法使用", 0.5f);
                }));
                return actions;
            };
        }
        /// <summary>
        /// Returns a factory for a port-rotating action; each confirmation in the message box runs
        /// another rotation.
        /// </summary>
        public static Func<Item, List<(string, Action)>> GetRotatePortActions(this Item item)
        {
            return dest =>
            {
                var actions = new List<(string, Action)>();
                actions.Add(("改变接口", () =>
                {
                    int i = 1;
                    // Taken once before any rotation, so every later rotation works from the
                    // original opened ports together with the counter i.
                    var snapshotPorts = dest.GetOpenedPortEfficiencies().ToList();

                    void RotateOnce()
                    {
                        // i is 1 only on the first call, so the effect plays and the source item
                        // is consumed only once.
                        if (i == 1)
                        {
                            dest?.ShowUpgradeFromItemEffect(item);
                            item?.ownerCharacter?.RemoveItem(item.coord, 1);
                        }
                        dest?.RotateFirstPort(snapshotPorts, ref i);
                        dest?.ownerInventory?.Refresh();
                        // Reopens the confirm box with RotateOnce as the accept callback;
                        // declining runs an empty action and ends the chain.
                        Util.SetToRightMenu(Util.OpenUIMessageBox("继续改变接口吗？", RotateOnce, () => { }));
                        i++;
                    }

                    RotateOnce();
                }));
                return actions;
            };
        }
    }
}
