using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GameCore {
public static class AchievementScripts {
    /// <summary>
    /// Left without an initializer, so the dict property creates it on first use and the Define
    /// calls made by the static field initializers below can register entries whatever their order
    /// in the class.
    /// </summary>
    static Dictionary<string, AchievementScript> _dict;
    /// <summary>
    /// Called from a field initializer, CallerMemberName supplies that field's name as the id, so
    /// each field below gets an id equal to its own name.
    /// </summary>
    static AchievementScript DefinePassDifficultyAchievement ([CallerMemberName] string achievementId = null) {
        // Strips the prefix, e.g. "achievement_difficulty_a_1" becomes "difficulty_a_1", which is
        // the key looked up in the win counts.
        var difficultyId = achievementId["achievement_".Length..];
        return Define(cha => cha.onWinGame.AddListener(() => {
            // Runs on every win and unlocks once the stored win count for this difficulty key is
            // at least 1.
            if(Util.persistentPlayerData.itemIdToWinGameCount.TryGetValue(difficultyId) >= 1) UnlockAchievement(achievementId);
        }), achievementId);
    }
    static void UnlockAchievement (string achievementId) {
        // Guard so that events firing repeatedly do not call Util.UnlockAchievement again for an
        // achievement that is already unlocked.
        if(Util.IsUnlockedAchievement(achievementId)) return;
        Util.UnlockAchievement(achievementId);
    }
    public static Dictionary<string, AchievementScript> dict => _dict ??= new Dictionary<string, AchievementScript>();
    /// <summary>
    /// The init callback is only stored here, not run; it takes a PlayerCharacter and attaches the
    /// listeners. Defining the same id twice replaces the earlier dictionary entry.
    /// </summary>
    public static AchievementScript Define (Action<PlayerCharacter> init, [CallerMemberName] string id = null) {
        var achievement = new AchievementScript(id) { init = init };
        dict[id] = achievement;
        return achievement;
    }
    public static AchievementScript achievement_start = Define(cha =>
        cha.onStartStage.AddListener(() => {
            // Only the stage numbered 0 counts; starting any later stage does nothing.
            if(Util.currentStageNumber != 0) return;
            UnlockAchievement("achievement_start");
        }));
    public static AchievementScript achievement_difficulty_a_1 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_a_3 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_e_1 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_g_1 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_b_1 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_c_1 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_difficulty_c_3 = DefinePassDifficultyAchievement();
    public static AchievementScript achievement_killReaper = Define(cha =>
        cha.onKill.AddListener(args => {
            // A null target makes the condition false through the ?? fallback.
            if(args.targetCharacter?.IsType(ConfigIds.type_Reaper) ?? false)
                UnlockAchievement("achievement_killReaper");
        }));
    public static AchievementScript achievement_levelUpToFull = Define(cha =>
        cha.onLevelChanged.AddListener((newLevel, prevLevel) => {
            if(newLevel >= cha.config.maxLevel)
                UnlockAchievement("achievement_levelUpToFull");
        }));
    public static AchievementScript achievement_allCharactersLevelUpToFull = Define(cha =>
        cha.onLevelChanged.AddListener((newLevel, prevLevel) => {
            // The ?? false covers a null config list. Inside All, a null anywhere in the level
            // chain makes the lifted >= comparison false, so any missing character blocks the
            // unlock. An empty list makes All true.
            if(UICharacterSelect.GetSelectableCharacterConfigs()?.All(x => Util.app?.persistentGameData?.player?.GetCharacter(x.id)?.level >= x?.maxLevel) ?? false) 
                UnlockAchievement("achievement_allCharactersLevelUpToFull");
        }));
    public static AchievementScript achievement_sealchain = Define(cha =>
        cha.onSealActive.AddListener(seal => {
            UnlockAchievement("achievement_sealchain");
        }));
    public static AchievementScript achievement_fullStar = Define(cha =>
        cha.onItemUpgradeStar.AddListener(item => {
            // A null item gives a null star, and the comparison is then false.
            if(item?.star >= 10) UnlockAchievement("achievement_fullStar");
        }));
    public static AchievementScript achievement_passStage60 = Define(cha =>
        cha.onSettle.AddListener(args => {
            if(Util.currentStageNumber >= 60) UnlockAchievement("achievement_passStage60");
        }));
    public static AchievementScript achievement_moneySaver = Define(cha =>
        cha.onSettle.AddListener(args => {
            // Uses == false rather than !, so a null anywhere in the chain gives null and does not
            // unlock. An empty or all-zero buy dictionary passes.
            if(Util.currentStageNumber == 19 && cha?.inventory?.itemBuyCountDict?.Values?.Any(v => v > 0) == false) 
                UnlockAchievement("achievement_moneySaver");
        }));
    public static AchievementScript achievement_dodgeMaster = Define(cha =>
        cha.onSettle.AddListener(args => {
            if(Util.currentStageNumber == 19) {
                // Reads Util.playerCharacter rather than cha. A null data chain makes the
                // comparison false.
                if(Util.playerCharacter?.data?.lastTakeDamageStageNumber < 0) 
                    UnlockAchievement("achievement_dodgeMaster");
            }
        }));
    public static AchievementScript achievement_moveBackward = Define(cha =>
        cha.moveSpeed.onChanged.AddListener((newSpeed, prevSpeed) => {
            // Fires on any change that leaves the speed below zero.
            if(newSpeed < 0) UnlockAchievement("achievement_moveBackward");
        }));
    public static AchievementScript achievement_collector = Define(cha =>
        cha.onWinGame.AddListener(() => {
            var info = UIGalleryPanel.GetInfo();
            // Gallery totals are re-read on every win.
            if(info.totalDiscoveredCount >= info.allItemCount) UnlockAchievement("achievement_collector");
        }));
    public static AchievementScript achievement_itsHot = Define(cha =>
        cha.onCloseAnyUIOverlay.AddListener(ui => {
            // Checked whenever any overlay closes. A missing weapon or item makes the comparison
            // false.
            if(cha?.weapon?.selfItem?.GetMpCostPercentInOwner() >= 1) UnlockAchievement("achievement_itsHot");
        }));
}
}
