/*
 * Each nested class holds the state for one field's behaviour: the character or item it acts on,
 * the field's value (`va`) and arguments, and the methods that read them when called. These
 * methods cover attack aiming and firing, projectile hit reactions, damage reactions, buff-count
 * thresholds, item drops and the boss HUD bar. Target lists, counters and cached delegates live on
 * the instances between calls. In CircleAttackScope, PrepareAttack must run before PerformAttack,
 * because PerformAttack fires at the positions that PrepareAttack stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GameCore;
using UnityEngine;
using Random = UnityEngine.Random;

namespace GameContent
{
	public static partial class FieldScripts
	{
		private sealed class CircleAttackScope
		{
			public Character self;
			/// <summary>
			/// Colliders already picked as snap targets during one PrepareAttack, so later scatter
			/// points choose different enemies.
			/// </summary>
			public HashSet<Collider> targetedColliders;
			public List<Vector3> targetPositions;
			public Var<double> va;

			/// <summary>
			/// Casts a line from 8 units above the point down to it against the enemy layer. Only
			/// when nothing is hit does it snap to the closest not-yet-taken enemy within 2 units
			/// (flattened to y 0) and record that enemy's collider.
			/// </summary>
			internal Vector3 FindTargetPosition(Vector3 targetPos)
			{
				if (!Physics.Linecast(targetPos + (Vector3.up * 8), targetPos, out var mainHit, self.masterOrSelfEnemyLayerMask)) {
					var enemy = self.FindClosestEnemy(targetPos, 2, x => {
						return !targetedColliders.Contains(x);
					});
					if (enemy) {
						targetPos = enemy.center.SetY(0);
						targetedColliders.Add(enemy.co);
					}

				}
				return targetPos;
			}

			internal void PrepareAttack()
			{
				var args = self.currentAttackArgs;
				if (args == null) return;
				// Both lists are reset so positions from the previous attack are not fired again.
				targetPositions.Clear();
				targetedColliders.Clear();
				Vector3 muzzlePosition;
				muzzlePosition = (args.muzzlePosition ?? self.position);
				Vector3 direction;
				direction = args.direction;
				Vector3 targetPos;
				// Aim falls back in order: explicit aim position, then current enemy centre, then
				// the point attackRange ahead of the muzzle.
				targetPos = self.aimPosition ?? (self.enemy ? (self.enemy.center) : (muzzlePosition + (direction * (float)args.attackRange)));
				targetPos.y = 0f;
				targetPos = FindTargetPosition(targetPos);
				targetPositions.Add(targetPos);
				// Example: validEmitCount 3 plus va 1 gives count 4, so the loop adds 2 scattered
				// points and 3 positions are stored in total.
				var count = args.validEmitCount + va.value;
				for (int i = 0; i < count - 2; i++) {
					// Each extra point lies on a flat circle around the main target, with radius
					// projectileRadius but at least 2.
					var targetPos2 = targetPos + (Random.insideUnitSphere.SetY(0).normalized) * Mathf.Max((float)args.projectileRadius, 2);
					targetPos2 = FindTargetPosition(targetPos2);
					targetPositions.Add(targetPos2);
				}
				// Warning circles are shown only when there is a prepare phase; each one lasts
				// prepareDuration and is white for the player team, red otherwise.
				if (args.prepareDuration > 0) {
					self.model?.PlayAnim(CharacterStateScripts.chaState_attackPrepare.id);
					for (int i = 0; i < targetPositions.Count; i++) {
						var _targetPos = targetPositions.Elem(i);
						var ef = CircleAttackWarningEffect.Spawn(_targetPos, (float)args.prepareDuration, (float)args.projectileRadius, self.isPlayerTeam ? ThemeColors.white : ThemeColors.red);
						// The circle is recycled as soon as the caster is gone, dead or out of
						// both prepare states; otherwise it is held at its stored position.
						ef.onUpdate = () => {
							if (!self || self.isDied) {
								ef.Recycle();
								return;
							}
							if (!self.isInAttackPrepareState && !self.isInAttackPrepareHoldingState) {
								ef.Recycle();
								return;
							}
							ef.transform.position = _targetPos;
						};
					}
				}
			}

			internal void PerformAttack()
			{
				if (self.currentAttackArgs == null) return;
				self.model?.PlayAnim("attack");
				// MP is charged once per attack, not per target, and a negative cost is floored to
				// 0.
				self.DecreaseMpSilent(Mathf.Max((float)(self.currentAttackArgs?.mpCost ?? 0), 0));
				for (int i = 0; i < targetPositions.Count; i++) {
					var targetPos = targetPositions.Elem(i);
					// Each target gets its own clone, so changing direction, muzzle and range does
					// not touch the shared attack args.
					var args = self.currentAttackArgs?.Clone();
					args.direction = Vector3.down;
					args.muzzlePosition = targetPos + Vector3.up * 8;
					// A range of 8.5 from a muzzle 8 units up lets the downward shot reach the
					// ground point.
					args.attackRange = 8.5;
					self.EmitProjectile(args);
				}
			}

			internal bool BeforeAttack()
			{
				PrepareAttack();
				return true;
			}

			internal bool AfterAttack()
			{
				PerformAttack();
				return true;
			}
		}

		private sealed class CircleAttackWarningScope
		{
			public CircleAttackWarningEffect ef;
			public Vector3 _targetPos;
			public CircleAttackScope attackScope;

			/// <summary>
			/// Same recycle-or-hold logic as the inline warning callback, reading the caster
			/// through attackScope.
			/// </summary>
			internal void UpdateWarningEffect()
			{
				if (!attackScope.self || attackScope.self.isDied) {
					ef.Recycle();
					return;
				}
				if (!attackScope.self.isInAttackPrepareState && !attackScope.self.isInAttackPrepareHoldingState) {
					ef.Recycle();
					return;
				}
				ef.transform.position = _targetPos;
			}
		}

		private sealed class EnemyMoveToScope
		{
			public Character self;
			public Vector3? targetPos;

			/// <summary>
			/// Returns the current position when there is no target. A new random point 6 units
			/// around the target, clamped to the stage, is chosen when none is stored or when the
			/// character is within 1 unit of the stored one.
			/// </summary>
			internal Vector3 GetTargetPosition()
			{
				var target = self.target;
				if (!target) return self.position;
				if (!targetPos.HasValue || Vector3.Distance(self.position, targetPos.Value) < 1) {
					targetPos = target.position + Random.insideUnitSphere.SetY(0).normalized * 6;
					targetPos = Util.stage.ClampPosition(targetPos.Value);
				}
				return targetPos.Value;
			}

			internal Vector3 MoveTo(Vector3 targetPos)
			{
				return GetTargetPosition();
			}
		}

		private sealed class PeerVisibilityScope
		{
			public Character self;
			public Var<GroupedStringList> va;

			internal void RefreshPeers()
			{
				var peerCharacters = self.peerList;
				if (peerCharacters == null) return;
				peerCharacters.Foreach(RefreshPeer);
			}

			/// <summary>
			/// A peer is hidden when its id is in the va list and shown when the list is null.
			/// Shown peers are moved onto this character's position.
			/// </summary>
			internal void RefreshPeer(Character x)
			{
				if (!x) return;
				var enabled = !va.value?.Contains(x?.id) ?? true;
				x.SetActive(enabled);
				if (enabled)
					x.position = self.position;
			}

			internal void OnValueChanged(GroupedStringList v, GroupedStringList lastV)
			{
				RefreshPeers();
			}

			internal void OnPeerJoined(Character p)
			{
				RefreshPeers();
			}
		}

		private sealed class BuffItemGrantScope
		{
			public string arg0;
			public double lastCount;
			public bool added;
			public int arg1;
			public Var<GroupedStringList> va;
			public Character self;
			public Action<GroupedStringList.Group> grantItemAction;

			/// <summary>
			/// Grants items once each time the matching buff's stack (buff.count, not the count
			/// parameter) reaches arg1. Any drop in stacks re-arms the grant. Example with arg1 3:
			/// counts 2, 3 grant; then 4 does not; then 3 grants again because 4 &gt; 3 reset the
			/// flag.
			/// </summary>
			internal void OnBuffChanged(Buff buff, double count)
			{
				if (!buff?.config?.IsInPool(arg0, true) ?? true) return;
				var currentCount = buff?.count ?? 0;
				if (lastCount > currentCount) added = false;
				if (currentCount >= arg1 && !added)
				{
					// The GrantItem delegate is created on first use and cached in the field for
					// later calls.
					va.value.Foreach(grantItemAction ?? (grantItemAction = GrantItem));
					added = true;
				}
				lastCount = currentCount;
			}

			internal void GrantItem(GroupedStringList.Group g)
			{
				self.AddItem(g.key, g.count);
			}
		}

		private sealed class ChainHitScope
		{
			public string arg0;
			public Character self;
			public Var<double> va;

			/// <summary>
			/// When arg0 is set, chaining starts only from targets holding that item.
			/// </summary>
			internal Character.ProjectileHitArgs OnProjectileHit(Character.ProjectileHitArgs ctx)
			{
				if (arg0.IsNotNullOrEmpty()) {
					if (ctx.targetCharacter?.HasItem(arg0) != true) return ctx;
				}
				var proj = ctx.projectile;
				// The candidate list and hit counter are stored on the projectile itself, so they
				// persist across its successive hits.
				var enemies = proj.GetOrCreateVar<List<Character>>("enemies")?.value;
				var chainHitCount = proj.GetOrCreateVar<int>("chainHitCount");
				if (enemies == null || enemies.Count == 0)
				{
					// The list is refilled only when empty, with enemies within 8 units that are
					// not the current target and, when arg0 is set, that hold arg0.
					self.OverlapEnemies(proj.position, 8, ref enemies, c => {
						var c1 = c.GetComponent<Character>();
						return (arg0.IsNotNullOrEmpty() ? (c1?.HasItem(arg0) ?? false) : true) && c1 != ctx.targetCharacter;
					});
				}
				// The counter wraps over the list length to pick the next enemy, e.g. counter 5
				// with 3 candidates selects index 2.
				var enemy = enemies.Elem((int)Mathf.Repeat((int)chainHitCount, enemies.Count));
				if (enemy == null)
				{
					enemies.Clear();
					return ctx;
				}
				var dir = enemy.position - proj.position;
				var normDir = dir.SetY(0).normalized;
				// Range is extended by the distance to the next enemy so the projectile can reach
				// it. The velocity override then homes on that enemy while it exists.
				proj.remainingRange += dir.magnitude;
				proj.overrideVelocity = () => {
					if (!enemy) return null;
					return (enemy.position - proj.position).normalized * proj.speed;
				};
				proj.startVelocity = normDir * proj.startVelocity.magnitude;
				// The projectile survives while the counter is below va. Example: va 2 lets hits
				// with counter 0 and 1 continue, and the hit with counter 2 ends it.
				if ((int)chainHitCount < va.value) {
					ctx.skipProjectileDie = true;
				}
				chainHitCount.value++;
				return ctx;
			}
		}

		private sealed class ChainHitTargetScope
		{
			public Character.ProjectileHitArgs ctx;
			public Character enemy;
			public Projectile proj;
			public ChainHitScope chainScope;

			/// <summary>
			/// Same candidate test as ChainHitScope's overlap filter, reading arg0 through
			/// chainScope.
			/// </summary>
			internal bool IsChainCandidate(Collider c)
			{
				var c1 = c.GetComponent<Character>();
				return (chainScope.arg0.IsNotNullOrEmpty() ? (c1?.HasItem(chainScope.arg0) ?? false) : true) && c1 != ctx.targetCharacter;
			}

			internal Vector3? GetOverrideVelocity()
			{
				if (!enemy) return null;
				return (enemy.position - proj.position).normalized * proj.speed;
			}
		}

		private sealed class HitBuffScope
		{
			public string arg0;
			public Character self;
			public Var<double> va;
			public List<Character> enemies;
			public string arg1;

			/// <summary>
			/// On a hit against a target holding arg0, applies one stack of arg1 to every enemy
			/// within va units of that target.
			/// </summary>
			internal void OnProjectileHit(Character.ProjectileHitArgs args)
			{
				var target = args?.targetCharacter;
				if (target?.HasItem(arg0, 1) == true)
				{
					self.OverlapEnemies(target.position, (float)va.value, ref enemies, null);
					foreach (var enemy in enemies.EmptyIfNull())
					{
						self.ApplyBuff(enemy, arg1, 1);
					}
				}
			}
		}

		private sealed class HitSelfBuffScope
		{
			public string arg0;
			public Character self;
			public Var<double> va;
			public List<Character> enemies;

			/// <summary>
			/// Like HitBuffScope, but the buff applied to nearby enemies is arg0 itself.
			/// </summary>
			internal void OnProjectileHit(Character.ProjectileHitArgs args)
			{
				var target = args?.targetCharacter;
				if (target?.HasItem(arg0, 1) == true)
				{
					self.OverlapEnemies(target.position, (float)va.value, ref enemies, null);
					foreach (var enemy in enemies.EmptyIfNull())
					{
						self.ApplyBuff(enemy, arg0, 1);
					}
				}
			}
		}

		private sealed class DamagedBuffScope
		{
			public Character self;
			public double arg0;
			public List<Character> enemies;
			public string arg1;
			public Var<double> va;

			/// <summary>
			/// On each damage taken, applies arg1 with va stacks to enemies within arg0 units of
			/// this character.
			/// </summary>
			internal void OnDamaged(Character.DamageInfo args)
			{
				self.OverlapEnemies(self.position, (float)arg0, ref enemies, null);
				foreach (var enemy in enemies.EmptyIfNull())
				{
					self.ApplyBuff(enemy, arg1, va.value);
				}
			}
		}

		private sealed class DropAroundScope
		{
			public Character self;
			public Var<GroupedStringList> va;

			/// <summary>
			/// Outside battle, nothing drops if the player already owns the item or any of it lies
			/// on the ground. In any state, nothing drops once more than 100 of that id are on the
			/// ground. Each drop vanishes after 15 seconds.
			/// </summary>
			internal void DropItemAt(Vector3 pos, string dropItemId, double countMul)
			{
				var a = DroppedItem.idToDroppedItemsDict?.TryGetValue(dropItemId)?.Count;
				var c = self.GetItemCount(dropItemId);
				if (!Util.isBattling && (c > 0 || a > 0))
					return;
				if (a > 100)
					return;
				var v = Util.DropItem(dropItemId, countMul, pos + Random.insideUnitSphere.SetY(0) * 0.2f);
				v.autoDisappearDuration = 15;
			}

			internal void DropAround()
			{
				if (!self) return;
				if (!self.isPlayerCharacter) return;
				// The int overload of Random.Range excludes its maximum, so the distance is 7 or 8
				// units.
				var pos = self.position + Random.insideUnitSphere.SetY(0).normalized * Random.Range(7, 9);
				// The point is kept inside the stage bounds after MakeExpand(-4, 0, -4).
				pos = pos.ClampInBounds(Util.stage.bounds.MakeExpand(-4, 0, -4));
				va.value?.Foreach(kv =>
				{
					// Each configured item independently has a 50% chance to drop at the shared
					// point.
					if (Random.value < 0.5f)
					{
						DropItemAt(pos, kv.key, kv.count);
					}
				});
			}

			internal void ClearDroppedItems()
			{
				va.value?.Foreach(kv =>
				{
					var ds = DroppedItem.idToDroppedItemsDict.TryGetValue(kv.key);
					if (ds == null) return;
					// The array copy makes destruction iterate a fixed snapshot, even if
					// destroying removes entries from the stored list.
					var items = ds.ToArray();
					if (items == null) return;
					items.Foreach(x =>
					{
						x.DestroySelfWithBurnOutEffect();
					});
				});
			}
		}

		private sealed class DropPositionScope
		{
			public Vector3 pos;
			public DropAroundScope dropScope;

			/// <summary>
			/// Per-entry 50% drop at a fixed point, delegating to DropAroundScope.DropItemAt.
			/// </summary>
			internal void TryDrop(GroupedStringList.Group kv)
			{
				if (UnityEngine.Random.value < 0.5f)
				{
					dropScope.DropItemAt(pos, kv.key, kv.count);
				}
			}
		}

		private sealed class SupplyBoxScope
		{
			public double totalTakeDamage;
			public Character self;
			public float lastShowEffectTime;
			public List<Character> enemies;
			public Func<Collider, bool> isNotSelfFilter;
			public Action<Character> pushAwayAction;

			internal double GetDamageRatio()
			{
				// Damage bonus ratio, rounded to one decimal and capped at 5. Example: 30 damage
				// on 100 max HP gives 30/5/100*10 = 0.6; 250 damage reaches the cap of 5.
				return Math.Min(Math.Round(totalTakeDamage / 5 / self.maxHp * 10, 1), 5);
			}

			internal Character.DamageInfo OnDamaged(Character.DamageInfo args)
			{
				totalTakeDamage += args.damage;
				var totalTakeDamageRatio = GetDamageRatio();
				// Text and effect are throttled to once per 0.1 seconds; the shown multiplier is 1
				// + ratio.
				if (Time.time - lastShowEffectTime > 0.1f)
				{
					self.ShowWorldTextEffect($"{"{0}倍掉落".Localize()}".TryFormat((1 + totalTakeDamageRatio).ToString()));
					Effect.Spawn("supplyBoxTakeDamage", self.position, null);
					lastShowEffectTime = Time.time;
				}
				// Size grows by half the ratio, capped at +2. Example: ratio 0.6 gives 1.3; ratio
				// 5 gives 3.
				self.bodyRatio = 1 + Mathf.Clamp((float)totalTakeDamageRatio / 2, 0, 2);
				args.hideEffect = true;
				if (args.attacker)
				{
					// Characters that the attacker counts as enemies within 4 units of the box are
					// pushed outward at speed 8. The filter and push delegates are cached on first
					// use.
					args.attacker.OverlapEnemies(self.position, 4, ref enemies, isNotSelfFilter ?? (isNotSelfFilter = IsNotSelf));
					enemies.Foreach(pushAwayAction ?? (pushAwayAction = PushAway));
				}
				Util.PlaySoundWithRandomPitch(SoundIds.supplyBoxTakeDamage);
				return args;
			}

			internal bool IsNotSelf(Collider x)
			{
				return x != self;
			}

			internal void PushAway(Character x)
			{
				x.TakeImpact((x.position - self.position).normalized * 8, 0.3f);
			}

			/// <summary>
			/// async void: the caller returns immediately while drops continue, 20 ms apart, each
			/// flying out from the box's position at call time. TryGenerateIntegerPartAndFractional
			/// supplies the drop count and the per-drop multiplier from baseDropCount times (1 +
			/// ratio).
			/// </summary>
			internal async void DropItems(string itemId, double countPerDrop, int baseDropCount, float baseMulPerDrop)
			{
				if (itemId == null) return;
				var totalTakeDamageRatio = 1 + GetDamageRatio();
				var (count, mulPerDrop) = FieldScripts.TryGenerateIntegerPartAndFractional(baseDropCount * totalTakeDamageRatio, 20);
				var startPos = self.position;
				for (int i = 0; i < count; i++)
				{
					var pos = startPos + Random.insideUnitSphere.SetY(0) * 0.5f;
					if (itemId == null || count == 0)
						break;
					Util.DropItem(itemId, countPerDrop * baseMulPerDrop * mulPerDrop, pos).PlayFlyAnimation(startPos, pos, 0.5f);
					await Task.Delay(20);
				}
			}

			internal void DropAll()
			{
				var dropItemIds = self?.GetVarValueGroupedStringList("dropItemIds");
				if (dropItemIds != null)
				{
					double totalCount = 0;
					// Drops every configured item, then an mpBank drop worth 10 per summed
					// configured count.
					dropItemIds.Foreach(kv =>
					{
						DropItems(kv.key, kv.count, 1, 1f);
						totalCount += kv.count;
					});
					DropItems(ConfigIds.item_mpBank, totalCount * 10, 1, 1f);
				}
			}

			internal void TakeSelfDamage()
			{
				// Each call removes a tenth of max HP, with lastAttacker cleared first.
				self.lastAttacker = null;
				self.hp.value -= self.maxHp / 10;
			}
		}

		private sealed class ImpactOnDamagedScope
		{
			public Character self;
			public List<Character> enemies;
			public Var<double> va;
			public Func<Collider, bool> isNotSelfFilter;
			public Action<Character> pushAwayAction;

			internal void OnDamaged(Character.DamageInfo args)
			{
				// Every damage event pushes enemies within 4 units away from this character at
				// speed va for 0.3 seconds.
				self.OverlapEnemies(self.position, 4, ref enemies, isNotSelfFilter ?? (isNotSelfFilter = IsNotSelf));
				enemies.Foreach(pushAwayAction ?? (pushAwayAction = PushAway));
			}

			internal bool IsNotSelf(Collider x)
			{
				return x != self;
			}

			internal void PushAway(Character x)
			{
				x.TakeImpact((x.position - self.position).normalized * (float)va.value, 0.3f);
			}
		}

		private sealed class DashImpactScope
		{
			public Character self;
			public Var<double> va;

			internal Character.ProjectileHitArgs OnProjectileHit(Character.ProjectileHitArgs args)
			{
				var findLastDashTime = Time.time - self?.ownerOrSelf?.lastDashTime;
				// Impact scales down linearly over 0.5 seconds after the last dash. Example: 0.25
				// s after a dash gives multiplier 0.5, so half of va. With no owner the elapsed
				// time is treated as 0, giving the full value.
				var multiplier = Mathf.Clamp01(1 - findLastDashTime.GetValueOrDefault() * 2);
				var impactSpeed = Mathf.Lerp(0, (float)va.value, multiplier);
				var dir = args.projectile?.velocity.normalized ?? Vector3.zero;
				if (impactSpeed <= 0) return args;
				args.targetCharacter?.TakeImpact(dir * impactSpeed, 0.1f);
				return args;
			}
		}

		private sealed class ItemPoolScope
		{
			public ItemFieldConditionEquipContext ctx;

			internal bool IsInPool(Item x)
			{
				// A null item is never in the pool.
				return x?.IsInPool(ctx.GetFieldValueString()) ?? false;
			}
		}

		private sealed class BossHpBarScope
		{
			public Character self;
			public InitFieldContext ctx;

			internal bool ShowBossHpBar()
			{
				var bossHpBar = Util.uiHud?.bossHpBar;
				if (!bossHpBar) return false;
				bossHpBar.SetIconFromConfig(self.config);
				// The name, value text, HP and buffs are refreshed only when Util.LimitRateInvoke
				// allows it for this field id. Icon, owner and visibility are set on every call.
				if (Util.LimitRateInvoke(ctx.fieldId, 1, 10))
				{
					bossHpBar.nameText?.SetText(self.config.finalDisplayName);
					bossHpBar.valueText?.SetActive(false);
					bossHpBar.SetValue(self.hp, self.maxHp);
					bossHpBar.SetBuffs(self.buffs);
				}
				bossHpBar.owner = self;
				bossHpBar.Show();
				return true;
			}

			internal void RefreshBuffs()
			{
				var bossHpBar = Util.uiHud?.bossHpBar;
				if (bossHpBar == null) return;
				bossHpBar.SetBuffs(self.buffs);
			}

			/// <summary>
			/// The bar is hidden only while this character owns it, so another boss's bar stays
			/// visible.
			/// </summary>
			internal void HideBossHpBar()
			{
				var bossHpBar = Util.uiHud?.bossHpBar;
				if (bossHpBar?.owner == self)
				{
					bossHpBar.SetActive(false);
				}
			}
		}

		private sealed class MultiProjectileScope
		{
			public Var<double> va;
			public Character self;

			internal Character.AttackArgs AddEmitCount(Character.AttackArgs args)
			{
				args.emitCount += (int)va.value;
				return args;
			}

			internal Character.AttackArgs ApplyDamageModifier(Character.AttackArgs args)
			{
				// Example: atk 100 with 4 projectiles and modifier 0.5 gives 100 * Lerp(0.25, 1,
				// 0.5) = 62.5. An additional 0.1 per extra projectile then adds 62.5 * 3 * 0.1,
				// giving 81.25.
				if (self?.ownerOrSelf?.isPlayerCharacter == true && args.validEmitCount >= 1)
				{
					var multiProjectileDamageModifier = self?.GetVarValueNumber(ConfigIds.field_multiProjectileDamageModifier) ?? 0;
					args.atk *= Mathf.Lerp(Mathf.Clamp01(1f / args.validEmitCount), 1, (float)multiProjectileDamageModifier);
					var additionalDamagePerProjectilePercent = self?.GetVarValueNumber(ConfigIds.field_multiProjectileAdditionalPercentDamage) ?? 0;
					args.atk += args.atk * (args.validEmitCount - 1) * additionalDamagePerProjectilePercent;
				}
				return args;
			}
		}

		private sealed class GroupedListScope
		{
			public Character self;
			public Var<GroupedStringList> va;
		}

		private sealed class EnchantConnectionScope
		{
			public Item self;
			public ConfigFieldValue va;
			public Action<Item> enchantWeaponAction;

			/// <summary>
			/// Does nothing while the item is not effective. Otherwise it enchants the connection
			/// root and then each of the root's weapons with va's children.
			/// </summary>
			internal void EnchantConnection()
			{
				if (!self.isEffective) return;
				var root = self.connectionRoot;
				self.EnchantTo(root, va.children, null, null, null);
				if (root != null)
				{
					var weapons = root.GetWeapons();
					if (weapons == null) return;
					weapons.Foreach(enchantWeaponAction ?? (enchantWeaponAction = EnchantWeapon));
				}
			}

			internal void EnchantWeapon(Item x)
			{
				self.EnchantTo(x, va.children, null, null, null);
			}
		}

		private sealed partial class ItemSlotScope
		{
			public Item self;
			public ConfigFieldValue va;
			public Action<InventorySlot> inventoryChangedAction;
		}
	}
}
