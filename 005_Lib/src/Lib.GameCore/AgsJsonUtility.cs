namespace GameCore
{
    public static class AgsJsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false) => null;
        public static T FromJson<T>(string json) => default;
    }
}
