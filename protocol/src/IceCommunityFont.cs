/*
 * Chooses a font for an NGUI label from the characters in its text, and sizes labels named "name"
 * to fit their layout. The fonts are loaded once, on the first call, and every later call shares
 * them.
 */
using UnityEngine;

public static class IceCommunityFont
{
    private static Font original, fallback, latin;
    private static bool loaded;

    public static void Apply(UILabel label, string text)
    {
        if (label == null) return;
        if (!loaded)
        {
            original = Resources.Load<Font>("font/fzcy");
            fallback = Resources.Load<Font>("font/community-universal");
            latin = Resources.Load<Font>("font/community-latin");
            // The flag is set even when a load returns null, so a missing font is not loaded
            // again.
            loaded = true;
        }
        bool ascii = true;
        string content = text ?? "";
        for (int i = 0; i < content.Length; i++)
        {
            char c = content[i];
            if (char.IsWhiteSpace(c)) continue;
            // Any character past Latin Extended-B that is neither a combining diacritic nor
            // general punctuation switches the label to the fallback font. For example, "Café — 1"
            // keeps the latin font.
            if (c > 0x024F && (c < 0x0300 || c > 0x036F) && (c < 0x2000 || c > 0x206F))
            {
                ascii = false;
                break;
            }
        }
        // If the chosen latin or fallback font is missing, the original font is used instead.
        Font target = (ascii ? latin : fallback) ?? original;
        if (target != null && label.trueTypeFont != target) label.trueTypeFont = target;
        label.keepCrispWhenShrunk = UILabel.Crispness.Always;
        if (label.name == "name")
        {
            int maxWidth = label.transform.parent != null && label.transform.parent.Find("title") != null ? 180 : 210;
            if (label.transform.parent != null && label.transform.parent.name == "player_info")
            {
                Transform tile = label.transform.parent.parent,
                          area = tile == null ? null : tile.Find("area");
                UIWidget areaWidget = area == null ? null : area.GetComponent<UIWidget>();
                if (areaWidget != null)
                {
                    // The width runs to 10 units left of the area's first world corner, measured
                    // in the label's own space, and is clamped to 60–210. A corner at x = 150
                    // gives a width of 140.
                    maxWidth = Mathf.Clamp(Mathf.FloorToInt(label.transform.InverseTransformPoint(areaWidget.worldCorners[0]).x) - 10, 60, 210);
                }
            }
            label.overflowMethod = UILabel.Overflow.ClampContent;
            label.width = maxWidth;
            label.height = label.fontSize + 8;
        }
    }
}
