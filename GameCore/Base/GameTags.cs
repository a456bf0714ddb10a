/*
 * Tag names as strings for comparing against GameObject tags.
 */
namespace GameCore
{
    public static class GameTags
    {
        public static string Default = "Default";

        public static string MainCamera = "MainCamera";

        public static string Player = "Player";

        public static string Respawn = "Respawn";
    }
}
