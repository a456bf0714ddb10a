/*
 * Supplies static field-script handlers. Each handler takes an InitFieldContext and attaches
 * behaviour to game events: shop restocks, equip checks, post-equip stat passes, projectile
 * emission and updates, dash setup, damage, kills and stage spawns. Most post-equip handlers count
 * something about the item or inventory (matching item counts, child or parent counts, price,
 * star) and feed that number into MultiplyAll, PowerupAll or BoostAll on the event args.
 * Projectile handlers keep per-projectile state (last turn or warp range, turn direction) in
 * variables from GetOrCreateVar, so each projectile tracks its own progress. Dash handlers adjust
 * the new dash args by the context's number or string variable and return them.
 */
using System;
using System.Linq;
using UnityEngine;
using GameCore;
using Random = UnityEngine.Random;

#pragma warning disable 1591
namespace GameContent
{
	public static partial class FieldScripts
	{
		/// <summary>
		/// On each shop restock, halves the price of every slotted item whose type matches the
		/// grouped string list. A null slot list is treated as empty, and slots without items are
		/// skipped. The slots are returned unchanged, and the halving is added as a listener on
		/// each matching item's price pass.
		/// </summary>
		public static void MarketAssisstant(InitFieldContext ctx)
		{
			var self = ctx.playerCharacter;
			var listVar = ctx.groupedStringListVar;
			listVar.Listen(self.onRestockProcessShopSlots, shopSlots =>
			{
				foreach (var slot in shopSlots.EmptyIfNull())
				{
					if (slot?.item is not null && slot.item.IsAnyType(listVar))
					{
						slot.item.onProcessPrice.AddListener(pr => pr * 0.5);
					}
				}
				return shopSlots;
			});
		}

		/// <summary>
		/// Sets canEquip to true only when at least one enchant source item is in the pool named by
		/// the field's string. The trailing == true makes any null along the chain count as false.
		/// </summary>
		public static void CanApplySkillEquip(InitFieldContext initCtx)
		{
			var ctx = initCtx.itemFieldConditionEquipContext;
			ctx.canEquip = ctx.item?.enchantFromItems?.Any(x => x?.sourceItem?.IsInPool(ctx?.field?.valueString) == true) == true;
		}

		/// <summary>
		/// After equip, counts each listed key in the owner's inventory and weights it by the
		/// entry's count. For example, entries (A,2) and (B,1) with 3 A and 1 B give 3*2+1*1 = 7.
		/// The sum is added under the name from genericArg0String. An entry with no owner inventory
		/// contributes 0.
		/// </summary>
		public static void AddStringListLengthForEquipped(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			var arg0 = ctx.genericArg0String;
			field.postEquip.AddListener(args =>
			{
				var listVar = field.valueGroupedStringList;
				var sumNum = listVar?.SumSafe(x => args.selfItem?.ownerPlayerInventory?.GetItemCount(x.key) * x.count ?? 0, 0) ?? 0;
				args.AddEquippedNumber(arg0, sumNum);
			});
		}

