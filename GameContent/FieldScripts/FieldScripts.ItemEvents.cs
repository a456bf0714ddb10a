/*
 * Registers [FieldScript] handlers that each take an InitFieldContext and attach listeners or
 * delegates to an item, a character or an equipped field. Item handlers hook the item's
 * build-connection enchant event to enchant neighbouring, sealed or parent items that match the
 * configured pools. Other item handlers hook the owner's settle and shop events to upgrade stars,
 * drop, destroy, replace or remove items. Character handlers use VarUtil.Listen, keyed on a config
 * variable, to take, drop or consume items around attacks, change impact or damage, play sounds,
 * reflect projectiles and adjust health. Equipped-field handlers subscribe to postEquip and act on
 * the equip arguments, and some wait for onEquipEnded to add gold.
 */
using System.Collections.Generic;
using GameCore;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Linq;
namespace GameContent
{
public static partial class FieldScripts {


	/// <summary>
	/// On each build-connection enchant pass, an effective item checks the inventory cell one step
	/// away in each port direction. It enchants the item found there with the config's children
	/// only when that item is in one of the configured pools and is connected to the root. If
	/// ownerPlayerInventory is null, every lookup yields null, so nothing is enchanted.
	/// </summary>
	[FieldScript]
    public static void OnConnectSubItemEnchant(InitFieldContext ctx) {
        var self = ctx.item;
        var configFieldValue = ctx.configFieldValue;
		self.onBuildConnectionEnchant.AddListener(() => {
			if(!self.isEffective) return;
			// A return inside this lambda only skips the current direction; the remaining
			// directions are still checked.
			Item.allPortDirections.Foreach(dir => {
				var item = self.ownerPlayerInventory?.GetItem(self.coord + dir);
				if(item == null) return;
				if(!item.IsInAnyPool(configFieldValue)) return;
				if(!item.IsConnectedToRoot()) return;
				self.EnchantTo(item, configFieldValue.children);
			});
		});
	}

	/// <summary>
	/// Enchants every item currently on this item's seal that belongs to one of the configured
	/// pools. Neither position nor connection is checked here.
	/// </summary>
	[FieldScript]
    public static void OnSealSlotConnectItemEnchant(InitFieldContext ctx) {
        var self = ctx.item;
        var configFieldValue = ctx.configFieldValue;
		self.onBuildConnectionEnchant.AddListener(() => {
			self.itemsOnSeal.Foreach(item =>{
				if(!item.IsInAnyPool(configFieldValue)) return;
				self.EnchantTo(item, configFieldValue.children);
			});
		});
	}

	/// <summary>
	/// Runs only while nothing is sealed on this item, and only when it sits in a player inventory.
	/// </summary>
	[FieldScript]
    public static void OnConnectEmptyWithAdjEnchant(InitFieldContext ctx) {
        var self = ctx.item;
        var configFieldValue = ctx.configFieldValue;
		self.onBuildConnectionEnchant.AddListener(() => {
			if(self.itemsOnSeal.Count > 0) return;
			if(self.ownerPlayerInventory == null) return;
			var dirOrder = GameUtil.adjacentOffsetDirList;
			// First pass: any pool item at one of the adjacent offsets is enchanted, whether or
			// not it is connected.
			dirOrder.Foreach(dir => {
				var item = self.ownerPlayerInventory.GetItem(self.coord + dir);
				if(item == null) return;
				if(!item.IsInAnyPool(configFieldValue)) return;
				self.EnchantTo(item, configFieldValue.children);
			});
			var opposite = GameUtil.adjacentOppositeOffsetDirList;
			// Second pass: an item at an opposite offset is enchanted only if this item has a
			// connection toward it in the reversed direction of that offset.
			opposite.Foreach(dir => {
				var item = self.ownerPlayerInventory.GetItem(self.coord + dir);
				if(item == null) return;
				if(!item.IsInAnyPool(configFieldValue)) return;
				var hasReverseDirConnection = self.HasConnectionTo(item, Item.GetReverseDirConnection(dir));
				if(!hasReverseDirConnection) return;
				self.EnchantTo(item, configFieldValue.children);
			});
		});
	}

