/*
 * Installs per-character spell effects: each handler takes an InitFieldContext, reads the
 * character and a bound number or grouped list from it, and wires a callback into that character.
 * Most callbacks go through the binding's Listen onto a character event, either as processors that
 * take event args, change fields and return them, or as plain reactions such as spawning, healing
 * or dropping loot. The rest tick through IntervalUpdate or react to the binding's own onChanged.
 * Several handlers share state stored on projectiles (piercing and reflecting counts, last
 * collider and direction), so penetration, reflection and their damage modifiers must agree on
 * when those counters move.
 */
using System;
using System.Linq;
using UnityEngine;
using GameCore;
using static GameCore.ConfigIds;

namespace GameContent
{
    public static partial class FieldScripts
    {
#region 法术相关脚本
        private sealed partial class FieldScriptHandlers
        {
            #region AllSpellGroups.DamageSpellValueReducation
            internal void Init_damageSpellValueReducation_DamageReducation(InitFieldContext ctx)
            {
                // The bound number is a reduction fraction: with a value of 0.3, a 100 damage hit
                // becomes 100 * 0.7 = 70.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessTakeDamage, (args) => {
                    args.damage *= 1 - varbinding;
                    return args;
                });
            }
            #endregion
            #region AllSpellGroups.DamageSpellValueIncrease
            internal void Init_damageSpellValueIncrease_DamageIncrease(InitFieldContext ctx)
            {
                // Mirror of the reduction handler: with a value of 0.25, 100 incoming damage
                // becomes 125.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessTakeDamage, (args) => {
                    args.damage *= 1 + varbinding;
                    return args;
                });
            }
            #endregion
            #region AllSpellGroups.DamageSpellValueConvertToHeal
            internal void Init_damageSpellValueConvertToHeal_Convert(InitFieldContext ctx)
            {
                // Turns dealt damage into healing of the target at the bound ratio instead of
                // harm.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessApplyDamage, (args) => {
                    // The heal is computed before damage is zeroed; swapping the two lines would
                    // always heal 0. With damage 80 and a value of 0.5 the target heals 40.
                    args.target?.Heal(args.damage * varbinding);

                    args.damage = 0;
                    // Hides the hit effect, since no damage is dealt after the conversion.
                    args.hideEffect = true;
                    return args;
                });
            }
            #endregion
            #region AllSpellGroups.AttackArgsChangeToProjectileSpellValueFlyFaster
            internal void Init_attackArgsChangeToProjectileSpellValueFlyFaster_FlyFaster(InitFieldContext ctx)
            {
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessNewAttackArgs, (args) => {
                    // Adds the bound value to the attack's projectile speed before the attack is
                    // built, so it stacks additively with other processors of
                    // onProcessNewAttackArgs.
                    args.projectileFlySpeed += varbinding;
                    return args;
                });
            }
            #endregion
            #region AllSpellGroups.ProjectileSpellValueWave
            internal void Init_projectileSpellValueWave_Wave(InitFieldContext ctx)
            {
                // Offsets the projectile every update along an arc shaped by FieldScripts.Arc,
                // relative to its starting direction.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProjectileUpdate, (proj) => {
                    // Uses startVelocity, not the current velocity, so the wave stays aligned with
                    // the launch direction even if other handlers turn the projectile.
                    var velocityDir = proj.startVelocity.normalized;

                    float speed = proj.velocity.magnitude;
                    // Distance travelled is estimated as lifetime times current speed; it is the
                    // phase input to Arc.
                    float dis = proj.passedLifetime * speed;
                    // The amplitude argument scales with both the bound value and speed: a value
                    // of 5 at speed 10 passes 5 * 0.002 * 10 = 0.1.
                    proj.position += FieldScripts.Arc(velocityDir, 1, (float)varbinding * 0.002f * speed, dis);
                });
            }
            #endregion
            #region AllSpellGroups.ProjectileSpellValueTowardsCharacterTarget
            internal void Init_projectileSpellValueTowardsCharacterTarget_Towards(InitFieldContext ctx)
            {
                // Steers projectiles toward the owner's targetPosition each update, keeping their
                // speed constant.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProjectileUpdate, (proj) => {
                    // The character may be gone while its projectiles still update, so the handler
                    // returns first.
                    if (self == null) return;

                    var targetPos = self.targetPosition;

                    // When targetPosition equals the character's own position there is nothing to
                    // steer toward, and the projectile flies on unchanged.
                    if (targetPos == self.position) return;

                    var vec = (targetPos - proj.position);
                    var dir = vec.normalized;
                    // Signed angle around the up axis, so the turn happens in the horizontal plane
                    // only.
                    var sign = Vector3.SignedAngle(proj.velocity, dir, Vector3.up);
                    var speed = proj.velocity.magnitude;
                    // The current heading is rotated by that angle and added as a nudge of length
                    // min(value, 1) * 3; a value of 0.5 adds a vector of length 1.5, and values
                    // above 1 give no stronger turn.
                    proj.velocity += Quaternion.Euler(0, sign, 0) * proj.velocity.normalized * Mathf.Min((float)varbinding, 1) * 3;
                    // Rescaling to the speed captured before the nudge means only the direction
                    // changes.
                    proj.velocity = proj.velocity.normalized * speed;
                });
            }
            #endregion
            #region AllSpellGroups.Reflect
            internal void Init_reflect_Reflect(InitFieldContext ctx)
            {
                // Bounces projectiles off what they hit, up to the bound number of reflections
                // before the projectile may die.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessProjectileHit, (a) => {
                    var proj = a.projectile;

                    // When a character is hit while penetration charges remain (piercingCount
                    // below field_projectilePenetrationCount), the hit is left for the penetration
                    // handler and no reflection occurs.
                    if (a.target != null)
                    {
                        var pPiercingCount = proj.piercingCount;
                        var penetrationCount = self.GetVarValueNumber("field_projectilePenetrationCount", 0);

                        if (pPiercingCount < (double)penetrationCount) return a;
                    }

                    // The last reflecting collider lives on the projectile, so it survives between
                    // hit callbacks.
                    var reflectingCollider = proj.GetOrCreateVar<Collider>("reflectingCollider");
                    var reflectingCount = proj.reflectingCount;

                    // Hitting the same collider again right after a bounce would reflect
                    // repeatedly inside one surface; the hit is ignored and the projectile kept
                    // alive instead.
                    if (reflectingCount > 0 && reflectingCollider == a.hit.collider)
                    {
                        a.skipProjectileDie = true; //skip die if repeatly reflecting
                        a.skipPerformHit = true;
                        return a;
                    }

                    var velocity = proj.velocity;
                    // Reflects about the hit normal, then flattens Y and normalizes so the bounce
                    // stays on the ground plane.
                    var newVelocity = Vector3.Reflect(velocity, a.hit.normal).SetY(0).normalized;

                    // Restores the original speed, so a reflection changes direction only.
                    proj.velocity = newVelocity * velocity.magnitude;

                    reflectingCollider.value = a.hit.collider;
                    // Compared before the increment: with a value of 2, bounces at counts 0 and 1
                    // survive, and the bounce at count 2 lets the projectile die.
                    a.skipProjectileDie = reflectingCount < varbinding;

                    reflectingCount.value += 1;

                    return a;
                });
            }
            #endregion

            internal void Init_dashEndCreateEntities_Create(InitFieldContext ctx)
            {
                // When a dash ends, spawns the bound grouped entities at the character's position,
                // using its collider radius.
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;

                varbinding.Listen(self.onDashEnd, () => {
                    Util.CreateEntitiesWithEffect(varbinding.value, self.position, self.colliderRadius);
                });
            }

            #region AllSpellGroups.Penetration
            internal void Init_penetration_Penetration(InitFieldContext ctx)
            {
                // Lets projectiles pass through hits while piercingCount is below the bound value,
                // tracks the last pierced collider and direction, and reduces damage per pierce.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessProjectileHit, (a) => {
                    var proj = a.projectile;

                    var piercingCount = proj.piercingCount;
                    var piercingCollider = proj.piercingCollider;
                    var piercingDirection = proj.piercingDirection;

                    // Checked against the count before this hit is added: with a value of 1, the
                    // first hit survives and the second may kill the projectile.
                    if (piercingCount < (double)varbinding)
                    {
                        a.skipProjectileDie = true;
                    }

                    bool triggerCount = true;

                    // Decoration environment objects neither consume a pierce nor become the
                    // remembered collider.
                    if (a?.targetCharacter is EnvObject env && env.isDecoration) triggerCount = false;

                    if (triggerCount) piercingCount.value += 1;

                    // Border colliders still count the pierce but return before repeat detection
                    // and damage falloff.
                    if (Util.IsBorderCollider(a.hit.collider)) return a;

                    // A repeat hit on the same collider while moving roughly the same way (dot
                    // above 0.5) is treated as the same pierce: the projectile is kept and no hit
                    // is performed.
                    if (piercingCount > 0 && piercingCollider == a.hit.collider && Vector3.Dot(piercingDirection, proj.direction) > 0.5f)
                    {
                        a.skipProjectileDie = true; //skip die if repeatly penetrate
                        a.skipPerformHit = true;
                        return a;
                    }

                    //if not trigger, pass the penetration
                    if(triggerCount)
                    {
                        piercingCollider.value = a.hit.collider;
                        piercingDirection.value = proj.direction;
                    }
                    // Runs on the count after this hit was added, so the first counted hit is
                    // already reduced.
                    if (piercingCount >= 1)
                    {
                        var decrease = self.GetVarValueNumber(field_penetrationDamageModifier, 0);
                        // The damage factor moves from 0.5^count toward 1 by
                        // field_penetrationDamageModifier: at count 2 with a modifier of 0 the
                        // factor is 0.25, and with a modifier of 0.5 it is 0.625.
                        a.damage *= Mathf.Lerp(Mathf.Clamp01(Mathf.Pow(0.5f, (float)piercingCount)), 1, (float)decrease);
                    }

                    return a;
                });
            }
            #endregion

            internal void Init_penetrationBuffObtain_Obtain(InitFieldContext ctx)
            {
                // When a projectile is destroyed, grants the owner buffs for each pierce beyond
                // the first.
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;

                varbinding.Listen(self.onProjectileDestroy, (proj) => {
                    // With piercingCount 3, extraCount is 2, so an entry with count 2 adds 4
                    // stacks; one or zero pierces grant nothing.
                    double extraCount = (double)proj.piercingCount - 1d;
                    if (extraCount >= 1)
                    {
                        foreach (var item in varbinding.value.EmptyIfNull())
                        {
                            // Buffs go to ownerOrSelf, so a summoned character's pierces reward
                            // its owner.
                            self.ownerOrSelf.AddBuff(item.key, item.count * extraCount, null);
                        }
                    }
                });
            }

            internal void Init_projectileSpellValueZigzag_Zigzag(InitFieldContext ctx)
            {
                // Shifts projectiles sideways in a square wave around their launch direction.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProjectileUpdate, (proj) => {
                    var velocityDir = proj.startVelocity.normalized;

                    float speed = proj.velocity.magnitude;
                    float dis = proj.passedLifetime * speed;
                    // Sign(sin(dis * 2)) flips between +1 and -1 as distance grows, and Unity's
                    // Mathf.Sign gives +1 at zero. The sideways step is clamp(value, 0, 3) * 0.005
                    // * speed, applied on the local X axis of the start direction.
                    proj.position += Quaternion.LookRotation(velocityDir) * new Vector3(Mathf.Sign(Mathf.Sin(dis * 2)) * Mathf.Clamp((float)varbinding, 0, 3) * 0.005f * speed, 0, 0);
                });
            }

            internal void Init_itemPickupRadius_SyncRadius(InitFieldContext ctx)
            {
                // Keeps the item pickup trigger radius equal to the bound number.
                var self = ctx.character;

                ctx.numberVar.onChanged.AddListener((v, lastV) => {
                    // itemTriggerOrCreate is assigned on every change, and the trigger is created
                    // if it does not exist.
                    self.itemTriggerOrCreate.radius = (float)v;
                });
            }

            internal void Init_projectileSpellValueCurve_Curve(InitFieldContext ctx)
            {
                // Bends projectiles constantly to one side.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProjectileUpdate, (proj) => {
                    // Adds a vector at 90 degrees around Y with length min(value, 1) * 3. Unlike
                    // the homing handler, speed is not restored here, so each update also raises
                    // the magnitude.
                    proj.velocity += Quaternion.Euler(0, 90, 0) * proj.velocity.normalized * Mathf.Min((float)varbinding, 1) * 3;
                });
            }

            internal void Init_invincible_Invincible(InitFieldContext ctx)
            {
                var self = ctx.character; var varbinding = ctx.numberVar;

                // The callback returns true for every damage event, whatever the args.
                varbinding.Listen(self.onInjectTakeDamage, (args) => true);
            }

            internal void Init_projectileKnockback_Knockback(InitFieldContext ctx)
            {
                // Pushes hit characters along the projectile's current travel direction.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProjectileHit, (args) => {
                    var target = args.targetCharacter;
                    // Dead or missing targets receive no impact.
                    if (target == null || target.isDied) return;

                    var proj = args.projectile;
                    // The direction comes from the last frame's movement rather than the stored
                    // velocity, so it matches the path actually flown.
                    var dir = (proj.position - proj.lastPosition).normalized;
                    target?.TakeImpact((float)varbinding * dir, 0.1f);
                });
            }

            internal void Init_penetrationDamageIncrease_Increase(InitFieldContext ctx)
            {
                // Raises projectile damage with each pierce already counted on the projectile.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessProjectileHit, (args) => {
                    // With piercingCount 2 and a value of 0.1, damage grows by 20 percent.
                    args.damage += args.damage * (double)args.projectile.piercingCount * varbinding;
                    return args;
                });
            }

            internal void Init_reflectDamageDecay_Decay(InitFieldContext ctx)
            {
                // Reduces damage after repeated reflections, softened by the bound value.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessProjectileHit, (args) => {
                    // The first reflection is not penalised; the decay applies from the second
                    // reflection onward.
                    double reflectCount = (double)args.projectile.reflectingCount - 1d;
                    if (reflectCount >= 1)
                    {
                        // With reflectingCount 3, n is 2, and a value of 0.2 gives clamp01(0.01 +
                        // 0.1) = 0.11 of the damage. A larger value raises the floor, capped at
                        // full damage.
                        args.damage *= Mathf.Clamp01(Mathf.Pow(0.1f, (float)reflectCount) + (float)varbinding / (float)reflectCount);
                    }
                    return args;
                });
            }

            internal void Init_parryCriticalRate_Critical(InitFieldContext ctx)
            {
                // Adds the bound value to critical rate for damage from projectiles that carry a
                // parry source character.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessApplyDamage, (args) => {
                    if (args.projectile?.parrySourceCharacter?.value != null)
                    {
                        args.criticalRate += (float)varbinding;
                    }
                    return args;
                });
            }

            internal void Init_dieCreateEntities_Create(InitFieldContext ctx)
            {
                // On death, spawns the bound grouped entities at the character's position.
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;

                varbinding.Listen(self.onDie, () => {
                    Util.CreateEntitiesWithEffect(varbinding, self.position, self.colliderRadius);
                });
            }

            internal void Init_attackArgsChangeToProjectileSpellValueAngle_Angle(InitFieldContext ctx)
            {
                // Adds the bound value to the projectile angle of each new attack.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessNewAttackArgs, (args) => {
                    args.projectileAngle += varbinding;
                    return args;
                });
            }

            #region AllSpellGroups.Summon
            internal void Init_summon_SyncSub(InitFieldContext ctx)
            {
                // Each time the summon list changes, reconciles servant sub-characters with it:
                // reuses existing ones by id and creates the missing ones.
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;

                varbinding.onChanged.AddListener(() => {
                    var subs = self.subCharacterList?.Where(x => x?.IsInPool(type_Servant) == true).ToList();
                    // All current servants are deactivated first; only the ones matched below are
                    // switched back on, and unmatched ones stay inactive.
                    subs?.Foreach(x => x.SetActive(false));
                    varbinding.value.Foreach(g => {
                        for (int i = 0; i < g.count; i++)
                        {
                            // Removing each matched sub from the candidate list keeps one instance
                            // from satisfying two counts. For a list {A:2} with one existing A,
                            // that A is reused and a second A is created.
                            var idx = subs?.FindIndex(x => x.id == g.key) ?? -1;
                            if (idx >= 0)
                            {
                                subs[idx].SetActive(true);
                                subs.RemoveAt(idx);
                            }
                            else
                            {
                                self.CreateSubCharacter(g.key, self.isEnemyOfPlayer, (sub) => {
                                    // New subs are tagged into the servant pool so the next
                                    // reconciliation can find them.
                                    sub.AddCustomPoolId(type_Servant);
                                });
                            }
                        }
                    });
                });
            }

            internal void Init_summon_BindNewCharactersToCustomPool(InitFieldContext ctx)
            {
                // Tags newly created sub-characters as servants and also tags the ones that
                // already exist at init.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onCreatedSubCharacter, (sub) => {
                    sub.AddCustomPoolId(type_Servant);
                });
                self.subCharacterList?.Foreach(sub => sub.AddCustomPoolId(type_Servant));
            }
            #endregion
            #region AllSpellGroups.DOT
            internal void Init_dot_DOT(InitFieldContext ctx)
            {
                // Damage and applier are captured by both closures: buff changes refresh them, and
                // each interval tick spends them.
                var self = ctx.character; var varbinding = ctx.numberVar;
                var damage = 0d;
                ICharacter applier = null;

                varbinding.Listen(self.onBuffsChanged, () => {
                    var hasBuff = self.GetBuff(buff_impact);
                    if (hasBuff != null)
                    {
                        // Damage is the buff's hp plus its damageValue parameter, which defaults
                        // to 0.02 when missing.
                        damage = ((Buff)hasBuff).hp + ((Buff)hasBuff).parameters.GetVarValueNumber("damageValue", 0.02d);
                        // Capped at 98 percent of maxHp minus 1; with maxHp 100 a tick deals at
                        // most 97.
                        damage = Mathf.Min((float)self.maxHp * 0.98f - 1, (float)damage);
                        // Keeps the applier so ticks are attributed to whoever applied the buff.
                        applier = ((Buff)hasBuff).runtimeApplier;
                    }
                });
                varbinding.IntervalUpdate(self, () => {
                    // Values cached from an earlier impact buff are left unchanged when the buff
                    // is not found.
                    if (damage > 0)
                    {
                        self.DecreaseHp(damage, false, applier);
                    }
                });
            }
            #endregion

            internal void Init_damageOverTime_Damage(InitFieldContext ctx)
            {
                // Each interval tick removes the bound flat amount of hp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    self.DecreaseHp((double)varbinding, false);
                });
            }

            #region AllSpellGroups.Heal
            internal void Init_heal_Heal(InitFieldContext ctx)
            {
                // Each interval tick restores the bound flat amount of hp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    self.IncreaseHp(varbinding);
                });
            }
            #endregion
            #region AllSpellGroups.EnvObj_DOT
            internal void Init_envObjDot_DOT(InitFieldContext ctx)
            {
                // Each interval tick removes the bound fraction of maxHp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    self.DecreaseHp(self.maxHp * varbinding, false);
                });
            }
            #endregion

            #region AllSpellGroups.HPLoss
            internal void Init_hPLoss_Loss(InitFieldContext ctx)
            {
                // Drains a fraction of maxHp per tick without ever taking the last point of hp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    double damageValue = self.maxHp * varbinding;
                    // With maxHp 200, a value of 0.05 and 6 hp left, the loss is min(10, 5) = 5;
                    // at 1 hp the tick is skipped.
                    damageValue = Math.Min(damageValue, self.hp - 1);
                    if (damageValue <= 0) return;
                    self.DecreaseHp(damageValue, false);
                });
            }
            #endregion
            #region AllSpellGroups.Lost
            internal void Init_lost_Lost(InitFieldContext ctx)
            {
                // Flat-amount version of the maxHp drain above, also stopping at 1 hp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    var damageValue = (double)varbinding;
                    damageValue = Math.Min(damageValue, self.hp - 1);
                    if (damageValue <= 0) return;
                    self.DecreaseHp(damageValue, false);
                });
            }
            #endregion

            #region AllSpellGroups.HitRateLoss
            internal void Init_hitRateLoss_Loss(InitFieldContext ctx)
            {
                // Drains the bound fraction of maxHp per tick, passing true where the other drains
                // pass false.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    self.DecreaseHp((double)self.maxHp * varbinding, true);
                });
            }
            #endregion

            #region AllSpellGroups.HitRateHeal
            internal void Init_hitRateHeal_Heal(InitFieldContext ctx)
            {
                // Restores the bound fraction of maxHp on each tick.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, () => {
                    self.IncreaseHp(self.maxHp * varbinding);
                });
            }
            #endregion

            #region AllSpellGroups.HitRateManaRestore
            internal void Init_hitRateManaRestore_Restore(InitFieldContext ctx)
            {
                // Restores the bound fraction of maxMp on each tick through the silent mp
                // increase.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.IntervalUpdate(self, false, () => {
                    self.IncreaseMpSilent(self.maxMp * varbinding);
                });
            }
            #endregion

            #region AllSpellGroups.DebuffHealth
            internal void Init_debuffHealth_Health(InitFieldContext ctx)
            {
                // Scales every hp increase by clamp01(1 - value): a value of 0.4 leaves 60 percent
                // of healing, and 1 or more blocks it.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessIncreaseHp, v => v * Mathf.Clamp01(1 - (float)varbinding));
            }

            internal void Init_debuffHealth_Immune(InitFieldContext ctx)
            {
                // Returns true for debuff ids and false for every other buff id.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onInjectAddBuff, buffId => {
                    if (buffId.GetConfig().isDebuff) return true;
                    return false;
                });
            }
            #endregion

            #region AllSpellGroups.NearDeath
            internal void Init_nearDeath_Sustain(InitFieldContext ctx)
            {
                // While near death, heals the bound fraction of maxHp at most once per stage.
                var self = ctx.character; var varbinding = ctx.numberVar;
                // Starts at -1 so the first near-death check in any stage can fire.
                int lastStageNumber = -1;
                varbinding.IntervalUpdate(self, 0, () => {
                    int thisStageNumber = Util.game.currentStageNumber;
                    if (self.isNearDeath && thisStageNumber != lastStageNumber)
                    {
                        double amount = self.maxHp * varbinding;
                        self.Heal(amount);
                        Util.OpenUIMessageStrip(ValueExtension.TryFormat(LocalizationUtil.Localize("濒死恢复了生命值{0}"), Util.FormatCount(amount)), 0.5f);
                        // Recording the stage stops repeat heals until the stage number changes.
                        lastStageNumber = thisStageNumber;
                    }
                });
            }
            #endregion

            #region AllSpellGroups.NearDeathByBuffValue
            internal void Init_nearDeathByBuffValue_Sustain(InitFieldContext ctx)
            {
                // Same once-per-stage rescue, but heals a flat amount instead of a fraction of
                // maxHp.
                var self = ctx.character; var varbinding = ctx.numberVar;
                int lastStageNumber = -1;
                varbinding.IntervalUpdate(self, 0, () => {
                    int thisStageNumber = Util.game.currentStageNumber;
                    if (self.isNearDeath && thisStageNumber != lastStageNumber)
                    {
                        var amount = (double)varbinding;
                        self.Heal(amount);
                        Util.OpenUIMessageStrip(ValueExtension.TryFormat(LocalizationUtil.Localize("濒死恢复了生命值{0}"), Util.FormatCount(amount)), 0.5f);
                        lastStageNumber = thisStageNumber;
                    }
                });
            }
            #endregion

            #region AllSpellGroups.DisableAttack
            internal void Init_disableAttack_Disable(InitFieldContext ctx)
            {
                // Marks every new attack as banned while the binding is active.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessNewAttackArgs, args => {
                    args.banAttack = true;
                    return args;
                });
            }
            #endregion

            #region AllSpellGroups.KillRewards
            internal void Init_killRewards_DropMoney(InitFieldContext ctx)
            {
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onKill, (args) => {
                    // Kills of environment objects drop nothing.
                    if (args.targetCharacter is EnvObject) return;

                    // The amount is truncated to int, so a value of 2.9 drops 2.
                    args.targetCharacter?.DropMoney((int)varbinding);
                });
            }
            #endregion
            #region AllSpellGroups.KillRewardsItem
            internal void Init_killRewardsItem_Reward(InitFieldContext ctx)
            {
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;
                // The first generic argument of the field script is the drop chance, read once at
                // init.
                var fieldScript = ctx.fieldScript;

                var modifier = fieldScript.GetGenericArgNumber(0);

                varbinding.Listen(self.onKill, (args) => {
                    if (args.targetCharacter is EnvObject) return;
                    if (self.IsEnemy(args.targetCharacter)==false) return;

                    // Random.value lies in [0, 1], so a chance of 0.25 drops items on about a
                    // quarter of kills.
                    if (UnityEngine.Random.value < modifier)
                    {
                        args.targetCharacter?.DropItems(varbinding);
                    }
                });
            }
            #endregion
            #region AllSpellGroups.KillRewardsBuffObtain
            internal void Init_killRewardsBuffObtain_Obtain(InitFieldContext ctx)
            {
                var self = ctx.character; var varbinding = ctx.groupedStringListVar;

                // On killing an enemy, adds time to buffs the main owner already has.
                varbinding.Listen(self.onKill, (args) =>
                {
                    if (args?.targetCharacter is EnvObject) return;
                    if (self.IsEnemy(args?.targetCharacter) == false) return;

                    var mainOwner = self.ownerOrSelf;

                    foreach (var item in (varbinding?.value).EmptyIfNull())
                    {
                        // Entries with a non-positive count, or for buffs the owner lacks, are
                        // skipped; no new buff is created.
                        if (item.count <= 0) continue;
                        var buff = mainOwner?.GetBuff(item.key);
                        if (buff == null) continue;
                        // Raising elapsedTime moves the buff forward in time by the entry's count.
                        buff.elapsedTime += (double)item.count;
                    }
                });
            }
            #endregion

            #region AllSpellGroups.AttackArgsAccuracyMiss
            internal void Init_attackArgsAccuracySpellValue_Miss(InitFieldContext ctx)
            {
                // The bound value is a hit chance: any roll above it turns the damage into a miss.
                var self = ctx.character; var varbinding = ctx.numberVar;

                varbinding.Listen(self.onProcessApplyDamage, args => {
                    // A value of 0.8 misses on about 20 percent of hits; a value of 1 or more
                    // never misses.
                    if (UnityEngine.Random.value > varbinding)
                    {
                        args.isMiss = true;
                    }
                    return args;
                });
            }
            #endregion

            #region AllSpellGroups.ApplyBuff
            internal void Init_applyBuffTarget_Apply(InitFieldContext ctx)
            {
                // With the bound chance, adds every buff listed in the applied buff's field script
                // to this character.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onApplyBuff, buff => {
                    if (UnityEngine.Random.value <= varbinding)
                    {
                        foreach (var b in buff.fieldScript.generic.list)
                        {
                            var idBinding = b.GetArg("buffId");
                            var cntBinding = b.GetArg("buffCount");
                            // Each list entry must provide a string buffId and a numeric
                            // buffCount, or an error is thrown.
                            if (idBinding is not StringVarbinding || cntBinding is not NumberVarbinding) throw Err("参数类型");
                            var buffId = (StringVarbinding)idBinding;
                            var buffCount = (NumberVarbinding)cntBinding;
                            var buffNew = self.AddBuff(buffId, buffCount);
                        }
                    }
                });
            }
            #endregion

            internal void Init_takeDamageChanceDouble_Double(InitFieldContext ctx)
            {
                // With the bound chance, doubles an hp decrease.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessDecreaseHp, v => UnityEngine.Random.value < varbinding ? v * 2 : v);
            }

            internal void Init_takeDamageConvertToHeal_Convert(InitFieldContext ctx)
            {
                // Moves part of every hp decrease into healing.
                var self = ctx.character; var varbinding = ctx.numberVar;
                varbinding.Listen(self.onProcessDecreaseHp, v => {
                    // With a decrease of 100 and a value of 0.25, 25 is healed and 75 is returned
                    // as the remaining decrease.
                    double healAmount = v * varbinding;
                    self.IncreaseHp(healAmount);
                    return v - healAmount;
                });
            }
        }
#endregion
    }
}
