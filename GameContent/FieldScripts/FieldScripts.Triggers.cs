/*
 * Field-script bodies that turn a configured value into behaviour on a character, buff or player.
 * Each method reads its value from the init context (a number, grouped item list or extra generic
 * arguments from the field script) and hands a lambda to VarUtil.Listen on one of the character's
 * events, or to VarUtil.IntervalUpdate for timed ticks. Most listeners read the value again when
 * they run rather than copying it up front. Per-script state (counters, latches, timestamps,
 * reusable enemy lists) lives in locals captured by the lambdas, so each init call keeps its own
 * copy.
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
        private sealed partial class FieldScriptBodies
        {
            /// <summary>
            /// Doubles a hit's damage with probability numberVar: with 0.25 about one hit in four
            /// becomes 2x, and 0 never fires. The processed args must be returned so the damage
            /// pipeline uses the changed value.
            /// </summary>
            internal void DoubleDamageChance(GameCore.InitFieldContext ctx)
            {
                var c = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, c.onProcessApplyDamage, args =>
                {
                    if (UnityEngine.Random.value < va)
                    {
                        args.damage *= 2;
                    }

                    return args;
                });
            }

            /// <summary>
            /// At settle, moves up to numberVar of item arg0 into item arg1 and reports it on the
            /// settle UI. With 7 of arg0 and a value of 3, three are removed, three of arg1 are
            /// added and the line shows the count 3.
            /// </summary>
            internal void ConvertItemsOnSettle(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                var arg1 = c.GetGenericArgString(1);
                VarUtil.Listen(va, self.onSettle, settleInfo =>
                {
                    var originalItemCount = self?.GetItemCount(arg0) ?? 0;
                    // Nothing to convert, so no UI line is added for this settle.
                    if (originalItemCount == 0)
                    {
                        return;
                    }
                    var transferCount = Math.Min(originalItemCount, va);
                    // The remove and the add use the same count, so the total number of items is
                    // kept.
                    self.RemoveItem(arg0, transferCount);
                    self.AddItem(arg1, transferCount);
                    var p1 = Util.GetConfig(arg0);
                    var p2 = Util.GetConfig(arg1);
                    // The localized format gets the source icon as {0}, the target icon as {1} and
                    // the formatted count as {2}.
                    settleInfo.AddUIField(LocalizationUtil.Localize("有{2}个{0}变成了{1}").TryFormat(p1.iconRichText,
                        p2.iconRichText, Util.FormatCount(transferCount, 0)));
                });
            }

            /// <summary>
            /// Works on the player character and ties money pickups to a lost-money item: unpicked
            /// money is burned away at battle end, and any money item reported as disappearing adds
            /// its count as lost money.
            /// </summary>
            internal void TrackLostMoney(GameCore.InitFieldContext ctx)
            {
                var self = ctx.playerCharacter;
                var e = ctx.numberVar;
                VarUtil.Listen(e, self.onBattleEnd, () =>
                {
                    // Only active money drops are burned. ToList takes a snapshot first, so
                    // destroying entities does not change the sequence while it is being walked.
                    Util.stage.entities
                        .Where(x => x is DroppedItem droppedItem && droppedItem.isActiveInHierarchy &&
                                    droppedItem.itemId == ConfigIds.item_moneyItem)
                        .Select(x => x as DroppedItem)
                        .ToList()
                        .Foreach(x => { x.DestroySelfWithBurnOutEffect(); });
                });
                VarUtil.Listen(e, self.onAnyDroppedItemDisappear, item =>
                {
                    // Any other dropped item, or a null item, is ignored.
                    if (item?.itemId != ConfigIds.item_moneyItem)
                    {
                        return;
                    }
                    self.AddItem(ConfigIds.item_lostMoney, item.itemCount);
                });
            }

            /// <summary>
            /// Adds a flat numberVar of MP when a battle ends.
            /// </summary>
            internal void RestoreMpOnBattleEnd(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, self.onBattleEnd, () =>
                {
                    self.IncreaseMp(va);
                });
            }

            /// <summary>
            /// Adds numberVar as a share of max MP at battle end. With 0.1 and max MP 200, that is
            /// 20.
            /// </summary>
            internal void RestoreMpRatioOnBattleEnd(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, self.onBattleEnd, () =>
                {
                    self.IncreaseMp(va * self.maxMp);
                });
            }

            /// <summary>
            /// Same ratio rule as the battle-end version, but it runs when a battle starts.
            /// </summary>
            internal void RestoreMpRatioOnBattleStart(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, self.onBattleStart, () =>
                {
                    self.IncreaseMp(va * self.maxMp);
                });
            }

            /// <summary>
            /// Grants the grouped item list each time a dash starts. The method after it does the
            /// same when a dash ends.
            /// </summary>
            internal void AddItemsOnDashStart(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                VarUtil.Listen(va, self.onDashStart, () =>
                {
                    self.AddItems(va);
                });
            }

            internal void AddItemsOnDashEnd(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;

                VarUtil.Listen(va, self.onDashEnd, () =>
                {
                    self.AddItems(va);
                });
            }

            /// <summary>
            /// Grants the item list on every collision damage this character applies. The damage is
            /// returned unchanged, so the hit is not altered.
            /// </summary>
            internal void AddItemsOnCollisionDamage(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                VarUtil.Listen(va, self.onProcessApplyCollisionDamage, (dmg, other) =>
                {
                    self.AddItems(va);
                    return dmg;
                });
            }

            /// <summary>
            /// An interval of 0 runs the tick every update, and scaling by deltaTime makes
            /// numberVar a per-second rate. At 5 per second, a 0.2 s frame adds 1 stamina.
            /// </summary>
            internal void RegenerateStamina(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                VarUtil.IntervalUpdate(va, self, 0, false, () =>
                {
                    self.stamina.value += va * Util.deltaTime;
                });
            }

            /// <summary>
            /// Grants each group's count of its item key on the first projectile hit of an attack,
            /// but only when the target is a Monster.
            /// </summary>
            internal void AddItemsOnFirstMonsterHit(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                VarUtil.Listen(va, self.onProjectileFirstHitInAttack, args =>
                {
                    if (args?.targetCharacter is Monster)
                    {
                        va.value.Foreach(g => { self.AddItem(g.key, g.count); });
                    }
                });
            }

            /// <summary>
            /// On a kill, grants the item list to the owner (or to self when there is no owner) if
            /// the victim holds the marker item named by generic arg 0. The marker id is read again
            /// at each kill.
            /// </summary>
            internal void AddItemsOnKillMarkedTarget(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var initer = ctx.fieldScript;
                VarUtil.Listen(va, self.onKill, hitArgs =>
                {
                    var itemId = initer.GetGenericArgString(0);
                    if (hitArgs.targetCharacter?.HasItem(itemId) ?? false)
                    {
                        va.value.Foreach(g => { self.ownerOrSelf?.AddItem(g.key, g.count); });
                    }
                });
            }

            /// <summary>
            /// On killing a target that holds marker item arg 0, explodes at the victim's position.
            /// numberVar is the explosion's float parameter and the kill hit's damage is passed as
            /// the explosion damage.
            /// </summary>
            internal void ExplodeOnKillMarkedTarget(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var initer = ctx.fieldScript;

                VarUtil.Listen(va, self.onKill, hitArgs =>
                {
                    var itemId = initer.GetGenericArgString(0);
                    if (hitArgs.targetCharacter?.HasItem(itemId) ?? false)
                    {
                        self.ApplyExplosion(hitArgs.targetCharacter.position, (float)(double)va, hitArgs.damage);
                    }
                });
            }

            /// <summary>
            /// Grants the item list once when the stack count of buff arg0 reaches arg1. The added
            /// flag latches the reward, and lastCount lets the latch reset.
            /// </summary>
            internal void AddItemsOnBuffCountReached(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                var arg1 = (int)c.GetGenericArgInt(1);
                var lastCount = 0d;
                var added = false;
                VarUtil.Listen(va, self.onAddedBuff, (buff, addCount) =>
                {
                    // Additions of other buffs are ignored, so the latch only follows arg0.
                    if (buff?.id != arg0)
                    {
                        return;
                    }
                    var cur = self.GetBuffCount(arg0);
                    // A lower count than last time means stacks were lost. Clearing the latch lets
                    // the threshold pay out again, for example 5 stacks, then down to 2, then back
                    // up to 5.
                    if (lastCount > cur)
                    {
                        added = false;
                    }

                    if (cur >= arg1 && !added)
                    {
                        self.AddItems(va.value);
                        added = true;
                    }

                    lastCount = cur;
                });
            }

            /// <summary>
            /// Same latch as the buff-count version, but it follows the combo-count item on the
            /// owner (or self). It checks only when that item is added, and pays once per climb to
            /// arg0.
            /// </summary>
            internal void AddItemsOnComboReached(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var c = ctx.fieldScript;
                var arg0 = (int)c.GetGenericArgInt(0);
                var lastCount = 0d;
                var added = false;
                VarUtil.Listen(va, self.onAddItem, (item, addCount) =>
                {
                    if (item?.id != ConfigIds.item_comboCount)
                    {
                        return;
                    }

                    var cur = self.GetOwnerOrSelfItemCount(ConfigIds.item_comboCount);
                    if (lastCount > cur)
                    {
                        added = false;
                    }

                    if (cur >= arg0 && !added)
                    {
                        self.AddItems(va.value);
                        added = true;
                    }

                    lastCount = cur;
                });
            }

            /// <summary>
            /// Grants the item list at every multiple of arg0 in the combo count. With arg0 = 5, it
            /// pays at combo 5, 10, 15 and so on.
            /// </summary>
            internal void AddItemsEveryComboStep(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var c = ctx.fieldScript;
                var arg0 = (int)c.GetGenericArgInt(0);
                VarUtil.Listen(va, self.onAddItem, (item, addCount) =>
                {
                    if (item?.id != ConfigIds.item_comboCount)
                    {
                        return;
                    }

                    var cur = self.GetOwnerOrSelfItemCount(ConfigIds.item_comboCount);
                    // A combo of 0 would pass the modulo test, so it is excluded here.
                    if (cur == 0)
                    {
                        return;
                    }

                    // The count is rounded before the modulo so that a double value such as 9.9999
                    // still counts as 10.
                    if ((int)Math.Round(cur) % arg0 == 0)
                    {
                        self.AddItems(va.value);
                    }
                });
            }

            /// <summary>
            /// On each applied damage, with probability numberVar, applies one stack of buff arg0
            /// to the damaged target.
            /// </summary>
            internal void ApplyBuffChanceOnDamage(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onApplyDamage, args =>
                {
                    if (UnityEngine.Random.value < va)
                    {
                        self.ApplyBuff(args.target, arg0, 1);
                    }
                });
            }

            /// <summary>
            /// Raises projectile damage by numberVar per copy of item arg0 the target holds. With
            /// damage 100, 3 copies and 0.1, the damage becomes 100 + 100*3*0.1 = 130.
            /// </summary>
            internal void BonusDamagePerTargetItem(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onProcessProjectileHit, hit =>
                {
                    var t = hit.targetCharacter;
                    // Hits with no character target pass through unchanged.
                    if (t is null)
                    {
                        return hit;
                    }

                    var count = t.GetItemCount(arg0);
                    hit.damage += hit.damage * count * va;

                    return hit;
                });
            }

            /// <summary>
            /// Counts kills in a captured counter and grants the item list, plus its world-text
            /// popup, every reqCount kills. With 3, that is kills 3, 6, 9 and so on.
            /// </summary>
            internal void AddItemsEveryKills(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var c = ctx.fieldScript;
                var reqCount = c.GetGenericArgInt(0);
                var counter = 0;
                VarUtil.Listen(va, self.onKill, args =>
                {
                    // Environment objects neither advance nor reset the counter.
                    if (args?.targetCharacter is EnvObject)
                    {
                        return;
                    }
                    if (++counter % reqCount == 0)
                    {
                        self?.ownerOrSelf?.AddItems(va);
                        self?.ownerOrSelf?.ShowWorldTextEffectForAddItems(va);
                    }
                });
            }

            /// <summary>
            /// When this character's own projectile hits, gathers the enemies within radius
            /// numberVar around the target. The owner (or self) gains the counts of items arg0 and
            /// arg1 that each of them holds.
            /// </summary>
            internal void CollectItemsFromNearbyEnemies(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                var arg1 = c.GetGenericArgString(1);
                // One list is reused across hits and handed to CollectEnemies to fill each time.
                var enemies = new List<Character>();
                VarUtil.Listen(va, self.onProjectileHit, args =>
                {
                    // Projectiles owned by anything else, including summons, are skipped.
                    if (args?.projectile?.owner != self)
                    {
                        return;
                    }

                    Stage.CollectEnemies(args.targetCharacter, arg0, arg1, (float)(double)va, enemies);
                    foreach (var enemie in enemies)
                    {
                        self.ownerOrSelf.AddItem(arg0, enemie.GetItemCount(arg0));
                        self.ownerOrSelf.AddItem(arg1, enemie.GetItemCount(arg1));
                    }
                });
            }

            /// <summary>
            /// On its own projectile hits, gathers enemies within radius numberVar that relate to
            /// item arg0. For each one, it takes item arg0 off both self and the owner, then sets
            /// self's amount from that enemy's count.
            /// </summary>
            internal void CopyItemFromNearbyEnemies(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                var enemies = new List<Character>();
                VarUtil.Listen(va, self.onProjectileHit, args =>
                {
                    if (args?.projectile?.owner != self)
                    {
                        return;
                    }

                    Stage.CollectEnemies(args.targetCharacter, arg0, (float)(double)va, enemies);
                    foreach (var enemie in enemies)
                    {
                        self.RemoveItem(arg0);
                        self.ownerOrSelf.RemoveItem(arg0);
                        self.AddItem(arg0, enemie.GetItemCount(arg0));
                    }
                });
            }

            /// <summary>
            /// Like the per-item projectile bonus, but it hooks the general damage pipeline, and a
            /// missing target counts as 0 items, which leaves the damage as it is.
            /// </summary>
            internal void BonusDamagePerTargetItemOnApply(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onProcessApplyDamage, args =>
                {
                    var count = args.target?.GetItemCount(arg0) ?? 0;
                    args.damage += args.damage * count * va;
                    return args;
                });
            }

            /// <summary>
            /// Each time buff arg0 is applied, lengthens its remaining duration by numberVar times
            /// its configured duration. With a 4 s duration and 0.5, it adds 2 s per application.
            /// </summary>
            internal void ExtendBuffDuration(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onApplyBuff, buff =>
                {
                    if (buff?.config?.id != arg0)
                    {
                        return;
                    }

                    buff.buffDuration.value += buff.buffDurationInConfig * va;
                });
            }

            /// <summary>
            /// Sets the max stack count of buff arg0 to its configured max plus numberVar. The
            /// value is assigned rather than added, so repeated applications do not keep raising
            /// it.
            /// </summary>
            internal void IncreaseBuffMaxCount(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onApplyBuff, buff =>
                {
                    if (buff?.config?.id != arg0)
                    {
                        return;
                    }

                    // Buffs with unlimited stacks keep their unlimited max.
                    if (buff.isInfinityMaxCount)
                    {
                        return;
                    }

                    buff.maxCount.value = buff.maxCountInConfig + va;
                });
            }

            /// <summary>
            /// When this character takes damage, applies buff arg1 to enemies within radius arg0,
            /// scaled by each enemy's currentStack. Non-player enemies apply the same buff back to
            /// this character.
            /// </summary>
            internal void SpreadBuffOnTakeDamage(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgNumber(0);
                var arg1 = c.GetGenericArgString(1);
                var enemies = new List<Character>();
                VarUtil.Listen(va, self.onTakeDamage, args =>
                {
                    // Damage tagged seed or homing is skipped, so those hits do not spread the
                    // buff.
                    if (args.kw.ContainsAny(KWs_char.seed, KWs_char.homing))
                    {
                        return;
                    }

                    Stage.CollectEnemies(self, (float)arg0, enemies);

                    foreach (var enemie in enemies)
                    {
                        self.ApplyBuff(enemie, arg1, 1 * enemie.currentStack);
                        if (!enemie.isPlayerCharacter)
                        {
                            enemie.ApplyBuff(self, arg1, 1 * enemie.currentStack);
                        }
                    }
                });
            }

            /// <summary>
            /// Every arg0 seconds, grants each group's count of its item key. The method after it
            /// has the same body.
            /// </summary>
            internal void AddItemsOnInterval(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var initer = ctx.fieldScript;
                var arg0 = (float)initer.GetGenericArgNumber(0);
                VarUtil.IntervalUpdate(va, self, arg0, () => { va.value.Foreach(g => { self.AddItem(g.key, g.count); }); });
            }


            internal void AddItemsOnIntervalSecondary(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var initer = ctx.fieldScript;
                var arg0 = (float)initer.GetGenericArgNumber(0);
                VarUtil.IntervalUpdate(va, self, arg0, () => { va.value.Foreach(g => { self.AddItem(g.key, g.count); }); });
            }

            /// <summary>
            /// Every arg0 seconds, adds a flat numberVar of MP through the silent MP increase.
            /// </summary>
            internal void RestoreMpOnInterval(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var initer = ctx.fieldScript;
                var arg0 = (float)initer.GetGenericArgNumber(0);

                VarUtil.IntervalUpdate(va, self, arg0, false, () => { self.IncreaseMpSilent(va); });
            }

            /// <summary>
            /// Every 0.5 s, keeps the number of supply boxes in line with how many of the item
            /// named by the unit data's KillSupplyBoxItemId this character holds.
            /// </summary>
            internal void MaintainSupplyBoxes(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                VarUtil.IntervalUpdate(va, self, 0.5f, false, CheckDestroySupplyBox);

                void CheckDestroySupplyBox()
                {
                    var killSupplyBoxItemId = self.unitData.extraStrs.GetValueOrDefault(KWs_unitData.KillSupplyBoxItemId);

                    // Once the holder is dead, boxes without any buff are burned out, while boxes
                    // still carrying a buff are left alone.
                    if (self.isDead)
                    {
                        if (!string.IsNullOrEmpty(killSupplyBoxItemId))
                        {
                            var supplyBoxes = Entity.idToEntitiesDict.TryGetValue(ConfigIds.monster_supplyBox);
                            var arr = supplyBoxes?.ToArray(); //因为ToArray有foreach，foreach里有可能会杀死补给箱，导致集合修改，报错
                            arr.Foreach(x =>
                            {
                                if (x.hasAnyBuff) return;
                                x.DestroySelfWithBurnOutEffect();
                            });
                        }

                        return;
                    }

                    var alreadyHaveCount = self.GetItemCount(killSupplyBoxItemId);
                    // Holding none of the item removes every existing box, whatever buffs it has.
                    if (alreadyHaveCount == 0)
                    {
                        if (!string.IsNullOrEmpty(killSupplyBoxItemId))
                        {
                            var supplyBoxes = Entity.idToEntitiesDict.TryGetValue(ConfigIds.monster_supplyBox);
                            var arr = supplyBoxes?.ToArray(); //因为ToArray有foreach，foreach里有可能会杀死补给箱，导致集合修改，报错
                            arr.Foreach(x => x.DestroySelfWithBurnOutEffect());
                        }
                    }
                    else if (!string.IsNullOrEmpty(killSupplyBoxItemId))
                    {
                        var supplyBoxes = Entity.idToEntitiesDict.TryGetValue(ConfigIds.monster_supplyBox);
                        var count = supplyBoxes?.Count ?? 0;
                        if (count < alreadyHaveCount)
                        {
                            // Missing boxes are created in batches of at most 20. For example, a
                            // shortfall of 45 becomes batches of 20, 20 and 5, and the method
                            // returns once the shortfall reaches zero.
                            var needCount = alreadyHaveCount - count;
                            while (needCount > 0)
                            {
                                var reqCount = (int)Math.Min(needCount, 20);
                                var c = Stage.I.CreateEntityGroup(ConfigIds.monster_supplyBox, reqCount, false, false);
                                if (self != null)
                                {
                                    foreach (var e in c)
                                    {
                                        var supplyBox = e as Monster;
                                        // Each new box stands still, is excluded from auto-aim, is
                                        // placed randomly around the holder and clamped into the
                                        // stage, and gets a barrier buff and a hurt buff lasting 1
                                        // to 20 s.
                                        supplyBox.Walk(0f);
                                        supplyBox.SetVarValue("noAutoAim", 1d);
                                        supplyBox.SetPosition(UnityEngine.Random.insideUnitSphere * 10 + self.position
                                            .WithY(supplyBox.dstConfig.yOffset));
                                        supplyBox.ClampPositionInStage();
                                        var barrier = new Buff(Stage.I, null);
                                        barrier.SetConfigId(ConfigIds.buff_barrier);
                                        supplyBox.ApplyBuffFromBuff(barrier, UnityEngine.Random.value);

                                        var hurt = new Buff(Stage.I, null);
                                        hurt.SetConfigId(ConfigIds.buff_hurt_special);
                                        hurt.buffDuration.value = UnityEngine.Random.Range(1f, 20f);
                                        supplyBox.ApplyBuffFromBuff(hurt, UnityEngine.Random.value);
                                        // The collection colour and the item id are pushed through
                                        // the RPC setter, and the box burns itself out over 20 s.
                                        supplyBox.SetVarValueRpc("collectionColor", self.collectionColor);
                                        supplyBox.SetVarValueRpc("killSupplyBoxItemId", killSupplyBoxItemId);
                                        supplyBox.DestroySelfWithBurnOutEffect(allDurationInSeconds: 20);
                                    }
                                }

                                needCount -= reqCount;
                                if (needCount <= 0)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Once per second during battle, drops a supply box near the player character within 8
            /// units, clamped into the stage bounds shrunk by 4 on x and z. The box's drop list is
            /// set to the grouped item list.
            /// </summary>
            internal void SpawnSupplyBoxes(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.groupedStringListVar;
                var lastSpawnSupplyBoxTime = 0f;

                VarUtil.IntervalUpdate(va, self, 1, false, () =>
                {
                    if (!Util.isBattling)
                    {
                        return;
                    }

                    if (!self.isPlayerCharacter)
                    {
                        return;
                    }

                    var randomPos = self.position + UnityEngine.Random.insideUnitSphere.SetY(0) * 8;
                    randomPos = randomPos.ClampInBounds(Util.stage.bounds.MakeExpand(-4, 0, -4));
                    var c = Entity.idToEntitiesDict?.TryGetValue(ConfigIds.monster_supplyBox)?.Count ?? 0;
                    // A new box spawns only when none exists and more than 15 s have passed since
                    // the last one. The timestamp starts at 0, so no box spawns in the first 15 s
                    // of play time.
                    if (c == 0 && Time.time - lastSpawnSupplyBoxTime > 15)
                    {
                        var entity = Util.stage.CreateEntity<Character>(ConfigIds.monster_supplyBox, randomPos);
                        entity.SetVarValue("dropItemIds", va.value);
                        entity.PlayFallAnimation();

                        lastSpawnSupplyBoxTime = Time.time;
                    }
                });

                // At battle end, burns away every dropped item whose id is in the list, so those
                // drops do not carry past the battle.
                VarUtil.Listen(va, self.onBattleEnd, () =>
                {
                    var arr = va.value;
                    if (arr is null)
                    {
                        return;
                    }

                    arr.Foreach(kv =>
                    {
                        var c = DroppedItem.idToDroppedItemsDict.TryGetValue(kv.key);
                        if (c == null)
                        {
                            return;
                        }

                        // Copying to an array lets items be destroyed while the dictionary's
                        // collection is being walked.
                        var items = c.ToArray();
                        if (items == null)
                        {
                            return;
                        }

                        items.Foreach(x => { x.DestroySelfWithBurnOutEffect(); });
                    });
                });
            }

            internal void TrackTakenDamage(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;

                // Sums the damage taken into a total that starts at 1. Each second the total drops
                // by 1, but never below 1.
                var totalTakeDamage = 1d;
                var enemies = new List<Character>();
                var lastShowEffectTime = 0f;
                VarUtil.Listen(va, self.onProcessTakeDamage, args =>
                {
                    totalTakeDamage += args.damage;
                    return args;
                });
                VarUtil.Listen(va, self.onDie, () => { });

                VarUtil.IntervalUpdate(va, self, 1, false, () => { totalTakeDamage = Math.Max(1, totalTakeDamage - 1); });
            }

            /// <summary>
            /// Buff script. Before an attack, if the target lacks MP for its cost and is below max,
            /// it spends buff stacks to add MP in steps of 1% of max. With max 200, MP 150 and 10
            /// stacks: 50 missing over steps of 2 is 25 steps, capped to the 10 stacks, so 10
            /// stacks are removed and 20 MP is added.
            /// </summary>
            internal void ConvertToMpOnAttack(GameCore.InitFieldContext ctx)
            {
                var self = ctx.buff;
                self.ListenTarget(t => t?.onProcessNewAttackArgs, args =>
                {
                    var t = self.target;
                    if (t != null && t.mp < args.mpCost && t.mp < t.maxMp)
                    {
                        var mpIncreaseRatioUntilMaxMp = 0.01;
                        var reqMpUntilMaxMp = t.maxMp - t.mp;
                        var needMpPerUnit = t.maxMp * mpIncreaseRatioUntilMaxMp;
                        var needUnitCount = reqMpUntilMaxMp / needMpPerUnit;
                        // Ceiling makes sure the needed steps cover the full gap, and the min with
                        // count keeps the spending to the stacks that exist.
                        var ratioCount = Math.Min(self.count, Math.Ceiling(needUnitCount));
                        var willIncreaseMp = t.maxMp * ratioCount * mpIncreaseRatioUntilMaxMp;
                        self.RemoveCountFromTarget(ratioCount);
                        t.IncreaseMp((int)willIncreaseMp);
                    }

                    return args;
                });
                // At battle start, the target drops every copy of the item with this buff's id, so
                // stacks do not carry into the next battle.
                self.ListenTarget(t => t.onBattleStart, () => { self.target.RemoveItem(self.id, self.target.GetItemCount(self.id)); });
            }

            /// <summary>
            /// On taking damage, affects everyone within radius 1. Players get collectionReborn
            /// passed as their current count plus numberVar, and every other character loses one
            /// stun stack.
            /// </summary>
            internal void AffectNearbyOnTakeDamage(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var enemies = new List<Character>();
                VarUtil.Listen(va, self.onTakeDamage, arg =>
                {
                    Stage.CollectEnemies(self, 1, enemies);

                    foreach (var enemie in enemies)
                    {
                        if (enemie.isPlayerCharacter)
                        {
                            enemie.AddBuff(ConfigIds.buff_collectionReborn, enemie.GetBuffCount(ConfigIds.buff_collectionReborn) + va, null);
                        }
                        else
                        {
                            enemie.RemoveBuff(ConfigIds.buff_stun, 1);
                        }
                    }
                });
            }

            /// <summary>
            /// Scales projectile damage by the distance travelled times numberVar times 0.01, with
            /// the bonus clamped to 0 to 2 (so at most triple damage). A range of 50 with a value
            /// of 2 gives a 1.0 bonus, which doubles the damage.
            /// </summary>
            internal void BonusDamageByRange(GameCore.InitFieldContext ctx)
            {
                var c = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, c.onProcessProjectileHit, hit =>
                {
                    var range = hit.projectile.passedRange;
                    hit.damage *= 1 + (Mathf.Clamp(range * (float)(double)va * 0.01f, 0, 2)); //增伤
                    return hit;
                });
            }

            /// <summary>
            /// Same form as the range bonus, but it uses projectile speed with a 0.005 factor. A
            /// speed of 20 with a value of 5 gives a 0.5 bonus, or x1.5.
            /// </summary>
            internal void BonusDamageBySpeed(GameCore.InitFieldContext ctx)
            {
                var c = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, c.onProcessProjectileHit, hit =>
                {
                    var speed = hit.projectile.velocity.magnitude;
                    hit.damage *= 1 + (Mathf.Clamp(speed * (float)(double)va * 0.005f, 0, 2)); //增伤
                    return hit;
                });
            }

            /// <summary>
            /// On a projectile hit, adds to the target's stacks of buff arg0 in proportion to its
            /// current stacks. With 4 stacks and 0.5, it passes 2 to AddBuff, and a target with no
            /// stacks gets 0.
            /// </summary>
            internal void AmplifyTargetBuffOnHit(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                var c = ctx.fieldScript;
                var arg0 = c.GetGenericArgString(0);
                VarUtil.Listen(va, self.onProjectileHit, hit =>
                {
                    var target = hit.targetCharacter;
                    if (target == null)
                    {
                        return;
                    }

                    var buffCount = target.GetBuffCount(arg0);
                    target.AddBuff(arg0, buffCount * va, null);
                });
            }

            /// <summary>
            /// Multiplies projectile damage by 1 + combo * numberVar, with the combo read from the
            /// owner (or self). A combo of 10 and 0.05 gives x1.5, and there is no cap.
            /// </summary>
            internal void BonusDamageByCombo(GameCore.InitFieldContext ctx)
            {
                var self = ctx.character;
                var va = ctx.numberVar;
                VarUtil.Listen(va, self.onProcessProjectileHit, hit =>
                {
                    var c = self.GetOwnerOrSelfItemCount(ConfigIds.item_comboCount);
                    hit.damage *= 1 + (c * va); //增伤
                    return hit;
                });
            }
        }
    }
}
