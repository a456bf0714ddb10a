/*
 * Result of a leaderboard upload: a success flag, a message, the rank, and whether the rank
 * changed.
 */
namespace GameCore
{
    public struct UploadLeaderboardResult
    {
        public bool success;
        public string message;
        public int rank;
        public bool rankChanged;
    }
}
