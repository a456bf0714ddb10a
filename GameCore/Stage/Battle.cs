/*
 * Runs one wave-based fight on a stage. Spawners are gathered with AddSpawner, and Start launches
 * a per-frame coroutine on the stage. Each frame that coroutine calls onUpdate, advances
 * battleTime when allowed, updates every spawner, records when spawning stops, and ends the battle
 * once no counted spawner is running. End and Cancel share the isEnded guard: they stop the
 * coroutine and end every spawner before onEnd fires. Monster stat lookups come from outside
 * through the delegate fields, and Start needs stage and spawners set because it uses both without
 * null checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    public class Battle
    {
        public Stage stage;
        public int stageNumber;
        public string stageId;
        public GameMapNodeData mapNode;
        [ShowMembersInInspector]
        public List<Spawner> spawners;
        public Action onUpdate;
        public Action onEnd;
        public AudioId? musicId;
        public List<(string itemId, double count)> rewardIdCounts;
        public Player player => Util.player;
        public Action onStart;
        public Func<BattlePassProgressInfo> getPassProgressInfo;
        public Func<Character, double> getMonsterAtk;
        public Func<Character, double> getMonsterHp;
        public Func<Character, double> getMonsterDropMoney;

        /// <summary>
        /// Returns the first spawner flagged as boss, skipping null entries, or null when the list
        /// is null or no spawner is flagged.
        /// </summary>
        public Spawner GetBossSpawner() => this.spawners?.FirstOrDefault(x => x?.isBoss == true);
        public Spawner GetMobSpawner() => this.spawners?.FirstOrDefault(x => x?.isMob == true);

        /// <summary>
        /// False both when spawners is null and when it is empty, because the lifted comparison of
        /// null with 0 is false.
        /// </summary>
        public bool isValid => this.spawners?.Count > 0;
        public float startTime { get; set; }
        public int hashCode => this.GetHashCode();
        public float battleTime { get; set; }
        /// <summary>
        /// When this is null, battleTime advances every frame; otherwise it advances only on frames
        /// where this returns true, which pauses the battle clock without pausing spawners.
        /// </summary>
        public Func<bool> checkCanUpdateBattleTime { get; set; }

        public void AddSpawner(Spawner spawner)
        {
            if (spawners == null)
                spawners = new List<Spawner>();

            spawners.Add(spawner);
        }

        public void AddReward(string itemId, double count)
        {
            if (rewardIdCounts == null)
                rewardIdCounts = new();
            rewardIdCounts.Add((itemId, count));
        }

        /// <summary>
        /// A null sequence adds nothing, and each pair is appended as its own entry, so repeated
        /// item ids are not merged.
        /// </summary>
        public void AddRewards(IEnumerable<(string itemId, double count)> itemCounts)
        {
            if (itemCounts != null)
            {
                itemCounts.Foreach(x => AddReward(x.itemId, x.count));
            }
        }

        /// <summary>
        /// Compares only each group's key against spawner character ids; a null list counts as no
        /// match.
        /// </summary>
        public bool HasSpawnerInList(GroupedStringList list)
        {
            if (list == null)
                return false;

            foreach (var group in list)
            {
                if (HasSpawner(group.key))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// A null spawner list yields false instead of throwing.
        /// </summary>
        public bool HasSpawner(string chaId)
        {
            foreach (var spawner in spawners.EmptyIfNull())
            {
                if (spawner.characterId == chaId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sums each spawner's planned count, e.g. spawners planning 5 and 3 give 8; subtracting
        /// GetSpwanedCount gives how many are still to come.
        /// </summary>
        public int GetTotalSpawnCount()
        {
            int sum = 0;
            foreach (var spawner in spawners.EmptyIfNull())
            {
                sum += spawner.totalSpawnCount;
            }
            return sum;
        }

        public int GetSpwanedCount()
        {
            int sum = 0;
            foreach (var spawner in spawners.EmptyIfNull())
            {
                sum += spawner.spawnedCount;
            }
            return sum;
        }

        /// <summary>
        /// The coroutine handle doubles as the running flag: Start sets it and End clears it, so an
        /// ended battle can be started again.
        /// </summary>
        public bool isRunning => this.coroutine != null;
        public bool isEnded { get; private set; }

        /// <summary>
        /// Does nothing while already running. The flags and startTime are reset before the
        /// spawners start, and onStart fires only after the coroutine is launched.
        /// </summary>
        public void Start()
        {
            if (this.isRunning)
                return;

            isEnded = false;
            isCancelled = false;
            this.startTime = Time.time;

            this.spawners.Foreach(x =>
            {
                x.Start();

                Util.game?.RecordMonsterBattleCount(x.characterConfig);
            });
            this.coroutine = stage.StartCoroutine(Routine());
            this.onStart?.Invoke();
        }

        /// <summary>
        /// An explicit musicId wins. Otherwise the stage config is checked in order elite, then
        /// boss, then normal battle music. Elite or boss fights switch music at once with
        /// PlaybackMusic, and other fights cross-fade.
        /// </summary>
        public void CrossFadeMusic()
        {
            AudioId musicId = this.musicId.GetValueOrDefault();
            if (musicId.IsNullOrEmpty())
                musicId = hasEliteSpawner ? stage?.config?.eliteBattleMusicId : hasBossSpawner ? stage?.config?.bossBattleMusicId : stage?.config?.battleMusicId;

            if (hasEliteOrBossSpawner)
            {
                Util.PlaybackMusic(musicId);
            }
            else
            {
                Util.CrossFadeMusic(musicId);
            }
        }

        public bool hasEliteOrBossSpawner => hasEliteSpawner || hasBossSpawner;
        public bool hasBossSpawner => spawners?.Any(x => x?.isBoss == true) == true;
        public bool hasEliteSpawner => spawners?.Any(x => x?.isElite == true) == true;

        public float? spawnEndTime { get; private set; }
        /// <summary>
        /// Stays null until spawning has ended; e.g. spawnEndTime 10 and Util.time 13.5 give 3.5.
        /// </summary>
        public float? timeAfterSpawnEnd => spawnEndTime == null ? null : Util.time - spawnEndTime;
        public float timeAfterStart => Util.time - startTime;
        public bool isSpawnEnded => spawnEndTime != null;

        private bool AnySpawnerSpawning()
        {
            foreach (var spawner in spawners.EmptyIfNull())
            {
                if (spawner.isSpawning)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Spawners flagged ignoreRunningCheck and the optional excluded spawner never keep the
        /// battle alive; CheckToEnd calls this with no exclusion.
        /// </summary>
        public bool AnySpawnerRunning(Spawner ignoreCheckSpawner = null)
        {
            foreach (var spawner in spawners.EmptyIfNull())
            {
                if (!spawner.ignoreRunningCheck && spawner != ignoreCheckSpawner && spawner.isRunning)
                    return true;
            }

            return false;
        }

        public bool AnyLivingEliteOrBossInStage() => GetLivingMonstersInStage(m => m.IsType(ConfigIds.type_Elite) || m.IsType(ConfigIds.type_Boss))?.Any() == true;
        /// <summary>
        /// Lazily yields living monsters of the stage. It skips reaper-type and supply-box entries,
        /// then applies filter, then drops null or dead ones.
        /// </summary>
        public IEnumerable<Character> GetLivingMonstersInStage(Func<Character, bool> filter = null)
        {
            foreach (var m in (stage?.monsters).EmptyIfNull())
            {
                if (m?.IsType(ConfigIds.type_Reaper) == true)
                    continue;

                if (m?.isSupplyBox == true)
                    continue;

                if (filter != null && !filter(m))
                    continue;

                if (m != null && !m.isDied)
                    yield return m;
            }
        }

        public bool CheckToEnd()
        {
            return !this.AnySpawnerRunning();
        }

        private System.Collections.IEnumerator Routine()
        {
            while (true)
            {
                onUpdate?.Invoke();

                if (checkCanUpdateBattleTime == null || checkCanUpdateBattleTime())
                {
                    this.battleTime += Time.deltaTime;
                }

                foreach (var spawner in spawners.EmptyIfNull())
                {
                    // Reassigned on every frame so each spawner always works against this battle's
                    // stage.
                    spawner.stage = stage;
                    spawner.Update();
                }

                // Set only once, on the first frame where no spawner is spawning, so isSpawnEnded
                // never turns back to false during the run.
                if (spawnEndTime == null && !AnySpawnerSpawning())
                {
                    spawnEndTime = Util.time;
                }

                if (CheckToEnd())
                {
                    // End stops this coroutine and clears the handle; the break then leaves the
                    // loop so no further frame is yielded.
                    this.End();
                    break;
                }

                yield return null;
            }
        }

        public bool isCancelled { get; private set; }

        /// <summary>
        /// Sets isCancelled before calling End so onEnd handlers can tell a cancelled battle from a
        /// finished one. An already ended battle is left as it is.
        /// </summary>
        public void Cancel()
        {
            if (isEnded)
                return;

            isCancelled = true;
            this.End();
        }

        /// <summary>
        /// Repeated calls do nothing. It stops the coroutine if one exists and ends each non-null
        /// spawner, and it sets isEnded before onEnd so handlers see the battle as ended.
        /// </summary>
        public void End()
        {
            if (isEnded)
                return;

            if (this.coroutine != null)
                stage.StopCoroutine(this.coroutine);

            this.coroutine = null;
            this.spawners.EmptyIfNull().Foreach(x => x?.End());

            isEnded = true;
            onEnd?.Invoke();
        }

        private Coroutine coroutine;
    }
}
