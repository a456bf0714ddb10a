// Stand-in for the Unity engine's smaller namespaces: UnityEngine.Rendering, .Serialization, .Scripting,
// .Profiling, .Assertions, .Internal, .Audio, .Animations, .Sprites, .TextCore(.LowLevel); and in UnityEngine
// itself Grid and ISerializationCallbackReceiver. A namespace that only a using directive of the game names
// keeps one of its types, empty.
using System;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }


    public class GridLayout : Behaviour
    {
        public enum CellSwizzle { XZY }
        public CellSwizzle cellSwizzle { get; set; }
    }

    public sealed class Grid : GridLayout { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { TwoSided }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum IndexFormat { UInt32 }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
    }
}

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute { }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}

namespace UnityEngine.Internal
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Class)]
    public sealed class ExcludeFromDocsAttribute : Attribute { }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine.Animations
{
    public enum Axis { }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        // Transparent margins around the sprite's rect within its texture rect: none here.
        public static Vector4 GetPadding(Sprite sprite) => Vector4.zero;
    }
}

namespace UnityEngine.TextCore
{
    public struct GlyphRect
    {
        public int x, y, width, height;
        public GlyphRect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public GlyphRect(Rect rect) : this((int)rect.x, (int)rect.y, (int)rect.width, (int)rect.height) { }
    }

    public struct GlyphMetrics
    {
        public float width, height, horizontalBearingX, horizontalBearingY, horizontalAdvance;
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
            this.width = width; this.height = height; horizontalBearingX = bearingX; horizontalBearingY = bearingY; horizontalAdvance = advance;
        }
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum GlyphRenderMode { }
}
