/*
 * Defines per-field behaviours for items and characters. Most methods hand a closure to
 * VarUtil.Listen together with the field's variable, and that closure changes and returns the
 * damage, attack, hit or buff arguments that pass through a character event. The dash handlers
 * share one time window, the seconds since ownerOrSelf's lastDashTime. Some use it as a hard
 * cutoff under 0.5 s, others as a linear factor that is 1 at the dash and 0 from 0.5 s on. The
 * condition methods instead run once and set canEquip on the equip context from pool checks on the
 * item, its root, its weapons or its neighbours. ComboCounter keeps a running combo in an item
 * count across four events.
 */
using System;
using System.Linq;
using GameCore;
using UnityEngine;

namespace GameContent
{
	public static partial class FieldScripts
	{
		sealed partial class FieldScriptBodies
		{
			internal void DashDamageBonus(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					// If self or its owner is null, the lifted subtraction gives null and the
					// elapsed time falls back to 0.
					var a = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					// The factor falls linearly from 1 to 0 over half a second: a = 0 gives 1, a =
					// 0.25 gives 0.5, and a of 0.5 or more gives 0.
					var c = Mathf.Clamp01(1f - a * 2f);
					// Adds up to va times the current damage, scaled by the falloff. With damage
					// 100, va 0.5 and a = 0.25, c is 0.5 and damage becomes 125.
					args.damage += Util.Lerp(0d, args.damage * (double)va, c);
					return args;
				});
			}

