/*
 * Manages hit points, damage intake, healing and death for a character. InitLife fills hp and
 * installs processors that freeze hp and maxHp for non-living characters and cap hp at maxHp; each
 * hp change can trigger Die and an hp bar. Damage arrives in TakeDamage, which applies
 * invincibility, processors and flat defense before DecreaseHp rolls critical hits, caps the loss
 * at current hp and shows the number. Die runs once per life, spawns effects and events and can
 * enter the destroy state, and SelfDestruction explodes before dying.
 */
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.Animations;

namespace GameCore
{
    partial class Character
    {
        #region Life
        [HideInInspector]
        public Var<double> maxHp { get { return GetOrCreateVarNumber(ConfigIds.field_maxHp); } }
        public Var<double> hp = new Var<double>();
        [HideInInspector]
        public Var<double> takeDamageInvincibleDuration { get { return GetOrCreateVarNumber(ConfigIds.field_takeDamageInvincibleDuration); } }
        [HideInInspector]
        public Var<double> defense { get { return GetOrCreateVarNumber(ConfigIds.field_defense); } }
        public bool destroyOnDie { get; set; } = true;
        /// <summary>
        /// Below 20% of maxHp: with maxHp 50, hp under 10.
        /// </summary>
        public bool isNearDeath { get { return hp.value < maxHp * .2f; } }

        void InitLife()
        {
            hp.value = maxHp;
            maxHp.onProcessChange.AddListener((v, prevV) => ProcessChangeMaxHp(v, prevV));
            hp.onProcessChange.AddListener((v, prevV) => ProcessChangeHp(v, prevV));
            hp.onChanged.AddListener(OnHpChanged);
            isDied = false;
        }
        /// <summary>
        /// Non-living characters keep the previous max, and negative values become 0. Lowering
        /// maxHp does not by itself lower hp here.
        /// </summary>
        protected virtual double ProcessChangeMaxHp(double v, double prevV)
        {
            if (nonLife) return prevV;
            if (v < 0) v = 0;
            return v;
        }
        /// <summary>
        /// Only the upper bound is enforced; DecreaseHp keeps damage at or below current hp
        /// instead.
        /// </summary>
        protected virtual double ProcessChangeHp(double v, double prevV)
        {
            if (nonLife) return prevV;
            v = Math.Min(v, maxHp);
            return v;
        }
        /// <summary>
        /// For the change that kills, Die runs first, the bar is then skipped because the character
        /// is dead, and onAnyHpChanged still fires. Changes in the first second after initTime show
        /// no bar.
        /// </summary>
        protected virtual void OnHpChanged(double v, double prevV)
        {
            if (nonLife) return;
            if (isDied) return;
            if (v <= 0) Die();
            if (!isDied && Util.time - initTime > 1) SpawnHpBarEffect();
            onAnyHpChanged?.Invoke(this, v, prevV);
        }
        #endregion
        #region Life | Event
        public static readonly AgsAction<Character, double, double> onAnyHpChanged = new AgsAction<Character, double, double>();
        #endregion

        #region Hp Bar | Operations
        public InjectEvent onInjectSpawnHpBarEffect { get { return (InjectEvent)this.GetOrCreateEvent<InjectEvent>(nameof(onInjectSpawnHpBarEffect)); } }
        public BarEffect hpBarEffect { get; private set; }

        bool hpBarLiving { get { return hpBarEffect?.isLiving == true; } }
        /// <summary>
        /// Set by DecreaseHp for hidden damage so the bar the hp change would spawn is suppressed
        /// once; if that damage changes nothing or kills, the flag waits for the next spawn.
        /// </summary>
        bool skipNextHpBarEffect { get; set; }

        /// <summary>
        /// An inject listener returning true cancels the spawn.
        /// </summary>
        public void SpawnHpBarEffect()
        {
            if (onInjectSpawnHpBarEffect?.Invoke() == true) return;
            if (skipNextHpBarEffect)
            {
                skipNextHpBarEffect = false;
                return;
            }
            hpBarEffect = BarEffect.UpdateOrSpawn(transform, hp, maxHp, new Vector3(0, 1.5f, -0.03f), ThemeColors.hp, isPlayerTeam ? 120 : 5);
        }