	/// <summary>
	/// Enchants each matching ancestor of an effective item with the config's children.
	/// </summary>
	[FieldScript]
    public static void OnSealSlotConnectParentItemEnchant(InitFieldContext ctx) {
        var self = ctx.item;
        var configFieldValue = ctx.configFieldValue;
		self.onBuildConnectionEnchant.AddListener(() => {
			if(!self.isEffective) return;
			self.selfAndParents.Foreach(parent => {
                // The check skips the item itself, so only its parents are considered.
                if(parent == self) return; 
				if(!parent.IsInAnyPool(configFieldValue)) return;
				self.EnchantTo(parent, configFieldValue.children);
			});
		});
	}

	/// <summary>
	/// Same ancestor enchant as above, but it runs whether or not this item is effective.
	/// </summary>
	[FieldScript]
    public static void OnSealSlotConnectParentEnchant(InitFieldContext ctx) {
        var self = ctx.item;
        var configFieldValue = ctx.configFieldValue;
		self.onBuildConnectionEnchant.AddListener(() => {
			self.selfAndParents.Foreach(parent => {
                if(parent == self) return; 
				if(!parent.IsInAnyPool(configFieldValue)) return;
				self.EnchantTo(parent, configFieldValue.children);
			});
		});
	}

	/// <summary>
	/// Whenever the character's battle starts, adds the configured grouped item list to the
	/// character.
	/// </summary>
	[FieldScript]
    public static void OnTakeSacrifice_EnterBattle(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
		VarUtil.Listen(configFieldGroupedStringList, self.onBattleStart, () => {
			self.AddItems(configFieldGroupedStringList);
		});
	}
	/// <summary>
	/// Adds the configured items on stage start, but only when the current stage number is 1, so
	/// later stages add nothing.
	/// </summary>
	[FieldScript]
    public static void OnTakeSacrificeOnStageStart(InitFieldContext ctx) {
		var self = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
		VarUtil.Listen(configFieldGroupedStringList, self.onStartStage, () => {
			if(Util.currentStageNumber == 1) self.AddItems(configFieldGroupedStringList);
		});
	}

