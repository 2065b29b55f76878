/*
 * Builds and drives the end-of-raid settlement screens by cloning panels out of the battle UI and
 * filling them with data from a single shared receipt. Begin resets state and opens a receipt for
 * a raid. Accept feeds it server state, and Waiting, Failed and Show redraw the pending or the
 * confirmed view. Only one cloned panel exists at a time, because every screen builds through
 * Clone, which calls Hide first. The buttons dictionary maps logical names to live button objects
 * so that Click can fire them by name. Detail, cup, rankings and materials views are reachable
 * only once the receipt counts as confirmed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

public static class IceSettlementPresentation
{
    static GameObject panel;
    /// <summary>
    /// Maps logical button names to the objects bound on the current panel. Hide clears it, and
    /// Bind overwrites an entry when the same name is bound again.
    /// </summary>
    static readonly Dictionary<string, GameObject> buttons = new Dictionary<string, GameObject>();
    /// <summary>
    /// Callback used by Retry to request the settlement again. When it is null, Retry falls back to
    /// asking the extraction game for a party settlement refresh.
    /// </summary>
    static Action retry;
    static readonly IceSettlementReceipt receipt = new IceSettlementReceipt();
    static string outcome = "completed";
    static string error = "";
    /// <summary>
    /// Zero-based page index of the materials list. Begin resets it, and ShowMaterials clamps it
    /// into range each time it draws.
    /// </summary>
    static int materialsPage;
    public static bool Visible { get { return panel != null && panel.activeInHierarchy; } }
    /// <summary>
    /// A confirmation counts only while the receipt's username and session generation still match
    /// the current account session, so switching accounts or sessions turns a confirmed receipt
    /// back into pending.
    /// </summary>
    public static bool Confirmed { get { return receipt.Confirmed && receipt.Username == IcePcAccountStore.CurrentUsername && receipt.Generation == IcePcAccountStore.SessionGeneration; } }
    public static string RaidId { get { return receipt.RaidId; } }
    /// <summary>
    /// Clears any open panel, error, retry callback and page, then opens the receipt. A null raid
    /// gives an empty id and mode. A raid with an empty modeId is treated as "extraction".
    /// </summary>
    public static void Begin(IceExtractionGame.Raid raid)
    {
        Hide(); error = ""; retry = null; materialsPage = 0;
        receipt.Begin(raid == null ? "" : raid.id, raid == null ? "" : string.IsNullOrEmpty(raid.modeId) ? "extraction" : raid.modeId, IcePcAccountStore.CurrentUsername, IcePcAccountStore.SessionGeneration);
    }
    public static void Accept(IceExtractionGame.State state)
    {
        // The state before Accept is captured so the detail view is drawn only on the transition
        // from unconfirmed to confirmed, and only if a panel is already showing.
        var wasConfirmed = Confirmed;
        if (receipt.Accept(state, IcePcAccountStore.CurrentUsername, IcePcAccountStore.SessionGeneration) && !wasConfirmed && Visible) ShowDetail();
    }
    /// <summary>
    /// A null callback keeps the previously stored retry action rather than clearing it.
    /// </summary>
    public static void Waiting(string requestedOutcome, Action again = null) { outcome = requestedOutcome; if (again != null) retry = again; if (Confirmed) ShowDetail(); else ShowPending(); }
    /// <summary>
    /// Errors are ignored once confirmed. An empty message uses a default reconnecting text, and
    /// the pending view is redrawn only when a panel is visible.
    /// </summary>
    public static void Failed(string message) { if (Confirmed) return; error = string.IsNullOrEmpty(message) ? IceLocalization.T("连接暂时中断，正在重试同一笔结算。") : IceLocalization.T(message); if (Visible) ShowPending(); }
    public static void Show(bool refresh = false)
    {
        // Without refresh, an already visible confirmed panel is left alone so the user's current
        // sub-view is not replaced.
        if (!refresh && Confirmed && Visible) return;
        if (Confirmed) ShowDetail(); else ShowPending();
    }
    /// <summary>
    /// Fires a bound button by its logical name and returns false when the panel is hidden, the
    /// name is unbound, the object is destroyed or inactive, or it has no click handler.
    /// </summary>
    public static bool Click(string name)
    {
        GameObject target;
        if (!Visible || !buttons.TryGetValue(name, out target) || target == null || !target.activeInHierarchy) return false;
        var listener = target.GetComponent<UIEventListener>();
        if (listener == null || listener.onClick == null) return false;
        listener.onClick(target);
        return true;
    }
    public static void Hide()
    {
        // SetActive(false) hides the panel immediately, since Destroy only takes effect later in
        // the frame.
        if (panel != null) { panel.SetActive(false); UnityEngine.Object.Destroy(panel); }
        panel = null; buttons.Clear();
        IcePcGame.SetSettlementVisible(false);
    }
    /// <summary>
    /// Returns null when there is no battle panel, and every template lookup depends on it.
    /// </summary>
    static Transform Source(string name) { return Battle.battle_panel == null ? null : Battle.battle_panel.transform.Find(name); }
    static GameObject Clone(string name)
    {
        // Hide runs first so that at most one settlement panel exists and stale buttons are
        // dropped.
        Hide();
        var src = Source(name);
        if (src == null) { Debug.LogError("ICE_SETTLEMENT_SOURCE_MISSING " + name); return null; }
        panel = UnityEngine.Object.Instantiate(src.gameObject, src.parent, false);
        panel.name = "IceSettlement_" + name;
        // Handlers copied from the original battle panel are stripped so its original game logic
        // cannot run. Only handlers added later by Bind or by direct assignment respond.
        foreach (var listener in panel.GetComponentsInChildren<UIEventListener>(true)) { listener.onClick = null; listener.onSubmit = null; listener.onDoubleClick = null; }
        foreach (var button in panel.GetComponentsInChildren<UIButton>(true)) button.onClick.Clear();
        foreach (var message in panel.GetComponentsInChildren<UIButtonMessage>(true)) message.enabled = false;
        foreach (var collider in panel.GetComponentsInChildren<Collider>(true)) collider.enabled = true;
        // Depth is raised by 200 on every nested UIPanel so the clone draws above the source UI.
        foreach (var panelScript in panel.GetComponentsInChildren<UIPanel>(true)) panelScript.depth += 200;
        foreach (var label in panel.GetComponentsInChildren<UILabel>(true)) {
            label.trueTypeFont = IceLocalization.UiFont;
            // Labels still holding a raw key are replaced with localized text through
            // OriginalLabel.
            if (label.text.StartsWith("BattlePanel_", StringComparison.Ordinal)) label.text = OriginalLabel(label.text);
        }
        panel.SetActive(true);
        IcePcGame.SetSettlementVisible(true);
        IcePcGame.SetOriginalUiInput(true);
        return panel;
    }
    /// <summary>
    /// A missing node or a node without a UILabel is skipped silently. Set text shrinks to fit its
    /// box instead of overflowing.
    /// </summary>
    static void Text(Transform root, string path, string value)
    {
        var node = root.Find(path); if (node == null) return; var label = node.GetComponent<UILabel>(); if (label != null) { label.text = value; label.overflowMethod = UILabel.Overflow.ShrinkContent; }
    }
    /// <summary>
    /// Known keys map to localized literals, BattlePanel_087 is blanked, and any other key is
    /// looked up in the UI string table.
    /// </summary>
    static string OriginalLabel(string key)
    {
        switch (key) {
        case "BattlePanel_081": return IceLocalization.T("排名");
        case "BattlePanel_082": return IceLocalization.T("玩家");
        case "BattlePanel_083": return IceLocalization.T("得分");
        case "BattlePanel_084": return IceLocalization.T("击杀/死亡");
        case "BattlePanel_085": return IceLocalization.T("奖杯");
        case "BattlePanel_086": return IceLocalization.T("金币");
        case "BattlePanel_087": return "";
        case "BattlePanel_122": return IceLocalization.T("角色");
        case "BattlePanel_124": return IceLocalization.T("排名");
        case "BattlePanel_126": return IceLocalization.T("得分");
        case "BattlePanel_128": return IceLocalization.T("经验");
        case "BattlePanel_130": return IceLocalization.T("击杀");
        case "BattlePanel_132": return IceLocalization.T("死亡");
        case "BattlePanel_134": return IceLocalization.T("金币");
        default: return Config.get_t_ui_string(key);
        }
    }
    static void Active(Transform root, string path, bool value) { var n = root.Find(path); if (n != null) n.gameObject.SetActive(value); }
    /// <summary>
    /// Activates the node, registers it under name, sets its caption and wires its click to action.
    /// A missing path leaves no entry and no handler.
    /// </summary>
    static void Bind(Transform root, string path, string name, string title, Action action)
    {
        var node = root.Find(path); if (node == null) return; node.gameObject.SetActive(true); buttons[name] = node.gameObject;
        var label = node.GetComponentInChildren<UILabel>(true);
        if (label != null) {
            label.text = title;
            // When the button has a sprite, the label is detached from anchors and centred, then
            // fitted inside the sprite less padding. For example, a 200×60 sprite gives a 178×46
            // label area.
            var sprite = node.GetComponent<UISprite>();
            if (sprite != null) {
                label.SetAnchor((Transform)null);
                label.rawPivot = UIWidget.Pivot.Center;
                label.transform.localPosition = Vector3.zero;
                label.alignment = NGUIText.Alignment.Center;
                Fit(label, sprite.width - 22, sprite.height - 14, 20, 2);
            }
        }
        UIEventListener.Get(node.gameObject).onClick = delegate { action(); };
    }
    /// <summary>
    /// Settings are applied before ProcessText so the label reflows with the new size, line limit
    /// and overflow mode.
    /// </summary>
    static void Fit(UILabel label, int width, int height, int fontSize, int lines)
    { if (label == null) return; label.maxLineCount = lines; label.fontSize = fontSize; label.overflowMethod = UILabel.Overflow.ShrinkContent; label.width = width; label.height = height; label.ProcessText(); }
    /// <summary>
    /// Creates a free-standing label by cloning the detail panel's tip label. Anchors are disabled
    /// so that the given local position sticks.
    /// </summary>
    static UILabel AddLabel(Transform parent, string name, string text, Vector3 position, int width, int height, int fontSize)
    {
        var source = Source("detail_panel/main_panel/tip").gameObject;
        var clone = UnityEngine.Object.Instantiate(source, parent, false);
        clone.name = name;
        var label = clone.GetComponent<UILabel>();
        label.SetAnchor((Transform)null);
        foreach (var anchor in clone.GetComponents<UIAnchor>()) anchor.enabled = false;
        label.trueTypeFont = IceLocalization.UiFont;
        label.overflowMethod = UILabel.Overflow.ClampContent;
        // A maxLineCount of 0 lets the text use as many lines as the clamped box allows.
        label.maxLineCount = 0;
        label.spacingX = 0; label.spacingY = 0;
        label.SetDefaultLanguage(false);
        label.rawPivot = UIWidget.Pivot.Center;
        label.width = width; label.height = height; label.fontSize = fontSize;
        label.alignment = NGUIText.Alignment.Center;
        label.depth = 15; label.text = text;
        clone.transform.localScale = Vector3.one;
        clone.transform.localPosition = position;
        clone.SetActive(true);
        label.ProcessText();
        return label;
    }
    static void ShowPending()
    {
        var result = Clone("end_panel"); if (result == null) return;
        // Every inherited label is blanked first so no leftover end-panel text shows under the
        // status message.
        foreach (var label in result.GetComponentsInChildren<UILabel>(true)) label.text = "";
        Text(result.transform, "top/mid/text", IceLocalization.T("结算中"));
        // Shows the waiting message, or a "not confirmed" heading followed by the stored error
        // when one exists.
        AddLabel(result.transform, "SettlementStatus", string.IsNullOrEmpty(error) ? IceLocalization.T("正在确认本局奖励与物资，请稍候…") : IceLocalization.T("结算尚未确认\n") + error, new Vector3(0, -85, 0), 640, 90, 22);
        // The retry button is cloned from the detail panel's ok button, because the end panel is
        // used as the base and Bind needs a node at the "retry" path.
        var retryButton = UnityEngine.Object.Instantiate(Source("detail_panel/main_panel/ok_btn").gameObject, result.transform, false);
        retryButton.name = "retry"; retryButton.transform.localPosition = new Vector3(0, -190, 0);
        Bind(result.transform, "retry", "SettlementRetry", IceLocalization.T("重新确认"), Retry);
    }
    static void Retry()
    { if (Confirmed) { ShowDetail(); return; } error = ""; ShowPending(); if (retry != null) retry(); else if (IceExtractionGame.Instance != null) IceExtractionGame.Instance.RefreshPartySettlement(); }
    static string Outcome(string value)
    { switch (value) { case "success": return IceLocalization.T("撤离成功"); case "completed": return IceLocalization.T("战斗结算"); case "death": return IceLocalization.T("行动结束"); case "timeout": return IceLocalization.T("撤离超时"); case "abandon": return IceLocalization.T("已离开战场"); case "load_failure": return IceLocalization.T("加载已取消"); default: return IceLocalization.T("对局已结束"); } }
    static void ShowDetail()
    {
        // Falls back to the pending view when the receipt is not confirmed, so callers can invoke
        // this at any time.
        if (!Confirmed) { ShowPending(); return; }
        var result = Clone("detail_panel"); if (result == null) return;
        var root = result.transform; var history = receipt.History; var reward = history.reward; var stats = history.stats;
        Text(root, "main_panel/title", Outcome(history.outcome));
        Text(root, "main_panel/name", self.player.name);
        var role = Config.get_t_role(IcePcGame.SelectedRole); Text(root, "main_panel/role_name", role == null ? "" : role.name);
        AvaIconPanel.ModifyAvatar(root.Find("main_panel/avatar_inf"), self.player.avatar_on, "", self.player.toukuang_on, self.player.sex);
        // Extraction mode shows a success or ended word in the rank slot. Other modes show the
        // numeric rank from the receipt stats.
        Text(root, "main_panel/rank", receipt.ModeId == "extraction" ? (history.outcome == "success" ? IceLocalization.T("成功") : IceLocalization.T("结束")) : stats.rank.ToString());
        Text(root, "main_panel/rank/title", receipt.ModeId == "extraction" ? IceLocalization.T("行动") : IceLocalization.T("排名"));
        foreach (var item in new[] { new[] { "role_name", IceLocalization.T("角色") }, new[] { "score", IceLocalization.T("得分") }, new[] { "kill", IceLocalization.T("击杀") }, new[] { "death", IceLocalization.T("死亡") }, new[] { "exp", IceLocalization.T("经验") }, new[] { "battle_gold", IceLocalization.T("金币") } }) Text(root, "main_panel/" + item[0] + "/title", item[1]);
        // Displayed gold is reward gold plus cash. For example, 120 gold and 30 cash display as
        // "+150".
        Text(root, "main_panel/score", stats.score.ToString()); Text(root, "main_panel/kill", stats.kills.ToString()); Text(root, "main_panel/death", stats.deaths.ToString()); Text(root, "main_panel/exp", "+" + reward.experience); Text(root, "main_panel/battle_gold", "+" + (reward.gold + history.cash));
        // The tip reads "credited" when any gold, cash or experience was earned. Negative cup
        // deltas already carry their sign, so a delta of -3 prints "-3" and 0 prints "+0".
        Text(root, "main_panel/tip", ((reward.gold + history.cash) > 0 || reward.experience > 0 ? IceLocalization.T("已到账") : IceLocalization.T("结算已确认")) + IceLocalization.T(" · 奖杯 ") + (reward.cupDelta >= 0 ? "+" : "") + reward.cupDelta);
        Fit(root.Find("main_panel/tip").GetComponent<UILabel>(), 430, 24, 16, 1);
        Fit(root.Find("main_panel/title").GetComponent<UILabel>(), 520, 48, 28, 1); Fit(root.Find("main_panel/name").GetComponent<UILabel>(), 230, 30, 18, 1); Fit(root.Find("main_panel/role_name").GetComponent<UILabel>(), 140, 36, 18, 2);
        foreach (var key in new[] { "rank", "score", "kill", "death", "exp", "battle_gold", "role_name" }) Fit(root.Find("main_panel/" + key + "/title").GetComponent<UILabel>(), 76, 36, 16, 2);
        Active(root, "main_panel/z_code", false);
        Bind(root, "main_panel/share_btn", "SettlementMaterials", IceLocalization.T("物资明细"), ShowMaterials);
        Bind(root, "main_panel/ok_btn", "SettlementRankings", IceLocalization.T("战绩"), ShowRankings);
        // A third button is cloned from ok_btn and placed at its own position. It must exist
        // before the Bind call that follows, which looks it up by path.
        var repeat = UnityEngine.Object.Instantiate(root.Find("main_panel/ok_btn").gameObject, root.Find("main_panel"), false); repeat.name = "return_btn"; repeat.transform.localPosition = new Vector3(170, -175, 0);
        Bind(root, "main_panel/return_btn", "ReturnLobby", Spectating() ? IceLocalization.T("继续观战") : IceLocalization.T("返回大厅"), Return);
        // The same return button is also registered as "ExtractionReturn", so both names click the
        // same object.
        buttons["ExtractionReturn"] = repeat;
        var scoreCup = IconPanel.GetCup(reward.cup, false, true);
        scoreCup.name = "ConfirmedCup";
        scoreCup.transform.SetParent(root.Find("main_panel"), false);
        scoreCup.transform.localPosition = new Vector3(174, 108, 0);
        scoreCup.transform.localScale = Vector3.one * 0.38f;
        scoreCup.SetActive(true);
        // The cup's own colliders are disabled and one large box collider is added, so the whole
        // icon acts as a single click target opening the cup view.
        foreach (var collider in scoreCup.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
        scoreCup.AddComponent<BoxCollider>().size = new Vector3(300, 240, 1);
        UIEventListener.Get(scoreCup).onClick = delegate { ShowCup(); };
        buttons["SettlementCup"] = scoreCup;
        Debug.Log("ICE_SETTLEMENT_CONFIRMED raid=" + receipt.RaidId + " gold=" + (reward.gold + history.cash) + " xp=" + reward.experience + " cup=" + reward.cupDelta);
    }
    static bool Spectating() { return IcePartyGame.IsSpectatingHost && IcePartyClient.InRoom; }
    /// <summary>
    /// Before confirmation this acts as Retry. Spectating is read before Hide, and only
    /// non-spectators are sent back through the extraction game. Spectators just close the panel.
    /// </summary>
    static void Return() { if (!Confirmed) { Retry(); return; } var wasSpectating = Spectating(); Hide(); if (!wasSpectating) IceExtractionGame.Instance.Return(); }
    static void ShowCup()
    {
        if (!Confirmed) return;
        var result = Clone("cup_panel"); if (result == null) return;
        var history = receipt.History;
        var root = result.transform.Find("main_panel/cup_view");
        // Existing children of the cup view are destroyed so only the freshly created cup model
        // remains.
        foreach (Transform child in root) UnityEngine.Object.Destroy(child.gameObject);
        var cup = IconPanel.GetCup(history.reward.cup, false, true); cup.transform.SetParent(root, false); cup.transform.localPosition = new Vector3(0, -100, 0); cup.transform.localScale = Vector3.one; cup.SetActive(true);
        Active(result.transform, "main_panel/effect", false);
        Text(result.transform, "main_panel/Anchor/Label", IceLocalization.T("奖杯 ") + (history.reward.cupDelta >= 0 ? "+" : "") + history.reward.cupDelta + IceLocalization.T(" · 已确认"));
        Fit(result.transform.Find("main_panel/Anchor/Label").GetComponent<UILabel>(), 440, 42, 26, 1);
        // Both the background and the button lead back to the detail view. The background is bound
        // with an empty caption.
        Bind(result.transform, "bg", "SettlementDetail", "", ShowDetail);
        Bind(result.transform, "main_panel/Anchor_b/share_btn", "SettlementDetailButton", IceLocalization.T("返回战果"), ShowDetail);
    }
    static void ShowRankings()
    {
        if (!Confirmed) return;
        var result = Clone("result_panel"); if (result == null) return;
        var root = result.transform;
        Text(root, "title/Label", IceLocalization.T("战绩"));
        var view = root.Find("baseboard/Panel/view");
        var headerTexts = new[] { IceLocalization.T("排名"), IceLocalization.T("玩家"), IceLocalization.T("得分"), IceLocalization.T("击杀/死亡"), IceLocalization.T("奖杯"), IceLocalization.T("金币"), "" };
        // Header labels are direct baseboard children named "Label", ordered left to right by x,
        // and they receive texts, positions and widths by that order. The loop stops at whichever
        // list is shorter.
        var headerLabels = root.Find("baseboard").Cast<Transform>().Where(v => v.name == "Label" && v.GetComponent<UILabel>() != null).OrderBy(v => v.localPosition.x).ToArray();
        var headerWidths = new[] { 64, 320, 70, 94, 96, 96, 30 };
        var headerX = new[] { -366f, -165f, 44f, 140f, 250f, 345f, 0f };
        for (var i = 0; i < headerLabels.Length && i < headerTexts.Length; ++i) { var label = headerLabels[i].GetComponent<UILabel>(); label.text = headerTexts[i]; headerLabels[i].localPosition = new Vector3(headerX[i], 240, 0); Fit(label, headerWidths[i], 40, 18, 1); }
        // Separator lines are found by sprite name and sorted by x, then repositioned by index.
        // Extra separators beyond the six positions stay where they are.
        var separators = root.Find("baseboard").Cast<Transform>().Where(v => v.GetComponent<UISprite>() != null && v.GetComponent<UISprite>().spriteName == "grkj_line").OrderBy(v => v.localPosition.x).ToArray();
        var separatorX = new[] { -334f, 0f, 89f, 198f, 298f, 400f };
        for (var i = 0; i < separators.Length && i < separatorX.Length; ++i) separators[i].localPosition = new Vector3(separatorX[i], 240, 0);
        // Old rows are deactivated before Destroy so they vanish immediately, not at the end of
        // the frame.
        foreach (Transform child in view) { child.gameObject.SetActive(false); UnityEngine.Object.Destroy(child.gameObject); }
        var meTemplate = root.Find("baseboard/me");
        var actors = IceLocalModes.GetRankedPlayers();
        for (var i = 0; i < actors.Length; ++i)
        {
            var row = UnityEngine.Object.Instantiate(meTemplate.gameObject, view, false);
            // Rows are stacked 105 units apart starting at y = 90, so the first three rows sit at
            // 90, -15 and -120.
            row.transform.localPosition = new Vector3(0, 90 - 105 * i, 0);
            // Team modes use the rank of the player's camp. Other modes use list order, so the
            // first entry is rank 1.
            FillRank(row.transform, actors[i], IceLocalModes.IsTeam ? IceLocalModes.GetTeamRank(actors[i].player.camp) : i + 1);
            row.SetActive(true);
        }
        // The template row is reused as the fixed "my result" row, with the rank taken from the
        // receipt.
        FillRank(meTemplate, BattlePlayers.me, receipt.History.stats.rank);
        Bind(root, "baseboard/return", "ReturnLobby", Spectating() ? IceLocalization.T("继续观战") : IceLocalization.T("返回大厅"), Return);
        var extraButton = UnityEngine.Object.Instantiate(root.Find("baseboard/return").gameObject, root.Find("baseboard"), false); extraButton.name = "detail"; extraButton.transform.localPosition = new Vector3(-215, -234, 0);
        Bind(root, "baseboard/detail", "SettlementDetail", IceLocalization.T("个人战果"), ShowDetail);
        var scroll = root.Find("baseboard/Panel").GetComponent<UIScrollView>(); if (scroll != null) { scroll.movement = UIScrollView.Movement.Vertical; scroll.ResetPosition(); }
    }
    static void FillRank(Transform row, BattleAnimalPlayer actor, int rank)
    {
        if (actor == null) return;
        // For the local player, the receipt stats replace both the passed rank and the live score,
        // kill and death values.
        var mine = actor == BattlePlayers.me; var stats = mine ? receipt.History.stats : null; if (mine) rank = stats.rank;
        Text(row, "rank", rank.ToString()); Active(row, "rank", rank > 3); Active(row, "rankp", rank <= 3);
        // Ranks 1 to 3 show a medal sprite instead of a number. Math.Max keeps a rank of 0 or
        // below on the first medal rather than indexing out of range.
        if (rank <= 3) row.Find("rankp").GetComponent<UISprite>().spriteName = new[] { "mc_one", "mc_two", "mc_three" }[Math.Max(0, rank - 1)];
        row.GetComponent<UISprite>().spriteName = mine ? "nxxt_002" : rank == 1 ? "nxxt_003" : "nxxt_001";
        Text(row, "name", actor.player.name); Active(row, "name/team_name", false);
        var nameLabel = row.Find("name").GetComponent<UILabel>();
        // The name is wrapped manually before clamping with an ellipsis, so long names break
        // across the two allowed lines.
        nameLabel.text = WrapName(actor.player.name, IceLocalization.FontFor(actor.player.name), 150, 16);
        Fit(nameLabel, 150, 38, 16, 2);
        nameLabel.overflowMethod = UILabel.Overflow.ClampContent;
        nameLabel.overflowEllipsis = true;
        nameLabel.ProcessText();
        nameLabel.transform.localPosition = new Vector3(-155, 0, 0);
        Text(row, "exp", (mine ? stats.score : actor.player.score).ToString()); Text(row, "killDealth", (mine ? stats.kills : actor.player.sha) + " / " + (mine ? stats.deaths : actor.player.die));
        row.Find("exp").localPosition = new Vector3(44, 0, 0); row.Find("killDealth").localPosition = new Vector3(140, 0, 0);
        Fit(row.Find("exp").GetComponent<UILabel>(), 70, 30, 16, 1);
        Fit(row.Find("killDealth").GetComponent<UILabel>(), 86, 30, 16, 1);
        // Gold and cup change are known only for the local player. Other rows show a dash.
        Text(row, "gold", mine ? (receipt.History.reward.gold + receipt.History.cash).ToString() : "—"); Text(row, "cup_add", mine ? (receipt.History.reward.cupDelta >= 0 ? "+" : "") + receipt.History.reward.cupDelta : "—");
        row.Find("cup").localPosition = new Vector3(220, 0, 0); row.Find("cup_add").localPosition = new Vector3(242, 0, 0);
        Fit(row.Find("cup_add").GetComponent<UILabel>(), 50, 30, 16, 1);
        var gold = row.Find("gold").GetComponent<UILabel>(); gold.rawPivot = UIWidget.Pivot.Left; gold.transform.localPosition = new Vector3(334, 0, 0); Fit(gold, 58, 30, 16, 1);
        var goldIcon = row.Find("gold/Sprite").GetComponent<UISprite>(); goldIcon.SetAnchor((Transform)null); goldIcon.transform.localPosition = new Vector3(-24, 0, 0);
        foreach (var key in new[] { "friend", "black_list", "double_label", "hor_item", "hornor_icons" }) Active(row, key, false);
        // The region icon changes only when the region id is found in the config table. Otherwise
        // the template sprite stays.
        var region = Config.get_t_foregion(actor.player.region_id); if (region != null) row.Find("region").GetComponent<UISprite>().spriteName = region.icon;
        // Any previous avatar under the holder is destroyed before a new one is created for this
        // actor.
        var holder = row.Find("tx"); foreach (Transform child in holder) UnityEngine.Object.Destroy(child.gameObject);
        var avatar = AvaIconPanel.GetAvatar<BattlePanel>("avatar_res", actor.player.avatar, "", actor.player.toukuang); avatar.transform.SetParent(holder, false); avatar.transform.localPosition = Vector3.zero; avatar.transform.localScale = Vector3.one;
        var frame = avatar.transform.Find("frame").GetComponent<UISprite>(); frame.width = frame.height = 100;
        var image = avatar.transform.Find("avatar").GetComponent<UISprite>(); image.width = image.height = 64;
        avatar.SetActive(true);
    }
    /// <summary>
    /// Splits the string into lines by text elements, so surrogate pairs and combining marks stay
    /// intact. Null becomes an empty string.
    /// </summary>
    static string WrapName(string value, Font font, int width, int size)
    {
        var result = new StringBuilder();
        var line = "";
        var elements = StringInfo.GetTextElementEnumerator(value ?? "");
        while (elements.MoveNext())
        {
            var text = (string)elements.Current;
            // A line breaks when adding the next element would exceed width minus 2, so with width
            // 150 the limit is 148. The first element of a line is always kept, even when it is
            // wider than the limit alone.
            if (line.Length > 0 && NGUIText.CalculatePrintedWidth(font, size, line + text) > width - 2)
            {
                result.Append(line).Append('\n');
                line = "";
            }
            line += text;
        }
        return result.Append(line).ToString();
    }
    static void ShowMaterials()
    {
        if (!Confirmed) return;
        var result = Clone("detail_panel"); if (result == null) return;
        var root = result.transform; var history = receipt.History;
        // The detail panel is reused with all stat widgets hidden, leaving only the title and the
        // two buttons for the materials view.
        foreach (var key in new[] { "avatar_inf", "name", "role_name", "rank", "score", "kill", "death", "exp", "battle_gold", "z_code", "tip" }) Active(root, "main_panel/" + key, false);
        Text(root, "main_panel/title", IceLocalization.T("物资结算"));
        // These outcomes list the items returned to storage. Any other outcome, such as death or
        // timeout, lists lost items instead.
        var returned = history.outcome == "success" || history.outcome == "completed" || history.outcome == "load_failure" || history.outcome == "server_error";
        var allItems = returned ? history.returned : history.lost; if (allItems == null) allItems = new IceExtractionGame.Item[0];
        const int rows = 5;
        // Five items per page, rounded up with a minimum of one. Zero items give 1 page and 12
        // items give (12 + 4) / 5 = 3 pages.
        var pages = Math.Max(1, (allItems.Length + rows - 1) / rows);
        materialsPage = Mathf.Clamp(materialsPage, 0, pages - 1);
        var definitions = IceExtractionGame.Instance.data != null ? IceExtractionGame.Instance.data.catalog ?? new IceExtractionGame.Definition[0] : new IceExtractionGame.Definition[0];
        // Each entry uses the catalog name, or the raw id when no definition matches. Durability
        // is shown only when the definition has durability, with the item's own maximum preferred
        // when it is positive.
        var lines = allItems.Skip(materialsPage * rows).Take(rows).Select(v => { var definition = definitions.FirstOrDefault(d => d.id == v.id); return (definition == null ? v.id : IceLocalization.T(definition.name)) + " ×" + v.qty + (definition != null && definition.durability > 0 ? IceLocalization.T("  耐久 ") + v.durability + "/" + (v.maxDurability > 0 ? v.maxDurability : definition.durability) : ""); }).ToArray();
        AddLabel(root.Find("main_panel"), "MaterialTitle", returned ? IceLocalization.T("已返还仓库 / 暂存区") : IceLocalization.T("本局损失"), new Vector3(0, 124, 0), 510, 30, 22);
        AddLabel(root.Find("main_panel"), "MaterialEntries", lines.Length == 0 ? IceLocalization.T("无自有物资") : string.Join("\n", lines), new Vector3(0, 8, 0), 510, 174, 20);
        AddLabel(root.Find("main_panel"), "MaterialStatus", IceLocalization.T("钱袋到账 +") + history.cash + IceLocalization.T("  ·  弹药消耗 ") + history.ammoSpent + IceLocalization.T("  ·  药品 ") + history.medSpent + IceLocalization.T("\n借用物资已回收  ·  ") + (materialsPage + 1) + "/" + pages, new Vector3(0, -112, 0), 520, 42, 16);
        // Next page wraps around with the modulo, so on page 3 of 3 it returns to page 1, then
        // redraws the whole view.
        Bind(root, "main_panel/share_btn", "SettlementMaterialPage", IceLocalization.T("下一页"), delegate { materialsPage = (materialsPage + 1) % pages; ShowMaterials(); });
        Bind(root, "main_panel/ok_btn", "SettlementDetail", IceLocalization.T("返回战果"), ShowDetail);
    }
}