        public void HideHpBarEffect()
        {
            if (hpBarEffect != null && hpBarEffect.GetActiveSelf())
                hpBarEffect.Recycle();
        }
        #endregion
        #region Life Operations
        float lastTakeDamageTime;
        public Character lastAttacker { get; set; }
        /// <summary>
        /// True within takeDamageInvincibleDuration seconds after the last accepted hit: duration
        /// 0.5 and a hit at 10.0 protect until 10.5. Before any hit the stored time is 0, so the
        /// window also covers the first duration seconds of game time.
        /// </summary>
        public bool isInInvincibleTime
        {
            get { return Time.time - lastTakeDamageTime < takeDamageInvincibleDuration; }
        }
        public AgsAction<DamageInfo> onTakeDamage { get { return (AgsAction<DamageInfo>)this.GetOrCreateEvent<AgsAction<DamageInfo>>(nameof(onTakeDamage)); } }
        public ProcessValueEvent<DamageInfo> onProcessTakeDamage { get { return (ProcessValueEvent<DamageInfo>)this.GetOrCreateEvent<ProcessValueEvent<DamageInfo>>(nameof(onProcessTakeDamage)); } }
        public InjectEvent<DamageInfo> onInjectTakeDamage { get { return (InjectEvent<DamageInfo>)this.GetOrCreateEvent<InjectEvent<DamageInfo>>(nameof(onInjectTakeDamage)); } }
        public static readonly AgsAction<Character, DamageInfo> onAnyTakeDamage = new AgsAction<Character, DamageInfo>();
        public virtual bool TakeDamage(double damage, Character attacker = null, bool ignoreInvincible = false, bool ignoreDefense = false)
        {
            return TakeDamage(new DamageInfo
            {
                damage = damage,
                attacker = attacker,
                ignoreInvincible = ignoreInvincible,
                ignoreDefense = ignoreDefense,
            });
        }
        /// <summary>
        /// Stops on an inject, non-living or dead characters, and active invincibility unless
        /// ignoreInvincible. The args then go through ProcessTakeDamageWithArmor when
        /// ignoreTakeDamageProcess is set, otherwise through onProcessTakeDamage. Defense is a flat
        /// subtraction: 30 damage against 10 defense leaves 20, and 5 against 10 leaves -5, which
        /// DecreaseHp floors to 0. Every hit that gets this far, misses and zero damage included,
        /// returns true and restarts the invincibility window.
        /// </summary>
        public virtual bool TakeDamage(DamageInfo args)
        {
            if (args == null) return false;
            if (onInjectTakeDamage.Invoke(args)) return false;
            if (nonLife) return false;
            if (isDied) return false;
            if (isInInvincibleTime && !args.ignoreInvincible) return false;

            args = args.ignoreTakeDamageProcess ? ProcessTakeDamageWithArmor(args) : onProcessTakeDamage?.Invoke(args) ?? args;
            lastAttacker = args.attacker;
            if (!args.ignoreDefense) args.damage -= defense;
            DecreaseHp(args);
            model.PlayTakeDamageEffect((float)Math.Min(.5f, takeDamageInvincibleDuration), (float)takeDamageInvincibleDuration);
            onTakeDamage?.Invoke(args);
            onAnyTakeDamage?.Invoke(this, args);
            lastTakeDamageTime = Time.time;
            return true;
        }
        public virtual void Heal(double v)
        {
            if (nonLife) return;
            if (isDied) return;
            IncreaseHp(v);
            FollowingEffect.Spawn("heal", 1, transform);
            if (isPlayerCharacter) Util.PlaySoundWithRandomPitch(SoundIds.heal);
        }
        public ProcessValueEvent<double> onProcessIncreaseHp { get { return (ProcessValueEvent<double>)this.GetOrCreateEvent<ProcessValueEvent<double>>(nameof(onProcessIncreaseHp)); } }
        public AgsAction<double> onIncreaseHp { get { return (AgsAction<double>)this.GetOrCreateEvent<AgsAction<double>>(nameof(onIncreaseHp)); } }
        /// <summary>
        /// Processors adjust the amount, which is then floored at 0; hp is capped at maxHp by its
        /// processor, but onIncreaseHp and the green text use the uncapped amount, so 20 healing at
        /// 95 of 100 shows 20.
        /// </summary>
        public virtual void IncreaseHp(double v)
        {
            if (nonLife) return;
            if (isDied) return;
            v = onProcessIncreaseHp.Invoke(v);
            v = Math.Max(v, 0);
            hp.value += v;
            onIncreaseHp?.Invoke(v);
            WorldNumberTextEffect.Spawn(v.Round(1), ThemeColors.green.SetA(Util.app?.settings?.damageTextAlpha ?? 1), center, 1);
        }
        public ProcessValueEvent<double> onProcessDecreaseHp { get { return (ProcessValueEvent<double>)this.GetOrCreateEvent<ProcessValueEvent<double>>(nameof(onProcessDecreaseHp)); } }
        /// <summary>
        /// No attacker and a critical rate of 0; Random.value is never below 0, so this path cannot
        /// crit.
        /// </summary>
        public virtual void DecreaseHp(double v, bool hideEffect = false)
        {
            DecreaseHp(new DamageInfo { damage = v, hideEffect = hideEffect });
        }
        /// <summary>
        /// Misses show text and sound and change nothing. A crit multiplies by 2 plus the extra
        /// multiplier, so 10 with 0.5 extra becomes 25. After processors and a floor of 0,
        /// displayDamage keeps that amount while the applied damage is capped at current hp: 25
        /// against 15 hp shows 25, removes 15, and OnHpChanged then calls Die.
        /// </summary>
        public virtual void DecreaseHp(DamageInfo args)
        {
            if (nonLife) return;
            if (isDied) return;
            if (args.isMiss)
            {
                MissTextEffect.Spawn(position + new Vector3(0, 0, -0.01f));
                Util.PlaySoundWithRandomPitch(SoundIds.miss);
                return;
            }
            if (args.hideEffect && !hpBarLiving) skipNextHpBarEffect = true;
            if (UnityEngine.Random.value < args.criticalRate)
            {
                args.isCritical = true;
                args.damage *= 2f + args.criticalAdditionalDamageMultiplier;
            }
            args.damage = onProcessDecreaseHp.Invoke(args.damage);
            args.damage = Math.Max(args.damage, 0);
            args.displayDamage = args.damage;
            args.damage = Math.Min(args.damage, hp);
            if (args.damage != 0) hp.value -= args.damage;
            if (!args.hideEffect)
            {
                if (args.isCritical) Util.PlaySoundWithRandomPitch(SoundIds.criticalHit);
                var scale = args.isCritical ? 1.5f : 1f;
                // Player-team damage is always red; other characters use the critical or main
                // color with the damage text alpha setting.
                var color = isPlayerTeam ? ThemeColors.red : (args.isCritical ? ThemeColors.criticalDamage : ThemeColors.main);
                if (!isPlayerTeam) color = color.SetA(Util.app?.settings?.damageTextAlpha ?? 1);
                SpawnDecreaseHpTextEffect(args.displayDamage, color, scale);
            }
        }
        public virtual void SpawnDecreaseHpTextEffect(double v, Color color, float scale)
        {
            WorldNumberTextEffect.Spawn(Math.Round(v), color, center, scale);
        }
        #endregion