	/// <summary>
	/// Hooks two attack-argument pipelines, new attacks and projectile emission. Each handler tries
	/// to take the configured items from a player character and returns the arguments, modified or
	/// not.
	/// </summary>
	[FieldScript]
    public static void OnTakeSubItem(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
        
        // Both lambdas capture and share this timestamp, so the shortage hint shows at most once
        // per 0.1 s across both hooks. Example: a failure at t=5.00 shows the hint, one at 5.05 is
        // suppressed (0.05 is not > 0.1), and one at 5.11 shows it again.
        var lastShowNotEnoughHintTime = 0f;

        VarUtil.Listen<GroupedStringList, Character.AttackArgs>(configFieldGroupedStringList, self.onProcessNewAttackArgs, args => {
            // Non-player characters pass through unchanged and consume nothing.
            if(!self.isPlayerCharacter) return args;
            // The clone is only used to test for a null or empty list, in which case there is
            // nothing to take and the args are returned as they are.
            var editableList = configFieldGroupedStringList.cloneForEditing;
            if (editableList == null || editableList.Count == 0) return args;
            if(self.TryTakeItems(configFieldGroupedStringList, out var takenItems)){
                // Only taken items whose config has a world model are handed to the emitted
                // attack.
                args.emitArgs.items = takenItems.Where(x => x.config.hasWorldModel).ToList();
                // A successful take resets the timer, so the next shortage shows its hint
                // immediately.
                lastShowNotEnoughHintTime = 0f;
            }else{
                // On a failed take the args are still returned, but with berserkFactor set to
                // 1e-6.
                args.berserkFactor = 1e-6d;
                if(Time.time - lastShowNotEnoughHintTime > 0.1f){
                    Util.CreateFloatingText(self.transform.position + Vector3.left * 0.3f, GameCore.LocalizationUtil.Localize("物品不足"), Color.red);
                    Util.logger.Log("Character.AttackArgs", "物品不足");
                    lastShowNotEnoughHintTime = Time.time;
                }
            }
            return args;
        });

        // Same take-or-fail logic for projectile emission. Here the items go to args.items, the
        // hint is green, and the log message differs. The hint timer is shared with the handler
        // above.
        VarUtil.Listen<GroupedStringList, Character.AttackArgs>(configFieldGroupedStringList, self.onProcessEmitProjectile, args => {
            if(!self.isPlayerCharacter) return args;
            var editableList = configFieldGroupedStringList.cloneForEditing;
            if (editableList == null || editableList.Count == 0) return args;
            if(self.TryTakeItems(configFieldGroupedStringList, out var takenItems)){
                args.items = takenItems.Where(x => x.config.hasWorldModel).ToList();
                lastShowNotEnoughHintTime = 0f;
            }else{
                args.berserkFactor = 1e-6d;
                if(Time.time - lastShowNotEnoughHintTime > 0.1f){
                    Util.CreateFloatingText(self.transform.position + Vector3.left * 0.3f, GameCore.LocalizationUtil.Localize("物品不足"), Color.green);
                    Util.logger.Log("Character.AttackArgs", "项链物品不足");
                    lastShowNotEnoughHintTime = Time.time;
                }
            }
            return args;
        });
    }
    /// <summary>
    /// When a projectile fired by this character hits, the hit character drops the configured
    /// items. Hits with no character and hits on an EnvObject are ignored.
    /// </summary>
    [FieldScript]
    public static void OnDropEmitProjectile(InitFieldContext ctx) {
         var c = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
        VarUtil.Listen<GroupedStringList, Character.ProjectileHitArgs>(configFieldGroupedStringList, c.onProjectileHit, (args) =>{
            if(args.targetCharacter == null) return;
            if(args.targetCharacter is EnvObject) return;
            args.targetCharacter.DropItems(configFieldGroupedStringList);
        });
    }

    /// <summary>
    /// Every processed projectile emission removes the configured items from the character, without
    /// checking availability. The args are returned unchanged.
    /// </summary>
    [FieldScript]
	public static void OnConsumeItemAfterDone(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
        VarUtil.Listen<GroupedStringList, Character.AttackArgs>(configFieldGroupedStringList, self.onProcessEmitProjectile, (args) => {
            self.RemoveItems(configFieldGroupedStringList);
            return args;
        });
	}

	/// <summary>
	/// Replaces any incoming impact velocity with zero. The number value only keys the listener and
	/// is not read inside it.
	/// </summary>
	[FieldScript]
    public static void OnTakeAttackNoImpact(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldDouble = ctx.numberVar;
        VarUtil.Listen<double, Vector3>(configFieldDouble, self.onProcessTakeImpact, (vel) =>{
            return Vector3.zero;
        });
	}

	/// <summary>
	/// Marks every incoming damage as ignoring invincibility.
	/// </summary>
	[FieldScript]
    public static void OnTakenAttackIgnoreInvincible(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldDouble = ctx.numberVar;
        VarUtil.Listen<double, Character.DamageInfo>(configFieldDouble, self.onProcessApplyDamage, (args) =>{
            args.ignoreInvincible = true;
            return args;
        });
	}

	/// <summary>
	/// Plays the configured sound when a living character takes positive damage. Zero or negative
	/// damage, or damage after death, stays silent.
	/// </summary>
	[FieldScript]
    public static void OnPlaySoundAfterTakenAttack(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
        VarUtil.Listen<GroupedStringList, Character.DamageInfo>(configFieldGroupedStringList, self.onTakeDamage, (info) =>{
            if(self.isDied) return;
            if(info.damage <= 0) return;
            GameCore.Util.PlaySound(configFieldGroupedStringList);
        });
    }

