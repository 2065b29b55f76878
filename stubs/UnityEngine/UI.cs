// Stand-in for Unity's uGUI (UnityEngine.UI and Canvas/CanvasGroup/RectTransformUtility): components keep their
// state, Button.onClick runs its listeners, ScrollRect scrolls its content, text measures itself; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public partial class Canvas : Behaviour
    {
        public static event Action willRenderCanvases;
        public static void ForceUpdateCanvases() { willRenderCanvases?.Invoke(); }
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        public float scaleFactor { get; set; } = 1;
        public Canvas rootCanvas { get { Canvas root = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; } return root; } }
        public bool isRootCanvas => rootCanvas == this;
        /// <summary>Like Unity, a screen-space overlay root canvas sits at the screen's centre scaled by its scale factor,
        /// so its world space is screen pixels.</summary>
        internal void SyncScreen()
        {
            if (renderMode != RenderMode.ScreenSpaceOverlay || transform == null || transform.parent != null) return;
            transform.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0);
            transform.rotation = Quaternion.identity;
            transform.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
        }
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }


    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var world = cam == null ? new Vector3(screenPoint.x, screenPoint.y, rect.position.z) : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.WorldToScreenPoint(rect.position).z));
            localPoint = rect.InverseTransformPoint(world);
            // Always returns true. With a camera it takes the point at the rect's depth from the
            // camera, whereas Unity intersects the camera ray with the rectangle's plane and
            // returns false when the ray misses it.
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            return rect.rect.Contains(local);
        }
    }

    public partial class GameObject
    {
        /// <summary>UI components live on a RectTransform: like Unity, adding one swaps a plain Transform for it.</summary>
        internal void EnsureRectTransform()
        {
            if (transform is RectTransform) return;
            var rt = new RectTransform { m_GameObject = this };
            rt.Adopt(transform);
            m_Components[m_Components.IndexOf(transform)] = rt;
            m_Transform = rt;
        }
    }

    public partial class Transform
    {
        internal void Adopt(Transform old)
        {
            var lp = old.localPosition;
            CopyFrom(old);
            var p = old.parent;
            if (p != null) { var i = p.Children.IndexOf(old); p.Children[i] = this; SetParentField(p); }
            foreach (var c in old.Children.ToArray()) { Children.Add(c); c.SetParentField(this); }
            old.Children.Clear();
            old.m_Destroyed = true;
            localPosition = lp;
        }
    }
}

namespace UnityEngine.UI
{
    internal interface INeedsRectTransform { }

