/*
 * Keeps a per-user analytics record on the server current and tags the TapDB session with the user
 * id. Start subscribes TryUserUpdate to the player-death and stage-start events and to application
 * quit. Each trigger runs UserUpdate without awaiting it. UserUpdate looks up this user's record
 * by userId, fills it from the current player, game and app state, and uploads it through
 * LeanCloudUtil.
 */
using System;
using System.Threading.Tasks;
using GameCore;
using TapTap.TapDB;
using UnityEngine;

namespace GameCore {
public class AnalyticsManager : Singleton<AnalyticsManager> {
    private void Start() {
        TapDB.SetUser(Util.userId.ToString());
        
        AgsUtil.ListenEvents(this, TryUserUpdate, PlayerCharacter.onAnyDie, Game.onStartStage);
        
        this
            .GetOrAddComponent<OnApplicationQuitListener>()
            .SetListener(TryUserUpdate);
    }

    /// <summary>
    /// The task is not awaited, so this catch only sees exceptions thrown before UserUpdate's first
    /// await. Failures after that stay inside the discarded task.
    /// </summary>
    private void TryUserUpdate() {
        try {
            UserUpdate().IgnoreResult();
        } catch (Exception e) {
            Debug.LogError(e);
        }
    }

    private async Task UserUpdate() {
        var player = Util.player;
        var game = Util.game;
        var app = Util.app;
        var user = await new NetQuery<NetUserAnalyticsInfo>()
            .WhereEqualTo("userId", Util.userId.ToString())
            .FirstOrDefault();
        // A record found by the query is reused and overwritten. With no match, a new object is
        // filled instead.
        if (user == null) {
            user = new NetUserAnalyticsInfo();
        }

        user.userId = Util.userId.ToString();
        user.nickname = player?.nickname;
        user.initialAppVersion = app.data.initialAppVersion;
        user.appVersion = Util.appVersionCode;
        user.difficultyId = player?.difficultyConfig?.id;
        // Null-conditional chains with ?? 0 let the record still be built without a player, game
        // or character. With a null player, every character stat becomes 0, and nickname and
        // difficultyId become null.
        user.stageNumber = game?.currentStageNumber ?? 0;
        user.characterLevel = player?.character?.level ?? 0;
        user.characterOrder = player?.character?.config?.order ?? 0;
        user.bestTotalDamage = player?.character?.bestTotalDamage ?? 0;
        user.statsBestTotalDamage = player?.character?.statsBestTotalDamage ?? 0;
        user.dps = player?.character?.dpsInStage ?? 0;
        user.bestDps = player?.character?.bestDps ?? 0;
        user.statsBestDps = player?.character?.statsBestDps ?? 0;
        user.statsBestPassedStageNumber = player?.character?.statsBestPassedStageNumber ?? 0;
        user.gameEndCount = player?.character?.gameEndCount ?? 0;
        user.deathCount = player?.character?.deathCount ?? 0;
        user.lastDeathStageNumber = player?.character?.lastDeathStageNumber ?? 0;
        user.lastDeathDifficultyOrder = player?.character?.lastDeathDifficultyOrder ?? 0;
        user.lastLeaderboardRanking = player?.character?.leaderboardRanking ?? 0;
        user.totalPlayedTime = app?.totalPlayedTime ?? 0;
        user.language = LocalizationUtil.language;
        await LeanCloudUtil.UpdateToServer(user);
    }
}

/// <summary>
/// Holds the fields UserUpdate writes for one user. They are copied from player, game and app state
/// on each update.
/// </summary>
public class NetUserAnalyticsInfo : NetObj {
    public string userId;
    public string nickname;

    public string appVersion;
    public string initialAppVersion;
    
    public string difficultyId;
    public int stageNumber;

    public int characterLevel;
    
    public int characterOrder;

    public double bestTotalDamage;
    public double statsBestTotalDamage;

    public double dps;
    public double bestDps;
    public double statsBestDps;

    public double statsBestPassedStageNumber;

    public double gameEndCount;
    public double deathCount;

    public double lastDeathStageNumber;
    public double lastDeathDifficultyOrder;
    public int lastLeaderboardRanking;

    public float totalPlayedTime;
    
    public string language;
}
}
