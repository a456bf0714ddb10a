/*
 * Holds hundreds of public static FieldScript slots on the partial FieldScripts class, plus two
 * small internal numeric helpers. Arc turns a direction and a time value into a sideways sine
 * offset. TryGenerateIntegerPartAndFractional splits a possibly fractional amount into a whole
 * count, capped at a maximum, and the share each unit carries. No field is given a value here, so
 * each holds FieldScript's default until other code assigns it. Most fields have a one-line note
 * above them in a small notation (range, isBool, idList, sometimes joined with *), and the helpers
 * and the fields do not touch each other.
 */
using System;
using System.Linq;
using UnityEngine;
using GameCore;
using Color = UnityEngine.Color;
using Math = System.Math;

namespace GameContent
{
	public static partial class FieldScripts
	{
		/// <summary>
		/// Returns an offset perpendicular to dir whose signed length swings between -amount and
		/// +amount as t advances, with period 2*pi/frequency. A zero amount or a zero direction
		/// short-circuits to Vector3.zero without building a rotation. Only the direction of dir
		/// matters; its magnitude has no effect on the size of the result.
		/// </summary>
		internal static Vector3 Arc(Vector3 dir, float frequency, float amount, float t)
		{
			// This is an exact float comparison, so only an amount of exactly 0 takes this path; a
			// tiny nonzero amount still gives a tiny offset. A negative amount is accepted and
			// puts the swing on the opposite side.
			if (amount==0) return Vector3.zero;
			// Unity's Vector3 == compares approximately, so near-zero directions also return zero
			// here. This keeps a zero forward vector out of Quaternion.LookRotation, which cannot
			// build a facing from it.
			if (dir==Vector3.zero) return Vector3.zero;
			// The offset starts on local +X and is rotated so that local +Z faces dir, with world
			// up as the up hint, which makes it a sideways swing. Example: dir (1,0,0), frequency
			// 2, amount 10, t = pi/4 gives sin(pi/2)*10 = 10 on local +X, which the rotation maps
			// to world (0,0,-10).
			return Quaternion.LookRotation(dir) * new Vector3(Mathf.Sin(t*frequency) * amount, 0, 0);
		}
		/// <summary>
		/// Always returns a pair (count, countEach) with no success flag, and count * countEach
		/// reproduces inputCount whenever count is nonzero. While ceil(inputCount) is within
		/// maxCount, each positive unit carries at most 1. Once the cap applies, each unit carries
		/// more than 1. Examples: (2.5, 10) gives (3, 0.8333...), and (25, 10) gives (10, 2.5).
		/// </summary>
		internal static (int,double) TryGenerateIntegerPartAndFractional(double inputCount, int maxCount)
		{
			// Rounding up gives a leftover fraction its own unit, so 2.5 becomes 3 while 4.0 stays
			// 4. Math.Min then compares as doubles against maxCount before the cast to int. A
			// negative input rounds toward zero, so -1.5 gives -1.
			var count = (int)Math.Min(Math.Ceiling(inputCount), maxCount);
			// The original, unrounded input is divided, so the per-unit share absorbs both the
			// fraction and any clamping. With inputCount 0 the count is 0, and this double
			// division yields NaN instead of throwing. A negative maxCount with a positive input
			// gives a negative count and a negative share.
			var countEach = inputCount / (double)count;
			// The declared return type (int,double) has no element names, so callers see Item1 as
			// the whole count and Item2 as the per-unit share.
			return (count, countEach);
		}
		
