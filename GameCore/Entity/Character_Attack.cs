/*
 * Drives a character's offensive side: a mana pool, team and enemy masks, nearest-enemy searches,
 * and the attack pipeline from a request to projectiles, hits and damage. Attack builds an
 * AttackArgs, lets processors on this character and then on its owner rewrite it, checks mana and
 * forces the attack-prepare state. AttackPerform, when called, fans the stored args out into
 * projectiles through EmitProjectile. A projectile hit runs through CheckProjectileHitToDie and
 * PerformProjectileHit into ApplyDamage, which hands a DamageInfo to the target's TakeDamage. Most
 * stages raise a pair of events, this character's first and its owner's second, and an owned
 * character reads the owner's mana, max mana and aim position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace GameCore
{
    partial class Character
    {
        #region Mp
        /// <summary>
        /// Backing store for a character without an owner; it is created on the first read of mp
        /// and is never read while owner is set.
        /// </summary>
        Var<double> _mp;

        /// <summary>
        /// For an owned character mp is the owner's Var, so this refills the owner's mana and adds
        /// these listeners to it as well. Clearing the stored args on re-equip makes readers of
        /// currentAttackArgsOrNew, such as processedAtk, build fresh ones.
        /// </summary>
        void InitAttack()
        {
            mp.value = maxMp;
            mp.onProcessChange.AddListener((v, prevV) => ProcessChangeMp(v, prevV));
            mp.onChanged.AddListener(OnMpChanged);
            onReEquip.AddListener(() => currentAttackArgs = null);
        }
        /// <summary>
        /// Keeps mana within 0 to maxMp: with maxMp 100, a write of 130 becomes 100 and a write of
        /// -5 becomes 0.
        /// </summary>
        protected virtual double ProcessChangeMp(double v, double prevV)
        {
            v = Math.Clamp(v, 0, maxMp);
            return v;
        }
        /// <summary>
        /// Non-living characters get no bar, and changes in the first second after initTime show
        /// none either.
        /// </summary>
        protected virtual void OnMpChanged(double v, double prevV)
        {
            if (nonLife) return;
            if (Util.time - initTime > 1) SpawnMpBarEffect();
        }
        /// <summary>
        /// Places the mana bar at height 1.35, under the hp bar at 1.5 in SpawnHpBarEffect, and
        /// passes a different last argument for the player team.
        /// </summary>
        public void SpawnMpBarEffect()
        {
            BarEffect.UpdateOrSpawn(transform, mp, maxMp, new Vector3(0, 1.35f, -0.01f), ThemeColors.mp, isPlayerTeam ? 120 : 5);
        }

        /// <summary>
        /// Read from the owner when there is one, so an owned character's mana clamp uses the
        /// owner's limit.
        /// </summary>
        [HideInInspector]
        public Var<double> maxMp { get { return GetVarNumberFromOwnerOrSelf(ConfigIds.field_maxMp); } }
        /// <summary>
        /// Resolves to the owner's pool whenever owner is set, so spending or refilling through an
        /// owned character changes the owner's mana.
        /// </summary>
        public Var<double> mp
        {
            get { return owner != null ? owner.mp : (_mp ?? (_mp = new Var<double>())); }
        }

        public void IncreaseMpSilent(double v)
        {
            IncreaseMp(v, false);
        }
        public void IncreaseMp(double v)
        {
            IncreaseMp(v, true);
        }
        /// <summary>
        /// The change goes through mp.value, so the registered processing such as the 0 to maxMp
        /// clamp applies, but the number, sound and effect show v itself: at 90 of 100 mana,
        /// IncreaseMp(30) stores 100 and still displays 30.
        /// </summary>
        void IncreaseMp(double v, bool withEffect)
        {
            mp.value += v;
            if (withEffect)
            {
                WorldNumberTextEffect.Spawn(v, ThemeColors.mp, center, 1);
                Util.PlaySoundWithRandomPitch(SoundIds.useItem);
                FollowingEffect.Spawn("increaseMp", 1, transform);
            }
        }
        public void DecreaseMpSilent(double v)
        {
            DecreaseMp(v, false);
        }
        public void DecreaseMp(double v)
        {
            DecreaseMp(v, true);
        }
        /// <summary>
        /// No floor check here; the clamp on mp keeps the stored value at 0 or above, while the
        /// floating text shows -v unchanged.
        /// </summary>
        void DecreaseMp(double v, bool withEffect)
        {
            mp.value -= v;
            if (withEffect)
            {
                WorldNumberTextEffect.Spawn(-v, ThemeColors.mp, center, 1);
            }
        }
        #endregion

        #region Attack | Fields
        /// <summary>
        /// Unlike maxMp, atk, attackSpeed and attackRange are read from this character's own vars
        /// even when it has an owner.
        /// </summary>
        [HideInInspector]
        public Var<double> atk { get { return GetOrCreateVarNumber(ConfigIds.field_atk); } }
        [HideInInspector]
        public Var<double> attackSpeed { get { return GetOrCreateVarNumber(ConfigIds.field_attackSpeed); } }
        [HideInInspector]
        public Var<double> attackRange { get { return GetOrCreateVarNumber(ConfigIds.field_attackRange); } }
        /// <summary>
        /// Reading this creates currentAttackArgs through NewAttackArgs when none is stored, which
        /// also runs the onProcessNewAttackArgs processors.
        /// </summary>
        public double processedAtk
        {
            get { return currentAttackArgsOrNew.atk; }
        }

        /// <summary>
        /// Starts from white; only a config of the default projectile type gets a team tint, red
        /// for the Monster layer and the main theme color otherwise, so a null config stays white.
        /// For the player team the alpha is then scaled by the playerProjectileAlpha setting, or
        /// kept when no app or settings exist.
        /// </summary>
        Color GetProjectileColorByTeam(ConfigAccessor projectileConfig = null)
        {
            var color = Color.white;
            if (projectileConfig?.IsType(ConfigIds.projectile_default) == true)
            {
                color = (int)teamLayerMask == (int)GameLayer.Monster ? ThemeColors.red : ThemeColors.main;
            }
            if (isPlayerTeam)
            {
                color.a *= Util.app?.settings?.playerProjectileAlpha ?? 1;
            }
            return color;
        }
        #endregion

        #region Team
        /// <summary>
        /// Attack aims at this character when no direction or aim position is given, and GetTarget
        /// falls back to it.
        /// </summary>
        public Character enemy { get; set; }
        /// <summary>
        /// When set, mana, max mana, aim position and the second event of every pair come from this
        /// character.
        /// </summary>
        public Character owner { get; set; }
        public Character ownerOrSelf { get { return owner ?? this; } }
        public Character weaponOrSelf { get { return weapon ?? this; } }

        Vector3? _aimPosition;
        /// <summary>
        /// Returns the owner's aim position when owned, otherwise the local one, after
        /// onProcessAimPosition. The setter always writes the local field, which the getter ignores
        /// while owner is set.
        /// </summary>
        public Vector3? aimPosition
        {
            get
            {
                var pos = owner != null ? owner.aimPosition : _aimPosition;
                // A null processor result falls back to the unprocessed value, so processors
                // cannot clear an existing aim position.
                pos = onProcessAimPosition?.Invoke(pos) ?? pos;
                return pos;
            }
            set { _aimPosition = value; }
        }
        public ProcessValueEvent<Vector3?> onProcessAimPosition { get { return (ProcessValueEvent<Vector3?>)this.GetOrCreateEvent<ProcessValueEvent<Vector3?>>(nameof(onProcessAimPosition)); } }

        /// <summary>
        /// Used for values an owned character shares with its owner, such as maxMp; a missing var
        /// is created on the owner.
        /// </summary>
        Var<double> GetVarNumberFromOwnerOrSelf(string key)
        {
            if (owner != null) return owner.GetOrCreateVarNumber(key);
            return GetOrCreateVarNumber(key);
        }

        public LayerMask enemyLayerMask
        {
            get { return GetEnemyLayerMask(teamLayerMask); }
        }
        public LayerMask teamLayerMask
        {
            get { return GameLayer.IndexToLayerMask(layer); }
        }
        public bool isPlayerTeam
        {
            get { return IsPlayerLayer(layer); }
        }
        public static bool IsPlayerLayer(int layer)
        {
            return layer == GameLayer.Player.index;
        }
        /// <summary>
        /// Monster-layer characters fight the Player layer and Player-layer characters fight
        /// Monster and EnvObject layers. Every other layer gets the default empty mask, so IsEnemy
        /// is false for everything and physics queries with that mask find nothing.
        /// </summary>
        static LayerMask GetEnemyLayerMask(LayerMask layerMask)
        {
            if ((int)layerMask == (int)GameLayer.Monster) return (LayerMask)GameLayer.Player;
            if ((int)layerMask == (int)GameLayer.Player) return (int)GameLayer.Monster | (int)GameLayer.EnvObject;
            return default;
        }
        /// <summary>
        /// Teammates share exactly the same layer; this is not the inverse of IsEnemy, because
        /// layers outside Monster and Player have no enemies at all.
        /// </summary>
        public bool IsTeammate(Character c)
        {
            return c != null && c.layer == layer;
        }
        /// <summary>
        /// Uses this character's mask, so the relation is one-sided: a Player character counts an
        /// EnvObject-layer character as an enemy, while the EnvObject's empty mask counts nobody.
        /// </summary>
        public bool IsEnemy(Character c)
        {
            return c != null && enemyLayerMask.ContainsFlag(c.layer);
        }
        /// <summary>
        /// True for Monster-layer characters, since only their mask includes the Player layer.
        /// </summary>
        public bool isEnemyOfPlayer
        {
            get { return enemyLayerMask.ContainsFlag(GameLayer.Player.index); }
        }
        #endregion

        #region Find enemy
        /// <summary>
        /// Shared by every Character, so one query's results must be read before another query
        /// runs; overlaps past 128 colliders are dropped.
        /// </summary>
        static readonly Collider[] colliders = new Collider[128];

        /// <summary>
        /// Two-pass search in a fixed radius of 10 around center or the own position. The first
        /// pass skips colliders without a Character, EnvObjects, Reaper types and whatever the
        /// caller's filter rejects, and ranks by squared distance with bosses and elites scaled by
        /// 0.1, so a boss 3 units away (9 × 0.1 = 0.9) beats a normal enemy 1 unit away (1). If
        /// nothing passes, the second pass drops these filters, the caller's included, and the
        /// weighting, and returns the plain nearest enemy.
        /// </summary>
        public Character FindClosestEnemySmart(Vector3? center = null, LayerMask? layerMask = null, Func<Character, bool> filter = null)
        {
            var pos = center ?? position;
            var result = FindClosestEnemy(pos, 10, co =>
            {
                var cha = co.GetComponent<Character>();
                if (cha == null) return false;
                if (cha is EnvObject) return false;
                if (cha.IsType(ConfigIds.type_Reaper)) return false;
                if (filter != null && !filter(cha)) return false;
                return true;
            }, e =>
            {
                // pos is captured, so ranking measures from the search center rather than from the
                // character.
                var dist = (e.position - pos).sqrMagnitude;
                if (e.IsType(ConfigIds.type_Boss) || e.IsType(ConfigIds.type_Elite)) dist *= .1f;
                return dist;
            }, layerMask);
            if (result == null) result = FindClosestEnemy(pos, 10, null, null, layerMask);
            return result;
        }

        public Character FindClosestEnemy()
        {
            return FindClosestEnemy(position, 10);
        }

        /// <summary>
        /// The mask defaults to the master's enemies for sub-characters. A given layerMask only
        /// changes the physics query, since CheckEnemyCollider still requires the candidate to
        /// count this character's layer as an enemy layer.
        /// </summary>
        public Character FindClosestEnemy(Vector3 point, float radius, Func<Collider, bool> filter = null, Func<Character, float> getDistance = null, LayerMask? layerMask = null)
        {
            var count = Physics.OverlapSphereNonAlloc(point, radius, colliders, layerMask ?? masterOrSelfEnemyLayerMask);
            return FindClosestEnemy(colliders, count, point, filter, getDistance);
        }

        /// <summary>
        /// The caller's list is created when null and always cleared first, so earlier contents are
        /// lost.
        /// </summary>
        public void OverlapEnemies(Vector3 point, float radius, ref List<Character> result, Func<Collider, bool> filter = null, LayerMask? layerMask = null)
        {
            if (result == null) result = new List<Character>();
            result.Clear();
            var count = Physics.OverlapSphereNonAlloc(point, radius, colliders, layerMask ?? masterOrSelfEnemyLayerMask);
            for (var i = 0; i < count; i++)
            {
                if (CheckEnemyCollider(colliders[i], filter, out var e)) result.Add(e);
            }
        }

        /// <summary>
        /// Linear scan over the first count buffer entries; ties keep the earlier collider because
        /// the comparison is strict. Without getDistance the squared distance is measured to the
        /// collider's transform, which can differ from the character's position.
        /// </summary>
        Character FindClosestEnemy(Collider[] buffer, int count, Vector3 position, Func<Collider, bool> filter = null, Func<Character, float> getDistance = null)
        {
            Character closest = null;
            var minDistance = float.MaxValue;
            for (var i = 0; i < count; i++)
            {
                var co = buffer[i];
                if (!CheckEnemyCollider(co, filter, out var e)) continue;
                var dist = getDistance != null ? getDistance(e) : (co.transform.position - position).sqrMagnitude;
                if (dist < minDistance)
                {
                    minDistance = dist;
                    closest = e;
                }
            }
            return closest;
        }

        /// <summary>
        /// Rejects nulls, filtered colliders, objects without a Character, dead characters and this
        /// character itself. The final test applies the candidate's own enemy mask to this object's
        /// layer, so it asks whether the candidate counts this character as its enemy.
        /// </summary>
        bool CheckEnemyCollider(Collider co, Func<Collider, bool> filter, out Character e)
        {
            e = null;
            if (co == null) return false;
            if (filter != null && !filter(co)) return false;
            if (!co.TryGetComponent(out e)) return false;
            if (e == null || e.isDied) return false;
            if (e == this) return false;
            if (!e.enemyLayerMask.ContainsFlag(gameObject.layer)) return false;
            return true;
        }
        #endregion

        #region Attack | Operation
        /// <summary>
        /// Fires this character's attack and then each weapon's, all with the same direction
        /// source; weapons still try when the own attack was rejected.
        /// </summary>
        public virtual void AttackWithWeapons(Func<Vector3> getDir = null)
        {
            Attack(getDir);
            WeaponsAttack(getDir);
        }
        /// <summary>
        /// A null list and null entries are skipped; each weapon's Attack applies its own state
        /// checks.
        /// </summary>
        public virtual void WeaponsAttack(Func<Vector3> getDir = null)
        {
            for (var i = 0; i < (weaponList?.Count ?? 0); i++)
            {
                weaponList[i]?.Attack(getDir);
            }
        }
        /// <summary>
        /// Only the plain prepare state is cancelled; the holding and perform states keep running.
        /// </summary>
        public void CancelAttackPrepare()
        {
            if (isInAttackPrepareState) stateMachineOrCreate.ForceEnterState(stateId_idle, true);
        }
        public void WeaponsCancelAttackPrepare()
        {
            for (var i = 0; i < (weaponList?.Count ?? 0); i++)
            {
                weaponList[i]?.CancelAttackPrepare();
            }
        }
        /// <summary>
        /// Seconds per attack: attackSpeed 2 gives 0.5, and zero or negative speed falls back to 5.
        /// </summary>
        public float attackDuration
        {
            get { return attackSpeed > 0 ? 1f / (float)attackSpeed : 5; }
        }
        public bool isAttacking
        {
            get { return isInAttackPerformState || isInAttackPrepareState || isInAttackPrepareHoldingState; }
        }
        public bool isInAttackPerformState
        {
            get { return stateMachine?.currentState?.id == stateId_attackPerform; }
        }
        public bool isInAttackPrepareHoldingState
        {
            get { return stateMachine?.currentState?.id == stateId_attackPrepareHolding; }
        }
        public bool isInAttackPrepareState
        {
            get { return stateMachine?.currentState?.id == stateId_attackPrepare; }
        }

        /// <summary>
        /// Time of the last mana hint, used to show it and raise onMpNotEnough at most once per
        /// second.
        /// </summary>
        float lastShowMpNotEnoughHintTime;
        public void Attack()
        {
            Attack(null);
        }
        public void Attack(Func<Vector3> getDir)
        {
            Attack(getDir, false);
        }
        /// <summary>
        /// 从 attackerPositionOverride 朝 attackerDirectionOverride 攻击 (代替自身的位置和朝向)
        /// </summary>
        public void Attack(Vector3 attackerPositionOverride, Vector3 attackerDirectionOverride)
        {
            // Attack stores new args only when the attack is accepted, so a changed reference
            // means success and only then is the muzzle moved to the override position; a rejected
            // attack leaves the previous args untouched.
            var lastArgs = currentAttackArgs;
            Attack(() => attackerDirectionOverride);
            if (currentAttackArgs != lastArgs)
                currentAttackArgs.getMuzzlePositionBase = () => attackerPositionOverride.SetY(.5f) + attackerDirectionOverride.SetY(0).normalized * .5f;
        }
        /// <summary>
        /// onAttemptAttack fires before any check, so listeners also see rejected attempts. Unless
        /// forced, an attack in progress or a dead character stops here. The args pass the
        /// onProcessAttack processors of this character and then its owner, which can return null
        /// or set banAttack to cancel. Mana is only compared with mpCost here, not subtracted. On
        /// success the args become currentAttackArgs and the attack-prepare state is forced.
        /// </summary>
        public void Attack(Func<Vector3> getDir, bool forceAttack)
        {
            this.InvokeEvents(onAttemptAttack, owner?.onAttemptAttack, getDir, forceAttack);
            if (!forceAttack)
            {
                if (isAttacking) return;
                if (isDied) return;
            }
            if (getDir == null)
            {
                // These closures re-read aimPosition and enemy each time they run, so the attack
                // keeps tracking them until a value is frozen into the args. If the aim is cleared
                // later, the lifted subtraction yields null and transform.forward is used.
                if (aimPosition.HasValue)
                {
                    getDir = () => (aimPosition - position) ?? transform.forward;
                }
                else if (enemy != null && !enemy.isDied)
                {
                    getDir = () => enemy.position - position;
                }
            }
            // Without a direction, an aim position or a living enemy there is nothing to aim at,
            // so no attack and no state change.
            if (getDir == null) return;
            var args = NewAttackArgs();
            args.getDirectionBase = getDir;
            // Default muzzle: the own position at height 0.5, pushed 0.5 units along the flattened
            // direction; at (2, 0, 3) aiming along (0, 5, 4) this gives (2, 0.5, 3.5).
            args.getMuzzlePositionBase = () => position.SetY(.5f) + getDir().SetY(0).normalized * .5f;
            args = this.InvokeProcessValueEvents(onProcessAttack, owner?.onProcessAttack, args);
            if (args == null) return;
            if (args.banAttack) return;
            // Compared against the processed mpCost; the hint and onMpNotEnough are throttled to
            // once per second, but the attack is refused every time.
            if (mp < args.mpCost)
            {
                if (Util.time - lastShowMpNotEnoughHintTime > 1)
                {
                    lastShowMpNotEnoughHintTime = Util.time;
                    WorldTextEffect.SpawnLimitRate(LocalizationUtil.Localize("咒术值不足"), ThemeColors.red, center);
                    this.InvokeEvents(onMpNotEnough, owner?.onMpNotEnough, args);
                }
                return;
            }
            currentAttackArgs = args;
            stateMachineOrCreate.ForceEnterState(stateId_attackPrepare, true);
        }
        #endregion

        #region Attack
        public partial class AttackArgs
        {
            // attack
            public double atk;
            /// <summary>
            /// Direction is layered: overrideDirection wins when set, else getDirectionBase, else
            /// the stored _directionBase. Assigning direction or directionBase stores a fixed
            /// vector and clears the delegate in front of it, freezing the value.
            /// </summary>
            public Func<Vector3> overrideDirection;
            Vector3 _directionBase;
            internal Func<Vector3> getDirectionBase;
            public double attackSpeed;
            public double attackRange;
            public int emitCount;
            /// <summary>
            /// Muzzle layers work the same way, but the override returns a nullable, so a null from
            /// it falls through to the base, and a null base makes EmitProjectile use the
            /// character's position.
            /// </summary>
            public Func<Vector3?> overrideMuzzlePosition;
            Vector3? _muzzlePositionBase;
            internal Func<Vector3> getMuzzlePositionBase;
            public double projectileAngle;
            public double prepareDuration;
            public double performSustainDuration;
            public double performSustainInterval;
            public double performSustainEmitCount;
            public LayerMask? layerMask;
            // projectile
            public double projectileRadius;
            public double projectileFlySpeed;
            public bool banAttack;
            public string projectileId;
            public double mpCost;
            public bool firstHit;
            /// <summary>
            /// Points every clone at the args that started the attack, so the whole attack, split
            /// projectiles included, shares one firstHit flag; it is null only on that first args.
            /// </summary>
            AttackArgs _root;
            internal AttackArgs root { get { return _root ?? this; } }

            public Vector3 direction
            {
                // overrideDirection returns a plain vector, so the base is used only when no
                // override is set.
                get { return overrideDirection?.Invoke() ?? directionBase; }
                set
                {
                    directionBase = value;
                    overrideDirection = null;
                }
            }
            public Vector3 directionBase
            {
                get { return getDirectionBase?.Invoke() ?? _directionBase; }
                set
                {
                    _directionBase = value;
                    getDirectionBase = null;
                }
            }
            /// <summary>
            /// Same rule as Character.attackDuration, in double precision.
            /// </summary>
            public double attackDuration
            {
                get { return attackSpeed > 0 ? 1 / attackSpeed : 5; }
            }
            /// <summary>
            /// Zero or negative emitCount still fires one projectile.
            /// </summary>
            public int validEmitCount
            {
                get { return Mathf.Max(emitCount, 1); }
            }
            public Vector3? muzzlePosition
            {
                get { return overrideMuzzlePosition?.Invoke() ?? muzzlePositionBase; }
                set
                {
                    muzzlePositionBase = value;
                    overrideMuzzlePosition = null;
                }
            }
            public Vector3? muzzlePositionBase
            {
                get { return getMuzzlePositionBase?.Invoke() ?? _muzzlePositionBase; }
                set
                {
                    _muzzlePositionBase = value;
                    getMuzzlePositionBase = null;
                }
            }
            /// <summary>
            /// A positive performSustainEmitCount replaces the configured interval with 0.4 / count
            /// capped at 0.2: count 4 gives 0.1 and count 1 gives 0.2.
            /// </summary>
            public double finalPerformSustainInterval
            {
                get { return performSustainEmitCount > 0 ? Math.Min(.4 / performSustainEmitCount, .2) : performSustainInterval; }
            }
            /// <summary>
            /// With a positive count the duration is (count + 1) intervals, so count 4 gives 5 ×
            /// 0.1 = 0.5 and count 1 gives 2 × 0.2 = 0.4; otherwise performSustainDuration is used
            /// as given.
            /// </summary>
            public double finalPerformSustainDuration
            {
                get { return performSustainEmitCount > 0 ? (performSustainEmitCount + 1) * finalPerformSustainInterval : performSustainDuration; }
            }

            // control
            public int subIteration { get; private set; }
            public int subIndex { get; private set; }
            /// <summary>
            /// Any clone from CloneAsSub is a sub; ProjectileHitArgs.isSubAttack uses the stricter
            /// subIteration &gt; 1, which excludes the first split generation.
            /// </summary>
            public bool isSub { get { return subIteration > 0; } }
            public int subCount { get; private set; }

            /// <summary>
            /// The clone gets one more iteration and this args' current subCount as its index, and
            /// only then does subCount rise here, so three splits from one parent get indices 0, 1
            /// and 2. The clone also copies subCount as it was before the increment.
            /// </summary>
            public AttackArgs CloneAsSub()
            {
                var result = Clone();
                result.subIteration ++;
                result.subIndex = subCount;
                subCount ++;
                return result;
            }

            /// <summary>
            /// Shallow copy: delegates and the layer mask are shared with the source, and _root
            /// points at the first args so firstHit stays shared.
            /// </summary>
            public AttackArgs Clone()
            {
                var result = (AttackArgs)MemberwiseClone();
                result._root = root;
                return result;
            }
        }

        /// <summary>
        /// Set by Attack when an attack is accepted and cleared on re-equip; AttackPerform and
        /// AttackPerformEmit do nothing while it is null.
        /// </summary>
        [ShowMembersInInspector(foldout = false)]
        public AttackArgs currentAttackArgs { get; private set; }
        /// <summary>
        /// Creates and stores fresh args when none exist, so reading it changes currentAttackArgs.
        /// </summary>
        [HideInInspector]
        public AttackArgs currentAttackArgsOrNew
        {
            get { return currentAttackArgs ?? (currentAttackArgs = NewAttackArgs()); }
        }
        /// <summary>
        /// Starts with a 10-degree projectile angle and every other field at its default, then runs
        /// this character's onProcessNewAttackArgs and the owner's, each receiving the previous
        /// result.
        /// </summary>
        public virtual AttackArgs NewAttackArgs()
        {
            var args = new AttackArgs
            {
                projectileAngle = 10,
            };
            args = this.InvokeProcessValueEvents(onProcessNewAttackArgs, owner?.onProcessNewAttackArgs, args);
            return args;
        }

        public InjectEvent onInjectAttackPrepare { get { return (InjectEvent)this.GetOrCreateEvent<InjectEvent>(nameof(onInjectAttackPrepare)); } }
        public InjectEvent onInjectAttackPerform { get { return (InjectEvent)this.GetOrCreateEvent<InjectEvent>(nameof(onInjectAttackPerform)); } }
        public AgsAction onAttackPerform { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onAttackPerform)); } }
        public AgsAction onBeforeAttackPerform { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onBeforeAttackPerform)); } }
        public AgsAction<Func<Vector3>, bool> onAttemptAttack { get { return (AgsAction<Func<Vector3>, bool>)this.GetOrCreateEvent<AgsAction<Func<Vector3>, bool>>(nameof(onAttemptAttack)); } }

        /// <summary>
        /// Emits the stored attack between onBeforeAttackPerform and onAttackPerform, each raised
        /// on this character and then its owner.
        /// </summary>
        public void AttackPerform()
        {
            var args = currentAttackArgs;
            if (args == null) return;

            InvokeEvents(onBeforeAttackPerform, owner?.onBeforeAttackPerform);

            AttackPerformEmit();

            InvokeEvents(onAttackPerform, owner?.onAttackPerform);
        }

        /// <summary>
        /// Fans validEmitCount projectiles around args.direction. projectileAngle, at least 1, is
        /// passed as anglePerEmit, so it is the gap between neighbouring shots: 3 shots at 10 give
        /// -10, 0 and 10 degrees. Each shot gets its own clone with a flattened, normalized
        /// direction and, when there is a muzzle, a position moved to the collider edge in that
        /// direction; assigning both freezes them, so later aim changes do not bend emitted
        /// projectiles.
        /// </summary>
        public void AttackPerformEmit()
        {
            var args = currentAttackArgs;
            if (args == null) return;

            var totalAngle = Math.Max(args.projectileAngle, 1);
            for (var i = 0; i < args.validEmitCount; i ++)
            {
                var direction = GetShotgunBulletDirection(args.direction, args.validEmitCount, (float)totalAngle, i).SetY(0).normalized;
                var newArgs = args.Clone();
                if (newArgs.muzzlePosition != null)
                {
                    newArgs.muzzlePosition = GetMuzzlePosition(args.muzzlePosition.Value, direction);
                }
                newArgs.direction = direction;
                EmitProjectile(newArgs);
            }
        }

        static string stateId_idle { get { return ConfigIds.chaState_idle; } }
        static string stateId_attackPrepare { get { return ConfigIds.chaState_attackPrepare; } }
        static string stateId_attackPrepareHolding { get { return ConfigIds.chaState_attackPrepareHolding; } }
        static string stateId_attackPerform { get { return ConfigIds.chaState_attackPerform; } }
        public State state_attackPerform { get { return stateMachine?.GetState(stateId_attackPerform); } }
        /// <summary>
        /// 0 when there is no state machine or perform state.
        /// </summary>
        public float lastAttackPerformTime { get { return state_attackPerform?.enterTime ?? 0; } }

        /// <summary>
        /// Pushes the muzzle out by colliderRadius along dir and clamps the point to the collider
        /// bounds, so a point beyond them lands on their surface.
        /// </summary>
        public Vector3 GetMuzzlePosition(Vector3 muzzlePosition, Vector3 dir)
        {
            return colliderBounds.ClosestPoint(muzzlePosition + dir * colliderRadius);
        }
        #endregion

        #region Attack | Event
        public AgsAction<AttackArgs> onMpNotEnough { get { return (AgsAction<AttackArgs>)this.GetOrCreateEvent<AgsAction<AttackArgs>>(nameof(onMpNotEnough)); } }
        public ProcessValueEvent<AttackArgs> onProcessNewAttackArgs { get { return (ProcessValueEvent<AttackArgs>)this.GetOrCreateEvent<ProcessValueEvent<AttackArgs>>(nameof(onProcessNewAttackArgs)); } }
        public ProcessValueEvent<AttackArgs> onProcessAttack { get { return (ProcessValueEvent<AttackArgs>)this.GetOrCreateEvent<ProcessValueEvent<AttackArgs>>(nameof(onProcessAttack)); } }
        public ProcessValueEvent<AttackArgs> onProcessEmitProjectile { get { return (ProcessValueEvent<AttackArgs>)this.GetOrCreateEvent<ProcessValueEvent<AttackArgs>>(nameof(onProcessEmitProjectile)); } }

        #endregion

        #region Projectile
        /// <summary>
        /// Replaces a projectile with count sub-projectiles over 180 degrees around its velocity,
        /// each in a slice 180 / count wide and aimed at its middle: count 3 gives -60, 0 and 60,
        /// count 2 gives -45 and 45. Each sub starts at the projectile's position with its
        /// remaining range and atk and keeps any parry source. The original dies even when count is
        /// 0 or less; a fractional count runs once per whole number below it, so 2.5 makes three
        /// subs spaced by 72 degrees.
        /// </summary>
        public void SplitProjectile(Projectile proj, double count)
        {
            var parryCha = proj.parrySourceCharacter.value;
            var args = proj.attackArgs;
            for (var i = 0; i < count; i ++)
            {
                var newArgs = args.CloneAsSub();
                var angle = 180f / count;
                var subAngle = angle * i - 90 + angle / 2;
                newArgs.direction = Quaternion.Euler(Vector3.up * (float)subAngle) * proj.velocity.normalized;
                newArgs.atk = args.atk;
                newArgs.muzzlePosition = proj.position;
                newArgs.attackRange = proj.remainingRange;
                var subProj = EmitProjectile(newArgs);
                if (parryCha != null)
                {
                    subProj.parrySourceCharacter.value = parryCha;
                }
            }
            proj.Die();
        }

        /// <summary>
        /// Rotates forward about the vertical axis by anglePerEmit × index minus half the total
        /// spread, so shots are symmetric: emitCount 4 at 10 degrees gives -15, -5, 5 and 15.
        /// </summary>
        public static Vector3 GetShotgunBulletDirection(Vector3 forward, int emitCount, float anglePerEmit, int index)
        {
            var subAngle = (anglePerEmit * index) - (anglePerEmit * (emitCount - 1) / 2f);
            return Quaternion.Euler(Vector3.up * subAngle) * forward;
        }

        /// <summary>
        /// Only this character's onProcessEmitProjectile runs here, not the owner's. Lifetime is
        /// range over speed, so range 8 at speed 16 lives 0.5 seconds, and zero speed gives 0. The
        /// projectile reports updates, hits and destruction back to this character, and without its
        /// own layer mask it hits the master's enemies.
        /// </summary>
        public Projectile EmitProjectile(AttackArgs attackArgs)
        {
            attackArgs = onProcessEmitProjectile?.Invoke(attackArgs);
            var flySpeed = (float)attackArgs.projectileFlySpeed;
            var attackRange = (float)attackArgs.attackRange;
            var projCfg = Util.GetConfig(attackArgs.projectileId);
            var proj = Projectile.Create(projCfg);
            // Falls back to the character's position when no muzzle is set.
            proj.position = attackArgs.muzzlePosition ?? position;
            proj.owner = this;
            proj.velocity = attackArgs.direction * flySpeed;
            proj.radius = (float)attackArgs.projectileRadius;
            proj.color = GetProjectileColorByTeam(projCfg);
            proj.layerMask = attackArgs.layerMask ?? masterOrSelfEnemyLayerMask;
            proj.attackArgs = attackArgs;
            proj.onUpdate = () => OnProjectileUpdate(proj);
            proj.startLifetime = flySpeed != 0 ? attackRange / Mathf.Abs(flySpeed) : 0;
            proj.checkHitToDie = hit => CheckProjectileHitToDie(hit, proj, attackArgs);
            proj.onDestroy = () => InvokeOnProjectileDestroy(proj);
            proj.Emit();
            return proj;
        }

        /// <summary>
        /// Returns whether the projectile dies on this hit. Colliders named projectileTriggerName
        /// call Enter on a ProjectileTrigger when present and are passed through; traps, dead
        /// characters and characters in their invincibility window are passed through too, with no
        /// hit. Everything else, including colliders without an Entity, goes to
        /// PerformProjectileHit and ends the projectile unless skipProjectileDie was set.
        /// </summary>
        public bool CheckProjectileHitToDie(RaycastHit hit, Projectile proj, AttackArgs attackArgs)
        {
            if (hit.collider.name == projectileTriggerName)
            {
                var trigger = hit.collider.GetComponent<ProjectileTrigger>();
                if (trigger != null) trigger.Enter(proj);
                return false;
            }

            var e = hit.collider.GetComponent<Entity>();
            if (e != null && e.IsType(ConfigIds.type_Trap)) return false;

            if (e is Character cha)
            {
                if (cha.isDied || cha.isInInvincibleTime) return false;
            }
            return !PerformProjectileHit(proj, hit, e, attackArgs).skipProjectileDie;
        }

        public void InvokeOnProjectileDestroy(Projectile proj)
        {
            InvokeEvents(onProjectileDestroy, owner?.onProjectileDestroy, proj);
        }
        #endregion

        #region Projectile | Event
        public AgsAction<Projectile> onProjectileUpdate { get { return (AgsAction<Projectile>)this.GetOrCreateEvent<AgsAction<Projectile>>(nameof(onProjectileUpdate)); } }
        void OnProjectileUpdate(Projectile proj)
        {
            InvokeEvents(onProjectileUpdate, owner?.onProjectileUpdate, proj);
        }
        public AgsAction<HitArgs> onKill { get { return (AgsAction<HitArgs>)this.GetOrCreateEvent<AgsAction<HitArgs>>(nameof(onKill)); } }
        #endregion

        #region Projectile hit
        /// <summary>
        /// Minimal record passed to onKill; targetCharacter is a cast view of target and is null
        /// for non-character entities.
        /// </summary>
        public class HitArgs
        {
            public Entity target;
            public Character targetCharacter { get { return target as Character; } set { target = value; } }
            public double damage;
            public Vector3 hitPoint;
        }

        /// <summary>
        /// Processors can set skipPerformHit to stop the hit after processing, or skipProjectileDie
        /// to keep the projectile flying.
        /// </summary>
        public class ProjectileHitArgs : HitArgs
        {
            public Projectile projectile;
            public RaycastHit hit;
            public AttackArgs attackArgs;
            public bool skipProjectileDie;
            public bool skipPerformHit;
            public bool isSubAttack { get { return attackArgs?.subIteration > 1; } }

            /// <summary>
            /// Shallow copy; projectile, hit and attackArgs are shared with the source.
            /// </summary>
            public ProjectileHitArgs Clone()
            {
                return (ProjectileHitArgs)MemberwiseClone();
            }
        }

        public ProcessValueEvent<ProjectileHitArgs> onProcessProjectileHit { get { return (ProcessValueEvent<ProjectileHitArgs>)this.GetOrCreateEvent<ProcessValueEvent<ProjectileHitArgs>>(nameof(onProcessProjectileHit)); } }
        public AgsAction<ProjectileHitArgs> onProjectileHit { get { return (AgsAction<ProjectileHitArgs>)this.GetOrCreateEvent<AgsAction<ProjectileHitArgs>>(nameof(onProjectileHit)); } }
        public AgsAction<ProjectileHitArgs> onProjectileFirstHitInAttack { get { return (AgsAction<ProjectileHitArgs>)this.GetOrCreateEvent<AgsAction<ProjectileHitArgs>>(nameof(onProjectileFirstHitInAttack)); } }
        public AgsAction<ProjectileHitArgs> onProjectileKill { get { return (AgsAction<ProjectileHitArgs>)this.GetOrCreateEvent<AgsAction<ProjectileHitArgs>>(nameof(onProjectileKill)); } }
        public AgsAction<Projectile> onProjectileDestroy { get { return (AgsAction<Projectile>)this.GetOrCreateEvent<AgsAction<Projectile>>(nameof(onProjectileDestroy)); } }

        /// <summary>
        /// Damage starts at the attack's atk, or 0 without args.
        /// </summary>
        ProjectileHitArgs PerformProjectileHit(Projectile proj, RaycastHit hit, Entity hitTarget, AttackArgs attackArgs)
        {
            var args = new ProjectileHitArgs
            {
                projectile = proj,
                hit = hit,
                target = hitTarget,
                damage = attackArgs?.atk ?? 0,
                attackArgs = attackArgs,
                hitPoint = hit.point,
            };
            args = PerformProjectileHit(args);
            return args;
        }

        /// <summary>
        /// Runs the hit processors of this character and then its owner. With skipPerformHit the
        /// hit stops there, and the caller still ends the projectile unless skipProjectileDie is
        /// also set. Otherwise it plays the hit sound and applies damage, and for a target still
        /// active raises the first-hit event once per attack and onProjectileHit every time.
        /// onProjectileKill fires when a target alive before the damage is dead or destroyed after
        /// it.
        /// </summary>
        ProjectileHitArgs PerformProjectileHit(ProjectileHitArgs args)
        {
            args = this.InvokeProcessValueEvents(onProcessProjectileHit, owner?.onProcessProjectileHit, args);
            if (args.skipPerformHit) return args;
            var targetCha = args.targetCharacter;
            // Captured before damage so the kill test below counts only targets this hit killed.
            var notDied = targetCha != null && !targetCha.isDied;
            Util.PlaySoundWithRandomPitch(args?.projectile?.hitSoundIds);
            ApplyDamage(targetCha, args.damage, args.attackArgs, args);
            if (args.target != null && args.target.isActiveInHierarchy)
            {
                // The flag lives on the root args, so only the first hit of any projectile from
                // one Attack call raises onProjectileFirstHitInAttack; hits without attackArgs
                // never raise it.
                if (args.attackArgs?.root.firstHit == false)
                {
                    args.attackArgs.firstHit = args.attackArgs.root.firstHit = true;
                    this.InvokeEvents(onProjectileFirstHitInAttack, owner?.onProjectileFirstHitInAttack, args);
                }
                this.InvokeEvents(onProjectileHit, owner?.onProjectileHit, args);

                // Decoration EnvObjects take the hit but let the projectile continue.
                if (targetCha is EnvObject env && env.isDecoration == true)
                {
                    args.skipProjectileDie = true;
                }
                // Assigns this character's target only when the whole GetTarget chain yields
                // nothing, so the first non-EnvObject character hit becomes the target of an
                // attacker without one; a hit on a non-character entity writes null.
                if (target == null && !(targetCha is EnvObject))
                {
                    target = targetCha;
                }
            }

            if (notDied)
            {
                // The null test also catches a target destroyed during the hit, since destroyed
                // Unity objects compare equal to null.
                if (targetCha == null || targetCha.isDied)
                {
                    this.InvokeEvents(onProjectileKill, owner?.onProjectileKill, args);
                }
            }
            return args;
        }
        #endregion

        #region Apply Damage
        /// <summary>
        /// Replaced only when TakeDamage reports success, so misses count, since TakeDamage returns
        /// true for them, while invincible or inject-blocked hits do not.
        /// </summary>
        [ShowMembersInInspector(foldout = false)]
        public DamageInfo lastApplyDamageInfo { get; private set; }

        public partial class DamageInfo
        {
            /// <summary>
            /// projectile and hitPoint are derived from projectileHitArgs and are null for damage
            /// not caused by a projectile.
            /// </summary>
            public ProjectileHitArgs projectileHitArgs;
            public Projectile projectile { get { return projectileHitArgs?.projectile; } }

            public AttackArgs attackArgs;
            public Vector3? hitPoint { get { return projectileHitArgs?.hitPoint; } }
            public double damage;
            /// <summary>
            /// Keeps the amount before it is capped at the target's current hp, for the floating
            /// text.
            /// </summary>
            public double displayDamage;
            public Character attacker;
            public Character target;
            public bool isCritical;
            /// <summary>
            /// Compared against a random value in DecreaseHp; a crit multiplies damage by 2 plus
            /// criticalAdditionalDamageMultiplier.
            /// </summary>
            public float criticalRate;
            public float criticalAdditionalDamageMultiplier;
            public bool isMiss;
            public bool ignoreInvincible;
            public bool ignoreDefense;
            public bool hideEffect;
            public float applyDamageTime;
            public object meta;
        }

        public ProcessValueEvent<DamageInfo> onProcessApplyDamage { get { return (ProcessValueEvent<DamageInfo>)this.GetOrCreateEvent<ProcessValueEvent<DamageInfo>>(nameof(onProcessApplyDamage)); } }
        public InjectEvent<DamageInfo> onInjectApplyDamage { get { return (InjectEvent<DamageInfo>)this.GetOrCreateEvent<InjectEvent<DamageInfo>>(nameof(onInjectApplyDamage)); } }
        public AgsAction<DamageInfo> onApplyDamage { get { return (AgsAction<DamageInfo>)this.GetOrCreateEvent<AgsAction<DamageInfo>>(nameof(onApplyDamage)); } }

        public virtual void ApplyDamage(Character target, double damage)
        {
            ApplyDamage(target, damage, null, null);
        }
        public virtual void ApplyDamage(Character target, double damage, ProjectileHitArgs hitArgs)
        {
            ApplyDamage(target, damage, null, hitArgs);
        }
        public virtual void ApplyDamage(Character target, double damage, AttackArgs attackArgs, ProjectileHitArgs hitArgs)
        {
            ApplyDamage(new DamageInfo
            {
                damage = damage,
                target = target,
                attackArgs = attackArgs,
                projectileHitArgs = hitArgs,
            });
        }

        /// <summary>
        /// onInjectApplyDamage can swallow the call; otherwise the attacker and time are stamped,
        /// the processors of this character and its owner run, and the target's TakeDamage decides
        /// the outcome. onApplyDamage fires whether or not the target accepted the damage, while
        /// onKill and the kill sound fire only when a target alive before the call is dead or
        /// destroyed after it.
        /// </summary>
        public virtual void ApplyDamage(DamageInfo args)
        {
            if (args == null) return;
            if (onInjectApplyDamage?.Invoke(args) == true) return;
            // Overwrites any attacker set by the caller, so damage through this method is always
            // credited to this character.
            args.attacker = this;
            args.applyDamageTime = Time.time;
            args = this.InvokeProcessValueEvents(onProcessApplyDamage, owner?.onProcessApplyDamage, args);
            var targetCha = args.target;
            // Captured before TakeDamage so onKill reports only deaths this call caused.
            var notDied = targetCha != null && !targetCha.isDied;
            var takeSuccess = targetCha?.TakeDamage(args) == true;
            this.InvokeEvents(onApplyDamage, owner?.onApplyDamage, args);
            if (notDied)
            {
                if (targetCha == null || targetCha?.isDied == true)
                {
                    Util.PlaySoundWithRandomPitch(SoundIds.kill);
                    // hitPoint prefers the projectile hit point, then the target's position, then
                    // this character's own.
                    this.InvokeEvents(onKill, owner?.onKill, new HitArgs { target = targetCha, damage = args.damage, hitPoint = args.hitPoint ?? targetCha?.position ?? position });
                }
            }
            if (takeSuccess) lastApplyDamageInfo = args;
        }
        #endregion

        #region Apply Explosion/Collision Damage
        /// <summary>
        /// Request that onProcessApplyExplosion processors can rewrite, or cancel by returning
        /// null.
        /// </summary>
        public class ApplyExplosionArgs
        {
            public string effectId;
            public Vector3 position;
            public float radius;
            public double damage;
        }
        public ProcessValueEvent<ApplyExplosionArgs> onProcessApplyExplosion { get { return (ProcessValueEvent<ApplyExplosionArgs>)this.GetOrCreateEvent<ProcessValueEvent<ApplyExplosionArgs>>(nameof(onProcessApplyExplosion)); } }
        /// <summary>
        /// Radius 0 with the default explosion effect.
        /// </summary>
        public virtual void ApplyExplosion(Vector3 pos, double damage)
        {
            ApplyExplosion(pos, 0, damage);
        }
        public virtual void ApplyExplosion(Vector3 pos, float radius, double damage)
        {
            ApplyExplosion(BuiltinEffectIds.explosion, pos, radius, damage);
        }
        public virtual void ApplyExplosion(string effectId, Vector3 pos, float radius, double damage)
        {
            ApplyExplosion(new ApplyExplosionArgs
            {
                effectId = effectId,
                position = pos,
                radius = radius,
                damage = damage,
            });
        }
        /// <summary>
        /// Damages this character's own enemy layers, not the master's as projectiles do, then
        /// spawns the effect at diameter radius × 2 in the team color and plays the sound.
        /// </summary>
        public virtual void ApplyExplosion(ApplyExplosionArgs args)
        {
            args = this.InvokeProcessValueEvents(onProcessApplyExplosion, owner?.onProcessApplyExplosion, args);
            if (args == null) return;

            var radius = args.radius;
            var dmg = args.damage;
            var pos = args.position;
            Util.ApplyExplosionDamage(this, pos, radius, dmg, enemyLayerMask);
            Util.SpawnExplosionEffect(args.effectId, pos, radius * 2, GetProjectileColorByTeam());
            Util.PlaySoundWithRandomPitch(SoundIds.explosion_small);
        }
        public ProcessValueEvent<double, Character> onProcessApplyExplosionDamage { get { return (ProcessValueEvent<double, Character>)this.GetOrCreateEvent<ProcessValueEvent<double, Character>>(nameof(onProcessApplyExplosionDamage)); } }
        /// <summary>
        /// Processors of this character and its owner can change the damage per target; a result of
        /// exactly 0 skips the hit.
        /// </summary>
        public virtual void ApplyExplosionDamage(double dmg, Character target)
        {
            if (target == null) return;
            dmg = this.InvokeProcessValueEvents(onProcessApplyExplosionDamage, owner?.onProcessApplyExplosionDamage, dmg, target);
            if (dmg == 0) return;
            ApplyDamage(target, dmg);
        }
        public ProcessValueEvent<double, Character> onProcessApplyCollisionDamage { get { return (ProcessValueEvent<double, Character>)this.GetOrCreateEvent<ProcessValueEvent<double, Character>>(nameof(onProcessApplyCollisionDamage)); } }
        public double collisionDamageRate
        {
            get { return GetVarValueNumber(ConfigIds.field_collisionDamageRate); }
        }
        /// <summary>
        /// Uses the weapon's processed atk when a weapon is equipped, else this character's, times
        /// collisionDamageRate: atk 20 at rate 0.5 gives 10 before processors, and a processed
        /// result of exactly 0 skips the hit. Reading processedAtk may create the stored args of
        /// the weapon or of this character.
        /// </summary>
        public virtual void ApplyCollisionDamage(Character target)
        {
            if (target == null) return;
            var atk = (weapon?.processedAtk ?? processedAtk) * collisionDamageRate;
            atk = this.InvokeProcessValueEvents(onProcessApplyCollisionDamage, owner?.onProcessApplyCollisionDamage, atk, target);
            if (atk == 0) return;
            ApplyDamage(target, atk);
        }
        #endregion

        #region Reflect projectile
        public AgsAction<Projectile> onReflectProjectile { get { return (AgsAction<Projectile>)this.GetOrCreateEvent<AgsAction<Projectile>>(nameof(onReflectProjectile)); } }
        /// <summary>
        /// The projectile's own args object is changed in place to start at the projectile's
        /// position, point the opposite way and carry this character's atk; the old projectile then
        /// dies and this character emits a new one that records the original owner as parry source.
        /// </summary>
        public void ReflectProjectile(Projectile proj)
        {
            var args = proj.attackArgs;
            args.muzzlePosition = proj.position;
            args.direction = args.direction * -1;
            args.atk = currentAttackArgsOrNew.atk;
            proj.Die();
            var subProj = EmitProjectile(proj.attackArgs);
            subProj.parrySourceCharacter.value = proj.owner;
            Util.PlaySoundWithRandomPitch(SoundIds.clank);
            this.InvokeEvents(onReflectProjectile, owner?.onReflectProjectile, subProj);
        }
        #endregion

        #region Invoke events
        /// <summary>
        /// Each pair raises this character's event first and the owner's second; a null event, such
        /// as the owner's when there is none, is skipped.
        /// </summary>
        protected void InvokeEvents(AgsAction action0, AgsAction action1)
        {
            action0?.Invoke();
            action1?.Invoke();
        }
        protected void InvokeEvents<T0>(AgsAction<T0> action0, AgsAction<T0> action1, T0 arg0)
        {
            action0?.Invoke(arg0);
            action1?.Invoke(arg0);
        }
        protected void InvokeEvents<T0, T1>(AgsAction<T0, T1> action0, AgsAction<T0, T1> action1, T0 arg0, T1 arg1)
        {
            action0?.Invoke(arg0, arg1);
            action1?.Invoke(arg0, arg1);
        }
        protected void InvokeEvents<T0, T1, T2>(AgsAction<T0, T1, T2> action0, AgsAction<T0, T1, T2> action1, T0 arg0, T1 arg1, T2 arg2)
        {
            action0?.Invoke(arg0, arg1, arg2);
            action1?.Invoke(arg0, arg1, arg2);
        }
        /// <summary>
        /// Chains processors: the owner's receives this character's result rather than the original
        /// value, and a missing event leaves the value unchanged.
        /// </summary>
        protected T InvokeProcessValueEvents<T>(ProcessValueEvent<T> event0, ProcessValueEvent<T> event1, T value)
        {
            var result = value;
            if (event0 != null) result = event0.Invoke(result);
            if (event1 != null) result = event1.Invoke(result);
            return result;
        }
        protected T InvokeProcessValueEvents<T, T0>(ProcessValueEvent<T, T0> event0, ProcessValueEvent<T, T0> event1, T value, T0 arg0)
        {
            var result = value;
            if (event0 != null) result = event0.Invoke(result, arg0);
            if (event1 != null) result = event1.Invoke(result, arg0);
            return result;
        }
        protected T InvokeProcessValueEvents<T, T0, T1>(ProcessValueEvent<T, T0, T1> event0, ProcessValueEvent<T, T0, T1> event1, T value, T0 arg0, T1 arg1)
        {
            var result = value;
            if (event0 != null) result = event0.Invoke(result, arg0, arg1);
            if (event1 != null) result = event1.Invoke(result, arg0, arg1);
            return result;
        }
        #endregion
    }
}
