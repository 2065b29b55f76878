// Stand-in for UnityEngine.GUI and GUILayout: plain calls that draw nothing and, with no input device,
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
        internal static void Reset() { color = backgroundColor = contentColor = Color.white; enabled = true; changed = false; matrix = Matrix4x4.identity; GUILayout.Reset(); }

        public delegate void WindowFunction(int id);
        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Label(Rect position, GUIContent content) { }
        public static void Label(Rect position, GUIContent content, GUIStyle style) { }
        public static void Label(Rect position, Texture image) { }
        public static void Box(Rect position, string text) { }
        public static bool Button(Rect position, string text) => false;
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed partial class GUILayoutOption { internal readonly int Kind; internal readonly float Value; internal GUILayoutOption(int kind, float value) { Kind = kind; Value = value; } }

    /// <summary>Automatic layout: every control takes a rect below the previous one.</summary>
    public static partial class GUILayout
    {
        sealed class Group { public float X, Y; }
        static readonly Stack<Group> s_Groups = new Stack<Group>();
        internal static void Reset() { s_Groups.Clear(); }
        internal static void PushArea(Rect r) => s_Groups.Push(new Group { X = r.x, Y = r.y });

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
            g.Y += size.y;
            lastRect = r;
            return r;
        }
        internal static Rect lastRect { get; private set; }
        static Rect Content(GUIContent c, GUIStyle s, GUILayoutOption[] o) => Take((s ?? GUI.skin.label).CalcSize(c), o);
        static Rect Text(string t, GUIStyle s, GUILayoutOption[] o) => Content(new GUIContent(t), s, o);


        public static void Label(string text, params GUILayoutOption[] options) => Text(text, GUI.skin.label, options);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Text(text, style, options);
        public static void Label(GUIContent content, params GUILayoutOption[] options) => Content(content, GUI.skin.label, options);
        public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) => Content(content, style, options);
        public static void Label(Texture image, params GUILayoutOption[] options) => Take(new Vector2(image?.width ?? 0, image?.height ?? 0), options);

    }


    public partial struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }
}
