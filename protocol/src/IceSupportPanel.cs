using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The lobby's player support panel: a feedback page and an e-mail page, with the support state
/// read from the service ("support" / state) when it opens.
/// </summary>
public sealed class IceSupportPanel : MonoBehaviour
{
    [Serializable] sealed class Request { public string action; }
    [Serializable] sealed class Reply { public bool ok; public string message; }

    static IceSupportPanel instance;
    GameObject root;
    Task<string> task;
    bool email;

    public static bool IsOpen { get { return instance != null && instance.root != null; } }
    /// <summary>The support reply the service sent for this opening ("" when refused); null until it arrives.</summary>
    public static string CurrentState { get; private set; }

    void Awake() { instance = this; }
    void OnDestroy() { if (instance == this) instance = null; }

    public void Open(bool emailPage)
    {
        if (root != null || IcePcGame.Mode != IcePcGame.PcMode.Lobby) return;
        email = emailPage; CurrentState = null;
        IcePcGame.SetOriginalUiInput(false);
        string payload = JsonUtility.ToJson(new Request { action = "state" }), key = Guid.NewGuid().ToString("N");
        task = Task.Run(() => IcePcAccountStore.SendSupport(payload, key));
        Draw();
    }

    void Close()
    {
        if (root != null) Destroy(root);
        root = null; task = null;
        IcePcGame.SetOriginalUiInput(!IcePcGame.Automation);
    }

    void Update()
    {
        if (task == null || !task.IsCompleted) return;
        string raw = task.IsFaulted ? null : task.Result; task = null;
        Reply reply = null;
        try { if (raw != null) reply = JsonUtility.FromJson<Reply>(raw); } catch (Exception) { }
        CurrentState = reply != null && reply.ok ? raw : "";
        if (root != null) Draw(reply != null && !reply.ok ? reply.message : null);
    }

    void Draw(string error = null)
    {
        if (root != null) Destroy(root);
        root = new GameObject("IceSupportCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        root.transform.SetParent(transform, false);
        var canvas = root.GetComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay; canvas.sortingOrder = 140;
        var scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1600, 1000); scaler.matchWidthOrHeight = .5f;
        var card = Box("SupportCard", root.transform, 300, 150, 1000, 700, new Color(.03f, .07f, .12f, .96f));
        Label(card.transform, "SupportTitle", IceLocalization.T("玩家支持"), 30, 20, 940, 60, 32);
        Button(card.transform, "SupportFeedback", IceLocalization.T("问题反馈"), 30, 100, 300, 56, () => { email = false; Draw(); });
        Button(card.transform, "SupportEmail", IceLocalization.T("邮件联系"), 350, 100, 300, 56, () => { email = true; Draw(); });
        Button(card.transform, "CloseSupport", IceLocalization.T("关闭"), 670, 100, 300, 56, Close);
        string text = CurrentState == null ? IceLocalization.T("正在读取支持信息…")
            : email ? IceLocalization.T("请通过邮件联系客服，并附上账号编号：") + IcePcAccountStore.PublicId
            : IceLocalization.T("请描述遇到的问题，客服会在大厅消息中回复。");
        Label(card.transform, "SupportBody", string.IsNullOrEmpty(error) ? text : error, 30, 190, 940, 460, 24);
    }

    /// <summary>A coloured box at (x, y) from its parent's top left; IceLanguageSettings builds its panel with it too.</summary>
    internal static GameObject Box(string name, Transform parent, float x, float y, float w, float h, Color color)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Image));
        go.transform.SetParent(parent, false);
        var r = go.GetComponent<RectTransform>();
        r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
        r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        go.GetComponent<Image>().color = color;
        return go;
    }

    internal static Text Label(Transform parent, string name, string text, float x, float y, float w, float h, int size)
    {
        var go = new GameObject(name, typeof(RectTransform), typeof(Text));
        go.transform.SetParent(parent, false);
        var r = go.GetComponent<RectTransform>();
        r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
        r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        var t = go.GetComponent<Text>();
        t.font = IceLocalization.FontFor(text); t.fontSize = size; t.text = text; t.color = new Color(.88f, .95f, 1f); t.alignment = TextAnchor.UpperLeft;
        return t;
    }

    static void Button(Transform parent, string name, string text, float x, float y, float w, float h, Action click)
    {
        var go = Box(name, parent, x, y, w, h, new Color(.12f, .36f, .5f));
        go.AddComponent<Button>().onClick.AddListener(() => click());
        Label(go.transform, "Label", text, 0, 0, w, h, 22).alignment = TextAnchor.MiddleCenter;
    }
}
