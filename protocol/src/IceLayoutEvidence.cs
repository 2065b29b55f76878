/*
 * Records the on-screen geometry of every visible NGUI UILabel and Unity UI Text on the current
 * page and writes it to a JSON report, along with per-label findings and overlap candidates.
 * Capture builds one Label row per label, holding its assigned box, its nearest container and a
 * clip rectangle narrowed by clipping ancestors. It then passes the label's vertices to Geometry,
 * which turns glyph quads into screen rectangles and adds findings. Once every row exists, each
 * pair of rows on the same surface is compared glyph by glyph inside their clips. The report is
 * written to layout/<locale>-<page>.json under the given directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reviewer aid, not a pass/fail oracle. Captures rendered bounds and marks
/// candidate collisions for one already-opened visual page; no state mutations.
/// </summary>
public static class IceLayoutEvidence
{
    /// <summary>
    /// Flat x/y/width/height copy of a Rect, so the report carries plain numbers.
    /// </summary>
    [Serializable] private sealed class Box { public float x, y, width, height; public Box(Rect r) { x = r.x; y = r.y; width = r.width; height = r.height; } }
    [Serializable] private sealed class Label
    {
        public string path, surface, text, processed, font; public int requestedSize, actualSize; public float screenSize, alpha;
        public bool clipped, hasGeometry;
        public Box assigned, rendered, visible, clip, container;
        public string containerPath;
        public string[] findings;
        /// <summary>
        /// Working rectangles used while measuring; NonSerialized keeps them out of the JSON, where
        /// the Box fields carry their values instead, and glyphs holds one screen rectangle per
        /// kept quad.
        /// </summary>
        [NonSerialized] public Rect allocated, glyphBounds, visibleRect, clipRect;
        [NonSerialized] public List<Rect> glyphs = new List<Rect>();
    }
    [Serializable] private sealed class Collision { public string first, second; public float overlappingPixels; }
    [Serializable] private sealed class Report { public string page, locale, scope; public int width, height; public Label[] labels; public Collision[] overlapCandidates; }

    /// <summary>
    /// Joins names from the root down to t with slashes, e.g. Root/Panel/Title.
    /// </summary>
    private static string PathOf(Transform t)
    {
        string v = t.name;
        while (t.parent != null) { t = t.parent; v = t.name + "/" + v; }
        return v;
    }
    /// <summary>
    /// Returns the path of the nearest ancestor (or t itself) whose parent is named UIRoot or has a
    /// Canvas, falling back to the root's path; collisions are only compared between labels sharing
    /// this value.
    /// </summary>
    private static string Surface(Transform t)
    {
        Transform x = t;
        while (x.parent != null) { if (x.parent.name == "UIRoot" || x.parent.GetComponent<Canvas>() != null) return PathOf(x); x = x.parent; }
        return PathOf(x);
    }
    /// <summary>
    /// Maps a point in t's local space to screen pixels; a null camera (overlay canvas) treats
    /// world coordinates as screen coordinates.
    /// </summary>
    private static Vector2 Point(Transform t, Camera c, Vector3 p) { return RectTransformUtility.WorldToScreenPoint(c, t.TransformPoint(p)); }
    /// <summary>
    /// Axis-aligned bounds of the points; with no points xMin stays infinite and a zero Rect is
    /// returned.
    /// </summary>
    private static Rect Bounds(IEnumerable<Vector2> points)
    {
        float xMin = float.PositiveInfinity, yMin = xMin, xMax = float.NegativeInfinity, yMax = xMax;
        foreach (Vector2 p in points) { xMin = Mathf.Min(xMin, p.x); yMin = Mathf.Min(yMin, p.y); xMax = Mathf.Max(xMax, p.x); yMax = Mathf.Max(yMax, p.y); }
        return float.IsInfinity(xMin) ? new Rect() : Rect.MinMaxRect(xMin, yMin, xMax, yMax);
    }
    /// <summary>
    /// Overlap of two rectangles; disjoint inputs give zero width or height, e.g. (0,0,10,10) with
    /// (20,0,5,5) gives x 20, width max(0, 10 - 20) = 0.
    /// </summary>
    private static Rect Intersect(Rect a, Rect b)
    {
        float x = Mathf.Max(a.xMin, b.xMin), y = Mathf.Max(a.yMin, b.yMin);
        return new Rect(x, y, Mathf.Max(0, Mathf.Min(a.xMax, b.xMax) - x), Mathf.Max(0, Mathf.Min(a.yMax, b.yMax) - y));
    }
    private static Rect WorldBox(Vector3[] corners, Camera camera)
    {
        return Bounds(corners.Select(v => RectTransformUtility.WorldToScreenPoint(camera, v)));
    }

    // Converts glyph vertices into screen space and decides what screenshots can prove.
    private static void Geometry(Label row, Transform transform, Camera camera, IList<Vector3> vertices, int count, float scale)
    {
        // Vertices are read as quads of four; any trailing vertices beyond the last full quad are
        // ignored, and scale converts generator units to local units.
        for (int q = 0; q + 3 < count; q += 4)
        {
            Vector2[] c = new Vector2[4];
            for (int i = 0; i < 4; i++) c[i] = Point(transform, camera, vertices[q + i] * scale);
            Rect g = Bounds(c);
            // Quads 0.1 px or thinner on either side are dropped so they add neither bounds nor
            // overlap.
            if (g.width > .1f && g.height > .1f) row.glyphs.Add(g);
        }
        row.hasGeometry = row.glyphs.Count > 0;
        // Union of all kept glyph rectangles; with no glyphs this is a zero Rect.
        row.glyphBounds = Bounds(row.glyphs.SelectMany(r => new[] { new Vector2(r.xMin, r.yMin), new Vector2(r.xMax, r.yMax) }));
        row.visibleRect = Intersect(row.glyphBounds, row.clipRect);
        row.assigned = new Box(row.allocated);
        row.rendered = new Box(row.glyphBounds);
        row.visible = new Box(row.visibleRect);
        row.clip = new Box(row.clipRect);
        var findings = new List<string>();
        if (row.hasGeometry)
        {
            Rect a = row.allocated, g = row.glyphBounds;
            // Allows 3 px of slack, e.g. an assigned xMax of 200 accepts a glyph xMax of 202 but
            // flags 204.
            if (g.xMin < a.xMin - 3 || g.xMax > a.xMax + 3 || g.yMin < a.yMin - 3 || g.yMax > a.yMax + 3) findings.Add("glyph-outside-assigned-box");
            if (row.container != null)
            {
                Box p = row.container; if (g.xMin < p.x - 3 || g.xMax > p.x + p.width + 3 || g.yMin < p.y - 3 || g.yMax > p.y + p.height + 3) findings.Add("glyph-outside-parent-widget");
            }
            // Flags a requested 16+ that rendered below 14, or any shrink under 75 percent, e.g.
            // requested 12 flags actual 8 (below 9) but not 10; an actualSize of 0 skips the
            // check.
            if (row.actualSize > 0 && ((row.requestedSize >= 16 && row.actualSize < 14) || row.actualSize < row.requestedSize * .75f)) findings.Add("small-shrunk-font");
            // Only judged when part of the text is visible, and flagged when the visible side is
            // more than 3 px shorter than the glyph bounds.
            if (row.visibleRect.width > 0 && row.visibleRect.height > 0 && (row.visibleRect.width + 3 < g.width || row.visibleRect.height + 3 < g.height)) findings.Add("partially-clipped-by-viewport");
        }
        // clipped is set by Capture and is reported even for labels without geometry.
        if (row.clipped) findings.Add("text-truncated-or-reflowed");
        row.findings = findings.ToArray();
    }

    /// <summary>
    /// Removes [rrggbb]/[rrggbbaa] colour tags, [-] and all whitespace, so reflowed line breaks
    /// alone do not count as a text change.
    /// </summary>
    private static string Plain(string s) { return Regex.Replace(s ?? "", @"\[[0-9a-fA-F]{6,8}\]|\[-\]|\s", ""); }

    /// <summary>Writes one page. Geometry only; decisions remain review evidence.</summary>
    public static void Capture(string directory, string page)
    {
        var labels = new List<Label>();
        // Every label starts clipped to the full screen and is narrowed by clipping panels or
        // masks.
        Rect screen = new Rect(0, 0, Screen.width, Screen.height);
        foreach (UILabel label in UnityEngine.Object.FindObjectsByType<UILabel>(FindObjectsSortMode.None))
        {
            // Skips inactive, disabled, nearly transparent (alpha below 0.03) or empty labels.
            if (!label.gameObject.activeInHierarchy || !label.enabled || label.finalAlpha < .03f || string.IsNullOrEmpty(label.text)) continue;
            Camera camera = NGUITools.FindCameraForLayer(label.gameObject.layer);
            // clipped is true when the processed text differs from the source text once tags and
            // whitespace are stripped.
            var row = new Label { path = PathOf(label.transform), surface = Surface(label.transform), text = label.text, processed = label.processedText,
                font = label.trueTypeFont == null ? "bitmap" : label.trueTypeFont.name, requestedSize = label.fontSize, actualSize = label.finalFontSize,
                alpha = label.finalAlpha, allocated = WorldBox(label.worldCorners, camera), clipRect = screen, clipped = Plain(label.text) != Plain(label.processedText) };
            // The first non-label ancestor widget with positive size becomes the container; the
            // search stops at UIRoot.
            for (Transform p = label.transform.parent; p != null; p = p.parent)
            {
                UIWidget widget = p.GetComponent<UIWidget>();
                if (widget != null && !(widget is UILabel) && widget.width > 0 && widget.height > 0)
                { row.container = new Box(WorldBox(widget.worldCorners, camera)); row.containerPath = PathOf(p); break; }
                if (p.name == "UIRoot") break;
            }
            // Each clipping panel among the ancestors narrows clipRect.
            foreach (UIPanel panel in label.GetComponentsInParent<UIPanel>())
                if (panel.hasClipping) row.clipRect = Intersect(row.clipRect, WorldBox(panel.worldCorners, camera));
            // Font size times the screen length of one local unit upward estimates on-screen text
            // height in pixels.
            row.screenSize = label.fontSize * (Point(label.transform, camera, Vector3.up) - Point(label.transform, camera, Vector3.zero)).magnitude;
            var geometry = label.geometry; Geometry(row, label.transform, camera, geometry.verts.buffer, geometry.verts.size, 1);
            labels.Add(row);
        }
        foreach (Text label in UnityEngine.Object.FindObjectsByType<Text>(FindObjectsSortMode.None))
        {
            if (!label.gameObject.activeInHierarchy || !label.enabled || string.IsNullOrEmpty(label.text)) continue;
            // Effective alpha is the colour alpha multiplied by every ancestor CanvasGroup alpha.
            float alpha = label.color.a;
            foreach (CanvasGroup p in label.GetComponentsInParent<CanvasGroup>()) alpha *= p.alpha;
            if (alpha < .03f) continue;
            Canvas canvas = label.canvas;
            // Overlay canvases need a null camera for WorldToScreenPoint.
            Camera camera = canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            var corners = new Vector3[4]; label.rectTransform.GetWorldCorners(corners);
            var gen = label.cachedTextGenerator;
            // With best fit, the generator's chosen size is divided by pixelsPerUnit; clipped when
            // fewer characters are visible than the stripped text length.
            var row = new Label { path = PathOf(label.transform), surface = Surface(label.transform), text = label.text, processed = label.text,
                font = label.font == null ? "" : label.font.name, requestedSize = label.fontSize, actualSize = label.resizeTextForBestFit ? Mathf.RoundToInt(gen.fontSizeUsedForBestFit / label.pixelsPerUnit) : label.fontSize,
                alpha = alpha, allocated = WorldBox(corners, camera), clipRect = screen, clipped = gen.characterCountVisible < Plain(label.text).Length };
            Button button = label.GetComponentInParent<Button>();
            // An enclosing Button, other than the label itself, is used as the container.
            if (button != null && button.transform != label.transform)
            { var parent = new Vector3[4]; ((RectTransform)button.transform).GetWorldCorners(parent); row.container = new Box(WorldBox(parent, camera)); row.containerPath = PathOf(button.transform); }
            foreach (RectMask2D mask in label.GetComponentsInParent<RectMask2D>()) { var c = new Vector3[4]; mask.rectTransform.GetWorldCorners(c); row.clipRect = Intersect(row.clipRect, WorldBox(c, camera)); }
            row.screenSize = row.actualSize * (Point(label.transform, camera, Vector3.up) - Point(label.transform, camera, Vector3.zero)).magnitude;
            // Generator vertices are in pixel units, so 1/pixelsPerUnit brings them back to local
            // units before projection.
            var verts = gen.verts.Select(v => v.position).ToArray(); Geometry(row, label.transform, camera, verts, verts.Length, 1f / label.pixelsPerUnit);
            labels.Add(row);
        }
        var collisions = new List<Collision>();
        // Each unordered pair is checked once.
        for (int i = 0; i < labels.Count; i++)
            for (int j = i + 1; j < labels.Count; j++)
            {
                Label a = labels[i], b = labels[j];
                // Cheap rejection: different surfaces, no geometry, or visible rectangles
                // overlapping less than 2 px on a side.
                if (a.surface != b.surface || !a.hasGeometry || !b.hasGeometry || Intersect(a.visibleRect, b.visibleRect).width < 2 || Intersect(a.visibleRect, b.visibleRect).height < 2) continue;
                float overlap = 0;
                // Sums overlap areas of glyph pairs inside both clips, counting only pieces over
                // 1.5 px per side; e.g. two 3x2 overlaps total 12 and are reported.
                foreach (Rect ga in a.glyphs)
                {
                    Rect ra = Intersect(ga, a.clipRect);
                    foreach (Rect gb in b.glyphs)
                    {
                        Rect ia = Intersect(ra, Intersect(gb, b.clipRect));
                        if (ia.width > 1.5f && ia.height > 1.5f) overlap += ia.width * ia.height;
                    }
                }
                if (overlap >= 12) collisions.Add(new Collision { first = a.path, second = b.path, overlappingPixels = overlap });
            }
        // The layout folder is created if needed, and the file name combines the locale and the
        // page, pretty-printed.
        string dir = Path.Combine(directory, "layout"); Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, IceLocalization.Locale + "-" + page + ".json"), JsonUtility.ToJson(new Report { page = page, locale = IceLocalization.Locale,
            scope = "Rendered vertex bounds and candidate collisions; visual review required. No UI or account mutations.", width = Screen.width, height = Screen.height,
            labels = labels.ToArray(), overlapCandidates = collisions.ToArray() }, true));
    }
}
