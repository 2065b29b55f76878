// Stand-in for UnityEngine.TextGenerator: lays text out in a rect with fixed glyph advances (ASCII half the font size
// wide, other characters the full size), wrapping, best fit and vertical truncation as Unity's settings ask.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial struct UIVertex
    {
        public Vector3 position; public Color32 color;
    }
    public partial struct UILineInfo { public int startCharIdx; public int height; public float topY; public float leading; }

    public partial struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor;
        public FontStyle fontStyle; public TextAnchor textAnchor; public bool resizeTextForBestFit;
        public int resizeTextMinSize, resizeTextMaxSize; public bool updateBounds; public VerticalWrapMode verticalOverflow; public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents; public Vector2 pivot;
    }

    public partial class TextGenerator
    {
        static readonly System.Text.RegularExpressions.Regex s_Tags = new System.Text.RegularExpressions.Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        readonly List<UIVertex> m_Verts = new List<UIVertex>();
        readonly List<UILineInfo> m_Lines = new List<UILineInfo>();
        public TextGenerator() { }
        /// <summary>
        /// initialCapacity is ignored here; in Unity it only presizes the generator's buffers, so
        /// the layout is unaffected.
        /// </summary>
        public TextGenerator(int initialCapacity) { }
        public IList<UIVertex> verts => m_Verts;
        public int characterCount { get; private set; }
        public int characterCountVisible { get; private set; }
        public int fontSizeUsedForBestFit { get; private set; }
        public Rect rectExtents { get; private set; }

        static float Advance(char ch, int size) => ch < 128 ? size * 0.5f : size;
        static List<(int start, string text)> Layout(string text, int size, float width, bool wrap)
        {
            var lines = new List<(int, string)>(); int index = 0;
            foreach (var raw in text.Split('\n'))
            {
                int start = index; var line = ""; float w = 0;
                foreach (var ch in raw)
                {
                    float a = Advance(ch, size);
                    if (wrap && line.Length > 0 && w + a > width + 0.01f) { lines.Add((start, line)); start += line.Length; line = ""; w = 0; }
                    line += ch; w += a;
                }
                lines.Add((start, line));
                index += raw.Length + 1;
            }
            return lines;
        }
        /// <summary>Lays out the text; returns true (the stand-in font has every glyph).</summary>
        public bool Populate(string str, TextGenerationSettings s)
        {
            var text = s.richText ? s_Tags.Replace(str ?? "", "") : str ?? "";
            var ext = s.generationExtents; bool wrap = s.horizontalOverflow == HorizontalWrapMode.Wrap;
            float spacing = s.lineSpacing == 0 ? 1 : s.lineSpacing;
            int size = s.fontSize;
            if (s.resizeTextForBestFit)
            {
                size = s.resizeTextMinSize;
                for (int t = s.resizeTextMaxSize; t >= s.resizeTextMinSize; t--)
                {
                    var l = Layout(text, t, ext.x, wrap);
                    if (l.Count * t * spacing <= ext.y + 0.01f && (wrap || l.All(x => x.text.Sum(c => Advance(c, t)) <= ext.x + 0.01f))) { size = t; break; }
                }
            }
            fontSizeUsedForBestFit = size;
            var laid = Layout(text, size, ext.x, wrap);
            int visibleLines = s.verticalOverflow == VerticalWrapMode.Overflow ? laid.Count : Math.Min(laid.Count, Math.Max(0, (int)Math.Floor((ext.y + 0.01f) / (size * spacing))));
            m_Verts.Clear(); m_Lines.Clear();
            characterCount = text.Length;
            // Every line starts at the rect's left and top edges, and glyph widths depend only on
            // the size. textAnchor, font, fontStyle and scaleFactor are ignored here, whereas
            // Unity aligns each line by the anchor and measures glyphs from the font.
            float top = ext.y * (1 - s.pivot.y), left = -ext.x * s.pivot.x;
            int visible = 0;
            for (int i = 0; i < laid.Count; i++)
            {
                float y = top - i * size * spacing;
                m_Lines.Add(new UILineInfo { startCharIdx = laid[i].start, height = size, topY = y, leading = size * spacing });
                if (i >= visibleLines) continue;
                float x = left;
                foreach (var ch in laid[i].text)
                {
                    float a = Advance(ch, size);
                    if (!char.IsWhiteSpace(ch))
                    {
                        m_Verts.Add(new UIVertex { position = new Vector3(x, y), color = s.color });
                        m_Verts.Add(new UIVertex { position = new Vector3(x + a, y), color = s.color });
                        m_Verts.Add(new UIVertex { position = new Vector3(x + a, y - size), color = s.color });
                        m_Verts.Add(new UIVertex { position = new Vector3(x, y - size), color = s.color });
                    }
                    x += a; visible++;
                }
                if (i < visibleLines - 1 || laid.Count > i + 1) visible += i + 1 < laid.Count && laid[i + 1].start > laid[i].start + laid[i].text.Length ? 1 : 0;
            }
            characterCountVisible = Math.Min(visible, characterCount);
            rectExtents = new Rect(left, top - ext.y, ext.x, ext.y);
            return true;
        }
    }
}
