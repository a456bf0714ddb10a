// Stand-in for the Unity engine's smaller namespaces: UnityEngine.Rendering, .Serialization, .Scripting,
// .Profiling, .Assertions, .Internal, .Audio, .Animations, .Sprites, .TextCore(.LowLevel); and in UnityEngine
// itself Grid and ISerializationCallbackReceiver.
using System;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public enum GridLayoutCellLayout { Rectangle, Hexagon, Isometric, IsometricZAsY }

    public class GridLayout : Behaviour
    {
        public enum CellSwizzle { XYZ, XZY, YXZ, YZX, ZXY, ZYX }
        public CellSwizzle cellSwizzle { get; set; }
        public Vector3 cellSize { get; set; } = Vector3.one;
        public Vector3 cellGap { get; set; }
        public GridLayoutCellLayout cellLayout { get; set; }
        public Vector3Int WorldToCell(Vector3 p)
        {
            var l = transform.InverseTransformPoint(p);
            return new Vector3Int(Mathf.FloorToInt(l.x / (cellSize.x + cellGap.x)), Mathf.FloorToInt(l.y / (cellSize.y + cellGap.y)), Mathf.FloorToInt(l.z / Mathf.Max(cellSize.z, 1e-6f)));
        }
        public Vector3 CellToWorld(Vector3Int c) => transform.TransformPoint(new Vector3(c.x * (cellSize.x + cellGap.x), c.y * (cellSize.y + cellGap.y), c.z * cellSize.z));
        public Vector3 GetCellCenterWorld(Vector3Int c) => transform.TransformPoint(new Vector3((c.x + 0.5f) * (cellSize.x + cellGap.x), (c.y + 0.5f) * (cellSize.y + cellGap.y), c.z * cellSize.z));
    }

    public sealed class Grid : GridLayout { }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public string oldName { get; }
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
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
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) throw new AssertionException("Value was False", message); }
        public static void IsFalse(bool condition, string message = null) { if (condition) throw new AssertionException("Value was True", message); }
        public static void IsNotNull(object value, string message = null) { if (value == null || value is Object o && !o) throw new AssertionException("Value was Null", message); }
        public static void IsNull(object value, string message = null) { if (!(value == null || value is Object o && !o)) throw new AssertionException("Value was not Null", message); }
        public static void AreEqual<T>(T expected, T actual, string message = null)
        {
            if (!Equals(expected, actual)) throw new AssertionException($"Values are not equal.\nExpected: {expected} == {actual}", message);
        }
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
    [Flags]
    public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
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
    public enum GlyphRenderMode { SMOOTH_HINTED = 4121, SMOOTH = 4117, RASTER_HINTED = 4122, RASTER = 4118 }
}