		/// <summary>
		/// Multiplies everything by 0.5 raised to the number of pool items owned, so 3 owned gives
		/// 0.125 and none gives 1.
		/// </summary>
		public static void MultiplyHalfForEquipped(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.ownerPlayerInventory?.GetItemCount(poolName) ?? 0;
				args.MultiplyAll(Math.Pow(0.5, sumNum), null, true);
			});
		}

		/// <summary>
		/// Powers up all values once for each owned item counted by the field's pool string.
		/// </summary>
		public static void PowerupForEquipped(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.ownerPlayerInventory?.GetItemCount(poolName) ?? 0;
				args.PowerupAll(sumNum);
			});
		}

		public static void BoostForEquipped(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.ownerPlayerInventory?.GetItemCount(poolName) ?? 0;
				args.BoostAll(sumNum);
			});
		}

		/// <summary>
		/// For each list entry, applies owned count × entry count, but only to fields whose
		/// nameString equals that key. The double? cast lets a missing inventory fall through ?? to
		/// 0.
		/// </summary>
		public static void PowerupForEquippedPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				foreach (var x in field.valueGroupedStringList)
				{
					var sumNum = (double?)args.selfItem?.ownerPlayerInventory?.GetItemCount(x.key) * x.count ?? 0;
					args.PowerupAll(sumNum, f => f.nameString == x.key);
				}
			});
		}

		public static void BoostForEquippedPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				foreach (var x in field.valueGroupedStringList)
				{
					var sumNum = (double?)args.selfItem?.ownerPlayerInventory?.GetItemCount(x.key) * x.count ?? 0;
					args.BoostAll(sumNum, f => f.nameString == x.key);
				}
			});
		}

		/// <summary>
		/// Same count as PowerupForEquipped, but the powerup is limited to fields named like the
		/// pool string.
		/// </summary>
		public static void PowerupForEquippedName(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.ownerPlayerInventory?.GetItemCount(poolName) ?? 0;
				args.PowerupAll(sumNum, f => f.nameString == poolName);
			});
		}

		public static void BoostForEquippedName(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.ownerPlayerInventory?.GetItemCount(poolName) ?? 0;
				args.BoostAll(sumNum, f => f.nameString == poolName);
			});
		}

		/// <summary>
		/// Counts the item's children that belong to the named pool; with no item the count is 0.
		/// </summary>
		public static void PowerupForChildPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.GetChildCountByPool(poolName) ?? 0;
				args.PowerupAll(sumNum);
			});
		}

		public static void BoostForChildPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.GetChildCountByPool(poolName) ?? 0;
				args.BoostAll(sumNum);
			});
		}

		/// <summary>
		/// Takes the highest star among Item contents that were not sourced from this entity's
		/// owning player, and multiplies by it. If no such item exists, Max yields null and the
		/// multiplier falls back to 3.
		/// </summary>
		public static void MultiplyForEnemyStar(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var maxStar = args.selfEntity.inventory.EnumerateAllContents()
					.Where(x => x.sourcePlayer != args.selfEntity.ownerPlayerCharacter)
					.Where(x => x is Item)
					.Max(x => (int?)x.star) ?? 3;
				args.MultiplyAll(maxStar);
			});
		}

		/// <summary>
		/// Multiplies by how many inventory contents share this item's star, which defaults to 1
		/// when there is no item. All contents are counted, not only Items.
		/// </summary>
		public static void MultiplyForSameStarItem(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var star = args.selfItem?.star ?? 1;
				var numSameStarItems = args.selfEntity.inventory.EnumerateAllContents().Where(x => x.star == star).Count();
				args.MultiplyAll(numSameStarItems);
			});
		}

		/// <summary>
		/// Multiplier is 1 plus whole hundreds of price: 99 gives 1 and 250 gives 3.
		/// </summary>
		public static void MultiplyForPriceHundreds(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var price = args.selfItem?.price ?? 0;
				var amount = 1 + Mathf.FloorToInt((float)price / 100);
				args.MultiplyAll(amount);
			});
		}

		/// <summary>
		/// Boost count is whole hundreds of price without the added 1, so 250 gives 2 and 99 gives
		/// 0.
		/// </summary>
		public static void BoostForPriceHundreds(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var price = args.selfItem?.price ?? 0;
				var amount = Mathf.FloorToInt((float)price / 100);
				args.BoostAll(amount);
			});
		}

		/// <summary>
		/// Doubles only when price is below 5: a price of 4 gives 2 and a price of 5 gives 1.
		/// </summary>
		public static void MultiplyOneForLowPrice(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var price = args.selfItem?.price ?? 0;
				var amount = price < 5 ? 2 : 1;
				args.MultiplyAll(amount);
			});
		}

		/// <summary>
		/// Counts the item's parents in the named pool; with no item the count is 0.
		/// </summary>
		public static void PowerupForParentPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.GetParentCountByPool(poolName) ?? 0;
				args.PowerupAll(sumNum);
			});
		}

		public static void BoostForParentPool(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var poolName = field.valueString;
				var sumNum = args.selfItem?.GetParentCountByPool(poolName) ?? 0;
				args.BoostAll(sumNum);
			});
		}

		/// <summary>
		/// Counts every inventory entry whose type matches any entry of the field's grouped string
		/// list.
		/// </summary>
		public static void PowerupForSharedStringListItem(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var listVar = field.valueGroupedStringList;
				var sumNum = args.selfEntity.inventory.EnumerateAllContents()
					.Where(x => x.IsAnyType(listVar))
					.Count();
				args.PowerupAll(sumNum);
			});
		}

		public static void BoostForSharedStringListItem(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var listVar = field.valueGroupedStringList;
				var sumNum = args.selfEntity.inventory.EnumerateAllContents()
					.Where(x => x.IsAnyType(listVar))
					.Count();
				args.BoostAll(sumNum);
			});
		}

		/// <summary>
		/// Counts inventory entries whose varRawDict compares equal with == to that of the field's
		/// item variable.
		/// </summary>
		public static void PowerupForSharedVarItem(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var var = field.valueItemVar;
				var sumNum = args.selfEntity.inventory.EnumerateAllContents()
					.Where(x => x.varRawDict == var.varRawDict)
					.Count();
				args.PowerupAll(sumNum);
			});
		}

		public static void BoostForSharedVarItem(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				var var = field.valueItemVar;
				var sumNum = args.selfEntity.inventory.EnumerateAllContents()
					.Where(x => x.varRawDict == var.varRawDict)
					.Count();
				args.BoostAll(sumNum);
			});
		}

		/// <summary>
		/// Replaces the emitted projectile's direction with a callback that sways it by up to ±45
		/// degrees, following sin(time × 10), a cycle of about 0.63 time units. A straight-down
		/// direction is turned about Z; any other direction is turned about Y.
		/// </summary>
		public static void DoubleSubProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessEmitProjectile, args =>
			{
				args.overrideDirection = () =>
				{
					var dir = args.directionBase;
					var angle = Mathf.Sin(Util.time * 10) * 45;
					dir = (dir == Vector3.down ? Quaternion.Euler(0, 0, angle) : Quaternion.Euler(0, angle, 0)) * dir;
					return dir;
				};
				return args;
			});
		}

		/// <summary>
		/// Each time the projectile has travelled more than 1 unit past its last warp, it jumps up
		/// to 2 units horizontally at random. The warp range is then reset to the current distance.
		/// </summary>
		public static void WarpForProjectileEachRange(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				var lastWarpRange = proj.GetOrCreateVar<double>("lastWarpRange");
				if (proj.passedRange - lastWarpRange > 1)
				{
					proj.position += Random.insideUnitSphere.SetY(0) * 2;
					lastWarpRange.value = proj.passedRange;
				}
			});
		}

		/// <summary>
		/// Powers up all values by the field's number as it stands, with no counting.
		/// </summary>
		public static void PowerupForPassedVelocitySpeed(InitFieldContext ctx)
		{
			var field = ctx.equippedField;
			field.postEquip.AddListener(args =>
			{
				args.PowerupAll(field.valueNumber);
			});
		}

		/// <summary>
		/// Velocity follows the start direction and speed scaled by max(sin(t × 30) × 2 + 0.2, 0).
		/// The scale swings between 0 and 2.2 and rests at 0 for most of each cycle, which makes
		/// the projectile move in pulses.
		/// </summary>
		public static void MultiplyOscillationVelocity(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				proj.velocity = proj.direction * proj.startSpeed * Mathf.Max(Mathf.Sin(proj.passedLifetime * 30) * 2 + 0.2f, 0);
			});
		}

		/// <summary>
		/// Combines a split with a zigzag of the pieces it creates.
		/// </summary>
		public static void DoubleTriangleProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				var attackArgs = proj.attackArgs;
				// Past 2 units of travel, a non-sub projectile splits at level varNumber + 1 and
				// then dies, leaving only the pieces.
				if (proj.passedRange > 2 && !attackArgs.isSub)
				{
					var newLevel = varNumber + 1;
					self.SplitProjectile(proj, newLevel);
					proj.Die();
				}

				// Sub projectiles turn 90 degrees every unit travelled and flip the turn sign each
				// time. Even subIndex starts at +1 and odd at -1, so neighbouring pieces zigzag in
				// mirror image.
				if (proj.isSub)
				{
					var lastRotateRange = proj.GetOrCreateVar<double>("lastRotateRange");
					var lastRotateDir = proj.GetOrCreateVar<double>("lastRotateDir", attackArgs.subIndex % 2 == 0 ? 1 : -1);
					if (proj.passedRange - lastRotateRange > 1)
					{
						proj.velocity = Quaternion.Euler(0, 90f * (float)lastRotateDir, 0) * proj.velocity;
						lastRotateRange.value = proj.passedRange;
						lastRotateDir.value *= -1;
					}
				}
			});
		}

		/// <summary>
		/// Turns velocity 144 degrees every 4 units. Five turns make 720 degrees, so the path
		/// closes into a five-pointed star.
		/// </summary>
		public static void DoubleSquareProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				var lastRotateRange = proj.GetOrCreateVar<double>("lastRotateRange");
				if (proj.passedRange - lastRotateRange > 4)
				{
					proj.velocity = Quaternion.Euler(0, 144, 0) * proj.velocity;
					lastRotateRange.value = proj.passedRange;
				}
			});
		}

		/// <summary>
		/// Turns velocity by 0.8 × current speed degrees on every update, while nudging the
		/// position along the start direction at half the start speed per second. The drift keeps
		/// the swirl advancing instead of circling in place.
		/// </summary>
		public static void DoubleSwirlProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				proj.velocity = Quaternion.Euler(0, 0.8f * proj.speed, 0) * proj.velocity;
				proj.position = Vector3.MoveTowards(proj.position, proj.position + proj.startDirection, Time.deltaTime * proj.startSpeed / 2);
			});
		}

		/// <summary>
		/// Turns 90 degrees every 4 units to trace a square. The position is also lerped toward the
		/// owner's position at the projectile's own height, so the square keeps being pulled back
		/// around the owner.
		/// </summary>
		public static void DoubleSpiralProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				var lastRotateRange = proj.GetOrCreateVar<double>("lastRotateRange");
				if (proj.passedRange - lastRotateRange > 4)
				{
					proj.velocity = Quaternion.Euler(0, 90, 0) * proj.velocity;
					lastRotateRange.value = proj.passedRange;
				}

				proj.position = Vector3.Lerp(proj.position, self.ownerOrSelf.position.SetY(proj.position.y), Time.deltaTime * 4);
			});
		} 

		/// <summary>
		/// Scales velocity by 1 − deltaTime × value × 2 on each update; with deltaTime 0.016 and
		/// value 1, that keeps 96.8% per update.
		/// </summary>
		public static void DampenProjectileVelocity(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				proj.velocity *= 1f - Time.deltaTime * (float)varNumber * 2;
			});
		}

		/// <summary>
		/// Past 2 units of travel, a non-sub projectile splits at level varNumber + 1. Unlike
		/// DoubleTriangleProjectile, the original is not killed and keeps flying.
		/// </summary>
		public static void MultiplySubProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				var attackArgs = proj.attackArgs;
				if (proj.passedRange > 2 && !attackArgs.isSub)
				{
					var newLevel = varNumber + 1;
					self.SplitProjectile(proj, newLevel);
				}
			});
		}

		/// <summary>
		/// Turns by 0.2 degrees per unit of start speed on each update, so a start speed of 10
		/// gives 2 degrees. The lerp toward the owner at 8 × deltaTime keeps the projectile
		/// orbiting close.
		/// </summary>
		public static void RotateForSubProjectile(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProjectileUpdate, proj =>
			{
				proj.velocity = Quaternion.Euler(0, proj.startVelocity.magnitude * 0.2f, 0) * proj.velocity;
				proj.position = Vector3.Lerp(proj.position, self.ownerOrSelf.position.SetY(proj.position.y), Time.deltaTime * 8);
			});
		}

		/// <summary>
		/// Gives the listed items to each newly spawned character that is an enemy of this
		/// character, skipping environment objects and supply boxes.
		/// </summary>
		public static void RearpawnEnemiesToSomeValue(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varGroupedStringList = ctx.groupedStringListVar;
			varGroupedStringList.Listen(self.onStageSpawnEntity, e =>
			{
				if (e is Character c && e is not EnvObject && self.IsEnemy(c) && !c.isSupplyBox)
				{
					c.AddItems(varGroupedStringList);
				}
			});
		}

		/// <summary>
		/// Raises the maximum mob count by the variable; the (int) cast truncates, so 10 + 2.7
		/// gives 12.
		/// </summary>
		public static void AddMobMaxExisting(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessBattleMobMaxExistingCount, count => (int)(count + (double)varNumber));
		}

		/// <summary>
		/// Each dash handler in this group adds the number variable to one field of the new dash
		/// args and returns the args; negative values lower the field.
		/// </summary>
		public static void IncreaseDashDistance(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.distance += (double)varNumber;
					return args;
				});
		}

		public static void IncreaseDashSpeed(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.speed += (double)varNumber;
					return args;
				});
		}

		public static void IncreaseDashDuration(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.duration += (double)varNumber;
					return args;
				});
		}

		/// <summary>
		/// Adds the variable to readyDuration as it stands, so a lower ready time needs a negative
		/// value.
		/// </summary>
		public static void DecreaseReadyDuration(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.readyDuration += (double)varNumber;
					return args;
				});
		}

		public static void IncreaseCooldownSpeed(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.cooldownSpeed += (double)varNumber;
					return args;
				});
		}

		/// <summary>
		/// Overwrites isWarp rather than combining it, so a value of 0 or less sets it to false for
		/// the args passing through.
		/// </summary>
		public static void EnableWarpDash(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.isWarp = (double)varNumber > 0;
					return args;
				});
		}

		public static void IncreaseBackswingDuration(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.backswingDuration += (double)varNumber;
					return args;
				});
		}

		/// <summary>
		/// Replaces the dash sound id with the string variable.
		/// </summary>
		public static void ChangeDashSoundId(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varString = ctx.stringVar;
			varString.Listen(self.onProcessNewDashArgs,
				args =>
				{
					args.soundId = varString;
					return args;
				});
		}

		/// <summary>
		/// Returns true only when the variable is at least 1 and the character's current state is
		/// the dash-perform state. Null state machines or states make the comparison false.
		/// </summary>
		public static void ReflectTakeDamageOnlyDash(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onInjectTakeDamage,
			args =>
			{
				return ((double)varNumber) >= 1
					&& self.stateMachine?.currentState?.id == ConfigIds.chaState_dashPerform;
			});
		}

		/// <summary>
		/// Every time this character applies damage to a real target (not an environment object or
		/// supply box), it takes damage equal to the variable.
		/// </summary>
		public static void AddTakeDamageOnNormalAttack(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onApplyDamage, args =>
			{
				if (args.target == null || args.target is EnvObject || args.target.isSupplyBox)
					return;

				self.TakeDamage(varNumber, null, true, false);
			});
		}

		/// <summary>
		/// On a kill of a non-environment, non-supply-box target, lowers HP by the variable, capped
		/// at hp − 1 so HP never drops below 1. For example, with hp 5 and a value of 10 HP goes
		/// down by 4, and with hp 1 nothing happens.
		/// </summary>
		public static void DecreaseHpOnKill(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onKill, args =>
			{
				if (args.target == null || args.target is EnvObject || args.targetCharacter?.isSupplyBox == true)
					return;

				var decreaseHp = (double)varNumber;
				decreaseHp = Math.Min(decreaseHp, self.hp - 1);
				if (decreaseHp <= 0)
					return;

				self.DecreaseHp(decreaseHp);
			});
		}

		/// <summary>
		/// Also listens on onKill. The HP loss is not capped by current HP and is skipped only when
		/// the value is 0 or less.
		/// </summary>
		public static void DecreaseHpOnNormalAttack(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varNumber = ctx.numberVar;
			varNumber.Listen(self.onKill, args =>
			{
				if (args.target == null || args.target is EnvObject || args.targetCharacter?.isSupplyBox == true)
					return;

				var decreaseHp = (double)varNumber;
				if (decreaseHp <= 0)
					return;

				self.DecreaseHp(decreaseHp);
			});
		}

		/// <summary>
		/// Attaches an async handler to the string variable's onChanged event.
		/// </summary>
		public static void ApplyBuffByString(InitFieldContext ctx)
		{
			var self = ctx.character;
			var varString = ctx.stringVar;
			varString.onChanged.AddListener(async (a, b) =>
			{

			});
		}
	}
}
#pragma warning restore 1591
