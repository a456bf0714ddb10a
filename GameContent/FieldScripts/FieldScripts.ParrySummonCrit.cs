/*
 * Each method here is a field handler: it reads the owning character, buff or item and a
 * configured value from an InitFieldContext, then attaches lambdas to that object's events so the
 * effect runs later in play. Hooks whose names begin with onProcess or onInject receive a value (a
 * position, damage info, drop weight or spawn request), change it or act on it, and return the
 * result to the caller; the other events are notifications whose handlers only cause side effects.
 * Counters, last positions and last colliders live in local variables captured by the lambdas, so
 * each initialization keeps its own state. Generic arguments from the context supply pool ids,
 * thresholds and probabilities that stay fixed after setup, while the Var is read again each time
 * a handler runs.
 */
using GameCore;
using System;
using System.Linq;
using UnityEngine;

namespace GameContent
{
    public static partial class FieldScripts 
    {      
        private static void FollowMasterTarget(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            // Both hooks return the incoming position unchanged when there is no master, so a
            // character without one keeps its own follow and aim points.
            value.Listen(self.onProcessGetFollowPosition, (pos) =>
            {
                // The follow point becomes the master's target position, not the master's own
                // position.
                if (self.master != null) return self.master.targetPosition;
                return pos;
            });

            value.Listen(self.onProcessAimPosition, (pos) =>
            {
                if (self.master != null) return self.master.aimPosition;
                return pos;
            });
        }
        private static void ParrySplitCount(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            value.Listen(self.onReflectProjectile, (proj) =>
            {
                // The Var itself is handed to SplitProjectile rather than a number converted here.
                self.SplitProjectile(proj, value);
            }); 
        }
        private static void ParryExplodeRange(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            value.Listen(self.onReflectProjectile, (proj) =>
            {
                // The configured number goes to ApplyExplosion's second parameter and the attack
                // is processedAtk unscaled, unlike ParryProjectileExplodePower, which also
                // multiplies the attack.
                self.ApplyExplosion(proj.position, (float)value, self.processedAtk);
            });
        }
        private static void ParryProjectileExplodePower(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            // Captured once per initialization and shared by every later hit, so consecutive hits
            // that report the same piercing collider cause only one explosion.
            Collider lastCollider = null;

            value.Listen(self.onProcessProjectileHit, (args) =>
            {
                // Only projectiles that have a parry source character, that is ones that were
                // reflected, can explode here.
                if (args.projectile?.parrySourceCharacter?.value != null)
                {
                    if (args.projectile?.piercingCollider != lastCollider)
                    {
                        // The number is used twice: as the second argument and as a damage bonus,
                        // e.g. value 0.5 gives processedAtk × 1.5.
                        self.ApplyExplosion(args.projectile.position, (float)value, self.processedAtk * (1f + (float)value));
                        lastCollider = args.projectile?.piercingCollider;
                    }
                }

                // The hit arguments pass through unchanged, because this hook is used only for its
                // side effect.
                return args;
            });
        }
        private static void ItemIdsOnParry(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            value.Listen(self.onReflectProjectile, (proj) =>
            {
                // Each reflected projectile grants the configured items again, with no cap or
                // cooldown.
                self.AddItems(value);
            }); 
        }
        private static void TrapsDieOnAttack(InitFieldContext ctx)
        {
            Character self = ctx.character;
            ctx.numberVar.Listen(self.onAttackPerform, () =>
            {
                // Walking from the end keeps the loop correct even if Die removes the entry from
                // subCharacterList, and a null list yields count 0 and no iterations.
                for (int i = (self.subCharacterList?.Count ?? 0) - 1; i >= 0; i--)
                {
                    Character sub = self.subCharacterList[i];
                    // The != true test skips null entries as well as non-trap subs.
                    if (sub?.isTrap != true) continue;
                    sub.Die();
                }
            });
        }
        private static void ExplosionRadiusOnTrapDestroy(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onCreatedSubCharacter, (sub) =>
            {
                if (sub?.isTrap != true) return;
                // The listener is attached per trap at creation, and the explosion is centred on
                // the trap using the trap's own processedAtk; value is read when the trap dies, so
                // a change to it before then takes effect.
                sub.onDie.AddListener(() =>
                {
                    sub.ApplyExplosion(sub.position, (float)value, sub.processedAtk);
                });
            });

        }
        private static void ApplyBuffIdsOnSubCharacterHit(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            string subItemPool = ctx.GetGenericArgString(0);

            value.Listen(self.onCreatedSubCharacter, (sub) =>
            {
                // There is no pool or trap filter here: every created sub gets a listener, and the
                // buffs go to the target of each damage the sub applies.
                sub.onApplyDamage.AddListener((info) =>
                {
                    sub.ApplyBuffs(value, info.target);
                });
            });

        }
        private static void SubCharacterInitialGainItemIds(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            string subItemPool = ctx.GetGenericArgString(0);

            value.Listen(self.onCreatedSubCharacter, (sub) =>
            {
                // Only subs in the pool named by generic argument 0 get the items; a null sub
                // fails the == true test.
                if (sub?.IsInPool(subItemPool) == true)
                    sub.AddItems(value);
            });
        }

