// Stand-in for UnityEngine's assets and scene components (textures, sprites, materials, shaders, fonts, text assets,
// cameras, renderers, colliders) and Resources, which reads assets from the Resources/ folder beside the player
// (absent assets give null). No renderer: nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's texture, sprite, material, shader, font and text asset classes with data
    /// held in memory. Resources.Load tries each file with the requested stem in ordinal order and
    /// keeps the first one that Read can turn into the requested type. It caches that hit under the
    /// type name and path. LoadAll reads every file below a folder instead.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public partial class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    /// <summary>A CPU-side RGBA image (pixels kept in memory; never uploaded anywhere).</summary>
    public partial class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Fixed at 1 whatever mipChain was given, whereas Unity reports the real level count of a
        /// mipmapped texture.
        /// </summary>
        public int mipmapCount => 1;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Resize(width, height); format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        void Resize(int w, int h) { base.width = Math.Max(1, w); base.height = Math.Max(1, h); m_Pixels = new Color32[base.width * base.height]; }
        public override int width { get => base.width; set { } }
        public override int height { get => base.height; set { } }
        public bool Reinitialize(int w, int h) { Resize(w, h); return true; }
        static Texture2D s_White;
        public static Texture2D whiteTexture => s_White ?? (s_White = Filled(Color.white, "UnityWhite"));
        static Texture2D Filled(Color c, string n) { var t = new Texture2D(4, 4) { name = n }; t.SetPixels(Enumerable.Repeat(c, 16).ToArray()); return t; }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        /// <summary>Decodes PNG/JPEG bytes with System.Drawing (libgdiplus); false when they are not an image.</summary>
        public bool LoadImage(byte[] data) => ImageCodec.Decode(this, data);
        public byte[] EncodeToPNG() => ImageCodec.EncodePng(this);
    }

    public partial class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }
        public int depth { get; set; }
    }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4, ARGB4444 = 5, DefaultHDR = 9 }

    public enum SpriteMeshType { FullRect, Tight }
    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Centered on the origin whatever the pivot, whereas in Unity the pivot shifts the center.
        /// For example, a 200x100 rect at 100 pixels per unit gives a size of 2x1.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, border = border, name = texture.name };
        }
    }

    public partial class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name, whereas Unity gives null when no shader of that name
        /// exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    /// <summary>Holds the properties set on it; nothing renders with them.</summary>
    public partial class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source) { shader = source.shader; name = source.name; foreach (var kv in source.m_Props) m_Props[kv.Key] = kv.Value; renderQueue = source.renderQueue; }
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public Texture GetTexture(string name) => m_Props.TryGetValue(name, out var v) ? v as Texture : null;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    /// <summary>A font that measures every glyph as half its size wide (no glyph rendering here).</summary>
    public partial class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new string[0];
        public int fontSize { get; set; } = 16;
        /// <summary>
        /// Always true, whereas Unity answers from the font's glyphs.
        /// </summary>
        public bool HasCharacter(char c) => true;
    }

    public partial class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes).TrimStart('\uFEFF');
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }


    /// <summary>Assets in the Resources/ folder beside the player: path without extension, any extension; absent gives null.</summary>
    public static partial class Resources
    {
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        internal static string Root => Path.Combine(Path.GetDirectoryName(typeof(Resources).Assembly.Location), "Resources");
        static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".xml", ".csv", ".lua", ".html", ".htm", ".yaml", ".fnt" };
        static readonly string[] s_ImageExt = { ".png", ".jpg", ".jpeg", ".tga", ".psd" };

        static IEnumerable<string> Files(string path)
        {
            if (path == null) return Enumerable.Empty<string>();
            var full = Path.Combine(Root, path.Replace('\\', '/').TrimStart('/'));
            var dir = Path.GetDirectoryName(full); var stem = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return Enumerable.Empty<string>();
            return Directory.GetFiles(dir, stem + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal);
        }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            var key = type.FullName + "|" + path;
            if (s_Cache.TryGetValue(key, out var hit) && hit) return hit;
            foreach (var f in Files(path))
            {
                var asset = Read(f, type);
                if (asset != null) { s_Cache[key] = asset; return asset; }
            }
            return null;
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();
        public static Object[] LoadAll(string path, Type type)
        {
            var dir = Path.Combine(Root, (path ?? "").Replace('\\', '/').TrimStart('/'));
            if (!Directory.Exists(dir)) return Load(path, type) is Object single ? new[] { single } : new Object[0];
            return Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".meta")).OrderBy(f => f, StringComparer.Ordinal)
                .Select(f => Read(f, type)).Where(o => o != null).ToArray();
        }
        public static T GetBuiltinResource<T>(string path) where T : Object => GetBuiltinResource(typeof(T), path) as T;
        public static Object GetBuiltinResource(Type type, string path)
        {
            // Serves only Font, named after the file stem and with Arial as its font name. Other
            // types give null, whereas Unity also supplies built-in assets of other types.
            if (type == typeof(Font)) return new Font(Path.GetFileNameWithoutExtension(path)) { fontNames = new[] { "Arial" } };
            return null;
        }
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType<T>(true);

        static Object Read(string file, Type type)
        {
            var ext = Path.GetExtension(file).ToLowerInvariant();
            var name = Path.GetFileNameWithoutExtension(file);
            bool image = s_ImageExt.Contains(ext);
            if (image && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Object) || type == typeof(Sprite)))
            {
                var t = new Texture2D(2, 2) { name = name };
                if (!t.LoadImage(File.ReadAllBytes(file))) return null;
                return type == typeof(Sprite) ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f)) : (Object)t;
            }
            if (type == typeof(TextAsset) || (type == typeof(Object) && (s_TextExt.Contains(ext) || !image && ext != ".prefab" && ext != ".asset" && ext != ".wav" && ext != ".ogg" && ext != ".mp3" && ext != ".ttf" && ext != ".otf")))
                return image ? null : new TextAsset(File.ReadAllBytes(file)) { name = name };
            if (ext == ".prefab" && (type == typeof(GameObject) || type == typeof(Object)))
            {
                // Gives an empty GameObject named after the file, whereas a prefab loaded in Unity
                // carries its saved components and children.
                var g = new GameObject(name);
                PlayerLoop.Unregister(g);
                return g;
            }
            if ((type == typeof(AudioClip) || type == typeof(Object)) && (ext == ".wav" || ext == ".ogg" || ext == ".mp3")) return new AudioClip { name = name };
            if ((type == typeof(Font)) && (ext == ".ttf" || ext == ".otf")) return new Font(name) { fontNames = new[] { name } };
            if (typeof(ScriptableObject).IsAssignableFrom(type) && (ext == ".asset" || ext == ".json"))
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                so.name = name;
                return so;
            }
            return null;
        }
    }
}
