/*
 * Bundles the values shown for battle pass progress: fill percent, text, splitter position, rating
 * progress and a condition string.
 */
namespace GameCore
{
    public struct BattlePassProgressInfo
    {
        public float percent;
        public string progressText;
        public float passSplitterPercent;
        public float ratingProgress;
        public string conditionString;
    }
}
