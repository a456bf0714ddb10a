/*
 * Builds the core of a game character. Type tests go through pool membership or a config flag, and
 * named events are fetched or created on demand. Init wires life, armor, movement, equipment,
 * attack, sub-characters and buffs in a fixed order, then fires the stage events. Two state
 * machines are built lazily from the configured character state scripts, split by their isAI flag,
 * and OnUpdate ticks both of them before the buffs. The nav agent is added on demand only while
 * allowNavAgent is true, and trigger listeners are registered on helper components under string
 * ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Pool;

namespace GameCore
{
    public partial class Character : Entity
    {
        #region Type
        /// <summary>
        /// Monster, mob, player, trap and servant tests ask IsInPool with a config type id, while
        /// isSupplyBox below reads a boolean var that defaults to false when absent.
        /// </summary>
        [HideInInspector]
        public bool isMonster { get { return IsInPool(ConfigIds.type_Monster); } }
        [HideInInspector]
        public bool isMob { get { return IsInPool(ConfigIds.type_Mob); } }
        [HideInInspector]
        public bool isPlayerCharacter { get { return IsInPool(ConfigIds.type_PlayerCharacter); } }
        [HideInInspector]
        public bool isTrap { get { return IsInPool(ConfigIds.type_Trap); } }
        [HideInInspector]
        public bool isServant { get { return IsInPool(ConfigIds.type_Servant); } }
        [HideInInspector]
        public bool isSupplyBox { get { return GetVarValueBool(ConfigIds.field_isSupplyBox, false); } }
        #endregion

        #region Stage Event
        /// <summary>
        /// Each event accessor looks its event up through GetOrCreateEvent with the property's own
        /// name as the key, so the first access creates it and later accesses return the same
        /// event.
        /// </summary>
        public AgsAction onBattleStart { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onBattleStart)); } }
        public AgsAction onStartStage { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onStartStage)); } }
        public AgsAction onBattleEnd { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onBattleEnd)); } }
        public AgsAction<SettleInfo> onSettle { get { return (AgsAction<SettleInfo>)this.GetOrCreateEvent<AgsAction<SettleInfo>>(nameof(onSettle)); } }
        public AgsAction onOpenShop { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onOpenShop)); } }
        public AgsAction onCloseShop { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onCloseShop)); } }
        public ProcessValueEvent<float, ConfigAccessor> onProcessItemRandomWeight { get { return (ProcessValueEvent<float, ConfigAccessor>)this.GetOrCreateEvent<ProcessValueEvent<float, ConfigAccessor>>(nameof(onProcessItemRandomWeight)); } }
        #endregion

        #region Virtual
        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// base.Init runs first, then the Init steps in this order. InitArmor adds its listener to
        /// onBattleStart, so it has to run before onBattleStart is invoked below, or a character
        /// spawned mid-battle would start with no armor.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            TryCreateCollider();
            InitLife();
            InitArmor();
            InitMovement();
            InitEquipments();
            InitAttack();
            InitSubCharacters();
            InitBuffs();
            // onBattleStart fires here only if a battle is already running when the character
            // initialises, so late spawns still get battle-start setup; onStartStage fires in
            // every case.
            if (Util.isBattling)
            {
                onBattleStart?.Invoke();
            }
            onStartStage?.Invoke();
        }

        /// <summary>
        /// The selector picks one event from a character, for example c =&gt; c.onBattleEnd, and
        /// that event is invoked on this character. The call then recurses through peers,
        /// sub-characters and weapons, so the same event fires down the whole tree. Null selectors,
        /// null events, null lists and null entries are skipped.
        /// </summary>
        public void InvokeWithSubs(Func<Character, AgsAction> action)
        {
            action?.Invoke(this)?.Invoke();
            peerList?.ForEach(p => p?.InvokeWithSubs(action));
            subCharacterList?.ForEach(c => c?.InvokeWithSubs(action));
            weaponList?.ForEach(w => w?.InvokeWithSubs(action));
        }

        /// <summary>
        /// Either state machine may be null and is then skipped; buffs update after both machines
        /// each frame.
        /// </summary>
        protected override void OnUpdate()
        {
            base.OnUpdate();
            stateMachine?.Update();
            aiStateMachine?.Update();
            UpdateBuffs();
        }

        /// <summary>
        /// After cleanup the state machines are null, so the next read of stateMachineOrCreate or
        /// aiStateMachineOrCreate builds a fresh machine.
        /// </summary>
        protected override void Cleanup()
        {
            base.Cleanup();
            inventory = null;
            stateMachine = null;
            aiStateMachine = null;
        }
        #endregion

        #region State Machine
        [ShowMembersInInspector(foldout = false)]
        public StateMachine stateMachine { get; private set; }
        [HideInInspector]
        public StateMachine stateMachineOrCreate
        {
            get { return stateMachine ?? (stateMachine = CreateStateMachine()); }
        }

        /// <summary>
        /// ToString is called only to force the lazy getter to build the machine; the string is
        /// discarded.
        /// </summary>
        public void TryCreateStateMachine()
        {
            stateMachineOrCreate.ToString();
        }

        /// <summary>
        /// The machine only advances through OnUpdate, which is why creating it also turns
        /// enableUpdate on.
        /// </summary>
        protected virtual StateMachine CreateStateMachine()
        {
            var r = new StateMachine();
            enableUpdate = true;
            InitStates(r);
            return r;
        }
        /// <summary>
        /// Every non-AI state script in config gets a state, and its init callback configures that
        /// state. Idle becomes the default state, but birth is entered first.
        /// </summary>
        protected virtual void InitStates(StateMachine sm)
        {
            foreach (var kv in Util.configManager.characterStateScripts)
            {
                if (kv.Value.isAI) continue;
                var state = sm.GetOrCreateState(kv.Key);
                kv.Value.init?.Invoke(this, state);
            }
            sm.SetDefaultState(ConfigIds.chaState_idle);
            sm.EnterState(ConfigIds.chaState_birth);
        }
        #endregion

        #region Event
        [HideInInspector]
        public AgsAction<Entity> onStageSpawnEntity { get { return (AgsAction<Entity>)this.GetOrCreateEvent<AgsAction<Entity>>(nameof(onStageSpawnEntity)); } }
        [HideInInspector]
        public ProcessValueEvent<int> onProcessBattleMobMaxExistingCount { get { return (ProcessValueEvent<int>)this.GetOrCreateEvent<ProcessValueEvent<int>>(nameof(onProcessBattleMobMaxExistingCount)); } }
        [HideInInspector]
        public ProcessValueEvent<double, Character> onProcessBattleMonsterDropMoneyCount { get { return (ProcessValueEvent<double, Character>)this.GetOrCreateEvent<ProcessValueEvent<double, Character>>(nameof(onProcessBattleMonsterDropMoneyCount)); } }
        [HideInInspector]
        public ProcessValueEvent<List<InventorySlot>> onRestockProcessShopSlots { get { return (ProcessValueEvent<List<InventorySlot>>)this.GetOrCreateEvent<ProcessValueEvent<List<InventorySlot>>>(nameof(onRestockProcessShopSlots)); } }
        [HideInInspector]
        public AgsAction<UIShop, bool> onRestockShop { get { return (AgsAction<UIShop, bool>)this.GetOrCreateEvent<AgsAction<UIShop, bool>>(nameof(onRestockShop)); } }
        [HideInInspector]
        public AgsAction<UIShop, Item, double> onBuyShopItem { get { return (AgsAction<UIShop, Item, double>)this.GetOrCreateEvent<AgsAction<UIShop, Item, double>>(nameof(onBuyShopItem)); } }
        [HideInInspector]
        public AgsAction onBuyRestockShopItem { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onBuyRestockShopItem)); } }
        [HideInInspector]
        public AgsAction onWillBuyRestockShopItem { get { return (AgsAction)this.GetOrCreateEvent<AgsAction>(nameof(onWillBuyRestockShopItem)); } }
        #endregion

        #region Game
        public int stageNumber
        {
            get { return Util.game.currentStageNumber; }
        }
        #endregion

        #region Best Value
        /// <summary>
        /// The record is kept as an inventory item count, and higher values are better.
        /// </summary>
        public void RefreshBest(string itemId, double count)
        {
            RefreshBest(itemId, count, out _);
        }
        public void RefreshBest(string itemId, double count, out bool beatBest)
        {
            RefreshBest(itemId, count, false, out beatBest);
        }
        /// <summary>
        /// A stored 0 counts as "no record yet" when lowerIsBetter is set, so it is read as
        /// infinity and any count wins. For example, stored 0 and count 12.5 gives beatBest true,
        /// and 12.5 is saved. When higher is better, stored 10 and count 10 is not beaten, because
        /// equal values never overwrite. With no inventory the previous best reads as 0 and nothing
        /// is written.
        /// </summary>
        public void RefreshBest(string itemId, double count, bool lowerIsBetter, out bool beatBest)
        {
            var preBest = inventory?.GetItemCount(itemId) ?? 0;
            if (lowerIsBetter && preBest == 0) preBest = Mathf.Infinity;
            beatBest = lowerIsBetter ? count < preBest : count > preBest;
            if (beatBest)
            {
                inventory?.ForceSetItemCount(itemId, count);
            }
        }
        /// <summary>
        /// Both records get the same count, with higher being better, but beatBest reports only on
        /// the stats item; the inning item is updated silently.
        /// </summary>
        public void RefreshBests(string statsItemId, string inningItemId, double count, out bool beatBest)
        {
            RefreshBest(statsItemId, count, out beatBest);
            RefreshBest(inningItemId, count, out _);
        }
        #endregion

        #region Effect
        /// <summary>
        /// The text is white, half a unit above the character, and goes through the rate-limited
        /// spawner.
        /// </summary>
        public void ShowWorldTextEffect(string text)
        { 
            WorldTextEffect.SpawnLimitRate(text, Color.white, position + Vector3.up * .5f);
        }

        /// <summary>
        /// Each grouped item becomes one line: icon rich text, "x", then the count formatted with 2
        /// as the digits argument. The lines are joined with newlines, so the "+" prefixes only the
        /// first line. An unknown config leaves just "x" and the count on that line.
        /// </summary>
        public void ShowWorldTextEffectForAddItems(GroupedStringList items)
        {
            ShowWorldTextEffect("+" + items.Select(x => Util.GetConfig(x.key, true)?.iconRichText + "x" + Util.FormatCount(x.count, 2)).JoinStrings("\n"));
        }
        #endregion

        #region Trigger
        /// <summary>
        /// Passing false registers a null callback under "ItemTrigger". Passing true makes any
        /// DroppedItem that enters get picked up; other entities are ignored.
        /// </summary>
        public void SetEnableItemTrigger(bool v)
        {
            SetTriggerEnterListener("ItemTrigger", !v ? null : otherE =>
            {
                if (otherE is DroppedItem d)
                {
                    TryPickupItem(d, out _);
                }
            });
        }
        /// <summary>
        /// One listener serves both enter and stay under the same id. If the other character's
        /// master-or-self enemy mask contains this object's layer, each side applies collision
        /// damage to the other, the other character first. Stay contacts are throttled by the
        /// interval in SetTriggerStayListener.
        /// </summary>
        public void SetEnableCollisionDamageTrigger(bool v)
        {
            string id = "CollisionTrigger";
            Action<Entity> listener = otherE =>
            {
                if (otherE is Character otherCha &&
                otherCha.masterOrSelfEnemyLayerMask.ContainsFlag(layer)
                )
                {
                    otherCha.ApplyCollisionDamage(this);
                    ApplyCollisionDamage(otherCha);
                }
            };
            SetTriggerEnterListener(id, !v ? null : listener);
            SetTriggerStayListener(id, !v ? null : listener);
        }
        /// <summary>
        /// An OnTriggerEnterListener component is added if missing. Colliders whose object carries
        /// no Entity are ignored. A null onTrigger still registers a wrapper, which then does
        /// nothing.
        /// </summary>
        protected virtual void SetTriggerEnterListener(string id, Action<Entity> onTrigger)
        {
            this.GetOrAddComponent<OnTriggerEnterListener>()
            .SetListener(id, co =>
            {
                if (co.gameObject.TryGetComponent<Entity>(out var e))
                {
                    onTrigger?.Invoke(e);
                }
            });
        }
        /// <summary>
        /// lastApplyTime is captured per registration and starts at registration time, so the first
        /// stay hit fires only after stayTriggerInterval seconds (1 by default). It resets only
        /// when an Entity was found, so contacts without one do not use up the interval. The timer
        /// is shared by every collider under this id.
        /// </summary>
        protected virtual void SetTriggerStayListener(string id, Action<Entity> onTrigger, float stayTriggerInterval = 1)
        {
            var lastApplyTime = Time.time;
            this.GetOrAddComponent<OnTriggerStayListener>()
            .SetListener(id, co =>
            {
                if (Time.time - lastApplyTime < stayTriggerInterval) return;
                if (co.gameObject.TryGetComponent<Entity>(out var e))
                {
                    onTrigger?.Invoke(e);
                    lastApplyTime = Time.time;
                }
            });
        }
        #endregion

        #region AI
        public NavMeshAgent navAgent { get; private set; }

        /// <summary>
        /// Setting true creates and enables the agent. Setting false destroys the component but
        /// does not clear navAgent, unlike DestroyNavAgent.
        /// </summary>
        bool _allowNavAgent = true;
        public virtual bool allowNavAgent
        {
            get { return _allowNavAgent; }
            set
            {
                _allowNavAgent = value;
                if (value) TryCreateNavAgent();
                else
                {
                    if (navAgent != null) Destroy(navAgent);
                }
            }
        }

        [HideInInspector]
        public NavMeshAgent navAgentOrCreate
        {
            // Unity's != is used rather than ??, so a destroyed agent counts as missing and a new
            // one is added. The getter returns null while allowNavAgent is false.
            get { return navAgent != null ? navAgent : (navAgent = AddNavAgent()); }
        }
        /// <summary>
        /// Very high acceleration lets the agent reach its speed almost at once. Zero angular speed
        /// keeps it from turning the transform, and facing is handled instead by flipping the model
        /// in UpdateMoveTo.
        /// </summary>
        NavMeshAgent AddNavAgent()
        {
            if (!allowNavAgent) return null;
            var r = this.AddComponent<NavMeshAgent>();
            r.autoBraking = true;
            r.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
            r.acceleration = 9999f;
            r.radius = 0.4f;
            r.height = 2f;
            r.angularSpeed = 0;
            return r;
        }
        public void TryCreateNavAgent()
        {
            // The ?. skips enabling when creation is not allowed and the getter returned null.
            navAgentOrCreate?.With(x => x.enabled = true);
        }

        /// <summary>
        /// The agent radius is kept 0.4 smaller than the collider, floored at 0.01. For example, a
        /// 1.0 collider gives a 0.6 agent, and a 0.3 collider gives 0.01. This applies only when an
        /// agent already exists.
        /// </summary>
        public override float colliderRadius
        {
            get { return base.colliderRadius; }
            set
            {
                base.colliderRadius = value;
                if (navAgent != null) navAgent.radius = Mathf.Max(value - 0.4f, 0.01f);
            }
        }

        public void DisableObstacleAvoidance()
        {
            if (navAgent) navAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        }

        /// <summary>
        /// The AI machine is always requested. When the argument allows it, the agent is also
        /// created, its speed is seeded from moveSpeed, and a listener keeps the two in sync from
        /// then on.
        /// </summary>
        public void InitAI(bool allowNavAgent = true)
        {
            TryCreateAIStateMachine();
            if (allowNavAgent)
            {
                TryCreateNavAgent();
                if (navAgent) navAgent.speed = (float)moveSpeed;
                moveSpeed.onChanged.AddListener((v, prev) =>
                {
                    if (navAgent != null) navAgent.speed = (float)v;
                });
            }
        }

        bool _allowAiStateMachine = true;
        /// <summary>
        /// Setting false drops the AI machine, and CreateAIStateMachine then returns null, so
        /// aiStateMachineOrCreate stays null until the flag is set back to true.
        /// </summary>
        public virtual bool allowAiStateMachine
        {
            get { return _allowAiStateMachine; }
            set
            {
                _allowAiStateMachine = value;
                if (value) TryCreateAIStateMachine();
                else aiStateMachine = null;
            }
        }
        [ShowMembersInInspector(foldout = false)]
        public StateMachine aiStateMachine;
        [HideInInspector]
        public StateMachine aiStateMachineOrCreate
        {
            get { return aiStateMachine ?? (aiStateMachine = CreateAIStateMachine()); }
        }
        /// <summary>
        /// ?. is needed here because the creator returns null while the AI machine is disallowed.
        /// </summary>
        public void TryCreateAIStateMachine()
        {
            aiStateMachineOrCreate?.ToString();
        }
        protected virtual StateMachine CreateAIStateMachine()
        {
            if (!allowAiStateMachine) return null;
            var r = new StateMachine();
            enableUpdate = true;
            InitAIStates(r);
            return r;
        }
        /// <summary>
        /// The transition check interval is set to 1 before any states are added. Only isAI scripts
        /// are registered, and aiFollow is both the default state and the first state entered.
        /// </summary>
        void InitAIStates(StateMachine sm)
        {
            sm.checkTransitionInterval = 1;
            foreach (var kv in Util.configManager.characterStateScripts)
            {
                if (!kv.Value.isAI) continue;
                var state = sm.GetOrCreateState(kv.Key);
                kv.Value.init?.Invoke(this, state);
            }
            sm.SetDefaultState(ConfigIds.chaState_aiFollow);
            sm.EnterState(ConfigIds.chaState_aiFollow);
        }
        #endregion
    }
}
