// Stand-in for Steamworks (Steamworks.NET, the Steam client API): the handles, enums and call-result structs the game uses.
using System;

namespace Steamworks
{
    public static class Constants
    {
        public const int kNumUGCResultsPerPage = 50;
    }

    public struct AppId_t
    {
        public uint m_AppId;
        public AppId_t(uint value) { m_AppId = value; }
        public override string ToString() => m_AppId.ToString();
    }

    public struct AccountID_t
    {
        public uint m_AccountID;
        public AccountID_t(uint value) { m_AccountID = value; }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public AccountID_t GetAccountID() => new AccountID_t((uint)(m_SteamID & 0xFFFFFFFF));
    }

    public struct PublishedFileId_t
    {
        public static readonly PublishedFileId_t Invalid = new PublishedFileId_t(0);
        public ulong m_PublishedFileId;
        public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
    }

    public struct SteamAPICall_t
    {
        public ulong m_SteamAPICall;
        public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
    }

    public struct UGCQueryHandle_t
    {
        public ulong m_UGCQueryHandle;
        public UGCQueryHandle_t(ulong value) { m_UGCQueryHandle = value; }
    }

    public struct UGCUpdateHandle_t
    {
        public ulong m_UGCUpdateHandle;
        public UGCUpdateHandle_t(ulong value) { m_UGCUpdateHandle = value; }
    }

    public struct UGCHandle_t
    {
        public ulong m_UGCHandle;
    }

    public struct SteamLeaderboard_t
    {
        public ulong m_SteamLeaderboard;
        public SteamLeaderboard_t(ulong value) { m_SteamLeaderboard = value; }
    }

    public struct SteamLeaderboardEntries_t
    {
        public ulong m_SteamLeaderboardEntries;
        public SteamLeaderboardEntries_t(ulong value) { m_SteamLeaderboardEntries = value; }
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail,
        k_EResultInvalidParam,
        k_EResultFileNotFound,
        k_EResultAccessDenied,
    }

    [Flags]
    public enum EItemState : uint
    {
        k_EItemStateNone = 0,
        k_EItemStateSubscribed = 1,
        k_EItemStateLegacyItem = 2,
        k_EItemStateInstalled = 4,
        k_EItemStateNeedsUpdate = 8,
        k_EItemStateDownloading = 16,
        k_EItemStateDownloadPending = 32,
    }

    public enum EItemUpdateStatus
    {
        k_EItemUpdateStatusInvalid,
        k_EItemUpdateStatusPreparingConfig,
        k_EItemUpdateStatusPreparingContent,
        k_EItemUpdateStatusUploadingContent,
        k_EItemUpdateStatusUploadingPreviewFile,
        k_EItemUpdateStatusCommittingChanges,
    }

    public enum EItemStatistic
    {
        k_EItemStatistic_NumSubscriptions,
        k_EItemStatistic_NumComments,
    }

    public enum EUGCQuery
    {
        k_EUGCQuery_RankedByPublicationDate = 1,
        k_EUGCQuery_RankedByTrend = 3,
        k_EUGCQuery_RankedBySubscriptions = 12,
    }

    public enum EUGCMatchingUGCType
    {
        k_EUGCMatchingUGCType_All,
    }

    public enum EUserUGCList
    {
        k_EUserUGCList_Subscribed,
    }

    public enum EUserUGCListSortOrder
    {
        k_EUserUGCListSortOrder_SubscriptionDateDesc,
    }

    public enum EWorkshopFileType
    {
        k_EWorkshopFileTypeFirst,
    }

    public enum ERemoteStoragePublishedFileVisibility
    {
        k_ERemoteStoragePublishedFileVisibilityPublic,
        k_ERemoteStoragePublishedFileVisibilityPrivate,
    }

    public enum ELeaderboardSortMethod
    {
        k_ELeaderboardSortMethodAscending,
        k_ELeaderboardSortMethodDescending,
    }

    public enum ELeaderboardDisplayType
    {
        k_ELeaderboardDisplayTypeNumeric,
    }

    public enum ELeaderboardDataRequest
    {
        k_ELeaderboardDataRequestGlobal,
        k_ELeaderboardDataRequestGlobalAroundUser,
        k_ELeaderboardDataRequestFriends,
        k_ELeaderboardDataRequestUsers,
    }

    public enum ELeaderboardUploadScoreMethod
    {
        k_ELeaderboardUploadScoreMethodKeepBest,
        k_ELeaderboardUploadScoreMethodForceUpdate,
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None,
    }

    public struct SteamUGCDetails_t
    {
        public PublishedFileId_t m_nPublishedFileId;
        public string m_rgchTitle;
        public string m_rgchDescription;
        public string m_rgchTags;
        public uint m_rtimeCreated;
        public uint m_rtimeUpdated;
        public uint m_unVotesUp;
        public uint m_unVotesDown;
        public float m_flScore;
        public uint m_unNumChildren;
    }

    public struct SteamUGCQueryCompleted_t
    {
        public EResult m_eResult;
        public uint m_unNumResultsReturned;
        public uint m_unTotalMatchingResults;
    }

    public struct CreateItemResult_t
    {
        public EResult m_eResult;
        public PublishedFileId_t m_nPublishedFileId;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SubmitItemUpdateResult_t
    {
        public EResult m_eResult;
        public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
    }

    public struct SetUserItemVoteResult_t
    {
        public EResult m_eResult;
    }

    public struct RemoteStorageSubscribePublishedFileResult_t
    {
    }

    public struct RemoteStorageUnsubscribePublishedFileResult_t
    {
    }

    public struct LeaderboardFindResult_t
    {
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public byte m_bLeaderboardFound;
    }

    public struct LeaderboardScoreUploaded_t
    {
        public byte m_bSuccess;
        public SteamLeaderboard_t m_hSteamLeaderboard;
        public int m_nScore;
        public byte m_bScoreChanged;
        public int m_nGlobalRankNew;
        public int m_nGlobalRankPrevious;
    }

    public struct LeaderboardScoresDownloaded_t
    {
        public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
        public int m_cEntryCount;
    }

    public struct LeaderboardUGCSet_t
    {
        public EResult m_eResult;
    }

    public struct LeaderboardEntry_t
    {
        public CSteamID m_steamIDUser;
        public int m_nGlobalRank;
        public int m_nScore;
    }
}