        private static void InitialAddBuffArg0AndSetDuration(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            string buffId = ctx.GetGenericArgString(0);
            value.Listen(self.onInit, () =>
            {
                // The buff's duration is overwritten with value rather than increased.
                Buff buff = self.AddBuff(buffId);
                buff.buffDuration.value = (double)value;
            });
        }
        private static void CreateSubCharacterOnMove(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;

            // lastPos starts at the origin, so the first check already spawns if the owner stands
            // at least one unit away from it.
            Vector3 lastPos = Vector3.zero;
            // Polled through IntervalUpdate with an interval argument of 0.1 instead of reacting
            // to a movement event.
            value.IntervalUpdate(self, 0.1f, false, () =>
            {
                // Subs are created by and at the owner when there is one, not at this character.
                Character userChar = self.ownerOrSelf;
                // lastPos moves only when a spawn happens, so slow movement adds up until one full
                // unit from the last spawn point is reached.
                if (Vector3.Distance(userChar.position, lastPos) >= 1f)
                {
                    userChar.CreateSubCharacters(value, userChar.position, 0);
                    lastPos = userChar.position;
                }
            });

        }

        private static void CreateSubCharacterOnAttack(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;

            value.Listen(self.onAttackPerform, () =>
            {
                Character userChar = self.ownerOrSelf;
                // Like the move and dash variants, the owner (or this character) creates the subs
                // at its own position.
                userChar.CreateSubCharacters(value, userChar.position, 0);
            });

        }

        private static void CreateSubCharacterOnDash(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;

            value.Listen(self.onDashStart, () =>
            {
                Character userChar = self.ownerOrSelf;
                // Fires once at the start of each dash, not along its path.
                userChar.CreateSubCharacters(value, userChar.position, 0);
            });
        }
        private static void CreateSubCharacterArg0CopiesInRing(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            string bulletPool = ctx.GetGenericArgString(0);

            // The handler sees every sub creation request; returning false leaves a request alone,
            // returning true reports it as handled here.
            value.Listen(self.onInjectCreateSubCharacter, (pool, pos) =>
            {

                // A null pool, or one that does not contain bulletPool, is left untouched.
                if ( pool?.Contains(bulletPool) != true) return false;
                

                Vector3 spawnPos = pos;
                // The loop runs while i < value, so 3.5 gives four copies and 0 gives none but
                // still returns true. With value 4 the base angles are 0, 90, 180 and 270, each
                // plus a random offset from RandomRangeFloat(0, 30), and the fourth argument is
                // spawnPos shifted by FromPolar of that angle at length 0.7.
                for (int i = 0; i < (double)value; i++)
                    self.CreateSubCharacter(
                        pool, 
                        spawnPos, 
                        0, 
                        spawnPos + VectorExtension.FromPolar((float)i * 360f / (float)(double)value + Util.RandomRangeFloat(0, 30) , 0.7f), 
                        default, 
                        self.GetEquipmentProjectileProperties()
                    );
                return true;
            });
        }

