/*
 * Spawns characters into a stage over time and tracks the ones still alive. Each Update call first
 * checks whether spawning has stopped; if it has, Update waits until no tracked characters remain
 * and then calls End, otherwise UpdateSpawn spawns at the set interval while staying under the
 * live-character cap. Spawn picks a position, creates the character and registers it and its sub
 * characters in the tracked list. Entries leave that list when a character is destroyed. Spawning
 * stops once spawnedCount reaches totalSpawnCount, unless the spawner is endless.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{

    /// <summary>
    /// 敌人生成器
    /// </summary>
    public class Spawner
    {
        public string characterId;
        public int totalSpawnCount;
        public Func<bool> checkIsEndless;
        public Action<Character> onSpawn;
        public GroupedStringList initialItemIds;
        public Stage stage;

        /// <summary>
        /// 角色生成的位置，若不指定则随机生成在地图上
        /// </summary>
        public Func<Vector3?> getSpawnPosition;
        /// <summary>
        /// 随机位置在指定坐标附近，指定的位置由`getSpawnPosition`决定
        /// </summary>
        public float? randomRadius;
        /// <summary>
        /// 是否无视生成器正在运行中的判定
        /// </summary>
        public bool ignoreRunningCheck;
        /// <summary>
        /// 生成间隔
        /// </summary>
        public Func<float> getSpawnInterval;
        /// <summary>
        /// 生成器是否可以生成
        /// </summary>
        public Func<bool> checkCanSpawn;
        public Action onEnd;
        float lastSpawnTime;

        public ConfigAccessor characterConfig => Util.GetConfig(characterId, true);
        public bool isEndless => checkIsEndless?.Invoke() ?? false;
        public bool isBoss => characterConfig?.IsType(ConfigIds.type_Boss) ?? false;
        public bool isMob => characterConfig?.IsType(ConfigIds.type_Mob) ?? false;
        public bool isElite => characterConfig?.IsType(ConfigIds.type_Elite) ?? false;
        public bool isReaper => characterConfig?.IsType(ConfigIds.type_Reaper) ?? false;
        /// <summary>
        /// 是否正在生成
        /// </summary>
        public bool isSpawning => !isSpawnEnded;
        /// <summary>
        /// 发出的敌人数量（包括死亡的）
        /// </summary>
        public int spawnedCount { get; private set; }
        /// <summary>
        /// 死亡敌人的数量
        /// </summary>
        public int diedCount { get; private set; }
        /// <summary>
        /// 生成间隔
        /// </summary>
        public float spawnInterval => getSpawnInterval?.Invoke() ?? 0.3f;
        /// <summary>
        /// 生成器是否可以生成
        /// </summary>
        public bool canSpawn => checkCanSpawn == null || checkCanSpawn();
        /// <summary>
        /// 生成器是否生成完了
        /// </summary>
        public bool isEnded { get; private set; }
        public bool isSpawnEnded { get; private set; }
        float? firstSpawnTime;
        public bool isRunning => !isEnded;
        public Action onStart;

        /// <summary>
        /// Falls back in order: first the callback's result, then initialMaxExistingCount, then 20.
        /// A callback that returns null also falls through to the next value.
        /// </summary>
        public int finalMaxExistingCount => getMaxExistingCount?.Invoke() ?? initialMaxExistingCount ?? 20;

        /// <summary>
        /// 刷出的角色
        /// </summary>
        List<Character> _existingCharacters = new();
        public Action onEndSpawn;
        float lastCharacterDestroyTime;
        public System.Func<int?> getMaxExistingCount;
        public int? initialMaxExistingCount;
        public IReadOnlyCollection<Character> existingCharacters => _existingCharacters;
        public int existingCharacterCount => _existingCharacters?.Count ?? 0;
        public bool hasExistingCharacter => existingCharacterCount > 0;
        /// <summary>
        /// Keeps only tracked characters that are neither null nor dead and whose active flag is
        /// set.
        /// </summary>
        public IEnumerable<Character> existingActiveCharacters => existingCharacters?.Where(x => !Util.IsNullOrDied(x) && x.GetActiveSelf()) ?? Enumerable.Empty<Character>();
        public bool hasExistingActiveCharacter => existingActiveCharacters?.Any() ?? false;

        /// <summary>
        /// Stays 0 until the first successful Spawn sets firstSpawnTime.
        /// </summary>
        public float timeSinceFirstSpawn => firstSpawnTime != null ? Time.time - (float)firstSpawnTime : 0;

        public void AddInitialItem(string itemId, float count)
        {
            initialItemIds ??= new();
            initialItemIds.Add(itemId, count);
        }
        /// <summary>
        /// 验证刷出来的角色是否还在这个列表中
        /// </summary>
        void ValidateExistingCharacters()
        {
            // Iterates backwards so RemoveAt does not shift unvisited elements and skip one.
            for (int i = _existingCharacters.Count - 1; i >= 0; i--)
            {
                var x = _existingCharacters[i];
                if (x == null || x.isDied)
                {
                    _existingCharacters.RemoveAt(i);
                }
            }
        }
        public float startTime { get; set; }
        public void Start()
        {
            startTime = Time.time;

            onStart?.Invoke();
        }

        public void Update()
        {
            if (isEnded)
                return;

            // Once spawning has stopped, null or dead entries are pruned every 60th frame, so a
            // character that died without being destroyed cannot keep the spawner from ending.
            if (isSpawnEnded && Time.frameCount % 60 == 0)
                ValidateExistingCharacters();

            // End fires only after every tracked character, sub characters included, has left the
            // list.
            if (isSpawnEnded && !hasExistingCharacter)
            {
                End();
                return;
            }
            UpdateSpawn();
        }

        void UpdateSpawn()
        {
            // An endless spawner ignores totalSpawnCount. In the code shown, isSpawnEnded is never
            // reset.
            if (spawnedCount >= totalSpawnCount && !isEndless)
                isSpawnEnded = true;
            if (isSpawnEnded)
            {
                EndSpawn();
                return;
            }
            if (!canSpawn)
                return;
            var maxExistingCount = finalMaxExistingCount;
            var factor = (existingCharacters?.Count ?? 0) / (float)maxExistingCount;
            var spawnInterval = this.spawnInterval;
            // Only for intervals under 0.01 can more than one spawn happen per update. For
            // example, 10 of 20 existing gives factor 0.5 and Lerp returns 2. Factor 0.4 gives
            // 1.8, which truncates to 1. A full cap (factor 1) gives 3.
            int interval = spawnInterval < 0.01f ? (int)Mathf.Lerp(1, 3, factor) : 1;

            // lastSpawnTime is written from Util.time in Spawn, so both sides use the same clock.
            // It starts at 0.
            if (Util.time - lastSpawnTime < spawnInterval)
                return;

            // Each pass rechecks the cap because Spawn adds to the list.
            for (int i = 0; i < interval; i++)
                if (existingCharacters?.Count < finalMaxExistingCount)
                    Spawn(spawnInterval);
        }

        public float endSpawnTime { get; private set; }
        public bool isEndedSpawn { get; private set; }
        void EndSpawn()
        {
            // UpdateSpawn keeps calling EndSpawn each frame while characters remain, so this guard
            // makes onEndSpawn fire once.
            if (isEndedSpawn)
                return;

            isEndedSpawn = true;
            endSpawnTime = Time.time;
            onEndSpawn?.Invoke();
        }
        public float endTime { get; private set; }
        public void End()
        {
            if (isEnded)
                return;
            isEnded = true;
            // onEnd runs before endTime is assigned, so handlers reading endTime still see its
            // earlier value.
            onEnd?.Invoke();
            endTime = Time.time;
        }

        public Player player => Util.player;
        public PlayerCharacter playerCharacter => player?.character;

        /// <summary>
        /// 刷出角色
        /// </summary>
        void Spawn(float effectDuration)
        {
            var pos = getSpawnPosition?.Invoke();
            // The offset is a normalized direction in the XZ plane, so the point lies exactly
            // randomRadius away rather than anywhere inside that circle. Without a position, a
            // random point inside stage.bounds is used with Y set to 0.
            var spawnPos = pos != null ? (Vector3)pos + UnityEngine.Random.insideUnitSphere.SetY(0).normalized * (randomRadius ?? 0) : stage.bounds.GetRandomPoint().SetY(0);

            spawnPos = stage.ClampPosition(spawnPos);

            // On a null result nothing changes, including lastSpawnTime, so the next update tries
            // again.
            var elem = Util.GetConfigRandomInPoolOrSelf(characterId, null, null, true);
            if (elem == null)
                return;

            // Registers a character and, through onCreatedSubCharacter, the sub characters it
            // creates. Sub characters count toward the cap and delay End, but they do not increase
            // spawnedCount.
            void SetupSpawn(Character cha)
            {
                _existingCharacters.Add(cha);
                cha.onDestroy.AddListener(() =>
                {
                    _existingCharacters.Remove(cha);
                    lastCharacterDestroyTime = Time.time;
                });
                cha.AddItems(initialItemIds);
                cha.onCreatedSubCharacter.AddListener(SetupSpawn);
                onSpawn?.Invoke(cha);
            }

            var character = stage.CreateEntity<Character>(elem.id, spawnPos);

            // A failed creation leaves the counters and timers untouched.
            if (character == null)
                return;
            // The spawn effect lasts as long as the current spawn interval.
            character.ShowSpawnEffect(0, effectDuration);
            SetupSpawn(character);
            spawnedCount++;
            lastSpawnTime = Util.time;
            firstSpawnTime ??= Time.time;
        }

        public override string ToString()
        {
            // For example, 5 live characters with a cap of 20 gives "config:(5/20)".
            return $"{characterConfig}:({existingCharacterCount}/{finalMaxExistingCount})";
        }
    }
}
