using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using UnityEngine;

namespace GameContent
{
	public static partial class FieldScripts
	{
		private sealed class FieldInitializers
		{
			internal static readonly FieldInitializers Instance = new FieldInitializers();

			readonly FieldScriptHandlers handlers = new FieldScriptHandlers();
			readonly FieldScriptBodies bodies = new FieldScriptBodies();

			internal void InitContinueRecoverArmorCount(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				va.IntervalUpdate(self, () => RecoverArmor(self, va));
			}
			internal void InitContinueRecoverArmorCountPercent(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				va.IntervalUpdate(self, () => RecoverArmor(self, self.armor * va));
			}
			// armor each second, up to the armor field (a negative count takes it away)
			static void RecoverArmor(Character self, double count)
			{
				var room = self.armor - self.currentArmor;
				if (count > 0 && room > 0) self.AddItem(ConfigIds.item_armor, Math.Min(count, room));
				else if (count < 0 && self.currentArmor > 0) self.RemoveItem(ConfigIds.item_armor, Math.Min(-count, self.currentArmor));
			}
			internal void InitIncrMpPercentOnTakeDamage(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				va.Listen(self.onTakeDamage, args =>
				{
					if (args.damage > 0) self.IncreaseMp(self.maxMp * va);
				});
			}
			internal void InitAttackWithMaster(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				Action attack = () =>
				{
					if (va > 0 && !self.isDied && self.master != null)
						self.Attack(() => (self.master.aimPosition ?? self.master.targetPosition) - self.position);
				};
				self.onSubCharacterCreatedByMaster.AddListener(master => master.onAttackPerform.AddListener(attack));
				self.onDestroy.AddListener(() => self.master?.onAttackPerform.RemoveListener(attack));
			}
			internal void InitFollowMasterTarget(InitFieldContext ctx) => FollowMasterTarget(ctx);
			internal void InitParrySplitCount(InitFieldContext ctx) => ParrySplitCount(ctx);
			internal void InitParryExplodeRange(InitFieldContext ctx) => ParryExplodeRange(ctx);
			internal void InitParryProjectileExplodePower(InitFieldContext ctx) => ParryProjectileExplodePower(ctx);
			internal void InitItemIdsOnParry(InitFieldContext ctx) => ItemIdsOnParry(ctx);
			internal void InitTrapsDieOnAttack(InitFieldContext ctx) => TrapsDieOnAttack(ctx);
			internal void InitExplosionRadiusOnTrapDestroy(InitFieldContext ctx) => ExplosionRadiusOnTrapDestroy(ctx);
			internal void InitApplyBuffIdsOnSubCharacterArg0Hit(InitFieldContext ctx) => ApplyBuffIdsOnSubCharacterHit(ctx);
			internal void InitSubCharacterInitialGainItemIds(InitFieldContext ctx) => SubCharacterInitialGainItemIds(ctx);
			internal void InitInitialAddBuffArg0AndSetDuration(InitFieldContext ctx) => InitialAddBuffArg0AndSetDuration(ctx);
			internal void InitCreateSubCharacterOnMove(InitFieldContext ctx) => CreateSubCharacterOnMove(ctx);
			internal void InitCreateSubCharacterOnAttack(InitFieldContext ctx) => CreateSubCharacterOnAttack(ctx);
			internal void InitCreateSubCharacterOnDash(InitFieldContext ctx) => CreateSubCharacterOnDash(ctx);
			internal void InitSubCharacterArg0MaxCount(InitFieldContext ctx) => CreateSubCharacterArg0CopiesInRing(ctx);
			internal void InitExtendDurationOfBuffArg1OfSubCharacterArg0(InitFieldContext ctx) => ExtendDurationOfBuffArg1OfSubCharacterArg0(ctx);
			internal void InitItemIdsOnBuffTimeEnd(InitFieldContext ctx) => ItemIdsOnBuffTimeEnd(ctx);
			internal void InitGainItemIdsOnPickupArg0ReachArg1Count(InitFieldContext ctx) => GainItemIdsOnPickupArg0ReachArg1Count(ctx);
			internal void InitEveryArg0AttacksGainItemIds(InitFieldContext ctx) => EveryArg0AttacksGainItemIds(ctx);
			internal void InitRemoveThisBuffByPercentOnBattleStart(InitFieldContext ctx) => RemoveThisBuffByPercentOnBattleStart(ctx);
			internal void InitRemoveThisBuffOnAttack(InitFieldContext ctx) => RemoveThisBuffOnAttack(ctx);
			internal void InitGainItemIdsInArg0ChanceOnCritDamage(InitFieldContext ctx) => GainItemIdsInArg0ChanceOnCritDamage(ctx);
			internal void InitItemIdsOnStandArg0Seconds(InitFieldContext ctx) => ItemIdsOnStandArg0Seconds(ctx);
			internal void InitMostFarCritRate(InitFieldContext ctx) => MostFarCritRate(ctx);
			internal void InitMostNearCritRate(InitFieldContext ctx) => MostNearCritRate(ctx);
			internal void InitMostFarCritDamageMultiplier(InitFieldContext ctx) => MostFarCritDamageMultiplier(ctx);
			internal void InitAdditionalCritDamageByDistance(InitFieldContext ctx) => AdditionalCritDamageByDistance(ctx);
			internal void InitAdditionalCritRateByDistance(InitFieldContext ctx) => AdditionalCritRateByDistance(ctx);
			internal void InitAvoidanceRate(InitFieldContext ctx) => AvoidanceRate(ctx);
			internal void InitAttackArg0ChanceGainItemIds(InitFieldContext ctx) => AttackArg0ChanceGainItemIds(ctx);
			internal void InitItemEfficiency(InitFieldContext ctx) => ItemEfficiency(ctx);
			internal void InitRandomWeightMultiplyArg0Item(InitFieldContext ctx) => RandomWeightMultiplyArg0Item(ctx);
			internal void InitChangeLinkedItemsResonanceIdToFirstOne(InitFieldContext ctx) => ChangeLinkedItemsResonanceIdToFirstOne(ctx);
			internal void InitChangeLinkedItemsResonanceIdToWeapon(InitFieldContext ctx) => ChangeLinkedItemsResonanceIdToWeapon(ctx);
			internal void InitChangeNearbyItemsResonanceIdToMostOne(InitFieldContext ctx) => ChangeNearbyItemsResonanceIdToMostOne(ctx);
			internal void InitChangeNearbyItemsResonanceIdToConnectedOne(InitFieldContext ctx) => ChangeNearbyItemsResonanceIdToConnectedOne(ctx);
			internal void InitIncrDamageBasedOnArg0(InitFieldContext ctx) => IncrDamageBasedOnArg0(ctx);
			internal void InitRangeAttackHitRateFalloff(InitFieldContext ctx) => RangeAttackHitRateFalloff(ctx);
			internal void InitDisallowMonsterDropMoney(InitFieldContext ctx) => DisallowMonsterDropMoney(ctx);
			internal void InitDisallowBattleEndMoneyReward(InitFieldContext ctx) => DisallowBattleEndMoneyReward(ctx);
			internal void InitEnchantAroundItemIds(InitFieldContext ctx) => OnConnectSubItemEnchant(ctx);
			internal void InitEnchantItemIdsOnSeal(InitFieldContext ctx) => OnSealSlotConnectItemEnchant(ctx);
			internal void InitEnchantOnSealActive(InitFieldContext ctx) => ctx.item.onBuildConnectionEnchant.AddListener(new EnchantConnectionScope { self = ctx.item, va = ctx.configFieldValue }.EnchantConnection);
			internal void InitEnchantLinkedItemIds(InitFieldContext ctx) => OnSealSlotConnectParentItemEnchant(ctx);
			internal void InitEnchantItemIds(InitFieldContext ctx) => ctx.item.onBuildConnectionEnchant.AddListener(() => ctx.item.OnEnchantToItem(null, ctx.configFieldValue));
			internal void InitItemIdAtBattleStart(InitFieldContext ctx) => OnTakeSacrifice_EnterBattle(ctx);
			internal void InitItemIdAtInStage1(InitFieldContext ctx) => OnTakeSacrificeOnStageStart(ctx);
			internal void InitAmmoCost(InitFieldContext ctx) => OnTakeSubItem(ctx);
			internal void InitDropItemIdsOnHit(InitFieldContext ctx) => OnDropEmitProjectile(ctx);
			internal void InitRemoveItemsOnEmitProjectile(InitFieldContext ctx) => OnConsumeItemAfterDone(ctx);
			internal void InitImmuneKnockback(InitFieldContext ctx) => OnTakeAttackNoImpact(ctx);
			internal void InitIgnoreInvincibleOnApplyDamage(InitFieldContext ctx) => OnTakenAttackIgnoreInvincible(ctx);
			internal void InitHurtSoundIds(InitFieldContext ctx) => OnPlaySoundAfterTakenAttack(ctx);
			internal void InitDieSoundIds(InitFieldContext ctx) => OnPlaySoundOnDestroyed(ctx);
			internal void InitReflectProjectileOnAttack(InitFieldContext ctx) => OnDestroyEmitProjectile(ctx);
			internal void InitEnableMonsterBoostSystem(InitFieldContext ctx) => ctx.character.MaxHpPlusMonsterHpAndAtkPlusMonsterAtk();
			internal void InitMaxHp(InitFieldContext ctx) => OnChangeHPChangeEquippedField(ctx);
			internal void InitOnlyAllowedPowerupFields(InitFieldContext ctx) => ctx.equippedField.BanMove();
			internal void InitDisallowPowerupFields(InitFieldContext ctx) => DisallowPowerupEquippedItemsDefinedByItemPool(ctx);
			internal void InitRemoveThisItemOnCloseShop(InitFieldContext ctx) => RemoveOwnerItemWhenOpenShop(ctx);
			internal void InitExhaustionBasedOnDistanceFromItemId(InitFieldContext ctx) => TimeExhaustionWhenEquip(ctx);
			internal void InitHalveBasedOnDistanceFromItemId(InitFieldContext ctx) => HalfCooldownWhenEquip(ctx);
			internal void InitPowerupBasedOnDistanceFromItemId(InitFieldContext ctx) => PowerupWhenEquip(ctx);
			internal void InitBoostBasedOnDistanceFromItemId(InitFieldContext ctx) => BoostWhenEquip(ctx);
			internal void InitPowerupBasedOnHasEnchantmentItemCount(InitFieldContext ctx) => ctx.equippedField.MultiPowerupPerBagItemInGroup();
			internal void InitBoostBasedOnHasEnchantmentItemCount(InitFieldContext ctx) => ctx.equippedField.MultiBoostPerBagItemInGroup();
			internal void InitPowerupBasedOnInventoryResonanceItemCount(InitFieldContext ctx) => ctx.equippedField.MultiPowerupPerBagItemInteractWithRefinementRuneInGroup();
			internal void InitBoostBasedOnInventoryResonanceItemCount(InitFieldContext ctx) => ctx.equippedField.MultiBoostPerBagItemInteractWithRefinementRuneInGroup();
			internal void InitPowerupBasedOnEmptySlotCount(InitFieldContext ctx) => ctx.equippedField.MultiPowerupPerEmptyInventoryGridInAllDepth();
			internal void InitUpgradeStarByDestroyLinkedItem(InitFieldContext ctx) => MoveItemToOtherIfSettle(ctx);
			internal void InitUpgradeStarLinkedItemOnBattleEnd(InitFieldContext ctx) => UpgradeStarIfExistAdjacentTheSameItem(ctx);
			internal void InitUpgradeStarOnBattleEnd(InitFieldContext ctx) => UpgradeStarIfEquipped(ctx);
			internal void InitBecomeItemIdOnUpgradeToFullStar(InitFieldContext ctx) => UnboundSingleItemWhenMaxStar(ctx);
			internal void InitRewardItemIdsOnBattleEnd(InitFieldContext ctx) => DropItemsWhenSettle(ctx);
			internal void InitDestroyOnBattleEnd(InitFieldContext ctx) => DestroySelfWhenSettle(ctx);
			internal void InitRandomizeLinkedItemIdOnBattleEnd(InitFieldContext ctx) => ChangeItemRegardlessOfPoolWhenSettle(ctx);
			internal void InitBecomeLinkedItemOnBattleEnd(InitFieldContext ctx) => ChangeItemWhenSettle(ctx);
			internal void InitRemoveThisItemOnRestockShop(InitFieldContext ctx) => RemoveOwnerItemWhenBuy(ctx);
			internal void InitRemoveThisItemOnOpenShop(InitFieldContext ctx) => RemoveOwnerItemWhenEnterOrCloseShop(ctx);
			internal void InitDragAndDropToUseToUpgradeStarArg0(InitFieldContext ctx) => ctx.item.getDragAndDropToUseItemOptions = ctx.item.GetUpgradeStarActions(ctx.configFieldValue, ctx.GetGenericArgString(0));
			internal void InitDragAndDropToUseToChangePorts(InitFieldContext ctx) => ctx.item.getDragAndDropToUseItemOptions = ctx.item.GetRotatePortActions();
			internal void InitDragAndDropToUseToCopyToShop(InitFieldContext ctx) => CopyToShopWhenDragToIt(ctx);
			internal void InitDecreaseHalfPriceItemIds(InitFieldContext ctx) => MarketAssisstant(ctx);
			internal void InitIfHasEnchantId(InitFieldContext ctx) => CanApplySkillEquip(ctx);
			internal void InitAddArg0BasedOnItemCount(InitFieldContext ctx) => AddStringListLengthForEquipped(ctx);
			internal void InitHalveBasedOnItemCount(InitFieldContext ctx) => MultiplyHalfForEquipped(ctx);
			internal void InitPowerupBasedOnItemCount(InitFieldContext ctx) => PowerupForEquipped(ctx);
			internal void InitBoostBasedOnItemCount(InitFieldContext ctx) => BoostForEquipped(ctx);
			internal void InitHalveBasedOnNearbyItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.MultiplyAll(Math.Pow(0.5, a.selfItem?.GetNearbyItems(x => x?.IsInPool(a.field.valueString) ?? false)?.Count() ?? 0), null, true));
			internal void InitPowerupBasedOnItemsSold(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(SellCount(a)));
			internal void InitBoostBasedOnItemsSold(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.BoostAll(SellCount(a)));
			internal void InitPowerupBasedOnLinkedToThisItemCount(InitFieldContext ctx) => PowerupForChildPool(ctx);
			internal void InitBoostBasedOnLinkedToThisItemCount(InitFieldContext ctx) => BoostForChildPool(ctx);
			internal void InitPowerupBasedOnLinkedItemTotalStarCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(ParentsInPool(a).Sum(x => x.star)));
			internal void InitBoostBasedOnLinkedItemTotalStarCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.BoostAll(ParentsInPool(a).Sum(x => x.star)));
			internal void InitPowerupBasedOnLinkedItemTotalPrice(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(ParentsInPool(a).Sum(x => x.price)));
			internal void InitPowerupBasedOnSurroundingItemsTotalPrice(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(SurroundingInPool(a).Sum(x => x.price)));
			internal void InitPowerupBasedOnSurroundingItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(SurroundingInPool(a).Count()));
			internal void InitBoostBasedOnSurroundingItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.BoostAll(SurroundingInPool(a).Count()));
			internal void InitBoostBasedOnLinkedItemTotalPrice(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.BoostAll(ParentsInPool(a).Sum(x => x.price)));
			internal void InitPowerupBasedOnLinkedItemCount(InitFieldContext ctx) => PowerupForParentPool(ctx);
			internal void InitBoostBasedOnLinkedItemCount(InitFieldContext ctx) => BoostForParentPool(ctx);
			internal void InitPowerupBasedOnBuyItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(BuyCount(a)));
			internal void InitBoostBasedOnBuyItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.BoostAll(BuyCount(a)));
			internal void InitPowerupBasedOnSellItemCount(InitFieldContext ctx) => ctx.equippedField.OnPostEquip(a => a.PowerupAll(SellCount(a)));

			// the counts of the Lib_Unity ItemOnEquip* scripts, for a field of an item: those scripts hang on ctx.character, which an EquippedField has not
			static double SellCount(ItemPostEquipContext a) => a.selfItem?.ownerPlayerInventory?.itemSellCountDict?.TryGetValue(a.field.valueString) ?? 0;
			static double BuyCount(ItemPostEquipContext a) => a.selfItem?.ownerPlayerInventory?.itemBuyCountDict?.TryGetValue(a.field.valueString) ?? 0;
			static IEnumerable<Item> ParentsInPool(ItemPostEquipContext a) => a.selfItem?.GetParentItems(x => x?.IsInPool(a.field.valueString) ?? false) ?? Enumerable.Empty<Item>();
			static IEnumerable<Item> SurroundingInPool(ItemPostEquipContext a) => a.selfItem?.GetSurroundingItems(x => x?.IsInPool(a.field.valueString) ?? false) ?? Enumerable.Empty<Item>();

			internal void InitProjectileMuzzleSwingRotate(InitFieldContext ctx) => DoubleSubProjectile(ctx);
			internal void InitProjectileRandomWarp(InitFieldContext ctx) => WarpForProjectileEachRange(ctx);
			internal void InitPercentPowerupAllFields(InitFieldContext ctx) => PowerupForPassedVelocitySpeed(ctx);
			internal void InitProjectileSlowFast(InitFieldContext ctx) => MultiplyOscillationVelocity(ctx);
			internal void InitProjectileSplitCrossCount(InitFieldContext ctx) => DoubleTriangleProjectile(ctx);
			internal void InitProjectileFivePointedStar(InitFieldContext ctx) => DoubleSquareProjectile(ctx);
			internal void InitProjectileSpiralFly(InitFieldContext ctx) => DoubleSwirlProjectile(ctx);
			internal void InitProjectileSurroundQuadrangle(InitFieldContext ctx) => DoubleSpiralProjectile(ctx);
			internal void InitProjectileBecomeSlowSpeed(InitFieldContext ctx) => DampenProjectileVelocity(ctx);
			internal void InitProjectileSplitCount(InitFieldContext ctx) => MultiplySubProjectile(ctx);
			internal void InitEncirclingStrength(InitFieldContext ctx) => RotateForSubProjectile(ctx);
			internal void InitEnemyAddItemId(InitFieldContext ctx) => RearpawnEnemiesToSomeValue(ctx);
			internal void InitEnemyMobExtraCount(InitFieldContext ctx) => AddMobMaxExisting(ctx);
			internal void InitDashDistance(InitFieldContext ctx) => IncreaseDashDistance(ctx);
			internal void InitDashSpeed(InitFieldContext ctx) => IncreaseDashSpeed(ctx);
			internal void InitDashDuration(InitFieldContext ctx) => IncreaseDashDuration(ctx);
			internal void InitDashReadyDuration(InitFieldContext ctx) => DecreaseReadyDuration(ctx);
			internal void InitDashCooldownSpeed(InitFieldContext ctx) => IncreaseCooldownSpeed(ctx);
			internal void InitDashIsWarp(InitFieldContext ctx) => EnableWarpDash(ctx);
			internal void InitDashBackswingDuration(InitFieldContext ctx) => IncreaseBackswingDuration(ctx);
			internal void InitDashSoundId(InitFieldContext ctx) => ChangeDashSoundId(ctx);
			internal void InitInvincibleOnDashPerform(InitFieldContext ctx) => ReflectTakeDamageOnlyDash(ctx);
			internal void InitTakeDamageOnApplyDamage(InitFieldContext ctx) => AddTakeDamageOnNormalAttack(ctx);
			internal void InitDecreaseHpOnKill_remain1Hp(InitFieldContext ctx) => DecreaseHpOnKill(ctx);
			internal void InitDecreaseHpOnKill(InitFieldContext ctx) => DecreaseHpOnNormalAttack(ctx);
			internal void InitSmStateId(InitFieldContext ctx) => dict[ItemScripts.setCharacterState_onInit].init(ctx);
			internal void InitReduceTakeDamageByPercent(InitFieldContext ctx) => handlers.Init_damageSpellValueReducation_DamageReducation(ctx);
			internal void InitIncreaseTakeDamageByPercent(InitFieldContext ctx) => handlers.Init_damageSpellValueIncrease_DamageIncrease(ctx);
			internal void InitHealTargetOnApplyDamage(InitFieldContext ctx) => handlers.Init_damageSpellValueConvertToHeal_Convert(ctx);
			internal void InitProjectileFlySpeed(InitFieldContext ctx) => handlers.Init_attackArgsChangeToProjectileSpellValueFlyFaster_FlyFaster(ctx);
			internal void InitProjectileSnakeAmplitude(InitFieldContext ctx) => handlers.Init_projectileSpellValueWave_Wave(ctx);
			internal void InitProjectileTrackingAmplitude(InitFieldContext ctx) => handlers.Init_projectileSpellValueTowardsCharacterTarget_Towards(ctx);
			internal void InitProjectileReflectCount(InitFieldContext ctx) => handlers.Init_reflect_Reflect(ctx);
			internal void InitCreateEntityIdsOnDash(InitFieldContext ctx) => handlers.Init_dashEndCreateEntities_Create(ctx);
			internal void InitProjectilePenetrationCount(InitFieldContext ctx) => handlers.Init_penetration_Penetration(ctx);
			internal void InitAddBuffsBasedOnProjectilePenetrationCount(InitFieldContext ctx) => handlers.Init_penetrationBuffObtain_Obtain(ctx);
			internal void InitLightningTrajectoryAmplitude(InitFieldContext ctx) => handlers.Init_projectileSpellValueZigzag_Zigzag(ctx);
			internal void InitPickupRange(InitFieldContext ctx) => handlers.Init_itemPickupRadius_SyncRadius(ctx);
			internal void InitProjectileSpiralAmplitude(InitFieldContext ctx) => handlers.Init_projectileSpellValueCurve_Curve(ctx);
			internal void InitIsInvincible(InitFieldContext ctx) => handlers.Init_invincible_Invincible(ctx);
			internal void InitProjectileKnockbackForce(InitFieldContext ctx) => handlers.Init_projectileKnockback_Knockback(ctx);
			internal void InitPenetrationExtraDamageRate(InitFieldContext ctx) => handlers.Init_penetrationDamageIncrease_Increase(ctx);
			internal void InitReflectDamageModifier(InitFieldContext ctx) => handlers.Init_reflectDamageDecay_Decay(ctx);
			internal void InitParryProjectileCritRate(InitFieldContext ctx) => handlers.Init_parryCriticalRate_Critical(ctx);
			internal void InitSpawnUnitUponDeath(InitFieldContext ctx) => handlers.Init_dieCreateEntities_Create(ctx);
			internal void InitProjectileAngle(InitFieldContext ctx) => handlers.Init_attackArgsChangeToProjectileSpellValueAngle_Angle(ctx);
			internal void InitServantIds(InitFieldContext ctx) => handlers.Init_summon_SyncSub(ctx);
			internal void InitServantRegenSpeed(InitFieldContext ctx) => dict[ItemScripts.RespawnSubCharacterTimeByRcur_onInit].init(ctx);
			internal void InitContinuousTakePercentDamageFromBuffApplier(InitFieldContext ctx) => handlers.Init_dot_DOT(ctx);
			internal void InitContinuousHealthReduction(InitFieldContext ctx) => handlers.Init_damageOverTime_Damage(ctx);
			internal void InitContinuousHealthRecovery(InitFieldContext ctx) => handlers.Init_heal_Heal(ctx);
			internal void InitPercentHealthReductionOverTime(InitFieldContext ctx) => handlers.Init_envObjDot_DOT(ctx);
			internal void InitPercentHealthReductionOverTime_atLeastRemain1Hp(InitFieldContext ctx) => handlers.Init_hPLoss_Loss(ctx);
			internal void InitHealthReductionOverTime_atLeastRemain1Hp(InitFieldContext ctx) => handlers.Init_lost_Lost(ctx);
			internal void InitPercentHealthReductionOverTimeHideEffect(InitFieldContext ctx) => handlers.Init_hitRateLoss_Loss(ctx);
			internal void InitPercentHealthRecoveryOverTime(InitFieldContext ctx) => handlers.Init_hitRateHeal_Heal(ctx);
			internal void InitPercentSpellEnergyRecoveryOverTime(InitFieldContext ctx) => handlers.Init_hitRateManaRestore_Restore(ctx);
			internal void InitReduceHealingPercent(InitFieldContext ctx) => handlers.Init_debuffHealth_Health(ctx);
			internal void InitImmuneToNegativeStatus(InitFieldContext ctx) => handlers.Init_debuffHealth_Immune(ctx);
			internal void InitCriticalHealthRecoveryPercent(InitFieldContext ctx) => handlers.Init_nearDeath_Sustain(ctx);
			internal void InitCriticalHealthRecovery(InitFieldContext ctx) => handlers.Init_nearDeathByBuffValue_Sustain(ctx);
			internal void InitCannotAttack(InitFieldContext ctx) => handlers.Init_disableAttack_Disable(ctx);
			internal void InitExtraChipsFromEnemyKill(InitFieldContext ctx) => handlers.Init_killRewards_DropMoney(ctx);
			internal void InitDropItemsInArg0PercentOnKillEnemy(InitFieldContext ctx) => handlers.Init_killRewardsItem_Reward(ctx);
			internal void InitReduceStatusDurationSecondsOnKill(InitFieldContext ctx) => handlers.Init_killRewardsBuffObtain_Obtain(ctx);
			internal void InitProjectileAccuracy(InitFieldContext ctx) => handlers.Init_attackArgsAccuracySpellValue_Miss(ctx);
			internal void InitIncreaseNegativeStatusDurationPercent(InitFieldContext ctx) => dict[ItemScripts.ExtendRepaytimeByScalar_onInit].init(ctx);
			internal void InitDoubleDamageTakenChance(InitFieldContext ctx) => handlers.Init_takeDamageChanceDouble_Double(ctx);
			internal void InitDamageToHealthConversionPercent(InitFieldContext ctx) => handlers.Init_takeDamageConvertToHeal_Convert(ctx);
			internal void InitStatusIdOnDamage(InitFieldContext ctx) => EfSurgeOfSwallow(ctx);
			internal void InitStatusIdAtBattleStart(InitFieldContext ctx) => EfBattleStartApplyBuff(ctx);
			internal void InitPurifyStatusesAtBattleStart(InitFieldContext ctx) => EfConvertDebuffToBuff(ctx);
			internal void InitEnemyMobSpawnRateMultiplier(InitFieldContext ctx) => EfMobMaxExistingCountPlus(ctx);
			internal void InitFreeShopItemCount(InitFieldContext ctx) => EfFreeItemPrice(ctx);
			internal void InitShopWillAppearLowestStarItemsInInventory(InitFieldContext ctx) => dict[ItemScripts.ShopAppearPerWaveFor_onInit].init(ctx);
			internal void InitProjectilesFiredOnDamage(InitFieldContext ctx) => EfKillingSpawnBullet(ctx);
			internal void InitExtraGainPer100Chips(InitFieldContext ctx) => dict[ItemScripts.CountOfItemReward_onInit].init(ctx);
			internal void InitItemIdOnDamage(InitFieldContext ctx) => EfSurgeOfHp(ctx);
			internal void InitEquivalentItemsOnDamage(InitFieldContext ctx) => EfSurgeItem(ctx);
			internal void InitContinueConsumeMoney10AndGainArmor(InitFieldContext ctx) => EfAbsorbArmour(ctx);
			internal void InitAddMoneyInterestOnBattleEnd(InitFieldContext ctx) => EfDefenseGainOnStageClear(ctx);
			internal void InitProjectileRainCount(InitFieldContext ctx)
			{
				var s = new CircleAttackScope { self = ctx.character, va = ctx.numberVar, targetPositions = new List<Vector3>(), targetedColliders = new HashSet<Collider>() };
				s.va.Listen(s.self.onInjectAttackPrepare, s.BeforeAttack);
				s.va.Listen(s.self.onInjectAttackPerform, s.AfterAttack);
			}
			internal void InitAttackChargeTime(InitFieldContext ctx) => EfBulletPrepareDurationPlus(ctx);
			internal void InitAttackSustainDuration(InitFieldContext ctx) => EfBulletPerformSustainDurationPlus(ctx);
			internal void InitAttackSustainInterval(InitFieldContext ctx) => EfBulletPerformSustainIntervalPlus(ctx);
			internal void InitLeechOnKill(InitFieldContext ctx) => EfLifeStealOnKill(ctx);
			internal void InitLeech(InitFieldContext ctx) => EfLifeStealOnApplyCountGe1(ctx);
			internal void InitLeechPercent(InitFieldContext ctx) => EfLifeStealOnApplyPropDamage(ctx);
			internal void InitMasterLeechEfficiency(InitFieldContext ctx) => EfLifeStealOnApplyByOppositePropDamage(ctx);
			internal void InitIsSnakeFormation(InitFieldContext ctx) => EfLifeStealOnApplyByOppositePropDamageAlways(ctx);
			internal void InitRoamInViewOfTarget(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onProcessGetFollowPosition, new EnemyMoveToScope { self = ctx.character }.MoveTo);
			internal void InitConstantDamageOverTime(InitFieldContext ctx) => EfIntervalTakeDamage(ctx);
			internal void InitUmbilicalCableEfficiency(InitFieldContext ctx) => EfUmbilicalCordLifeDrain(ctx);
			internal void InitApplyStatusIdOnHit(InitFieldContext ctx) => EfApplyBuffsOnApplyDamage(ctx);
			internal void InitApplyStatusIdOnAttackerUponDamage(InitFieldContext ctx) => EfApplyBuffsOnTakeDamage(ctx);
			internal void InitCreateEntityIdOnTakeDamage(InitFieldContext ctx) => EfCreateEntitiesOnTakeDamage(ctx);
			internal void InitRotateMuzzleSpeedAroundCenter(InitFieldContext ctx) => EfEmitSubCharacter(ctx);
			internal void InitEscapeFromTarget(InitFieldContext ctx) => EfJumpToRandomPosition(ctx);
			internal void InitStatusIdOnCriticalHealth(InitFieldContext ctx) => EfWeaponBoostByNearDeath(ctx);
			internal void InitIncreaseDamageToGruntPercent(InitFieldContext ctx) => EfCollisionDamagePlusByEnemy(ctx);
			internal void InitCollisionDamage(InitFieldContext ctx) => EfCollisionDamagePlus(ctx);
			internal void InitSpawnServantInBattle(InitFieldContext ctx) => EfBattleStartEmitSubCharacter(ctx);
			internal void InitOrbitMaster(InitFieldContext ctx) => EfFollowByCircle(ctx);
			internal void InitColliderScale(InitFieldContext ctx) => EfEnlargeByPropertyPlus(ctx);
			internal void InitKillMobTurnToServant(InitFieldContext ctx) => KillMobTurnToServant(ctx);
			internal void InitServantModelEffectIds(InitFieldContext ctx) => ServantModelEffectIds(ctx);
			internal void InitServantAtk(InitFieldContext ctx) => ServantAtk(ctx);
			internal void InitServantAvoidanceRate(InitFieldContext ctx) => ServantAvoidanceRate(ctx);
			internal void InitServantMaxHp(InitFieldContext ctx) => ServantMaxHp(ctx);
			internal void InitServantCritRate(InitFieldContext ctx) => ServantCritRate(ctx);
			internal void InitServantCritDamageExtraMul(InitFieldContext ctx) => ServantCritDamageExtraMul(ctx);
			internal void InitServantDeathExplosionRadius(InitFieldContext ctx) => ServantDeathExplosionRadius(ctx);
			internal void InitApplyBuffIdsOnServantHit(InitFieldContext ctx) => ApplyBuffIdsOnServantHit(ctx);
			internal void InitMasterAddBuffIdsOnServantDeath(InitFieldContext ctx) => MasterAddBuffIdsOnServantDeath(ctx);
			internal void InitMasterAddItemIdsOnDie(InitFieldContext ctx) => MasterAddItemIdsOnDie(ctx);
			internal void InitMasterAddItemIdsOnKill(InitFieldContext ctx) => MasterAddItemIdsOnKill(ctx);
			internal void InitMasterAddItemIdSameCountWithAppliedDamage(InitFieldContext ctx) => MasterAddItemIdSameCountWithAppliedDamage(ctx);
			internal void InitDisablePeerIds(InitFieldContext ctx)
			{
				var s = new PeerVisibilityScope { self = ctx.character, va = ctx.groupedStringListVar };
				s.va.onChanged.AddListener(s.OnValueChanged);
				s.va.Listen(s.self.onCreatedPeer, s.OnPeerJoined);
			}
			internal void InitServantsAddBuffIdsOnServantDeath(InitFieldContext ctx) => ServantsAddBuffIdsOnServantDeath(ctx);
			internal void InitApplyBuffToAttackerOnServentTakeDamage(InitFieldContext ctx) => ApplyBuffToAttackerOnServantTakeDamage(ctx);
			internal void InitServantLeechForMasterOnKill(InitFieldContext ctx) => ServantLeechForMasterOnKill(ctx);
			internal void InitServantGainItemIdsOnKill(InitFieldContext ctx) => ServantGainItemIdsOnKill(ctx);
			internal void InitMasterGainItemIdsOnServantKill(InitFieldContext ctx) => MasterGainItemIdsOnServantKill(ctx);
			internal void InitServantLeech(InitFieldContext ctx) => ServantLeech(ctx);
			internal void InitContinuousHealing(InitFieldContext ctx) => ContinuousHealing(ctx);
			internal void InitExplosionDamageAfterHealing(InitFieldContext ctx) => ExplosionDamageAfterHealing(ctx);
			internal void InitContinueAddItemId(InitFieldContext ctx) => ContinueAddItemId(ctx);
			internal void InitItemIdsOnBuy(InitFieldContext ctx) => ItemIdsOnBuy(ctx);
			internal void InitContinueRemoveItemId(InitFieldContext ctx) => ContinueRemoveItemId(ctx);
			internal void InitRandomTeleportChanceOnDamage(InitFieldContext ctx) => RandomTeleportChanceOnDamage(ctx);
			internal void InitApplyBuffToServantsOverTime(InitFieldContext ctx) => ApplyBuffToServantsOverTime(ctx);
			internal void InitItemIdAfterHealing(InitFieldContext ctx) => ItemIdAfterHealing(ctx);
			internal void InitChainAttackDamageModifier(InitFieldContext ctx) => ChainAttackDamageModifier(ctx);
			internal void InitPersistentSpawnItemId(InitFieldContext ctx) => PersistentSpawnItemId(ctx);
			internal void InitDropItemIdUponBattleDeath(InitFieldContext ctx) => DropItemIdUponBattleDeath(ctx);
			internal void InitServantsDieWithMaster(InitFieldContext ctx) => ServantsDieWithMaster(ctx);
			internal void InitExplosionRadiusOnKill(InitFieldContext ctx) => ExplosionRadiusOnKill(ctx);
			internal void InitExplosionRadiusOnHit(InitFieldContext ctx) => ExplosionRadiusOnHit(ctx);
			internal void InitApplyStatusIdAfterExplosion(InitFieldContext ctx) => ApplyStatusIdAfterExplosion(ctx);
			internal void InitProjectilesShotFromKilledTarget(InitFieldContext ctx) => ProjectilesShotFromKilledTarget(ctx);
			internal void InitExplosionRadiusOnProjectileDestroy(InitFieldContext ctx) => ExplosionRadiusOnProjectileDestroy(ctx);
			internal void InitProjectileSplashFireballRange(InitFieldContext ctx) => ProjectileSplashFireballRange(ctx);
			internal void InitChanceToDoubleDamage(InitFieldContext ctx) => bodies.DoubleDamageChance(ctx);
			internal void InitArg0ConvertToArg1CountOnSettle(InitFieldContext ctx) => bodies.ConvertItemsOnSettle(ctx);
			internal void InitEnableLostMoneySystem(InitFieldContext ctx) => bodies.TrackLostMoney(ctx);
			internal void InitSpellEnergyRecoveryAtBattleEnd(InitFieldContext ctx) => bodies.RestoreMpOnBattleEnd(ctx);
			internal void InitPercentSpellEnergyRecoveryAtBattleEnd(InitFieldContext ctx) => bodies.RestoreMpRatioOnBattleEnd(ctx);
			internal void InitPercentSpellEnergyRecoveryAtBattleStart(InitFieldContext ctx) => bodies.RestoreMpRatioOnBattleStart(ctx);
			internal void InitItemIdOnDash(InitFieldContext ctx) => bodies.AddItemsOnDashStart(ctx);
			internal void InitItemIdAfterDash(InitFieldContext ctx) => bodies.AddItemsOnDashEnd(ctx);
			internal void InitItemIdAfterCollideEnemy(InitFieldContext ctx) => bodies.AddItemsOnCollisionDamage(ctx);
			internal void InitStaminaRecoverSpeed(InitFieldContext ctx) => bodies.RegenerateStamina(ctx);
			internal void InitItemIdOnFirstHit(InitFieldContext ctx) => bodies.AddItemsOnFirstMonsterHit(ctx);
			internal void InitItemIdOnKillingArg0Enemy(InitFieldContext ctx) => bodies.AddItemsOnKillMarkedTarget(ctx);
			internal void InitExplodeOnKillingArg0Enemy(InitFieldContext ctx) => bodies.ExplodeOnKillMarkedTarget(ctx);
			internal void InitItemIdOnStatusArg0ReachingArg1(InitFieldContext ctx) => bodies.AddItemsOnBuffCountReached(ctx);
			internal void InitItemIdOnComboGEArg0(InitFieldContext ctx) => bodies.AddItemsOnComboReached(ctx);
			internal void InitItemIdOnEveryComboArg0(InitFieldContext ctx) => bodies.AddItemsEveryComboStep(ctx);
			internal void InitChanceToApplyStatusArg0(InitFieldContext ctx) => bodies.ApplyBuffChanceOnDamage(ctx);
			internal void InitChainAttackCountForArg0(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onProcessProjectileHit, new ChainHitScope { arg0 = ctx.GetGenericArgString(0), self = ctx.character, va = ctx.numberVar }.OnProjectileHit);
			internal void InitItemIdPerEnemyKilledArg0(InitFieldContext ctx) => bodies.AddItemsEveryKills(ctx);
			internal void InitSpreadStatusArg1RangeOnHitArg0(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onProjectileHit, new HitBuffScope { arg0 = ctx.GetGenericArgString(0), arg1 = ctx.GetGenericArgString(1), self = ctx.character, va = ctx.numberVar, enemies = new List<Character>() }.OnProjectileHit);
			internal void InitSpreadBuffRangeOnHitArg0(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onProjectileHit, new HitSelfBuffScope { arg0 = ctx.GetGenericArgString(0), self = ctx.character, va = ctx.numberVar, enemies = new List<Character>() }.OnProjectileHit);
			internal void InitAdditionalDamagePercentToTargetWithArg0(InitFieldContext ctx) => bodies.BonusDamagePerTargetItemOnApply(ctx);
			internal void InitExtendDurationOfStatusArg0Percent(InitFieldContext ctx) => bodies.ExtendBuffDuration(ctx);
			internal void InitMaxStatusArg0(InitFieldContext ctx) => bodies.IncreaseBuffMaxCount(ctx);
			internal void InitApplyStatusArg1ToTargetsInRangeArg0OnDamage(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onTakeDamage, new DamagedBuffScope { self = ctx.character, arg0 = ctx.GetGenericArgNumber(0), arg1 = ctx.GetGenericArgString(1), va = ctx.numberVar, enemies = new List<Character>() }.OnDamaged);
			internal void InitItemIdEveryArg0Seconds(InitFieldContext ctx) => bodies.AddItemsOnInterval(ctx);
			internal void InitItemIdPeriodicallyEveryArg0Seconds(InitFieldContext ctx) => bodies.AddItemsOnIntervalSecondary(ctx);
			internal void InitSpellEnergyRecoveryPeriodicallyEveryArg0Seconds(InitFieldContext ctx) => bodies.RestoreMpOnInterval(ctx);
			internal void InitSustainRandomPlaceDropSupplyItem(InitFieldContext ctx)
			{
				var s = new DropAroundScope { self = ctx.character, va = ctx.groupedStringListVar };
				s.va.IntervalUpdate(s.self, 1, false, s.DropAround);
				s.va.Listen(s.self.onBattleEnd, s.ClearDroppedItems);
			}
			internal void InitSustainRandomPlaceDropSupplyBox(InitFieldContext ctx) => bodies.SpawnSupplyBoxes(ctx);
			internal void InitIsSupplyBox(InitFieldContext ctx)
			{
				var s = new SupplyBoxScope { self = ctx.character, enemies = new List<Character>() };
				var va = ctx.numberVar;
				va.Listen(s.self.onProcessTakeDamage, s.OnDamaged);
				va.Listen(s.self.onDie, s.DropAll);
				va.IntervalUpdate(s.self, 1, false, s.TakeSelfDamage);
			}
			internal void InitEnableMpBankSystem(InitFieldContext ctx) => bodies.ConvertToMpOnAttack(ctx);
			internal void InitApplyImpactToSurroundingEnemiesOnTakeDamage(InitFieldContext ctx) => ctx.numberVar.Listen(ctx.character.onTakeDamage, new ImpactOnDamagedScope { self = ctx.character, va = ctx.numberVar, enemies = new List<Character>() }.OnDamaged);
			internal void InitAdditionalDamagePercentBasedOnDistance(InitFieldContext ctx) => bodies.BonusDamageByRange(ctx);
			internal void InitAdditionalDamagePercentBasedOnSpeed(InitFieldContext ctx) => bodies.BonusDamageBySpeed(ctx);
			internal void InitMultiplyTargetArg0By(InitFieldContext ctx) => bodies.AmplifyTargetBuffOnHit(ctx);
			internal void InitAdditionalDamagePercentBasedOnComboCount(InitFieldContext ctx) => bodies.BonusDamageByCombo(ctx);
			internal void InitDashDamageRate(InitFieldContext ctx) => bodies.DashDamageBonus(ctx);
			internal void InitDashCritDamageMul(InitFieldContext ctx) => bodies.DashCriticalDamageBonus(ctx);
			internal void InitDashCritDamageRate(InitFieldContext ctx) => bodies.DashCriticalRateBonus(ctx);
			internal void InitDashApplyBuff(InitFieldContext ctx) => bodies.DashApplyBuffs(ctx);
			internal void InitDashProjectileImpact(InitFieldContext ctx) => bodies.DashProjectileHit(ctx);
			internal void InitDashProjectileExplosion(InitFieldContext ctx) => bodies.DashExplosionOnFirstHit(ctx);
			internal void InitDashProjectileSplit(InitFieldContext ctx) => bodies.DashSplitOnKill(ctx);
			internal void InitAttackPerformSustainEmitCount(InitFieldContext ctx) => bodies.SustainEmitCount(ctx);
			internal void InitBattleEndConsumeChipToRecoverHp(InitFieldContext ctx) => bodies.SettleMoneyToHp(ctx);
			internal void InitCritRate(InitFieldContext ctx) => bodies.CriticalRate(ctx);
			internal void InitIncrDamageBasedOnItemCount(InitFieldContext ctx) => bodies.DamagePerItemCount(ctx);
			internal void InitCritDamageExtraMul(InitFieldContext ctx) => bodies.CriticalDamageMultiplier(ctx);
			internal void InitIfCharacterIsId(InitFieldContext ctx) => bodies.RootInPoolCondition(ctx);
			internal void InitIfWeaponIsId(InitFieldContext ctx) => bodies.WeaponInPoolCondition(ctx);
			internal void InitIfLeftIsId(InitFieldContext ctx) => bodies.LeftNearbyInPoolCondition(ctx);
			internal void InitIfRightIsId(InitFieldContext ctx) => bodies.RightNearbyInPoolCondition(ctx);
			internal void InitIfUpIsId(InitFieldContext ctx) => bodies.UpNearbyInPoolCondition(ctx);
			internal void InitIfDownIsId(InitFieldContext ctx) => bodies.DownNearbyInPoolCondition(ctx);
			internal void InitIfLeftOrRightIsId(InitFieldContext ctx) => bodies.HorizontalNearbyInPoolCondition(ctx);
			internal void InitIfUpOrDownIsId(InitFieldContext ctx) => bodies.VerticalNearbyInPoolCondition(ctx);
			internal void InitIfItemIsId(InitFieldContext ctx) => bodies.InPoolCondition(ctx);
			internal void InitIfSacrificeIsId(InitFieldContext ctx) => bodies.SacrificeInPoolCondition(ctx);
			internal void InitIfNoAroundItemId(InitFieldContext ctx) => bodies.NoNearbyInPoolCondition(ctx);
			internal void InitIfAnyAroundItemId(InitFieldContext ctx) => bodies.AnyNearbyInPoolCondition(ctx);
			internal void InitIfAllAroundItemId(InitFieldContext ctx) => bodies.AllNearbyInPoolCondition(ctx);
			internal void InitRewardItemIdOnBattleEnd(InitFieldContext ctx) => bodies.AddItemsOnBattleEnd(ctx);
			internal void InitExtraDamageRateBasedOnTargetArg0Count(InitFieldContext ctx) => bodies.TargetItemCountProjectileDamage(ctx);
			internal void InitApplyingArg0BuffCount(InitFieldContext ctx) => bodies.BuffCountInPool(ctx);
			internal void InitAttackSpeed(InitFieldContext ctx) => bodies.AttackSpeed(ctx);
			internal void InitNearDeathAttackSpeed(InitFieldContext ctx) => bodies.NearDeathAttackSpeed(ctx);
			internal void InitAttackRange(InitFieldContext ctx) => bodies.AttackRange(ctx);
			internal void InitAtk(InitFieldContext ctx) => bodies.Atk(ctx);
			internal void InitIncrDamage(InitFieldContext ctx) => bodies.FlatDamage(ctx);
			internal void InitIncrPercentDamage(InitFieldContext ctx) => bodies.MaxHpDamage(ctx);
			internal void InitAtkBasedOnMaster(InitFieldContext ctx) => bodies.MasterWeaponAtk(ctx);
			internal void InitEnableComboSystem(InitFieldContext ctx) => bodies.ComboCounter(ctx);
			internal void InitAttackMpCost(InitFieldContext ctx) => bodies.MpCost(ctx);
			internal void InitIsZeroAttackMpCost(InitFieldContext ctx) => bodies.NoMpCost(ctx);
			internal void InitIncrDamageBasedOnCurMp(InitFieldContext ctx) => bodies.MpDamage(ctx);
			internal void InitIncrDamageBasedOnTargetArg0Count(InitFieldContext ctx) => bodies.TargetItemCountDamage(ctx);
			internal void InitIncrPercentDamageBasedOnTargetArg0Count(InitFieldContext ctx) => bodies.BonusDamagePerTargetItem(ctx);
			internal void InitProjectileId(InitFieldContext ctx) => dict[ItemScripts.damageToProjectile_onInit].init(ctx);
			internal void InitOnDie_dropMoney(InitFieldContext ctx) => dict[ItemScripts.enemyDropMoney_onInit].init(ctx);
			internal void InitOnDie_dropItems(InitFieldContext ctx) => dict[ItemScripts.enemyDropItems_onInit].init(ctx);
			internal void InitUseBossHpBar(InitFieldContext ctx)
			{
				var s = new BossHpBarScope { self = ctx.character, ctx = ctx };
				var va = ctx.numberVar;
				va.Listen(s.self.onInjectSpawnHpBarEffect, s.ShowBossHpBar);
				va.Listen(s.self.onBuffsChanged, s.RefreshBuffs);
				va.Listen(s.self.onDie, s.HideBossHpBar);
			}
			internal void InitProjectileEmitCount(InitFieldContext ctx)
			{
				var s = new MultiProjectileScope { va = ctx.numberVar, self = ctx.character };
				s.va.Listen(s.self.onProcessNewAttackArgs, s.AddEmitCount);
				s.va.Listen(s.self.onProcessAttack, s.ApplyDamageModifier);
			}
			internal void InitViewRange(InitFieldContext ctx) => dict[ItemScripts.visionCircle_onInit].init(ctx);
			internal void InitModelEffectIds(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.groupedStringListVar;
				va.onChanged.AddListener((v, last) =>
				{
					last?.Foreach(x => self.model?.RemoveEffect(x.key));
					v?.Foreach(x => self.model?.AddEffect(x.key));
				});
			}
			internal void InitBodyScale(InitFieldContext ctx) => dict[ItemScripts.setBodyRatioToValue_onInit].init(ctx);
			internal void InitProjectileRadius(InitFieldContext ctx) => dict[ItemScripts.AddProjectileRadius_onInit].init(ctx);
		}
	}
}
