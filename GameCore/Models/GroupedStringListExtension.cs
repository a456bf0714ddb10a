namespace GameCore
{
    public static class GroupedStringListExtension
    {
        /// <summary>
        /// What 'other' holds beyond 'self' (e.g. the items a list var gained from its last value); self may be null.
        /// </summary>
        public static GroupedStringList GetDiff(this GroupedStringList self, GroupedStringList other) =>
            GroupedStringList.RemoveElements(other, self);
    }
}
