using System;

namespace GameCore
{
    public static class SteamUtil
    {
        /// <summary>
        /// Steam leaderboards keep int scores: a score is kept as the bits of its float, ordered like the scores
        /// (negative floats are mirrored below zero), so any magnitude fits with float precision.
        /// </summary>
        public static int ToScoreInt(double score)
        {
            int bits = BitConverter.SingleToInt32Bits((float)score);
            return bits >= 0 ? bits : int.MinValue - bits;
        }

        public static double FromScoreInt(int score)
        {
            return BitConverter.Int32BitsToSingle(score >= 0 ? score : int.MinValue - score);
        }
    }
}