	/// <summary>
	/// Plays the configured sound when the character dies.
	/// </summary>
	[FieldScript]
    public static void OnPlaySoundOnDestroyed(InitFieldContext ctx) {
        var c = ctx.character;
        var configFieldGroupedStringList = ctx.groupedStringListVar;
        VarUtil.Listen(configFieldGroupedStringList, c.onDie, () =>{
            Util.PlaySound(configFieldGroupedStringList);
        });
	}

    /// <summary>
    /// Enables the projectile trigger while the config value is above zero, for example 0→1 enables
    /// it and 1→0 disables it. On each attack, it reflects the projectile that last entered the
    /// trigger, if that happened within the past 0.5 s.
    /// </summary>
    [FieldScript]
    public static void OnDestroyEmitProjectile(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldDouble = ctx.numberVar;
        configFieldDouble.onChanged.AddListener((v, lastV) => {
            self.SetProjectileTriggerActive(v > 0);
        });
        VarUtil.Listen(configFieldDouble, self.onAttackPerform, () => {
            var trigger = self.projectileTrigger;
            if(trigger == null) return;
            if(Time.time - trigger.lastEnterTime > 0.5f) return;
            var lastEnterProjectile = trigger.lastEnterProjectile;
            if(lastEnterProjectile == null) return;
            // 只反弹朝向自身飞来的弹幕
            var dot = Vector3.Dot((self.position - lastEnterProjectile.position).normalized, lastEnterProjectile.direction);
            if(dot < 0) return;
            
            self.ReflectProjectile(lastEnterProjectile);
        }); 
    }

	[FieldScript]
    public static void OnReEquipAddExtraNumber(InitFieldContext ctx) {
        var self = ctx.character;
        var configFieldDouble = ctx.numberVar;
		// Adds equippedField's value times the config value to hp on re-equip and on init.
		// Example: a field value of 4 and a config of 0.5 add 2 hp each time.
		void AddExtraHealth() {
            var extraNum = self.equippedField.GetFinalValueDouble() * configFieldDouble.getFinalDouble;
            self.hp.valueField += extraNum;
        }
        VarUtil.Listen(configFieldDouble, self.onReEquip, () => AddExtraHealth());
        VarUtil.Listen(configFieldDouble, self.onInit, () => AddExtraHealth());

		// Every second the ExtraHealthBasedOnItem modifier is rebuilt. The old modifier is removed
		// before the value is read, so its contribution is not fed back into the new modifier.
		// Example: a value of 4 and a config of 0.5 give a modifier of 2.
		void IntervalUpdate(){
            self.equippedField.TryRemoveModifier("ExtraHealthBasedOnItem");
            var val = self.equippedField.GetFinalValueDouble();
            self.equippedField.TryUpdateModifier(new EquipModifier("ExtraHealthBasedOnItem", val * configFieldDouble.getFinalDouble));
        }
        VarUtil.IntervalUpdate(configFieldDouble, self, 1f, IntervalUpdate);

    }

    /// <summary>
    /// Applies each change of the number variable as a delta to hp, for example 10→13 adds 3.
    /// Player characters are excluded.
    /// </summary>
    [FieldScript]
    public static void OnChangeHPChangeEquippedField(InitFieldContext ctx) {
        var self = ctx.character;
        ctx.numberVar.onChanged.AddListener((v, lastV) => {
            // 有装备栏的情况下就算了
            if (self.isPlayerCharacter) return;
            var delta = v - lastV;
            self.hp.valueField += delta;
        });
    }

