namespace GameContent
{
    /// <summary>
    /// Keywords of a character's damage.
    /// </summary>
    public static class KWs_char
    {
        public const string seed = "seed";
        public const string homing = "homing";
    }

    /// <summary>
    /// Keys of a unit's extra strings.
    /// </summary>
    public static class KWs_unitData
    {
        public const string KillSupplyBoxItemId = "KillSupplyBoxItemId";
    }
}
