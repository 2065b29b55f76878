/*
 * Relays inventory actions between the item panel and the extraction service, and pushes results
 * back through Util.CallMethod calls into ItemPanel. Request freezes one request at a time as a
 * send function. Update runs that function on a worker task, retries every 2 s when there is no
 * reply or code -503, and on success stores the extraction, parses Snapshot and forwards the state
 * to the panel. A session generation change discards all in-flight state. The component also
 * builds category tabs, highlights the selected one, binds item icons from atlases and opens the
 * preparation screen one frame later.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

// Connects the item panel to the extraction service and adds category
// filter tabs to the original pack panel.
public sealed class IceInventoryBridge : MonoBehaviour {
    /// <summary>
    /// extraction carries the state as a JSON string nested in the reply, and it is parsed
    /// separately.
    /// </summary>
    [Serializable] sealed class Reply { public bool ok; public int code; public string message; public string extraction; }
    [Serializable] sealed class IconRequest { public string path; public string atlas; public string icon; }
    Transform panel;
    readonly Dictionary<string, UIAtlas> atlases = new Dictionary<string, UIAtlas>();
    /// <summary>
    /// task is the current attempt; send is the frozen request reused for every retry, and Busy
    /// follows send, so it stays true across retries until a final reply.
    /// </summary>
    Task<string> task;
    Func<string> send;
    string pendingAction;
    float retryAt;
    /// <summary>
    /// Session generation seen at the last reset, compared every frame in Update.
    /// </summary>
    int generation;
    public bool Busy { get { return send != null; } }
    public IceExtractionGame.State Snapshot { get; private set; }

    void Awake() {
        name = "IceInventoryBridge";
        DontDestroyOnLoad(gameObject);
        generation = IcePcAccountStore.SessionGeneration;
    }
    public void Attach(GameObject owner) {
        panel = owner == null ? null : owner.transform;
        if (panel == null) return;
        BuildFilters();
        Refresh();
    }
    public void Refresh() { Request("state"); }
    public void TakeBuffer() { Request("buffer"); }
    void Request(string action) {
        // A call made while a request is pending or extraction mode is active is dropped, not
        // queued.
        if (Busy || IceExtractionGame.ModeActive) return;
        pendingAction = action;
        string body = JsonUtility.ToJson(new IceExtractionGame.Request { action = action });
        // The body and a new unique id are frozen once here, so every retry resends the same id.
        send = IcePcAccountStore.FreezeExtractionRequest(body, System.Guid.NewGuid().ToString("N"));
        // A retry time of 0 lets the next Update send at once.
        retryAt = 0f;
        NotifyBusy(true);
    }
    bool Visible { get { return panel != null && panel.gameObject.activeInHierarchy; } }
    void NotifyBusy(bool value) { if (Visible) Util.CallMethod("ItemPanel", "PcBusy", value); }
    void Update() {
        // On a session change everything is dropped without notifying the panel; a task still
        // running is abandoned and its result is never read.
        if (generation != IcePcAccountStore.SessionGeneration) {
            generation = IcePcAccountStore.SessionGeneration;
            task = null; send = null; panel = null; Snapshot = null; prepareNextFrame = false;
            return;
        }
        if (prepareNextFrame) {
            prepareNextFrame = false;
            if (IceExtractionGame.Instance != null) IceExtractionGame.Instance.Open();
        }
        // Task.Run moves the send onto the thread pool, and Update polls for its completion each
        // frame.
        if (task == null && send != null && Time.unscaledTime >= retryAt) task = Task.Run(send);
        if (task == null || !task.IsCompleted) return;
        // A faulted task is treated the same as an unreadable reply.
        string body = task.IsFaulted ? null : task.Result;
        task = null;
        Reply r = null;
        try { if (body != null) r = JsonUtility.FromJson<Reply>(body); } catch (Exception) { }
        // This path keeps send and pendingAction, so Busy stays true and the same request runs
        // again after 2 s.
        if (r == null || r.code == -503) {
            retryAt = Time.unscaledTime + 2f;
            if (Visible) Util.CallMethod("ItemPanel", "PcMessage", IceLocalization.T("连接暂时中断，正在确认物资，请稍候。"));
            return;
        }
        // Read before pendingAction is cleared below.
        bool buffer = pendingAction == "buffer";
        send = null; pendingAction = null; NotifyBusy(false);
        // Any other failure ends the request; the service message is shown, or a fallback text
        // when the service sends none.
        if (!r.ok) { if (Visible) Util.CallMethod("ItemPanel", "PcMessage", IceLocalization.T(string.IsNullOrEmpty(r.message) ? "物资暂时无法读取，请重新打开背包。" : r.message)); return; }
        // The full reply body is stored before Snapshot is parsed from its nested extraction
        // string.
        IcePcAccountStore.AcceptExtraction(body);
        Snapshot = JsonUtility.FromJson<IceExtractionGame.State>(r.extraction);
        // JsonUtility fills absent nested objects with empty instances instead of null, so an
        // empty id is taken to mean no raid or preparation.
        if (Snapshot.raid != null && string.IsNullOrEmpty(Snapshot.raid.id)) Snapshot.raid = null;
        if (Snapshot.preparation != null && string.IsNullOrEmpty(Snapshot.preparation.id)) Snapshot.preparation = null;
        // Only the buffer action passes the reply body on to OfflineBootstrap.
        if (buffer) Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", body);
        if (Visible) Util.CallMethod("ItemPanel", "PcReceiveState", r.extraction);
    }

    // Item icons are taken from the requested atlas first, then from the
    // shared legacy atlases.
    public void BindIcon(string encoded) {
        // Any missing piece (panel, request, target, sprite) ends the call silently.
        if (panel == null) return;
        IconRequest request = null;
        try { request = JsonUtility.FromJson<IconRequest>(encoded); } catch (Exception) { }
        if (request == null) return;
        Transform target = panel.Find(request.path);
        if (target == null) return;
        UISprite sprite = target.GetComponent<UISprite>();
        if (sprite == null) return;
        // The sibling caption is restyled on every bind, centred 43 units below the icon and drawn
        // two depths above it.
        Transform captionTransform = target.parent.Find("pc_item_caption");
        if (captionTransform != null) {
            UILabel caption = captionTransform.GetComponent<UILabel>();
            caption.SetAnchor((Transform)null);
            caption.pivot = UIWidget.Pivot.Top;
            caption.alignment = NGUIText.Alignment.Center;
            caption.maxLineCount = 2;
            caption.fontSize = 14;
            caption.overflowMethod = UILabel.Overflow.ClampContent;
            caption.overflowEllipsis = true;
            caption.width = 94; caption.height = 34;
            caption.transform.localPosition = new Vector3(0f, -43f, 0f);
            caption.depth = sprite.depth + 2;
        }
        // The requested atlas is tried first and empty names are skipped; the first atlas
        // containing the sprite wins.
        foreach (string source in new[] { request.atlas, "Icon", "Icon1", "BattlePanel", "ShopPanel" }) {
            if (string.IsNullOrEmpty(source)) continue;
            UIAtlas atlas;
            if (!atlases.TryGetValue(source, out atlas)) {
                // Atlases are loaded once by exact name from the shipped
                // resources and cached, including misses.
                GameObject prefab = Resources.Load<GameObject>("Atlas/" + source);
                atlas = prefab == null ? null : prefab.GetComponent<UIAtlas>();
                atlases[source] = atlas;
            }
            if (atlas == null || atlas.GetSprite(request.icon) == null) continue;
            sprite.atlas = atlas;
            sprite.spriteName = request.icon;
            return;
        }
        // No atlas holds the icon; the cell keeps its current sprite.
        Debug.LogError("ICE_INVENTORY_MISSING_ICON " + request.icon);
    }

    // Category tabs are cloned from the game's own sell button.
    void BuildFilters() {
        Transform itemView = panel.Find("Anchor_right/pack_panel");
        Transform template = panel.Find("Anchor_top_right/single_sell_panel/sell_btn");
        // Returns when the filter host already exists, so repeated Attach calls do not duplicate
        // the tabs.
        if (itemView == null || template == null || itemView.Find("PcInventoryFilters") != null) return;
        GameObject host = new GameObject("PcInventoryFilters");
        host.transform.SetParent(itemView, false);
        host.transform.localPosition = itemView.Find("item_view").localPosition;
        UIPanel clip = itemView.Find("item_view").GetComponent<UIPanel>();
        // y is the top edge of the item view's clip region (centre plus half the height) plus 50,
        // and the tabs sit 18 below that.
        float y = clip.baseClipRegion.y + clip.baseClipRegion.w * .5f + 50f;
        string[] labels = { IceLocalization.T("全部"), IceLocalization.Get("ui", "Inventory_Gear", "装备"), IceLocalization.Get("ui", "Inventory_Supplies", "补给"), IceLocalization.Get("ui", "Inventory_Materials", "材料"), IceLocalization.Get("ui", "Inventory_Overflow", "溢出") };
        for (int index = 0; index < labels.Length; index++) {
            // A per-iteration copy, because a lambda capturing the for variable would see its
            // final value, 5, in every tab.
            int category = index;
            GameObject tab = UnityEngine.Object.Instantiate(template.gameObject, host.transform, false);
            tab.name = "PcInventoryCategory" + index;
            tab.transform.localScale = Vector3.one;
            // Five tabs 83 apart from -166 land at -166, -83, 0, 83 and 166, centred on the host.
            tab.transform.localPosition = new Vector3(-166f + index * 83f, y - 18f, 0f);
            UISprite background = tab.GetComponent<UISprite>();
            // Tab 0, the all-items tab, starts highlighted.
            if (background != null) { background.width = 79; background.height = 38; background.spriteName = index == 0 ? "b1_yellow" : "b1"; }
            UILabel label = tab.GetComponentInChildren<UILabel>(true);
            if (label != null) {
                label.text = labels[index];
                label.maxLineCount = 2;
                label.fontSize = 17;
                label.overflowMethod = UILabel.Overflow.ShrinkContent;
                label.width = 76; label.height = 32;
                label.transform.localPosition = Vector3.zero;
            }
            BoxCollider box = tab.GetComponent<BoxCollider>();
            if (box != null) { box.center = Vector3.zero; box.size = new Vector3(79f, 38f, 1f); }
            UIEventListener.Get(tab).onClick = (GameObject go) => Util.CallMethod("ItemPanel", "PcSelectCategory", category);
            tab.SetActive(true);
        }
    }
    bool prepareNextFrame;
    public void HighlightCategory(string value) {
        int selected;
        // A non-numeric value is ignored; an index with no matching tab leaves every tab plain.
        if (!int.TryParse(value, out selected)) return;
        if (panel == null) return;
        Transform host = panel.Find("Anchor_right/pack_panel/PcInventoryFilters");
        if (host == null) return;
        // Child order matches category index, because BuildFilters adds only the tabs, in index
        // order.
        for (int index = 0; index < host.childCount; index++) {
            UISprite tab = host.GetChild(index).GetComponent<UISprite>();
            if (tab != null) tab.spriteName = index == selected ? "b1_yellow" : "b1";
        }
    }
    public void OpenPreparation() {
        if (Busy || IceExtractionGame.ModeActive) return;
        // Leave the item panel first; the preparation screen opens on the next frame.
        Util.CallMethod("ItemPanel", "PcLeaveForPreparation");
        // Update consumes this flag on the next frame and opens the preparation screen if an
        // instance exists.
        prepareNextFrame = true;
    }
}