		//range(-1,1)
		public static FieldScript field_continueRecoverArmorCount;
		//range(0,1)
		public static FieldScript field_continueRecoverArmorCountPercent;
		//range(0,1)
		public static FieldScript field_incrMpPercentOnTakeDamage;
		//isBool(0,1)
		public static FieldScript field_attackWithMaster;
		//isBool(0,1)
		public static FieldScript field_followMasterTarget;
		//range(2,10,2)
		public static FieldScript field_parrySplitCount;
		//range(10,100,10)
		public static FieldScript field_parryExplodeRange;
		//range(0.1,1)
		public static FieldScript field_parryProjectileExplodePower;
		//idList()
		public static FieldScript field_itemIdsOnParry;
		//isBool(0, 1)
		public static FieldScript field_trapsDieOnAttack;
		//range(1,100, 10)
		public static FieldScript field_explosionRadiusOnTrapDestroy;
		//idList()
		public static FieldScript field_applyBuffIdsOnSubCharacterArg0Hit;
		//idList()
		public static FieldScript field_subCharacterInitialGainItemIds;
		//idList(-1,1)
		public static FieldScript field_initialAddBuffArg0AndSetDuration;
		//idList()
		public static FieldScript field_createSubCharacterOnMove;
		//idList()
		public static FieldScript field_createSubCharacterOnAttack;
		//idList()
		public static FieldScript field_createSubCharacterOnDash;
		//range(0,4,1)
		public static FieldScript field_subCharacterArg0MaxCount;
		//range(0.1,1)
		public static FieldScript field_extendDurationOfBuffArg1OfSubCharacterArg0;
		//idList()
		public static FieldScript field_itemIdsOnBuffTimeEnd;
		//range(1,100,10)*range(1,10)
		public static FieldScript field_gainItemIdsOnPickupArg0ReachArg1Count;
		//idList(1,100,10)
		public static FieldScript field_everyArg0AttacksGainItemIds;
		//range(0.1,1)
		public static FieldScript field_removeThisBuffByPercentOnBattleStart;
		//isBool()
		public static FieldScript field_removeThisBuffOnAttack;
		//range(0.1,1)*idList()
		public static FieldScript field_gainItemIdsInArg0ChanceOnCritDamage;
		//idList(1,10,1)
		public static FieldScript field_itemIdsOnStandArg0Seconds;
		//range(0,1)
		public static FieldScript field_mostFarCritRate;
		//range(0,1)
		public static FieldScript field_mostNearCritRate;
		//range(1,10,1)
		public static FieldScript field_mostFarCritDamageMultiplier;
		//range(0,1)
		public static FieldScript field_additionalCritDamageByDistance;
		//range(0,1)
		public static FieldScript field_additionalCritRateByDistance;
		//range(0,0.5)
		public static FieldScript field_avoidanceRate;
		//range(0.05, 0.5)*idList()
		public static FieldScript field_attackArg0ChanceGainItemIds;
		//range(0.05,0.5,0.05)
		public static FieldScript field_itemEfficiency;
		//idList(1,10,1)
		public static FieldScript field_randomWeightMultiplyArg0Item;
		//isBool(0,1)
		public static FieldScript field_changeLinkedItemsResonanceIdToFirstOne;
		//isBool(0,1)
		public static FieldScript field_changeLinkedItemsResonanceIdToWeapon;
		//isBool(0,1)
		public static FieldScript field_changeNearbyItemsResonanceIdToMostOne;
		//isBool(0,1)
		public static FieldScript field_changeNearbyItemsResonanceIdToConnectedOne;
		//range(0.1,1)
		public static FieldScript field_incrDamageBasedOnArg0;
		//idList(0.5, 0.9, 0.05)
		public static FieldScript field_rangeAttackHitRateFalloff;
		//isBool(0,1)
		public static FieldScript field_disallowMonsterDropMoney;
		//isBool(0,1)
		public static FieldScript field_disallowBattleEndMoneyReward;
		//idList()
		public static FieldScript field_enchantAroundItemIds;
		//idList()
		public static FieldScript field_enchantItemIdsOnSeal;
		//isBool(0,1)
		public static FieldScript field_enchantOnSealActive;
		//idList()
		public static FieldScript field_enchantLinkedItemIds;
		//idList()
		public static FieldScript field_enchantItemIds;
		//idList()
		public static FieldScript field_itemIdAtBattleStart;
		//idList()
		public static FieldScript field_itemIdAtInStage1;
		//range(1,3,1)
		public static FieldScript field_ammoCost;
		//idList()
		public static FieldScript field_dropItemIdsOnHit;
		//idList()
		public static FieldScript field_removeItemsOnEmitProjectile;
		//isBool(0,1)
		public static FieldScript field_immuneKnockback;
		//isBool(0,1)
		public static FieldScript field_ignoreInvincibleOnApplyDamage;
		//idList()
		public static FieldScript field_hurtSoundIds;
		//idList()
		public static FieldScript field_dieSoundIds;
		//isBool(0,1)
		public static FieldScript field_reflectProjectileOnAttack;
		//range(100,400,50)
		public static FieldScript field_enableMonsterBoostSystem;
		//range(1,100,10)
		public static FieldScript field_maxHp;
		//idList()
		public static FieldScript field_onlyAllowedPowerupFields;
		//idList()
		public static FieldScript field_disallowPowerupFields;
		//isBool(0,1)
		public static FieldScript field_removeThisItemOnCloseShop;
		//range(0.05,0.5,0.05)*range(1,5)
		public static FieldScript field_exhaustionBasedOnDistanceFromItemId;
		//range(0.1,0.5,0.05)*range(1,5)
		public static FieldScript field_halveBasedOnDistanceFromItemId;
		//range(0.1,0.5,0.05)*range(1,5)
		public static FieldScript field_powerupBasedOnDistanceFromItemId;
		//range(0.1,0.5,0.05)*range(1,5)
		public static FieldScript field_boostBasedOnDistanceFromItemId;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnHasEnchantmentItemCount;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnHasEnchantmentItemCount;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnInventoryResonanceItemCount;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnInventoryResonanceItemCount;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnEmptySlotCount;
		//isBool(0,1)
		public static FieldScript field_upgradeStarByDestroyLinkedItem;
		//range(1,5,1)
		public static FieldScript field_upgradeStarLinkedItemOnBattleEnd;
		//range(1,5,1)
		public static FieldScript field_upgradeStarOnBattleEnd;
		//idList()
		public static FieldScript field_becomeItemIdOnUpgradeToFullStar;
		//idList()
		public static FieldScript field_rewardItemIdsOnBattleEnd;
		//isBool(0,1)
		public static FieldScript field_destroyOnBattleEnd;
		//range(0.1,1)
		public static FieldScript field_randomizeLinkedItemIdOnBattleEnd;
		//isBool()
		public static FieldScript field_becomeLinkedItemOnBattleEnd;
		//isBool(0,1)
		public static FieldScript field_removeThisItemOnRestockShop;
		//isBool(0,1)
		public static FieldScript field_removeThisItemOnOpenShop;
		//isBool()
		public static FieldScript field_dragAndDropToUseToUpgradeStarArg0;
		//isBool(0,1)
		public static FieldScript field_dragAndDropToUseToChangePorts;
		//idList()
		public static FieldScript field_dragAndDropToUseToCopyToShop;
		//idList()
		public static FieldScript field_decreaseHalfPriceItemIds;
		//idList()*idList()
		public static FieldScript field_ifHasEnchantId;
		//range(10,50,10)
		public static FieldScript field_addArg0BasedOnItemCount;
		//range(-0.5,-0.1,0.05)*range(3,5)
		public static FieldScript field_halveBasedOnItemCount;
		//range(0.1,0.5,0.05)*range(3,5)
		public static FieldScript field_powerupBasedOnItemCount;
		//idList(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnItemCount;
		//range(-0.5,-0.1)
		public static FieldScript field_halveBasedOnNearbyItemCount;
		//range(0.1,0.5,0.05)*range(3,5)
		public static FieldScript field_powerupBasedOnItemsSold;
		//idList(0.1,0.5,0.05)*range(3,5)
		public static FieldScript field_boostBasedOnItemsSold;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnLinkedToThisItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnLinkedToThisItemCount;
		//range(0.1,0.5,0.05)*range(1,5)
		public static FieldScript field_powerupBasedOnLinkedItemTotalStarCount;
		//range(0.1,0.5,0.05)*range(1,5)
		public static FieldScript field_boostBasedOnLinkedItemTotalStarCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnLinkedItemTotalPrice;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnSurroundingItemsTotalPrice;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnSurroundingItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnSurroundingItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnLinkedItemTotalPrice;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnLinkedItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnLinkedItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnBuyItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_boostBasedOnBuyItemCount;
		//range(0.1,0.5,0.05)
		public static FieldScript field_powerupBasedOnSellItemCount;
		//range(10,100,10)
		public static FieldScript field_projectileMuzzleSwingRotate;
		//range(10,100,10)
		public static FieldScript field_projectileRandomWarp;
		//range(0,1,2)
		public static FieldScript field_percentPowerupAllFields;
		//range(0.1,1,0.1)
		public static FieldScript field_projectileSlowFast;
		//range(2,10,2)
		public static FieldScript field_projectileSplitCrossCount;
		//isBool(0,1)
		public static FieldScript field_projectileFivePointedStar;
		//range(10,50,10)*range(5,10,1), 2~100, -50~50
		public static FieldScript field_projectileSpiralFly;
		//isBool(0,1)
		public static FieldScript field_projectileSurroundQuadrangle;
		//range(10,50,10)
		public static FieldScript field_projectileBecomeSlowSpeed;
		//range(2,10,2)
		public static FieldScript field_projectileSplitCount;
		//range(0.1,1,0.1)
		public static FieldScript field_encirclingStrength;
		//idList()
		public static FieldScript field_enemyAddItemId;
		//range(2,10,2)
		public static FieldScript field_enemyMobExtraCount;
		//range(10,50,10)
		public static FieldScript field_dashDistance;
		//range(100,500,50)
		public static FieldScript field_dashSpeed;
		/// <summary>0.05~0.5</summary>
		public static FieldScript field_dashDuration;
		/// <summary>0.05~0.5</summary>
		public static FieldScript field_dashReadyDuration;
		/// <summary>0.1~1</summary>
		public static FieldScript field_dashCooldownSpeed;
		/// <summary>0,1</summary>
		public static FieldScript field_dashIsWarp;
		/// <summary>
		/// Each of its dash neighbours has a summary with a value hint, but this field has none, so
		/// its expected range is not recorded here.
		/// </summary>
		public static FieldScript field_dashBackswingDuration;
		/// <summary>Sound</summary>
		public static FieldScript field_dashSoundId;
		/// <summary>0~1</summary>
		public static FieldScript field_invincibleOnDashPerform;
		//range(1,100,10)
		public static FieldScript field_takeDamageOnApplyDamage;
		//range(1,100,10)
		public static FieldScript field_decreaseHpOnKill_remain1Hp;
		//idList()
		public static FieldScript field_decreaseHpOnKill;
		//idList()
		public static FieldScript field_smStateId;
		//range(0.1,0.5)
		public static FieldScript field_reduceTakeDamageByPercent;
		/// <summary>
		/// Declared without a note right after field_reduceTakeDamageByPercent. The two are
		/// independent slots, and nothing in this class ties one's value to the other's.
		/// </summary>
		public static FieldScript field_increaseTakeDamageByPercent;
		//range(0.1,1)
		public static FieldScript field_healTargetOnApplyDamage;
		//range(300,1000,100)
		public static FieldScript field_projectileFlySpeed;
		//range(10,50,10)
		public static FieldScript field_projectileSnakeAmplitude;
		//range(10,50,10)
		public static FieldScript field_projectileTrackingAmplitude;
		//range(2,10,2)
		public static FieldScript field_projectileReflectCount;
		//idList()
		public static FieldScript field_createEntityIdsOnDash;
		//range(2,10,2)
		public static FieldScript field_projectilePenetrationCount;
		//idList()
		public static FieldScript field_addBuffsBasedOnProjectilePenetrationCount;
		//range(30,300,20)
		public static FieldScript field_lightningTrajectoryAmplitude;
		//range(20,200,20)
		public static FieldScript field_pickupRange;
		//range(10,50,10)
		public static FieldScript field_projectileSpiralAmplitude;
		//range(-1,1)
		public static FieldScript field_isInvincible;
		//range(100,1000,100)
		public static FieldScript field_projectileKnockbackForce;
		//range(0.1,1)
		public static FieldScript field_penetrationExtraDamageRate;
		//range(0.1,1,0.1)
		public static FieldScript field_reflectDamageModifier;
		//range(0.1,1)
		public static FieldScript field_parryProjectileCritRate;
		//idList()
		public static FieldScript field_spawnUnitUponDeath;
		//range(10,180,10)
		public static FieldScript field_projectileAngle;
		/// <summary>
		/// This run of five fields has no notes. Every field in the class is public, static and not
		/// readonly, so any code can replace it at any time, and each replacement is seen by every
		/// reader of FieldScripts.
		/// </summary>
		public static FieldScript field_servantIds;
		public static FieldScript field_servantRegenSpeed;
		public static FieldScript field_continuousTakePercentDamageFromBuffApplier;
		public static FieldScript field_continuousHealthReduction;
		public static FieldScript field_continuousHealthRecovery;
		//range(0.01,0.1,0.01)
		public static FieldScript field_percentHealthReductionOverTime;
		//range(0.01,0.1,0.01)
		public static FieldScript field_percentHealthReductionOverTime_atLeastRemain1Hp;
		//range(1,20,1)
		public static FieldScript field_healthReductionOverTime_atLeastRemain1Hp;
		//range(0.05,0.5,0.05)
		public static FieldScript field_percentHealthReductionOverTimeHideEffect;
		//range(0.01,0.2,0.01)
		public static FieldScript field_percentHealthRecoveryOverTime;
		//range(0.01,0.2,0.01)
		public static FieldScript field_percentSpellEnergyRecoveryOverTime;
		//range()
		public static FieldScript field_reduceHealingPercent;
		//range()
		public static FieldScript field_immuneToNegativeStatus;
		//range()
		public static FieldScript field_criticalHealthRecoveryPercent;
		//range()
		public static FieldScript field_criticalHealthRecovery;
		//range()
		public static FieldScript field_cannotAttack;
		//range()
		public static FieldScript field_extraChipsFromEnemyKill;
		//range()
		public static FieldScript field_dropItemsInArg0PercentOnKillEnemy;
		//range()
		public static FieldScript field_reduceStatusDurationSecondsOnKill;
		//range(0.1,0.5,0.1)
		public static FieldScript field_projectileAccuracy;
		//range(0.2,0.5,0.1)
		public static FieldScript field_increaseNegativeStatusDurationPercent;
		//range(0.1,0.5,0.1)
		public static FieldScript field_doubleDamageTakenChance;
		//range(0.1,0.5,0.1)
		public static FieldScript field_damageToHealthConversionPercent;
		//range()
		public static FieldScript field_statusIdOnDamage;
		//range()
		public static FieldScript field_statusIdAtBattleStart;
		//range()
		public static FieldScript field_purifyStatusesAtBattleStart;
		//range()
		/// <summary>x1.5</summary>
		public static FieldScript field_enemyMobSpawnRateMultiplier;
		//range(1,9,2)
		public static FieldScript field_freeShopItemCount;
		/// <summary>
		/// Has no note of its own. The 7,10,13 summary that follows is a doc comment on
		/// field_projectilesFiredOnDamage, not on this field.
		/// </summary>
		public static FieldScript field_shopWillAppearLowestStarItemsInInventory;
		/// <summary>7,10,13</summary>
		public static FieldScript field_projectilesFiredOnDamage;
		/// <summary>0.1,0.5,1</summary>
		public static FieldScript field_extraGainPer100Chips;
		/// <summary>
		/// From here to field_addMoneyInterestOnBattleEnd the fields have no notes. The next
		/// summary attaches only to field_projectileRainCount.
		/// </summary>
		public static FieldScript field_itemIdOnDamage;
		public static FieldScript field_equivalentItemsOnDamage;
		public static FieldScript field_continueConsumeMoney10AndGainArmor;
		public static FieldScript field_addMoneyInterestOnBattleEnd;
		/// <summary>7,10,13</summary>
		public static FieldScript field_projectileRainCount;
		/// <summary>1,2,3</summary>
		public static FieldScript field_attackChargeTime;
		/// <summary>1,2,3</summary>
		public static FieldScript field_attackSustainDuration;
		/// <summary>0.1,0.5,1</summary>
		public static FieldScript field_attackSustainInterval;
		/// <summary>
		/// Nine fields with no value notes follow, so the kind of value each expects is not
		/// recorded in this class.
		/// </summary>
		public static FieldScript field_leechOnKill;
		public static FieldScript field_leech;
		public static FieldScript field_leechPercent;
		public static FieldScript field_masterLeechEfficiency;
		public static FieldScript field_isSnakeFormation;
		public static FieldScript field_roamInViewOfTarget;
		public static FieldScript field_constantDamageOverTime;
		public static FieldScript field_umbilicalCableEfficiency;
		public static FieldScript field_applyStatusIdOnHit;
		//range()
		public static FieldScript field_applyStatusIdOnAttackerUponDamage;
		/// <summary>
		/// The //range() note above belongs visually to field_applyStatusIdOnAttackerUponDamage
		/// only; this field and the next three have none.
		/// </summary>
		public static FieldScript field_createEntityIdOnTakeDamage;
		public static FieldScript field_rotateMuzzleSpeedAroundCenter;
		public static FieldScript field_escapeFromTarget;
		public static FieldScript field_statusIdOnCriticalHealth;
		//range()
		public static FieldScript field_increaseDamageToGruntPercent;
		/// <summary>
		/// Five bare fields follow, and the //range() notes resume with
		/// field_servantModelEffectIds.
		/// </summary>
		public static FieldScript field_collisionDamage;
		public static FieldScript field_spawnServantInBattle;
		public static FieldScript field_orbitMaster;
		public static FieldScript field_colliderScale;
		public static FieldScript field_killMobTurnToServant;
		//range()
		public static FieldScript field_servantModelEffectIds;
		//range()
		public static FieldScript field_servantAtk;
		//range()
		public static FieldScript field_servantAvoidanceRate;
		//range()
		public static FieldScript field_servantMaxHp;
		//range()
		public static FieldScript field_servantCritRate;
		//range()
		public static FieldScript field_servantCritDamageExtraMul;
		/// <summary>
		/// The run of annotated servant fields ends with field_servantCritDamageExtraMul; this
		/// field and the next six are declared without notes.
		/// </summary>
		public static FieldScript field_servantDeathExplosionRadius;
		public static FieldScript field_applyBuffIdsOnServantHit;
		public static FieldScript field_masterAddBuffIdsOnServantDeath;
		public static FieldScript field_masterAddItemIdsOnDie;
		public static FieldScript field_masterAddItemIdsOnKill;
		public static FieldScript field_masterAddItemIdSameCountWithAppliedDamage;
		public static FieldScript field_disablePeerIds;
		//range()
		public static FieldScript field_servantsAddBuffIdsOnServantDeath;
		public static FieldScript field_applyBuffToAttackerOnServentTakeDamage;
		public static FieldScript field_servantLeechForMasterOnKill;
		public static FieldScript field_servantGainItemIdsOnKill;
		public static FieldScript field_masterGainItemIdsOnServantKill;
		//range()
		public static FieldScript field_servantLeech;
		//range()
		public static FieldScript field_continuousHealing;
		//range()
		public static FieldScript field_explosionDamageAfterHealing;
		//range()
		public static FieldScript field_continueAddItemId;
		/// <summary>
		/// Starts the longest unannotated stretch in the class: thirty-six fields in a row, ending
		/// at field_spreadBuffRangeOnHitArg0.
		/// </summary>
		public static FieldScript field_itemIdsOnBuy;
		public static FieldScript field_continueRemoveItemId;
		public static FieldScript field_randomTeleportChanceOnDamage;
		public static FieldScript field_applyBuffToServantsOverTime;
		public static FieldScript field_itemIdAfterHealing;
		public static FieldScript field_chainAttackDamageModifier;
		public static FieldScript field_persistentSpawnItemId;
		public static FieldScript field_dropItemIdUponBattleDeath;
		public static FieldScript field_servantsDieWithMaster;
		public static FieldScript field_explosionRadiusOnKill;
		public static FieldScript field_explosionRadiusOnHit;
		public static FieldScript field_applyStatusIdAfterExplosion;
		public static FieldScript field_projectilesShotFromKilledTarget;
		public static FieldScript field_explosionRadiusOnProjectileDestroy;
		public static FieldScript field_projectileSplashFireballRange;
		public static FieldScript field_chanceToDoubleDamage;
		public static FieldScript field_arg0ConvertToArg1CountOnSettle;
		public static FieldScript field_enableLostMoneySystem;
		public static FieldScript field_spellEnergyRecoveryAtBattleEnd;
		public static FieldScript field_percentSpellEnergyRecoveryAtBattleEnd;
		public static FieldScript field_percentSpellEnergyRecoveryAtBattleStart;
		public static FieldScript field_itemIdOnDash;
		public static FieldScript field_itemIdAfterDash;
		public static FieldScript field_itemIdAfterCollideEnemy;
		public static FieldScript field_staminaRecoverSpeed;
		public static FieldScript field_itemIdOnFirstHit;
		public static FieldScript field_itemIdOnKillingArg0Enemy;
		public static FieldScript field_explodeOnKillingArg0Enemy;
		public static FieldScript field_itemIdOnStatusArg0ReachingArg1;
		public static FieldScript field_itemIdOnComboGEArg0;
		public static FieldScript field_itemIdOnEveryComboArg0;
		public static FieldScript field_chanceToApplyStatusArg0;
		public static FieldScript field_chainAttackCountForArg0;
		public static FieldScript field_itemIdPerEnemyKilledArg0;
		public static FieldScript field_spreadStatusArg1RangeOnHitArg0;
		public static FieldScript field_spreadBuffRangeOnHitArg0;
		/// <summary>1,5,10</summary>
		public static FieldScript field_additionalDamagePercentToTargetWithArg0;
		/// <summary>
		/// The 1,5,10 summary above attaches only to field_additionalDamagePercentToTargetWithArg0;
		/// this field and the next two have none.
		/// </summary>
		public static FieldScript field_extendDurationOfStatusArg0Percent;
		public static FieldScript field_maxStatusArg0;
		public static FieldScript field_applyStatusArg1ToTargetsInRangeArg0OnDamage;
		/// <summary>1,5,10</summary>
		public static FieldScript field_itemIdEveryArg0Seconds;
		/// <summary>5,10,15</summary>
		public static FieldScript field_itemIdPeriodicallyEveryArg0Seconds;
		/// <summary>3,5,7</summary>
		public static FieldScript field_spellEnergyRecoveryPeriodicallyEveryArg0Seconds;
		/// <summary>
		/// After the three summaries on the periodic fields above, eight fields without notes run
		/// down to field_multiplyTargetArg0By.
		/// </summary>
		public static FieldScript field_sustainRandomPlaceDropSupplyItem;
		public static FieldScript field_sustainRandomPlaceDropSupplyBox;
		public static FieldScript field_isSupplyBox;
		public static FieldScript field_enableMpBankSystem;
		public static FieldScript field_applyImpactToSurroundingEnemiesOnTakeDamage;
		public static FieldScript field_additionalDamagePercentBasedOnDistance;
		public static FieldScript field_additionalDamagePercentBasedOnSpeed;
		public static FieldScript field_multiplyTargetArg0By;
		/// <summary>2,5,10</summary>
		public static FieldScript field_additionalDamagePercentBasedOnComboCount;
		/// <summary>2,5,10</summary>
		public static FieldScript field_dashDamageRate;
		/// <summary>
		/// The 2,5,10 summary just above documents field_dashDamageRate. The six dash fields from
		/// here to field_dashProjectileSplit carry no hint.
		/// </summary>
		public static FieldScript field_dashCritDamageMul;
		public static FieldScript field_dashCritDamageRate;
		public static FieldScript field_dashApplyBuff;
		public static FieldScript field_dashProjectileImpact;
		public static FieldScript field_dashProjectileExplosion;
		public static FieldScript field_dashProjectileSplit;
		public static FieldScript field_attackPerformSustainEmitCount;
		public static FieldScript field_battleEndConsumeChipToRecoverHp;
		public static FieldScript field_critRate;
		public static FieldScript field_incrDamageBasedOnItemCount;
		public static FieldScript field_critDamageExtraMul;
		/// <summary>idList()*idList(arg2,arg3)else(arg0,arg1)</summary>
		public static FieldScript field_ifCharacterIsId;
		/// <summary>
		/// The argument-layout summary appears only on field_ifCharacterIsId and
		/// field_ifLeftOrRightIsId; this field and the other if...IsId fields have none of their
		/// own.
		/// </summary>
		public static FieldScript field_ifWeaponIsId;
		public static FieldScript field_ifLeftIsId;
		public static FieldScript field_ifRightIsId;
		public static FieldScript field_ifUpIsId;
		public static FieldScript field_ifDownIsId;
		/// <summary>idList()*idList(arg2,arg3)else(arg0,arg1)</summary>
		public static FieldScript field_ifLeftOrRightIsId;
		public static FieldScript field_ifUpOrDownIsId;
		public static FieldScript field_ifItemIsId;
		/// <summary>idList(0.1,0.5)</summary>
		public static FieldScript field_ifSacrificeIsId;
		/// <summary>
		/// Has no summary, while the two fields just below it, field_ifAnyAroundItemId and
		/// field_ifAllAroundItemId, each have one.
		/// </summary>
		public static FieldScript field_ifNoAroundItemId;
		/// <summary>idList(0.1,0.5)</summary>
		public static FieldScript field_ifAnyAroundItemId;
		/// <summary>idList(0.1,0.5)</summary>
		public static FieldScript field_ifAllAroundItemId;
		public static FieldScript field_rewardItemIdOnBattleEnd;
		//range()
		public static FieldScript field_extraDamageRateBasedOnTargetArg0Count;
		/// <summary>
		/// Sits right after field_extraDamageRateBasedOnTargetArg0Count, the last //range() note
		/// before the bare run that continues to field_incrPercentDamage.
		/// </summary>
		public static FieldScript field_applyingArg0BuffCount;
		public static FieldScript field_attackSpeed;
		public static FieldScript field_nearDeathAttackSpeed;
		public static FieldScript field_attackRange;
		public static FieldScript field_atk;
		public static FieldScript field_incrDamage;
		public static FieldScript field_incrPercentDamage;
		/// <summary>(0.1,0.5)</summary>
		public static FieldScript field_atkBasedOnMaster;
		/// <summary>
		/// Bare run from here to field_incrDamageBasedOnCurMp. The summary after it documents
		/// field_incrDamageBasedOnTargetArg0Count.
		/// </summary>
		public static FieldScript field_enableComboSystem;
		public static FieldScript field_attackMpCost;
		public static FieldScript field_isZeroAttackMpCost;
		public static FieldScript field_incrDamageBasedOnCurMp;
		/// <summary>idList(0.1,0.5), side(any|close|far)</summary>
		public static FieldScript field_incrDamageBasedOnTargetArg0Count;
		/// <summary>
		/// Has no summary, unlike field_incrDamageBasedOnTargetArg0Count just above it.
		/// </summary>
		public static FieldScript field_incrPercentDamageBasedOnTargetArg0Count;
		public static FieldScript field_projectileId;
		public static FieldScript field_OnDie_dropMoney;
		public static FieldScript field_OnDie_dropItems;
		public static FieldScript field_useBossHpBar;
		public static FieldScript field_projectileEmitCount;
		public static FieldScript field_viewRange;
		/// <summary>
		/// Last field outside the world-len region. The two fields inside that region are the only
		/// members of the class wrapped in a #region.
		/// </summary>
		public static FieldScript field_modelEffectIds;
		#region world-len
		/// <summary>idList()*range(0.8,1.2)*range(0.8,1.2)</summary>
		public static FieldScript field_bodyScale;
		/// <summary>bodyMesh(0.1,1.2)*idList()</summary>
		public static FieldScript field_projectileRadius;
		#endregion
	}
}