			internal void DashCriticalDamageBonus(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					var a = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					// A hard cutoff at the same 0.5 s where the linear falloff in DashDamageBonus
					// reaches zero.
					if (a < 0.5f)
					{
						args.criticalAdditionalDamageMultiplier += (float)va;
					}

					return args;
				});
			}

			internal void DashCriticalRateBonus(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					var a = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					if (a < 0.5f)
					{
						args.criticalRate += (float)va;
					}

					return args;
				});
			}

			internal void DashApplyBuffs(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va =  ctx.groupedStringListVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					var a = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					if (a < 0.5f)
					{
						// Buffs are applied on every damage instance that lands inside the window,
						// not once per dash.
						self.ApplyBuffs(va, args.target);
					}

					return args;
				});
			}

			internal void DashProjectileHit(InitFieldContext ctx)
			{
				var closure = new DashImpactScope();
				closure.self = ctx.character;
				closure.va = ctx.numberVar;
				VarUtil.Listen(closure.va, closure.self.onProcessProjectileHit, closure.OnProjectileHit);
			}

			internal void DashExplosionOnFirstHit(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProjectileFirstHitInAttack, 
					(Character.ProjectileHitArgs args) =>
				{
					var lastDashTime = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					var t = Mathf.Clamp01(1f - lastDashTime * 2f);
					// The radius shrinks with time since the dash. With va 4 and a = 0.1, t is 0.8
					// and the range is 3.2.
					var range = Mathf.Lerp(0f, (float)va, t);
					// Also returns when va is zero or negative, so no explosion happens with an
					// empty radius.
					if (range <= 0f)
					{
						return;
					}

					// Explosion damage is the hit damage scaled by the same t as the radius.
					self.ApplyExplosion(
						args.projectile.position, 
						range,
						Mathf.Lerp(0f, (float)((Character.HitArgs)args).damage, t));
				});
			}

			internal void DashSplitOnKill(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProjectileKill, 
					(Character.ProjectileHitArgs args) =>
				{
					// Kills of environment objects never split.
					if (((Character.HitArgs)args).target is EnvObject)
					{
						return;
					}
					var lastDashTime = (Time.time - (self?.ownerOrSelf?.lastDashTime)) ?? 0f;
					var t = Mathf.Clamp01(1f - lastDashTime * 2f);
					// The same range value is reused below as the number of split projectiles.
					var range = Mathf.Lerp(0f, (float)va, t);
					if (range <= 0f)
					{
						return;
					}

					var direction = args.projectile.velocity.normalized;
					// Cloning the killing attack as a sub keeps its settings for the splits. When
					// it has no attack args, fresh ones from self are used.
					var template = args.attackArgs?.CloneAsSub() ?? self.NewAttackArgs();
					template.muzzlePosition = ((Character.HitArgs)args).target.position;
					// The per-projectile factor is clamp01(0.1^range + 1/range). Range 4 gives
					// about 0.25. Range 1, or any range below 1, clamps to 1.
					template.atk = ((Character.HitArgs)args).damage * Mathf.Clamp01(Mathf.Pow(0.1f, range) + 1f/range);

					// A fractional range rounds the count up. Range 3.2 runs i = 0..3, giving four
					// projectiles at 0, 112.5, 225 and 337.5 degrees.
					for (var i = 0; i < range; i++)
					{
						var angle = i / range * 360;
						// The rotation is around the Y axis, so the splits fan out in the
						// horizontal plane.
						var rotation = Quaternion.Euler(0, angle, 0);
						var newAtkDirection = rotation * Vector3.forward;
						var subArgs = template.CloneAsSub();
						subArgs.direction = newAtkDirection;
						self.EmitProjectile(subArgs);
					}
				});
			}

			internal void SustainEmitCount(InitFieldContext ctx)
			{
				var c =  ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					// This assigns rather than adds, so another handler's value can be overwritten
					// depending on which runs last.
					args.performSustainEmitCount = (double)va;
					return args;
				});
			}

			internal void SettleMoneyToHp(InitFieldContext ctx)
			{
				var item = ctx.item;
				 item.ListenOwner(
					owner => owner?.onSettle,
					(settleInfo) =>
					{
						// The item may have lost its owner by the time settlement runs.
						if (item?.ownerCharacter == null)
						{
							return;
						}

						if (!item.isEffective)
						{
							return;
						}

						var c = item.ownerCharacter;
						var moneyCount = c.GetItemCount(ConfigIds.item_moneyItem);
						// Converts at most the field's number of money items into HP, one for one.
						// With a field of 5 and 3 money, 3 are converted.
						var count = Math.Min(item.GetEquippedFieldNumber(ctx.fieldId), moneyCount);
						c.RemoveItem(ConfigIds.item_moneyItem, count);
						c.IncreaseHp(count);
						// The item itself is then removed from its slot, so it settles only once.
						item?.ownerCharacter.RemoveItem(item.coord, item.countInSlot);
						// The format gets the money icon and the converted count twice: once for
						// money lost and once for HP gained.
						settleInfo.AddUIField(
							item.iconRichTextAndDisplayName, 
							"-{0}x{1}\n+生命值x{2}".Localize().TryFormat(Util.GetConfig(ConfigIds.item_moneyItem)?.iconRichText, count, count)
						);
					}
				);
			}

			internal void CriticalRate(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					args.criticalRate += (float)va;
					return args;
				});
			}

			internal void DamagePerItemCount(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.groupedStringListVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					foreach (var group in (va?.value).EmptyIfNull())
					{
						// Each group adds its item's count on self times the group's count. A null
						// self contributes 0.
						args.damage += self?.GetItemCount(group.key) * group.count ?? 0;
					}

					return args;
				});
			}

			internal void CriticalDamageMultiplier(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va =  ctx.numberVar;
				VarUtil.Listen(va, c.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					args.criticalAdditionalDamageMultiplier += (float)va;
					return args;
				});
			}

			internal void RootInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				// Comparing with true turns any null in the chain into false, so a missing item
				// can't be equipped.
				ctx.canEquip = ctx.item?.root?.IsInPool(ctx.GetFieldValueString()) == true;
			}

			internal void WeaponInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.GetWeapons()?.Any(x => x?.IsInPool(ctx.GetFieldValueString()) == true) == true;
			}

			internal void LeftNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.left, ctx.GetFieldValueString()) == true;
			}

			internal void RightNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.right, ctx.GetFieldValueString()) == true;
			}

			internal void UpNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.up, ctx.GetFieldValueString()) == true;
			}

			internal void DownNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.down, ctx.GetFieldValueString()) == true;
			}

			internal void HorizontalNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				// Passes when a matching neighbour sits on either side.
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.left, ctx.GetFieldValueString()) == true || ctx.item?.NearbyIsInPool(Vector3Int.right, ctx.GetFieldValueString()) == true;
			}

			internal void VerticalNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.NearbyIsInPool(Vector3Int.up, ctx.GetFieldValueString()) == true || ctx.item?.NearbyIsInPool(Vector3Int.down, ctx.GetFieldValueString()) == true;
			}

			internal void InPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.IsInPool(ctx.GetFieldValueString()) == true;
			}

			internal void SacrificeInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = ctx.item?.IsInPool(ctx.GetFieldValueString()) == true &&  ctx.item?.IsType(ConfigIds.type_Sacrifice) == true;
			}

			internal void NoNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				// Every port direction must report false. A null item yields null, which is not
				// false, so canEquip ends up false.
				ctx.canEquip = Item.allPortDirections.All(dir => ctx.item?.NearbyIsInPool(dir, ctx.GetFieldValueString()) == false);
			}

			internal void AnyNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				ctx.canEquip = Item.allPortDirections.Any(dir => ctx.item?.NearbyIsInPool(dir, ctx.GetFieldValueString()) == true);
			}

			internal void AllNearbyInPoolCondition(InitFieldContext initCtx)
			{
				var ctx = initCtx.itemFieldConditionEquipContext;
				// Unlike AnyNearby, every port direction needs a matching neighbour.
				ctx.canEquip = Item.allPortDirections.All(dir => ctx.item?.NearbyIsInPool(dir, ctx.GetFieldValueString()) == true);
			}

			internal void AddItemsOnBattleEnd(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.groupedStringListVar;
				VarUtil.Listen(va, self.onBattleEnd, 
					() =>
				{
					self.AddItems(va);
				});
			}

			internal void TargetItemCountProjectileDamage(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				var f = ctx.fieldScript;
				string arg0 = f.GetGenericArgString(0);
				VarUtil.Listen(va, c.onProcessProjectileHit, 
					(Character.ProjectileHitArgs hit) =>
				{
					// The multiplier grows by 0.2 × va per item the target holds. With 2 items and
					// va 1, damage is multiplied by 1.4.
					var lvl = (float)(hit.targetCharacter?.GetItemCount(arg0) ?? 0);
					hit.damage *= 1d + lvl * (double)va * 0.2f;
					return hit;
				});
			}

			internal void BuffCountInPool(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va =  ctx.numberVar;
				var f = ctx.fieldScript;
				string arg0 =f.GetGenericArgString(0);
				VarUtil.Listen(va, c.onProcessApplyBuff, 
					 (Character.ApplyBuffArgs args) =>
				{
					// The buff's config is looked up on each application. Unknown ids simply get
					// no bonus.
					if (Util.GetConfig(args.buffId)?.IsInPool(arg0) == true)
					{
						args.buffCount += (double)va;
					}

					return args;
				});
			}

			internal void AttackSpeed(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					( Character.AttackArgs args) =>
				{
					args.attackSpeed += (double)va;
					return args;
				});
			}

			internal void NearDeathAttackSpeed(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					// Checks near-death on the owner, so summoned characters follow their owner's
					// state.
					if (self.ownerOrSelf.isNearDeath)
					{
						args.attackSpeed += (double)va;
					}

					return args;
				});
			}

			internal void AttackRange(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					args.attackRange += (double)va;
					return args;
				});
			}

			internal void Atk(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va =  ctx.numberVar;
				 VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					args.atk += (double)va;
					return args;
				});
			}

			internal void FlatDamage(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					args.damage += (double)va;
					return args;
				});
			}

			internal void MaxHpDamage(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va =  ctx.numberVar;
				VarUtil.Listen(va, c.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					args.damage += (double)args.target?.maxHp * (double)va;
					return args;
				});
			}

			internal void MasterWeaponAtk(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va =  ctx.numberVar;
				VarUtil.Listen(va, self.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					// Uses the master's weapon atk when there is a weapon, otherwise the master's
					// own. Without a master it adds 0.
					var atkLike = self.master?.weapon ?? self.master;
					args.atk += atkLike?.GetVarValueNumber(ConfigIds.field_atk) ?? 0f;
					return args;
				});
			}

			internal void ComboCounter(InitFieldContext ctx)
			{
				Character self =  ctx.character;
				Var<double> e =  ctx.numberVar;
				// Shared by the closures below so the combo popup appears at most once per 0.1 s.
				var lastShowComboTime = 0f;
				VarUtil.Listen(e, self.onProjectileHit, 
					(Character.ProjectileHitArgs args) =>
					{
						// This reassigns the captured self for all four closures, so later
						// handlers, including onBattleStart, act on the owner. The subscriptions
						// themselves stay on the first character.
						self = self.ownerOrSelf;
						// A per-projectile flag, so each projectile adds to the combo at most
						// once.
						var once = args.projectile.GetOrCreateVar("wasHitMonster", false);
						if (once)
						{
							return;
						}
						if (args?.damage == 0)
						{
							return;
						}

						if (args?.attackArgs?.isSub == true)
						{
							return;
						}

						var monster = args?.targetCharacter as Monster;
						if (monster != null)
						{
							var count = self.GetItemCount(ConfigIds.item_comboCount);
							count += 1;
							self.SetItemCount(ConfigIds.item_comboCount, count);
							self.RefreshBest(ConfigIds.item_bestCombo, count);
							// The popup starts from the second hit and is skipped for supply
							// boxes.
							if (count >= 2 && !monster.isSupplyBox && Time.time - lastShowComboTime > 0.1f )
							{
								var text = "{0}连击!!".Localize().TryFormat(count);
								WorldTextEffect.SpawnLimitRate(text, Color.white.SetA(Util.appSettings?.damageTextAlpha ?? 1f), self.center);
								lastShowComboTime = Time.time;
							}
							// Only set on monster hits, so the destroy handler can tell
							// projectiles that missed.
							once.value = true;
						}
					});
				VarUtil.Listen(e, self.onProjectileDestroy, 
					(Projectile proj) =>
					{
						self = self.ownerOrSelf;
						if (!Util.isBattling)
						{
							return;
						}
						if (proj.attackArgs?.isSub == true)
						{
							return;
						}
						// A non-sub projectile that ends without hitting a monster during battle
						// breaks the combo.
						var once = proj.GetOrCreateVar("wasHitMonster", false);
						if (!once)
						{
							self.SetItemCount(ConfigIds.item_comboCount, 0);
						}
					});
				VarUtil.Listen(e, self.onSettle, 
					(SettleInfo settleInfo) =>
					{
						self = self.ownerOrSelf;
						if (!self.isPlayerCharacter)
						{
							return;
						}
						var count = self.GetItemCount(ConfigIds.item_bestCombo);
						// Moves this battle's best combo into the lifetime stat and reports
						// whether it is a new record.
						self.RefreshBest(ConfigIds.item_statsBestCombo, count, out var isNewBest);
						settleInfo.AddUIField("最高连击".Localize(), count, isNewBest);
					});
				VarUtil.Listen(e, self.onBattleStart, 
					() =>
					{
						// Clears the combo at each battle start.
						self.SetItemCount(ConfigIds.item_comboCount, 0);
					}
				);
			}

			internal void MpCost(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					( Character.AttackArgs args) =>
				{
					args.mpCost += (double)va;
					return args;
				});
			}

			internal void NoMpCost(InitFieldContext ctx)
			{
				var c = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, c.onProcessNewAttackArgs, 
					(Character.AttackArgs args) =>
				{
					// Sets the cost to zero whatever va holds. Handlers that run after this can
					// still add cost back.
					args.mpCost = 0;
					return args;
				});
			}

			internal void MpDamage(InitFieldContext ctx)
			{
				var self = ctx.character;
				var va = ctx.numberVar;
				VarUtil.Listen(va, self.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
				{
					// The bonus scales with the owner's current mp at the moment of the hit.
					args.damage += (double)self.ownerOrSelf.mp * (double)va;
					return args;
				});
			}

			internal void TargetItemCountDamage(InitFieldContext ctx)
			{
				var c = ctx.character;
				Var<double> va = ctx.numberVar;
				var arg = ctx.GetGenericArgString(0);
				VarUtil.Listen(va, c.onProcessApplyDamage, 
					(Character.DamageInfo args) =>
					{
						// A null target counts as zero items, so no damage is added.
						var count = args.target?.GetItemCount(arg) ?? 0d;
						args.damage += count * (double)va;
						return args;
					});
			}
		}
	}
}