        #region Die
        public string dieEffectId;
        public AgsAction onDie { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onDie)); } }
        public static readonly AgsAction<Character> onAnyDie = new AgsAction<Character>();
        public bool isDied { get; private set; }
        public virtual bool nonLife { get; set; }
        /// <summary>
        /// Runs once until InitLife sets isDied back to false. The this == null check catches a
        /// destroyed Unity object. A set dieEffectId replaces the default death and blood effects
        /// and plays in unscaled time.
        /// </summary>
        public virtual void Die()
        {
            if (nonLife) return;
            if (isDied) return;
            if (this == null) return;
            isDied = true;
            if (dieEffectId.IsNotNullOrEmpty())
            {
                var fx = Effect.Spawn(dieEffectId, position + Vector3.back * 0.1f, Util.modelScaleFor45DegreesCamera);
                if (fx)
                {
                    fx.useUnscaledTime = true;
                }
            }
            else SpawnDieAndBloodEffect();
            onDie?.Invoke();
            onAnyDie?.Invoke(this);
            // With destroyOnDie off, the dead character stays in its current state.
            if (destroyOnDie) stateMachineOrCreate?.EnterState(ConfigIds.chaState_destroy);
        }
        public void DropMoney(double v)
        {
            // Zero or negative amounts drop nothing.
            if (v <= 0) return;
            Util.DropItem(ConfigIds.item_moneyItem, v, position);
        }
        public void DropItems(GroupedStringList items)
        {
            Util.DropItems(items, position);
        }
        public void DropItem(string itemId, double count = 1)
        {
            Util.DropItem(itemId, count, position);
        }
        public virtual void SpawnDieAndBloodEffect()
        {
            SpawnDieEffect();
            SpawnDieBloodEffect();
        }
        public virtual void SpawnDieEffect()
        {
            if (this == null) return;
            // The last attacker's position is passed only when there is one.
            Util.SpawnDieEffect(config?.modelId, position, model?.localScale ?? Vector3.one, lastAttacker ? lastAttacker.position : default(Vector3?));
        }
        public virtual void SpawnDieBloodEffect()
        {
            if (isTrap) return;
            Util.SpawnDieBloodEffect(position, lastAttacker ? lastAttacker.position : default(Vector3?));
        }
        #endregion
        #region Self destruction
        [HideInInspector]
        public Var<double> selfDestructionRange { get { return GetOrCreateVarNumber(ConfigIds.field_selfDestructionRange); } }
        /// <summary>
        /// Explodes with radius selfDestructionRange and damage atk, then clears lastAttacker
        /// before Die so the death effects get no attacker position.
        /// </summary>
        public void SelfDestruction()
        {
            ApplyExplosion(position, (float)selfDestructionRange, atk);
            lastAttacker = null;
            Die();
        }
        #endregion
    }
}