    public abstract partial class Graphic : UIBehaviour, INeedsRectTransform
    {
        Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get; set; } = true;
        public virtual Texture mainTexture => Texture2D.whiteTexture;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
        /// <summary>
        /// Only tests the rectangle. Unity's Graphic.Raycast also consults ICanvasRaycastFilter
        /// components such as masks and CanvasGroup.blocksRaycasts up the hierarchy.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) => isActiveAndEnabled && RectTransformUtility.RectangleContainsScreenPoint(rectTransform, sp, eventCamera);
    }
    public abstract partial class MaskableGraphic : Graphic { }

    /// <summary>Text whose size comes from the font size: ASCII glyphs are half as wide as the font size, others as wide.</summary>
    public partial class Text : MaskableGraphic
    {
        string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }
        public float lineSpacing { get; set; } = 1;
        public float pixelsPerUnit => canvas?.scaleFactor ?? 1;
        public override Texture mainTexture => Texture2D.whiteTexture;
        static readonly System.Text.RegularExpressions.Regex s_Tags = new System.Text.RegularExpressions.Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        string Plain => supportRichText ? s_Tags.Replace(m_Text, "") : m_Text;
        float LineWidth(string line, int size) { float w = 0; foreach (var ch in line) w += ch < 128 ? size * 0.5f : size; return w; }
        int Lines(int size, float width)
        {
            int n = 0;
            foreach (var l in Plain.Split('\n')) n += horizontalOverflow == HorizontalWrapMode.Wrap && width > 0 ? Math.Max(1, (int)Math.Ceiling(LineWidth(l, size) / width)) : 1;
            return n;
        }
        /// <summary>
        /// Counts each line as the ceiling of its width over the rect width, so it can differ from
        /// Populate's character-by-character breaks. Unity measures through a text generator that
        /// wraps at word boundaries.
        /// </summary>
        public virtual float preferredHeight => Lines(fontSize, horizontalOverflow == HorizontalWrapMode.Wrap ? rectTransform.rect.width : 0) * fontSize * lineSpacing;
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, fontSize = fontSize, fontStyle = fontStyle, lineSpacing = lineSpacing, richText = supportRichText, textAnchor = alignment, color = color,
            resizeTextForBestFit = resizeTextForBestFit, resizeTextMinSize = resizeTextMinSize, resizeTextMaxSize = resizeTextMaxSize,
            horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow, generationExtents = extents, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f), scaleFactor = pixelsPerUnit, updateBounds = true
        };
        TextGenerator m_Generator;
        /// <summary>
        /// Repopulates on every read with the current text and rect. Unity's cachedTextGenerator
        /// returns the generator as it was last populated during a rebuild, without populating it
        /// again.
        /// </summary>
        public TextGenerator cachedTextGenerator { get { var g = m_Generator ?? (m_Generator = new TextGenerator()); g.Populate(m_Text, GetGenerationSettings(rectTransform.rect.size)); return g; } }
    }

    public partial class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Sprite overrideSprite { get => m_Override ?? sprite; set => m_Override = value; }
        Sprite m_Override;
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public override Texture mainTexture => overrideSprite?.texture ?? Texture2D.whiteTexture;
    }
    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture => texture ?? Texture2D.whiteTexture;
    }


    public partial class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler, INeedsRectTransform
    {
        static readonly List<Selectable> s_All = new List<Selectable>();
        bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get; set; }
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent) { var g = t.GetComponent<CanvasGroup>(); if (g != null && g.enabled) { if (!g.interactable) return false; if (g.ignoreParentGroups) break; } }
            return true;
        }
        protected virtual void OnEnable() { if (!s_All.Contains(this)) s_All.Add(this); }
        protected virtual void OnDisable() { s_All.Remove(this); }
        /// <summary>
        /// These handlers do nothing here. Unity's Selectable tracks hover, press and selection in
        /// them and plays its colour or sprite transition.
        /// </summary>
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    /// <summary>A clickable button: a pointer click or submit on an interactable button runs onClick's listeners.</summary>
    public partial class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public partial class ButtonClickedEvent : UnityEvent { }
        ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (IsActive() && IsInteractable()) m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }



    public partial class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public RectTransform handleRect { get; set; }
        public Direction direction { get; set; }
        float m_Value;
        /// <summary>
        /// Stores the clamped value only. Unity's Scrollbar also moves handleRect to match the
        /// value.
        /// </summary>
        public void SetValueWithoutNotify(float v) => m_Value = Mathf.Clamp01(v);
    }

    /// <summary>A scroll view: scroll events move content inside the viewport; the normalized positions follow.</summary>
    public partial class ScrollRect : UIBehaviour, IScrollHandler, INeedsRectTransform
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }
        [Serializable] public partial class ScrollRectEvent : UnityEvent<Vector2> { }
        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        /// <summary>
        /// inertia, decelerationRate and velocity are only stored, because nothing here moves
        /// content over time. Unity keeps scrolling with decaying velocity in LateUpdate.
        /// </summary>
        public bool inertia { get; set; } = true;
        public float decelerationRate { get; set; } = 0.135f;
        public float scrollSensitivity { get; set; } = 1;
        public Vector2 velocity { get; set; }
        public Scrollbar horizontalScrollbar { get; set; }
        public Scrollbar verticalScrollbar { get; set; }
        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
        RectTransform View => viewport ?? transform as RectTransform;
        // Content bounds in the viewport's space.
        Bounds ContentBounds()
        {
            if (content == null) return new Bounds();
            var r = content.rect; var p = content.localPosition;
            var min = new Vector3(p.x + r.xMin, p.y + r.yMin); var max = new Vector3(p.x + r.xMax, p.y + r.yMax);
            var b = new Bounds(); b.SetMinMax(min, max); return b;
        }
        float Normalized(int axis)
        {
            var view = View.rect; var b = ContentBounds();
            float hidden = b.size[axis] - (axis == 0 ? view.width : view.height);
            if (hidden <= 0) return b.min[axis] > (axis == 0 ? view.xMin : view.yMin) ? 1 : 0;
            return ((axis == 0 ? view.xMin : view.yMin) - b.min[axis]) / hidden;
        }
        void SetNormalized(float value, int axis)
        {
            if (content == null) return;
            var view = View.rect; var b = ContentBounds();
            float hidden = b.size[axis] - (axis == 0 ? view.width : view.height);
            float target = (axis == 0 ? view.xMin : view.yMin) - value * hidden;
            var delta = target - b.min[axis];
            if (Math.Abs(delta) < 0.01f) return;
            var p = content.localPosition; p[axis] += delta; content.localPosition = p;
            UpdateBars();
            onValueChanged.Invoke(normalizedPosition);
        }
        void UpdateBars()
        {
            horizontalScrollbar?.SetValueWithoutNotify(horizontalNormalizedPosition);
            verticalScrollbar?.SetValueWithoutNotify(verticalNormalizedPosition);
        }
        public float horizontalNormalizedPosition { get => Normalized(0); set => SetNormalized(value, 0); }
        public float verticalNormalizedPosition { get => Normalized(1); set => SetNormalized(value, 1); }
        public Vector2 normalizedPosition { get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); set { horizontalNormalizedPosition = value.x; verticalNormalizedPosition = value.y; } }
        public void StopMovement() { velocity = Vector2.zero; }
        /// <summary>Moves content by the wheel delta (a negative y scrolls down), clamped to the content's extent.</summary>
        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || content == null) return;
            var delta = data.scrollDelta; delta.y *= -1;
            if (vertical && !horizontal && Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x;
            if (horizontal && !vertical && Math.Abs(delta.y) > Math.Abs(delta.x)) delta.x = delta.y;
            if (!horizontal) delta.x = 0;
            if (!vertical) delta.y = 0;
            var p = content.localPosition; p.x += delta.x * scrollSensitivity; p.y += delta.y * scrollSensitivity; content.localPosition = p;
            // Elastic is clamped at once, like Clamped. Unity lets Elastic content overshoot and
            // springs it back over the following frames.
            if (movementType != MovementType.Unrestricted) Clamp();
            UpdateBars();
            onValueChanged.Invoke(normalizedPosition);
        }
        void Clamp()
        {
            var view = View.rect; var b = ContentBounds(); var p = content.localPosition;
            for (int axis = 0; axis < 2; axis++)
            {
                float vmin = axis == 0 ? view.xMin : view.yMin, vmax = axis == 0 ? view.xMax : view.yMax, offset = 0;
                if (b.size[axis] <= vmax - vmin) { if (axis == 1) offset = vmax - b.max[axis]; else offset = vmin - b.min[axis]; }
                else if (b.min[axis] > vmin) offset = vmin - b.min[axis];
                else if (b.max[axis] < vmax) offset = vmax - b.max[axis];
                p[axis] += offset;
            }
            content.localPosition = p;
        }
    }

    public partial class InputField : Selectable, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        [Serializable] public partial class SubmitEvent : UnityEvent<string> { }
        [Serializable] public partial class OnChangeEvent : UnityEvent<string> { }
        string m_Text = "";
        /// <summary>
        /// Only truncates to characterLimit and masks Password and Pin text. Unity's setter also
        /// drops characters that the content type's validation rejects.
        /// </summary>
        public string text { get => m_Text; set { var v = value ?? ""; if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit); if (v == m_Text) return; m_Text = v; if (textComponent != null) textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string(asteriskChar, v.Length) : v; onValueChanged.Invoke(v); } }
        public Text textComponent { get; set; }
        public ContentType contentType { get; set; }
        public int characterLimit { get; set; }
        public char asteriskChar { get; set; } = '*';
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        /// <summary>
        /// Fires onSubmit directly, even when the field is not interactable. Unity's
        /// InputField.OnSubmit instead activates the field for editing.
        /// </summary>
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(m_Text); }
    }

    public partial class RectMask2D : UIBehaviour, INeedsRectTransform { public RectTransform rectTransform => transform as RectTransform; }

    public partial class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1;
        /// <summary>The factor the scaler gives its canvas for the current screen (Unity's log-space blend).</summary>
        public float EffectiveScale
        {
            get
            {
                // Every mode except ScaleWithScreenSize returns scaleFactor, so
                // ConstantPhysicalSize ignores screen DPI here, unlike Unity.
                if (uiScaleMode != ScaleMode.ScaleWithScreenSize) return scaleFactor;
                float lw = Mathf.Log(Screen.width / referenceResolution.x, 2), lh = Mathf.Log(Screen.height / referenceResolution.y, 2);
                switch (screenMatchMode)
                {
                    case ScreenMatchMode.Expand: return Math.Min(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
                    case ScreenMatchMode.Shrink: return Math.Max(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
                    default: return Mathf.Pow(2, Mathf.Lerp(lw, lh, matchWidthOrHeight));
                }
            }
        }
        protected virtual void Update() { var c = GetComponent<Canvas>(); if (c != null) { c.scaleFactor = EffectiveScale; c.SyncScreen(); } }
    }

    public partial class GraphicRaycaster : BaseRaycaster
    {
        public override Camera eventCamera => GetComponent<Canvas>()?.worldCamera;
        /// <summary>Graphics under the event position in this canvas, topmost (last drawn) first.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Hits are ordered by reverse hierarchy order only. Unity's GraphicRaycaster also
            // sorts by canvas depth and applies blocking objects and reversed-graphic checks.
            var graphics = GetComponentsInChildren<Graphic>().Where(g => g.raycastTarget && g.isActiveAndEnabled && g.Raycast(eventData.position, eventCamera)).ToArray();
            for (int i = graphics.Length - 1; i >= 0; i--)
                resultAppendList.Add(new RaycastResult { gameObject = graphics[i].gameObject, module = this, depth = i, screenPosition = eventData.position, index = resultAppendList.Count });
        }
    }

}
