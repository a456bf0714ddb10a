/*
 * Runs one play session as a singleton MonoBehaviour: it holds the run seed and the System.Random
 * instances derived from it, the game map of stage nodes, the current battle, the fail count and
 * the time scale. ApplyData restores or creates the seed, map and counters, and GetData writes
 * them back. ExploreStage marks a map node and StartStage loads that node's stage config, places
 * NPCs, and branches on the stage type to a scenario or battle start. The battle's onEnd handler
 * settles rewards and recreates the port trigger, whose activation opens the game map or begins
 * the next endless round. Stage-level routines share the single stageCoroutine field, and the win
 * and fail paths record stats and open the game-over UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class Game : AgsBehaviour
    {
        /// <summary>
        /// Filled lazily by the player and stage properties, which find a child or create one from
        /// the core prefab on first access.
        /// </summary>
        Player _player;
        Stage _stage;

        /// <summary>
        /// Null until the seed getter creates a value or ApplyData assigns one.
        /// </summary>
        int? _seed;
        /// <summary>
        /// One System.Random per key, seeded from the run seed combined with the key's hash.
        /// CreateRandom overwrites an entry and GetOrCreateRandom reuses it.
        /// </summary>
        Dictionary<string, System.Random> randomDict = new Dictionary<string, System.Random>();
        /// <summary>
        /// Per-seedId pity counters for CheckProbabilityWithGuarantee. The values are structs, so
        /// every change must be written back into the dictionary.
        /// </summary>
        [ShowMembersInInspector]
        Dictionary<string, RandomGuaranteeInfo> randomGuaranteeDict = new Dictionary<string, RandomGuaranteeInfo>();

        public Dictionary<object, Queue<float>> limitRateQueueDict { get; private set; } = new();

        public const int initialStageNumber = 0;
        /// <summary>
        /// Cache for GetMaxStageNumberInStageConfigs, which is evaluated at most once per instance.
        /// </summary>
        int? _maxStageNumberInStageConfigs;

        bool _paused;
        GameData _data;

        /// <summary>
        /// Prepared by SetupNextBattle and consumed by the parameterless StartBattleStage, which
        /// clears it so it is used only once.
        /// </summary>
        [HideInInspector]
        public Battle nextBattle;

        /// <summary>
        /// The running HolyLight. StartHolyLight ends any previous one, and the instance's onEnd
        /// handler sets this back to null.
        /// </summary>
        HolyLight holyLight;
        [ShowInInspector]
        Dictionary<ConfigAccessor, int> monsterBattleCount = new Dictionary<ConfigAccessor, int>();

        public static Game main { get; private set; }
        public Player player => Util.FindChildOrCreateFromCorePrefab(this, ref _player, "player");
        public PlayerCharacter playerCharacter => player?.character;
        public Stage stage => Util.FindChildOrCreateFromCorePrefab(this, ref _stage, "stage");

        public readonly AgsAction<Battle> onEndBattle = new AgsAction<Battle>();
        public readonly AgsAction<Battle> onStartBattle = new AgsAction<Battle>();
        public static readonly AgsAction<int> onStartStage = new AgsAction<int>();
        /// <summary>
        /// Sets the static main first so that code run while creating the player and stage can
        /// reach it. Setting paused to false goes through RefreshTimeScale, which puts the time
        /// scale back to 1 at Normal speed.
        /// </summary>
        private void Awake()
        {
            main = this;

            player.enabled = true;
            stage.enabled = true;

            paused = false;

            // Reads maxStageNumber once at startup and discards the result. When the difficulty
            // config lacks a max-stage field, this read fills the stage-config cache.
            var maxStageNumber = this.maxStageNumber;
            maxStageNumber.ToString();
            // Refreshes the HUD stage label each time the static onStartStage fires. The
            // null-conditional calls skip the update when no HUD exists.
            this.ListenEventsForUI(
                () => UIHud.main?.stageNumberText?.SetText($"{BuiltinSpriteIds.ui_stageIcon.AddRichTagSpriteName()} {this.currentStageNumber}"),
                onStartStage
                );
        }
        private void OnDestroy()
        {
            Util.StopMusic();
            stage?.DestroyEntities();
        }
        /// <summary>
        /// The int overload of Random.Range excludes its maximum, so int.MaxValue itself is never
        /// produced.
        /// </summary>
        int CreateSeed() => UnityEngine.Random.Range(int.MinValue, int.MaxValue);
        public int seed
        {
            // On the first read, creates a seed and keeps it in _seed through Action(out _seed),
            // so later reads return the same value.
            get=> _seed ?? CreateSeed().Action(out _seed);
            private set => _seed = value;
        }

        /// <summary>
        /// GetOrCreateRandom continues an existing sequence. CreateRandom always starts a fresh one
        /// from the same seed and key, so calling it twice with one key repeats the same numbers. A
        /// null key hashes as 0.
        /// </summary>
        public System.Random GetOrCreateRandom(string key) => randomDict.TryGetValue(key) ?? CreateRandom(key);
        public System.Random CreateRandom(string key) => randomDict[key] = new System.Random((AgsUtil.CombineHash(seed, key?.GetHashCode() ?? 0)));

        public bool CheckProbabilityWithGuarantee(string seedId, float probability) => CheckProbabilityWithGuarantee(seedId, probability, currentStageNumber);
        /// <summary>
        /// Gives a deterministic roll with a pity guarantee. Each call seeds a new Random from
        /// seedId, the per-id call count and the stage number, so a given seed always reproduces
        /// the same outcomes. Example with probability 0.25, so nextProbability is 4:
        /// lastSuccessIndex starts at 0, so if calls 0 through 3 all fail, call 4 has diff 4 and is
        /// forced to succeed. After a success at call k, the next forced success comes at k+4. A
        /// null id or a probability of 0 or less returns false without counting a call.
        /// </summary>
        public bool CheckProbabilityWithGuarantee(string seedId, float probability, int stageNumber)
        {
            if (seedId == null) return false;
            if (probability <= 0) return false;

            // GetOrSetNew yields a struct copy, so the assignment after the update is what stores
            // the new counters.
            var info = randomGuaranteeDict.GetOrSetNew(seedId);
            var random = CreateRandom($"{seedId}/{info.randomCount}/{stageNumber}");
            var nextProbability = (int)(1 / probability);

            var result = random.NextDouble() <= probability;
            var diff = info.randomCount - info.lastSuccessIndex;
            if (!result && diff > 0 && diff % nextProbability == 0)
            {
                result = true;
            }
            if (result)
            {
                info.lastSuccessIndex = info.randomCount;
            }
            info.randomCount += 1;
            randomGuaranteeDict[seedId] = info;

            return result;
        }


        /// <summary>
        /// Set in ApplyData. Time.time is scaled time, so pausing and the speed settings change the
        /// reported play time.
        /// </summary>
        public float gameStartTime { get; private set; }
        public float gamePassedTime => Time.time - gameStartTime;

        /// <summary>
        /// The TimeSpan "hh" specifier is only the hours component, so whole days are dropped from
        /// the string.
        /// </summary>
        public string gamePassedTimeString => TimeSpan.FromSeconds(gamePassedTime).ToString("hh':'mm':'ss");

        /// <summary>
        /// return 0 if no current map node exists.
        /// </summary>
        public int currentStageNumber => currentGameMapNode?.stageNumber ?? initialStageNumber;
        public int startStageNumber => gameMap?.startStageNumber ?? 0;
        /// <summary>
        /// Position within the current endless round. Example: stage 25 with a map startStageNumber
        /// of 21 gives 4. With no map, the nullable subtraction yields null and the result is 0.
        /// </summary>
        public int currentStageNumberInEndlessRound => (currentStageNumber - gameMap?.startStageNumber) ?? 0;
        public int endlessModeRepeatCount { get; set; }

        [ShowMembersInInspector]
        public GameMapData gameMap { get; private set; }
        public GameMapNodeData currentGameMapNode => gameMap?.currentNode;
        public bool isBattleStage => currentGameMapNode?.isBattleStage ?? false;

        /// <summary>
        /// Caps a chapter at 20 stages. Example: a maxStageNumber of 9 gives 10, and 30 gives 20.
        /// </summary>
        public int stageCountPerChapter => Math.Min(20, maxStageNumber + 1);
        public int maxStageNumber => GetMaxStageNumber(player?.difficultyConfig);

        /// <summary>
        /// Prefers the difficulty config's max-stage field, read as a double and truncated to int.
        /// Without that config or field, falls back to the cached maximum from the stage configs.
        /// </summary>
        public int GetMaxStageNumber(ConfigAccessor difficultyConfig) => difficultyConfig?.TryGetFieldNumber(ConfigIds.field_maxStageNumber, out var maxStageNumber) == true ? (int)(double)maxStageNumber : maxStageNumberInStageConfigs;

        int maxStageNumberInStageConfigs => _maxStageNumberInStageConfigs ??= GetMaxStageNumberInStageConfigs();
        /// <summary>
        /// Only stage configs with a positive random weight count. Each contributes the larger of
        /// its appear and max-appear stage numbers, and the overall maximum is taken.
        /// </summary>
        int GetMaxStageNumberInStageConfigs() => Util.GetConfigs(ConfigIds.type_Stage, null, true).Where(x => x.randomWeight > 0).MaxSafe(x => Mathf.Max(x.appearInStageNumber, x.GetFieldInt(ConfigIds.field_maxAppearInStageNumber)));
        public ConfigAccessor difficultyConfig => player?.difficultyConfig;

        /// <summary>
        /// Adds one win to the persistent per-item counts for every recordable id, following
        /// inherit chains and tags, then increments the character's gameEndCount.
        /// </summary>
        public void RecordWinGameStats()
        {
            if (player == null) return;

            GetRecordableItemIds()?.Foreach(s => Util.AddCountWithInheritChainAndTags(Util.persistentPlayerData?.itemIdToWinGameCount, Util.GetConfig(s), 1));
            if (player.character != null) player.character.gameEndCount++;
            Debug.Log($"Game Win! count:{player?.character?.gameEndCount}");
        }

        public void RecordFailGameStats()
        {
            GetRecordableItemIds()?.Foreach(s => Util.AddCountWithInheritChainAndTags(Util.persistentPlayerData?.itemIdToFailGameCount, Util.GetConfig(s), 1));
        }

        /// <summary>
        /// Collects inventory item ids, the initial character id, learned skill ids and selected
        /// talent item ids, with duplicates and nulls removed. If the inventory chain is null, the
        /// whole result is null, which is why callers use ?.Foreach.
        /// </summary>
        private IEnumerable<string> GetRecordableItemIds() =>
            player?.character?.inventory?.GetSlots()?
            .Select(x => x?.item?.id)?
            .TryConcat(new[] { player.initialCharacterId }) // 角色
            ?.TryConcat(player?.character?.talent?.GetSkillIdLevels()?.Select(x => x.skillId)) // 职业已学技能
            ?.TryConcat(player?.character?.talent?.GetSelectedTalentItemIds()) // 当前可用的天赋配置
            ?.Distinct()
            .Where(x => x != null);

        /// <summary>
        /// Uploads the leaderboard score without awaiting it, fires onWinGame, and clears the
        /// battle and stage before the game-over overlay opens. On difficulties with order 2 or
        /// lower, the restart button also announces the unlock. With no difficulty config, the
        /// nullable comparison is false.
        /// </summary>
        public void WinGameAndOver(System.Action<UIGameOver> initUI = null)
        {
            Util.app.UploadLeaderboardScoreIfExists().IgnoreResult();
            player?.character?.onWinGame?.Invoke();
            CleanBattleAndStage();
            Util.OpenUIOverlayWithTransition<UIGameOver>(ui =>
            {
                ui.musicId = MusicIds.win;
                ui.titleText?.SetText("世界得到了净化！".Localize());
                if (difficultyConfig?.order <= 2)
                {
                    ui.getRestartButtonTextString = () => $"{"新的炼狱已解锁！".Localize()}\n{"回到初始场景".Localize()}";
                }
                ui.Refresh(player.character);
                initUI?.Invoke(ui);
            });
        }

        /// <summary>
        /// Increments failedCount and persists it before choosing between a retry prompt and the
        /// final screen. Example: retryCountOnDie 2 gives maxFailedCount 3. The first failure shows
        /// 0/2 in the prompt, and the third failure goes straight to the game-over UI. RetryGame
        /// and OpenUIGameOver are passed as the two message-box choices.
        /// </summary>
        public void FailGame()
        {
            RecordFailGameStats();
            Util.app.UploadLeaderboardScoreIfExists().IgnoreResult();
            CleanBattleAndStage();
            failedCount++;
            Util.app.ModifyDataFile(x => x.inningGame.failedCount = failedCount);

            void OpenUIGameOver()
            {
                Util.OpenUIOverlayWithTransition<UIGameOver>(ui =>
                {
                    ui.musicId = MusicIds.failed;
                    ui.titleText?.SetText("混乱与黑暗已将你吞噬。".Localize());
                    ui.Refresh(player.character, maxFailedCount > 1, failedCount, maxFailedCount);
                });
            }

            if (failedCount < maxFailedCount)
            {
                Util.OpenUIMessageBox("重试（{0}/{1}）？".Localize().TryFormat(failedCount - 1, maxFailedCount - 1), Util.app.RetryGame, OpenUIGameOver);
            }
            else
            {
                OpenUIGameOver();
            }
        }

        /// <summary>
        /// Stops the stage coroutine before cancelling the battle, so no stage routine keeps
        /// running while entities are destroyed.
        /// </summary>
        public void CleanBattleAndStage()
        {
            StopStage();
            CancelBattle();
            stage.DestroyEntities();
        }

        public int failedCount { get; set; }
        /// <summary>
        /// Each retry granted by the character adds one allowed failure. The value is truncated to
        /// int.
        /// </summary>
        public int maxFailedCount => 1 + (int)(player?.character?.retryCountOnDie ?? 0);

        /// <summary>
        /// Halves the base weight for each recorded battle with this monster. Example: weight 10
        /// after two battles becomes 10 × 0.25 = 2.5.
        /// </summary>
        public float GetMonsterRandomWeight(ConfigAccessor monsterConfig)
        {
            var weight = monsterConfig.finalRandomWeight;
            var count = monsterBattleCount.TryGetValue(monsterConfig);
            if (count > 0)
            {
                weight *= Mathf.Pow(0.5f, count);
            }
            return weight;
        }

        public void RecordMonsterBattleCount(ConfigAccessor monsterConfig)
        {
            // Makes sure the key exists so the increment below does not throw
            // KeyNotFoundException.
            monsterBattleCount.GetOrSet(monsterConfig, 0);
            monsterBattleCount[monsterConfig]++;
        }

        /// <summary>
        /// The boss, elite and mob pickers each draw from Util.CreateRandom keyed by the kind and
        /// stage number, with weights lowered for monsters already fought.
        /// </summary>
        public ConfigAccessor GetRandomBossConfig(int stageNumber) =>
            GetMonsterConfigs(ConfigIds.type_Boss, stageNumber)
            ?.GetRandomElementByWeight(GetMonsterRandomWeight, Util.CreateRandom($"GetBossConfig/{stageNumber}"));

        public ConfigAccessor GetRandomEliteConfig(int stageNumber) =>
            GetMonsterConfigs(ConfigIds.type_Elite, stageNumber)
            ?.GetRandomElementByWeight(GetMonsterRandomWeight, Util.CreateRandom($"GetEliteConfig/{stageNumber}"));

        public ConfigAccessor GetRandomMobConfig(int stageNumber) =>
            GetMonsterConfigs(ConfigIds.type_Mob, stageNumber)
            ?.GetRandomElementByWeight(GetMonsterRandomWeight, Util.CreateRandom($"GetMobConfig/{stageNumber}"));

        /// <summary>
        /// Defaults to the current stage and leaves out configs that first appear after the run's
        /// max stage.
        /// </summary>
        public IEnumerable<ConfigAccessor> GetMonsterConfigs(string typeId, int? stageNumber = null) =>
            Util.GetConfigs(typeId, true, stageNumber ?? currentStageNumber, x => x.appearInStageNumber <= maxStageNumber);

        public void CreateRandomMobWithEffect() =>
            CreateRandomMonsterWithEffect(GetMonsterConfigs(ConfigIds.type_Mob));
        public void CreateRandomMonsterWithEffect(IEnumerable<ConfigAccessor> monsterConfigs)
        {
            if (player?.character == null) return;
            // insideUnitSphere with y zeroed is a point no farther than 1 from the origin in the
            // XZ plane. Scaling it by the camera's orthographic size places the monster within
            // that radius of the player.
            var pos = player.character.position + UnityEngine.Random.insideUnitSphere.SetY(0) * Util.playerCamera.cam.orthographicSize;
            // Unlike the boss, elite and mob pickers, no seeded Random is passed here.
            stage.CreateEntityWithEffect<Monster>(monsterConfigs?.GetRandomElementByWeight(GetMonsterRandomWeight)?.id, pos);
        }

        public bool isIngame => UIOverlay.currentUIOverlay == UIHud.main;

        /// this method do nothing in lobby
        public void TryOpenUIPause(Action<UIPause> onOpen = null)
        {
            // isIngame is true only when the HUD is the current overlay, so the pause menu also
            // stays closed while another overlay is up.
            if (!isIngame) return;
            if (player?.character != null && player?.character?.isDied == true) return;

            Util.OpenUIOverlayWithTransition<UIPause>(null, onOpen);
        }

        /// <summary>
        /// Pause takes precedence over the speed setting, and the chosen speed comes back when
        /// unpausing.
        /// </summary>
        public bool paused
        {
            get => _paused;
            set
            {
                _paused = value;
                RefreshTimeScale();
            }
        }

        public bool timeSpeedFast
        {
            get => timeSpeedType == TimeSpeedType.Fast;
            set => SetTimeSpeed(value ? TimeSpeedType.Fast : TimeSpeedType.Normal);
        }
        public bool timeSpeedSlow
        {
            get => timeSpeedType == TimeSpeedType.Slow;
            set => SetTimeSpeed(value ? TimeSpeedType.Slow : TimeSpeedType.Normal);
        }
        public void SetTimeSpeed(TimeSpeedType type)
        {
            timeSpeedType = type;
            RefreshTimeScale();
        }

        /// <summary>
        /// Maps state to Unity's time scale: paused gives 0, Fast gives 50, Slow gives 0.3, and
        /// Normal gives 1.
        /// </summary>
        private void RefreshTimeScale()
        {
            Time.timeScale =
                paused ? 0 :
                timeSpeedType == TimeSpeedType.Fast ? 50 :
                timeSpeedType == TimeSpeedType.Slow ? 0.3f :
                1;
        }
        public TimeSpeedType timeSpeedType { get; private set; } = TimeSpeedType.Normal;

        public void RecreateGameMap()
        {
            gameMap = CreateGameMap(seed);
        }

        /// <summary>
        /// Example: a maxStageNumber of 20 with endlessModeRepeatCount 1 gives 21 stages per story
        /// and a limit of 21, and seeds the map with seed+1. Each endless round therefore gets a
        /// different map seed.
        /// </summary>
        private GameMapData CreateGameMap(int seed)
        {
            var stageCountPerStory = maxStageNumber + 1;
            var stageNumberLimit = stageCountPerStory * endlessModeRepeatCount;
            return GameMapData.CreateMap((seed + endlessModeRepeatCount), stageCountPerStory, stageNumberLimit, stageCountPerChapter);
        }

        /// <summary>
        /// Created on first use. ApplyData replaces it with the loaded object, so GetData writes
        /// into that same instance.
        /// </summary>
        private GameData data { get => _data ??= new GameData(); set => _data = value; }

        /// <summary>
        /// Overwrites fields of the held GameData and returns that instance, not a copy. Later
        /// calls change an object that was returned earlier.
        /// </summary>
        public GameData GetData()
        {
            data.seed = seed;
            data.failedCount = failedCount;
            data.gameMap = gameMap;
            data.player = player?.GetData();
            data.endlessModeRepeatCount = endlessModeRepeatCount;
            return data;
        }

        public void ApplyData(GameData data)
        {
            // A seed of 0 counts as missing and gets replaced. endlessModeRepeatCount must be set
            // before CreateGameMap, which reads it.
            this.data = data;

            // Should be placed here
            gameStartTime = Time.time;

            // Major changes
            seed = (data != null && data.seed != 0) ? data.seed : CreateSeed();
            endlessModeRepeatCount = data?.endlessModeRepeatCount ?? 0;
            gameMap = data?.gameMap ?? CreateGameMap(seed);
            failedCount = data?.failedCount ?? 0;
            player?.ApplyData(data?.player);
        }

        public void StartBattleStage()
        {
            // A battle prepared for the next stage by SetupNextBattle wins over a freshly built
            // one for the current stage.
            var battle = nextBattle ?? PeekBattle(currentStageNumber);

            nextBattle = null;

            StartBattleStage(battle);
        }

        /// <summary>
        /// Ends any running battle, subscribes the end handler, links the map node, clears the port
        /// trigger and script NPCs, then starts the battle and raises the start events. A null
        /// battle does nothing.
        /// </summary>
        public void StartBattleStage(Battle newBattle)
        {
            if (newBattle == null) return;

            currentBattle?.End();
            currentBattle = newBattle;
            currentBattle.stage = stage;
            // The end handler keeps the finished battle as endedBattle and pulls the player 2
            // units inside the stage's XZ bounds. It also clears projectiles and monsters whether
            // the battle was cancelled or not.
            currentBattle.onEnd += async () =>
            {
                endedBattle = currentBattle;
                currentBattle = null;

                var playerCha = player?.character;
                playerCha.position = playerCha.position.ClampInBounds(stage.bounds.MakeExpand(-2, 0, -2));

                stage.DestroyProjectiles();
                stage.DestroyMonsters();

                if (endedBattle != null)
                {
                    if (!endedBattle.isCancelled)
                    {
                        var am = Singleton<AudioManager>.Instance;

                        if (endedBattle.hasEliteOrBossSpawner)
                        {
                            // After an elite or boss fight, ramps the time scale and audio pitch
                            // from 0.2 to 1 over 2 units of unscaled time. This sets
                            // Time.timeScale directly, not through RefreshTimeScale.
                            await this.StartAnimateFloat(0.2f, 1f, 2, () => Time.unscaledDeltaTime, AnimationCurves.easeInCirc, x =>
                            {
                                if (am)
                                    am.pitch = x;
                                Time.timeScale = x;
                            });
                        }

                        Util.CrossFadeMusic((AudioId)stage?.config?.nonBattleMusicId);
                        var rewardItems = endedBattle?.mapNode?.CreateRewardItems()?.ToList();

                        // settle
                        var baseExpReward = GameFormulas.GetStageRewardExp(currentStageNumber, player.difficultyConfig?.expMul ?? 1, endedBattle.hasBossSpawner, endedBattle.hasEliteSpawner);
                        var baseMoneyReward = GameFormulas.GetStageRewardMoney(currentStageNumber, endedBattle.hasBossSpawner, endedBattle.hasEliteSpawner);
                        var ratingProgress = endedBattle?.getPassProgressInfo?.Invoke().ratingProgress ?? 0;
                        var info = playerCha?.Settle(rewardItems, baseExpReward, baseMoneyReward, ratingProgress);
                        playerCha.SettleForLeaderboard(info).ContinueWithInMainThread(_ => Util.CreateUIEffect<UISettle>(x => x.info = info)).IgnoreResult();

                        if (info.expReward > 0)
                        {
                            playerCha.AddExp(info.expReward);
                        }

                        // Reward NPCs are placed 4 units inside the stage bounds, so they don't
                        // spawn at the edge.
                        var position = playerCha.position.ClampInBounds(Util.stage.bounds.MakeExpand(-4, 0, -4));

                        // create exp npcs and money npcs
                        var rewardIdCounts = endedBattle?.rewardIdCounts?.Select(x => (Item.Create(x.Item1), x.Item2));
                        // No reward NPCs spawn on the last stage of a run without endless mode.
                        // With no difficulty config, the nullable comparison makes this false, so
                        // rewards still spawn.
                        var isFinalStage = currentStageNumber == maxStageNumber && difficultyConfig?.hasEndlessMode == false;
                        if (isFinalStage == false)
                        {
                            Util.CreateRewardNpcs(
                                new IEnumerable<(Item, double)>[] {
                                    info.itemRewards?.Select(x => (x.item, x.count + x.extraCount)),
                                    rewardIdCounts,
                                    }.TryConcatAll()?.ToArray(),
                                position);
                        }
                    }

                    // Fires for cancelled battles too; only settlement and rewards are skipped for
                    // them.
                    onEndBattle?.Invoke(endedBattle);

                    playerCharacter?.onBattleEnd?.Invoke();
                }

                // Every battle end restores the port, which is how battle stages get their exit.
                FadeOutPortModelAndRecreatePortTrigger();

                // Win stats are recorded only when a living player finishes the max stage.
                if (playerCha != null && playerCha.isDied == false && currentStageNumber == maxStageNumber)
                {
                    RecordWinGameStats();
                }
            };
            // Set before Start, so the end handler can build reward items from the node.
            currentBattle.mapNode = currentGameMapNode;

            stage.StartFadeInForeground();
            stage.DestroyPortTrigger();
            DestroyNpcs();

            currentBattle.Start();
            currentBattle?.CrossFadeMusic();
            playerCharacter?.InvokeWithSubs(x => x.onBattleStart);

            onStartBattle?.Invoke(currentBattle);
        }

        /// <summary>
        /// EndBattle ends the battle normally and CancelBattle cancels it, and both clear
        /// currentBattle right away. Any subscribed end handler clears it too.
        /// </summary>
        public void EndBattle()
        {
            currentBattle?.End();
            currentBattle = null;
        }

        public void CancelBattle()
        {
            currentBattle?.Cancel();
            currentBattle = null;
        }

        public void FadeOutPortModelAndRecreatePortTrigger()
        {
            stage.StartFadeOutPortModel();
            RecreatePortTrigger();
        }

        /// <summary>
        /// Entering the recreated trigger opens the map flow. Backing out of it puts the player in
        /// front of the trigger again.
        /// </summary>
        public void RecreatePortTrigger()
        {
            stage.RecreatePortTrigger(() =>
            {
                var portTrigger = stage.portTrigger;

                DoPortTriggerAction(portTrigger);
            });
        }

        public void DoPortTriggerAction(NextStageTrigger portTrigger)
        {
            FinishStageAndOpenUIGameMap(onBack: () => MovePlayerBackFromPortTrigger(portTrigger));
        }

        /// <summary>
        /// Re-enables the trigger and moves the player 2 units in front of it on z, so closing the
        /// map doesn't re-trigger it immediately.
        /// </summary>
        public void MovePlayerBackFromPortTrigger(NextStageTrigger portTrigger)
        {
            portTrigger.trigger.enabled = true;
            player.character.position = player.character.position.SetZ(portTrigger.transform.position.z - 2);
        }

        /// <summary>
        /// Adds the spawner to the running battle, or to a new Battle that is started at once when
        /// none is running.
        /// </summary>
        public void SpawnInBattle(Spawner spawner)
        {
            var battle = currentBattle ?? new Battle();
            (battle.spawners ??= new()).Add(spawner);
            if (isBattling == false)
                StartBattleStage(battle);
        }

        public Battle currentOrEndedBattle => currentBattle ?? endedBattle;
        public float battleTime => currentOrEndedBattle?.battleTime ?? 0;
        public bool isBattling => currentBattle != null;
        [ShowMembersInInspector]
        public Battle currentBattle { get; private set; }
        [ShowMembersInInspector]
        public Battle endedBattle { get; private set; }

        public void SetupNextBattle(Action<Battle> init)
        {
            // Builds the battle for the next stage only once. Later calls run init again on that
            // same battle.
            nextBattle ??= PeekBattle(currentStageNumber + 1);
            init?.Invoke(nextBattle);
        }

        /// <summary>
        /// The parameter hides the currentStageNumber property, so the given number is used, not
        /// the live stage.
        /// </summary>
        public Battle PeekBattle(int currentStageNumber)
        {
            var b = new Battle();
            SetupBattle(b, currentStageNumber);
            return b;
        }

        /// <summary>
        /// Gives a 4 second mob delay on stages 3 and below at difficulty order 1 or lower.
        /// Otherwise, including when there is no difficulty config, the delay is 0.5.
        /// </summary>
        public float GetSpawnMobDelay() => currentStageNumber <= 3 && difficultyConfig?.order <= 1 ? 4 : 0.5f;

        public void SetupBattle(Battle b, int stageNumber)
        {
            b.stageNumber = stageNumber;
            // Battle contents come from the game-mode script for the character's gameModeId.
            // Without one, only stageNumber is set.
            Singleton<ScriptManager>.Instance.gameModeScripts?.TryGetValue(player.character.gameModeId)?.setupBattle?.Invoke(b);
        }

        public Npc holyLightTrigger => stage?.npcs?.FirstOrDefault(x => x.id == ConfigIds.npc_holyLightTrigger);
        public bool hasHolyLightTrigger => holyLightTrigger != null;
        public bool holyLightRunning => holyLight?.running ?? false;

        /// <summary>
        /// Ends any running HolyLight before starting a new one on the current battle.
        /// </summary>
        public void StartHolyLight()
        {
            holyLight?.End();
            holyLight = new HolyLight();
            holyLight.Start(currentBattle);
            holyLight.onEnd += () => holyLight = null;
        }

        /// <summary>
        /// A scenario qualifies only if it is a Scenario config, appears in this stage's range, and
        /// has positive weight. It must also not be a oneshot the player already owns, and the
        /// player must meet its required items and kind/evil threshold.
        /// </summary>
        private bool IsScenarioAvailable(ConfigAccessor config, int stageNumber)
        {
            if (config == null) return false;
            if (config.IsType(ConfigIds.type_Scenario) == false) return false;
            if (config.appearInStageNumber < 0 || !Util.IsInRange(stageNumber, config.appearInStageNumber, config.maxAppearInStageNumber)) return false;
            if (config.randomWeight <= 0) return false;
            if (config.isOneshotScenario && Util.player.GetItemCount(config.id) >= 1) return false;
            if (config.requiredItemIds?.groupCount > 0 && !Util.player.HasItems(config.requiredItemIds)) return false;
            if (config.HasField(ConfigIds.field_requiredKindEvilValue) && !Util.player.IsReachKindEvilValue(config.GetFieldDouble(ConfigIds.field_requiredKindEvilValue))) return false;

            return true;
        }

        /// <summary>
        /// Within the normal stage range, or when appearInStageNumber is 0, the stage must match
        /// exactly. Beyond the max stage, the scenario repeats on multiples: with
        /// appearInStageNumber 5, stage 25 passes this check and 27 doesn't. The 0 guard also
        /// avoids a modulo by zero.
        /// </summary>
        private bool IsAvailableEmergencyScenario(ConfigAccessor cfg, int stageNumber, int maxStageNumber)
        {
            if (IsScenarioAvailable(cfg, stageNumber) == false) return false;
            if (cfg?.isEmergencyScenario != true) return false;
            if (stageNumber <= maxStageNumber || cfg.appearInStageNumber == 0)
            {
                return stageNumber == cfg.appearInStageNumber;
            }
            else
            {
                return stageNumber % cfg.appearInStageNumber == 0;
            }
        }

        /// <summary>
        /// Falls back in three tiers. First come scenarios tied to an entity spawned in the current
        /// or next battle. If none, emergency scenarios for this stage are used, and if still none,
        /// scenarios with neither an emergency flag nor entity links.
        /// </summary>
        private IEnumerable<ConfigAccessor> GetScenariosInStage(Func<ConfigAccessor, bool> filter)
        {
            var result = Util.GetConfigsInPool(
                ConfigIds.type_Scenario,
                currentStageNumber,
                x => IsScenarioAvailable(x, currentStageNumber) && (filter?.Invoke(x) ?? true));

            var battle = currentBattle ?? nextBattle;
            var relatedScenarios = result.Where(x => battle?.HasSpawnerInList(x.scenarioRelatedEntityIds) ?? false).ToList();
            if (relatedScenarios.IsNullOrEmpty())
            {
                relatedScenarios = result.Where(x => IsAvailableEmergencyScenario(x, currentStageNumber, maxStageNumber)).ToList();
            }
            if (relatedScenarios.IsNullOrEmpty())
            {
                relatedScenarios = result.Where(x => x.isEmergencyScenario == false && CollectionsExtension.IsNullOrEmpty(x.scenarioRelatedEntityIds)).ToList();
            }
            return relatedScenarios;
        }

        public string GetEndingScenarioIdInStageRandom() => GetScenarioIdInStageRandom(x => x?.isEndingScenario ?? false);

        public string GetNormalScenarioIdInStageRandom() => GetScenarioIdInStageRandom(x => x?.isEndingScenario == false);

        /// <summary>
        /// Seeded by stage number, so the pick is reproducible for the stage. Returns null when
        /// nothing qualifies.
        /// </summary>
        public string GetScenarioIdInStageRandom(Func<ConfigAccessor, bool> filter) =>
            GetScenariosInStage(filter)
            .GetRandomElementByWeight(x => x.GetFinalRandomWeight(), Util.CreateRandom($"GetScenarioIdInStage/{currentStageNumber}"))?.id;

        /// <summary>
        /// Any open scenario UI is closed even when the new id is null or unknown. The routine then
        /// waits until the new scenario stops running, or its UI is gone.
        /// </summary>
        private IEnumerator RunScenarioRoutine(string scenarioId, Action<UIScenario> initUI = null)
        {
            var uiSce = UIScenario.currentUIScenario;
            if (uiSce != null)
            {
                uiSce.CloseWithAnimation();
            }
            if (scenarioId == null) yield break;
            if (Util.assetManager.Scenario.Get(scenarioId, false) == null) yield break;
            uiSce = Util.CreateUIOverlay<UIScenario>();
            uiSce.OpenAndRun(scenarioId);
            initUI?.Invoke(uiSce);

            yield return new WaitUntil(() => uiSce?.isRunning != true);
        }

        public void ExplorePrevStage()
        {
            // Goes back to the most recently explored node instance.
            var prevNodeInstanceId = gameMap.exploredNodeInstanceIds?.LastElem();
            ExploreStage(gameMap.nodesOrCreate.TryGetValue(prevNodeInstanceId));
        }

        public void ExploreNextStage()
        {
            var randomNextNodeInstanceId = gameMap.currentNode.nextNodeInstanceIds.GetRandomElement();
            ExploreStage(gameMap.nodesOrCreate.TryGetValue(randomNextNodeInstanceId));
        }

        /// <summary>
        /// Runs in the shared stage coroutine slot, so it replaces any running stage routine. On
        /// stage 0 it first shows the difficulty picker. Confirming rebuilds the initial items and
        /// the map, while closing only runs onBack, and the routine keeps waiting on confirmed
        /// until it is replaced or stopped.
        /// </summary>
        public void FinishStageAndOpenUIGameMap(bool withTransition = true, Action onBack = null)
        {
            RestartStageCoroutine(Run());
            IEnumerator Run()
            {
                //* show unlock difficulty window
                if (currentStageNumber == 0)
                {
                    var confirmed = false;
                    yield return Util.OpenUIDifficultyWithTransition(ui =>
                    {
                        ui.onConfirm += () =>
                        {
                            confirmed = true;
                            Util.player.RecreateInitialItems();
                            this.RecreateGameMap();
                        };
                        ui.onClickCloseButton += () => onBack?.Invoke();
                        // Preselects the most recently unlocked difficulty item when it has a slot
                        // in the UI.
                        var sel = Util.app?.unlockedItemIds?.LastOrDefault(x => Util.GetConfig(x)?.IsType(ConfigIds.type_DifficultyItem) == true);
                        var coord = ui.uiSlots?.Values?.FirstOrDefault(x => x?.item?.id == sel)?.coord;
                        if (coord != null)
                        {
                            ui.SelectItem(coord.Value);
                            Util.SetSelectedUI(ui.selectedUISlot?.gameObject);
                        }
                    });
                    yield return new WaitUntil(() => confirmed);
                }

                // A node without successors ends the current map, so a new endless round starts.
                // Example: stage 20 with maxStageNumber 20 sets the repeat count to 1 by integer
                // division. The map is then rebuilt with a new seed, and the ending scenarios play
                // instead of the map UI.
                if (currentGameMapNode?.nextNodeInstanceIds.IsNullOrEmpty() == true)
                {
                    yield return UIScreenTransition.FadeIn();
                    endlessModeRepeatCount = currentStageNumber / maxStageNumber;
                    RecreateGameMap();
                    ExploreStage(gameMap?.currentNode);
                    MovePlayerCharacterToStageEntryPoint();

                    yield return RunEndingScenarioRoutine();
                    yield break;
                }

                if (withTransition)
                    yield return Util.OpenUIOverlayWithTransition<UIGameMap>(ui => ui.onClickCloseButton = onBack);
                else
                    Util.OpenUIOverlay<UIGameMap>(ui => ui.onClickCloseButton = onBack);
            }
        }

        /// <summary>
        /// Plays an ending scenario for this stage if one qualifies and waits one frame after it.
        /// The common ending scenario always plays.
        /// </summary>
        public IEnumerator RunEndingScenarioRoutine()
        {
            var ed = GetEndingScenarioIdInStageRandom();
            if (ed != null)
            {
                yield return RunScenarioRoutine(ed);
                yield return null;
            }

            yield return RunScenarioRoutine(ConfigIds.scenario_ending);
        }

        public void ExploreStage(GameMapNodeData node)
        {
            gameMap.ExploreNode(node.instanceId);
            StartStage();
        }

        /// <summary>
        /// Abstract nodes resolve to a random derived config whose stage range and weight are
        /// valid. Non-abstract nodes use their own config.
        /// </summary>
        ConfigAccessor GetStageConfig(GameMapNodeData node, int stageNumber)
        {
            if (node?.config?.isAbstract == true)
            {
                return node.config.derivedConfigs.EmptyIfNull().Where(x => IsValidDerivedConfig(stageNumber, x)).GetRandomElement();
            }
            return node?.config;

            static bool IsValidDerivedConfig(int stageNumber, ConfigAccessor x)
            {
                if (x == null) return false;
                if (Util.IsInRange(stageNumber, x.appearInStageNumber, x.maxAppearInStageNumber) == false) return false;
                if (x.finalRandomWeight <= 0) return false;

                return true;
            }
        }

        public void StartStage()
        {
            var node = currentGameMapNode;

            if (node == null)
                throw new Exception($"Failed to start stage, no current node found.");

            // Stage ranges are checked against the position in the endless round. If no derived
            // config passes, any derived config is taken, and if there is none, the method throws.
            var stageConfig = GetStageConfig(node, currentStageNumberInEndlessRound) ?? node?.config?.derivedConfigs.EmptyIfNull().GetRandomElement();
            if (stageConfig == null)
                throw new Exception($"Failed to start stage, no valid stageConfig found. {node}\ncurrentStageNumberInEndlessRepeat: {currentStageNumberInEndlessRound}");

            //* Auto save
            if (player.isCharacterDied == false)
                Util.app.SaveData(0);


            stage.Load(stageConfig);
            stage.StartFadeInForeground();

            Util.CrossFadeMusic((AudioId)stage?.config?.nonBattleMusicId);

            var displayName = stageConfig.displayName;
            if (displayName.IsNotNullOrEmpty())
            {
                Util.uiHud?.ShowStageName(displayName);
            }

            // On stage 0 the player is not moved to the entry point.
            if (currentStageNumber > 0)
            {
                MovePlayerCharacterToStageEntryPoint();
            }

            RecreateNpcs(GetAvailableNpcSpawnSettings(stageConfig), false);

            // fade out old port trigger
            bool FadeOutPortModelAndRecreatePortTriggerBesidesStageversions()
            {
                if (stageConfig.IsType(ConfigIds.type_BattleStage)) return false;
                return true;
            }
            if (FadeOutPortModelAndRecreatePortTriggerBesidesStageversions())
            {
                FadeOutPortModelAndRecreatePortTrigger();
            }

            //* Stage versions
            if (stageConfig.IsType(ConfigIds.type_EntryStage)) StartEntryStage();
            if (stageConfig.IsType(ConfigIds.type_ScenarioStage)) StartScenarioStage();
            if (stageConfig.IsType(ConfigIds.type_BattleStage)) StartBattleStage();

            player?.character?.InvokeWithSubs(x => x.onStartStage);
            onStartStage?.Invoke(node.stageNumber);
        }

        /// <summary>
        /// Places the player 1 unit past the stage's minimum z, clamps into the stage, and moves
        /// each sub-character onto the player.
        /// </summary>
        private void MovePlayerCharacterToStageEntryPoint()
        {
            var playerCha = player?.character;

            if (playerCha != null)
            {
                playerCha.position = playerCha.position.SetZ(stage.bounds.min.z + 1);
                playerCha.position = stage.ClampPosition(playerCha.position);

                playerCha.subCharacterList?.Foreach(x =>
                {
                    if (x == null) return;
                    x.MovePosition(playerCha.position);
                });
            }
        }

        private void StartScenarioStage()
        {
            RestartStageCoroutine(Run());
            IEnumerator Run()
            {
                var scenarioId = GetNormalScenarioIdInStageRandom();
                if (scenarioId.IsNotNullOrEmpty())
                {
                    // The fade-in is not waited on before the scenario routine starts.
                    UIScreenTransition.FadeIn();
                    yield return RunScenarioRoutine(scenarioId);
                }
            }
        }

        private void StopStage()
        {
            stageCoroutine?.Stop(this);
            stageCoroutine = null;
        }

        /// <summary>
        /// Only NPCs owned by NPC scripts are destroyed before respawning. Other NPCs stay.
        /// </summary>
        private void RecreateNpcs(IEnumerable<NpcSpawnSetting> npcSettings, bool spawnWithEffect)
        {
            DestroyNpcs();

            npcSettings.Foreach(x =>
            {
                var pos = x.position;
                stage.CreateEntity<Entity>(x.npcId, pos, spawnWithEffect);
            });
        }

        /// <summary>
        /// Keeps settings whose stage pool contains this stage config and whose optional
        /// availability check passes. Without a check, a setting counts as available.
        /// </summary>
        static IEnumerable<NpcSpawnSetting> GetAvailableNpcSpawnSettings(ConfigAccessor stageConfig) => GetNpcSpawnSettings().Where(x => (stageConfig?.IsInPool(x.stagePoolId) ?? false) && (x.checkAvailable?.Invoke() ?? true));
        static IEnumerable<NpcSpawnSetting> GetNpcSpawnSettings()
        {
            foreach (var s in Singleton<ScriptManager>.Instance.npcScripts.EmptyIfNull())
            {
                foreach (var ss in (s.Value?.spawnSettings).EmptyIfNull())
                {
                    yield return ss;
                }
            }
        }

        private void DestroyNpcs()
        {
            var destroyNpcIds = GetNpcSpawnSettings().Select(x => x.npcId).ToHashSet();
            // Iterates over an array copy, so destroying NPCs doesn't alter the sequence being
            // walked.
            stage.npcs?.ToArray().Where(x => destroyNpcIds.Contains(x?.id)).Foreach(x => { if (x != null) x.DestroySelf(); });
        }

        /// <summary>
        /// Routes every stage routine through the one stageCoroutine field, which StopStage stops
        /// and clears.
        /// </summary>
        public void RestartStageCoroutine(IEnumerator routine) => this.RestartCoroutine(ref stageCoroutine, routine);
        internal Coroutine stageCoroutine;

        private void StartEntryStage() { }

        /// <summary>
        /// Both counters start at 0, so the first call counts as the last success for the pity
        /// interval.
        /// </summary>
        struct RandomGuaranteeInfo
        {
            public int randomCount;
            public int lastSuccessIndex;
        }

        /// <summary>
        /// RefreshTimeScale maps these to time scales of 1, 50 and 0.3.
        /// </summary>
        public enum TimeSpeedType
        {
            Normal = 0,
            Fast = 1,
            Slow = 2,
        }
    }
}
