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
        var card = Rect("LanguageCard", panel.transform, 500, 150, 600, 700, new Color(.03f, .07f, .12f, .96f));
        Label(card.transform, "LanguageHeader", IceLocalization.T("语言与地区"), 0, 20, 600, 60, 30);
        for (int i = 0; i < IceLocalization.Supported.Length; i++)
        {
            string locale = IceLocalization.Supported[i];
            var button = Rect("Language_" + locale, card.transform, 125, 100 + i * 80, 350, 64,
                locale == IceLocalization.Locale ? new Color(.2f, .5f, .62f) : new Color(.12f, .3f, .42f));
            button.AddComponent<Button>().onClick.AddListener(() => { if (IceLocalization.SetLocale(locale, true)) { Close(); Open(); } });
            Label(button.transform, "Label", IceLocalization.NativeNames[i], 0, 0, 350, 64, 24);
        }
        var close = Rect("CloseLanguages", card.transform, 125, 600, 350, 64, new Color(.12f, .3f, .42f));
        close.AddComponent<Button>().onClick.AddListener(Close);
        Label(close.transform, "Label", IceLocalization.T("关闭"), 0, 0, 350, 64, 24);
    }

    public static void Close()
    {
        if (panel != null) Object.Destroy(panel);
        panel = null;
    }

    static GameObject Rect(string name, Transform parent, float x, float y, float w, float h, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        var r = go.GetComponent<RectTransform>();
        r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
        r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        go.GetComponent<Image>().color = color;
        return go;
    }

    static void Label(Transform parent, string name, string text, float x, float y, float w, float h, int size)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var r = go.GetComponent<RectTransform>();
        r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
        r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        var t = go.GetComponent<Text>();
        t.font = IceLocalization.FontFor(text); t.fontSize = size; t.text = text; t.alignment = TextAnchor.MiddleCenter; t.color = new Color(.88f, .95f, 1f);
    }
}
