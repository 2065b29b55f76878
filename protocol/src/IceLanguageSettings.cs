using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The language and region panel opened from the computer settings: one button per supported
/// locale, labelled with its native name; choosing one switches the locale and rebuilds the UI.
/// </summary>
public static class IceLanguageSettings
{
    static GameObject panel;

    public static bool Visible { get { return panel != null && panel.activeInHierarchy; } }

    public static void Open()
    {
        if (panel != null) return;
        panel = new GameObject("IceLanguageSettings", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        Object.DontDestroyOnLoad(panel);
        var canvas = panel.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 160;
        var scaler = panel.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1600, 1000); scaler.matchWidthOrHeight = .5f;
        var card = IceSupportPanel.Box("LanguageCard", panel.transform, 500, 150, 600, 700, new Color(.03f, .07f, .12f, .96f));
        IceSupportPanel.Label(card.transform, "LanguageHeader", IceLocalization.T("语言与地区"), 0, 20, 600, 60, 30).alignment = TextAnchor.MiddleCenter;
        for (int i = 0; i < IceLocalization.Supported.Length; i++)
        {
            string locale = IceLocalization.Supported[i];
            var button = IceSupportPanel.Box("Language_" + locale, card.transform, 125, 100 + i * 80, 350, 64,
                locale == IceLocalization.Locale ? new Color(.2f, .5f, .62f) : new Color(.12f, .3f, .42f));
            button.AddComponent<Button>().onClick.AddListener(() => { if (IceLocalization.SetLocale(locale, true)) { Close(); Open(); } });
            IceSupportPanel.Label(button.transform, "Label", IceLocalization.NativeNames[i], 0, 0, 350, 64, 24).alignment = TextAnchor.MiddleCenter;
        }
        var close = IceSupportPanel.Box("CloseLanguages", card.transform, 125, 600, 350, 64, new Color(.12f, .3f, .42f));
        close.AddComponent<Button>().onClick.AddListener(Close);
        IceSupportPanel.Label(close.transform, "Label", IceLocalization.T("关闭"), 0, 0, 350, 64, 24).alignment = TextAnchor.MiddleCenter;
    }

    public static void Close()
    {
        if (panel != null) Object.Destroy(panel);
        panel = null;
    }
}
