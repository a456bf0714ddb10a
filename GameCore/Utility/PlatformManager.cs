using System;

namespace GameCore
{
    [Flags]
    public enum PlatformFlags
    {
        IsOmniControlSupported = 1,
    }

    public class PlatformManager
    {
        public static PlatformManager instance { get; } = new();
        public PlatformFlags flags;
    }

    public static class PlatformFlagsExtension
    {
        public static bool HasFlags(this PlatformFlags flags, PlatformFlags value) => (flags & value) == value;
    }
}
