/*
 * Holds the player-controlled character: per-stage battle statistics, end-of-stage settlement and
 * leaderboard upload, movement with footstep effects, level and experience, and saving and
 * restoring its state. Init sets up the shop and battle listeners, which fill the statsInStage
 * struct as damage, kills and money arrive. Game.onStartStage resets that struct. Settle reads the
 * struct, raises the stored bests and builds a SettleInfo, which SettleForLeaderboard can then add
 * ranking data to. Level, experience and talents live in the persistent character record looked up
 * by id. Per-run state lives in PlayerCharacterData, which ApplyData restores and GetData writes
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Rendering;

namespace GameCore
{
    public partial class PlayerCharacter : Character
    {
        public Player player { get; internal set; }
        /// <summary>
        /// Read from a config field on each access; nothing is cached here.
        /// </summary>
        public double retryCountOnDie => GetVarValueNumber(ConfigIds.field_retryCountOnDie);
        public string gameModeId => GetVarValueString(ConfigIds.field_gameModeId);
        
        /// <summary>
        /// Per-instance events are created lazily under their own member name, so each player gets
        /// its own listener list.
        /// </summary>
        public AgsAction<DroppedItem> onAnyDroppedItemDisappear => this.GetOrCreateEvent<AgsAction<DroppedItem>>(nameof(onAnyDroppedItemDisappear));
        public AgsAction onWinGame => this.GetOrCreateEvent<AgsAction>(nameof(onWinGame));
        public AgsAction<UIOverlay> onCloseAnyUIOverlay => this.GetOrCreateEvent<AgsAction<UIOverlay>>(nameof(onCloseAnyUIOverlay));

        /// <summary>
        /// Static events are shared by every PlayerCharacter, and the sender is passed as the first
        /// argument.
        /// </summary>
        public static readonly AgsAction<PlayerCharacter, SettleInfo> onAnySettle = new AgsAction<PlayerCharacter, SettleInfo>();
        public static readonly AgsAction<PlayerCharacter> onAnyDie = new AgsAction<PlayerCharacter>();

        protected override void Awake()
        {
            base.Awake();
            // Only items that were destroyed while still unpicked count as disappeared; a null
            // item fails the comparison and is ignored.
            AgsUtil.ListenEvent<DroppedItem>(this, DroppedItem.onAnyDestroy, (item) =>
            {
                if (item?.picked == false)
                {
                    onAnyDroppedItemDisappear?.Invoke(item);
                }
            });
        }

        /// <summary>
        /// Decides whether a hit or kill on another character counts toward this player's stats. It
        /// counts only for monsters that are not decoration EnvObjects and whose last attacker
        /// leads back to this player through the owner and master chain.
        /// </summary>
        private bool CanRecordDamage(Character cha)
        {
            if (cha is not Monster) { return false; }
            if (cha as EnvObject is {isDecoration: true}) { return false; }
            if (cha?.lastAttacker?.ownerOrSelf?.masterOrSelf != this) { return false; }
            return true;
        }

        private void InitBattleInfo()
        {
            // Damage listener. The attacker must lead back to this player, and the target must
            // pass CanRecordDamage. Zero or negative displayed damage is dropped so it cannot
            // lower totals.
            AgsUtil.ListenEvents<Character, Character.DamageInfo>(this, (cha, dmgInfo) =>
            {
                if (cha == null) { return; }
                if (dmgInfo?.attacker?.ownerOrSelf?.masterOrSelf != this) { return; }
                if (!CanRecordDamage(cha)) { return; }
                var dmg = dmgInfo.displayDamage;
                if (dmg <= 0) { return; }
                statsInStage.bestDamage = Math.Max(statsInStage.bestDamage, dmg);
                statsInStage.totalDamage += dmg;
            }, new[] {Character.onAnyTakeDamage});
            
            // Kill listener, keyed on the victim's last attacker rather than on a damage record.
            AgsUtil.ListenEvents<Character>(this, (cha) =>
            {
                if (cha == null) { return; }
                if (cha.lastAttacker?.ownerOrSelf?.masterOrSelf != this) { return; }
                if (!CanRecordDamage(cha)) { return; }
                statsInStage.killCount++;
            }, new[] {Character.onAnyDie});

            // Each stage starts with fresh stats. DPS timing begins after the mob spawn delay, so
            // the wait before enemies appear does not dilute DPS.
            AgsUtil.ListenEvents(this, () =>
            {
                statsInStage = new StatsInStage();
                statsInStage.dpsStartTime = Util.battleTime + Util.game.GetSpawnMobDelay();
            }, new[] {Game.onStartStage});
            
            AgsUtil.ListenEvents(this, () =>
            {
                // Forwards this instance's death to the static onAnyDie so global listeners need
                // not subscribe per player.
                onAnyDie?.Invoke(this);
            },new[]{onDie});

            AgsUtil.ListenEvent<Character.DamageInfo>(this, onTakeDamage, (args) =>
            {
                data.lastTakeDamageStageNumber = Util.currentStageNumber;
            });

            AgsUtil.ListenEvent<UIOverlay>(this, UIOverlay.onCloseAnyOverlay, (ui) =>
            {
                onCloseAnyUIOverlay?.Invoke(ui);
            });
            
            // Whenever money is added, bestMoney keeps the peak money count held during the stage,
            // not the amount gained.
            AgsUtil.ListenEvents<ConfigAccessor, double>(this, (item, count) =>
            {
                if (item?.id == ConfigIds.item_moneyItem)
                {
                    statsInStage.bestMoney = Math.Max(statsInStage.bestMoney, GetItemCount(item.id));
                }
            },new[]{onAddItem});
            
            // Recomputed once per second as total damage over elapsed time since dpsStartTime. For
            // example, 500 damage over 10 seconds gives 50. Under one second, and before the spawn
            // delay has passed (negative time), it reports 0.
            AgsUtil.SetIntervalUpdater(this, "UpdateDps", 1.0f, () =>
            {
                var time = statsInStage.dpsStartTime != null ? (Util.battleTime - statsInStage.dpsStartTime.Value) : 0;
                statsInStage.dps = time >= 1 ? (statsInStage.totalDamage / time) : 0d;
            });
        }

        #region 统计

        public double totalDamageInStage => statsInStage.totalDamage;
        public double dpsInStage => statsInStage.dps;
        public double killCountInStage => statsInStage.killCount;
        /// <summary>
        /// All-time bests are stored as item counts, so they persist wherever the inventory's item
        /// counts do.
        /// </summary>
        public double bestDps
        {
            get => GetItemCount(ConfigIds.item_bestDps);
            set => SetItemCount(ConfigIds.item_bestDps, value);
        }
        public double bestTotalDamage
        {
            get => GetItemCount(ConfigIds.item_bestTotalDamage);
            set => SetItemCount(ConfigIds.item_bestTotalDamage, value);
        }
        public double bestDamage
        {
            get => GetItemCount(ConfigIds.item_bestDamage);
            set => SetItemCount(ConfigIds.item_bestDamage, value);
        }
        public double statsBestTotalDamage
        {
            get => GetItemCount(ConfigIds.item_statsBestTotalDamage);
            set => SetItemCount(ConfigIds.item_statsBestTotalDamage, value);
        }
        public double statsBestDps
        {
            get => GetItemCount(ConfigIds.item_statsBestDps);
            set => SetItemCount(ConfigIds.item_statsBestDps, value);
        }
        public double statsBestPassedStageNumber
        {
            get => GetItemCount(ConfigIds.item_statsBestPassedStageNumber);
            set => SetItemCount(ConfigIds.item_statsBestPassedStageNumber, value);
        }
        
        public double deathCount
        {
            get => GetItemCount(ConfigIds.item_statsDeathCount);
            set => SetItemCount(ConfigIds.item_statsDeathCount, value);
        }

        public double gameEndCount
        {
            get => GetItemCount(ConfigIds.item_statsGameEndCount);
            set => SetItemCount(ConfigIds.item_statsGameEndCount, value);
        }

        public double lastDeathStageNumber
        {
            get => GetItemCount(ConfigIds.item_statsLastDeathStageNumber);
            set => SetItemCount(ConfigIds.item_statsLastDeathStageNumber, value);
        }
        
        public double lastDeathDifficultyOrder
        {
            get => GetItemCount(ConfigIds.item_statsLastDeathDifficultyOrder);
            set => SetItemCount(ConfigIds.item_statsLastDeathDifficultyOrder, value);
        }
        
        /// <summary>
        /// Per-stage values, replaced on every stage start; the best-of values above persist across
        /// stages.
        /// </summary>
        [ShowMembersInInspector()]
        public StatsInStage statsInStage;
        
        public struct StatsInStage
        {
            public double dps;
            public double bestDamage;
            public double bestMoney;
            public double totalDamage;
            public float? dpsStartTime;
            public int killCount;
        }
        
        #endregion

        /// <summary>
        /// Compares the stage stats with the stored bests, then builds the reward summary and
        /// notifies listeners. normalizedRating is clamped to 0..1 and scaled to a 0..3 rating.
        /// </summary>
        public SettleInfo Settle(List<(Item item, double rate)> itemRewards, double expReward, double fullRatingMoneyReward, double normalizedRating)
        {
            // StatsInStage is a struct, so this takes a snapshot of the current values.
            var stats = statsInStage;
            
            RefreshBests(ConfigIds.item_statsBestDps, ConfigIds.item_bestDps, stats.dps, out var showedPrettyTransform);
            RefreshBests(ConfigIds.item_statsBestDamage, ConfigIds.item_bestDamage, stats.bestDamage, out showedPrettyTransform);
            RefreshBests(ConfigIds.item_statsBestTotalDamage, ConfigIds.item_bestTotalDamage, stats.totalDamage, out var totalDamageBestChanged);
            RefreshBests(ConfigIds.item_statsBestKillCount, ConfigIds.item_bestKillCount, stats.killCount, out var killCountBestChanged);
            RefreshBests(ConfigIds.item_statsBestMoney, ConfigIds.item_bestMoney, stats.bestMoney, out showedPrettyTransform);
            RefreshBest(ConfigIds.item_statsBestPassedStageNumber, Util.game.currentStageNumber, out showedPrettyTransform);
            
            var settleInfo = new SettleInfo();
            // Example: 0.5 gives rating 1.5, and with a full-rating money reward of 25 the money
            // reward is ceil(12.5) = 13.
            normalizedRating = Math.Clamp(normalizedRating, 0.0, 1.0);
            settleInfo.rating = (float)(normalizedRating * 3);
            
            itemRewards.Foreach(x =>
            {
                settleInfo.AddItemReward(x.item, x.rate, 0);
            });
            
            settleInfo.expReward = expReward;
            var moneyReward = Math.Ceiling(fullRatingMoneyReward * normalizedRating);
            settleInfo.AddItemRewardByRating(Item.Create(ConfigIds.item_moneyItem), moneyReward);

            // After clamping, only a normalizedRating of exactly 1 reaches rating 3 and earns one
            // item box, rolled from the stage random stream named "playerSettle".
            if (settleInfo.rating >= 3)
            {
                var itemBoxRewards = Util.CreateItemsForItemBox(1, Util.GetOrCreateRandomForStage("playerSettle"));
                itemBoxRewards?.Foreach(x =>
                {
                    settleInfo.AddItemRewardByRating(x, 1);
                });
            }
            
            // Listeners run in order: own onSettle, then weapons, sub characters, and the static
            // onAnySettle. An exception stops the remaining calls but is logged, and settleInfo is
            // still returned.
            try
            {
                onSettle?.Invoke(settleInfo);
                weaponList?.Foreach(x => x?.onSettle?.Invoke(settleInfo));
                subCharacterList?.Foreach(x => x?.onSettle?.Invoke(settleInfo));
                onAnySettle?.Invoke(this, settleInfo);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            return settleInfo;
        }

        public int leaderboardRanking
        {
            get => data.leaderboardRanking;
            set => data.leaderboardRanking = value;
        }
        /// <summary>
        /// Starting at -float.MaxValue makes the first call always pass the throttle check.
        /// </summary>
        float lastSubmitLeaderboardScoresTime { get; set; } = -float.MaxValue;
        
        /// <summary>
        /// Does nothing without a leaderboard id on the player's difficulty config.
        /// </summary>
        public async Task SettleForLeaderboard(SettleInfo settleInfo)
        {
            var playerCharaConfig = config;
            var playerDifficultyConfig = player.difficultyConfig;
            var leaderboardConfig = Util.GetConfig(playerDifficultyConfig?.leaderboardId);
            if (leaderboardConfig == null) { return; }

            var rankChanged = false;

            // Uploads at most once per 80 seconds of unscaled time. When throttled, the last known
            // ranking is reused and rankChanged stays false.
            if (Time.unscaledTime - lastSubmitLeaderboardScoresTime > 80)
            {
                var uploadResult = await Util.app.UploadLeaderboardScore(playerCharaConfig, playerDifficultyConfig);
                if (uploadResult.rankChanged)
                {
                    leaderboardRanking = uploadResult.rank;
                }

                rankChanged = uploadResult.rankChanged;
                lastSubmitLeaderboardScoresTime = Time.unscaledTime;
            }

            // A ranking of 0 or int.MaxValue means unranked and is reported as null.
            settleInfo.leaderboardRanking = (leaderboardRanking == 0 || leaderboardRanking == int.MaxValue) ? null : leaderboardRanking;
            settleInfo.leaderboardRankingChanged = rankChanged;
        }
        
        /// <summary>
        /// Enables collision-damage and item triggers and the state machine. Keeps the body after
        /// death (destroyOnDie false) and moves it to the player layer before the event listeners
        /// are set up.
        /// </summary>
        protected override void Init()
        {
            base.Init();
            SetEnableCollisionDamageTrigger(true);
            SetEnableItemTrigger(true);
            TryCreateStateMachine();
            enableUpdate = true;
            shadowCookieRadius = 1;
            dieEffectId = "playerDieDecoration";
            destroyOnDie = false;
            layer = GameLayer.Player.index;
            
            // Buy and sell counts go into the inventory's dictionaries through the inherit-chain,
            // tag and resonance counting helper. A missing inventory passes null.
            AgsUtil.ListenEvent<PlayerCharacter, Item, float>(this, UIShop.onAnyPlayerBuyItem, (player, item, count) =>
            {
                Util.AddCountWithInheritChainAndTagsAndResonance(inventory?.itemBuyCountDict, item, count);
            });

            AgsUtil.ListenEvent<PlayerCharacter, Item, float>(this, UIShop.onAnyPlayerSellItem, (player, item, count) =>
            {
                Util.AddCountWithInheritChainAndTagsAndResonance(inventory?.itemSellCountDict, item, count);
            });
            
            InitBattleInfo();
        }
        
        public override void DestroySelf()
        {
            // Sub characters and peers are destroyed after the base teardown.
            base.DestroySelf();
            DestroySubCharacters();
            DestroyPeers();
        }

        public Var<double> shopExtraItemCount => GetOrCreateVarNumber(ConfigIds.field_shopExtraItemCount);
        /// <summary>
        /// Layout: two slots at (0,0) and (1,0) followed by an expansion, then a 3×3 backpack grid
        /// at the backpack depth. After that, each configured initial expand count adds one
        /// backpack and one equipment expansion. Connection refresh is enabled only after all slots
        /// exist.
        /// </summary>
        protected override Inventory CreateInventory()
        {
            var inventory = base.CreateInventory();
            inventory.AddSlotIfEmpty(new Vector3Int(0, 0));
            inventory.AddSlotIfEmpty(new Vector3Int(1, 0));
            inventory.ExpandSlots();
            
            for (var i = 0; i < 3; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    inventory.AddSlotIfEmpty(new Vector3Int(j, i, Inventory.backpackInventoryDepth));
                }
            }

            for (var i = 0; i < (config?.initialInventorySlotExpandCount ?? 0); i++)
            {
                inventory.ExpandBackpackSlots();
                inventory.ExpandEquipmentSlots();
            }
            
            inventory.allowRefreshConnections = true;
            
            return inventory;
        }

        #region 位置

        ParticleSystem footstep => _footstep ??= this.FindChild<ParticleSystem>("footstep");
        ParticleSystem _footstep;
        
        public override Vector3 position
        {
            // Position reads and writes go through the rigidbody, so physics and transform stay
            // consistent.
            get => rbOrCreate.position;
            set => rbOrCreate.position = value;
        }

        public override void UpdateMove()
        {
            base.UpdateMove();
            var direction = moveDirection;
            // Normalizing keeps diagonal movement from being faster, while the raw direction is
            // kept for facing and footsteps.
            moveDirection = moveDirection.normalized;
            rbOrCreate.velocity = (float)moveSpeed * moveDirection;
            // Pins the character's height to 0 so movement stays on the ground plane.
            MovePosition(position.SetY(0));
            
            if (moveDirection != Vector3.zero)
            {
                model.PlayAnim("move", moveDirection);
            }

            // Facing flips only on horizontal input, so purely vertical movement keeps the last
            // facing.
            if (direction.x != 0)
            {
                model.flipX = direction.x < 0;
            }
            
            UpdateFootstep(direction);
        }

        float lastPlayFootstepSoundTime = 0;
        /// <summary>
        /// By default there is a footstep sound every 0.2 s and 2 particles per unit of distance.
        /// The "playerChr_2" model uses 0.4 s and emits no particles. Particle rotation follows the
        /// move direction.
        /// </summary>
        private void UpdateFootstep(Vector3 dir)
        {
            var interval = 0.2f;
            var rateValue = 2f;
            if (modelId == "playerChr_2")
            {
                interval = 0.4f;
                rateValue = 0;
            }
            
            var main = footstep.main;
            main.startRotation = Util.DirectionToAngle2D(dir);
            var emission = footstep.emission;
            emission.rateOverDistance = rateValue;
            if (Time.time - lastPlayFootstepSoundTime > interval)
            {
                Util.PlaySound(SoundIds.footstep);
                lastPlayFootstepSoundTime = Time.time;
            }
        }

        #endregion

        public Inventory skillTalentInventory => talent?.GetTalentInventory(ConfigIds.type_Skill);
        
        public Inventory GetTalentInventory(string talentTypeId)
        {
            return talent?.GetTalentInventory(talentTypeId);
        }

        /// <summary>
        /// Persistent per-character record, looked up by id, that holds level, experience and
        /// talent data beyond a single run.
        /// </summary>
        private PersistentPlayerCharacterData persistentData => Util.app.persistentGameData.player.GetOrAddCharacter(id);
        
        
        Talent _talent;
        /// <summary>
        /// Built lazily from persistent talent data. SetTalentData replaces it with one built from
        /// the given data.
        /// </summary>
        public Talent talent => _talent ??= new Talent(id, persistentData.talent);
        public TalentData talentData => talent?.data;

        public void SetTalentData(TalentData newTalentData)
        {
            _talent = new Talent(id, newTalentData);
        }

        public void AddTalentPoint(int v)
        {
            talent.AddTalentPoint(v);
        }

        #region 角色升级

        /// <summary>
        /// IncreaseExp works out the new level and experience, capped at maxLevel. The used part is
        /// subtracted from deltaExp before the remainder is added to addedExpInThisInning. Talent
        /// points are awarded per level gained; for example, 2 levels give twice the per-level
        /// reward.
        /// </summary>
        public void AddExp(double deltaExp)
        {
            Util.IncreaseExp(level, exp, deltaExp, maxLevel, out var newLevel, out var newExp, out var usedExp);
            deltaExp -= usedExp;
            data.addedExpInThisInning += deltaExp;
            var offset = newLevel - level;
            SetLevel(newLevel);
            exp = newExp;
            if (offset > 0)
            {
                AddTalentPoint(GameFormulas.GetLevelupRewardTalentPoint() * offset);
            }
        }

        /// <summary>
        /// onLevelChanged receives (new, old) and fires only when the level actually changes.
        /// </summary>
        void SetLevel(int newLevel)
        {
            if (level == newLevel) { return; }
            var oldLevel = level;
            level = newLevel;
            onLevelChanged?.Invoke(level, oldLevel);
        }

        public AgsAction<int, int> onLevelChanged => GetOrCreateEvent<AgsAction<int, int>>(nameof(onLevelChanged));
        
        public double exp
        {
            get => persistentData.exp;
            private set => persistentData.exp = value;
        }
        
        public int level
        {
            get => persistentData.level;
            internal set => persistentData.level = value;
        }
        
        public int maxLevel => config?.maxLevel ?? 0;

        #endregion

        #region 数据

        public PlayerCharacterData data
        {
            // Never returns null: a missing or nulled value is recreated empty on the next read.
            get => _data ??= new PlayerCharacterData();
            set => _data = value;
        }
        
        PlayerCharacterData _data;

        /// <summary>
        /// Order matters. The inventory is restored and refreshed before buffs are re-added, so
        /// buffs see the final item layout. HP and MP fall back to their maximum and are kept at
        /// least 1.
        /// </summary>
        public void ApplyData(PlayerCharacterData newData)
        {
            data = newData;
            inventoryOrCreate?.ApplyData(newData?.inventory);
            hp.valueField = Math.Max(newData?.hp ?? maxHp, 1);
            mp.valueField = Math.Max(newData?.mp ?? maxMp, 1);
            position = newData?.position ?? Vector3.zero;
            // The self item is taken from its saved coordinate. If nothing is there, a fresh one
            // is created and placed at that coordinate, or at zero without data.
            selfItem = newData != null ? inventory?.GetItem(newData.selfItemCoord.ToVector3Int()) : null;
            if (selfItem == null)
            {
                selfItem = Item.Create(id);
                inventory?.ForceSetItemMute(newData?.selfItemCoord.ToVector3Int() ?? Vector3Int.zero, selfItem);
            }
            
            inventory?.RefreshNow();

            newData?.buffs?.Foreach(d =>
            {
                if (d == null) { return; }
                var buff = AddBuff(d.id, d.count);
                if (buff != null)
                {
                    buff.elapsedTime = d.elapsedTime;
                }
            });

            // If the "item_mpGenerator" item sits at the not-occupying depth and the marker item
            // is absent, the marker item is added once.
            var coord = inventory?.GetItem("item_mpGenerator")?.coord.z;
            if (coord == Inventory.notOccupyInventoryDepth)
            {
                if (inventory?.HasItem("item_updateFixerItem_20251008")==false)
                {
                    inventory?.AddItem("item_updateFixerItem_20251008");
                    Debug.Log($"fixed mpGenerator, 20251008");
                }
            }
        }

        /// <summary>
        /// Writes the current state into the live data object and returns that same instance rather
        /// than a copy.
        /// </summary>
        public PlayerCharacterData GetData()
        {
            var data = this.data;
            data.id = id;
            data.inventory = inventoryOrCreate?.GetData();
            data.position = position;
            data.hp = hp;
            data.mp = mp;
            data.selfItemCoord = selfItem?.coord ?? Vector3Int.zero;
            data.buffs = buffs?.Select(x => new BuffData()
            {
                id = x.id,
                count = x.count,
                elapsedTime = x.elapsedTime,
            }).ToList();

            return data;
        }

        #endregion

        /// <summary>
        /// Plays the landing sound before the caller's callback when the fall finishes.
        /// </summary>
        public override Coroutine PlayFallAnimation(float height, float duration, Action onEnd = null)
        {
            return base.PlayFallAnimation(height, duration, () =>
            {
                Util.PlaySound(SoundIds.land);
                onEnd?.Invoke();
            });
        }
    }
    
}
