// Stand-in for the NGUI widget library (global namespace, as in NGUI): widgets keep their state and sizes, labels
// measure their text, UIEventListener delegates run when their messages arrive; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>NGUI's growable array: buffer and size are public.</summary>
public partial class BetterList<T> : IEnumerable<T>
{
    public T[] buffer;
    public int size;
    void Grow() { var n = buffer == null ? 32 : Math.Max(buffer.Length << 1, 32); Array.Resize(ref buffer, n); }
    public void Add(T item) { if (buffer == null || size == buffer.Length) Grow(); buffer[size++] = item; }
    public void Clear() { size = 0; }
    public IEnumerator<T> GetEnumerator() { for (int i = 0; i < size; i++) yield return buffer[i]; }
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public static partial class NGUIText
{
    public enum Alignment { Automatic, Left, Center, Right, Justified }
    public enum SymbolStyle { None, Normal, Colored, NoOutline }
    /// <summary>
    /// Real NGUI measures each character from the font's glyph metrics. Here the width depends only
    /// on the character code and the size: "ab" at size 20 measures 10 + 10 = 20, and one character
    /// above code 127 at size 20 also measures 20.
    /// </summary>
    static float Glyph(char ch, int size) => ch < 128 ? size * 0.5f : size;
    /// <summary>Width of one line of text in a font of the given size (half the size per ASCII glyph, full size otherwise).</summary>
    public static float CalculatePrintedWidth(Font font, int size, string text)
    {
        float w = 0; foreach (var ch in StripSymbols(text ?? "")) w += Glyph(ch, size > 0 ? size : font?.fontSize ?? 16); return w;
    }
    internal static Vector2 PrintedSize(string text, int size, float spacingY)
    {
        var lines = (text ?? "").Split('\n');
        float w = lines.Max(l => l.Sum(ch => Glyph(ch, size)));
        return new Vector2(w, lines.Length * size + (lines.Length - 1) * spacingY);
    }
    static readonly System.Text.RegularExpressions.Regex s_Symbols = new System.Text.RegularExpressions.Regex(@"\[(-|[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|/?[biusc]|/?sub|/?sup|/?url(=[^\]]*)?)\]");
    public static string StripSymbols(string text) => text == null ? null : s_Symbols.Replace(text, "");
}

public static partial class NGUITools
{
    /// <summary>The first enabled camera whose culling mask holds the layer.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (var c in Camera.allCameras) if ((c.cullingMask & mask) != 0) return c;
        return null;
    }
}

/// <summary>Base of NGUI's rectangles: anchors and alpha.</summary>
public abstract partial class UIRect : MonoBehaviour
{
    [Serializable]
    public partial class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }
        public void Set(float relative, float absolute) { this.relative = relative; this.absolute = Mathf.FloorToInt(absolute + 0.5f); }
    }
    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint();
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public UIRect parent => transform.parent == null ? null : transform.parent.GetComponentInParent<UIRect>();
    public abstract float alpha { get; set; }
    public abstract float CalculateFinalAlpha(int frameID);
    public float finalAlpha => CalculateFinalAlpha(Time.frameCount);
    public abstract Vector3[] localCorners { get; }
    public abstract Vector3[] worldCorners { get; }
    /// <summary>Anchors all four sides to the target (null clears the anchors).</summary>
    public void SetAnchor(Transform t)
    {
        leftAnchor.target = rightAnchor.target = topAnchor.target = bottomAnchor.target = t;
        if (t != null) { leftAnchor.Set(0, 0); rightAnchor.Set(1, 0); bottomAnchor.Set(0, 0); topAnchor.Set(1, 0); }
        ResetAnchors();
    }
    /// <summary>
    /// Empty here, so setting anchors never moves or resizes the rect. In NGUI this step recaches
    /// the anchor targets so that the anchors take effect.
    /// </summary>
    public void ResetAnchors() { }
}

