using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore
{
    /// <summary>
    /// The root of the scene: holds the managers, the settings and the save data, and runs the flow
    /// from the title screen to a run.
    /// </summary>
    public class App : AgsBehaviour
    {
        public static App main { get; private set; }
        public static bool skipTitle;

        public const int dataVersion = 1;

        AssetManager _assetManager;
        ConfigManager _configManager;
        UIRoot _uiRoot;
        Tester _tester;

        public AssetManager assetManager => FindInChildren(ref _assetManager);
        public ConfigManager configManager => FindInChildren(ref _configManager);
        public UIRoot uiRoot => FindInChildren(ref _uiRoot);
        public Tester tester => FindInChildren(ref _tester);
        public Game game { get; private set; }
        public TypeManager typeManager => TypeManager.Instance;
        public ScriptManager scriptManager => ScriptManager.Instance;

        public AppSettingsData settings = new();
        public AppData data = new();

        public PersistentGameData persistentGameData => data?.persistentGame;
        public PersistentPlayerData persistentPlayerData => persistentGameData?.player;
        public Dictionary<string, double> persistentItemDict => persistentPlayerData?.persistentItemDict;
        public HashSet<string> unlockedItemIds => persistentPlayerData?.unlockedItemIds;
        public HashSet<string> discoveredItemIds => persistentPlayerData?.discoveredItemIds;
        public float totalPlayedTime => persistentPlayerData?.totalPlayedTime ?? 0;

        T FindInChildren<T>(ref T field) where T : Component => field ? field : field = GetComponentInChildren<T>(true);

        void Awake()
        {
            main = this;
            AgsSteamManager.Instance.ToString();
            game = GetComponentInChildren<Game>(true);
            LoadAndApplySettingsData();
            data = LoadData(0) ?? new AppData { version = dataVersion, initialAppVersion = Util.appVersionCode };
            ModUtil.PreloadMods();
        }

        void Start()
        {
            if (skipTitle)
            {
                skipTitle = false;
                LoadDataAndStartStage(0);
                return;
            }

            game.ApplyData(data.inningGame);
            Util.OpenUIOverlay<UITitle>();
            Debug.Log($"Title: {configManager.configDict.Count} configs, character {Util.playerCharacter?.config}, difficulty {Util.player?.difficultyConfig}, saved stage {game.currentStageNumber}");
        }

        void Update()
        {
            if (persistentPlayerData != null)
                persistentPlayerData.totalPlayedTime += Time.unscaledDeltaTime;
        }

        void OnApplicationQuit()
        {
            SaveSettings();
            SaveData(0);
        }

        #region Settings

        public static string settingsDataPath => Application.persistentDataPath + "/settings.json";

        public void SaveSettings() => WriteJson(settingsDataPath, settings);

        public void LoadAndApplySettingsData()
        {
            settings = ReadJson<AppSettingsData>(settingsDataPath) ?? new AppSettingsData();
        }

        public void DeleteSettingsDataFile() => DeleteFile(settingsDataPath);

        public Vector2Int resolutionSize
        {
            get => new((int)settings.resolutionSize.x, (int)settings.resolutionSize.y);
            set => settings.resolutionSize = value;
        }

        public int targetFrameRate
        {
            get => settings.frameRate;
            set => settings.frameRate = value;
        }

        public bool isVerticalSync
        {
            get => settings.isVerticalSync;
            set => settings.isVerticalSync = value;
        }

        public bool fullscreen
        {
            get => settings.fullscreen;
            set => settings.fullscreen = value;
        }

        public GraphicsQualityLevel graphicsQualityLevel
        {
            get => settings.graphicsQualityLevel;
            set => settings.graphicsQualityLevel = value;
        }

        public float uiScaleLerp
        {
            get => settings.uiScaleLerp;
            set => settings.uiScaleLerp = value;
        }

        public float musicVolume
        {
            get => settings.musicVolume;
            set => settings.musicVolume = value;
        }

        public float soundVolume
        {
            get => settings.soundVolume;
            set => settings.soundVolume = value;
        }

        static readonly Vector2Int[] resolutionSizes =
        {
            new(1280, 720), AppSettingsData.defaultResolutionSize, new(1600, 900), new(1920, 1080), new(2560, 1440), new(3840, 2160),
        };

        public List<Vector2Int> GetResolutionSizes() => resolutionSizes.TryConcat(new[] { resolutionSize }).Distinct().OrderBy(x => x.x * x.y).ToList();

        public List<int> GetResolutionFrameRates() => new[] { 30, 60, 120, 144, 240, targetFrameRate }.Distinct().OrderBy(x => x).ToList();

        #endregion

        #region Save Data

        public string GetSaveDataPath(int slot = 0) => $"{Application.persistentDataPath}/Save/data_{slot}.json";

        AppData LoadData(int slot) => ReadJson<AppData>(GetSaveDataPath(slot));

        public void SaveData(int slot = 0)
        {
            if (game != null && game.player?.character != null)
                data.inningGame = game.GetData();
            data.version = dataVersion;
            WriteJson(GetSaveDataPath(slot), data);
        }

        public void DeleteDataFile(int slot = 0) => DeleteFile(GetSaveDataPath(slot));

        /// <summary>
        /// Changes the saved file only (not the running game), e.g. to count a failure for the retry from the last auto save.
        /// </summary>
        public void ModifyDataFile(Action<AppData> modify, int slot = 0)
        {
            var fileData = LoadData(slot);
            if (fileData == null) return;
            modify?.Invoke(fileData);
            WriteJson(GetSaveDataPath(slot), fileData);
        }

        public void LoadGame(int slot)
        {
            UIScreenTransition.Perform(() =>
            {
                CloseAllOverlays();
                LoadDataAndStartStage(slot);
            });
        }

        public void LoadDataAndStartStage(int slot)
        {
            data = LoadData(slot) ?? data;
            RecreateGame(data.inningGame);
            game.StartStage();
        }

        static void WriteJson(string path, object obj)
        {
            try
            {
                path.TryCreateDirectoryAndWriteAllText(AgsJsonUtility.ToJson(obj, true));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static T ReadJson<T>(string path) where T : class
        {
            if (!File.Exists(path)) return null;
            try
            {
                return AgsJsonUtility.FromJson<T>(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                Debug.LogError($"Failed to read '{path}'\n{e}");
                return null;
            }
        }

        static void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        #endregion

        #region Flow

        void RecreateGame(GameData gameData)
        {
            if (game != null)
                DestroyImmediate(game.gameObject);
            var go = new GameObject(nameof(Game));
            go.transform.SetParent(transform);
            game = go.AddComponent<Game>();
            game.ApplyData(gameData);
        }

        static void CloseAllOverlays() => UIOverlay.allEnabledOverlays.ToArray().Where(x => x && x is not UIHud).Foreach(x => x.Close());

        public void RestartGame(string characterId)
        {
            data.inningGame = new GameData { player = new PlayerData { initialCharacterId = characterId } };
            RecreateGame(data.inningGame);
            game.StartStage();
            Debug.Log($"RestartGame: {game.player?.character?.id}");
        }

        public void RetryGame()
        {
            UIScreenTransition.Perform(() =>
            {
                CloseAllOverlays();
                LoadDataAndStartStage(0);
            });
        }

        public void LoadTitleScreenWithTransition()
        {
            SaveData(0);
            UIScreenTransition.FadeIn(AppEntry.ReloadApp);
        }

        /// <summary>
        /// Shows the board of the current character and difficulty: rank, name and score of its first entries.
        /// </summary>
        public async Task OpenUILeaderboard()
        {
            var characterConfig = Util.playerCharacter?.config;
            var difficultyConfig = Util.player?.difficultyConfig;
            var leaderboardConfig = Util.GetConfig(difficultyConfig?.leaderboardId, false);
            LeaderboardFindResult found = default;
            if (characterConfig != null && leaderboardConfig != null && AgsSteamManager.inited)
                found = await FindLeaderboard(leaderboardConfig, difficultyConfig, characterConfig);
            if (!found.isSuccess)
            {
                Util.OpenUIMessageStrip("排行榜暂不可用".Localize(), 1);
                return;
            }
            LeaderboardEntry[] entries = await found.leaderboard.DownloadEntriesGlobal(1, 10);
            Util.OpenUIMessageBox(entries.Select(x => $"{x.rank}. {SteamFriends.GetFriendPersonaName(new CSteamID(x.userId))}  {Util.FormatCount(x.score)}")
                .Prepend(leaderboardConfig.finalDisplayName).JoinStrings("\n"));
        }

        #endregion

        #region Leaderboard

        public async Task<UploadLeaderboardResult> UploadLeaderboardScore(ConfigAccessor characterConfig, ConfigAccessor difficultyConfig)
        {
            var leaderboardConfig = Util.GetConfig(difficultyConfig?.leaderboardId, false);
            var scoreItemId = leaderboardConfig?.leaderboardScoreRecordItemId;
            if (characterConfig == null || scoreItemId == null)
                return new UploadLeaderboardResult { message = "No leaderboard" };
            if (!AgsSteamManager.inited)
                return new UploadLeaderboardResult { message = "Steam is not running" };

            var found = await FindLeaderboard(leaderboardConfig, difficultyConfig, characterConfig);
            if (!found.isSuccess)
                return new UploadLeaderboardResult { message = $"Leaderboard '{leaderboardConfig.id}_{difficultyConfig.id}_{characterConfig.id}' not found" };

            var uploaded = await found.leaderboard.UploadScoreKeepBest(Util.player?.GetItemCount(scoreItemId) ?? 0);
            return new UploadLeaderboardResult
            {
                success = uploaded.isSuccess,
                rank = uploaded.globalRankNew,
                rankChanged = uploaded.isChanged && uploaded.globalRankNew != uploaded.globalRankPrevious,
            };
        }

        static async Task<LeaderboardFindResult> FindLeaderboard(ConfigAccessor leaderboardConfig, ConfigAccessor difficultyConfig, ConfigAccessor characterConfig)
        {
            var name = $"{leaderboardConfig.id}_{difficultyConfig.id}_{characterConfig.id}";
            var sort = leaderboardConfig.isDescending ? ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending : ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending;
            return await AgsSteamUtil.CreateCallResultAndWait<LeaderboardFindResult_t>(
                SteamUserStats.FindOrCreateLeaderboard(name, sort, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric));
        }

        public async Task UploadLeaderboardScoreIfExists()
        {
            var result = await UploadLeaderboardScore(Util.playerCharacter?.config, Util.player?.difficultyConfig);
            if (result.success)
                Debug.Log($"Leaderboard rank: {result.rank}");
        }

        #endregion
    }

    public static class AppEntry
    {
        /// <summary>
        /// Rebuilds the App: the scene is loaded anew (at the start of the next frame).
        /// </summary>
        public static void ReloadApp() => SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
