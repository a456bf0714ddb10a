using System.Runtime.CompilerServices;

namespace GameCore
{
    /// <summary>
    /// Short names of LocalizationUtil.Localize for a text; the caller's file is the key's category, as with Localize.
    /// </summary>
    public static class LocalizationExtension
    {
        public static string I18NFinal(this string str, [CallerFilePath] string category = null) => str.Localize(null, category);

        public static string L(this string str, [CallerFilePath] string category = null) => str.Localize(null, category);

        public static string Localized(this string str, [CallerFilePath] string category = null) => str.Localize(null, category);
    }
}