public partial class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }
    public enum AspectRatioSource { Free, BasedOnWidth, BasedOnHeight }
    public delegate void OnDimensionsChanged();
    public OnDimensionsChanged onChange;
    protected Color mColor = Color.white;
    protected Pivot mPivot = Pivot.Center;
    protected int mWidth = 100, mHeight = 100, mDepth;
    public AspectRatioSource keepAspectRatio;
    public float aspectRatio = 1;
    public UIGeometry geometry = new UIGeometry();

    public Color color { get => mColor; set { if (mColor != value) { mColor = value; MarkAsChanged(); } } }
    public override float alpha { get => mColor.a; set { var c = mColor; c.a = value; color = c; } }
    /// <summary>
    /// frameID is only passed up the parent chain, so the alpha is recomputed on every call. NGUI
    /// instead keeps the result for the frame and reuses it when the same frameID comes again.
    /// </summary>
    public override float CalculateFinalAlpha(int frameID)
    {
        float a = mColor.a;
        var p = parent;
        if (p != null) a *= p.CalculateFinalAlpha(frameID);
        else { var pan = GetComponentInParent<UIPanel>(); if (pan != null) a *= pan.alpha; }
        return isActiveAndEnabled ? a : 0;
    }
    public Pivot pivot { get => mPivot; set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } } }
    public Vector2 pivotOffset => PivotOffset(mPivot);
    internal static Vector2 PivotOffset(Pivot p)
    {
        float x = p == Pivot.TopLeft || p == Pivot.Left || p == Pivot.BottomLeft ? 0 : p == Pivot.TopRight || p == Pivot.Right || p == Pivot.BottomRight ? 1 : 0.5f;
        float y = p == Pivot.TopLeft || p == Pivot.Top || p == Pivot.TopRight ? 1 : p == Pivot.BottomLeft || p == Pivot.Bottom || p == Pivot.BottomRight ? 0 : 0.5f;
        return new Vector2(x, y);
    }
    public virtual int minWidth => 2;
    public virtual int minHeight => 2;
    public int width
    {
        get => mWidth;
        set { var v = Math.Max(value, minWidth); if (mWidth != v) { mWidth = v; if (keepAspectRatio == AspectRatioSource.BasedOnWidth) mHeight = Mathf.RoundToInt(mWidth / aspectRatio); Changed(); } }
    }
    public int height
    {
        get => mHeight;
        set { var v = Math.Max(value, minHeight); if (mHeight != v) { mHeight = v; if (keepAspectRatio == AspectRatioSource.BasedOnHeight) mWidth = Mathf.RoundToInt(mHeight * aspectRatio); Changed(); } }
    }
    public void SetDimensions(int w, int h) { mWidth = Math.Max(w, minWidth); mHeight = Math.Max(h, minHeight); Changed(); }
    void Changed() { MarkAsChanged(); onChange?.Invoke(); }
    public int depth { get => mDepth; set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } } }
    public Vector2 localSize => new Vector2(mWidth, mHeight);
    public virtual Vector4 drawingDimensions
    {
        get { var o = pivotOffset; float x0 = -o.x * mWidth, y0 = -o.y * mHeight; return new Vector4(x0, y0, x0 + mWidth, y0 + mHeight); }
    }
    public override Vector3[] localCorners
    {
        get { var d = drawingDimensions; return new[] { new Vector3(d.x, d.y), new Vector3(d.x, d.w), new Vector3(d.z, d.w), new Vector3(d.z, d.y) }; }
    }
    public override Vector3[] worldCorners => localCorners.Select(c => transform.TransformPoint(c)).ToArray();
    public virtual Material material { get; set; }
    public virtual Texture mainTexture { get => material?.mainTexture; set { } }
    public virtual Shader shader { get => material?.shader; set { } }
    public virtual Vector4 border { get => Vector4.zero; set { } }
    /// <summary>
    /// Does nothing in this stub. No panel rebuilds widget geometry, so only UILabel's override
    /// fills anything. In NGUI this marks the widget so that its panel rebuilds it.
    /// </summary>
    public virtual void MarkAsChanged() { }
    /// <summary>
    /// Empty in this stub, so a plain widget keeps any fractional position or scale. NGUI's base
    /// version rounds the local position and scale to whole units.
    /// </summary>
    public virtual void MakePixelPerfect() { }
    public virtual void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color> cols) { }
}

/// <summary>The vertices a widget last filled (nothing is drawn from them here).</summary>
public partial class UIGeometry
{
    public BetterList<Vector3> verts = new BetterList<Vector3>();
    public BetterList<Vector2> uvs = new BetterList<Vector2>();
    public BetterList<Color> cols = new BetterList<Color>();
    public void Clear() { verts.Clear(); uvs.Clear(); cols.Clear(); }
}

