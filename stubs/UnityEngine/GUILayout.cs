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

        public static void Label(Rect position, string text, GUIStyle style) { }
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




    }


    public partial struct Matrix4x4
    {
        public float m00, m01, m02, m03, m10, m11, m12, m13, m20, m21, m22, m23, m30, m31, m32, m33;
        public static Matrix4x4 identity => new Matrix4x4 { m00 = 1, m11 = 1, m22 = 1, m33 = 1 };
    }
}
