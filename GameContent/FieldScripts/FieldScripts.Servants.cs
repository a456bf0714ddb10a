/*
 * Character field handlers, mostly about servants: sub characters that carry the type_Servant pool
 * tag, which KillMobTurnToServant adds when it turns a killed mob into one. Each handler reads the
 * owning character and either a number or a grouped item/buff list variable from the context. It
 * then hooks that variable onto one of the character's events, or onto an interval update, so the
 * handler's effect runs when the event fires or on each interval. Most servant handlers listen to
 * onCreatedSubCharacter and skip any sub character without the servant tag. Later listeners are
 * added onto the servant's own events (kill, die, hit, take damage).
 */
using System;
using GameCore;
using UnityEngine;

namespace GameContent
{
    public static partial class FieldScripts
    {
        static void KillMobTurnToServant(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Both counters live in this closure and are shared by every kill event of this
            // character; they cap servant creation per stage.
            var createdCountInStage = 0;
            var lastCreateStageNumber = -1;
            va.Listen(self.onKill, args =>
            {
                if(args.target?.IsInPool(ConfigIds.type_Mob) != true)
                    return;

                // The count resets the first time a kill happens in a new stage, so the cap in
                // va.value applies per stage and not per run.
                if(Util.currentStageNumber != lastCreateStageNumber)
                {
                    createdCountInStage = 0;
                    lastCreateStageNumber = Util.currentStageNumber;
                }

                // A value of zero or less blocks creation entirely. A cap of 3 allows the 1st to
                // 3rd conversions and rejects the 4th kill in the same stage.
                if(createdCountInStage >= va.value)
                    return;

                // The servant is a copy of the killed target's id on the master's side, tagged
                // type_Servant so the other servant handlers in this file recognise it.
                var servant = self.CreateSubCharacter(args.target.id, self.isEnemyOfPlayer, s =>
                {
                    s.AddCustomPoolId(ConfigIds.type_Servant);
                });
                if (servant == null)
                    return;

                // Counted only after creation succeeds, so failed spawns don't use up the stage
                // cap.
                createdCountInStage++;
                servant.position = args.target.position;
                servant.SetVarValue(ConfigIds.field_enableMonsterBoostSystem, 0d);
                servant.atk.value += self?.weapon?.atk?.value ?? 0;
                // The master's max HP is added to both max and current HP. For a master with 100
                // max HP, a servant with 50/50 becomes 150/150.
                var maxHp = self?.maxHp?.value ?? 0;
                servant.maxHp.value += maxHp;
                servant.hp.value += maxHp;
                servant.ShowWorldTextEffect(LocalizationUtil.Localize("转化为随从({0}/{1})").TryFormat(createdCountInStage, Util.FormatCount(va.value)));
                servant.model.AddEffect("ghost");
            });
        }
        static void ServantModelEffectIds(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.groupedStringListVar;
            // Adds one model effect per entry key in the list; entry counts are ignored.
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                va.value.Foreach(x =>
                {
                    s.model.AddEffect(x.key);
                });
            });
        }
        static void ServantAtk(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                // Adds the variable's value on top of the servant's existing attack, once at
                // creation; later changes to the variable don't reach servants already created.
                s.PlusVarValueNumber(ConfigIds.field_atk, va.value);
            });
        }
        static void ServantAvoidanceRate(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.PlusVarValueNumber(ConfigIds.field_avoidanceRate, va.value);
            });
        }
        static void ServantMaxHp(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.PlusVarValueNumber(ConfigIds.field_maxHp, va.value);
            });
        }
        static void ServantCritRate(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.PlusVarValueNumber(ConfigIds.field_critRate, va.value);
            });
        }
        static void ServantCritDamageExtraMul(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.PlusVarValueNumber(ConfigIds.field_critDamageExtraMul, va.value);
            });
        }
        static void ServantDeathExplosionRadius(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            // Unlike its neighbours, this attaches to every created sub character with no servant
            // tag check. The explosion uses the variable as radius and the sub character's own
            // attack as damage, at its position when it dies.
            va.Listen(c.onCreatedSubCharacter, s =>s.onDie.AddListener(()=> s.ApplyExplosion(s.position, (float)va, s.atk)));
        }
        static void ApplyBuffIdsOnServantHit(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                // The hit listener captures the variable, not its value, so buffs reflect the
                // list's current contents at each hit.
                s.onProjectileHit.AddListener(args => 
                    s?.ApplyBuffs(va, args.targetCharacter)
                );
            });
        }
        static void MasterAddBuffIdsOnServantDeath(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(self.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onDie.AddListener(()=> {
                    // Each servant death applies the list's buffs to the master; several servants
                    // dying stack several applications.
                    self.AddBuffs(va);
                });
            });
        }
        static void MasterAddItemIdsOnDie(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            // Fires on this character's own death and gives the items to its master.
            va.Listen(self.onDie, ()=>self.master.AddItems(va));
        }
        static void MasterAddItemIdsOnKill(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(self.onKill, args => {
                // Kills of environment objects and supply boxes don't count, so only real
                // opponents give the master items.
                if(args.target == null || args.target is EnvObject || args.targetCharacter?.isSupplyBox == true)
                    return;

                self.master?.AddItems(va);
            });
        }
        static void MasterAddItemIdSameCountWithAppliedDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(self.onApplyDamage, args => {
                if(args.target == null || args.target is EnvObject || args.target?.isSupplyBox == true)
                    return;

                // Each entry's count is multiplied by the damage dealt. An entry with count 2 and
                // a hit of 15 damage gives the master 30 of that item.
                va.value?.Foreach(kv => 
                    self.master?.AddItem(kv.key, kv.count * args.damage)
                );
            });
        }
        static void AddItemIdsToPeers(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            // When the list changes, only the difference between the two values passed by
            // onChanged is handed to the peers that already exist, so they aren't given the whole
            // list again.
            va.onChanged.AddListener((a, b) => {
                var items = b.GetDiff(a);
                self.peers.ForEach(s => s.AddItems(items));
            });
            // Peers created later get the full current list once, which covers everything added
            // before they existed.
            va.Listen(self.onCreatedPeer, s => {
                s.AddItems(va);
            });
        }
        static void ServantsAddBuffIdsOnServantDeath(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(self.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onDie.AddListener(()=> {
                    // Any servant's death buffs every sub character flagged isServant in the
                    // master's list, not only the one that died.
                    self.subCharacterList?.Foreach(x => {
                        if(x?.isServant != true)
                            return;

                        x.AddBuffs(va);
                    });
                });
            });
        }
        static void ApplyBuffToAttackerOnServantTakeDamage(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onTakeDamage.AddListener(args =>
                {
                    // The buffs go to whoever damaged the servant, applied by the servant itself.
                    s.ApplyBuffs(va, args.attacker);
                });
            });
        }
        static void ServantLeechForMasterOnKill(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onKill.AddListener(args =>
                {
                    // A servant with no master heals no one.
                    if(s.master == null)
                        return;
                    // Each kill by a servant restores the variable's value in HP to the master,
                    // independent of the damage dealt.
                    s.master.IncreaseHp(va);
                });
            });
        }
        static void ServantGainItemIdsOnKill(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onKill.AddListener(args =>
                {
                    s.AddItems(va);
                });
            });
        }
        static void MasterGainItemIdsOnServantKill(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onKill.AddListener(args =>
                {
                    s?.master?.AddItems(va);
                });
            });
        }
        static void ServantLeech(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onCreatedSubCharacter, s =>
            {
                if(s?.IsInPool(ConfigIds.type_Servant) != true)
                    return;
                s.onApplyDamage.AddListener(args =>
                {
                    // Hits on environment objects don't heal; every other damage application heals
                    // the servant by a flat amount.
                    if(args.target is EnvObject)
                        return;

                    s.IncreaseHp(va);
                });
            });
        }
        static void ContinuousHealing(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // Heals by the variable's amount on each interval update for as long as the character
            // exists.
            va.IntervalUpdate(self, () => {
                self.Heal(va);
            });
        }
        static void ExplosionDamageAfterHealing(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            va.Listen(self.onIncreaseHp, incr => {
                // The explosion has a fixed radius of 2 and damage scaled from the HP gained:
                // healing 40 with a value of 0.5 deals 20.
                self.ApplyExplosion(self.position, 2, incr * va);
            });
        }
        static void ContinueAddItemId(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.IntervalUpdate(self, () => {
                // The floating text is shown before the items are added, once per interval.
                self?.ShowWorldTextEffectForAddItems(va);
                self?.AddItems(va);
            });
        }
        static void ItemIdsOnBuy(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            // Shop, item and count are ignored; any purchase grants the whole list.
            va.Listen(self.onBuyShopItem, (shop, item, count) => {
                self?.AddItems(va);
            });
        }
        static void ContinueRemoveItemId(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.IntervalUpdate(self, () => {
                self?.RemoveItems(va);
            });
        }
        static void RandomTeleportChanceOnDamage(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.numberVar;
            // The teleport counter is never reset, so the limit applies across the character's
            // lifetime, not per stage.
            var count = 0;
            va.Listen(self.onTakeDamage, args => {
                if(UnityEngine.Random.value < va.value)
                {
                    // A maximum of zero or less means unlimited. With a maximum of 2, the third
                    // successful roll is ignored.
                    var maxCount = self.GetVarValueNumber(ConfigIds.field_maxRandomTeleportsOnDamage);
                    if(maxCount > 0 && count >= maxCount)
                        return;

                    var point = Util.stage.GetRandomPoint();
                    self.Teleport(point);
                    count++;
                }
            });
        }
        static void ApplyBuffToServantsOverTime(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.IntervalUpdate(self, () => {
                self.subCharacterList?.Foreach(s => {
                    // Every sub character in the list receives the buffs each interval, servant or
                    // not, applied by the master.
                    self.ApplyBuffs(va, s);
                });
            });
        }
        static void ItemIdAfterHealing(InitFieldContext ctx)
        {
            var self = ctx.character;
            var va = ctx.groupedStringListVar;
            va.Listen(self.onIncreaseHp, incr => {
                // Each entry is added with its count for every HP increase, whatever the amount
                // healed.
                va.value.Foreach(g => self.AddItem(g.key, g.count));
            });
        }
        static void ChainAttackDamageModifier(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onProcessProjectileHit, a =>
            {
                // The counter is stored on the projectile; a value below 2 (first hit or none)
                // leaves the damage unchanged.
                var chainHitCount = a.projectile.GetOrCreateVar("chainHitCount", 0);
                var chainCount = chainHitCount - 1;
                if(chainCount >= 1)
                    a.damage = a.damage * Mathf.Clamp01(Mathf.Pow(0.1f, chainHitCount) + (float)va / chainHitCount);
                // The processor must return the args so the modified damage is used by the rest of
                // the hit processing.
                return a;
            });
        }
        static void PersistentSpawnItemId(InitFieldContext ctx)
        {
            var c = ctx.character;
            var groupsVar = ctx.groupedStringListVar;
            groupsVar.IntervalUpdate(c, () => {
                // Spawns the list's entities at the character's current position on every
                // interval.
                Util.CreateEntities(groupsVar, c.position, 0.5f);
            });
        }
        static void DropItemIdUponBattleDeath(InitFieldContext ctx)
        {
            var c = ctx.character;
            var groupsVar = ctx.groupedStringListVar;
            groupsVar.Listen(c.onDie, () => {
                // Deaths outside battle, or with no game, drop nothing.
                if(Util.game?.isBattling != true)
                    return;

                // The drop chance comes from a separate field on the character, not from the list.
                if(UnityEngine.Random.value < c.GetVarValueNumber(ConfigIds.field_OnDie_dropRate))
                {
                    Util.CreateEntities(groupsVar, c.position, 0.5f);
                }
            });
        }
        static void ServantsDieWithMaster(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onDie, () => {
                // Only the subscription matters: when the master dies, every sub character it has
                // is killed too.
                c.subCharacterListOrNew?.Foreach(s => s.Die());
            });
        }
        static void ExplosionRadiusOnKill(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            var lastFrameCount = 0;
            va.Listen(c.onKill, args => {
                // Allows at most one explosion per frame, so a single blast that kills several
                // targets doesn't set off a chain of explosions in that same frame.
                if(Time.frameCount == lastFrameCount)
                    return;

                lastFrameCount = Time.frameCount;

                // Explosion damage is the character's attack times this percent, 10% if the field
                // isn't set; it centres on the victim, or on the character if the target is gone.
                var percent = c.GetVarValueNumber(ConfigIds.field_explosionDamagePercentOnKill, 0.1f);
                c.ApplyExplosion(args.target?.position ?? c.position, (float)va, c.atk * percent);
            });
        } 
        static void ExplosionRadiusOnHit(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onProjectileHit, args => {
                var percent = c.GetVarValueNumber(ConfigIds.field_explosionDamagePercentOnHit, 0.1f);
                // Damage is a share of the hit's damage, 10% by default, centred where the
                // projectile is.
                c.ApplyExplosion(args.projectile.position, (float)va, args.damage * percent);
            });
        }
        static void ApplyStatusIdAfterExplosion(InitFieldContext ctx)
        {
            var c = ctx.character;
            var groupsVar = ctx.groupedStringListVar;
            // Leaves the explosion damage unchanged and only applies each listed buff, with its
            // count, to every target the explosion hits.
            groupsVar.Listen(c.onProcessApplyExplosionDamage, (dmg, tgt) => {
                groupsVar.value.Foreach(g => {
                    c?.ApplyBuff(tgt, g.key, g.count);
                });
                return dmg;
            });
        }
        static void ProjectilesShotFromKilledTarget(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onProjectileKill, args => {
                var target = args?.targetCharacter;
                if(target == null)
                    return;

                if(target is EnvObject)
                    return;

                // Primary attacks only, which also stops the emitted sub projectiles from spawning
                // more projectiles when they kill.
                if(args.isSubAttack)//只有主动攻击才能触发（目前的主动攻击都不会触发isSubAttack）
                    return;

                // A fractional count still loops while i is below it, so 2.5 emits three
                // projectiles at 0, 144 and 288 degrees, each with attack divided by 2.5.
                var count = (float)va;
                var percent = c.GetVarValueNumber(ConfigIds.field_projectileDamageModifierFromKilledTarget, 0.1);
                var attackArgs = args.attackArgs?.CloneAsSub() ?? c.NewAttackArgs();
                attackArgs.muzzlePosition = target.position;
                // Lerp clamps the percent to 0..1 and maps it onto 0.1..1. The default 0.1 gives
                // 0.19, so a killing hit of 100 gives a total attack of 19.
                attackArgs.atk = args.damage * Mathf.Lerp(0.1f, 1, (float)percent);
                for (int i = 0; i < count; i++)
                {
                    // Spreads the projectiles evenly around the vertical axis; with 4 projectiles
                    // the angles are 0, 90, 180 and 270.
                    var angle = (i / count) * 360;
                    var direction = Quaternion.Euler(0, angle, 0) * Vector3.forward;
                    var attackArgs1 = attackArgs.CloneAsSub();
                    attackArgs1.direction = direction;
                    // The total attack is split evenly, so more projectiles don't add damage: 19
                    // over 4 gives 4.75 each.
                    attackArgs1.atk /= count;
                    c.EmitProjectile(attackArgs1);
                }
            });
        }
        static void ExplosionRadiusOnProjectileDestroy(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onProjectileDestroy, proj => {
                // Only primary projectiles explode; sub projectiles are skipped.
                if(proj.isSub)
                    return;

                // Uses the configured effect id when set, otherwise the built-in explosion effect.
                var explosionEffectId = c.GetVarValueString(ConfigIds.field_explosionEffectIdOnProjectileDestroy) ?? BuiltinEffectIds.explosion;
                c.ApplyExplosion(explosionEffectId, proj.position, (float)va, proj.attackArgs?.atk ?? 0);
            });
        }
        static void ProjectileSplashFireballRange(InitFieldContext ctx)
        {
            var c = ctx.character;
            var va = ctx.numberVar;
            va.Listen(c.onProjectileDestroy, proj => {
                if(proj.isSub)
                    return;

                // Always eight fireballs at 45 degree steps, each carrying one eighth of the
                // destroyed projectile's attack.
                var count = 8f;
                var attackArgs = proj.attackArgs?.CloneAsSub() ?? c.NewAttackArgs();
                // Emitted from the projectile's last position at a fixed height of 0.5, with the
                // variable as their range.
                attackArgs.muzzlePosition = proj.position.SetY(0.5f);
                attackArgs.atk = proj.attackArgs?.atk ?? 0;
                attackArgs.projectileId = "projectile_1";
                attackArgs.projectileFlySpeed = 5;
                attackArgs.attackRange = va.value;
                attackArgs.projectileRadius = 0.3f;
                for (int i = 0; i < count; i++)
                {
                    var angle = (i / count) * 360;
                    var direction = Quaternion.Euler(0, angle, 0) * Vector3.forward;
                    // Each fireball gets its own sub clone, so setting the direction and dividing
                    // the attack doesn't alter the shared template or the other fireballs.
                    var attackArgs1 = attackArgs.CloneAsSub();
                    attackArgs1.direction = direction;
                    attackArgs1.atk /= count;
                    c.EmitProjectile(attackArgs1);
                }
            });
        }
    }
}