        private static void ExtendDurationOfBuffArg1OfSubCharacterArg0(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            string targetId = ctx.GetGenericArgString(0);
            string factor = ctx.GetGenericArgString(1);
            value.Listen(self.onCreatedSubCharacter, (sub) =>
            {
                // Only subs in the pool named by generic argument 0 are affected; generic argument
                // 1 names the buff pool.
                if (sub?.IsInPool(targetId) != true) return;
                // Matching buffs the sub already has when created are extended once here.
                sub.buffs?.Foreach((buff) =>
                {
                    if (buff?.IsInPool(factor) != true) return;
                    buff.buffDuration.value += (double)value;
                });
                // Buffs added later are extended each time onAddedBuff fires for them, so repeated
                // firings for one buff add value repeatedly; the count parameter is ignored.
                sub.onAddedBuff.AddListener((buff, count) =>
                {
                    if (buff?.IsInPool(factor) != true) return;
                    buff.buffDuration.value += (double)value;
                });
     
               
            });

        }
        private static void ItemIdsOnBuffTimeEnd(InitFieldContext ctx)
        {
            Buff self = ctx.buff;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            value.Listen(self.onWillTimeEnd, () =>
            {
                // If the buff has no target, nothing is granted.
                self.target?.AddItems(value);
            });
        }
        private static void GainItemIdsOnPickupArg0ReachArg1Count(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;

            string itemPoolStr = ctx.GetGenericArgString(0);
            int factor = ctx.GetGenericArgInt(1);

            // The counter belongs to this initialization and only counts pickups from the chosen
            // pool.
            int counter = 0;
            value.Listen(self.onPickupItem, (droppedItem) =>
            {
                if (droppedItem != null && droppedItem.item?.IsInPool(itemPoolStr) == true)
                {
                    // Pre-increment: with factor 3 the third matching pickup grants items and
                    // resets to 0; a factor of 1 or less grants on every pickup.
                    if (++counter >= factor)
                    {
                        counter = 0;
                        self.AddItems(value);
                    }
                }
            }); 
        }
        private static void EveryArg0AttacksGainItemIds(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;

            // factor is a double, so 2.5 grants on every third attack, since 3 is the first count
            // ≥ 2.5.
            double factor = ctx.genericArg0Number;
            int counter = 0;
            value.Listen(self.onAttackPerform, () =>
            {
                if (++counter >= factor)
                {
                    counter = 0;
                    self.AddItems(value);
                }
            }); 
        }
        private static void RemoveThisBuffByPercentOnBattleStart(InitFieldContext ctx)
        {
            Buff self = ctx.buff;
            Var<double> value = ctx.numberVar;
            // The selector uses t?., so a buff without a target yields no event to listen to.
            self.ListenTarget(t => t?.onBattleStart, () =>
            {
                // value is a fraction of the current stack count: value 0.5 with count 6 removes
                // 3.
                self.RemoveCountFromTarget((double)value * self.count);
            });
        }

        private static void RemoveThisBuffOnAttack(InitFieldContext ctx)
        {
            Buff self = ctx.buff;
            Var<double> value = ctx.numberVar;
            self.ListenTarget(t => t?.onBeforeAttackPerform, () =>
            {
                // Removes a fixed count, and does so before the attack is performed, not after.
                self.RemoveCountFromTarget((double)value);
            });
        }

