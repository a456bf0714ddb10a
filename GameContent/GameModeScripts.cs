/*
 * Defines the game modes (total damage, damage per second, kill count, survival, combo count) and
 * the battle rules they share. Each mode is built through Define, which stores it in the lazily
 * created dictionary under its id. Its setupBattle closure hands score, pass and rating functions
 * to SetupBattle. SetupBattle then calls SetupBattleBase for the mob, endless, elite and boss
 * spawners and the monster stat formulas, and calls SetupBattleHolyLight for the pass trigger. It
 * also adds a danger banner, a reaper spawner and the progress-bar callback. Every piece reads the
 * shared Util.game and its difficultyConfig when it runs, and most timing is measured against
 * GetBattleDuration.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using GameCore;
using System.Runtime.CompilerServices;

namespace GameContent
{
    /// <summary>
    /// 游戏模式数据.
    /// </summary>
    public static class GameModeScripts
    {
        /// <summary>
        /// Starts out null and is created on first use by the dict property, so the mode fields
        /// below can register in any order.
        /// </summary>
        static Dictionary<string, GameModeScript> _dict;

        /// <summary>
        /// 配置战斗.
        /// </summary>
        /// <param name="battle"></param>
        /// <param name="getCurrentScore"></param>
        /// <param name="getPassScore"></param>
        /// <param name="getFullRatingScore"></param>
        /// <param name="getPassed"></param>
        /// <param name="getPassConditionString"></param>
        /// <param name="getProgressText"></param>
        public static void SetupBattle(Battle battle, Func<double> getCurrentScore, Func<double> getPassScore, Func<double> getFullRatingScore, Func<bool> getPassed, Func<string> getPassConditionString, Func<string> getProgressText)
        {
            // Read once per battle setup, so a difficulty change during the battle does not affect
            // this battle's pass rule.
            var requireKillEliteOrBoss = Util.game?.difficultyConfig?.requireDefeatEliteOrBossToPass == true;
            // Blocks passing only when the difficulty demands it, the battle has an elite or boss
            // spawner, and such a unit is still alive in the stage.
            bool CheckCanPass()
            {
                if (!requireKillEliteOrBoss) return true;
                if (!battle.hasEliteOrBossSpawner) return true;
                return !battle.AnyLivingEliteOrBossInStage();
            }
            // A mode's own goal counts only together with the elite/boss rule; this combined check
            // also decides when the holy light appears.
            bool CheckPassed()
            {
                return getPassed() && CheckCanPass();
            }
            string GetPassConditionString()
            {
                var text = getPassConditionString();
                if (!requireKillEliteOrBoss) return text;
                if (!battle.hasEliteOrBossSpawner) return text;
                // Wraps the mode's condition text in the localized "and defeat the leader"
                // sentence, but only when the elite/boss rule applies to this battle.
                return "{0}，并击败首领".Localize().TryFormat(text);
            }
            // The base spawners are added before the holy light and reaper hooks, and CheckPassed
            // becomes the holy light trigger condition.
            SetupBattleBase(battle);
            SetupBattleHolyLight(battle, CheckPassed);
            var dangerShowed = false;
            battle.onUpdate += () =>
            {
                // The dangerShowed flag makes the warning appear once, at the moment the battle
                // clock first reaches the battle duration.
                if (!dangerShowed && battle.battleTime >= GetBattleDuration(battle))
                {
                    dangerShowed = true;
                    Util.CreateUIEffect<UIDanger>(ui =>
                    {
                        var icon = BuiltinSpriteIds.ui_danger.AddRichTagSpriteName();
                        ui.SetText($"{icon}{"危险！大量敌人正在靠近！！".Localize().AddRichTagColor(ThemeColors.red)}{icon}");
                    });
                }
            };
            // The reaper comes 10 s after the duration if the score is still below the pass score,
            // or at twice the duration in any case. With a 30 s duration that is 40 s when behind
            // and 60 s at the latest.
            battle.AddSpawner(CreateReaperSpawner(battle, () => battle.battleTime >= GetBattleDuration(battle) + 10f && getCurrentScore() < getPassScore() || battle.battleTime >= GetBattleDuration(battle) * 2));

            // Stays null while the battle runs, so the live score is read. The first read after
            // the battle ends stores the score, and later reads show that frozen value.
            double? endedScore = null;
            battle.getPassProgressInfo = () =>
            {
                double currentScore;
                if (battle.isEnded) currentScore = endedScore ??= getCurrentScore();
                else currentScore = endedScore ?? getCurrentScore();
                var passScore = getPassScore();
                var fullRatingScore = getFullRatingScore();
                // The bar is split at the middle. Before passing, score/pass fills 0–0.5; after
                // passing, progress from pass toward full rating fills 0.5–1. Example: pass 1000
                // and full 6000. A passed score of 3500 gives rating 0.5, so 0.75. A failed score
                // of 500 gives ratio 0.5, so 0.25. Mathf.Lerp clamps both.
                var passSplitterPercent = 0.5f;
                var gameScoreRatio = (float)(currentScore / passScore);
                // Negative while the score is below the pass score; it is returned unclamped in
                // ratingProgress.
                var ratingProgress = (float)((currentScore - passScore) / (fullRatingScore - passScore));

                float percent;
                if (CheckPassed()) percent = Mathf.Lerp(passSplitterPercent, 1, ratingProgress);
                else percent = Mathf.Lerp(0, passSplitterPercent, gameScoreRatio);
                var score = currentScore.FormatCount();
                var conditionString = "过关条件:{0}".Localize().TryFormat(GetPassConditionString());
                return new BattlePassProgressInfo
                {
                    percent = percent,
                    conditionString = conditionString,
                    progressText = getProgressText(),
                    passSplitterPercent = passSplitterPercent,
                    ratingProgress = ratingProgress,
                };
            };
        }

        /// <summary>
        /// 基础战斗流程.
        /// </summary>
        public static void SetupBattleBase(Battle battle)
        {
            Game game = Util.game;

            // With no mob config for this stage, the method returns before adding any spawner or
            // setting the drop, HP and ATK functions.
            var config = game.GetRandomMobConfig(battle.stageNumber);
            if (config == null) return;
            // Declared first so the spawner's own lambdas can read its counters and limits.
            Spawner mobSpawner = null;
            mobSpawner = new()
            {
                characterId = config?.id,
                onStart = () =>
                {
                    var sizeX = battle?.stage?.size.x ?? 0;
                    // Wider stages count as extra stages: a width of 20 or less adds 0, and 40 or
                    // more adds the clamped maximum of 10.
                    var stageCountThisBattle = battle.stageNumber + (int)Mathf.Lerp(0, 10, (sizeX - 20) / 20);
                    // The cap is at least 1. With no difficulty config the multiplier is 0, so the
                    // cap is 2. Example: stage 3 on a 40-wide map (13 stages) with multiplier 1.5
                    // gives 2 + 19.5, truncated to 21.
                    mobSpawner.initialMaxExistingCount = (int)Mathf.Max(2 + stageCountThisBattle * (game?.difficultyConfig?.mobCountMultiplier ?? 0), 1);
                    // The player character's hook may replace the cap; without a hook the computed
                    // value is kept.
                    mobSpawner.initialMaxExistingCount = game.playerCharacter?.onProcessBattleMobMaxExistingCount?.Invoke(mobSpawner.initialMaxExistingCount.GetValueOrDefault()) ?? mobSpawner.initialMaxExistingCount;
                },
                getMaxExistingCount = () =>
                {
                    var maxCount = (float?)mobSpawner.initialMaxExistingCount;
                    // Example: after 30 s of battle time the cap is double its start value, and
                    // after 60 s it is triple.
                    var rate = 1 + battle.battleTime / GetBaseBattleDuration(); // 每秒恒定刷怪速度.
                    return (int?)(maxCount * rate);
                },
                getSpawnInterval = () =>
                {
                    // For the first 5 s after the first spawn the interval is 0.3 s. After that it
                    // scales with how full the field is: from 0.001 s when empty to 0.1 s at the
                    // cap.
                    return mobSpawner.timeSinceFirstSpawn > 5 ? Mathf.Lerp(0.001f, 0.1f, mobSpawner.existingCharacterCount / (float)mobSpawner.finalMaxExistingCount) : 0.3f;
                },
                onSpawn = m =>
                {
                    // Drop money is looked up when the monster dies, so getMonsterDropMoney set
                    // further below is already in place.
                    m.onDie.AddListener(() => m.DropMoney(battle?.getMonsterDropMoney?.Invoke(m) ?? 0));
                },
                checkIsEndless = () => !game.holyLightRunning,
                checkCanSpawn = () => battle.battleTime > 0,
                getSpawnPosition = () =>
                {
                    // A null position is returned while there is no player character.
                    if (game?.playerCharacter == null) return null;
                    return battle?.stage?.GetMonsterSpawnPositionAwayFromPlayer(game.playerCharacter.position);
                }
            };
            battle.AddSpawner(mobSpawner);
            battle.getMonsterDropMoney = monster =>
            {
                // The stage formula comes first, then the difficulty multiplier (1 when missing),
                // then the player character's hook can rewrite the amount.
                var money = GameFormulas.GetMonsterDropMoney(battle.stageNumber, GetBattleDuration(battle));
                money *= game?.difficultyConfig?.monsterDropMoneyMul ?? 1;
                money = game?.playerCharacter?.onProcessBattleMonsterDropMoneyCount?.Invoke(money, monster) ?? money;
                return money;
            };
            battle.getMonsterHp = monster =>
            {
                // Monsters without a max HP stat get 0. Otherwise the scaled HP grows with battle
                // time: double at 30 s, triple at 60 s.
                if (monster?.maxHp is null) return 0;
                var diff = game.difficultyConfig;
                var baseHp = monster.maxHp.value * (diff?.monsterBaseHpMul ?? 1);
                var hpBonus = GameFormulas.GetMonsterHpBonus(baseHp, battle.stageNumber, diff?.monsterHpGrowthRate ?? 0, diff?.endlessModeMonsterHpGrowthRate ?? 0);
                return (baseHp + hpBonus) * (1 + battle.battleTime / 30);
            };
            battle.getMonsterAtk = monster =>
            {
                if (monster?.atk is null) return 0;
                var baseAtk = monster.atk.value;
                // 若ATK为0则不做调整.
                if (baseAtk <= 0) return baseAtk;
                var atkBonus = GameFormulas.GetMonsterAtkBonus(baseAtk, battle.stageNumber, game.difficultyConfig?.monsterAtkGrowthMul, game.difficultyConfig?.endlessModeMonsterAtkGrowthMul);
                return baseAtk + atkBonus;
            };


            // Spawns exactly one unit of the given config near (0,0,1), spread within radius 1.
            Spawner CreateEliteOrBossSpawner(ConfigAccessor boss, bool isElite)
            {
                return new Spawner
                {
                    characterId = boss.id,
                    totalSpawnCount = 1,
                    getSpawnPosition = () => new Vector3(0, 0, 1),
                    randomRadius = 1,
                };
            }

            Spawner endlessMobSpawner = null;
            // Spawns the same monster as mobSpawner, only once the battle clock has passed the
            // battle duration, and reuses mobSpawner's interval function, which reads mobSpawner's
            // counts.
            endlessMobSpawner = new()
            {
                characterId = mobSpawner.characterId,
                checkCanSpawn = () => battle.battleTime >= GetBattleDuration(battle),
                getSpawnInterval = mobSpawner.getSpawnInterval,
                onSpawn = cha =>
                {
                    cha.AddItem(ConfigIds.buff_eliteCharacterMark, 1);
                    // The boost grows with time since this spawner's first spawn raised to 1.3.
                    // For example, at 10 s the boost is about 19.95.
                    cha.AddItem(ConfigIds.buff_eliteCharacterBoost, Math.Pow(endlessMobSpawner.timeSinceFirstSpawn, 1.3));
                    cha.onDie.AddListener(() => cha.DropMoney(battle?.getMonsterDropMoney?.Invoke(cha) ?? 0));
                },
                checkIsEndless = () => !game.holyLightRunning,
                getMaxExistingCount = () => (int)Mathf.Lerp(1, mobSpawner.finalMaxExistingCount, (battle.battleTime - GetBattleDuration(battle)) / 60),
                getSpawnPosition = () =>
                {
                    if (game?.playerCharacter == null) return null;
                    return battle?.stage?.GetMonsterSpawnPositionAwayFromPlayer(game.playerCharacter.position);
                }
            };
            battle.AddSpawner(endlessMobSpawner);

            // The boss branch is checked first, so a node flagged as both a boss and an elite
            // stage gets only the boss and the rare reward NPC.
            if (game.currentGameMapNode.isBossStage)
            {
                var boss = game.GetRandomBossConfig(battle.stageNumber);
                battle.AddSpawner(CreateEliteOrBossSpawner(boss, isElite: false));
                battle.AddReward(ConfigIds.npc_rareRewardNpc, 1);
            }
            else if (game.currentGameMapNode.isEliteStage)
            {
                var elite = game.GetRandomEliteConfig(battle.stageNumber);
                battle.AddSpawner(CreateEliteOrBossSpawner(elite, isElite: true));
                battle.AddReward(ConfigIds.npc_uncommonRewardNpc, 1);
            }
        }

        /// <summary>
        /// 创建死神（极限速通引导）.
        /// </summary>
        /// <param name="battle"></param>
        /// <param name="checkCanSpawn"></param>
        static Spawner CreateReaperSpawner(Battle battle, Func<bool> checkCanSpawn)
        {
            Game game = Util.game;

            // Spawns one reaper at a time, drawn from the reaper pool, or the type itself when no
            // pool applies.
            return new Spawner
            {
                characterId = Util.GetConfigRandomInPoolOrSelf(ConfigIds.type_Reaper)?.id,
                checkIsEndless = () => !game.holyLightRunning,
                checkCanSpawn = checkCanSpawn,
                initialMaxExistingCount = 1,
                ignoreRunningCheck = true,
                onSpawn = cha =>
                {
                    cha?.DisableObstacleAvoidance();
                    // The blood ambient is turned on when the reaper spawns and off when that
                    // reaper is destroyed.
                    cha.onDestroy.AddListener(() => AmbientManager.Instance.SetBloodAmbientEnabled(false));
                    Util.OpenUIMessageStrip($"死神降临！".Localize().AddRichTagColor(ThemeColors.red));
                    AmbientManager.Instance.SetBloodAmbientEnabled(true);
                },
                getSpawnPosition = () =>
                {
                    if (game?.playerCharacter == null) return null;
                    return battle?.stage?.GetMonsterSpawnPositionAwayFromPlayer(game.playerCharacter.position);
                }
            };
        }

        /// <summary>
        /// 配置战斗结束后圣光系统行为.
        /// </summary>
        /// <param name="battle"></param>
        /// <param name="checkHolyLightConditions"></param>
        static void SetupBattleHolyLight(Battle battle, Func<bool> checkHolyLightConditions)
        {
            Game game = Util.game;

            // The battle clock holds until the spawn delay has elapsed since start, and stops
            // while holy light runs, which also pauses every battleTime threshold above.
            battle.checkCanUpdateBattleTime = () => battle.timeAfterStart > game.GetSpawnMobDelay() && !game.holyLightRunning;

            bool holyLightEverTriggered = false;
            Transform compassArrow = null;
            Npc holyLightNpc = null;
            battle.onUpdate += () =>
            {
                // Fires at most once per battle: after 3 s of battle time, when the pass check
                // succeeds, and only if no holy light is running and no trigger already exists.
                if (!holyLightEverTriggered && !game.holyLightRunning && !game.hasHolyLightTrigger && battle.battleTime > 3 && checkHolyLightConditions())
                {
                    holyLightEverTriggered = true;
                    var pos = game.playerCharacter.position;
                    // The trigger NPC is placed 6 units from the player, toward the centre of the
                    // stage bounds.
                    var dir = game.stage.bounds.center - pos;

                    holyLightNpc = game.stage.CreateEntity<Npc>(ConfigIds.npc_holyLightTrigger, pos + dir.normalized * 6);
                    holyLightNpc.PlayFallAnimation(10);
                    Util.PlaySound(SoundIds.holyLightTrigger);
                    // An existing compassArrow child on the player is reused. Otherwise the effect
                    // is cloned as a child 1.5 units above the player.
                    compassArrow = Util.playerCharacter.FindChild<Transform>(ref compassArrow, "compassArrow");
                    if (compassArrow == null)
                    {
                        compassArrow = Util.assetManager.Effect.Get("compassArrowEffect")?.transform?.CloneGameObjectAsChild<Transform>(Util.playerCharacter.transform);
                        if (compassArrow != null)
                        {
                            compassArrow.localPosition = Vector3.up * 1.5f;
                        }
                    }
                }
                if (compassArrow && holyLightNpc)
                {
                    var targetParent = compassArrow.parent;
                    // The NPC position is moved into the arrow parent's space so the direction is
                    // measured in the same local frame as localPosition.
                    var localTargetPos = targetParent ? targetParent.InverseTransformPoint(holyLightNpc.position) : holyLightNpc.position;
                    var dirLocal = localTargetPos - compassArrow.localPosition;
                    dirLocal.y = 0;
                    // The flat direction is skipped when almost zero (under 0.01 units), where the
                    // angle would be meaningless.
                    if (dirLocal.sqrMagnitude > 0.0001f)
                    {
                        var angle = Mathf.Atan2(dirLocal.z, dirLocal.x) * Mathf.Rad2Deg;
                        // The 90° X rotation lays the arrow flat, and the Z angle from Atan2(z, x)
                        // turns it toward the NPC.
                        compassArrow.localRotation = Quaternion.Euler(90, 0, angle);
                    }
                }
            };

            // The arrow is destroyed when the battle ends; the trigger NPC is left as it is.
            battle.onEnd += () =>
            {
                compassArrow?.DestroyGameObject();
            };
        }

        /// <summary>
        /// 获取好+坏之心的系数.
        /// </summary>
        /// <returns></returns>
        public static float GetHpMulByRatioOfKindToSinister()
        {
            // All kind hearts give 0.5, all sinister hearts give 1.5, and an even split or no
            // hearts gives 1.0.
            return Mathf.Lerp(1.5f, 0.5f, GetRatioOfKindToSinister());
        }


        public static float GetBaseBattleDuration() => 30;

        /// <summary>
        /// 获取战斗持续时间（有精英或Boss时持续时间更长）.
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        public static float GetBattleDuration(Battle battle)
        {
            // A boss adds 50 s and an elite adds 20 s. The stage bonus uses integer division by
            // 10, so it steps every 10 stages: stage 25 gives 2/3 of 30 = 20 s. It is capped at 30
            // s from stage 30 on.
            float ba = battle?.hasBossSpawner == true ? 50 : (battle?.hasEliteSpawner == true ? 20 : 0);
            ba += Mathf.Lerp(0, 30, battle.stageNumber / 10 / 3f);
            return GetBaseBattleDuration() + ba;
        }

        /// <summary>
        /// 获取战斗剩余时间（倒计时，最低0）.
        /// </summary>
        /// <param name="battle"></param>
        /// <returns></returns>
        public static float GetRemainBattleTime(Battle battle)
        {
            // Example: a 40 s battle at 45 s of battle time returns 0, not -5.
            return Math.Max(0, GetBattleDuration(battle) - battle.battleTime);
        }

        /// <summary>
        /// 获取善良心与邪恶心数量比例.
        /// </summary>
        /// <returns></returns>
        public static float GetRatioOfKindToSinister()
        {
            // A missing player counts as zero of each heart, which gives the neutral 0.5.
            return GetRatioOfKindToSinister(Util.player?.GetItemCount(ConfigIds.item_kindHeart) ?? 0, Util.player?.GetItemCount(ConfigIds.item_sinisterHeart) ?? 0);
        }

        /// <summary>
        /// 获取善良心与邪恶心数量比例.
        /// </summary>
        /// <returns></returns>
        public static float GetRatioOfKindToSinister(double kindCount, double sinisterCount)
        {
            var sum = kindCount + sinisterCount;
            // With no hearts at all the ratio is 0.5. Example: 3 kind and 1 sinister give 0.75.
            if (sum == 0) return 0.5f;
            return (float)kindCount / (float)sum;
        }

        /// <summary>
        /// 获取基础怪物HP.
        /// </summary>
        /// <param name="stageNumber"></param>
        public static double GetBaselineMobHp(int stageNumber)
        {
            // Starts from an HP of 100. Missing difficulty growth rates count as 0.
            return GameFormulas.GetMonsterHpWithBonus(100, stageNumber, Util.game.difficultyConfig?.passConditionGrowthRate ?? 0, Util.game.difficultyConfig?.endlessModePassConditionGrowthRate ?? 0);
        }

        public static Dictionary<string, GameModeScript> dict => _dict ?? (_dict = new());

        /// <summary>
        /// 定义一个游戏规定.
        /// </summary>
        public static GameModeScript Define(Action<GameModeScript> init, [CallerMemberName] string id = null)
        {
            // init runs before the mode is stored. A later Define with the same id replaces the
            // earlier entry.
            GameModeScript ins = new(id);
            init?.Invoke(ins);
            dict[id] = ins;
            return ins;
        }

        /// <summary>
        /// The pass score is baseline HP times the 30 s base duration, and full rating is six times
        /// that. The "within N seconds" clause is passed only while time remains, and null after
        /// that.
        /// </summary>
        public static GameModeScript gameMode_reachTotalDamage = Define(x =>
        {
            x.setupBattle = battle =>
            {
                double GetCurrent() => Util.game.playerCharacter.totalDamageInStage;
                double GetPass() => GetBaselineMobHp(battle.stageNumber) * GetBaseBattleDuration();
                SetupBattle(battle, GetCurrent, GetPass, () => GetPass() * 6, () => GetCurrent() >= GetPass(), () => "{0}总伤害达到{1}".Localize().TryFormat(GetRemainBattleTime(battle) > 0 ? "{0}秒内".Localize().TryFormat(GetRemainBattleTime(battle).Round()) : null, GetPass().FormatCount()), () => 
                "总伤害:{0}".Localize().TryFormat(GetCurrent().FormatCount()));
            };
        }, nameof(gameMode_reachTotalDamage));
        /// <summary>
        /// Same shape as total damage, but the target is baseline HP per second. Passing also needs
        /// more than 5 s of battle time, so an early burst does not count.
        /// </summary>
        public static GameModeScript gameMode_reachDps = Define(x =>
        {
            x.setupBattle = battle =>
            {
                double GetCurrent() => Util.game.playerCharacter.dpsInStage;
                double GetPass() => GetBaselineMobHp(battle.stageNumber);
                SetupBattle(battle, GetCurrent, GetPass, () => GetPass() * 6, () => GetCurrent() >= GetPass() && battle.battleTime > 5, () => "{0}每秒伤害达到{1}".Localize().TryFormat(GetRemainBattleTime(battle) > 0 ? "{0}秒内".Localize().TryFormat(GetRemainBattleTime(battle).Round()) : null, GetPass().FormatCount()), () => 
                "每秒伤害:{0}".Localize().TryFormat(GetCurrent().FormatCount()));
            };
        }, nameof(gameMode_reachDps));
        /// <summary>
        /// Unlike GetBaselineMobHp, missing growth rates count as 1 here.
        /// </summary>
        public static GameModeScript gameMode_reachKillCount = Define(x =>
        {
            x.setupBattle = battle =>
            {
                var game = Util.game;
                double GetCurrent() => game.playerCharacter.killCountInStage;
                double GetPass()
                {
                    var diff = game.difficultyConfig;
                    var mulRate = diff?.passConditionGrowthRate ?? 1;
                    var mulRateEndless = diff?.endlessModePassConditionGrowthRate ?? 1;
                    var battleTime = GetBattleDuration(battle);
                    // The per-stage factor shrinks from 1 to 0.2 by stage 40. Example: stage 10
                    // with no boss or elite and rates of 1: duration 40, res = 10×0.8 − 1 = 7,
                    // timeMul = 40/30×0.5 ≈ 0.667, so the pass is ceil(40 + 4.67) = 45.
                    var res = mulRate * (battle.stageNumber * Mathf.Lerp(1, 0.2f, battle.stageNumber / 40f) - 1);
                    // Past stage 40 each extra stage adds the endless growth rate.
                    if (battle.stageNumber > 40)
                    {
                        var delta = battle.stageNumber - 40;
                        res += mulRateEndless * delta;
                    }
                    var timeMul = GetBattleDuration(battle) / GetBaseBattleDuration() * 0.5f;
                    return Math.Ceiling(battleTime + timeMul * res);
                }
                SetupBattle(battle, GetCurrent, GetPass, () => GetPass() * 6, () => GetCurrent() >= GetPass(), () => "{0}击杀{1}个敌人".Localize().TryFormat(GetRemainBattleTime(battle) > 0 ? "{0}秒内".Localize().TryFormat(GetRemainBattleTime(battle).Round()) : null, GetPass().FormatCount()), () => 
                "击杀数:{0}".Localize().TryFormat(GetCurrent().Round()));
            };
        }, nameof(gameMode_reachKillCount));
        /// <summary>
        /// The pass target is just the battle duration, and full rating is twice the duration.
        /// </summary>
        public static GameModeScript gameMode_survive = Define(x =>
        {
            x.setupBattle = battle =>
            {
                double GetCurrent() => battle.battleTime;
                double GetPass() => GetBattleDuration(battle);
                SetupBattle(battle, GetCurrent, GetPass, () => GetPass() * 2, () => GetCurrent() >= GetPass(), () => "存活{0}秒".Localize().TryFormat(GetPass().Round()), () => 
                "存活时间:{0}秒".Localize().TryFormat(GetCurrent().Round()));
            };
        }, nameof(gameMode_survive));
        /// <summary>
        /// The count comes from the player's combo-count item. Example: stage 10 with no boss or
        /// elite and rates of 1: res = 9 and duration 40, so the pass is 40 + 40/30×9 = 52. Full
        /// rating is twice the pass.
        /// </summary>
        public static GameModeScript gameMode_reachComboCount = Define(x =>
        {
            x.setupBattle = battle =>
            {
                var game = Util.game;
                double GetCurrent() => game.player.GetItemCount(ConfigIds.item_comboCount);
                double GetPass()
                {
                    var diff = game.difficultyConfig;
                    var mulRate = diff?.passConditionGrowthRate ?? 1;
                    var mulRateEndless = diff?.endlessModePassConditionGrowthRate ?? 1;
                    var battleTime = GetBattleDuration(battle);
                    var res = mulRate * (battle.stageNumber - 1);
                    if (battle.stageNumber > 40)
                    {
                        var delta = battle.stageNumber - 40;
                        res += mulRateEndless * delta;
                    }
                    return Math.Ceiling(battleTime + GetBattleDuration(battle) / GetBaseBattleDuration() * res);
                }
                SetupBattle(battle, GetCurrent, GetPass, () => GetPass() * 2, () => GetCurrent() >= GetPass(), () => "{0}连击数达到{1}".Localize().TryFormat(GetRemainBattleTime(battle) > 0 ? "{0}秒内".Localize().TryFormat(GetRemainBattleTime(battle).Round()) : null, GetPass().FormatCount()), () => 
                "连击数:{0}".Localize().TryFormat(GetCurrent().Round()));
            };
        }, nameof(gameMode_reachComboCount));

    }
}
