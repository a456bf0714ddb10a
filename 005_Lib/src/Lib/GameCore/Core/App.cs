using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore
{
    public class App : AgsBehaviour
    {
        public static App main { get; private set; }
        public static bool skipTitle;

        public AssetManager assetManager;
        public ConfigManager configManager;
        public Game game;
        public UIRoot uiRoot;
        public TypeManager typeManager;
        public ScriptManager scriptManager;
        public Tester tester;

        public AppSettingsData settings = new();
        public AppData data = new();

        public PersistentGameData persistentGameData => data?.persistentGame;
        public PersistentPlayerData persistentPlayerData => persistentGameData?.player;
        public Dictionary<string, double> persistentItemDict => persistentPlayerData?.persistentItemDict;
        public HashSet<string> unlockedItemIds => persistentPlayerData?.unlockedItemIds;
        public HashSet<string> discoveredItemIds => persistentPlayerData?.discoveredItemIds;
        public float totalPlayedTime => persistentPlayerData?.totalPlayedTime ?? 0;

        public Vector2Int resolutionSize { get; set; }
        public int targetFrameRate { get; set; }
        public bool isVerticalSync { get; set; }
        public bool fullscreen { get; set; }
        public GraphicsQualityLevel graphicsQualityLevel { get; set; }
        public float uiScaleLerp { get; set; }
        public float musicVolume { get; set; }
        public float soundVolume { get; set; }

        public List<Vector2Int> GetResolutionSizes() => null;
        public List<int> GetResolutionFrameRates() => null;

        public void SaveSettings() { }
        public void LoadAndApplySettingsData() { }
        public void DeleteSettingsDataFile() { }

        public string GetSaveDataPath(int slot = 0) => null;
        public void SaveData(int slot = 0) { }
        public void DeleteDataFile(int slot = 0) { }
        public void ModifyDataFile(Action<AppData> modify, int slot = 0) { }
        public void LoadGame(int slot) { }
        public void LoadDataAndStartStage(int slot) { }

        public void RestartGame(string characterId) { }
        public void RetryGame() { }
        public void LoadTitleScreenWithTransition() { }
        public void OpenUILeaderboard() { }

        public Task<(bool rankChanged, int rank)> UploadLeaderboardScore(ConfigAccessor characterConfig, ConfigAccessor difficultyConfig) => Task.FromResult((false, 0));
        public Task UploadLeaderboardScoreIfExists() => Task.CompletedTask;
    }

    public static class AppEntry
    {
        public static void ReloadApp() { }
    }
}