        private static void GainItemIdsInArg0ChanceOnCritDamage(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            double probability = ctx.genericArg0Number;
            value.Listen(self.onApplyDamage, (dmgInfo) =>
            {
                // Checks run from cheapest to narrowest, and the rate limit comes last so only
                // qualifying crits use it up.
                if (!dmgInfo.isCritical) return;
                // Random.value lies in [0, 1], so probability 0.25 passes on rolls up to 0.25, and
                // probability 0 passes only on a roll of exactly 0.
                if (UnityEngine.Random.value > probability) return;
                if (dmgInfo.target is EnvObject envTarget && envTarget.isDecoration) return;
                if (!Util.LimitRateInvoke(ctx.fieldId, 1, 20)) return;
                self.AddItems(value);
            });
        }
        private static void ItemIdsOnStandArg0Seconds(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            double standDuration = ctx.genericArg0Number;

            // The anchor position and timer start at initialization, so standing still from the
            // start counts.
            Vector3 lastPos = self.position;
            float lastStandTime = Util.time;

            value.IntervalUpdate(self, () =>
            {
                Vector3 pos = self.position;
                // Staying within 0.1 of the anchor counts as standing; after standDuration seconds
                // items are granted and the timer restarts, so grants repeat every standDuration
                // while standing.
                if (Vector3.Distance(pos, lastPos) < 0.1f)
                {
                    if (Util.time - lastStandTime >= standDuration)
                    {
                        self.AddItems(value);
                        lastStandTime = Util.time; 
                    }
                }
                else
                {
                    // Any move beyond 0.1 from the anchor resets both anchor and timer. The anchor
                    // is not updated while standing, so slow drift is measured against the first
                    // spot.
                    lastPos = pos;
                    lastStandTime = Util.time;
                }
            });

        }
        private static void MostFarCritRate(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, (dmgInfo) =>
            {
                Projectile proj = dmgInfo.projectile;
                // Damage without a projectile, such as melee, is unaffected.
                if (proj == null) return dmgInfo;
                // Applies only when less than one unit of range is left, that is at the far end of
                // the shot.
                if (proj.remainingRange < 1f)
                    dmgInfo.criticalRate += (float)value;

                return dmgInfo;
            });
        }

        private static void MostNearCritRate(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, (dmgInfo) =>
            {
                Projectile proj = dmgInfo.projectile;
                if (proj == null) return dmgInfo;
                // The near variant checks range already travelled, so it covers the first unit of
                // flight.
                if (proj.passedRange < 1f)
                    dmgInfo.criticalRate += (float)value;

                return dmgInfo;
            });
        }

        private static void MostFarCritDamageMultiplier(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, (dmgInfo) =>
            {
                Projectile proj = dmgInfo.projectile;
                if (proj == null) return dmgInfo;
                if (proj.remainingRange < 1f)
                    dmgInfo.criticalAdditionalDamageMultiplier *= (float)value;

                return dmgInfo;
            });
        }

        private static void AdditionalCritDamageByDistance(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, (dmgInfo) =>
            {
                Projectile proj = dmgInfo.projectile;
                if (proj == null) return dmgInfo;

                float distance = proj.distanceFromOwner;

                // Linear ramp that reaches full strength at eight units from the owner: distance 4
                // and value 0.5 give t 0.5, add 0.25, multiplier × 1.25.
                float t = Mathf.Clamp01(distance / 8f);
                float add = Mathf.Lerp(0f, (float)value, t);

                dmgInfo.criticalAdditionalDamageMultiplier *= 1f + add;

                return dmgInfo;
            });
        }

        private static void AdditionalCritRateByDistance(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, (dmgInfo) =>
            {
                Projectile proj = dmgInfo.projectile;
                if (proj == null) return dmgInfo;

                float distance = proj.distanceFromOwner;

                float t = Mathf.Clamp01(distance / 8f);
                float add = Mathf.Lerp(0f, (float)value, t);

                // Same ramp as the damage version but added to the rate: value 0.2 at distance 2
                // adds 0.05.
                dmgInfo.criticalRate += add;

                return dmgInfo;
            });
        }

        private static void AvoidanceRate(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessTakeDamage, (dmgInfo) =>
            {
                // Value 0.2 makes about one hit in five miss; 0 never misses and anything above 1
                // always does.
                if (UnityEngine.Random.value < (double)value)
                    dmgInfo.isMiss = true;
                return dmgInfo;
            });
        }

        private static void AttackArg0ChanceGainItemIds(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            double probability = ctx.genericArg0Number;
            value.Listen(self.onAttackPerform, () =>
            {
                if (UnityEngine.Random.value < probability)
                    self.ownerOrSelf.AddItems(value);
            });
        }

        private static void ItemEfficiency(InitFieldContext ctx)
        {
            Item self = ctx.item;
            ConfigFieldValue efficiency = ctx.configFieldValue;
            // Set once at initialization from the config value; later events do not update it.
            self.efficiency = (float)efficiency;
        }

        private static void RandomWeightMultiplyArg0Item(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<GroupedStringList> value = ctx.groupedStringListVar;
            double weightFactor = ctx.genericArg0Number;

            value.Listen(self.onProcessItemRandomWeight, (weight, item) =>
            {
                // A null item keeps its weight.
                if (item == null) return weight;
                // The factor applies once if the item is in any listed pool: 2 doubles the chance
                // weight and 0 removes the item from the draw.
                if (item.IsInAnyPool(value)) weight *= (float)weightFactor;
                return weight;
            });
        }
        private static void ChangeLinkedItemsResonanceIdToFirstOne(InitFieldContext ctx)
        {
            Item self = ctx.item;
            ConfigFieldValue factor = ctx.configFieldValue;
            self.onBuildConnectionResonance.AddListener(() =>
            {
                // Nothing changes while the item is not effective.
                if (!self.isEffective) return;
                // Takes the first parent's resonance id; with no parents, or a null id, nothing is
                // changed.
                string resonanceId = self.parents?.FirstOrDefault()?.resonanceId;
                // The id is applied to this item and its parents together.
                if(resonanceId != null)
                self.selfAndParents?.Foreach(x =>
                {
                    x?.SetResonanceId(resonanceId);
                });
            });
        }

        private static void ChangeLinkedItemsResonanceIdToWeapon(InitFieldContext ctx)
        {
            Item self = ctx.item;
            ConfigFieldValue factor = ctx.configFieldValue;
            self.onBuildConnectionResonance.AddListener(() =>
            {
                if (!self.isEffective) return;
                // Uses the first weapon returned by GetWeapons, with the same null handling as the
                // parent-based variant.
                string resonanceId = self.GetWeapons()?.FirstOrDefault()?.resonanceId;
                if (resonanceId != null)
                    self.selfAndParents?.Foreach(x =>
                    {
                        x?.SetResonanceId(resonanceId);
                    });
            });
        }

        private static void ChangeNearbyItemsResonanceIdToMostOne(InitFieldContext ctx)
        {
            Item self = ctx.item;
            ConfigFieldValue factor = ctx.configFieldValue;
            self.onBuildConnectionResonance.AddListener(() =>
            {
                if (!self.isEffective) return;
                // This item is appended so it counts in the vote and is also reassigned.
                Item[] items = self.GetNearbyItems()?.Append(self)?.ToArray();
                // Items without a resonance id are left out of the vote. The largest group wins;
                // on a tie the group that appears first in items wins, because GroupBy keeps
                // first-appearance order and OrderByDescending is stable: nearby A, A, B plus self
                // B gives A.
                string resonanceId = items?.Where(x=>x.resonanceId != null)?.GroupBy(x=>x.resonanceId)?.Where(x=>x != null)?.OrderByDescending(g => g.Count())?.FirstOrDefault()?.Key;
                // Every item in the set gets the winning id, including those that had no id
                // before.
                if(resonanceId != null)
                    items?.Foreach(x =>
                    {
                        x?.SetResonanceId(resonanceId);
                    });
            });
        }
        private static void ChangeNearbyItemsResonanceIdToConnectedOne(InitFieldContext ctx)
        {
            Item self = ctx.item;
            ConfigFieldValue factor = ctx.configFieldValue;
            self.onBuildConnectionResonance.AddListener(() =>
            {
                if (!self.isEffective) return;
                Item[] items = self.GetNearbyItems()?.Append(self)?.ToArray();
                // Uses the single parent, not the parents list, yet the id goes to all nearby
                // items plus this one.
                string resonanceId = self.parent?.resonanceId;
                if (resonanceId != null)
                    items?.Foreach(x =>
                    {
                        x?.SetResonanceId(resonanceId);
                    });
            });
        }
        private static void IncrDamageBasedOnArg0(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;
            string subItemPool = ctx.genericArg0String;
            value.Listen(self.onProcessApplyDamage, (info) =>
            {
                // A flat bonus per owned item, counted again on each hit: three items in the pool
                // and value 5 add 15 damage.
                info.damage += (self.GetItemCount(subItemPool) * (double)value);
                return info;
            });
        }

        private static void RangeAttackHitRateFalloff(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            value.Listen(self.onProcessApplyDamage, hit =>
            {
                // Hits without a projectile count as distance 0 and can never miss here.
                float distance = hit.projectile?.passedRange ?? 0f;

                // No falloff up to four units; past that, the miss chance is value scaled by
                // distance/6 and capped at value from six units on, e.g. distance 5 with value 0.6
                // gives 0.5. The chance jumps from 0 to two thirds of value just past four units.
                if (distance > 4f)
                {
                    float t = Mathf.Lerp(0f, (float)value, Mathf.Clamp01(distance / 6f));
                    if (UnityEngine.Random.value < t)
                    {
                        hit.isMiss = true;
                    }
                }

                return hit;
            });
        }
        private static void DisallowMonsterDropMoney(InitFieldContext ctx)
        {
            Character self = ctx.character;
            Var<double> value = ctx.numberVar;

            // The handler ignores both inputs and always returns zero money.
            value.Listen(self.onProcessBattleMonsterDropMoneyCount, (money, monster) => 0d);
        }



        private static void DisallowBattleEndMoneyReward(InitFieldContext ctx)
        {
            PlayerCharacter player = ctx.playerCharacter;
            Var<double> value = ctx.numberVar;

            value.Listen(player.onSettle, (info) =>
            {
                // A null settlement is skipped.
                if (info == null) return;

                // Remove item with id from itemRewards list if present
                info.itemRewards?.RemoveAll(x => x?.item?.id == ConfigIds.item_moneyItem); 
            });
        }
    }

  
}
