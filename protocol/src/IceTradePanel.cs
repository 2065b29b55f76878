/*
 * Runs a full-screen gold market panel in the lobby. It builds a uGUI canvas entirely from code,
 * sends one JSON market request at a time through IcePcAccountStore, and rebuilds the whole
 * interface after replies, tab changes and locale changes. Update drives everything: it resets
 * when the account session generation changes, resends an unanswered request every three seconds
 * with the same payload and key, applies replies to the shared State, and polls in the background
 * while open. Trade actions pass an identity and level gate that can open a separate dialog with
 * its own request task. Static entry points reach the single live instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public sealed class IceTradePanel : MonoBehaviour
{
    /// <summary>
    /// Wallet balances from the server. Diamonds sums paid, reward and earned as the spendable
    /// diamond total, and frozenGold is only displayed.
    /// </summary>
    [Serializable] public class Wallet { public int paid, reward, earned, diamonds, frozenGold; }
    /// <summary>
    /// Market rules from the server. feeBps is in basis points, so 250 means 2.5 percent, and the
    /// fee is rounded up when a listing is confirmed.
    /// </summary>
    [Serializable] public class Rules
    {
        public int sellerMinPaid, minLevel, giftMinLevel, listMinLevel, friendMinHours, maxGift, maxDailyGift, feeBps;
        public bool enabled, giftingEnabled;
        /// <summary>
        /// A giftMinLevel of zero or less falls back to minLevel, so giftMinLevel 0 with minLevel
        /// 25 gives 25. ListLevel below follows the same rule.
        /// </summary>
        public int GiftLevel => giftMinLevel > 0 ? giftMinLevel : minLevel;
        public int ListLevel => listMinLevel > 0 ? listMinLevel : minLevel;
    }
    /// <summary>
    /// Player entry used for self, friends, requests and search results. since is compared with
    /// serverTime in seconds by CanGift.
    /// </summary>
    [Serializable] public class Friend
    {
        public int id, fromId, publicId, level;
        public string name, username, tradeReasonCode;
        public bool tradeEligible;
        public double since;
    }
    /// <summary>
    /// Market order. A negative id or source "system" marks a system order, which is labelled
    /// without a seller name. mine decides whether the order appears under Buy or Sell.
    /// </summary>
    [Serializable] public class Order
    {
        public int id, sellerId, gold, price, fee;
        public string sellerName, status, source;
        public bool mine;
    }
    /// <summary>
    /// History entry. createdAt is in Unix seconds, and 0 or less shows no time.
    /// </summary>
    [Serializable] public class History { public int id; public string kind, text; public double createdAt; }
    /// <summary>
    /// Snapshot of the whole market, replaced on each successful reply. Only search is carried over
    /// across background polls.
    /// </summary>
    [Serializable] public class State
    {
        public int playerId, gold, tradableGold, rulesVersion, giftSentToday, giftRemainingToday;
        public double serverTime, giftResetAt;
        public string environment;
        public Wallet wallet;
        public Rules rules;
        public Friend self;
        public Friend[] friends, requests, search;
        public Order[] orders;
        public History[] history;
        public SystemSupply systemSupply;
        public Identity identity;
    }
    /// <summary>
    /// System stock counters. SupplyNotice turns them into a limit message, and their presence
    /// switches the Buy refresh action to "refresh_orders".
    /// </summary>
    [Serializable] public class SystemSupply
    {
        public bool enabled;
        public bool dailySalesBlocked;
        public int availableOrders;
        public int remainingSoldGold;
        public int remainingIssueOrders;
        public int remainingIssueGold;
        public int pageSize;
        public double resetAt;
    }
    [Serializable] public sealed class Identity
    {
        public string status, reasonCode, message;
        public bool eligible;
        public int minLevel, level;
    }
    /// <summary>
    /// Request body serialized into pendingPayload. Each action sets only the fields it needs, and
    /// the rest serialize as defaults.
    /// </summary>
    [Serializable] public class Request
    {
        public string action, query, manualGiftId, reason;
        public int targetId, orderId, gold, price, requestId;
    }
    /// <summary>
    /// Reply to a market request. market holds a nested JSON string that is parsed into State
    /// separately. code -503 is handled like a missing reply and retried.
    /// </summary>
    [Serializable] class Reply
    {
        public bool ok;
        public int code, requiredLevel;
        public string message, market, profile, errorCode, tradeParty;
        public Identity identity;
    }
    /// <summary>
    /// Reply to an identity request. browserUrl is opened only after IceTradeIdentityPolicy accepts
    /// it for the current service URL.
    /// </summary>
    [Serializable] sealed class IdentityReply
    {
        public bool ok;
        public int code;
        public string message, errorCode, browserUrl;
        public Identity identity;
    }

    /// <summary>
    /// Separate from task, so identity dialog requests neither block nor are blocked by market
    /// requests.
    /// </summary>
    Task<string> identityTask;
    /// <summary>
    /// Session generation captured when the identity request starts. A reply that finishes under a
    /// different generation is dropped.
    /// </summary>
    int identityGeneration;
    /// <summary>
    /// identityRecipient means the dialog explains the other party's problem rather than the
    /// player's own. identityRecipientLevel picks the level-only layout for that case.
    /// </summary>
    bool identityDialog, identityRecipient, identityRecipientLevel;
    Identity lastIdentity;
    /// <summary>
    /// While this is non-null, DrawManualGift replaces the normal tab content.
    /// </summary>
    IceManualGiftState independentGift;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy. All static entry points go through it and return
    /// early when it is null.
    /// </summary>
    static IceTradePanel instance;
    bool open;
    int page;
    GameObject root, body, confirm;
    Font font;
    State state;
    /// <summary>
    /// The single market request in flight. Send refuses a new one while this or pendingPayload is
    /// set.
    /// </summary>
    Task<string> task;
    /// <summary>
    /// Kept until a usable reply arrives, so every retry resends the same payload under the same
    /// key.
    /// </summary>
    string pendingPayload, pendingKey;
    float retryAt;
    /// <summary>
    /// True while the current request is an automatic poll. It suppresses notices, keeps buttons
    /// interactable, and a user action discards it.
    /// </summary>
    bool backgroundRead;
    float nextPoll;
    string identityAction = "", identityNotice = "";
    /// <summary>
    /// Never below 20: OpenIdentity applies a floor of 20 to whatever it stores here.
    /// </summary>
    int identityRequiredLevel = 20;
    /// <summary>
    /// Input fields keep raw strings. Number converts them only when a button is pressed.
    /// </summary>
    string notice = "", searchText = "", sellGold = "1000", sellPrice = "20", giftGold = "50";
    /// <summary>
    /// Sprites built from atlas data, keyed by "atlas/name". They are destroyed in OnDestroy.
    /// </summary>
    readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
    /// <summary>
    /// Starting at -1 makes the first Update run the session reset path, unless the store reports
    /// -1. It also makes the first open frame redraw for the locale.
    /// </summary>
    int sessionGeneration = -1, localeRevision = -1;

    /// <summary>
    /// All of these must hold: level at least 20, level at least the identity's own minLevel, and
    /// policy approval. Any null part gives false. For example, level 25 with identity minLevel 30
    /// fails.
    /// </summary>
    public static bool IdentityEligible(State value) =>
        value != null && value.self != null && value.self.level >= 20 &&
        value.identity != null && value.self.level >= Math.Max(20, value.identity.minLevel) &&
        IceTradeIdentityPolicy.Approved(value.identity.status, value.identity.eligible);
    /// <summary>
    /// Takes the rule level for the action ("gift" or "list", otherwise minLevel), then the larger
    /// of that and the identity minLevel, with a floor of 20. For example, gift with giftMinLevel
    /// 0, minLevel 22 and identity minLevel 25 gives 25. Missing state or rules count as 20.
    /// </summary>
    static int RequiredLevel(State value, string action) => Math.Max(20, Math.Max(
        value == null || value.rules == null ? 20 : action == "gift" ? value.rules.GiftLevel :
        action == "list" ? value.rules.ListLevel : value.rules.minLevel,
        value == null || value.identity == null ? 20 : value.identity.minLevel));

    /// <summary>
    /// The short-circuit matters: IdentityEligible returning true guarantees that state and
    /// state.self are non-null before the level comparison reads them.
    /// </summary>
    bool NeedsIdentityGate(string action) => !IdentityEligible(state) ||
        state.self.level < RequiredLevel(state, action);

    /// <summary>
    /// The level check runs before the status, so level 18 with status "approved" still reports the
    /// level requirement. The level shown is the largest of 20, required and minLevel.
    /// </summary>
    public static string IdentityStatusText(Identity value, int required = 20)
    {
        if (value == null) return RuleText("TradeIdentityUnavailable");
        if (value.level < Math.Max(20, Math.Max(required, value.minLevel)) ||
            IceTradeIdentityPolicy.Reason(value.reasonCode) == "LEVEL_REQUIRED")
            return RuleText("TradeIdentityLevel", Math.Max(20, Math.Max(required, value.minLevel)));
        // An "approved" status without the eligible flag reads as unavailable. Any unrecognised
        // status falls through to the generic "required" text.
        switch (value.status)
        {
            case "approved":
                return value.eligible ? RuleText("TradeIdentityApproved") : RuleText("TradeIdentityUnavailable");
            case "pending": return RuleText("TradeIdentityPending");
            case "rejected": return RuleText("TradeIdentityRejected");
            case "revoked": return RuleText("TradeIdentityRevoked");
            case "draft": return RuleText("TradeIdentityDraft");
            default: return RuleText("TradeIdentityRequired");
        }
    }
    /// <summary>
    /// The trade party decides first. Failures on the seller side always give the seller text
    /// whatever the code is, and only recipient failures distinguish a level problem.
    /// </summary>
    public static string IdentityFailureText(string code, string party, Identity value,
        int required = 20)
    {
        if (party == "seller") return RuleText("TradeIdentitySeller");
        if (party == "recipient")
            return code == "TRADE_LEVEL_REQUIRED" ?
                RuleText("TradeIdentityRecipientLevel", Math.Max(20, required)) :
                RuleText("TradeIdentityRecipient");
        if (code == "TRADE_LEVEL_REQUIRED")
            return RuleText("TradeIdentityLevel", Math.Max(20,
                Math.Max(required, value == null ? 20 : value.minLevel)));
        // A null or approved identity gives the generic text, because IdentityStatusText would
        // otherwise report approval for a rejected trade.
        return value == null || value.status == "approved" ?
            RuleText("TradeIdentityRequired") : IdentityStatusText(value, required);
    }
    /// <summary>
    /// Returns false after opening the right dialog, and the caller must then stop. Callers run it
    /// once before showing the confirmation and again inside the commit callback, because a
    /// background poll can change state in between.
    /// </summary>
    bool EnsureTradeAccess(string action, Friend recipient = null)
    {
        if (NeedsIdentityGate(action))
        {
            OpenIdentity(false, RequiredLevel(state, action));
            return false;
        }
        if (recipient != null)
        {
            // A recipient is always checked against the gift level, because only gifting passes a
            // recipient here.
            int recipientGiftLevel = RequiredLevel(state, "gift");
            if (recipient.level < recipientGiftLevel || !recipient.tradeEligible)
            {
                identityRecipient = true;
                identityDialog = true;
                identityRequiredLevel = recipientGiftLevel;
                // The level-only layout is used when the recipient's level is too low or the
                // policy reports LEVEL_REQUIRED. Otherwise the general recipient text is shown.
                identityRecipientLevel = recipient.level < identityRequiredLevel ||
                    IceTradeIdentityPolicy.Reason(recipient.tradeReasonCode) == "LEVEL_REQUIRED";
                identityNotice = identityRecipientLevel ?
                    RuleText("TradeIdentityRecipientLevel", identityRequiredLevel) :
                    RuleText("TradeIdentityRecipient");
                Draw();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// An unknown key is used as its own format string. Formatting uses the invariant culture, so a
    /// localized text with more placeholders than values throws FormatException.
    /// </summary>
    public static string RuleText(string key, params object[] values) =>
        string.Format(CultureInfo.InvariantCulture, IceLocalization.Get("ui", key, key), values);
    /// <summary>
    /// Expects s.rules to be non-null. The friendship-hours line appears only when friendMinHours
    /// is positive, and the other lines always appear.
    /// </summary>
    public static string GiftRuleText(State s)
    {
        var r = s.rules;
        return RuleText("MarketGiftLevels", Math.Max(20, r.GiftLevel)) +
            (r.friendMinHours > 0 ? "\n" + RuleText("MarketFriendHours", r.friendMinHours) : "") +
            "\n" + RuleText("MarketGiftLimits", r.maxGift, r.maxDailyGift) +
            "\n" + RuleText("MarketGiftToday", s.giftSentToday, s.giftRemainingToday);
    }
    /// <summary>
    /// Dividing by 100f turns basis points into a percentage, so feeBps 250 is shown as 2.5.
    /// </summary>
    public static string SellRuleText(Rules r) => RuleText("MarketSellRules",
        Math.Max(20, r.ListLevel), r.sellerMinPaid, r.feeBps / 100f);
    /// <summary>
    /// Every limit must pass: identity, gifting enabled, both levels, recipient eligibility, a
    /// positive amount within maxGift, the daily remainder and tradable gold, and friendship age.
    /// With friendMinHours 24, serverTime minus since must reach 86400 seconds. 3600L keeps the
    /// product in long.
    /// </summary>
    public static bool CanGift(State s, Friend f, int amount) => IdentityEligible(s) && s.rules != null && f != null &&
        f.tradeEligible && s.rules.giftingEnabled && s.self.level >= RequiredLevel(s, "gift") &&
        f.level >= RequiredLevel(s, "gift") && amount > 0 && amount <= s.rules.maxGift &&
        amount <= s.giftRemainingToday && amount <= s.tradableGold &&
        s.serverTime - f.since >= s.rules.friendMinHours * 3600L;
    void Update()
    {
        // A session change discards every request, state and UI object, then returns so nothing
        // from the old session is handled in this frame.
        int generation = IcePcAccountStore.SessionGeneration;
        if (sessionGeneration != generation)
        {
            sessionGeneration = generation;
            ResetIdentityUi();
            task = null; pendingPayload = null; pendingKey = null; state = null; open = false;
            notice = ""; searchText = "";
            if (root != null) Destroy(root); root = null;
            return;
        }
        UpdateIdentityUi();
        // A payload still waiting after a failed reply is resent once retryAt passes.
        if (task == null && pendingPayload != null && Time.unscaledTime >= retryAt) StartRequest();
        if (task != null && task.IsCompleted)
        {
            // A faulted task gives a null payload, which takes the retry branch below.
            string payload = task.IsFaulted ? null : task.Result;
            task = null;
            Reply reply = null;
            try { if (payload != null) reply = JsonUtility.FromJson<Reply>(payload); } catch (Exception) { }
            // Nothing is cleared here, so the same payload and key are sent again after 3 seconds.
            // Buttons stay disabled meanwhile for foreground requests.
            if (reply == null || reply.code == -503)
            {
                retryAt = Time.unscaledTime + 3f;
                if (!backgroundRead)
                {
                    notice = IceLocalization.T("连接暂时中断，正在确认同一笔操作，请勿重复提交。");
                    Draw();
                }
                return;
            }
            else
            {
                // Any parsed reply, success or failure, ends the request and allows the next Send.
                pendingPayload = null; pendingKey = null;
                bool repaint = !backgroundRead;
                if (reply.ok)
                {
                    try
                    {
                        var received = JsonUtility.FromJson<State>(reply.market);
                        if (received != null)
                        {
                            // Polls keep the last friend search results, so the list does not
                            // empty out every three seconds.
                            if (backgroundRead && state != null) received.search = state.search;
                            // Redrawing destroys and rebuilds the canvas, which resets scrolling
                            // and input focus. Background replies therefore repaint only when the
                            // signature changed.
                            repaint |= StateSignature(state) != StateSignature(received);
                            // Stores a marker instead of text. Draw turns it into the localized
                            // "rules updated" message.
                            if (backgroundRead && state != null && received.rulesVersion != state.rulesVersion)
                                notice = "ui:MarketRulesUpdated";
                            state = received;
                        }
                    }
                    catch (Exception) { notice = IceLocalization.T("市场数据格式错误，请重新打开。"); Draw(); return; }
                    if (!backgroundRead)
                    {
                        // Only foreground replies pass the raw payload on to the account store and
                        // to OfflineBootstrap through Util.CallMethod.
                        IcePcAccountStore.AcceptExtraction(payload);
                        Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", payload);
                        notice = string.IsNullOrEmpty(reply.message) ? IceLocalization.T("已更新") : IceLocalization.T(reply.message);
                    }
                }
                else if (!backgroundRead && !HandleIdentityFailure(reply)) notice = IceLocalization.T(reply.message);
                // A failure schedules the next poll after 1 second instead of 3.
                nextPoll = Time.unscaledTime + (reply.ok ? 3 : 1);
                backgroundRead = false;
                // A repaint also removes any open confirmation, since its action may refer to
                // outdated state.
                if (repaint) { if (confirm != null) { Destroy(confirm); confirm = null; } Draw(); }
            }
        }
        // A locale change redraws so every string is looked up again.
        if (open && localeRevision != IceLocalization.Revision)
        {
            localeRevision = IceLocalization.Revision;
            Draw();
        }
        if (open && task == null && pendingPayload == null && Time.unscaledTime >= nextPoll)
        {
            // The poll is scheduled before sending, so a poll that fails to start still waits
            // three seconds.
            nextPoll = Time.unscaledTime + 3f;
            Send(new Request { action = "state" }, true);
        }
        // Escape closes the innermost layer first: the identity dialog, then the confirmation,
        // then the panel. It is ignored under automation.
        if (open && !IcePcGame.Automation && UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            if (identityDialog) { identityDialog = false; identityTask = null; identityAction = ""; Draw(); }
            else if (confirm != null) { Destroy(confirm); confirm = null; }
            else Close();
        }
        // Leaving the lobby closes the panel only when no request is in flight. Close itself also
        // refuses while task is set.
        if (open && IcePcGame.Mode != IcePcGame.PcMode.Lobby && task == null) Close();
    }
    /// <summary>
    /// Returns a cached sprite, or builds one from NGUI-style atlas data. A missing atlas, sprite
    /// or texture returns null without caching, so it is looked up again next time.
    /// </summary>
    Sprite Sprite(string atlasName, string name)
    {
        string key = atlasName + "/" + name;
        if (sprites.ContainsKey(key)) return sprites[key];
        var prefab = Resources.Load<GameObject>("Atlas/" + atlasName);
        var atlas = prefab != null ? prefab.GetComponent<UIAtlas>() : null;
        var data = atlas != null ? atlas.GetSprite(name) : null;
        var texture = atlas != null ? atlas.texture as Texture2D : null;
        if (data == null || texture == null) return null;
        // Atlas coordinates run from the top but Unity rects from the bottom, so y is flipped. For
        // example, texture height 1024, y 100 and height 50 give rect y 874. Border values become
        // slice borders.
        return sprites[key] = UnityEngine.Sprite.Create(texture, new Rect(data.x, texture.height - data.y - data.height, data.width, data.height),
            new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.Tight, new Vector4(data.borderLeft, data.borderBottom, data.borderRight, data.borderTop));
    }
    /// <summary>
    /// Anchors and pivots the element at its parent's top-left corner. y is negated so callers lay
    /// out downwards with positive numbers.
    /// </summary>
    RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
    {
        var go = new GameObject(name, typeof(RectTransform)); go.transform.SetParent(parent, false);
        var rect = go.GetComponent<RectTransform>(); rect.pivot = new Vector2(0, 1); rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(x, -y); rect.sizeDelta = new Vector2(w, h); return rect;
    }
    /// <summary>
    /// Falls back to a dark solid colour when the atlas sprite is missing, so the layout stays
    /// visible.
    /// </summary>
    GameObject Box(string name, Transform parent, float x, float y, float w, float h, string art = "di2")
    {
        var rect = Rect(name, parent, x, y, w, h); var image = rect.gameObject.AddComponent<Image>();
        image.sprite = Sprite("Common", art); image.type = Image.Type.Sliced;
        image.color = image.sprite != null ? Color.white : new Color(0.04f, 0.09f, 0.16f, 0.98f);
        return rect.gameObject;
    }
    /// <summary>
    /// The font is chosen per string. Rich text is off, so server or player text with tags is shown
    /// literally.
    /// </summary>
    Text Text(Transform parent, string value, float x, float y, float w, float h, int size = 22, Color? color = null)
    {
        var rect = Rect("Text", parent, x, y, w, h); var text = rect.gameObject.AddComponent<Text>();
        text.font = IceLocalization.FontFor(value); text.text = value; text.fontSize = size; text.color = color ?? Color.white; text.raycastTarget = false; text.supportRichText = false; return text;
    }
    /// <summary>
    /// Every button is disabled while a foreground request is pending, whatever enabled says.
    /// Background polls leave buttons usable.
    /// </summary>
    Button Button(Transform parent, string name, string label, float x, float y, float w, float h, Action action, bool enabled = true)
    {
        var box = Box(name, parent, x, y, w, h, "b1"); var button = box.AddComponent<Button>();
        button.targetGraphic = box.GetComponent<Image>();
        button.interactable = enabled && (pendingPayload == null || backgroundRead);
        button.onClick.AddListener(() => action()); var text = Text(box.transform, label, 8, 4, w - 16, h - 8, 21);
        text.alignment = TextAnchor.MiddleCenter; return button;
    }
    /// <summary>
    /// Number fields allow at most 9 digits. The largest value, 999999999, stays below
    /// int.MaxValue, so Number never overflows.
    /// </summary>
    InputField Input(Transform parent, string name, string value, float x, float y, float w, Action<string> changed, bool number = false)
    {
        var box = Box(name, parent, x, y, w, 48, "di"); var input = box.AddComponent<InputField>();
        input.textComponent = Text(box.transform, "", 12, 2, w - 24, 44, 23); input.textComponent.supportRichText = false; input.characterLimit = number ? 9 : 64; input.contentType = number ? InputField.ContentType.IntegerNumber : InputField.ContentType.Standard;
        // Each edit updates the caller's string buffer and swaps the font to suit the new text.
        input.text = value; input.interactable = pendingPayload == null || backgroundRead; input.onValueChanged.AddListener(v => { input.textComponent.font = IceLocalization.FontFor(v); changed(v); }); return input;
    }
    /// <summary>
    /// Builds a clipped vertical scroll list starting at y and returns its content transform. The
    /// area height is min(510, 648 - y). For example, y 232 gives 416, and 5 rows of 87 (435)
    /// exceed it, so the scroll rail is shown.
    /// </summary>
    Transform List(Transform parent, float y, int count, float step = 87f)
    {
        var area = Rect("List", parent, 22, y, 1236, Math.Min(510, 648 - y));
        area.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0.08f);
        var scroll = area.gameObject.AddComponent<ScrollRect>(); scroll.horizontal = false; scroll.scrollSensitivity = 38f;
        scroll.movementType = ScrollRect.MovementType.Clamped;
        var viewport = Rect("Viewport", area, 0, 0, 1218, area.sizeDelta.y); viewport.gameObject.AddComponent<RectMask2D>();
        // The content is at least as tall as the viewport, so short lists cannot scroll away from
        // the top.
        var content = Rect("Content", viewport, 0, 0, 1218, Math.Max(area.sizeDelta.y, count * step));
        scroll.viewport = viewport; scroll.content = content;
        var railRect = Rect("ScrollRail", area, 1224, 0, 10, area.sizeDelta.y);
        railRect.gameObject.AddComponent<Image>().color = new Color(0.13f, 0.25f, 0.35f);
        var bar = railRect.gameObject.AddComponent<Scrollbar>(); var handle = Rect("Handle", railRect, 0, 0, 10, 80);
        handle.anchorMin = Vector2.zero; handle.anchorMax = Vector2.one; handle.sizeDelta = Vector2.zero;
        var handleImage = handle.gameObject.AddComponent<Image>(); handleImage.color = new Color(0.7f, 0.85f, 1f);
        bar.handleRect = handle; bar.targetGraphic = handleImage; bar.direction = Scrollbar.Direction.BottomToTop;
        scroll.verticalScrollbar = bar; scroll.verticalScrollbarVisibility = ScrollRect.ScrollbarVisibility.AutoHide;
        railRect.gameObject.SetActive(count * step > area.sizeDelta.y);
        return content;
    }

    /// <summary>
    /// Rebuilds the whole interface from state each time. Nothing is updated in place.
    /// </summary>
    void Draw()
    {
        if (!open) return;
        // Destroy takes effect at the end of the frame, so the old root is deactivated first to
        // keep it from drawing or taking clicks alongside the new one.
        if (root != null) { root.SetActive(false); Destroy(root); }
        root = new GameObject("IceTrade_Interface", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        root.transform.SetParent(transform, false); root.GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay; root.GetComponent<Canvas>().sortingOrder = 480;
        var scaler = root.GetComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; scaler.referenceResolution = new Vector2(1600, 1000); scaler.matchWidthOrHeight = .5f;
        var backdrop = Box("MarketBackdrop", root.transform, 0, 0, 1600, 1000, "di2"); var backdropRect = backdrop.GetComponent<RectTransform>(); backdropRect.anchorMin = Vector2.zero; backdropRect.anchorMax = Vector2.one; backdropRect.sizeDelta = Vector2.zero; backdropRect.anchoredPosition = Vector2.zero; backdrop.GetComponent<Image>().color = new Color(.02f, .05f, .1f, .96f);
        var panel = Box("Market", root.transform, 150, 65, 1300, 870);
        Text(panel.transform, IceLocalization.T("冰原交易所"), 30, 22, 650, 48, 32, new Color(1, .85f, .42f));
        Button(panel.transform, "CloseMarket", IceLocalization.T("返回大厅"), 1080, 21, 185, 47, Close);
        string[] tabs = { IceLocalization.T("购买金币"), IceLocalization.T("出售金币"), IceLocalization.T("好友与赠送"), IceLocalization.T("交易记录") };
        // The loop index is copied into tab so each listener captures its own page number rather
        // than the final value of i.
        for (int i = 0; i < tabs.Length; i++) { int tab = i; Button(panel.transform, "MarketTab" + i, tabs[i], 24 + i * 315, 86, 300, 49, () => { page = tab; Draw(); }); }
        body = Rect("MarketBody", panel.transform, 10, 145, 1280, 662).gameObject;
        // Translates the rules-updated marker. Any other notice is shown as stored.
        Text(panel.transform, notice == "ui:MarketRulesUpdated" ? RuleText("MarketRulesUpdated") : notice, 28, 809, 1240, 30, 21, new Color(1, .83f, .48f));
        // Until the first state arrives only a loading line is shown, though the identity dialog
        // can still appear above it.
        if (state == null) { Text(body.transform, IceLocalization.T("正在读取交易所…"), 35, 40, 1200, 60, 26); DrawIdentityDialog(); return; }
        Text(body.transform, IceLocalization.T("金币 ") + state.gold + " " + IceLocalization.T("（可交易 ") + state.tradableGold + IceLocalization.T("）   钻石 ") + Diamonds + IceLocalization.T("   冻结金币 ") + state.wallet.frozenGold, 24, 8, 1220, 38, 23, new Color(.7f, .9f, 1f));
        Text(panel.transform, IceLocalization.T("交易以服务器结算为准"), 30, 836, 1200, 28, 16, new Color(.68f, .77f, .85f));
        // An active independent gift replaces the tab pages. The identity dialog is always drawn
        // last so it sits on top.
        if (DrawManualGift()) { DrawIdentityDialog(); return; }
        if (page == 0) DrawBuy(); else if (page == 1) DrawSell(); else if (page == 2) DrawFriends(); else DrawHistory();
        DrawIdentityDialog();
    }
    /// <summary>
    /// Opens the player's own identity dialog. When only the level is missing no request is made,
    /// and refresh false reuses a cached identity if one exists.
    /// </summary>
    void OpenIdentity(bool refresh = true, int required = 20)
    {
        identityRecipient = false;
        identityRecipientLevel = false;
        identityDialog = true;
        identityRequiredLevel = Math.Max(20, required);
        identityNotice = "";
        if (state != null && state.identity != null) lastIdentity = state.identity;
        Draw();
        if (!LevelOnlyDialog() && (refresh || lastIdentity == null)) RequestIdentity("state");
    }

    /// <summary>
    /// Clearing identityTask here means any identity reply still in flight is never read.
    /// </summary>
    void ResetIdentityUi()
    {
        identityTask = null;
        identityDialog = false;
        identityRecipient = false;
        identityRecipientLevel = false;
        identityAction = "";
        identityNotice = "";
        lastIdentity = null;
    }

    /// <summary>
    /// Allows one identity request at a time and only the "state" and "start" actions. Everything
    /// else is ignored.
    /// </summary>
    void RequestIdentity(string action)
    {
        if (identityTask != null || (action != "state" && action != "start")) return;
        identityGeneration = IcePcAccountStore.SessionGeneration;
        identityAction = action;
        identityNotice = "";
        // The request runs on the thread pool, and UpdateIdentityUi checks for completion each
        // frame.
        identityTask = Task.Run(IcePcAccountStore.FreezeIdentityRequest(action));
        Draw();
    }

    /// <summary>
    /// Keeps lastIdentity in step with the market state, then handles a completed identity task
    /// once by taking it and its action out of the fields.
    /// </summary>
    void UpdateIdentityUi()
    {
        if (state != null && state.identity != null) lastIdentity = state.identity;
        if (identityTask == null || !identityTask.IsCompleted) return;
        var task = identityTask;
        identityTask = null;
        string action = identityAction;
        identityAction = "";
        // The result is dropped if the panel or dialog has closed or the session has changed since
        // the request started.
        if (!open || !identityDialog || identityGeneration != IcePcAccountStore.SessionGeneration) return;
        IdentityReply reply = null;
        try { if (!task.IsCanceled && !task.IsFaulted) reply = JsonUtility.FromJson<IdentityReply>(task.Result); }
        catch { }
        if (reply != null && reply.identity != null)
        {
            lastIdentity = reply.identity;
            if (state != null) state.identity = reply.identity;
        }
        // A trade rejection shows the status for the latest identity. Any other failure, including
        // a network error or unreadable reply, gets the network message.
        if (reply == null || !reply.ok)
            identityNotice = reply != null && IceTradeIdentityPolicy.IsTradeRejection(reply.errorCode) ?
                IdentityStatusText(lastIdentity, identityRequiredLevel) : RuleText("TradeIdentityNetwork");
        else if (action == "start")
        {
            // The URL is opened only when the policy accepts it for the current service URL. The
            // reply's URL is cleared afterwards.
            if (IceTradeIdentityPolicy.BrowserUrlAllowed(reply.browserUrl, IcePcAccountStore.CurrentServiceUrl))
            {
                try
                {
                    Application.OpenURL(reply.browserUrl);
                    identityNotice = RuleText("TradeIdentityBrowserOpened");
                }
                catch
                {
                    identityNotice = RuleText("TradeIdentityBrowserFailed");
                }
            }
            else identityNotice = RuleText("TradeIdentityBrowserFailed");
            reply.browserUrl = null;
        }
        Draw();
    }
    /// <summary>
    /// Draws over the panel either a short level-only notice or the full identity dialog with
    /// refresh and start buttons. In recipient mode only the notice and a close button appear.
    /// </summary>
    void DrawIdentityDialog()
    {
        if (!identityDialog || root == null) return;
        if (state != null && state.identity != null) lastIdentity = state.identity;
        var backdrop = Box("TradeIdentityBackdrop", root.transform, 0, 0, 1600, 1000);
        backdrop.GetComponent<Image>().color = new Color(.02f, .04f, .08f, .94f);
        if (LevelOnlyDialog())
        {
            var level = Box("TradeLevelDialog", backdrop.transform, 350, 315, 900, 350);
            Text(level.transform, RuleText("TradeLevelTitle"), 32, 25, 836, 52, 30, new Color(1, .86f, .46f));
            Text(level.transform, identityRecipient ? identityNotice :
                RuleText("TradeIdentityLevel", Math.Max(20,
                    Math.Max(identityRequiredLevel, lastIdentity == null ? 20 : lastIdentity.minLevel))),
                32, 98, 836, 132, 25);
            Button(level.transform, "CloseTradeIdentity", RuleText("TradeIdentityClose"), 310, 266,
                280, 52, CloseIdentityDialog);
            return;
        }
        var dialog = Box("TradeIdentityDialog", backdrop.transform, 350, 215, 900, 570);
        Text(dialog.transform, RuleText("TradeIdentityTitle"), 32, 25, 836, 52, 30,
            new Color(1, .86f, .46f));
        string status = identityRecipient ? identityNotice : IdentityStatusText(lastIdentity, identityRequiredLevel);
        Text(dialog.transform, status, 32, 98, 836, 132, 25);
        Text(dialog.transform, identityRecipient ? "" : RuleText("TradeIdentityInstructions"),
            32, 248, 836, 122, 22, new Color(.76f, .85f, .93f));
        Text(dialog.transform, identityTask != null ? RuleText("TradeIdentityLoading") :
            identityRecipient ? "" : identityNotice, 32, 385, 836, 78, 21, new Color(1, .83f, .48f));
        Button(dialog.transform, "CloseTradeIdentity", RuleText("TradeIdentityClose"), 32, 492,
            260, 52, CloseIdentityDialog);
        if (identityRecipient) return;
        // Starting verification needs a known identity at a sufficient level whose status is
        // neither pending nor approved.
        bool canStart = lastIdentity != null && lastIdentity.level >= Math.Max(20, lastIdentity.minLevel) &&
            lastIdentity.status != "pending" && lastIdentity.status != "approved";
        Button(dialog.transform, "RefreshTradeIdentity", RuleText("TradeIdentityRefresh"), 310, 492,
            260, 52, () => RequestIdentity("state"), identityTask == null);
        // After a rejection or revocation the start button reads as a retry.
        string startKey = lastIdentity != null && (lastIdentity.status == "rejected" ||
            lastIdentity.status == "revoked") ? "TradeIdentityRetry" : "TradeIdentityOpen";
        Button(dialog.transform, "StartTradeIdentity", RuleText(startKey), 588, 492, 280, 52,
            () => RequestIdentity("start"), canStart && identityTask == null);
    }
    /// <summary>
    /// Recipient mode keeps the level choice made when the dialog opened. Otherwise the known level
    /// is compared with the combined requirement, and with no identity or state the level counts as
    /// 0, so the level notice is shown.
    /// </summary>
    bool LevelOnlyDialog()
    {
        if (identityRecipient) return identityRecipientLevel;
        int required = Math.Max(20, Math.Max(identityRequiredLevel,
            lastIdentity == null ? 20 : lastIdentity.minLevel));
        int currentLevel = lastIdentity != null ? lastIdentity.level :
            state != null && state.self != null ? state.self.level : 0;
        return currentLevel < required;
    }
    /// <summary>
    /// Dropping identityTask also discards a reply still in flight.
    /// </summary>
    void CloseIdentityDialog()
    {
        identityDialog = false;
        identityTask = null;
        identityAction = "";
        Draw();
    }
    /// <summary>
    /// Returns false for anything that is not a trade rejection, so the caller shows the plain
    /// message. A problem with the other party opens the recipient notice. The player's own problem
    /// reopens the identity dialog with a fresh request.
    /// </summary>
    bool HandleIdentityFailure(Reply reply)
    {
        if (reply == null || !IceTradeIdentityPolicy.IsTradeRejection(reply.errorCode)) return false;
        if (reply.identity != null)
        {
            lastIdentity = reply.identity;
            if (state != null) state.identity = reply.identity;
        }
        if (reply.tradeParty == "recipient" || reply.tradeParty == "seller")
        {
            identityDialog = true;
            identityRecipient = true;
            identityRecipientLevel = reply.errorCode == "TRADE_LEVEL_REQUIRED";
            identityNotice = IceTradePanel.IdentityFailureText(reply.errorCode, reply.tradeParty,
                null, Math.Max(reply.requiredLevel, RequiredLevel(state, "gift")));
            Draw();
            return true;
        }
        // For a level rejection the required level follows the current tab: page 1 uses the
        // listing level, page 2 the gift level, and any other tab the buy level.
        OpenIdentity(true, reply.errorCode == "TRADE_LEVEL_REQUIRED" ?
            Math.Max(reply.requiredLevel, RequiredLevel(state,
                page == 1 ? "list" : page == 2 ? "gift" : "buy")) : 20);
        return true;
    }
    /// <summary>
    /// Lets code outside the panel show an identity rejection. If Open is blocked, Draw returns
    /// early and only the dialog fields change.
    /// </summary>
    public static bool PresentIdentityFailure(string encoded)
    {
        if (instance == null || IcePcGame.Mode != IcePcGame.PcMode.Lobby) return false;
        Reply reply;
        try { reply = JsonUtility.FromJson<Reply>(encoded); }
        catch { return false; }
        if (reply == null || !IceTradeIdentityPolicy.IsTradeRejection(reply.errorCode)) return false;
        instance.Open();
        return instance.HandleIdentityFailure(reply);
    }
    /// <summary>
    /// Returns true when it drew the gift view, so Draw skips the normal tab. A receiver hold shows
    /// the friends page instead.
    /// </summary>
    bool DrawManualGift()
    {
        if (independentGift == null) return false;
        var gift = independentGift;
        if (gift.receiverHold)
        {
            DrawFriends();
            return true;
        }
        Text(body.transform, IceManualGiftText.Title, 32, 85, 1180, 55, 30,
            new Color(1, .85f, .45f));
        Text(body.transform, "UID " + gift.targetUid + "     " + gift.spentGold + " / " +
            gift.limitGold, 32, 165, 1180, 55, 28);
        Text(body.transform, IceManualGiftText.Reason(gift), 32, 245, 1180, 120, 25);
        // waitUntil is in Unix seconds and is shown in local time using the short general date
        // format.
        if (gift.waitUntil > 0)
            Text(body.transform, System.DateTimeOffset.FromUnixTimeSeconds(gift.waitUntil)
                .LocalDateTime.ToString("g"), 32, 365, 1180, 50, 24);
        if (!gift.complete || gift.receiverHold)
            Button(body.transform, "CancelIndependentGift",
                IceLocalization.T("取消"), 32, 440, 370, 55,
                IceAuthorizedAutomation.CancelIndependentGift, true);
        return true;
    }
    /// <summary>
    /// Lists other players' open orders. The refresh button asks for "refresh_orders" when system
    /// supply is reported, and for a full state otherwise.
    /// </summary>
    void DrawBuy()
    {
        Text(body.transform, state.rules.enabled ? RuleText("MarketBuyRules",
            RequiredLevel(state, "buy")) : IceLocalization.T("交易所暂时关闭，可查看已有记录。"),
            24, 56, 1050, 49, 21);
        Button(body.transform, "RefreshMarket", IceLocalization.T("刷新"), 1090, 50, 150, 43,
            () => Send(new Request { action = state.systemSupply != null ?
                "refresh_orders" : "state" }));
        string supplyNotice = SupplyNotice();
        if (supplyNotice.Length > 0)
            Text(body.transform, supplyNotice, 24, 105, 1210, 53, 19);
        var orders = (state.orders ?? new Order[0]).Where(o => !o.mine && o.status == "open").ToArray();
        var content = List(body.transform, supplyNotice.Length > 0 ? 164 : 107,
            orders.Length, 87f);
        for (int i = 0; i < orders.Length; i++)
        {
            var o = orders[i]; float row = i * 87;
            Text(content, o.gold + IceLocalization.T(" 金币"), 12, row + 15, 270, 42, 27,
                new Color(1, .85f, .45f));
            Text(content, OrderPriceLabel(o), 295, row + 18, 650, 40, 22);
            // While the identity gate applies, the button reads as a buy button and stays enabled,
            // so a click opens the gate dialog instead of showing a misleading diamond shortage.
            Button(content, "BuyOrder" + o.id, NeedsIdentityGate("buy") || Diamonds >= o.price ?
                IceLocalization.T("购买") : IceLocalization.T("钻石不足"), 986, row + 12,
                200, 49, () =>
                {
                    if (!EnsureTradeAccess("buy")) return;
                    Confirm(IceLocalization.T("确认购买"), o.price + IceLocalization.T(" 钻石 → ") +
                        o.gold + (o.source == "system" || o.id < 0 ?
                        IceLocalization.T(" 金币") :
                        IceLocalization.T(" 金币\n卖家：") + SellerLabel(o)) +
                        IceLocalization.T("\n交易成功后自动更新余额。"),
                        () => { if (EnsureTradeAccess("buy")) Send(new Request { action = "buy_order", orderId = o.id }); });
                }, state.rules.enabled && (NeedsIdentityGate("buy") || Diamonds >= o.price));
        }
        if (orders.Length == 0) Text(content, IceLocalization.T("暂无在售金币"), 24, 36, 950, 50, 25);
    }
    /// <summary>
    /// Adds in long so three large int balances cannot overflow.
    /// </summary>
    long Diamonds => state == null || state.wallet == null ? 0 : (long)state.wallet.paid + state.wallet.reward + state.wallet.earned;
    /// <summary>
    /// Text that is not a number, zero and negative values all become 0, which callers treat as
    /// missing input.
    /// </summary>
    static int Number(string text) => int.TryParse(text, out int value) && value > 0 ? value : 0;
    void DrawSell()
    {
        Text(body.transform, SellRuleText(state.rules), 24, 57, 1220, 49, 21);
        Text(body.transform, IceLocalization.T("出售金币"), 26, 120, 160, 35, 21);
        Input(body.transform, "SellGold", sellGold, 170, 111, 230, v => sellGold = v, true);
        Text(body.transform, IceLocalization.Get("ui", "Trade_Price", "Price"), 440, 120, 140, 35, 21);
        Input(body.transform, "SellPrice", sellPrice, 579, 111, 230, v => sellPrice = v, true);
        Button(body.transform, "ListOrder", IceLocalization.T("发布挂单"), 873, 111, 320, 49, () =>
        {
            if (!EnsureTradeAccess("list")) return;
            int gold = Number(sellGold), price = Number(sellPrice);
            if (gold == 0 || price == 0) { notice = IceLocalization.T("金币和价格须填写正整数。"); Draw(); return; }
            // Rounds the fee up. For example, price 20 at 250 bps gives (5000 + 9999) / 10000 = 1
            // diamond, and 0 bps gives 0. The long product avoids overflow for nine-digit prices.
            int fee = (int)(((long)price * state.rules.feeBps + 9999L) / 10000L);
            Confirm(IceLocalization.T("确认出售"), gold + IceLocalization.T(" 金币将冻结，标价 ") + price + IceLocalization.T(" 钻石。\n成交扣除 ") + fee + IceLocalization.T(" 钻石手续费，到账 ") + Math.Max(0, price - fee) + IceLocalization.T(" 钻石。\n钻石余额跌破门槛时，挂单暂停成交。"),
                () => { if (EnsureTradeAccess("list")) Send(new Request { action = "list_order", gold = gold, price = price }); });
        }, state.rules.enabled && (NeedsIdentityGate("list") || Diamonds >= state.rules.sellerMinPaid));
        Text(body.transform, IceLocalization.T("我的挂单 · 撤单后冻结金币返回余额"), 24, 184, 1210, 40, 22);
        // Paused orders are listed next to open ones so they can still be withdrawn.
        var mine = (state.orders ?? new Order[0]).Where(o => o.mine && (o.status == "open" || o.status == "paused")).ToArray();
        var content = List(body.transform, 232, mine.Length);
        for (int i = 0; i < mine.Length; i++)
        {
            var o = mine[i]; Text(content, o.gold + IceLocalization.T(" 金币   /   ") + o.price + IceLocalization.T(" 钻石  ·  ") + (o.status == "paused" ? IceLocalization.T("暂停") : IceLocalization.T("在售")), 15, i * 87 + 15, 930, 42, 24);
            Button(content, "CancelOrder" + o.id, IceLocalization.T("撤回挂单"), 987, i * 87 + 10, 200, 49, () => Confirm(IceLocalization.T("撤回挂单"), IceLocalization.T("撤回后返还 ") + o.gold + IceLocalization.T(" 冻结金币。"), () => Send(new Request { action = "cancel_order", orderId = o.id })));
        }
        if (mine.Length == 0) Text(content, IceLocalization.T("没有待成交挂单"), 24, 20, 900, 44, 24);
    }
    /// <summary>
    /// Collects the rows first as drawing closures so the total count is known before List sizes
    /// the scroll content. Requests come first, then search results, then friends.
    /// </summary>
    void DrawFriends()
    {
        Input(body.transform, "FriendSearch", searchText, 24, 57, 515, v => searchText = v);
        Button(body.transform, "SearchFriend", IceLocalization.T("搜索昵称 / ID"), 560, 57, 248, 48, () => Send(new Request { action = "search_friend", query = searchText.Trim() }));
        Text(body.transform, IceLocalization.Get("ui", "Trade_GiftAmount", "Amount"), 847, 66, 150, 36, 21);
        Input(body.transform, "GiftGold", giftGold, 993, 57, 214, v => giftGold = v, true);
        Text(body.transform, GiftRuleText(state), 24, 117, 1220, 118, 20);
        var rows = new List<Action<Transform, float>>();
        foreach (var request in state.requests ?? new Friend[0])
        {
            var item = request;
            rows.Add((list, y) => { Text(list, IceLocalization.T("好友申请 · ") + item.name, 14, y + 16, 830, 42, 24); Button(list, "AcceptFriend" + item.id, IceLocalization.Get("ui", "Friend_Accept", "Accept"), 987, y + 10, 200, 49, () => Send(new Request { action = "accept_friend", requestId = item.id })); });
        }
        foreach (var entry in state.search ?? new Friend[0])
        {
            // The player's own entry is left out of search results.
            if (entry.id == state.playerId) continue;
            // Worked out once per search entry and captured by the row, so the add button stays
            // disabled for players who are already friends.
            bool added = (state.friends ?? new Friend[0]).Any(x => x.id == entry.id);
            var item = entry;
            rows.Add((list, y) => { Text(list, item.name + "  ·  ID " + item.publicId, 14, y + 16, 930, 42, 24); Button(list, "AddFriend" + item.id, added ? IceLocalization.T("已是好友") : IceLocalization.T("添加好友"), 987, y + 10, 200, 49, () => Send(new Request { action = "request_friend", targetId = item.id }), !added); });
        }
        foreach (var entry in state.friends ?? new Friend[0])
        {
            var item = entry;
            // Gift click order: gate check, amount parse, full CanGift check, confirmation, then a
            // second gate check inside the commit callback before sending.
            rows.Add((list, y) => { Text(list, item.name + "  ·  ID " + item.publicId, 14, y + 16, 700, 42, 24); Button(list, "GiftFriend" + item.id, IceLocalization.T("赠送金币"), 778, y + 10, 197, 49, () => { if (!EnsureTradeAccess("gift", item)) return; int amount = Number(giftGold); if (amount == 0) { notice = IceLocalization.T("请填写正整数赠送数量。"); Draw(); return; } if (!CanGift(state, item, amount)) { notice = RuleText("MarketGiftUnavailable"); Draw(); return; } Confirm(IceLocalization.T("确认赠送"), amount + IceLocalization.T(" 金币 → ") + item.name + " (ID " + item.publicId + IceLocalization.T(")\n赠送完成后不会自动退回。"), () => { if (EnsureTradeAccess("gift", item)) Send(new Request { action = "gift", targetId = item.id, gold = amount }); }); }, GiftButtonAvailable(item)); Button(list, "RemoveFriend" + item.id, IceLocalization.T("移除好友"), 987, y + 10, 200, 49, () => Confirm(IceLocalization.T("移除好友"), item.name + IceLocalization.T(" 将不再能与你互赠金币。"), () => Send(new Request { action = "remove_friend", targetId = item.id }))); });
        }
        var content = List(body.transform, 245, rows.Count);
        for (int i = 0; i < rows.Count; i++) rows[i](content, i * 87);
        if (rows.Count == 0) Text(content, IceLocalization.T("搜索玩家并发送好友申请，对方接受后可以赠送。"), 24, 28, 1140, 75, 24);
    }
    /// <summary>
    /// Shows history rows 96 units tall, with the text on top and the time and id beneath.
    /// </summary>
    void DrawHistory()
    {
        Button(body.transform, "RefreshHistory", IceLocalization.T("刷新记录"), 1015, 57, 193, 47, () => Send(new Request { action = "state" }));
        var items = state.history ?? new History[0];
        var content = List(body.transform, 118, items.Length, 96f);
        for (int i = 0; i < items.Length; i++)
        {
            var h = items[i];
            // createdAt is in Unix seconds and is shown as local month-day hour:minute.
            string time = h.createdAt > 0 ? new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(h.createdAt).ToLocalTime().ToString("MM-dd HH:mm") : "";
            Text(content, IceLocalization.T(h.text), 16, i * 96 + 8, 1150, 51, 23);
            Text(content, time + "  ·  #" + h.id, 16, i * 96 + 61, 1150, 27, 17, new Color(.7f, .81f, .92f));
        }
        if (items.Length == 0) Text(content, IceLocalization.T("暂无交易或赠送记录"), 24, 30, 1140, 50, 24);
    }
    /// <summary>
    /// Accepts positive ids and negative system ids down to -2000000000. Zero is never valid.
    /// </summary>
    public static bool IsValidOrderId(int id) => id > 0 || (id < 0 && id >= -2000000000);

    static string SellerLabel(Order order) =>
        order.source == "system" || order.id < 0 ?
        IceLocalization.Get("ui", "MarketSystemSeller", "System Exchange") :
        order.sellerName;

    static string OrderPriceLabel(Order order) =>
        (order.source == "system" || order.id < 0 ? "" : SellerLabel(order) + "  ·  ") +
        order.price + IceLocalization.T(" 钻石");

    /// <summary>
    /// The daily sales limit takes priority. The stock message appears only when no orders are
    /// available and either issue allowance is used up. Missing or disabled supply gives an empty
    /// string.
    /// </summary>
    string SupplyNotice()
    {
        var supply = state == null ? null : state.systemSupply;
        if (supply == null || !supply.enabled) return "";
        if (supply.dailySalesBlocked || supply.remainingSoldGold <= 0)
            return IceLocalization.Get("ui", "MarketSystemDailyLimit",
                "System supply has reached its daily limit. Resets at 00:00 UTC.");
        if (supply.availableOrders == 0 && (supply.remainingIssueOrders == 0 ||
            supply.remainingIssueGold == 0))
            return IceLocalization.Get("ui", "MarketSystemIssueLimit",
                "System stock is exhausted. Its supply allowance resets at 00:00 UTC.");
        return "";
    }

    /// <summary>
    /// Refuses while a foreground request is pending. action is the commit callback, and
    /// StartRequest removes this overlay when the request begins.
    /// </summary>
    void Confirm(string title, string summary, Action action)
    {
        if (pendingPayload != null && !backgroundRead) return;
        confirm = Box("ConfirmTradeBackdrop", root.transform, 0, 0, 1600, 1000, "di2");
        confirm.GetComponent<Image>().color = new Color(.02f, .04f, .08f, .88f);
        var panel = Box("ConfirmTrade", confirm.transform, 405, 275, 790, 375);
        Text(panel.transform, title, 30, 24, 725, 42, 29, new Color(1, .86f, .46f));
        Text(panel.transform, summary, 30, 89, 725, 177, 24);
        Button(panel.transform, "CancelTrade", IceLocalization.T("取消"), 32, 295, 330, 52, () => { Destroy(confirm); confirm = null; });
        Button(panel.transform, "CommitTrade", IceLocalization.T("确认"), 426, 295, 330, 52, action);
    }
    /// <summary>
    /// A user action replaces a background poll by dropping its task, so that reply is never read.
    /// Otherwise a second request is ignored silently. Each new request gets a fresh key, which its
    /// retries reuse.
    /// </summary>
    void Send(Request request, bool background = false)
    {
        if (!background && backgroundRead)
        {
            task = null; pendingPayload = null; pendingKey = null; backgroundRead = false;
        }
        if (task != null || pendingPayload != null) return;
        backgroundRead = background;
        pendingPayload = JsonUtility.ToJson(request); pendingKey = Guid.NewGuid().ToString("N");
        StartRequest();
    }
    /// <summary>
    /// Background polls start quietly. Foreground requests remove the confirmation and show a
    /// waiting notice.
    /// </summary>
    void StartRequest()
    {
        task = Task.Run(IcePcAccountStore.FreezeMarketRequest(pendingPayload, pendingKey));
        if (backgroundRead) return;
        if (confirm != null) { Destroy(confirm); confirm = null; }
        notice = IceLocalization.T("正在确认…"); Draw();
    }
    /// <summary>
    /// Builds the comparison string for background repaints. serverTime is zeroed while
    /// serializing, so a ticking clock alone is not a change, and then restored. Each friend's
    /// ability to receive 1 gold is appended because that does depend on serverTime.
    /// </summary>
    static string StateSignature(State s)
    {
        if (s == null) return "";
        double at = s.serverTime; s.serverTime = 0;
        string json = JsonUtility.ToJson(s); s.serverTime = at;
        return json + string.Join(",", (s.friends ?? new Friend[0])
            .Select(f => CanGift(s, f, 1).ToString()).ToArray());
    }
    public static bool IndependentGiftVisible => instance != null && instance.open &&
        instance.independentGift != null;
    /// <summary>
    /// Shows the manual gift view on the friends page using the supplied market state. It refuses
    /// over a foreground request, drops a background one and pushes the next poll 10 seconds out.
    /// </summary>
    public static void PresentIndependentGift(IceManualGiftState gift, string encodedMarket)
    {
        if (instance == null || IcePcGame.Mode != IcePcGame.PcMode.Lobby) return;
        if ((instance.task != null || instance.pendingPayload != null) && !instance.backgroundRead) return;
        instance.task = null; instance.pendingPayload = null; instance.pendingKey = null;
        instance.backgroundRead = false; instance.nextPoll = Time.unscaledTime + 10f;
        // If parsing fails the method returns with the pending request already cleared and the
        // panel unchanged.
        try { instance.state = JsonUtility.FromJson<State>(encodedMarket); }
        catch { return; }
        instance.independentGift = gift; instance.open = true; instance.page = 2;
        instance.notice = IceManualGiftText.Reason(gift);
        IcePcGame.SetOriginalUiInput(false); instance.Draw();
    }
    /// <summary>
    /// Close may keep the panel open while a foreground request is still running, but the gift view
    /// is removed either way.
    /// </summary>
    public static void EndIndependentGift()
    {
        if (instance == null) return;
        instance.independentGift = null;
        instance.Close();
    }
    public static bool IsOpen => instance != null && instance.open;
    public void OpenFriends()
    {
        Open();
        if (!open) return;
        page = 2;
        Draw();
    }
    /// <summary>
    /// Opening is refused while already open, outside the lobby, during an extraction block or
    /// while the support panel is open. The first state read is a foreground request.
    /// </summary>
    public void Open()
    {
        if (open || IcePcGame.Mode != IcePcGame.PcMode.Lobby || IceExtractionGame.Blocking || IceSupportPanel.IsOpen) return;
        open = true; page = 0; IcePcGame.SetOriginalUiInput(false); Draw(); Send(new Request { action = "state" }, false);
    }
    /// <summary>
    /// A background poll is abandoned. A foreground request keeps the panel open with a notice
    /// until its reply arrives.
    /// </summary>
    void Close()
    {
        if (backgroundRead)
        {
            task = null; pendingPayload = null; pendingKey = null; backgroundRead = false;
        }
        if (task != null) { notice = IceLocalization.T("正在确认操作，请稍候。"); Draw(); return; }
        ResetIdentityUi();
        open = false;
        if (root != null) Destroy(root); root = null;
        // Restores the original UI input unless automation is running.
        IcePcGame.SetOriginalUiInput(!IcePcGame.Automation);
    }
    /// <summary>
    /// The last instance to wake becomes the shared instance.
    /// </summary>
    void Awake()
    {
        instance = this;
        font = IceLocalization.UiFont;
    }
    /// <summary>
    /// Sprites made with Sprite.Create are not cleaned up automatically, so the cached ones are
    /// destroyed here.
    /// </summary>
    void OnDestroy()
    {
        if (instance == this) instance = null;
        foreach (var sprite in sprites.Values) if (sprite != null) Destroy(sprite);
    }
    /// <summary>
    /// Clones the lobby friend button into a trade button. The clone is found by name on later
    /// calls, so repeated binding reuses it, and assigning onClick replaces any earlier handler.
    /// </summary>
    public static void BindLobby(Transform hall)
    {
        Transform panel = hall.Find("Anchor_left/left_panel"), source = hall.Find("Anchor_left/left_panel/friend_btn");
        if (panel == null || source == null) return;
        var existing = panel.Find("pc_trade_btn"); var go = existing != null ? existing.gameObject : Instantiate(source.gameObject, panel, false);
        go.name = "pc_trade_btn"; IceLobbyTradeIcon.Apply(hall, go.transform, source); go.SetActive(true); UIEventListener.Get(go).onClick = _ => { if (instance != null) instance.Open(); };
    }
    /// <summary>
    /// The gift button stays enabled when the gate or the recipient blocks gifting, so a click
    /// explains why. Otherwise it is enabled only when a 1-gold gift would pass CanGift.
    /// </summary>
    bool GiftButtonAvailable(Friend recipient) =>
        state != null && state.rules != null && state.rules.giftingEnabled && recipient != null &&
        (NeedsIdentityGate("gift") || recipient.level < RequiredLevel(state, "gift") ||
            !recipient.tradeEligible ||
            CanGift(state, recipient, 1));
}
