namespace GameCore
{
	public struct LeaderboardEntry
	{
		private Steamworks.LeaderboardEntry_t handle;

		public int[] details;

		public ulong userId => handle.m_steamIDUser.m_SteamID;
		public int rank => handle.m_nGlobalRank;
		public double score => SteamUtil.FromScoreInt(handle.m_nScore);

		public LeaderboardEntry(Steamworks.LeaderboardEntry_t handle)
		{
			this.handle = handle;
			this.details = null;
		}
	}
}
