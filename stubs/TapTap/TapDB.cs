// Stand-in for TapTap.TapDB (TapTap's analytics SDK): nothing is sent or recorded.
namespace TapTap.TapDB
{
    public static class TapDB
    {
        public static void SetUser(string userId) { }
    }
}