public partial class UISpriteData
{
    public string name = "Sprite";
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;
    public int paddingLeft, paddingRight, paddingTop, paddingBottom;
}

public partial class UIAtlas : MonoBehaviour
{
    public List<UISpriteData> spriteList { get; set; } = new List<UISpriteData>();
    public Material spriteMaterial { get; set; }
    public Texture texture => spriteMaterial?.mainTexture;
    public UIAtlas replacement { get; set; }
    public UISpriteData GetSprite(string name) => string.IsNullOrEmpty(name) ? null : (replacement != null ? replacement.GetSprite(name) : spriteList.FirstOrDefault(s => s.name == name));
}

public abstract partial class UIBasicSprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled, Advanced }
    protected Type mType = Type.Simple;
    public virtual Type type { get => mType; set { if (mType != value) { mType = value; MarkAsChanged(); } } }
    float mFill = 1;
    public float fillAmount { get => mFill; set { mFill = Mathf.Clamp01(value); MarkAsChanged(); } }
}

public partial class UISprite : UIBasicSprite
{
    UIAtlas mAtlas; string mSpriteName = "";
    public UIAtlas atlas { get => mAtlas; set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } } }
    public string spriteName { get => mSpriteName; set { if (mSpriteName != value) { mSpriteName = value ?? ""; MarkAsChanged(); } } }
    public bool isValid => GetAtlasSprite() != null;
    public UISpriteData GetAtlasSprite() => mAtlas?.GetSprite(mSpriteName);
    public override Material material { get => mAtlas?.spriteMaterial; set { } }
    public override Texture mainTexture { get => mAtlas?.texture; set { } }
    public override Vector4 border { get { var s = GetAtlasSprite(); return s == null ? Vector4.zero : new Vector4(s.borderLeft, s.borderBottom, s.borderRight, s.borderTop); } set { } }
    public override void MakePixelPerfect() { var s = GetAtlasSprite(); if (s != null && (type == Type.Simple || type == Type.Filled)) SetDimensions(s.width + s.paddingLeft + s.paddingRight, s.height + s.paddingTop + s.paddingBottom); }
}

public partial class UITexture : UIBasicSprite
{
    Texture mTexture; Material mMat; Shader mShader;
    public override Texture mainTexture { get => mTexture ?? mMat?.mainTexture; set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } } }
    public override Material material { get => mMat; set => mMat = value; }
    public override Shader shader { get => mShader ?? mMat?.shader; set => mShader = value; }
    public override void MakePixelPerfect() { if (mainTexture != null) SetDimensions(mainTexture.width, mainTexture.height); }
}

