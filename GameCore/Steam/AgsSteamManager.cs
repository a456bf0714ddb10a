using Steamworks;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Starts Steam, runs its callbacks each frame (call results complete there) and shuts it down.
    /// </summary>
    public class AgsSteamManager : Singleton<AgsSteamManager>
    {
        public static AppId_t appId { get; private set; }
        public static bool inited { get; private set; }

        private bool ownsSteam;

        void Awake()
        {
            if (inited)
                return;
            inited = ownsSteam = SteamAPI.Init();
            if (!inited)
            {
                Debug.LogError("[Steam] SteamAPI.Init() failed");
                return;
            }
            appId = SteamUtils.GetAppID();
        }

        void Update()
        {
            if (ownsSteam)
                SteamAPI.RunCallbacks();
        }

        void OnDestroy()
        {
            if (!ownsSteam)
                return;
            SteamAPI.Shutdown();
            inited = ownsSteam = false;
        }

        public ulong GetUserId() => inited ? SteamUser.GetSteamID().m_SteamID : 0;

        public string GetPlayerNickname() => inited ? SteamFriends.GetPersonaName() : null;

        public void OpenUrlToStore()
        {
            if (inited)
                SteamFriends.ActivateGameOverlayToStore(appId, EOverlayToStoreFlag.k_EOverlayToStoreFlag_None);
        }

        public void UnlockAchievement(string id)
        {
            if (!inited)
                return;
            SteamUserStats.SetAchievement(id);
            SteamUserStats.StoreStats();
        }

        public bool IsAchievementUnlocked(string id) => inited && SteamUserStats.GetAchievement(id, out var achieved) && achieved;
    }
}
