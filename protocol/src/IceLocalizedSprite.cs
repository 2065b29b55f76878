/*
 * Draws translated text over specific NGUI sprites, or swaps in a replacement texture, using an
 * "atlas/sprite" key. Attach adds or reuses one instance per matching sprite, and LateUpdate then
 * calls Refresh every frame. Refresh picks a clean texture from cleanArt first, then a caption
 * from captions, and otherwise hides its children. Child objects are created once and reused. A
 * cached snapshot of the sprite's geometry, colour and the localization revision lets unchanged
 * frames skip rebuilding the label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class IceLocalizedSprite : MonoBehaviour {
    /// <summary>
    /// area is a rectangle in fractions of the sprite size, with y measured downward from the top
    /// edge; replace marks a caption that covers the whole sprite with no plate.
    /// </summary>
    sealed class Caption {
        public string text;
        public bool replace;
        public Rect area;
        public Color ink;
        public Color plate;
        public Caption(string value, bool whole, Rect bounds, Color foreground, Color background) {
            text = value; replace = whole; area = bounds; ink = foreground; plate = background;
        }
    }

    /// <summary>
    /// Must be initialised before knownKeys, since static initializers run in textual order and
    /// CreateKnownKeys reads this table.
    /// </summary>
    static readonly Dictionary<string, Caption> captions = CreateCaptions();
    /// <summary>
    /// Maps a sprite key to a texture name under Resources/IceLocalizedArt; several keys may share
    /// one texture, as both sc keys do.
    /// </summary>
    static readonly Dictionary<string, string> cleanArt = new Dictionary<string, string>(StringComparer.Ordinal) {
        { "Icon/gmk", "name-card" },
        { "ShopPanel/sctb_yueka", "membership-month" },
        { "ShopPanel/sctb_nianka", "membership-year" },
        { "Icon/sc", "first-topup-gifts" },
        { "Icon1/sc", "first-topup-gifts" },
        { "Icon1/sc_cnm", "first-topup-llama" }
    };
    /// <summary>
    /// Filled by CleanTexture; a failed Resources.Load is stored as null too, so a missing texture
    /// is not loaded again.
    /// </summary>
    static readonly Dictionary<string, Texture2D> artTextures = new Dictionary<string, Texture2D>(StringComparer.Ordinal);

    static Dictionary<string, Caption> CreateCaptions() {
        Dictionary<string, Caption> result = new Dictionary<string, Caption>(StringComparer.Ordinal);
        Color white = new Color(0.92f, 0.98f, 1f), cyan = new Color(0.18f, 0.92f, 1f), gold = new Color(1f, 0.77f, 0.24f), clear = Color.clear;
        Rect full = new Rect(0f, 0f, 1f, 1f);
        Action<string, string, Color> cover = (key, text, ink) => result[key] = new Caption(text, true, full, ink, clear);
        cover("BattlePanel/bd_01", "Frozen", cyan);
        cover("BattlePanel/bd_02", "Frozen", white);
        cover("BattlePanel/hl_01", "Confused", new Color(0.87f, 0.24f, 0.96f));
        cover("BattlePanel/hl_02", "Confused", white);
        cover("BattlePanel/js_01", "Slowed", cyan);
        cover("BattlePanel/js_02", "Slowed", white);
        cover("BattlePanel/xy_01", "Stunned", new Color(1f, 0.62f, 0.12f));
        cover("BattlePanel/xy_02", "Stunned", white);
        cover("BattlePanel/zm_01", "Blinded", new Color(0.95f, 0.28f, 0.8f));
        cover("BattlePanel/zm_02", "Blinded", white);
        cover("HallPanel/shop1", "Shop", gold);
        cover("HallPanel/zhandou1", "Battle", white);
        cover("RoleGetPanel/hcz", "Congratulations!", gold);
        // Partial captions keep the original artwork and draw an opaque plate over only their
        // area, here x from 0.19 to 0.84 and y from 0.12 to 0.86 of the sprite.
        result["SignPanel/text"] = new Caption("Sign-in rewards", false, new Rect(.19f, .12f, .65f, .74f), white, new Color(.08f, .23f, .31f));
        result["AchieveAnimation/dachengdi"] = new Caption("Completed", false, new Rect(.36f, .03f, .29f, .4f), new Color(1f, .95f, .64f), new Color(.24f, .2f, .03f));
        result["Icon/zdjsbq_001"] = new Caption("Godlike", false, new Rect(.03f, .49f, .94f, .45f), white, new Color(.78f, .16f, .04f));
        return result;
    }
    /// <summary>
    /// Index from sprite name to atlas name to full key, so Key can reject an unlisted sprite name
    /// with one lookup.
    /// </summary>
    static readonly Dictionary<string, Dictionary<string, string>> knownKeys = CreateKnownKeys();

    static Dictionary<string, Dictionary<string, string>> CreateKnownKeys() {
        Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>(StringComparer.Ordinal);
        foreach (string key in captions.Keys) AddKnownKey(result, key);
        foreach (string key in cleanArt.Keys) AddKnownKey(result, key);
        return result;
    }

    /// <summary>
    /// Each key must contain a slash, or Substring(0, -1) throws. "Icon1/sc" registers "sc" and
    /// "sc.png", each mapping "Icon1" and "Icon1(Clone)" to "Icon1/sc".
    /// </summary>
    static void AddKnownKey(Dictionary<string, Dictionary<string, string>> result, string key) {
        int slash = key.IndexOf('/');
        string atlas = key.Substring(0, slash), sprite = key.Substring(slash + 1);
        foreach (string name in new[] { sprite, sprite + ".png" }) {
            if (!result.TryGetValue(name, out Dictionary<string, string> atlases)) result[name] = atlases = new Dictionary<string, string>(StringComparer.Ordinal);
            atlases[atlas] = key;
            atlases[atlas + "(Clone)"] = key;
        }
    }

    /// <summary>
    /// Returns "" for a missing sprite or atlas or an unlisted name, and "" matches no table entry.
    /// A listed name on an unindexed atlas gets a rebuilt key: "Other(Clone)" with "sc.png" gives
    /// "Other/sc".
    /// </summary>
    static string Key(UISprite value) {
        if (value == null || value.atlas == null) return "";
        string sprite = value.spriteName ?? "";
        // Only sprite names from the approved set are resolved further.
        if (!knownKeys.TryGetValue(sprite, out Dictionary<string, string> atlases)) return "";
        if (atlases.TryGetValue(value.atlas.name, out string exact)) return exact;
        string cloneless = value.atlas.name.Replace("(Clone)", "");
        if (sprite.EndsWith(".png", StringComparison.Ordinal)) sprite = sprite.Substring(0, sprite.Length - 4);
        return cloneless + "/" + sprite;
    }
    public static void Attach(UISprite value) {
        // Outside play mode nothing is added, and sprites whose key is in neither table get no
        // component.
        if (!Application.isPlaying || value == null || (!captions.ContainsKey(Key(value)) && !cleanArt.ContainsKey(Key(value)))) return;
        // Reusing an existing component keeps one overlay per sprite. Refresh runs at once rather
        // than waiting for LateUpdate.
        IceLocalizedSprite control = value.GetComponent<IceLocalizedSprite>();
        if (control == null) control = value.gameObject.AddComponent<IceLocalizedSprite>();
        control.source = value; control.Refresh();
    }
    /// <summary>
    /// Partial captions return false because Refresh draws them on top of the original artwork
    /// instead of covering it.
    /// </summary>
    public static bool ReplacesArtwork(UISprite value) {
        if (!Application.isPlaying) return false;
        if (CleanTexture(Key(value)) != null) return true;
        return captions.TryGetValue(Key(value), out Caption caption) && caption.replace;
    }
    /// <summary>
    /// Snapshot of the last caption, key, revision and sprite geometry, compared by Refresh to skip
    /// unchanged frames.
    /// </summary>
    UISprite source; UILabel label; UITexture cover, artwork; Caption current; string lastKey;
    int revision = -1, width, height, depth; Vector3 center; Color color;
    void LateUpdate() { Refresh(); }
    static Texture2D CleanTexture(string key) {
        if (!cleanArt.TryGetValue(key, out string name)) return null;
        if (!artTextures.TryGetValue(name, out Texture2D value)) artTextures[name] = value = Resources.Load<Texture2D>("IceLocalizedArt/" + name);
        return value;
    }
    void Refresh() {
        if (source == null) return;
        string key = Key(source);
        Texture2D cleanTexture = CleanTexture(key);
        if (cleanTexture != null) {
            if (label != null) label.gameObject.SetActive(false);
            if (cover != null) cover.gameObject.SetActive(false);
            if (artwork == null) {
                GameObject holder = new GameObject("LocalizedCleanArtwork");
                holder.layer = gameObject.layer; holder.transform.SetParent(transform, false);
                artwork = holder.AddComponent<UITexture>();
            }
            // Corners 0 and 2 are opposite corners, so their midpoint centres the texture whatever
            // the sprite's pivot is; depth + 1 draws it above the sprite.
            Vector3[] localCorners = source.localCorners;
            artwork.transform.localPosition = (localCorners[0] + localCorners[2]) * 0.5f;
            artwork.width = source.width; artwork.height = source.height; artwork.depth = source.depth + 1;
            artwork.mainTexture = cleanTexture; artwork.color = source.color;
            artwork.gameObject.SetActive(source.enabled);
            // Clearing current forces a full rebuild if the key later resolves to a caption.
            current = null; lastKey = key;
            return;
        }
        if (artwork != null) artwork.gameObject.SetActive(false);
        if (!captions.TryGetValue(key, out Caption caption)) {
            if (label != null) label.gameObject.SetActive(false);
            if (cover != null) cover.gameObject.SetActive(false);
            current = null; lastKey = key;
            return;
        }
        // Active states are updated before the change check, so enabling or disabling the sprite
        // takes effect even on frames that return early.
        bool enabled = source.enabled, labelVisible = enabled;
        if (label != null && label.gameObject.activeSelf != labelVisible) label.gameObject.SetActive(labelVisible);
        if (cover != null && cover.gameObject.activeSelf != enabled) cover.gameObject.SetActive(enabled && !caption.replace);
        Vector3[] corners = source.localCorners;
        Vector3 middle = (corners[0] + corners[2]) * 0.5f;
        if (current == caption && lastKey == key && revision == IceLocalization.Revision && width == source.width && height == source.height && depth == source.depth && center == middle && color == source.color) return;
        current = caption; lastKey = key; revision = IceLocalization.Revision; width = source.width; height = source.height; depth = source.depth; center = middle; color = source.color;
        if (label == null) {
            GameObject text = new GameObject("LocalizedArtworkText");
            text.layer = gameObject.layer; text.transform.SetParent(transform, false);
            // With supportEncoding off, the translated text is shown as it is and not parsed as
            // markup; ShrinkContent on one line scales long translations down to fit.
            label = text.AddComponent<UILabel>(); label.supportEncoding = false;
            label.alignment = NGUIText.Alignment.Center;
            label.overflowMethod = UILabel.Overflow.ShrinkContent;
            label.keepCrispWhenShrunk = UILabel.Crispness.Always;
            label.maxLineCount = 1;
            label.effectStyle = UILabel.Effect.Outline;
            label.effectColor = new Color(0.015f, 0.05f, 0.08f, 0.9f);
            label.effectDistance = new Vector2(1.3f, 1.3f);
        }
        // For SignPanel on a 200x100 sprite, the box is 130x74 and the area centre is (0.515,
        // 0.49), so the offset from the sprite centre is (+3, +1). y is flipped because area.y
        // counts downward.
        float boxWidth = width * caption.area.width, boxHeight = height * caption.area.height;
        Vector3 local = center + new Vector3((caption.area.center.x - 0.5f) * width, (0.5f - caption.area.center.y) * height, 0f);
        label.transform.localPosition = local;
        label.width = Mathf.Max(1, Mathf.RoundToInt(boxWidth)); label.height = Mathf.Max(1, Mathf.RoundToInt(boxHeight));
        label.depth = depth + 2;
        // Font size is 76% of the box height, clamped to 10..48; a 74-pixel box gives 56, which is
        // clamped to 48.
        label.fontSize = Mathf.Clamp(Mathf.RoundToInt(boxHeight * 0.76f), 10, 48);
        label.fontStyle = FontStyle.Bold;
        label.text = IceLocalization.T(caption.text);
        // The font is chosen from the translated text, so it must be set after label.text.
        label.trueTypeFont = IceLocalization.FontFor(label.text);
        // Ink is multiplied by the sprite's RGB tint with alpha forced to 1, so the sprite's alpha
        // does not fade the text or plate.
        label.color = new Color(caption.ink.r * color.r, caption.ink.g * color.g, caption.ink.b * color.b, 1f);
        label.gameObject.SetActive(labelVisible);
        if (!caption.replace) {
            if (cover == null) {
                GameObject plate = new GameObject("LocalizedArtworkPlate");
                plate.layer = gameObject.layer; plate.transform.SetParent(transform, false);
                cover = plate.AddComponent<UITexture>(); cover.mainTexture = Texture2D.whiteTexture;
            }
            // The plate matches the label's rounded size at depth + 1, between the sprite and the
            // label at depth + 2.
            cover.transform.localPosition = local; cover.width = label.width; cover.height = label.height; cover.depth = depth + 1;
            cover.color = new Color(caption.plate.r * color.r, caption.plate.g * color.g, caption.plate.b * color.b, 1f);
            cover.gameObject.SetActive(enabled);
        } else if (cover != null) cover.gameObject.SetActive(false);
    }
}