public partial class UILabel : UIWidget
{
    public enum Effect { None, Shadow, Outline, Outline8 }
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }
    public enum Crispness { Never, OnDesktop, Always }
    string mText = "";
    Font mFont; int mFontSize = 16;
    public string text { get => mText; set { var v = value ?? ""; if (mText != v) { mText = v; MarkAsChanged(); } } }
    public Font trueTypeFont { get => mFont; set => mFont = value; }
    public int fontSize { get => mFontSize; set { mFontSize = Mathf.Clamp(value, 0, 256); MarkAsChanged(); } }
    public FontStyle fontStyle { get; set; }
    NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    public NGUIText.Alignment alignment { get => mAlignment; set { mAlignment = value; MarkAsChanged(); } }
    Overflow mOverflow = Overflow.ShrinkContent;
    public Overflow overflowMethod { get => mOverflow; set { mOverflow = value; MarkAsChanged(); } }
    public Crispness keepCrispWhenShrunk { get; set; } = Crispness.OnDesktop;
    public Effect effectStyle { get; set; }
    public Color effectColor { get; set; } = Color.black;
    public Vector2 effectDistance { get; set; } = Vector2.one;
    public bool supportEncoding { get; set; } = true;
    public NGUIText.SymbolStyle symbolStyle { get; set; } = NGUIText.SymbolStyle.Normal;
    public int maxLineCount { get; set; }
    public int spacingX { get; set; }
    int mSpacingY;
    public int spacingY { get => mSpacingY; set { mSpacingY = value; MarkAsChanged(); } }
    public bool applyGradient { get; set; }
    public Color gradientTop { get; set; } = Color.white;
    public Color gradientBottom { get; set; } = new Color(0.7f, 0.7f, 0.7f);
    public bool overflowEllipsis { get; set; }

    string Plain => supportEncoding ? NGUIText.StripSymbols(mText) : mText;
    /// <summary>The text after wrapping to the widget's width (ResizeFreely never wraps).</summary>
    public string processedText => Wrap(Plain, finalFontSize);
    string Wrap(string text, int size)
    {
        if (overflowMethod == Overflow.ResizeFreely || size <= 0) return text;
        var lines = new List<string>();
        foreach (var raw in text.Split('\n'))
        {
            var line = "";
            foreach (var ch in raw)
            {
                if (line.Length > 0 && NGUIText.CalculatePrintedWidth(mFont, size, line + ch) > mWidth) { lines.Add(line); line = ""; }
                line += ch;
            }
            lines.Add(line);
        }
        if (maxLineCount > 0 && lines.Count > maxLineCount) lines.RemoveRange(maxLineCount, lines.Count - maxLineCount);
        return string.Join("\n", lines);
    }
    /// <summary>ShrinkContent lowers the size until the wrapped text fits the widget's rect.</summary>
    public int finalFontSize
    {
        get
        {
            if (overflowMethod != Overflow.ShrinkContent) return mFontSize;
            for (int s = mFontSize; s > 1; s--)
            {
                var size = NGUIText.PrintedSize(Wrap(Plain, s), s, spacingY);
                if (size.x <= mWidth + 0.01f && size.y <= mHeight + 0.01f) return s;
            }
            return 1;
        }
    }
    public Vector2 printedSize => NGUIText.PrintedSize(processedText, finalFontSize, spacingY);
    public void ProcessText() { if (overflowMethod == Overflow.ResizeFreely) { var s = printedSize; SetDimensions(Mathf.CeilToInt(s.x), Mathf.CeilToInt(s.y)); } else if (overflowMethod == Overflow.ResizeHeight) height = Mathf.CeilToInt(printedSize.y); }
    public override void MarkAsChanged()
    {
        if (overflowMethod == Overflow.ResizeFreely || overflowMethod == Overflow.ResizeHeight) { var s = NGUIText.PrintedSize(processedText, mFontSize, spacingY); if (overflowMethod == Overflow.ResizeFreely) mWidth = Math.Max(minWidth, Mathf.CeilToInt(s.x)); mHeight = Math.Max(minHeight, Mathf.CeilToInt(s.y)); }
        Fill();
    }
    /// <summary>Fills geometry with one quad per visible glyph, in local space, lines laid from the top of the
    /// widget and aligned in its width like NGUI (Automatic follows the pivot).</summary>
    void Fill()
    {
        if (geometry == null) return;
        geometry.Clear();
        int size = finalFontSize; var d = drawingDimensions; float width = d.z - d.x;
        var align = alignment;
        if (align == NGUIText.Alignment.Automatic) align = pivotOffset.x == 0 ? NGUIText.Alignment.Left : pivotOffset.x == 1 ? NGUIText.Alignment.Right : NGUIText.Alignment.Center;
        float y = d.w;
        foreach (var line in processedText.Split('\n'))
        {
            float w = NGUIText.CalculatePrintedWidth(mFont, size, line);
            float x = align == NGUIText.Alignment.Right ? d.z - w : align == NGUIText.Alignment.Center ? d.x + (width - w) * 0.5f : d.x;
            foreach (var ch in line)
            {
                float a = NGUIText.CalculatePrintedWidth(mFont, size, ch.ToString());
                if (!char.IsWhiteSpace(ch))
                {
                    geometry.verts.Add(new Vector3(x, y - size)); geometry.verts.Add(new Vector3(x, y));
                    geometry.verts.Add(new Vector3(x + a, y)); geometry.verts.Add(new Vector3(x + a, y - size));
                    for (int i = 0; i < 4; i++) { geometry.uvs.Add(Vector2.zero); geometry.cols.Add(mColor); }
                }
                x += a;
            }
            y -= size + spacingY;
        }
    }
    public override void MakePixelPerfect() => ProcessText();
    public override Material material { get => mFont?.material; set { } }
}

