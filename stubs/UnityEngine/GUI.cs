// Stand-in for UnityEngine (the Unity engine): the immediate-mode GUI (GUI, GUILayout, GUIStyle, ...) and
// Gizmos. Nothing is drawn and no GUI events arrive: buttons are never clicked, fields return their value.
using System;

namespace UnityEngine
{
    public sealed class GUIContent
    {
        public string text, tooltip;
        public GUIContent() { }
        public GUIContent(string text) { this.text = text; }
        public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        public Texture2D background { get; set; }
    }


    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            name = other.name; fontSize = other.fontSize; alignment = other.alignment; richText = other.richText;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            normal = new GUIStyleState { textColor = other.normal.textColor, background = other.normal.background };
        }
        public static implicit operator GUIStyle(string name) => new() { name = name };
        public static GUIStyle none => new();
        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;
        public RectOffset padding { get; set; } = new();
        public GUIStyleState normal { get; set; } = new();
        public Vector2 CalcSize(GUIContent content) => new((content?.text?.Length ?? 0) * Math.Max(fontSize, 12) * 0.6f, Math.Max(fontSize, 12) * 1.5f);
    }

    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle label { get; set; } = new("label");
    }

    public sealed class GUILayoutOption
    {
        internal readonly float value;
        internal GUILayoutOption(float value) { this.value = value; }
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7 }

    public sealed class Event
    {
        public static Event current { get; set; }
        public EventType type { get; set; }
        public Vector2 mousePosition { get; set; }
        public int button { get; set; }
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);
        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ??= ScriptableObject.CreateInstance<GUISkin>(); set => s_Skin = value; }
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool changed { get; set; }
        public static string tooltip { get; set; } = "";
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) => clientRect;
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
        public static void SetNextControlName(string name) { }
        public static string GetNameOfFocusedControl() => "";
        public static void FocusControl(string name) { }
    }

    public static class GUILayout
    {
        public static GUILayoutOption Width(float width) => new(width);
        public static GUILayoutOption Height(float height) => new(height);

        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(GUIContent content, GUILayoutOption[] options = null) { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => value;
        public static string TextField(string text, params GUILayoutOption[] options) => text;
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
        public static void Space(float pixels) { }
        public static void FlexibleSpace() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
        public static void EndScrollView() { }

        public sealed class HorizontalScope : IDisposable
        {
            public HorizontalScope(params GUILayoutOption[] options) { }
            public void Dispose() { }
        }

        public sealed class VerticalScope : IDisposable
        {
            public VerticalScope(params GUILayoutOption[] options) { }
            public VerticalScope(GUIStyle style, params GUILayoutOption[] options) { }
            public void Dispose() { }
        }
    }

    public enum FocusType { Passive = 2 }

    public static class GUIUtility
    {
        static int s_Id;
        public static string systemCopyBuffer { get; set; } = "";
        public static int GetControlID(FocusType focus) => ++s_Id;
    }

    public static class GUILayoutUtility
    {
        public static Rect GetLastRect() => new(0, 0, 1, 1);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new(0, 0, width, height);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => new(Vector2.zero, (style ?? new GUIStyle()).CalcSize(content));
    }

    public static class Gizmos
    {
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
