// Stand-in for UnityEngine.GUI, GUILayout, GUIUtility: plain calls that draw nothing and, with no input device,
// report no clicks or edits; layout calls hand back rects that follow a simple top-to-bottom flow.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class GUI
    {
        static GUISkin s_Skin;
        public static GUISkin skin { get => s_Skin ?? (s_Skin = ScriptableObject.CreateInstance<GUISkin>()); set => s_Skin = value; }
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static bool changed { get; set; }
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static string tooltip { get; set; } = "";
        internal static void Reset() { color = backgroundColor = contentColor = Color.white; enabled = true; changed = false; matrix = Matrix4x4.identity; GUILayout.Reset(); }

        public delegate void WindowFunction(int id);
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, GUIContent content) { }
        public static void Box(Rect position, GUIContent content, GUIStyle style) { }
        public static void Box(Rect position, Texture image) { }
        public static bool Button(Rect position, string text) => false;
        public static bool Button(Rect position, string text, GUIStyle style) => false;
        public static bool Button(Rect position, GUIContent content) => false;
        public static bool Button(Rect position, GUIContent content, GUIStyle style) => false;
        public static bool Button(Rect position, Texture image) => false;
        public static bool Button(Rect position, Texture image, GUIStyle style) => false;
        public static bool RepeatButton(Rect position, string text) => false;
        public static bool Toggle(Rect position, bool value, string text) => value;
        public static bool Toggle(Rect position, bool value, string text, GUIStyle style) => value;
        public static bool Toggle(Rect position, bool value, GUIContent content) => value;
        public static int Toolbar(Rect position, int selected, string[] texts) => selected;
        public static int Toolbar(Rect position, int selected, string[] texts, GUIStyle style) => selected;
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) => selected;
        public static string TextField(Rect position, string text) => text;
        public static string TextField(Rect position, string text, int maxLength) => text;
        public static string TextField(Rect position, string text, GUIStyle style) => text;
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => text;
        public static string PasswordField(Rect position, string password, char maskChar) => password;
        public static string PasswordField(Rect position, string password, char maskChar, GUIStyle style) => password;
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) => password;
        public static string TextArea(Rect position, string text) => text;
        public static string TextArea(Rect position, string text, GUIStyle style) => text;
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) => value;
        public static float VerticalSlider(Rect position, float value, float topValue, float bottomValue) => value;
        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) { }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) { func?.Invoke(id); return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text, GUIStyle style) { func?.Invoke(id); return clientRect; }
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content) { func?.Invoke(id); return clientRect; }
        public static void DragWindow() { }
        public static void DragWindow(Rect position) { }
        public static void BeginGroup(Rect position) => GUILayout.PushArea(position);
        public static void BeginGroup(Rect position, GUIStyle style) => GUILayout.PushArea(position);
        public static void BeginGroup(Rect position, string text, GUIStyle style) => GUILayout.PushArea(position);
        public static void EndGroup() => GUILayout.PopArea();
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) => scrollPosition;
        public static void EndScrollView() { }
        public static void EndScrollView(bool handleScrollWheel) { }
    }

    public sealed partial class GUILayoutOption { internal readonly int Kind; internal readonly float Value; internal GUILayoutOption(int kind, float value) { Kind = kind; Value = value; } }

    /// <summary>Automatic layout: every control takes a rect below the previous one (rows place them side by side).</summary>
    public static partial class GUILayout
    {
        sealed class Group { public Rect Area; public bool Horizontal; public float X, Y, RowHeight; }
        static readonly Stack<Group> s_Groups = new Stack<Group>();
        internal static void Reset() { s_Groups.Clear(); }
        internal static void PushArea(Rect r) => s_Groups.Push(new Group { Area = r, X = r.x, Y = r.y });
        internal static void PopArea() { if (s_Groups.Count > 0) s_Groups.Pop(); }
        static Group Top => s_Groups.Count > 0 ? s_Groups.Peek() : new Group { Area = new Rect(0, 0, Screen.width, Screen.height) };

        static Rect Take(Vector2 size, GUILayoutOption[] options)
        {
            foreach (var o in options ?? new GUILayoutOption[0])
            {
                if (o.Kind == 0 || o.Kind == 2) size.x = o.Value; else if (o.Kind == 1 || o.Kind == 3) size.y = o.Value;
                else if (o.Kind == 4 && size.x < o.Value) size.x = o.Value; else if (o.Kind == 5 && size.y < o.Value) size.y = o.Value;
                else if (o.Kind == 6 && size.x > o.Value) size.x = o.Value; else if (o.Kind == 7 && size.y > o.Value) size.y = o.Value;
            }
            if (s_Groups.Count == 0) PushArea(new Rect(0, 0, Screen.width, Screen.height));
            var g = s_Groups.Peek();
            var r = new Rect(g.X, g.Y, size.x, size.y);
            if (g.Horizontal) { g.X += size.x; g.RowHeight = Math.Max(g.RowHeight, size.y); }
            else g.Y += size.y;
            lastRect = r;
            return r;
        }
        internal static Rect lastRect { get; private set; }
        static Rect Content(GUIContent c, GUIStyle s, GUILayoutOption[] o) => Take((s ?? GUI.skin.label).CalcSize(c), o);
        static Rect Text(string t, GUIStyle s, GUILayoutOption[] o) => Content(new GUIContent(t), s, o);

        public static GUILayoutOption Width(float width) => new GUILayoutOption(0, width);
        public static GUILayoutOption Height(float height) => new GUILayoutOption(1, height);

        public static void Label(string text, params GUILayoutOption[] options) => Text(text, GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Text(text, style, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Content(content, GUI.skin.label, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Content(content, style, options);
        public static void Label(Texture image, params GUILayoutOption[] options) => Take(new Vector2(image?.width ?? 0, image?.height ?? 0), options);
        public static void Box(string text, params GUILayoutOption[] options) => Text(text, GUI.skin.box, options);
        public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) => Text(text, style, options);
        public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Content(content, style, options);
        public static bool Button(string text, params GUILayoutOption[] options) { Text(text, GUI.skin.button, options); return false; }
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { Text(text, style, options); return false; }
        public static bool Button(GUIContent content, params GUILayoutOption[] options) { Content(content, GUI.skin.button, options); return false; }
        public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { Content(content, style, options); return false; }
        public static bool Button(Texture image, params GUILayoutOption[] options) { Take(new Vector2(image?.width ?? 0, image?.height ?? 0), options); return false; }
        public static bool RepeatButton(string text, params GUILayoutOption[] options) { Text(text, GUI.skin.button, options); return false; }
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { Text(text, GUI.skin.toggle, options); return value; }
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) { Text(text, style, options); return value; }
        public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { Content(content, GUI.skin.toggle, options); return value; }
        public static int Toolbar(int selected, string[] texts, params GUILayoutOption[] options) { Text(string.Join(" ", texts), GUI.skin.button, options); return selected; }
        public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options) { Text(string.Join(" ", texts), style, options); return selected; }
        public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] options) { Text(string.Join(" ", texts), GUI.skin.button, options); return selected; }
        public static int SelectionGrid(int selected, string[] texts, int xCount, GUIStyle style, params GUILayoutOption[] options) { Text(string.Join(" ", texts), style, options); return selected; }
        public static string TextField(string text, params GUILayoutOption[] options) { Text(text, GUI.skin.textField, options); return text; }
        public static string TextField(string text, int maxLength, params GUILayoutOption[] options) { Text(text, GUI.skin.textField, options); return text; }
        public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { Text(text, style, options); return text; }
        public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options) { Text(text, style, options); return text; }
        public static string PasswordField(string password, char maskChar, params GUILayoutOption[] options) { Text(new string(maskChar, (password ?? "").Length), GUI.skin.textField, options); return password; }
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options) { Text(new string(maskChar, (password ?? "").Length), GUI.skin.textField, options); return password; }
        public static string PasswordField(string password, char maskChar, GUIStyle style, params GUILayoutOption[] options) { Text(new string(maskChar, (password ?? "").Length), style, options); return password; }
        public static string TextArea(string text, params GUILayoutOption[] options) { Text(text, GUI.skin.textArea, options); return text; }
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) { Text(text, style, options); return text; }
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) { Take(new Vector2(100, 12), options); return value; }
        public static float VerticalSlider(float value, float topValue, float bottomValue, params GUILayoutOption[] options) { Take(new Vector2(12, 100), options); return value; }
        public static void Space(float pixels) => Take(s_Groups.Count > 0 && s_Groups.Peek().Horizontal ? new Vector2(pixels, 0) : new Vector2(0, pixels), null);

        public static void BeginHorizontal(params GUILayoutOption[] options) => BeginGroup(true, options);
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) => BeginGroup(true, options);
        public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) => BeginGroup(true, options);
        public static void BeginVertical(params GUILayoutOption[] options) => BeginGroup(false, options);
        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options) => BeginGroup(false, options);
        public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) => BeginGroup(false, options);
        static void BeginGroup(bool horizontal, GUILayoutOption[] options)
        {
            var parent = Top;
            s_Groups.Push(new Group { Area = new Rect(parent.X, parent.Y, parent.Area.width, parent.Area.height), Horizontal = horizontal, X = parent.X, Y = parent.Y });
        }
        static void EndGroup()
        {
            if (s_Groups.Count == 0) return;
            var g = s_Groups.Pop();
            var size = g.Horizontal ? new Vector2(g.X - g.Area.x, g.RowHeight) : new Vector2(g.Area.width, g.Y - g.Area.y);
            if (s_Groups.Count > 0) { var p = s_Groups.Peek(); if (p.Horizontal) { p.X += size.x; p.RowHeight = Math.Max(p.RowHeight, size.y); } else p.Y += size.y; }
        }
        public static void BeginArea(Rect screenRect) => PushArea(screenRect);
        public static void BeginArea(Rect screenRect, GUIStyle style) => PushArea(screenRect);
        public static void BeginArea(Rect screenRect, string text) => PushArea(screenRect);
        public static void BeginArea(Rect screenRect, string text, GUIStyle style) => PushArea(screenRect);
        public static void BeginArea(Rect screenRect, GUIContent content, GUIStyle style) => PushArea(screenRect);
        public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { BeginGroup(false, options); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) { BeginGroup(false, options); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options) { BeginGroup(false, options); return scrollPosition; }
        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { BeginGroup(false, options); return scrollPosition; }
        public static void EndScrollView() => EndGroup();
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, params GUILayoutOption[] options) { PushArea(screenRect); func?.Invoke(id); PopArea(); return screenRect; }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text, GUIStyle style, params GUILayoutOption[] options) { PushArea(screenRect); func?.Invoke(id); PopArea(); return screenRect; }
    }

    public static partial class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height) => new Rect(0, 0, width, height);
        public static Rect GetRect(float width, float height, params GUILayoutOption[] options) => new Rect(0, 0, width, height);
        public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { var s = style.CalcSize(content); return new Rect(0, 0, s.x, s.y); }
    }

    public static partial class GUIUtility
    {
        public static int GetControlID(FocusType focus) => 0;
        public static int GetControlID(int hint, FocusType focus) => 0;
    }
    public enum FocusType { Native, Keyboard, Passive }

    public partial struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }
}
