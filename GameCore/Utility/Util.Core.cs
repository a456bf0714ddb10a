/*
 * Gathers static shortcuts and helpers used across the game: accessors for the running app, game,
 * player and managers, config lookup and pool queries, rate limiting, experience and number-range
 * math, coroutine UI fades, item drops and reward boxes, spatial search, redeem-code encoding,
 * counting dictionaries and effect spawning. Most accessors prefer a type's static main instance
 * and otherwise fall back to the field held by the app or game, chaining with null-conditional
 * operators so they yield null or a default before those objects exist. Shared state lives
 * elsewhere: the config name lookup is kept in the config manager's cache and rate-limit
 * timestamps on the game object. A few members, such as the appSettings setter, Unlock and
 * LimitRateInvoke, dereference app or game directly and need them to exist first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Febucci.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace GameCore
{
    public static partial class Util
	{
        private static PointerEventData _uiRaycastPointerBuffer;

		#region Quick Access

		public static App app => App.main;
		public static PersistentPlayerData persistentPlayerData => app?.persistentPlayerData;
		/// <summary>
		/// Uses Game.main when it is set, otherwise the game owned by the app; null only when both
		/// are missing.
		/// </summary>
		public static Game game => Game.main != null ? Game.main : app?.game;
        public static Player player => Player.main != null ? Player.main : game?.player;
		public static Inventory playerInventory => player?.inventory;
		public static PlayerCharacter playerCharacter => player?.character;
		public static ConfigManager configManager => ConfigManager.main != null ? ConfigManager.main : app?.configManager;
		public static AssetManager assetManager => AssetManager.main != null ? AssetManager.main : app?.assetManager;
		public static InputManager inputManager => InputManager.Instance;
        public static Stage stage => game?.stage;
        public static PlayerCamera playerCamera => player?.cam;
		public static Camera uiCamera => uiRoot?.uiCamera;
		public static UIRoot uiRoot => app?.uiRoot;
		public static UIHud uiHud => UIHud.main;
        public static Tester tester => Tester.main;
		public static AgsSteamManager steamManager => AgsSteamManager.Instance;
		public static TypeManager typeManager => app?.typeManager;
		public static ScriptManager scriptManager => app?.scriptManager;
		public static AudioManager audioManager => Singleton<AudioManager>.Instance;
		public static UIPopupMenu uiPopupMenu => uiHud?.uiPopupMenu;
		public static AppConfig appConfig => AppConfig.main;
		/// <summary>
		/// One shared instance; Log prefixes the message with its tag in brackets, so tag "Save"
		/// and message 42 log as "[Save] 42".
		/// </summary>
		public static readonly Logger logger = new();

		public sealed class Logger
		{
			public void Log(string tag, object message) => AgsUtil.Log($"[{tag}] {message}");
		}

        public static AppSettingsData appSettings
        {
            get => app?.settings;
            // The setter has no null guard, unlike the getter, so assigning before the app exists
            // throws.
            set => app.settings = value;
        }

        #endregion

		#region Current Info

		/// <summary>
		/// Both fall back to 0 and false when no game is running, so callers outside a battle need
		/// no null check.
		/// </summary>
		public static float battleTime => game?.battleTime ?? 0;
		public static bool isBattling => game?.isBattling ?? false;

		public static float time => Time.time;
		public static float deltaTime => Time.deltaTime;
		public static float fixedDeltaTime => Time.fixedDeltaTime;
		public static int frameCount => Time.frameCount;
		/// <summary>
		/// A timeScale of zero or below counts as paused.
		/// </summary>
		public static bool isPaused => Time.timeScale <= 0;
        /// <summary>当前所处的关卡数, 同时也意味着可选难度数</summary>
        public static int currentStageNumber => game?.currentStageNumber ?? 0;
        /// <summary>当前是否为调试状态或打开MOD, 若不是, 则为正式游戏状态</summary>
		public static bool isDebugging => IsDebugging();

        /// <summary>
        /// The demo check runs first, so a demo build reports false even inside the editor;
        /// otherwise any of develop stage, an enabled user mod or the editor is enough.
        /// AppConfig.main must exist, since developmentStage is read without a null guard here.
        /// </summary>
        private static bool IsDebugging()
        {
            if (isDemoVersion) return false;
            return (appConfig.developmentStage == DevelopmentStage.Develop) || (assetManager?.hasUserModEnabled ?? false) || Application.isEditor;
        }
		#endregion

		#region Account & Achievement

		public static string playerNickname => player?.nickname;
		/// <summary>
		/// Calls the platform manager directly, so it requires that singleton to exist.
		/// </summary>
		public static ulong userId => AgsSteamManager.Instance.GetUserId();

		#endregion

		#region Development Stage Check Methods

		/// <summary>是否为发行版本</summary>
        public static bool isReleaseVersion => appConfig.developmentStage == DevelopmentStage.Release;
		/// <summary>是否为发行版本或调试状态</summary>
		public static bool isReleaseVersionOrDebugging => isReleaseVersion || isDebugging;
        /// <summary>
        /// The null-conditional read means a missing AppConfig gives false for these checks, and
        /// null for the two version strings.
        /// </summary>
        public static bool isDemoVersion => appConfig?.developmentStage == DevelopmentStage.Demo;
        public static bool isPlaytest => appConfig?.developmentStage == DevelopmentStage.Playtest;
        public static string appVersionCode => appConfig?.versionCode;
        public static string fullAppVersionCode => appConfig?.fullVersionCode;

        #endregion

		#region Platform Methods

        public static bool isStandalonePlatformOrEditor => ApplicationExtension.isStandalonePlatformOrEditor;

		#endregion

        #region Input Methods

        /// <summary>最近一次输入是否来自键盘鼠标, 否则则可能是手柄、触屏等</summary>
        public static bool isUsingKeyboardOrMouse => inputManager.lastInputDeviceIsKeyboardOrMouse;

		#endregion

        #region Network Service

        public static string qqChannelUrl => "https://pd.qq.com/s/example?b=5";

        #endregion

        #region Value Extensions

        /// <summary>
        /// A missing key starts from 0, so on {a: 2}, Plus("a", 3) stores 5 and Plus("b", 1) adds b
        /// = 1.
        /// </summary>
        public static void Plus(this Dictionary<string, double> dict, string key, double v)
        {
            double v0 = dict?.TryGetValue(key) ?? 0;
            dict[key] = v0 + v;
        }

        public static string talentPointIconRichText => ValueExtension.AddRichTagSpriteName(BuiltinSpriteIds.ui_talentPoint);
		public static string expIconRichText => ValueExtension.AddRichTagSpriteName(BuiltinSpriteIds.ui_exp);
        /// <summary>
        /// Null when the money item config cannot be found.
        /// </summary>
        public static string moneyIconRichText => moneyConfig?.iconRichText;

        public static string FormatCount(double value, int digits = 2) => ValueExtension.FormatCount(value, digits);

        #endregion

		#region Unlock Methods

        /// <summary>
        /// Reads the app's local unlocked set; requires app to exist.
        /// </summary>
        public static bool IsUnlocked(string itemId)
        {
            return app.unlockedItemIds.Contains(itemId);
        }

        public static void Unlock(string itemId)
        {
            app.unlockedItemIds.Add(itemId);
        }

        public static bool IsUnlockedAchievement(string itemId)
        {
            return AgsSteamManager.Instance?.IsAchievementUnlocked(itemId) ?? false;
        }

        /// <summary>
        /// Records the id in the same local set that IsUnlocked reads, then reports it to the
        /// platform and logs it, so IsUnlocked(id) becomes true as well while IsUnlockedAchievement
        /// keeps asking the platform.
        /// </summary>
        public static void UnlockAchievement(string itemId)
		{
			app.unlockedItemIds.Add(itemId);
			AgsSteamManager.Instance.UnlockAchievement(itemId);
            AgsUtil.Log($"UnlockAchievement: {itemId}");
		}

        public static void AddDiscoveredItem(Item item) => AddDiscoveredItem(item?.id);

        public static void AddDiscoveredItem(ConfigAccessor config) => AddDiscoveredItem(config?.id);

        /// <summary>
        /// Null ids are ignored and a missing app or set makes the call do nothing.
        /// </summary>
        public static void AddDiscoveredItem(string itemId)
        {
            if (itemId != null) app?.discoveredItemIds?.Add(itemId);
        }
        #endregion

        #region Config Utils

        /// <summary>
        /// Shortcut: a list with exactly one group whose key equals poolId matches without any
        /// config lookup. Otherwise poolId is resolved as a config (logging an error if absent) and
        /// that config decides membership; no config means false.
        /// </summary>
        public static bool IsInAnyPool(string poolId, GroupedStringList poolList)
        {
            if (poolList == null) return false;
            if (poolList.groupCount == 1)
            {
                if (poolId == poolList[0].key) return true;
            }
            return GetConfig(poolId, true)?.IsInAnyPool(poolList) ?? false;
        }

        /// <summary>按id查找配置, 找不到时按名字查找</summary>
        public static ConfigAccessor GetConfig(string idOrName, bool logError = true)
        {
            var manager = configManager;
            // First tries a direct id lookup with logging off, so a successful name fallback never
            // logs.
            var config = manager?.GetConfig(idOrName, false);
            if (config == null && idOrName != null && manager != null)
            {
                // On an id miss, builds a name-to-config dictionary from all configs once and
                // stores it in the manager's cache under the key "GetConfig"; later misses reuse
                // the cached dictionary instead of scanning again.
                var nameDict = manager.GetCache<Dictionary<string, ConfigAccessor>>(nameof(GetConfig))
                    ?? manager.SetCache(manager.GetConfigs().ToDictionarySafe(x => x.name, x => x, false), nameof(GetConfig));
                config = nameDict.TryGetValue(idOrName);
            }
            // Logs only when both the id and the name lookup failed and logging was requested.
            if (config == null && logError)
                Debug.LogError("没有找到配置, id:{0}".L().TryFormat(idOrName));
            return config;
        }

        /// <summary>
        /// Yields an empty sequence rather than null when no config manager exists.
        /// </summary>
        public static IEnumerable<ConfigAccessor> GetConfigs() => configManager?.GetConfigs() ?? Enumerable.Empty<ConfigAccessor>();

        /// <summary>某类型下的所有非抽象配置</summary>
        public static IEnumerable<ConfigAccessor> GetConfigs(string typeId, bool checkAppear = false, int? stageNumber = null, Func<ConfigAccessor, bool> filter = null)
            => GetNonAbstractDerivedConfigs(GetConfig(typeId, false)).Where(x => CheckConfig(x, checkAppear, stageNumber, filter));

        /// <summary>
        /// Same query as the overload above with the arguments reordered and no stage number.
        /// </summary>
        public static IEnumerable<ConfigAccessor> GetConfigs(string typeId, Func<ConfigAccessor, bool> filter, bool checkAppear) => GetConfigs(typeId, checkAppear, null, filter);

        /// <summary>
        /// Forwards with no stage number; appearance checks stay on by default in the target
        /// overload.
        /// </summary>
        public static IEnumerable<ConfigAccessor> GetConfigsInPool(string poolId, Func<ConfigAccessor, bool> filter = null) => GetConfigsInPool(poolId, null, filter);

        /// <summary>池中所有可出现的非抽象配置; 池可以是id, 类型, 标签, 共鸣或稀有度</summary>
        public static IEnumerable<ConfigAccessor> GetConfigsInPool(string poolId, int? stageNumber, Func<ConfigAccessor, bool> filter, bool checkAppear = true)
            => poolId == null ? Enumerable.Empty<ConfigAccessor>() : GetConfigs().Where(x => x.IsInPool(poolId) && CheckConfig(x, checkAppear, stageNumber, filter));

        /// <summary>
        /// Draws one config from the filtered pool, weighted by finalRandomWeight; a null random is
        /// passed straight to GetRandomElementByWeight.
        /// </summary>
        public static ConfigAccessor GetConfigRandomInPool(string poolId, Func<ConfigAccessor, bool> filter = null, System.Random random = null, bool checkAppear = true)
            => GetConfigsInPool(poolId, null, filter, checkAppear).GetRandomElementByWeight(x => x.finalRandomWeight, random);

        /// <summary>非抽象配置返回自身, 否则在池中随机, 池为空时返回自身</summary>
        public static ConfigAccessor GetConfigRandomInPoolOrSelf(string id, Func<ConfigAccessor, bool> filter = null, System.Random random = null, bool checkAppear = false)
        {
            // A concrete id returns its own config. An abstract id, or an id with no config, is
            // treated as a pool and drawn from by weight; if that draw gives null the abstract
            // config itself (or null for an unknown id) is returned.
            var config = GetConfig(id, false);
            if (config != null && !config.isAbstract)
                return config;
            return GetConfigRandomInPool(id, filter, random, checkAppear) ?? config;
        }

        /// <summary>稀有度按 order 排序后的第 index 个</summary>
        public static ConfigAccessor GetRarityByIndex(int index) => GetConfig(ConfigIds.type_Rarity, false)?.derivedConfigs?.ElementAtOrDefault(index);

        /// <summary>
        /// Looked up again on each access, without logging.
        /// </summary>
        public static ConfigAccessor moneyConfig => GetConfig(ConfigIds.item_moneyItem, false);

        #endregion

        #region Misc Utils

        /// <summary>调用频率限制器检查, 未超出限制时记录本次调用并返回true, 否则返回false; 会自动清理时间窗口外的历史条目</summary>
        /// <param name="invokeId">本次调用的唯一标识id, 不能为<c>null</c>, 且应确保和其他不同调用点不会重复, 否则相互之间会互相影响频率限制的判断</param>
        /// <param name="timeWindow">时间窗口秒长, 调用频率限制在此秒长内, 应大于等于0, 不为有限数值时视作无限</param>
        /// <param name="maxCount">时间窗口内允许的最大调用次数, 达到时返回false; 应大于等于0</param>
        public static bool LimitRateInvoke(object invokeId, float timeWindow, int maxCount)
        {
            // Each invokeId gets its own timestamp queue on the game, created on first use, so
            // game must exist. Scaled Time.time is used, so paused time does not age entries.
            // Example with timeWindow 1 and maxCount 3: calls at 0, 0.2 and 0.5 pass, a call at
            // 0.9 fails, and at 1.3 the entries at 0 and 0.2 are dropped and the call passes.
            var queue = game.limitRateQueueDict.GetOrSetNew(invokeId);
            float currentTime = Time.time;
            // Strict comparison keeps an entry exactly timeWindow old; with an infinite window
            // nothing is ever dropped.
            while (queue.Count > 0 && currentTime - queue.Peek() > timeWindow)
            {
                queue.Dequeue();
            }
            // Rejected calls are not recorded, so they do not extend the limit; maxCount 0 always
            // rejects.
            if (queue.Count >= maxCount) return false;
            queue.Enqueue(currentTime);
            return true;
        }

        public static float GetScaleByPixelsPerUnit(Sprite sprite)
        {
            // Scale relative to a 32 pixels-per-unit baseline: a 64 ppu sprite gives 2, a null
            // sprite gives 1.
            return (sprite?.pixelsPerUnit ?? 32) / 32f;
        }

        /// <summary>
        /// Without a game, falls back to an unseeded System.Random, so results are not reproducible
        /// then.
        /// </summary>
        public static System.Random CreateRandom(string key) => game?.CreateRandom(key) ?? new System.Random();

        /// <summary>同一关卡内同一 id 共用的随机数</summary>
        public static System.Random GetOrCreateRandomForStage(string id) => game?.GetOrCreateRandom($"{id}/{currentStageNumber}") ?? new System.Random();

        /// <summary>
        /// Assigns and fires onChanged only when the default equality comparer sees a difference,
        /// and the field is already updated when the callback runs.
        /// </summary>
        public static void Change<T>(ref T field, T value, AgsAction<T> onChanged)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            onChanged?.Invoke(value);
        }

        /// <summary>
        /// Null when the asset manager is missing.
        /// </summary>
        public static Sprite GetSprite(string id, bool logError = true) => assetManager?.Sprite.Get(id, logError);

        /// <summary>
        /// Looks up the field script by id and initializes it with the object and value; an unknown
        /// id or missing manager does nothing.
        /// </summary>
        public static void InvokeFieldScript<T>(string fieldId, T obj, object value = null)
            => Singleton<ScriptManager>.Instance?.fieldScripts?.TryGetValue(fieldId)?.TryInit(obj, value);

        public static bool IsBorderCollider(Collider co)
        {
            // Border colliders are recognized purely by their object name matching the stage's
            // border name.
            return (co != null) && (co.name == Stage.borderColliderName);
        }

        /// <summary>
        /// The integer part picks a character by order and the fractional part scales that
        /// character's maxLevel: 2.5 with maxLevel 10 gives character order 2 and level 5. An
        /// unknown order gives a null character and level 0.
        /// </summary>
        public static (ConfigAccessor, int) ChapterToCharacterAndLevel(double chapter)
        {
            int order = (int)chapter;
            var character = configManager?.characterOrderToConfig?.TryGetValue(order);
            int level = (int)((chapter % 1) * (character?.maxLevel ?? 0));
            return (character, level);
        }

        /// <summary>
        /// The id defaults to the calling member's name, so a property named "hpBar" looks for a
        /// child "hpBar" and a core prefab "hpBar". Order: cached value, existing child, then a
        /// cloned prefab parented under self. The "(Clone)" suffix is stripped so later Find calls
        /// with the same name hit the child. A missing prefab returns default and leaves the cache
        /// null, so the next call tries again.
        /// </summary>
        public static T FindChildOrCreateFromCorePrefab<T>(this Component self, ref T cache, [System.Runtime.CompilerServices.CallerMemberName] string id = null) where T : Component
        {
            if (cache != null) return cache;
            var tsm = self.transform.Find(id);
            if (tsm != null)
            {
                return cache = tsm.GetOrAddComponent<T>();
            }
            var prefab = assetManager.CorePrefab.Get(id, false);
            if (prefab == null) return default;
            var obj = prefab.Clone();
            obj.name = obj.name.Replace("(Clone)", "");
            obj.transform.SetParent(self.transform);
            return cache = obj.GetOrAddComponent<T>();
        }

        #endregion

        #region Math Utils

        /// <summary>
        /// Unclamped, so t outside 0..1 extrapolates: Lerp(10, 20, 1.5) is 25.
        /// </summary>
        public static double Lerp(double a, double b, double t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Both bounds are inclusive.
        /// </summary>
        public static bool IsInRange(int v, int min, int max) => v >= min && v <= max;

        public static float RandomRangeFloat(float min, float max) => Random.Range(min, max);

        /// <summary>XZ 平面上的方向角 (弧度)</summary>
        public static float DirectionToAngle2D(Vector3 dir) => Mathf.Atan2(dir.z, dir.x);

        /// <summary>解析 "min~max", "min~", "~max" 或单个数值</summary>
        public static bool TryParseNumberRange(string str, out double min, out double max, out bool isRange)
        {
            // Open ends default to infinities, so a missing side leaves that side unbounded.
            min = double.NegativeInfinity;
            max = double.PositiveInfinity;
            var parts = str?.Split('~');
            // Exactly one '~' makes a range; more than one, or a null string, fails.
            isRange = parts?.Length == 2;
            if (parts == null || parts.Length > 2) return false;
            if (!isRange)
            {
                // Single values parse with invariant culture and thousands separators, so "1,000"
                // gives min = max = 1000.
                if (!double.TryParse(str.Trim(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min)) return false;
                max = min;
                return true;
            }
            var a = parts[0].Trim();
            var b = parts[1].Trim();
            // "~" alone fails; "5~" gives 5..+inf and "~10" gives -inf..10. A side that fails to
            // parse makes the whole call return false.
            if (a.Length == 0 && b.Length == 0) return false;
            return (a.Length == 0 || double.TryParse(a, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out min)) && (b.Length == 0 || double.TryParse(b, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out max));
        }

        /// <summary>
        /// Inclusive on both ends; an unparseable range always yields false.
        /// </summary>
        public static bool TryParseAndCheckNumberInRange(string range, double value)
            => TryParseNumberRange(range, out var min, out var max, out _) && value >= min && value <= max;

        /// <summary>加经验并升级, 满级后多出的经验不计入, 作为 unusedExp 返回</summary>
        public static void IncreaseExp(int level, double exp, double deltaExp, int maxLevel, out int newLevel, out double newExp, out double unusedExp)
        {
            newLevel = level;
            newExp = exp + deltaExp;
            unusedExp = 0;
            // Spends exp level by level while below maxLevel. If each level needs 100: level 1,
            // exp 50, delta 180 gives 230, then level 2 with 130, then level 3 with 30.
            while (newLevel < maxLevel && newExp >= GameFormulas.GetLevelupExp(newLevel))
            {
                newExp -= GameFormulas.GetLevelupExp(newLevel);
                newLevel++;
            }
            // At max level the leftover is returned as unusedExp but capped at deltaExp, so exp
            // already stored before the call stays. Example with maxLevel 3: level 3, exp 20,
            // delta 10 gives 30, unusedExp 10 and newExp 20.
            if (newLevel >= maxLevel && newExp > 0)
            {
                unusedExp = Math.Min(newExp, deltaExp);
                newExp -= unusedExp;
            }
        }

        /// <summary>IncreaseExp 的逆运算</summary>
        public static void DecreaseExp(int level, double exp, double deltaExp, out int newLevel, out double newExp)
        {
            newLevel = level;
            newExp = exp - deltaExp;
            // Borrows exp from lower levels using the same per-level cost as IncreaseExp. If each
            // level needs 100: level 2, exp 30, minus 80 gives -50, then level 1 with 50.
            while (newExp < 0 && newLevel > 0)
            {
                newLevel--;
                newExp += GameFormulas.GetLevelupExp(newLevel);
            }
            // At level 0 a remaining deficit is clamped to 0 instead of going negative.
            newExp = Math.Max(newExp, 0);
        }

        #endregion

        #region UI Animation

        /// <summary>播放UI动画 (Vector2版), 会先激活物体, 然后根据线性插值将物体的某个Vector2值从起始值移动到指定值</summary>
        /// <param name="obj">要播放动画的物体, 播放后会保证处于激活状态</param>
        /// <param name="duration">动画持续时间</param>
        /// <param name="getValue">获取当前值的委托</param>
        /// <param name="setValue">设置值的委托</param>
        public static IEnumerator AnimateUIVector2<TObj>(TObj obj, float duration, Vector2 startValue, Func<TObj, Func<TObj, Vector2>, Vector2> getInitialValue, Func<TObj, Vector2> getValue, Action<TObj, Vector2> setValue) where TObj : Component
        {
            // This wrapper is not an iterator, so getInitialValue runs immediately when the method
            // is called, not when the coroutine starts.
            return AnimateUI(obj, duration, startValue, getInitialValue(obj, getValue), setValue, Vector2.Lerp);
        }

        /// <summary>播放UI动画 (float版), 会先激活物体, 然后根据线性插值将物体的某个float值从起始值移动到指定值</summary>
        /// <param name="obj">要播放动画的物体, 播放后会保证处于激活状态</param>
        /// <param name="duration">动画持续时间</param>
        /// <param name="getValue">获取当前值的委托</param>
        /// <param name="setValue">设置值的委托</param>
        public static IEnumerator AnimateUIFloat<TObj>(TObj obj, float duration, float startValue, Func<TObj, Func<TObj, float>, float> getInitialValue, Func<TObj, float> getValue, Action<TObj, float> setValue) where TObj : Component
        {
            // As with the Vector2 wrapper, the end value is read at call time through
            // getInitialValue.
            return AnimateUI(obj, duration, startValue, getInitialValue(obj, getValue), setValue, Mathf.Lerp);
        }

        /// <summary>播放UI动画 (Vector2版), 会先激活物体, 然后根据线性插值将物体的某个Vector2值从起始值移动到指定值</summary>
        /// <param name="obj">要播放动画的物体, 播放后会保证处于激活状态</param>
        /// <param name="duration">动画持续时间</param>
        /// <param name="setValue">设置值的委托</param>
        public static IEnumerator AnimateUIVector2<TObj>(TObj obj, float duration, Vector2 startValue, Vector2 endValue, Action<TObj, Vector2> setValue) where TObj : Component
        {
            // Fixed start and end values; the work happens in AnimateUI once the returned
            // enumerator is run.
            return AnimateUI(obj, duration, startValue, endValue, setValue, Vector2.Lerp);
        }

        /// <summary>播放UI动画 (float版), 会先激活物体, 然后根据线性插值将物体的某个float值从起始值移动到指定值</summary>
        /// <param name="obj">要播放动画的物体, 播放后会保证处于激活状态</param>
        /// <param name="duration">动画持续时间</param>
        /// <param name="setValue">设置值的委托</param>
        public static IEnumerator AnimateUIFloat<TObj>(TObj obj, float duration, float startValue, float endValue, Action<TObj, float> setValue) where TObj : Component
        {
            // Passes Mathf.Lerp, which clamps t, though t is already within 0..1 in the loop.
            return AnimateUI(obj, duration, startValue, endValue, setValue, Mathf.Lerp);
        }

        /// <summary>播放UI动画, 会先激活物体, 然后根据线性插值将物体的某个float值从起始值移动到指定值</summary>
        /// <param name="obj">要播放动画的物体, 播放后会保证处于激活状态</param>
        /// <param name="duration">动画持续时间</param>
        /// <param name="setValue">设置值的委托</param>
        public static IEnumerator AnimateUI<TObj, TValue>(TObj obj, float duration, TValue startValue, TValue endValue, Action<TObj, TValue> setValue, Func<TValue, TValue, float, TValue> lerp, Func<float, float> lerpAlpha = null) where TObj : Component
        {
            // Uses unscaled time, so the animation still advances while the game is paused with
            // timeScale 0. Because this is an iterator, activation and the start time happen only
            // when the coroutine begins.
            float startTime = Time.unscaledTime;
            obj.SetActive(true);
            // A CanvasGroup is added if missing and its alpha follows the eased t, so by default
            // this is also a fade-in from 0 to 1 unless lerpAlpha remaps it.
            var cg = obj.GetOrAddComponent<CanvasGroup>();
            while (Time.unscaledTime - startTime < duration)
            {
                float t = (Time.unscaledTime - startTime) / duration;
                // Sine ease in-out; the midpoint maps to itself, so with duration 0.4 at 0.2 s
                // both value and alpha sit at the halfway point.
                t = Easings.SineEaseInOut(t);
                cg.alpha = lerpAlpha?.Invoke(t) ?? t;
                TValue v = lerp(startValue, endValue, t);
                setValue?.Invoke(obj, v);
                yield return null;
            }
            // The loop exits before t reaches 1, so the exact end alpha and value are applied
            // here; a duration of 0 or less skips the loop and jumps straight to the end.
            cg.alpha = lerpAlpha?.Invoke(1) ?? 1;
            setValue?.Invoke(obj, endValue);
        }

        #endregion

        #region Item Drop Utils

        public static List<DroppedItem> DropItems(GroupedStringList kvs, Vector3 position)
        {
            return DropItems(kvs.Select(x => (x.key, x.count)), position);
        }

        public static List<DroppedItem> DropItems(IEnumerable<(string itemId, double count)> kvs, Vector3 position)
        {
            var list = new List<DroppedItem>();
            foreach (var pair in kvs.EmptyIfNull())
            {
                // Non-positive counts are skipped entirely.
                if (pair.count > 0)
                {
                    // Stackable items (stack size over 1, unlimited stack, or using the buff
                    // system) drop as one pickup carrying the full count.
                    if (GetConfig(pair.itemId)?.maxItemCountInSlot > 1 || GetConfig(pair.itemId)?.isInfiniteMaxItemCountInSlot == true || GetConfig(pair.itemId)?.isUseBuffSystem == true)
                    {
                        list.Add(DropItem(pair.itemId, pair.count, position));
                    }
                    else
                    {
                        // Other items drop one pickup per unit; the loop runs while i is below the
                        // count, so 2.5 yields three pickups.
                        for (int i = 0; i < pair.count; i++)
                        {
                            list.Add(DropItem(pair.itemId, 1, position));
                        }
                    }
                }
            }
            return list;
        }

        public static DroppedItem DropItem(string itemId, double count, Vector3 position)
        {
            // Creates a new Item instance for each drop.
            return DropItem(Item.Create(itemId), count, position);
        }
        
        public static DroppedItem DropItem(Item item, double count, Vector3 position, Action<DroppedItem> init = null)
        {
            // Scatters the drop within one unit horizontally by zeroing the y of a random point
            // inside the unit sphere.
            return DroppedItem.Create(item, count, position + Random.insideUnitSphere.SetY(0), init);
        }

        public static DroppedItem DropItemDelayPickup(Item item, double count, Vector3 position, Action<DroppedItem> init = null)
        {
            return DroppedItem.Create(item, count, position + Random.insideUnitSphere.SetY(0), (di) =>
            {
                // Pickup is blocked for one second of scaled time; this is set before the caller's
                // init runs, so init can override it.
                di.enablePickupTime = Time.time + 1f;
                init?.Invoke(di);
            });
        }

        /// <summary>
        /// Null when no stage exists.
        /// </summary>
        public static T CreateEntity<T>(string id, Vector3 position, Action<T> init = null) where T : Entity
            => stage?.CreateEntity(id, position, init);

        public static void CreateEntities(GroupedStringList ids, Vector3 center, float radius) => CreateEntities(ids, center, radius, false);

        public static void CreateEntitiesWithEffect(GroupedStringList ids, Vector3 center, float radius) => CreateEntities(ids, center, radius, true);

        static void CreateEntities(GroupedStringList ids, Vector3 center, float radius, bool withEffect)
        {
            foreach (var g in ids.EmptyIfNull())
            {
                for (int i = 0; i < g.count; i++)
                {
                    // Each unit spawns at its own random horizontal offset within radius of
                    // center; withEffect is forwarded to the stage.
                    stage?.CreateEntity<Entity>(g.key, center + (Random.insideUnitSphere * radius).SetY(0), withEffect);
                }
            }
        }

        /// <summary>给玩家金币, 并在玩家位置显示来源和数量</summary>
        public static void AddGold(string sourceId, double count)
        {
            var cha = playerCharacter;
            // Does nothing without a player character or for a zero or negative amount.
            if (cha == null || count <= 0) return;
            cha.AddItem(ConfigIds.item_moneyItem, count);
            // Floating text joins the source's icon, the money icon and the formatted amount; an
            // unknown source contributes nothing to the text.
            CreateFloatingText(cha.position, GetConfig(sourceId, false)?.iconRichText + moneyIconRichText + "+" + FormatCount(count), ThemeColors.yellow);
        }

        #endregion

        #region UI Text Utils & Config

        public static void SettleUpgradeStar(Item sourceItem, Item targetItem, SettleInfo settleInfo, int upgradeStarCount = 1)
        {
            int starFrom = targetItem.star;
            // Attempts upgradeStarCount upgrades but skips them once the star is maxed, so extra
            // attempts are lost silently.
            for (int i = 0; i < upgradeStarCount; i++)
            {
                if (!targetItem.isStarMax)
                {
                    targetItem.UpgradeStar(out _);
                }
            }
            var upgradeInfoText = FormatSettleInfo_UpgradeStar(starFrom, targetItem.star, targetItem.maxStar);
            // When the star goes to a different item than the source, that item's icon and name
            // are prefixed so the line shows which item was upgraded.
            if (sourceItem != targetItem)
            {
                upgradeInfoText = targetItem.iconRichTextAndDisplayName + " " + upgradeInfoText;
            }
            settleInfo.AddUIField(sourceItem.iconRichTextAndDisplayName, upgradeInfoText);
        }

        public static string FormatSettleInfo_UpgradeStar(int from, int to, int max)
        {
            // The localized template receives the star icons for the old and new star counts, each
            // drawn against the same maximum.
            return LocalizationUtil.Localize("升星了: {0} → {1}").TryFormat(Item.GetStarIconRichText(from, max), Item.GetStarIconRichText(to, max));
        }

        /// <summary>
        /// As a record, two sections with the same name compare equal.
        /// </summary>
        public record UISection(string name);

        /// <summary>界面中可以单独刷新的部分</summary>
        public static class UISectionNames
        {
            public static readonly UISection product = new("product");
        }

        public static string GroupedIdListToUIText(GroupedStringList list)
        {
            if (list == null) return null;
            // Each group renders as "icon name x count", joined with commas; unknown keys log a
            // config error and render with an empty name.
            return list.Select(x => $"{GetConfig(x.key)?.iconRichTextAndDisplayName}x{x.count}").JoinStrings(", ");
        }

        #endregion

        #region Spatial Calc

        public static Vector3 ConvertToWalkablePosition(Vector3 pos)
        {
            // Searches square rings of half-size 0 to 9 around pos in one-unit steps; ring 0 is
            // pos itself.
            for (int size = 0; size < 10; size++)
            {
                for (float x = -size; x <= size; x++)
                {
                    for (float z = -size; z <= size; z++)
                    {
                        // Only perimeter cells of each ring are tested, so each cell is checked
                        // once and nearer rings win.
                        if (x.Abs() == size || z.Abs() == size)
                        {
                            Vector3 offset = new Vector3(x, 0, z);
                            Vector3 candidatePos = pos + offset;
                            candidatePos = stage.ClampPosition(candidatePos);
                            if (!HasEntityAtPosition(candidatePos))
                            {
                                return candidatePos;
                            }
                        }
                    }
                }
            }
            // If the whole 19 by 19 area is occupied, falls back to the clamped original position.
            return stage.ClampPosition(pos);
        }

        static bool HasEntityAtPosition(Vector3 pos)
        {
            Vector3 rayOri = pos + Vector3.up * 10;
            // Casts a 0.2-radius sphere down from 10 units above for 9.5 units, stopping just
            // above pos, so ground at pos height is not hit; any collider in that column counts as
            // occupied.
            return Physics.SphereCast(rayOri, 0.2f, Vector3.down, out _, 9.5f);
        }

        #endregion

        #region Event Handlers

        public static void OpenUrlToStore()
        {
            AgsSteamManager.Instance.OpenUrlToStore();
        }

        public static void OpenShopUI(Action<UIShop> init = null, bool withTransition = true)
        {
            // Both paths open the shop and then run init; only the transition differs.
            if (withTransition)
            {
                OpenUIOverlayWithTransition<UIShop>(ui =>
                {
                    ui.OpenUI();
                    init?.Invoke(ui);
                });
                return;
            }
            OpenUIOverlay<UIShop>(ui =>
            {
                ui.OpenUI();
                init?.Invoke(ui);
            });
        }

        #endregion

        #region Wishlist Redeem

        /// <summary>
        /// Compared in UTC against a fixed end moment, so it is true only before that moment.
        /// </summary>
        public static bool isInActivityForRedeemCode => DateTime.UtcNow < new DateTime(2026, 2, 20, 11, 0, 0, DateTimeKind.Utc).AddDays(5);

        public static string EncryptWishlistRedeemCode(string plainText)
        {
            try
            {
                if (plainText == null) return null;
                // Offsets every character by a fixed amount, encodes the result as UTF-8 Base64,
                // then rotates the Base64 string right by one; null stays null.
                char[] chars = plainText.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] + 666);
                }
                plainText = new string(chars);
                var codeBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
                return codeBase64.Shift(1);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return plainText;
        }

        public static string DecryptWishlistRedeemCode(string encryptedText)
        {
            try
            {
                if (encryptedText == null) return null;
                // Undoes the steps in reverse order: rotate back first, since the rotation was
                // applied last, then Base64-decode, then remove the character offset.
                encryptedText = encryptedText.Shift(-1);
                var plainText = Encoding.UTF8.GetString(Convert.FromBase64String(encryptedText));
                char[] chars = plainText.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    chars[i] = (char)(chars[i] - 666);
                }
                return new string(chars);
            }
            catch (Exception ex)
            {
                // Invalid Base64 or other failures are logged rather than thrown.
                Debug.LogException(ex);
            }
            return encryptedText;
        }

        static string Shift(this string input, int shift)
        {
            if (string.IsNullOrEmpty(input)) return input;

            int len = input.Length;
            // Normalizes shift into 0..len-1 so negative shifts rotate left: "abcd" with 1 gives
            // "dabc", with -1 gives "bcda".
            int k = ((shift % len) + len) % len;

            if (k == 0) return input;

            return input.Substring(len - k) + input.Substring(0, len - k);
        }
        #endregion


        #region Misc

        /// <summary>
        /// Lazy iterator; a null array or null entries are skipped and nothing is read until
        /// enumeration.
        /// </summary>
        public static IEnumerable<T> TryConcatAll<T>(params IEnumerable<T>[] lists)
        {
            if (lists != null)
            {
                foreach (var list in lists)
                {
                    if (list == null) continue;
                    foreach (var item in list)
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>创建一个包含一个物品的物品盒</summary>
        public static void CreateRewardNpc(string itemId, double count, Vector3 center)
        {
            CreateRewardNpcs(new[] { (itemId, count) }, center);
        }

        /// <summary>创建多个物品的物品盒堆, 可自动处理抽象物体id</summary>
        public static void CreateRewardNpcs(IList<(string itemId, double count)> idCounts, Vector3 center, Func<ConfigAccessor, bool> filter = null)
        {
            // Resolves abstract ids into concrete configs first, then creates Items for the second
            // overload.
            idCounts = ResolveAbstractConfigs(idCounts, filter);
            CreateRewardNpcs(idCounts?.Select(x => (Item.Create(x.itemId), x.count)).ToArray(), center, filter);

            IList<(string itemId, double count)> ResolveAbstractConfigs(IList<(string itemId, double count)> list, Func<ConfigAccessor, bool> h)
            {
                if (list == null) return null;
                var list2 = new List<(string itemId, double count)>();
                for (int i = 0; i < list.Count; i++)
                {
                    var pair = list[i];
                    var config = GetConfig(pair.itemId, false);
                    if (config?.isAbstract == true)
                    {
                        // An abstract entry with count 3 becomes three separate weighted picks of
                        // count 1 each, with appearance checks applied; picks that find nothing
                        // are dropped.
                        for (int j = 0; j < pair.count; j++)
                        {
                            var pool = GetConfigsInPool(pair.itemId, h);
                            ConfigAccessor randomOpt = pool?.GetRandomElementByWeight(x => x.finalRandomWeight);
                            if (randomOpt != null)
                            {
                                list2.Add((randomOpt.id, 1));
                            }
                        }
                    }
                    else
                    {
                        // Non-abstract entries keep their count and pass through
                        // GetConfigRandomInPoolOrSelf, which returns a concrete config as itself.
                        config = GetConfigRandomInPoolOrSelf(pair.itemId, h);
                        list2.Add((config?.id, pair.count));
                    }
                }
                return list2;
            }
        }

        /// <summary>创建多个物品的物品盒堆</summary>
        public static void CreateRewardNpcs(IList<(Item item, double count)> itemCounts, Vector3 center, Func<ConfigAccessor, bool> filter = null)
        {
            if (itemCounts == null) return;
            if (filter == null) filter = IsValidItemForItemBox;
            // Items valid for a box are combined into a single box, skipping non-positive counts.
            var combinedItems = itemCounts?.Where(x => IsValidItemForItemBox(x.item))?.Where(x => x.count > 0)?.ToList();
            // All other items are expanded into one entry per unit, with the count truncated to an
            // integer.
            var uncombinedItems = itemCounts?.Where(x =>!IsValidItemForItemBox(x.item))?.SelectMany(x => Enumerable.Repeat(x.item, (int)x.count)).ToList();
            if (combinedItems?.Count > 0)
            {
                var r = CreateItemBox(combinedItems, center);
                r?.PlayFallAnimation(10f, 1, null);
            }
            uncombinedItems?.Foreach((x, i) =>
            {
                var r = CreateItemBox(new (Item item, double count)[] { (x, 1) }, center);
                // Each separate box gets its own fall animation whose first argument grows by 0.1
                // per box, so the third box gets 10.2.
                r?.PlayFallAnimation(10f + i / 10f, 1, null);
            });
        }

        #endregion


        #region Misc - Typing Sound

        public static void InitTypingSound(this TypewriterByCharacter typewriter, Func<bool> checkEnabled = null)
        {
            // Each call keeps its own last-play time in the closure, so every typewriter throttles
            // on its own.
            float lastTypingSoundTime = 0;
            typewriter.onCharacterVisible.AddListener((v) =>
            {
                if (checkEnabled != null)
                {
                    if (!checkEnabled()) return;
                }
                // At most one typing sound per 0.05 s of unscaled time, however many characters
                // appear in that span.
                if (Time.unscaledTime - lastTypingSoundTime > 0.05f)
                {
                    PlaySound(SoundIds.typing);
                    lastTypingSoundTime = Time.unscaledTime;
                }
            });
        }

        #endregion

        #region Resonance

        /// <summary>按物品Id计算次数, 若物品 <paramref name="item"/> 有继承链和共鸣, 则会把它们的id也考虑进去</summary>
        /// <param name="dict">要做修改的字典</param>
        /// <param name="item">带有继承链和共鸣属性的物品</param>
        /// <param name="deltaCount">变化的次数, 可以为负数</param>
        public static void AddCountWithInheritChainAndTagsAndResonance(Dictionary<string, double> dict, Item item, double deltaCount)
        {
            // Counts every id in the config's inherit chain and tags, then the resonance id; null
            // parts are skipped by AddCount.
            AddCountWithInheritChainAndTags(dict, item?.config, deltaCount);
            AddCount(dict, item?.resonanceId, deltaCount);
        }

		/// <summary>按物品Id计算次数, 若物品 <paramref name="item"/> 配置有继承链以及标签组, 则会把它们的id也考虑进去</summary>
        /// <param name="dict">要做修改的字典</param>
        /// <param name="item">带有继承链的物品的配置, 可以为 <c>null</c></param>
        /// <param name="deltaCount">变化的次数, 可以为负数</param>
        public static void AddCountWithInheritChainAndTags(Dictionary<string, double> dict, ConfigAccessor itemConfig, double deltaCount)
        {
            if (itemConfig == null) return;
            // Chain entries with a null value give a null id, which AddCount ignores.
            foreach (var v in itemConfig.inheritChain.EmptyIfNull())
            {
                AddCount(dict, v.Value?.id, deltaCount);
            }
            foreach (var id in itemConfig.tagIds.EmptyIfNull())
            {
                AddCount(dict, id, deltaCount);
            }
        }

        /// <summary>按物品Id计算次数</summary>
        /// <param name="dict">要做修改的字典</param>
        /// <param name="itemId">带有继承链的物品的配置, 可以为 <c>null</c></param>
        /// <param name="deltaCount">变化的次数, 可以为负数</param>
        public static void AddCount(Dictionary<string, double> dict, string itemId, double deltaCount)
        {
            // A null dictionary or id does nothing.
            if (dict == null) return;
            if (itemId == null) return;
            double c = deltaCount;
            if(dict.TryGetValue(itemId, out double value))
            {
                c += value;
            }
            // Only positive totals are kept: {a: 2} plus -3 removes a, and a negative delta for a
            // missing key adds nothing.
            if (c <= 0)
            {
                dict.Remove(itemId);
            }
            else
            {
                dict[itemId] = c;
            }
        }
        #endregion
        #region Character & Entity
        public static bool IsNullOrDied(this Entity e)
        {
            if (e == null) return true;
            // Non-character entities count only as null or present, since only characters have a
            // died state.
            if (e is Character ec && ec.isDied) return true;
            return false;
        }
        public static bool IsNullOrDied(this Character e)
        {
            if (e == null) return true;
            if (e.isDied) return true;
            return false;
        }
        /// <summary>
        /// 受到伤害: considerArmor 时防御和护甲抵挡, considerReceiveDmgMultiDict 时经过受伤处理 (增减伤, 闪避).
        /// 同类型参数的实例方法 TakeDamage(damage, attacker, ignoreInvincible, ignoreDefense) 已占用, 所以是扩展方法
        /// </summary>
        public static bool TakeDamage(this Character e, double damage, Character fromCharacter, bool considerArmor, bool considerReceiveDmgMultiDict)
        {
            // The flags are inverted into ignore flags: considerArmor false sets ignoreDefense,
            // and considerReceiveDmgMultiDict false skips the take-damage process.
            return e.TakeDamage(new Character.DamageInfo
            {
                damage = damage,
                attacker = fromCharacter,
                ignoreDefense = !considerArmor,
                ignoreTakeDamageProcess = !considerReceiveDmgMultiDict,
            });
        }
        public static Coroutine OpenUIScenarioAndRun(string id, Npc npc, Action<UIScenario> init = null)
        {
            // Returns the coroutine of the transition; the scenario starts running and init is
            // applied inside the overlay callback.
            return CreateUIOverlayWithTransition<UIScenario>(ui =>
            {
                ui.OpenAndRun(id, npc);
                init?.Invoke(ui);
            });
        }

        public static Transform SpawnDieEffect(string modelId, Vector3 position, Vector3 localScale, Vector3? attackerPos = null)
        {
            // Asks the asset manager for the model with error logging on; a missing model yields
            // null.
            var model = assetManager.Model.Get(modelId, true)?.transform;
            return SpawnDieEffect(model, position, localScale, attackerPos);
        }

        public static Transform SpawnDieEffect(Transform prefab, Vector3 position, Vector3 localScale, Vector3? attackerPos = null)
        {
            if (prefab == null) return null;
            var effTsm = prefab.Spawn();
            effTsm.position = position;
            var effModel = effTsm.GetOrAddComponent<Model>();
            effModel.localScale = localScale;
            var die = "die";
            // A model with a "die" animation plays it and is recycled after that animation's
            // length.
            var dur = effModel.GetAnimDuration(die);
            if (dur > 0)
            {
                effModel.PlayAnim(die);
                effTsm.SetUpdaterForSeconds("AutoRecycle", dur, onDone: ()=> effTsm.Recycle());
            }
            else
            {
                // Otherwise the effect turns grey, stops its animator and drifts away from the
                // attacker (or in a random direction) at 6 units per second of scaled time.
                var dir = attackerPos.HasValue ? (position - attackerPos.Value).normalized : Random.insideUnitSphere;
                effModel.grayscale = 1;
                if (effModel.mecanimAnim != null) effModel.mecanimAnim.enabled = false;
                float dur2 = 0.3f;
                float time = Time.time;
                effTsm.SetUpdater("AutoRecycle", () =>
                {
                    float t = Time.time - time;
                    // Alpha reaches 0 at half the duration: at 0.1 s r is about 0.67 and alpha
                    // about 0.33; the effect is recycled once more than 0.3 s have passed.
                    float r = t / dur2 * 2;
                    effTsm.position += dir * Time.deltaTime * 6;
                    effModel.color = Color.white.SetA(1 - r);
                    if (t > dur2) effTsm.Recycle();
                });
            }
            return effTsm;
        }
        public static void SpawnDieBloodEffect(Vector3 position, Vector3? attackerPos = null)
        {
            // Splash points away from the attacker when one is known, otherwise in a random
            // direction.
            var dir = attackerPos.HasValue ? (position - attackerPos.Value).normalized : Random.insideUnitSphere;
            SpawnBloodSplashEffect(position, dir.normalized);
        }

        public static Transform SpawnAnimEffect(string modelId, string animName, Func<Vector3?> getPosition, Vector3 localScale)
        {
            var model = assetManager.Model.Get(modelId, true)?.transform;
            return SpawnAnimEffect(model, animName, getPosition, localScale);
        }

        /// <summary>播放一次动画的特效, 跟随 getPosition, 动画结束或位置为 null 时回收</summary>
        public static Transform SpawnAnimEffect(Transform prefab, string animName, Func<Vector3?> getPosition, Vector3 localScale)
        {
            if (prefab == null) return null;
            var effTsm = prefab.Spawn();
            // When getPosition is null or returns null the spawn position is kept, and the first
            // update then recycles the effect.
            effTsm.position = getPosition?.Invoke() ?? effTsm.position;
            var effModel = effTsm.GetOrAddComponent<Model>();
            effModel.localScale = localScale;
            effModel.PlayAnim(animName);
            var dur = effModel.GetAnimDuration(animName);
            float time = Time.time;
            effTsm.SetUpdater("AutoRecycle", () =>
            {
                var pos = getPosition?.Invoke();
                // Recycled as soon as the tracked position disappears or the animation length
                // elapses in scaled time; otherwise it follows the position each update.
                if (pos == null || Time.time - time >= dur)
                {
                    effTsm.Recycle();
                    return;
                }
                effTsm.position = pos.Value;
            });
            return effTsm;
        }

		#endregion
	}
}
