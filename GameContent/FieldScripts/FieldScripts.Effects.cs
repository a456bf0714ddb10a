/*
 * Wires stat-entry effects onto game objects. Each method reads its owner from the
 * InitFieldContext (a character, the player character, a buff or an item) plus one numeric or
 * grouped-string variable. It then registers handlers through VarUtil.Listen, IntervalUpdate or
 * WhenNotDefault, tied to that variable. Event handlers react to damage, kills, pickups, battle
 * start or settlement. onProcess* handlers form pipelines whose return value replaces the incoming
 * value, so they must always return something. Per-effect state such as counters, timestamps,
 * cached positions and spawned visuals lives in locals captured by the closures, so it is shared
 * by every handler one call registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using UnityEngine;

namespace GameContent
{
    public static partial class FieldScripts
    {
        // 受伤时添加增益
        private static void EfSurgeOfSwallow(InitFieldContext ctx)
        {
            var self = ctx.character;
            var groupedStringListVar = ctx.groupedStringListVar;
            // Every damage event adds each listed buff by its key and count, whatever the damage
            // amount; this uses AddBuff, while the battle-start variant below uses ApplyBuff.
            VarUtil.Listen(groupedStringListVar, self.onTakeDamage,
                takeDamageArgs => { groupedStringListVar.value.Foreach(g => self.AddBuff(g.key, g.count)); });
        }

        // 战斗开始时施加增益
        private static void EfBattleStartApplyBuff(InitFieldContext ctx)
        {
            var self = ctx.character;
            var groupedStringListVar = ctx.groupedStringListVar;
            // Fires once per battle start; self is passed as both applier and target, so the buffs
            // are self-applied.
            VarUtil.Listen(groupedStringListVar, self.onBattleStart,
                () => { groupedStringListVar.value.Foreach(g => self.ApplyBuff(self, g.key, g.count)); });
        }

        // 每场战斗将若干个减益转化为随机增益
        private static void EfConvertDebuffToBuff(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // The count lives in the closure and is reset only by the battle-start listener, which
            // makes the numeric variable a per-battle cap on conversions.
            var convertedCount = 0;
            VarUtil.Listen(va, self.onBattleStart, () => { convertedCount = 0; });
            // The returned id replaces the buff being added; unknown ids (null config) and
            // non-debuffs are passed through unchanged.
            VarUtil.Listen(va, self.onProcessAddBuffId, (string buffId) =>
            {
                var buffConfig = Util.GetConfig(buffId, true);
                if (buffConfig == null)
                {
                    return buffId;
                }

                if (!buffConfig.isDebuff)
                {
                    return buffId;
                }

                // With va = 2, the first two debuffs of a battle are converted and the third is
                // added as is.
                if (convertedCount >= va)
                {
                    return buffId;
                }

                convertedCount++;
                // The count rises before the pick, so it is spent even when no buff qualifies and
                // the ?. yields a null id; candidates are positive buffs with a duration above
                // zero and no longer than the debuff's, e.g. a 5-second debuff may become any
                // positive buff lasting up to 5 seconds.
                return Util.GetConfigs()
                    .Where(x => x.isPositiveBuff && x.buffDuration <= buffConfig.buffDuration && x.buffDuration > 0)
                    .ToList()
                    .GetRandomElement()?.id;
            });
        }

        // 战斗中同时存在的敌人数量增加
        private static void EfMobMaxExistingCountPlus(InitFieldContext ctx)
        {
            var self = ctx.playerCharacter;
            var va = ctx.numberVar;
            VarUtil.Listen(va, self.onProcessBattleMobMaxExistingCount, (int spawnCount) =>
            {
                // Each point of va adds half the spawn count: 10 with va 1 gives 15, while va 0.3
                // gives 11.5, which Mathf.RoundToInt rounds to the even 12.
                var extra = spawnCount * 0.5f * (float)va;
                return Mathf.RoundToInt(spawnCount + extra);
            });
        }

        // 副本-财宝：商店前几列商品免费
        private static void EfFreeItemPrice(InitFieldContext ctx)
        {
            var self = ctx.playerCharacter;
            var numberVar = ctx.numberVar;

            // Slots whose column (coord.x) is below numberVar get a price processor that returns
            // 0, so numberVar 2 frees columns 0 and 1; null lists, null slots and empty slots are
            // skipped, and the same list is returned.
            VarUtil.Listen(numberVar, self.onRestockProcessShopSlots, _shopSlotList =>
            {
                _shopSlotList.EmptyIfNull().Foreach(x =>
                {
                    if (x?.item != null)
                    {
                        if (x.coord.x < numberVar)
                        {
                            x.item.onProcessPrice.AddListener(_ => 0);
                        }
                    }
                });

                return _shopSlotList;
            });
        }

        // 副本-财宝
        private static void EfFreeStarUpgradePrice(InitFieldContext ctx)
        {
            var self = ctx.playerCharacter;
            var numberVar = ctx.numberVar;

            var appearedStageNumber = 0;
            VarUtil.Listen(numberVar, self.onRestockShop, (shop, reroll) =>
            {
                // Rerolls do nothing here, so the discount and its refresh hook are set up only on
                // a non-reroll restock.
                if (reroll)
                {
                    return;
                }

                applyProductList(shop.productList);
                // Reapplies the discount when a refresh covers the product section: either include
                // names it, or include is null and exclude does not name it (a null exclude counts
                // as not excluding).
                shop.onNeedsRefresh.AddListener(p =>
                {
                    if (p.include.TryContains(Util.UISectionNames.product.name))
                    {
                        applyProductList(shop.productList);
                    }
                    else if (p.include == null && !(p.exclude?.Contains(Util.UISectionNames.product.name) ?? false))
                    {
                        applyProductList(shop.productList);
                    }
                });

                void applyProductList(ListEnumerable<InventorySlot> productList)
                {
                    // Only common-rarity items that are valid for the shop and can still gain
                    // stars qualify; the list is ordered by star before every entry gets the
                    // multiplier.
                    var list =
                        productList
                            .Where(x =>
                                x?.item != null
                                && x.item.config.IsValidItemForShop()
                                && (x.item?.canUpgradeStar ?? false)
                                && x.item?.rarityId == ConfigIds.rarity_Common
                            )
                            .OrderBy(x => x.item.star)
                            .ToList();

                    // The processor scales the price to a tenth, e.g. 50 becomes 5.
                    list.Foreach(x => { x.item.onProcessPrice.AddListener(p => p * 0.1); });
                }
            });
        }

        // 受伤时向四周发射子弹：弹量=词条数值
        private static void EfKillingSpawnBullet(InitFieldContext ctx)
        {
            var self = ctx.character;
            var v = ctx.numberVar;
            VarUtil.Listen(v, self.onTakeDamage,
                takeDamageArgs =>
                {
                    // Bullets are spread evenly around the Y axis: v = 4 gives angles 0, 90, 180
                    // and 270; a count of zero or less skips the loop, so the division never runs
                    // with zero.
                    var bulletCount = Mathf.RoundToInt((float)v);

                    // The first weapon fires the bullets, falling back to the character itself
                    // when weaponList is null or Elem(0) yields null.
                    var skill = self.weaponList?.Elem(0) ?? self as Character;
                    var argsTemplate = skill.NewAttackArgs();
                    argsTemplate.muzzlePosition = self.position;
                    for (int i = 0; i < bulletCount; i++)
                    {
                        var eulerAngle = (float)i / bulletCount * 360f;
                        var direction = Quaternion.Euler(0, eulerAngle, 0) * Vector3.forward;
                        // Each bullet gets a sub-clone of the template, so setting its direction
                        // leaves the shared template and the other bullets untouched.
                        var args = argsTemplate.CloneAsSub();
                        args.direction = direction;
                        skill.EmitProjectile(args);
                    }
                });
        }

        // 拾取物品：每100次获得金钱
        private static void EfCountToMoney(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Each pickup adds one to the count, and every hundredth pickup grants money equal to
            // va; because the step is 1, the loop pays at most once per pickup.
            double reqCount = 100;
            double counter = 0;
            var muteEvent = false;
            VarUtil.Listen(va, self.onPickupItem, (droppedItem) =>
            {
                counter += 1;
                muteEvent = true;
                while (counter >= reqCount)
                {
                    counter -= reqCount;
                    if (counter < 0) break;
                    self.AddMoney(va);
                }

                muteEvent = false;
            });
        }

        // 生命输出
        private static void EfSurgeOfHp(InitFieldContext ctx)
        {
            var self = ctx.character;
            var groupedStringListVar = ctx.groupedStringListVar;
            VarUtil.Listen(groupedStringListVar, self.onTakeDamage,
                args =>
                {
                    // Zero or negative damage grants nothing; otherwise each listed item is added
                    // at its fixed count, independent of the damage size.
                    if (args.damage <= 0)
                    {
                        return;
                    }

                    groupedStringListVar.value.Foreach(g => self.AddItem(g.key, g.count));
                });
        }

        // 输出！
        private static void EfSurgeItem(InitFieldContext ctx)
        {
            var self = ctx.character;
            var groupedStringListVar = ctx.groupedStringListVar;
            VarUtil.Listen(groupedStringListVar, self.onTakeDamage,
                args =>
                {
                    // Here the amount scales with the damage and there is no damage check: 3
                    // damage with count 2 adds 6 of that item.
                    groupedStringListVar.value.Foreach(g => { self.AddItem(g.key, args.damage * g.count); });
                });
        }

        // 护盾抸取
        private static void EfAbsorbArmour(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberVar = ctx.numberVar;
            // On each interval, spends 10 money for numberVar armour items; armor is the armour
            // stat (the cap) and currentArmor is the held count.
            VarUtil.IntervalUpdate(numberVar, self, () =>
            {
                var cost = 10;
                // 金钱不足
                if (self.GetItemCount(ConfigIds.item_moneyItem) < cost)
                {
                    return;
                }

                var armor = self.GetVarValueNumber(ConfigIds.field_armor);
                var currentArmor = self.GetItemCount(ConfigIds.item_armor);
                // 护盾无需
                if (Math.Min(numberVar, armor - currentArmor) <= 0)
                {
                    return;
                }

                self.RemoveItem(ConfigIds.item_moneyItem, cost);
                self.AddItem(ConfigIds.item_armor, numberVar);
            });
        }


        // 副本-财宝-防御之盾
        private static void EfDefenseGainOnStageClear(InitFieldContext ctx)
        {
            var item = ctx.item;
            // Subscribes to whichever owner the item has, through the selector, and acts on
            // settlement only while the item is effective.
            item.ListenOwner(owner => owner?.onSettle, settleInfo =>
            {
                if (!item.isEffective)
                {
                    return;
                }

                var basePercentage = item.GetEquippedFieldNumber(ctx.fieldId);
                // Grants a share of the owner's current money: 200 money at 0.1 gives 20, with
                // Math.Round applied before adding and showing it in the settlement UI.
                var amount = Math.Round(item.ownerCharacter.GetItemCount(ConfigIds.item_moneyItem) * basePercentage);
                item.ownerCharacter.AddItem(ConfigIds.item_moneyItem, amount);
                settleInfo.AddUIField(item.iconRichTextAndDisplayName,
                    "获得了: {0}".Localize().TryFormat(Util.FormatCount(amount)));
            });
        }

        // 触发连续攻击
        private static void EfSubAttack(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Both lists are shared by the prepare and perform listeners; prepare clears them at
            // the start of each attack so targets do not carry over.
            var targetPositions = new List<Vector3>();
            var targetedColliders = new HashSet<Collider>();
            VarUtil.Listen(va, self.onInjectAttackPrepare, () =>
            {
                // 目标之前没有帧间隔
                targetPositions.Clear();
                targetedColliders.Clear();
                return false;
            });
            VarUtil.Listen(va, self.onInjectAttackPerform, () =>
            {
                var canEmit = false;
                // Scanning runs only while the attack is still performing and the character is not
                // the client master; it gathers overlapping colliders on the hit mask other than
                // its own.
                if (!self.attackPerformFinished && !self.isClientMaster)
                {
                    // 照搬 HitCollisionEffect.OnTakeEffectHit* 这部分逻辑
                    var overlapList =
                        Util.OverlapSphereAll(self.position, self.colliderRadius, layerMask: self.hitMask.value);
                    foreach (var collider in overlapList.Where(c => c != self.collider))
                    {
                        if (collider.TryGetComponent(out IEntity entity) && entity.IsLayerIn(self.hitMask.value))
                        {
                            // 策略-不攻击已死的---破案了，对这个情况的处理应该在 Character.Attack* 中
                            if (entity is Character character && character.isDied)
                            {
                                continue;
                            }

                            // 策略-不攻击重新进入碰撞的
                            if (targetedColliders.Contains(collider))
                            {
                                continue;
                            }

                            // 其他情况
                            canEmit = true;
                            // Stores the target's position converted through StageCoordinate to a
                            // valid stage position.
                            targetPositions.Add(new StageCoordinate(entity.position).validPosition);
                        }
                    }
                }

                // For each recorded position, fires the nameless main weapon from the character's
                // position toward that target.
                if (canEmit && self.attackPerformFinished)
                {
                    foreach (var targetPos in targetPositions)
                    {
                        self.skill_namelessMainWeapon.Attack(
                            attackerPositionOverride: self.position,
                            attackerDirectionOverride: targetPos - self.position
                        );
                    }
                }

                return false;
            });
        }

        // 子弹附加延迟
        private static void EfBulletPrepareDurationPlus(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberVar = ctx.numberVar;
            // Every attack-args object the character creates passes through here and gets
            // numberVar added to prepareDuration, so a negative value shortens it.
            VarUtil.Listen(numberVar, self.onProcessNewAttackArgs, args =>
            {
                args.prepareDuration += numberVar;
                return args;
            });
        }

        // 子弹附加持续
        private static void EfBulletPerformSustainDurationPlus(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberVar = ctx.numberVar;
            // Same pipeline as above, extending performSustainDuration by numberVar.
            VarUtil.Listen(numberVar, self.onProcessNewAttackArgs, args =>
            {
                args.performSustainDuration += numberVar;
                return args;
            });
        }

        // 子弹附加间隔
        private static void EfBulletPerformSustainIntervalPlus(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberVar = ctx.numberVar;
            // Same pipeline again, adding numberVar to performSustainInterval.
            VarUtil.Listen(numberVar, self.onProcessNewAttackArgs, args =>
            {
                args.performSustainInterval += numberVar;
                return args;
            });
        }

        // 击杀的渴望
        private static void EfLifeStealOnKill(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            VarUtil.Listen(numberWrapper, self.onKill, hitArgs =>
            {
                // Kills of environment objects heal nothing; the flat heal goes to ownerOrSelf, so
                // a sub-character's kill heals its owner.
                if (hitArgs.target is EnvObject)
                {
                    return;
                }

                self.ownerOrSelf?.IncreaseHp(numberWrapper);
            });
        }

        // 破空光波
        private static void EfLifeStealOnApplyCountGe1(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            VarUtil.Listen(numberWrapper, self.onApplyDamage, damageArgs =>
            {
                // Heals a flat amount per damage application, not per point of damage, skipping
                // null targets and environment objects.
                if (damageArgs.target == null || damageArgs.target is EnvObject)
                {
                    return;
                }

                self.ownerOrSelf?.IncreaseHp(numberWrapper);
            });
        }

        private static void EfLifeStealOnApplyPropDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            VarUtil.Listen(numberWrapper, self.onApplyDamage, damageArgs =>
            {
                if (damageArgs.target is EnvObject)
                {
                    return;
                }

                // Heals in proportion to damage: 40 damage at 0.05 heals 2; only environment
                // targets are excluded.
                self.ownerOrSelf?.IncreaseHp(damageArgs.damage * numberWrapper);
            });
        }

        // 伤害反噬
        private static void EfLifeStealOnApplyByOppositePropDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            VarUtil.Listen(numberWrapper, self.onApplyDamage, damageArgs =>
            {
                // Heals the master rather than ownerOrSelf, with no target check; without a master
                // nothing happens.
                if (self.master == null)
                {
                    return;
                }

                self.master.IncreaseHp(damageArgs.damage * numberWrapper);
            });
        }

        private static void EfLifeStealOnApplyByOppositePropDamageAlways(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            // Once the variable is non-default, the master's obstacle avoidance and this
            // character's nav agent are turned off.
            VarUtil.WhenNotDefault(numberWrapper, () =>
            {
                self.master?.DisableObstacleAvoidance();
                self.allowNavAgent = false;
            });

            VarUtil.Listen(numberWrapper, self.onProcessGetTarget, (Character target) =>
            {
                if (self.master == null)
                {
                    return target;
                }

                // Retargets sub-characters into a chain: index 0 targets the master, and index n
                // targets the sub-character at n - 1; without a master the original target is
                // kept.
                var subCharacterIndex = self.indexInMasterSubCharacterList;
                if (subCharacterIndex == 0)
                {
                    return self.master;
                }

                return self.master.subCharacterListOrNew?.Elem(subCharacterIndex - 1);
            });
        }

        private static void EfLifeStealOnApplyByNotDying(InitFieldContext ctx)
        {
            var self = ctx.character;
            var numberWrapper = ctx.numberVar;

            var targetPos = (Vector3?)null;
            // The follow position is passed through unchanged.
            VarUtil.Listen(numberWrapper, self.onProcessGetFollowPosition,
                (Vector3 v) =>
                {
                    return v;
                });
        }

        // 持续受到伤害
        private static void EfIntervalTakeDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Each interval the character damages itself by va with no attacker.
            VarUtil.IntervalUpdate(va, self, () => { self.TakeDamage(va, null, false, false); });
        }

        // 脐带：持续吸取目标生命，治疗施加者
        private static void EfUmbilicalCordLifeDrain(InitFieldContext ctx)
        {
            // The context owner here is a buff; ef is captured so one cord visual is reused across
            // ticks, and the second callback given to WhenNotDefault recycles it.
            var self = ctx.buff;
            var va = ctx.numberVar;
            UmbilicalCordEffect ef = null;
            VarUtil.WhenNotDefault(va, () => { }, () => { ef?.Recycle(); });
            VarUtil.IntervalUpdate(va, self, () =>
            {
                // Nothing happens while the applier or the target is missing or dead.
                if (self.applier == null || self.target == null || self.applier.isDied || self.target.isDied)
                {
                    return;
                }

                // Respawns the visual when it is absent or no longer living; its endpoint lambdas
                // re-read the positions and yield null once the buff, applier or target is gone.
                if (ef == null || !ef.isLiving)
                {
                    ef = UmbilicalCordEffect.Spawn(
                        () => self != null && self.applier != null ? self.applier.center : (Vector3?)null,
                        () => self != null && self.target != null ? self.target.center : (Vector3?)null
                    );
                }

                // Drains the applier's atk from the target and heals the applier by atk × va: atk
                // 20 at va 0.5 takes 20 HP and heals 10.
                self.target.DecreaseHp((double)self.applier.atk, false);
                self.applier.Heal((double)self.applier.atk * va);
            });
        }

        // 造成伤害时施加增益（限频）
        private static void EfApplyBuffsOnApplyDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            VarUtil.Listen(va, self.onApplyDamage, args =>
            {
                // Gated by Util.LimitRateInvoke keyed on the field id; when it returns false, the
                // hit applies nothing.
                if (!Util.LimitRateInvoke(ctx.fieldId, 1f, 10))
                {
                    return;
                }

                // Applies the listed buffs, passing the damaged target and the attacker.
                self.ApplyBuffs(va, args.target, args.attacker);
            });
        }

        // 受到伤害时施加增益（限频）
        private static void EfApplyBuffsOnTakeDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            VarUtil.Listen(va, self.onTakeDamage, args =>
            {
                if (!Util.LimitRateInvoke(ctx.fieldId, 1f, 10))
                {
                    return;
                }

                // The taking-damage counterpart passes only the attacker.
                self.ApplyBuffs(va, args.attacker);
            });
        }

        // 受到伤害时生成实体
        private static void EfCreateEntitiesOnTakeDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            VarUtil.Listen(va, self.onTakeDamage,
                args => { Util.CreateEntitiesWithEffect(va.value, self.position, self.colliderRadius); });
        }

        private static void EfEmitSubCharacter(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;

            VarUtil.Listen(va, self.onProcessAttack,
                (Character.AttackArgs args) =>
                {
                    // The direction is computed lazily: seconds since entering the attack-perform
                    // state times va, in degrees around Y; va 90 after 2 seconds turns it 180°,
                    // and a null enter time gives no rotation.
                    args.overrideDirection = () =>
                    {
                        var v = args.directionBase;
                        var t = self?.state_attackPerform?.enterTime;
                        var time = Util.time - t;
                        var num = (time ?? 0) * (float)va;
                        v = Quaternion.Euler(0, (float)num, 0) * v;
                        return v;
                    };

                    return args;
                }
            );
        }

        private static void EfJumpToRandomPosition(InitFieldContext ctx)
        {
            Vector3 destPos;
            var self = ctx.character;
            var numberVar = ctx.numberVar;

            destPos = default;
            var lastTime = 0f;
            VarUtil.Listen(numberVar, self.onProcessGetFollowPosition,
                (Vector3 v) =>
                {
                    if (self.target == null)
                    {
                        return v;
                    }

                    // Recomputes at most every 0.5 seconds and returns the cached destination in
                    // between; with no target the incoming position is kept.
                    if (Time.time - lastTime > 0.5f)
                    {
                        var targetPos = self.targetPosition;
                        var currentPos = self.position;
                        // Points away from the target, so the destination is 5 units further from
                        // it; if that is outside the stage, a random stage point is used.
                        var toTargetDir = currentPos - targetPos;
                        destPos = self.position + toTargetDir.normalized * 5;
                        if (!Util.stage.IsInStage(destPos))
                        {
                            destPos = Util.stage.GetRandomPoint();
                        }

                        lastTime = Time.time;
                    }

                    return destPos;
                });
        }


        // 临时加强
        private static void EfWeaponBoostByNearDeath(InitFieldContext ctx)
        {
            var self = ctx.character;
            var groupedStringListVar = ctx.groupedStringListVar;
            // Runs on every HP change: while near death it applies the listed buffs to itself;
            // otherwise it removes the same keys and counts.
            VarUtil.Listen(groupedStringListVar, self.hp.onChanged, (double v, double attacker) =>
            {
                if (self.isNearDeath)
                {
                    groupedStringListVar.value.Foreach(g => self.ApplyBuff(self, g.key, g.count));
                }
                else
                {
                    groupedStringListVar.value.Foreach(g => self.RemoveBuff(g.key, g.count));
                }
            });
        }

        private static void EfCollisionDamagePlusByEnemy(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            VarUtil.Listen(va, self.onProcessApplyDamage,
                (Character.DamageInfo args) =>
                {
                    // Only targets of mob type are affected, with damage scaled by 1 + va: 50 at
                    // 0.2 becomes 60; a null target is left unchanged.
                    if (args.target?.IsType(ConfigIds.type_Mob) ?? false)
                    {
                        args.damage += args.damage * va;
                    }
                    return args;
                });
        }

        private static void EfCollisionDamagePlus(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Adds a flat va to each collision damage value.
            VarUtil.Listen(va, self.onProcessApplyCollisionDamage, (dmg, target) => dmg + va);
        }

        private static void EfBattleStartEmitSubCharacter(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            // At battle start, the owner (or self) creates the listed sub-characters with self's
            // hostility; player-team ones post a yellow-named death message when they die.
            VarUtil.Listen(va, self.onBattleStart, () => self.ownerOrSelf.CreateSubCharacters(
                va,
                isEnemyOfPlayer: self.isEnemyOfPlayer,
                onCreate: s =>
                {
                    if (s.isPlayerTeam)
                    {
                        s.onDie.AddListener(() =>
                        {
                            Util.OpenUIMessageStrip(
                                "{0}死亡".TryFormat(s.iconRichTextAndDisplayName.AddRichTagColor(ThemeColors.yellow)), 0.5f);
                        });
                    }
                }
            ));
        }

        // 聚凝十环
        private static void EfFollowByCircle(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // The nav agent is turned off once the variable is non-default; va gates the effect
            // but does not enter the position math.
            VarUtil.WhenNotDefault(va, () => { self.allowNavAgent = false; });
            VarUtil.Listen(va, self.onProcessGetFollowPosition,
                (Vector3 v) =>
                {
                    var master = self.master;
                    if (master == null)
                    {
                        return v;
                    }

                    // Spaces sub-characters evenly and spins the ring 180° per second: with 4 of
                    // them, index 1 starts at 90° plus the time term.
                    var circleDirection = Quaternion.Euler(0,
                            self.indexInMasterSubCharacterList / (float)self.master.subCharacterCount * 360
                            + Util.time * 180,
                            0)
                        * Vector3.forward;

                    // The ring sits 0.5 beyond where the two colliders would touch.
                    var distance = master.colliderRadius + self.colliderRadius + 0.5f;
                    var pos = master.position + circleDirection * distance;
                    return pos;
                });
        }

        // 体格增幅
        private static void EfEnlargeByPropertyPlus(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // colliderRatio follows the variable's new value on each change, e.g. 1.5 sets the
            // ratio to 1.5; the previous value is ignored.
            va.onChanged.AddListener((v, lastV) => self.colliderRatio = (float)v);
        }
    }
}
