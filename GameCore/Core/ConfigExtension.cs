namespace GameCore
{
    public static class ConfigExtension
    {
        public static ConfigAccessor GetConfig(this string idOrName, bool logError = true) => Util.GetConfig(idOrName, logError);
    }
}