public partial class UIPanel : UIRect
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
    public static List<UIPanel> list = new List<UIPanel>();
    float mAlpha = 1;
    public override float alpha { get => mAlpha; set => mAlpha = Mathf.Clamp01(value); }
    public override float CalculateFinalAlpha(int frameID) { var p = transform.parent == null ? null : transform.parent.GetComponentInParent<UIPanel>(); return mAlpha * (p != null ? p.CalculateFinalAlpha(frameID) : 1); }
    public int depth { get; set; }
    public Clipping clipping { get; set; }
    public Vector4 baseClipRegion { get; set; }
    public Vector2 clipOffset { get; set; }
    public Vector2 clipSoftness { get; set; } = new Vector2(4, 4);
    public bool hasClipping => clipping == Clipping.SoftClip || clipping == Clipping.TextureMask;
    public Vector4 finalClipRegion
    {
        get
        {
            if (clipping == Clipping.None) { var s = GetViewSize(); return new Vector4(clipOffset.x, clipOffset.y, s.x, s.y); }
            return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w);
        }
    }
    public Vector2 GetViewSize() => clipping != Clipping.None ? new Vector2(baseClipRegion.z, baseClipRegion.w) : new Vector2(Screen.width, Screen.height);
    public override Vector3[] localCorners { get { var r = finalClipRegion; float x0 = r.x - r.z * 0.5f, y0 = r.y - r.w * 0.5f, x1 = x0 + r.z, y1 = y0 + r.w; return new[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) }; } }
    public override Vector3[] worldCorners => localCorners.Select(c => transform.TransformPoint(c)).ToArray();
    protected virtual void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }
}

/// <summary>NGUI's event camera. No input device: it never raises events itself, and reports no hovered object.</summary>
public partial class UICamera : MonoBehaviour
{
    public static List<UICamera> list = new List<UICamera>();
    public bool useMouse = true, useTouch = true, useKeyboard = true, useController = true;
    protected virtual void Awake() { if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDestroy() { list.Remove(this); }
}

/// <summary>Turns NGUI's event messages (OnSubmit, OnClick, OnDoubleClick) on its object into delegate calls.</summary>
public partial class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public VoidDelegate onSubmit, onClick, onDoubleClick;
    void OnSubmit() { onSubmit?.Invoke(gameObject); }
    void OnClick() { onClick?.Invoke(gameObject); }
    void OnDoubleClick() { onDoubleClick?.Invoke(gameObject); }
    public static UIEventListener Get(GameObject go) => go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
}

/// <summary>NGUI's callback reference: a delegate, or a target/method pair run by reflection.</summary>
[Serializable]
public partial class EventDelegate
{
    public delegate void Callback();
    public MonoBehaviour target; public string methodName; public bool oneShot;
    Callback mCached;
    public static EventDelegate current;
    public EventDelegate() { }
    public EventDelegate(Callback call) { mCached = call; }
    public EventDelegate(MonoBehaviour target, string methodName) { this.target = target; this.methodName = methodName; }
    public bool Execute()
    {
        if (mCached != null) { mCached(); return true; }
        if (target == null || string.IsNullOrEmpty(methodName)) return false;
        // Here the target/method pair goes through SendMessage, so every component on the target's
        // GameObject with that method name receives the call, and no parameters are passed. NGUI's
        // EventDelegate invokes the named method on the target component itself by reflection.
        target.SendMessage(methodName, null, SendMessageOptions.DontRequireReceiver); return true;
    }
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (var d in list.ToArray()) { if (d == null) continue; var prev = current; current = d; try { d.Execute(); } catch (Exception e) { Debug.LogException(e); } current = prev; if (d.oneShot) list.Remove(d); }
    }
}

