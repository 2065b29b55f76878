using UnityEngine;

/// <summary>
/// Dresses the lobby's trade button, a copy of the friend button: the same frame, its own icon
/// sprite and label, placed just below the friend button it was copied from.
/// </summary>
public static class IceLobbyTradeIcon
{
    public static void Apply(Transform hall, Transform button, Transform source)
    {
        if (hall == null || button == null || source == null) return;
        button.localPosition = source.localPosition + new Vector3(0f, -110f, 0f);
        button.localScale = source.localScale;
        UISprite icon = button.GetComponent<UISprite>();
        if (icon != null && icon.atlas != null && icon.atlas.GetSprite("trade_btn") != null) icon.spriteName = "trade_btn";
        UILabel label = button.GetComponentInChildren<UILabel>();
        if (label != null)
        {
            label.trueTypeFont = IceLocalization.UiFont;
            label.text = IceLocalization.T("交易");
        }
    }
}