    /// <summary>
    /// After each equip, absorbs using the equip args and the config value.
    /// </summary>
    [FieldScript]
    public static void AbsorbExtraItemWhenEquip(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            field.Absorb(args, ctx.configFieldValue);
        });
    }

    /// <summary>
    /// After each equip, reads the field's grouped string list and marks every equip-context field
    /// whose id matches a key as disallowing powerup. A null list or an unmatched key is skipped.
    /// </summary>
    [FieldScript]
    public static void DisallowPowerupEquippedItemsDefinedByItemPool(InitFieldContext ctx) {
		var field = ctx.equippedField;
		field.postEquip.AddListener(equipCtx=>{
			var groupedStringList = field.GetFinalValueGroupedStringList();
			if(groupedStringList == null) return;
			groupedStringList.Foreach(kv => {
				var itemField = equipCtx.FindField(kv.key);
				if(itemField == null) return;
				itemField.SetToDisallowPowerup();
			});
		});
    }

    /// <summary>
    /// When the owner's onCloseShop fires, this item's whole slot count is removed from the owning
    /// character by item id. The selector tolerates a null owner.
    /// </summary>
    [FieldScript]
    public static void RemoveOwnerItemWhenOpenShop(InitFieldContext ctx) {
        var item = ctx.item;
        item.ListenOwner(owner => owner?.onCloseShop, () => {
            item.ownerCharacter.RemoveItem(item.id, item.countInSlot);
        });
    }

    /// <summary>
    /// The four equip-time handlers share one pattern. They look up the distance from the equipping
    /// item to the item named by field.valueString, and a null selfItem or a failed lookup skips
    /// the step through the ?? false. This one calls ExhaustAll with that distance and 3.
    /// </summary>
    [FieldScript]
    public static void TimeExhaustionWhenEquip(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            if(!(args.selfItem?.TryGetDistanceFromItem(field.valueString, out var dist) ?? false)) return;
            args.ExhaustAll(dist, 3);
        });
    }

    /// <summary>
    /// Calls HalveAll with the found distance.
    /// </summary>
    [FieldScript]
    public static void HalfCooldownWhenEquip(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            if(!(args.selfItem?.TryGetDistanceFromItem(field.valueString, out var dist) ?? false)) return;
            args.HalveAll(dist, null, true);
        });
    }

    /// <summary>
    /// Calls PowerupAll with the found distance.
    /// </summary>
    [FieldScript]
    public static void PowerupWhenEquip(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            if(!(args.selfItem?.TryGetDistanceFromItem(field.valueString, out var dist) ?? false)) return;
            args.PowerupAll(dist, null, false);
        });
    }

    /// <summary>
    /// Calls BoostAll with the found distance.
    /// </summary>
    [FieldScript]
    public static void BoostWhenEquip(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            if(!(args.selfItem?.TryGetDistanceFromItem(field.valueString, out var dist) ?? false)) return;
            args.BoostAll(dist, null, false);
        });
    }

    /// <summary>
    /// Each equip registers a callback that runs when that equip ends. The field's value is read at
    /// that moment, not at equip time, and added as gold under the field id.
    /// </summary>
    [FieldScript]
    public static void AddGoldWhenEquipEnded(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(args => {
            args.onEquipEnded.AddListener(() => {
                Util.AddGold(field.id, field.GetFinalValueDouble());
            });
        });
    }
    
    /// <summary>
    /// Like the handler above, but it only adds gold when the ending value is at least 1 and below
    /// float.MaxValue/2. Example: 0.5 adds nothing and 3 adds 3.
    /// </summary>
    [FieldScript]
    public static void IfConsumedThenAddGold(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(itemEquipArgs => {
            itemEquipArgs.onEquipEnded.AddListener(() => {
                var val = field.GetFinalValueDouble();
                if(val < 1) return;
                if(val >= float.MaxValue / 2) return; // 大概率是魔化
                Util.AddGold(field.id, val);
            });
        });
    }
    
    /// <summary>
    /// Adds the field's value as gold when each equip ends, without any range check.
    /// </summary>
    [FieldScript]
    public static void AddGoldWhenHit(InitFieldContext ctx) {
        var field = ctx.equippedField;
        field.postEquip.AddListener(itemEquipArgs => {
            itemEquipArgs.onEquipEnded.AddListener(() => {
                Util.AddGold(field.id, field.GetFinalValueDouble());
            });
        });
    }

    /// <summary>
    /// On settle, an effective item that can still upgrade its star removes its parent from the
    /// owner's inventory. It does this only if the parent is in a player inventory and in the pool
    /// named by the config string, and then it settles a star upgrade of itself.
    /// </summary>
    [FieldScript]
    public static void MoveItemToOtherIfSettle(InitFieldContext ctx) {
        var item = ctx.item;
        var configValue = ctx.configFieldValue;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(!item.isEffective) return;
            if(item.canUpgradeStar) {
                var inventory = item.ownerCharacter.inventory;
                if(inventory == null) return;
                var subItemDownLeft = item?.parent;
                if(subItemDownLeft == null) return;
                if(subItemDownLeft.ownerPlayerInventory == null) return;
                if(!subItemDownLeft.IsInPool(configValue.stringValue)) return;
                inventory.RemoveItem(subItemDownLeft.coord);
                Util.SettleUpgradeStar(item, item, settleInfo);
            }
        });
	}

    /// <summary>
    /// On settle, upgrades the star of this effective item's parent, if it can upgrade, passing the
    /// config value as an int to SettleUpgradeStar.
    /// </summary>
    [FieldScript]
    public static void UpgradeStarIfExistAdjacentTheSameItem(InitFieldContext ctx) {
        var item = ctx.item;
        var configValue = ctx.configFieldValue;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(!item.isEffective) return;
            if(item?.ownerCharacter?.inventory== null) return;
            var subItemDownLeft = item?.parent;
            if(subItemDownLeft == null) return;
            if(subItemDownLeft.ownerPlayerInventory == null) return;
            if(subItemDownLeft.canUpgradeStar) {
                Util.SettleUpgradeStar(item, subItemDownLeft, settleInfo, (int)configValue);
            }
        });
	}

	/// <summary>
	/// On settle, upgrades this item's own star only when its equipped field number for this field
	/// id is above zero.
	/// </summary>
	[FieldScript]
    public static void UpgradeStarIfEquipped(InitFieldContext ctx) {
		var item = ctx.item;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
			if(!item.isEffective) return;
            if(item.GetEquippedFieldNumber(ctx.fieldId) <= 0) return;
            if(item.canUpgradeStar) {
                Util.SettleUpgradeStar(item, item, settleInfo);
            }
        });
	}

	/// <summary>
	/// When a star upgrade reaches the maximum, the item's cell is replaced by a new item created
	/// from the config string, which copies the old item's ports.
	/// </summary>
	[FieldScript]
    public static void UnboundSingleItemWhenMaxStar(InitFieldContext ctx) {
		var item = ctx.item;
        var configValue = ctx.configFieldValue;
		item.onUpgradeStar.AddListener(()=>{
			if(!item.isStarMax) return;
			var newItem = Item.Create(configValue.stringValue);
            newItem?.ClonePortsFrom(item);
			item.ownerPlayerInventory?.SetItem(item.coord, newItem);
        });
	}

    /// <summary>
    /// On settle, drops the equipped grouped items at the owner's position and has the owner try to
    /// pick each one up. It then records the list in the settle UI.
    /// </summary>
    [FieldScript]
    public static void DropItemsWhenSettle(InitFieldContext ctx) {
        var item = ctx.item;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(!item.isEffective) return;
            var groupedStringList = item.GetEquippedFieldGroupedStringList(ctx.fieldId);
            var owner = item.ownerCharacter;
            Util.DropItems(groupedStringList, owner.position).Foreach(x => {
                owner.TryPickupItem(x, out _);
            });
            settleInfo.AddUIField(item.iconRichTextAndDisplayName,Util.GroupedIdListToUIText(groupedStringList));
        });
    }

    /// <summary>
    /// On settle, an effective owned item removes its whole slot count at its coordinate and
    /// records the destruction in the settle UI.
    /// </summary>
    [FieldScript]
    public static void DestroySelfWhenSettle(InitFieldContext ctx) {
        var item = ctx.item;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(item?.ownerCharacter == null) return;
            if(!item.isEffective) return;
            item?.ownerCharacter.RemoveItem(item.coord, item.countInSlot);
            settleInfo.AddUIField(item.iconRichTextAndDisplayName, LocalizationUtil.Localize("被销毁了"));
        });
    }

    /// <summary>
    /// On settle, replaces the parent with a random candidate. If no candidate exists, it falls
    /// back to creating the config id directly when that config exists. The new item takes the
    /// parent's ports and cell, and the change is recorded in the settle UI.
    /// </summary>
    [FieldScript]
    public static void ChangeItemRegardlessOfPoolWhenSettle(InitFieldContext ctx) {
        var item = ctx.item;
        var configValue = ctx.configFieldValue;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(!item.isEffective) return;
            var inventory = item?.ownerCharacter?.inventory;
            if(inventory == null) return;
            var subItemDownLeft = item?.parent;
            if(subItemDownLeft == null) return;
            if(subItemDownLeft.ownerPlayerInventory == null) return;
            var targetCoord = subItemDownLeft.coord;
            // Candidates come from CreateItemsForItemBox(3, …), filtered to items that can be
            // placed at the parent's coordinate and are in the configured pool.
            var newItem = Util.CreateItemsForItemBox(3,null,0, x => inventory.CanSetItem(targetCoord, x?.id) && (x?.IsInPool((string)configValue, true) ?? false))?.GetRandomElement();
            if(newItem == null && Util.GetConfig((string)configValue, true) != null)
                newItem = Item.Create((string)configValue);
            if(newItem == null) return;
            newItem.ClonePortsFrom(subItemDownLeft);
            inventory.SetItem(targetCoord, newItem);
            settleInfo.AddUIField(item.iconRichTextAndDisplayName, $"{LocalizationUtil.Localize("{0} 变成了 {1}").TryFormat(subItemDownLeft.iconRichTextAndDisplayName, newItem.iconRichTextAndDisplayName)}");
        });

    }

    /// <summary>
    /// On settle, this item's own cell is overwritten with a clone of its parent, provided the
    /// parent is in a player inventory and the clone can be placed there.
    /// </summary>
    [FieldScript]
    public static void ChangeItemWhenSettle(InitFieldContext ctx) {
        var item = ctx.item;
        var configValue = ctx.configFieldValue;
        item.ListenOwner<SettleInfo>(owner => owner?.onSettle, (settleInfo) =>{
            if(!item.isEffective) return;
            if((item?.parent?.ownerPlayerInventory) == null) return;
            var newItem = item?.parent?.Clone();
            var inventory = item?.ownerCharacter?.inventory;
            if (newItem == null) return;
            if(inventory?.CanSetItem(item.coord, newItem) != true) return;
			inventory.SetItem(item.coord, newItem);
            settleInfo.AddUIField(item.iconRichTextAndDisplayName, $"{LocalizationUtil.Localize("变成了 {0}").TryFormat(newItem.iconRichTextAndDisplayName)}");
        });
	}

    /// <summary>
    /// Removes this item's whole slot count from the player character when the owner is about to
    /// buy a restock shop item.
    /// </summary>
    [FieldScript]
    public static void RemoveOwnerItemWhenBuy(InitFieldContext ctx) {
        var item = ctx.item;
        item.ListenOwner(owner => owner?.onWillBuyRestockShopItem, () => {
            item.ownerPlayerCharacter.RemoveItem(item.id, item.countInSlot);
        });
    }

    /// <summary>
    /// Removes this item's whole slot count from the player character when the owner opens the
    /// shop.
    /// </summary>
    [FieldScript]
    public static void RemoveOwnerItemWhenEnterOrCloseShop(InitFieldContext ctx) {
        var item = ctx.item;
        item.ListenOwner(owner => owner?.onOpenShop, () => {
            item.ownerPlayerCharacter.RemoveItem(item.id, item.countInSlot);
        });
    }

    /// <summary>
    /// Offers a single drag-and-drop option on this item. The generic argument is read once at
    /// init. Both switch branches perform the same steps: they need a target item, an enabled
    /// UIShop overlay and a shop-valid config. They then add a clone of the target to the shop,
    /// play the upgrade effect and remove this item from its owner's cell.
    /// </summary>
    [FieldScript]
    public static void CopyToShopWhenDragToIt(InitFieldContext ctx) {
        var item = ctx.item;
        var configValue = ctx.configFieldValue;
        var fieldScript = ctx.fieldScript;
        var genericArg = fieldScript?.GetGenericArgString(0);
        item.getDragAndDropToUseItemOptions = (destItem) => new List<(string, System.Action)>{
            (LocalizationUtil.Localize("复制到商店"), () => {
                switch(genericArg){
                    case "FromDestItem":
                        if(destItem == null) return;
                        // Uses the first enabled overlay that is a UIShop. Without one, an error
                        // strip is shown and nothing changes.
                        var uiShop = (UIOverlay.allEnabledOverlays)?.FirstOrDefault(x => x is UIShop);
                        if(!(uiShop is UIShop shop)) {
                            Util.OpenUIErrorMessageStrip(LocalizationUtil.Localize("只能在商店中使用"));
                            return;
                        }
                        if(!Util.IsValidItemForShop(destItem.config)) {
                            Util.OpenUIErrorMessageStrip($"{LocalizationUtil.Localize("{0}无法放进商店").TryFormat(destItem.iconRichTextAndDisplayName)}");
                            return;
                        }
                        shop.AddItem(destItem.Clone());
                        destItem?.ShowUpgradeFromItemEffect(item);
                        item?.ownerCharacter?.RemoveItem(item.coord);
                        break;

                    default:
                        if(destItem == null) return;
                        var uiShop2 = (UIOverlay.allEnabledOverlays)?.FirstOrDefault(x => x is UIShop);
                        if(!(uiShop2 is UIShop shop2)) {
                            Util.OpenUIErrorMessageStrip(LocalizationUtil.Localize("只能在商店中使用"));
                            return;
                        }
                        if(!Util.IsValidItemForShop(destItem.config)) {
                            Util.OpenUIErrorMessageStrip($"{LocalizationUtil.Localize("{0}无法放进商店").TryFormat(destItem.iconRichTextAndDisplayName)}");
                            return;
                        }
                        shop2.AddItem(destItem.Clone());
                        destItem?.ShowUpgradeFromItemEffect(item);
                        item?.ownerCharacter?.RemoveItem(item.coord);
                        break;
                }
            }),
        };
	}


	/// <summary>
	/// Same copy-to-shop option, built without reading the config value or any generic argument.
	/// </summary>
	[FieldScript]
    public static void CopyToShopWhenDragToIt_Old(InitFieldContext ctx) {
        var item = ctx.item;
        item.getDragAndDropToUseItemOptions = (destItem) => new List<(string, System.Action)>{
                (LocalizationUtil.Localize("复制到商店"), () => {
                    if(destItem == null) return;
                    var uiShop = (UIOverlay.allEnabledOverlays)?.FirstOrDefault(x => x is UIShop);
                    if(!(uiShop is UIShop shop)) {
                        Util.OpenUIErrorMessageStrip(LocalizationUtil.Localize("只能在商店中使用"));
                        return;
                    }
                    if(!Util.IsValidItemForShop(destItem.config)) {
                        Util.OpenUIErrorMessageStrip($"{LocalizationUtil.Localize("{0}无法放进商店").TryFormat(destItem.iconRichTextAndDisplayName)}");
                        return;
                    }
                    shop.AddItem(destItem.Clone());
                    destItem?.ShowUpgradeFromItemEffect(item);
                    item?.ownerCharacter?.RemoveItem(item.coord);
                }),
            };
	}
}
}