/// <summary>An NGUI text field; no keyboard here, so value only changes when code sets it.</summary>
public partial class UIInput : MonoBehaviour
{
    public enum InputType { Standard, AutoCorrect, Password }
    public enum Validation { None, Integer, Float, Alphanumeric, Username, Name, Filename }
    public delegate char OnValidate(string text, int charIndex, char addedChar);
    public static UIInput current;
    public UILabel label;
    public InputType inputType = InputType.Standard;
    public bool hideInput;
    public Validation validation = Validation.None;
    public int characterLimit;
    public string savedAs;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    public OnValidate onValidate;
    string mValue = "", mDefaultText = "";
    public string defaultText { get => mDefaultText; set { mDefaultText = value ?? ""; UpdateLabel(); } }
    /// <summary>Setting the value validates it, clips it to characterLimit, updates the label and runs onChange.</summary>
    public string value
    {
        get => mValue;
        set
        {
            var v = Validate(value ?? "");
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == mValue) { UpdateLabel(); return; }
            mValue = v;
            UpdateLabel();
            var prev = current; current = this; EventDelegate.Execute(onChange); current = prev;
        }
    }
    string Validate(string s)
    {
        if (validation == Validation.None && onValidate == null) return s;
        var sb = new System.Text.StringBuilder();
        for (int i = 0; i < s.Length; i++)
        {
            var ch = s[i];
            if (onValidate != null) ch = onValidate(sb.ToString(), sb.Length, ch);
            else if (validation == Validation.Integer && !(char.IsDigit(ch) || (ch == '-' && sb.Length == 0))) ch = '\0';
            else if (validation == Validation.Float && !(char.IsDigit(ch) || (ch == '-' && sb.Length == 0) || (ch == '.' && !sb.ToString().Contains('.')))) ch = '\0';
            else if (validation == Validation.Alphanumeric && !char.IsLetterOrDigit(ch)) ch = '\0';
            else if ((validation == Validation.Username || validation == Validation.Filename) && (char.IsWhiteSpace(ch) || "/\\:*?\"<>|".IndexOf(ch) >= 0)) ch = '\0';
            else if (validation == Validation.Name && !(char.IsLetter(ch) || ch == ' ' || ch == '\'')) ch = '\0';
            if (ch != '\0') sb.Append(ch);
        }
        return sb.ToString();
    }
    void UpdateLabel()
    {
        if (label == null) return;
        label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : inputType == InputType.Password && !hideInput ? new string('*', mValue.Length) : mValue;
    }
}

public partial class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }
    public Movement movement = Movement.Horizontal;
    public Vector2 customMovement = new Vector2(1f, 0f);
    public UIPanel panel => GetComponent<UIPanel>();
    public Bounds bounds
    {
        get
        {
            var ws = GetComponentsInChildren<UIWidget>().Where(w => w.isActiveAndEnabled).ToArray();
            if (ws.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var b = new Bounds(transform.InverseTransformPoint(ws[0].worldCorners[0]), Vector3.zero);
            foreach (var w in ws) foreach (var c in w.worldCorners) b.Encapsulate(transform.InverseTransformPoint(c));
            return b;
        }
    }
    /// <summary>
    /// Empty because bounds here is recomputed from the active widgets on every read. NGUI caches
    /// the bounds, and this call clears that cache.
    /// </summary>
    public void InvalidateBounds() { }
    /// <summary>
    /// Here the content simply returns to the local origin and the clip offset returns to zero.
    /// NGUI's version instead scrolls, through SetDragAmount, so that the content's pivot corner
    /// lines up with the panel.
    /// </summary>
    public void ResetPosition() { var p = panel; if (p == null) return; p.clipOffset = Vector2.zero; transform.localPosition = Vector3.zero; }
    /// <summary>Moves the content by a panel-space offset, the clip offset following the other way.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        var p = panel; if (p != null) { var co = p.clipOffset; co.x -= relative.x; co.y -= relative.y; p.clipOffset = co; }
    }
    public void SetDragAmount(float x, float y, bool updateScrollbars)
    {
        var p = panel; if (p == null) return;
        var b = bounds; var clip = p.finalClipRegion;
        float hx = Math.Max(0, b.size.x - clip.z), hy = Math.Max(0, b.size.y - clip.w);
        var target = new Vector2(b.min.x + clip.z * 0.5f + hx * x, b.max.y - clip.w * 0.5f - hy * y);
        var offset = new Vector3(clip.x - target.x, clip.y - target.y);
        if (movement == Movement.Horizontal) offset.y = 0; else if (movement == Movement.Vertical) offset.x = 0;
        MoveRelative(offset);
    }
}

