/*
 * Wraps Steamworks leaderboard call results in small types that expose raw Steam structs as
 * readable properties. SteamLeaderboard starts each download, upload or attachment with a
 * SteamUserStats call, awaits the matching call result through
 * GarneMexUtil.CreateCallResultAndWait, and wraps the returned struct. LeaderboardFindResult and
 * LeaderboardScoreUploaded hand back a SteamLeaderboard through implicit conversion of the stored
 * handle. Downloaded entries are read from the result handle only on first use and then cached.
 * Scores pass through SteamUtil.ToScoreInt and FromScoreInt to move between double and the integer
 * Steam stores.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace GameCore {
	public class LeaderboardScoresDownloaded {
		private Steamworks.LeaderboardScoresDownloaded_t handle;

		private LeaderboardEntry[] _entries;
		/// <summary>
		/// Reads entries from Steam only on first access and keeps the array, so later reads return
		/// the same objects without calling Steam again.
		/// </summary>
		public LeaderboardEntry[] entries => _entries ?? (_entries = GetDownloadedEntries());

		private LeaderboardEntry[] GetDownloadedEntries()
		{
			var entries = new LeaderboardEntry[entryCount];
			for(int i= 0; i< entries.Length;++i)
			{
				// Each entry gets its own buffer, so entries never share detail arrays; the array
				// stays 64 long whatever number of values Steam writes into it.
				var details = new int[64];
				Steamworks.SteamUserStats.GetDownloadedLeaderboardEntry(handle.m_hSteamLeaderboardEntries, i, out var entry, details, details.Length);

				entries[i] = new LeaderboardEntry(entry) {details = details};
			}

			return entries;
		}
		public int entryCount => handle.m_cEntryCount;

		public LeaderboardScoresDownloaded(Steamworks.LeaderboardScoresDownloaded_t callResult) {
			this.handle = callResult;
		}

		/// <summary>
		/// A null wrapper converts to a null array instead of throwing, because of the
		/// null-conditional access.
		/// </summary>
		public static implicit operator LeaderboardEntry[](LeaderboardScoresDownloaded callResult)
		{
			return callResult?.entries;
		}
	}

	public struct LeaderboardScoreUploaded {
		private Steamworks.LeaderboardScoreUploaded_t handle;

		public SteamLeaderboard leaderboard => handle.m_hSteamLeaderboard;
		/// <summary>
		/// Steam reports these flags as bytes, so only the value 1 counts as true.
		/// </summary>
		public bool isSuccess => handle.m_bSuccess == 1;
		public double score => SteamUtil.FromScoreInt(handle.m_nScore);
		public bool isChanged => handle.m_bScoreChanged == 1;
		public int globalRankNew => handle.m_nGlobalRankNew;
		public int globalRankPrevious => handle.m_nGlobalRankPrevious;

		public static implicit operator LeaderboardScoreUploaded(Steamworks.LeaderboardScoreUploaded_t callResult)
		{
			return new LeaderboardScoreUploaded { handle = callResult };
		}
	}

	public struct SteamLeaderboard {
		private Steamworks.SteamLeaderboard_t handle;

		public ulong id => handle.m_SteamLeaderboard;
		/// <summary>
		/// A zero id marks a handle that refers to no leaderboard, as a default-constructed
		/// SteamLeaderboard has.
		/// </summary>
		public bool IsValid() => id != 0;

		public int entryCount => Steamworks.SteamUserStats.GetLeaderboardEntryCount(handle);

		/// <summary>
		/// The start and end values go to Steam unchanged; for the around-user request they are
		/// offsets from the user's rank rather than absolute ranks.
		/// </summary>
		private async Task<LeaderboardScoresDownloaded> DownloadEntries(Steamworks.ELeaderboardDataRequest request, int start, int end) 
			=> new LeaderboardScoresDownloaded(await GarneMexUtil.CreateCallResultAndWait<Steamworks.LeaderboardScoresDownloaded_t>(Steamworks.SteamUserStats.DownloadLeaderboardEntries(handle, request, start, end)));
		public async Task<LeaderboardScoresDownloaded> DownloadEntriesGlobal(int start, int end)
			=> await DownloadEntries(Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, end);
		public async Task<LeaderboardScoresDownloaded> DownloadEntriesGlobalAroundUser(int start, int end)
			=> await DownloadEntries(Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, start, end);
		public async Task<LeaderboardScoresDownloaded> DownloadEntriesFriends(int start, int end) 
			=> await DownloadEntries(Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends, start, end);
		public async Task<LeaderboardScoresDownloaded> DownloadEntriesUsers(int start, int end)
			=> await DownloadEntries(Steamworks.ELeaderboardDataRequest.k_ELeaderboardDataRequestUsers, start, end);

		public async Task<LeaderboardScoreUploaded> UploadScoreForce(double score, int[] details = null)
			=> await UploadScore(Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate, score, details);
		public async Task<LeaderboardScoreUploaded> UploadScoreKeepBest(double score, int[] details = null) 
			=> await UploadScore(Steamworks.ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, details);

		private async Task<LeaderboardScoreUploaded> UploadScore(Steamworks.ELeaderboardUploadScoreMethod method, double score, int[] details = null)
		{
			// A null details array is sent with a count of 0, so callers may omit details
			// entirely.
			var callResult = await GarneMexUtil.CreateCallResultAndWait<Steamworks.LeaderboardScoreUploaded_t>(Steamworks.SteamUserStats.UploadLeaderboardScore(handle, method, SteamUtil.ToScoreInt(score), details, details?.Length ?? 0));

			// A failed upload is only logged; the result is still returned, so callers must check
			// isSuccess themselves.
			if (callResult.m_bSuccess == 0)
			{
				Debug.LogError("Failed to upload score");
			}

			return callResult;
		}

		public async Task<bool> AttachUGC(Steamworks.UGCHandle_t file)
		{
			var callResult = await GarneMexUtil.CreateCallResultAndWait<Steamworks.LeaderboardUGCSet_t>(Steamworks.SteamUserStats.AttachLeaderboardUGC(handle, file));

			// Any result other than OK is logged with its code and reported as false.
			if (callResult.m_eResult != Steamworks.EResult.k_EResultOK)
			{
				Debug.LogError($"Failed to attach UGC {callResult.m_eResult}");
				return false;
			}

			return true;
		}

		public static implicit operator SteamLeaderboard(Steamworks.SteamLeaderboard_t handle) {
			return new SteamLeaderboard() {handle = handle};
		}
	}

	public struct LeaderboardFindResult {
		Steamworks.LeaderboardFindResult_t handle;
		public SteamLeaderboard leaderboard => handle.m_hSteamLeaderboard;
		/// <summary>
		/// A flag value of 1 means Steam found a leaderboard; any other value means the lookup
		/// failed.
		/// </summary>
		public bool isSuccess => handle.m_bLeaderboardFound == 1;

		public static implicit operator LeaderboardFindResult(Steamworks.LeaderboardFindResult_t callResult)
		{
			return new LeaderboardFindResult
			{
				handle = callResult
			};
		}
	}

}