public partial class UIProgressBar : UIWidgetContainer
{
    public static UIProgressBar current;
    public UIWidget foregroundWidget;
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    protected float mValue = 1f;
    public float value
    {
        get => numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue;
        set { var v = Mathf.Clamp01(value); if (mValue == v) return; mValue = v; ForceUpdate(); var prev = current; current = this; EventDelegate.Execute(onChange); current = prev; }
    }
    public virtual void ForceUpdate() { if (foregroundWidget is UIBasicSprite s && s.type == UIBasicSprite.Type.Filled) s.fillAmount = value; }
}
public partial class UISlider : UIProgressBar { }
public partial class UIWidgetContainer : MonoBehaviour { }

public partial class UIButtonColor : UIWidgetContainer
{
    public enum State { Normal, Hover, Pressed, Disabled }
    protected State mState;
    public virtual bool isEnabled { get => enabled; set => enabled = value; }
    /// <summary>
    /// Only records the state here, so nothing is tinted. NGUI's version also tweens the target
    /// widget's color to match the new state.
    /// </summary>
    public virtual void SetState(State s, bool instant) { mState = s; }
}

/// <summary>An NGUI button: an OnClick message on an enabled button runs its onClick delegates.</summary>
public partial class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool mEnabled = true;
    public override bool isEnabled { get => enabled && mEnabled; set { mEnabled = value; SetState(value ? State.Normal : State.Disabled, false); } }
    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); } finally { current = null; }
    }
}

/// <summary>Sends a message to a target when its object is clicked or pressed.</summary>
public partial class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }
    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren;
    void OnClick() { if (enabled && trigger == Trigger.OnClick) Send(); }
    void OnDoubleClick() { if (enabled && trigger == Trigger.OnDoubleClick) Send(); }
    void OnPress(bool isPressed) { if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send(); }
    void OnHover(bool isOver) { if (enabled && ((isOver && trigger == Trigger.OnMouseOver) || (!isOver && trigger == Trigger.OnMouseOut))) Send(); }
    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        var t = target != null ? target : gameObject;
        if (includeChildren) foreach (var c in t.GetComponentsInChildren<Transform>()) c.gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        else t.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Keeps its object at a side of the screen (or of a container widget).</summary>
public partial class UIAnchor : MonoBehaviour
{
}

/// <summary>An NGUI bitmap font: named, with symbols (sequences drawn as sprites) it can match in text.</summary>
public partial class UIFont : MonoBehaviour
{
    public List<BMSymbol> symbols = new List<BMSymbol>();
    /// <summary>The longest symbol whose sequence starts at offset, or null.</summary>
    public BMSymbol MatchSymbol(string text, int offset, int textLength)
    {
        BMSymbol best = null;
        foreach (var s in symbols)
            if (!string.IsNullOrEmpty(s.sequence) && offset + s.sequence.Length <= textLength && string.CompareOrdinal(text, offset, s.sequence, 0, s.sequence.Length) == 0 && (best == null || s.sequence.Length > best.sequence.Length)) best = s;
        return best;
    }
}
[Serializable] public partial class BMSymbol { public string sequence; }

public partial class UILabel
{
    public UIFont bitmapFont { get; set; }
    /// <summary>Whether the label follows the default-language hook (font swap on locale change); false keeps what code sets.</summary>
    public bool useDefaultLanguage { get; private set; } = true;
    public void SetDefaultLanguage(bool value) => useDefaultLanguage = value;
}

public partial class UIWidget
{
    /// <summary>Sets the pivot without moving the widget's corners' reference (NGUI's raw pivot).</summary>
    public Pivot rawPivot { get => mPivot; set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } } }
}

public partial class UIScrollView
{
    /// <summary>
    /// Empty because there is no drag momentum or spring in this stub. NGUI's version clears the
    /// scroll momentum and stops any spring moving the panel.
    /// </summary>
    public void StopMovement() { }
    public bool canMoveVertically => movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0);
    /// <summary>True when vertical movement is allowed and the content is taller than the clip region.</summary>
    public bool shouldMoveVertically { get { var p = panel; if (!canMoveVertically || p == null) return false; float size = bounds.size.y; if (p.clipping == UIPanel.Clipping.SoftClip) size += p.clipSoftness.y * 2; return size > p.finalClipRegion.w + 0.001f; } }
}
