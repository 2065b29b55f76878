/*
 * Builds and refreshes the raid's loot, bag and supply-shop window, the world-space exit label and
 * the action tooltip, and runs the client side of settlement recovery. DrawLoot fills lootEntries,
 * then either updates the existing rows in place through RefreshLootValues or rebuilds the window,
 * with rows bound to entries by index. PollSettlementRecovery runs one background state read at a
 * time and applies a confirmed result. Several settlement fields are tagged with the raid, user
 * and session generation. A change of account or session therefore discards pending callbacks,
 * stale reads and recorded rejections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public sealed partial class IceExtractionGame : MonoBehaviour
{
    /// <summary>
    /// A null drop yields an empty prompt. The kinds "box" and "ground" get their own prompt, and
    /// any other kind gets the generic loot prompt.
    /// </summary>
    static string LootPrompt(Drop drop)
    {
        return drop == null ? "" : drop.kind == "box" ? IceLocalization.T("F  搜索补给箱") : drop.kind == "ground" ? IceLocalization.T("F  查看地面物资") : IceLocalization.T("F  搜索战利品");
    }

    /// <summary>
    /// Places the exit marker on the HUD canvas, clamped inside margins. When the marker has to be
    /// clamped, its title switches from the exit-point text to the exit-direction text.
    /// </summary>
    void UpdateWorldEvac(float distance, Color accent)
    {
        if (worldEvacLabel == null || Camera.main == null) return;
        bool showWorld = !Blocking && !Battle.isPause;
        worldEvacLabel.SetActive(showWorld);
        if (!showWorld) return;
        Vector3 screen = Camera.main.WorldToScreenPoint(evacPoint + Vector3.up * 1.1f);
        // For a point behind the camera, Unity mirrors the projected position, so both axes are
        // flipped to push the label toward the side where the exit lies.
        if (screen.z < 0f) { screen.x = Screen.width - screen.x; screen.y = Screen.height - screen.y; }
        RectTransform root = hud.GetComponent<RectTransform>();
        Vector2 local;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(root, screen, null, out local);
        // When closer than 3.5 units, the label is shifted 145 right and 10 up from the projected
        // point.
        if (distance < 3.5f) local += new Vector2(145f, 10f);
        Rect bounds = root.rect;
        // Keeps 90 units from each side edge, 245 from the bottom and 225 from the top of the
        // canvas rect.
        Vector2 clamped = new Vector2(Mathf.Clamp(local.x, bounds.xMin + 90f, bounds.xMax - 90f), Mathf.Clamp(local.y, bounds.yMin + 245f, bounds.yMax - 225f));
        // A clamp that moved the label more than 2 units (squared distance above 4) means the exit
        // is off-screen. In that case the title shows a direction instead of the point.
        bool direction = screen.z < 0f || (local - clamped).sqrMagnitude > 4f;
        worldEvacLabel.GetComponent<RectTransform>().anchoredPosition = clamped;
        worldEvacTitle.text = direction ? HudText("ExitDirection") : HudText("ExitPoint");
        worldEvacTitle.color = accent;
        worldEvacDetail.text = string.Format(HudText("ExitDistance"), Mathf.CeilToInt(distance), HudText(ExtractionOpen ? "ExitOpen" : "ExitClosed"));
        worldEvacDetail.color = accent;
    }

    void UpdateTooltip()
    {
        if (actionTooltip == null) return;
        // An empty hoveredAction hides the tooltip. Any action other than the two named below
        // shows the medicine tooltip.
        bool show = hoveredAction != "" && ActiveRaid && !Blocking && !Battle.isPause;
        actionTooltip.SetActive(show);
        if (!show) return;
        if (hoveredAction == "OpenRaidBag") { tooltipTitle.text = IceLocalization.T("随身背包  [ B ]"); tooltipBody.text = IceLocalization.T("装备耐久、弹药和随身物资。\n容量 ") + BagCells() + " / " + data.raid.capacity + IceLocalization.T(" 格\n") + (IsExtractionRaid ? IceLocalization.T("成功撤离后，搜获物才能带出。") : IceLocalization.T("正常完赛返还剩余随身物资。")); }
        else if (hoveredAction == "OpenSupplyShop") { tooltipTitle.text = IceLocalization.T("补给商店  [ P ]"); tooltipBody.text = IceLocalization.T("购买弹药和恢复药剂。\n仅在出生点附近可购买。\n") + (AtSupplyDepot() ? IceLocalization.T("你已在补给站范围内。") : IceLocalization.T("回营距离约 ") + Mathf.CeilToInt(Vector3.Distance(PlayerPoint(), startPoint)) + IceLocalization.T(" 米。")); }
        else { tooltipTitle.text = IceLocalization.T("暖心药剂  [ 1 ]"); tooltipBody.text = IceLocalization.T("站定2秒，恢复25%最大生命。\n移动、攻击或受击会中断。\n剩余 ") + Count(data.raid.bag, "med") + IceLocalization.T(" 瓶 · 使用后冷却15秒。"); }
        // The body grows with its text but stays within 76–220. For example, a preferred height of
        // 100.2 gives ceil 101 + 6 = 107, so the outer box is 107 + 61 = 168.
        float bodyHeight = Mathf.Clamp(Mathf.Ceil(tooltipBody.preferredHeight) + 6f, 76f, 220f);
        tooltipBody.rectTransform.sizeDelta = new Vector2(338f, bodyHeight);
        actionTooltip.GetComponent<RectTransform>().sizeDelta = new Vector2(372f, bodyHeight + 61f);
    }

    /// <summary>
    /// A container lists all of its items. Without one, the list shows equipment first and then bag
    /// stacks with a positive quantity. CanRefreshLoot relies on this order to tell equipped rows
    /// by index.
    /// </summary>
    void FillLootEntries(Container container)
    {
        lootEntries.Clear();
        if (container != null) { foreach (Item it in container.items) lootEntries.Add(it); return; }
        foreach (Item it in data.raid.equipment) lootEntries.Add(it);
        foreach (Item it in data.raid.bag) if (it.qty > 0) lootEntries.Add(it);
    }

    /// <summary>
    /// In-place refresh is allowed only when the window drawn last had the same page and container.
    /// The shop page always qualifies. Loot pages qualify only if every row still matches its entry
    /// by position in uid, id, loan flag, equipped state and pickup mode.
    /// </summary>
    bool CanRefreshLoot(Container container)
    {
        if (lootScreen == null || drawnLootPage != modalPage || drawnLootContainer != selectedContainer) return false;
        if (modalPage == 1) return true;
        if (lootRows.Count != lootEntries.Count) return false;
        for (int i = 0; i < lootRows.Count; i++)
        {
            LootRow row = lootRows[i];
            Item entry = lootEntries[i];
            // In bag mode the first equipment.Length entries are the equipped items, because
            // FillLootEntries adds them first.
            bool equipped = container == null && i < data.raid.equipment.Length;
            if (row.item.uid != entry.uid || row.item.id != entry.id || row.item.loan != entry.loan || row.equipped != equipped || row.pickup != (container != null)) return false;
        }
        return true;
    }

    void RefreshLootValues()
    {
        if (modalPage == 1)
        {
            bool atDepot = AtSupplyDepot();
            supplySummary.text = IceLocalization.T("可用金币  ") + data.gold + IceLocalization.T("   ·   背包 ") + BagCells() + " / " + data.raid.capacity;
            supplyLocation.text = atDepot ? IceLocalization.T("已连接出生点补给站") : IceLocalization.T("仅限出生点附近购买 · 野外请搜索物资");
            supplyLocation.color = atDepot ? new Color(0.6f, 1f, 0.78f) : new Color(1f, 0.72f, 0.43f);
            // The ammo button checks the price of a 20-round pack, matching the pack size
            // DrawSupplyShop offers.
            EnableButton(supplyAmmo, atDepot && data.gold >= Def("ammo").price * 20 && !Busy);
            EnableButton(supplyMedicine, atDepot && data.gold >= Def("med").price && !Busy);
            return;
        }
        lootSummary.text = IceLocalization.T("弹药 ") + Count(data.raid.bag, "ammo") + IceLocalization.T("  ·  药剂 ") + Count(data.raid.bag, "med") + IceLocalization.T("  ·  容量 ") + BagCells() + " / " + data.raid.capacity;
        for (int i = 0; i < lootRows.Count; i++)
        {
            LootRow row = lootRows[i];
            // Rebinds the row to the fresh entry object. The button callbacks read row.item when
            // clicked, so they act on current data rather than on the item captured when the row
            // was built.
            row.item = lootEntries[i];
            Item item = row.item;
            Definition def = Def(item.id);
            row.title.text = IceLocalization.T(def.name) + " ×" + item.qty + (item.cashValue > 0 ? " · " + item.cashValue + IceLocalization.T("金币") : "");
            row.detail.text = (row.equipped ? IceLocalization.T("穿戴中") : item.loan ? IceLocalization.T("借用 · 结束回收") : item.source == "loot" ? (IsExtractionRaid ? IceLocalization.T("搜获 · 撤离后入库") : IceLocalization.T("搜获 · 完赛后入库")) : IceLocalization.T("随身物资")) + (def.durability > 0 ? IceLocalization.T(" · 耐久 ") + (row.equipped ? RemainingDurability(item) : item.durability) + "/" + MaxDurability(item) : "");
            if (row.action != null)
            {
                // Guests pick up at most 1000 per press. PickupLootRow applies the same cap to the
                // command it sends.
                row.actionLabel.text = row.pickup ? IceLocalization.T("拾取 ×") + (IcePartyGame.Guest ? Math.Min(item.qty, 1000) : item.qty) : pendingDropUid == item.uid ? IceLocalization.T("确认中…") : IceLocalization.T("丢弃整组");
                // Every row action is disabled while a request is busy or a drop is awaiting
                // confirmation.
                EnableButton(row.action, !Busy && string.IsNullOrEmpty(pendingDropUid));
            }
        }
    }

    void PickupLootRow(LootRow row)
    {
        // Ignores clicks while a request is in flight or a drop confirmation is pending.
        if (Busy || !string.IsNullOrEmpty(pendingDropUid)) return;
        Item item = row.item;
        // Guests send a party command to the host instead of a raid request. The full stack is
        // requested for non-guests.
        if (IcePartyGame.Guest) { IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "pickup", targetId = item.uid, count = Math.Min(item.qty, 1000) }); return; }
        Checkpoint();
        Request r = RaidRequest("pickup");
        r.containerId = selectedContainer;
        r.itemUid = item.uid;
        r.count = item.qty;
        Enqueue(r, () => Tell(IceLocalization.T("物资已装入背包。")), false);
    }

    /// <summary>
    /// Rebuilds the loot or shop window unless the current rows can simply be refreshed. It records
    /// the drawn page and container so the next call can make that comparison.
    /// </summary>
    void DrawLoot()
    {
        if (!lootOpen || data == null || data.raid == null) return;
        // An empty or unknown selectedContainer gives null, which shows the player's own bag.
        Container container = data.raid.containers.FirstOrDefault(v => v.id == selectedContainer);
        FillLootEntries(container);
        if (CanRefreshLoot(container)) { RefreshLootValues(); return; }
        ReleaseUi(lootScreen);
        lootRows.Clear();
        drawnLootPage = modalPage;
        drawnLootContainer = selectedContainer;
        List<Item> entries = lootEntries;
        ++LootBuildCount;
        lootScreen = Box("LootWindow", canvasRoot.transform, 280, 190, 1040, 620, "Common", "di2");
        Label(lootScreen.transform, modalPage == 1 ? IceLocalization.T("补给商店") : string.IsNullOrEmpty(selectedContainer) ? IceLocalization.T("随身背包") : IceLocalization.T("战利品"), 30, 24, 780, 48, 29, new Color(1f, 0.85f, 0.42f));
        Btn("CloseLoot", lootScreen.transform, IceLocalization.T("关闭"), 865, 22, 145, 44, CloseLoot);
        if (modalPage == 1) { DrawSupplyShop(lootScreen.transform); return; }
        lootSummary = Label(lootScreen.transform, IceLocalization.T("弹药 ") + Count(data.raid.bag, "ammo") + IceLocalization.T("  ·  药剂 ") + Count(data.raid.bag, "med") + IceLocalization.T("  ·  容量 ") + BagCells() + " / " + data.raid.capacity, 30, 82, 960, 38, 22, new Color(0.72f, 0.88f, 1f));
        // Rows are 88 units apart, and the content height is at least the 388-unit viewport. For
        // example, 6 entries give 528, so the list scrolls.
        Transform rows = Scroll(lootScreen.transform, 25, 139, 990, 388, Math.Max(388, entries.Count * 88));
        for (int i = 0; i < entries.Count; i++)
        {
            Item item = entries[i];
            LootRow row = new LootRow { item = item, pickup = container != null };
            lootRows.Add(row);
            // The equipped state here comes from a uid match. CanRefreshLoot instead derives it
            // from the row's position.
            bool equipped = data.raid.equipment.Any(v => v.uid == item.uid);
            row.equipped = equipped;
            Icon(rows, item.id, 15, i * 88 + 10, 57);
            row.title = Label(rows, IceLocalization.T(Def(item.id).name) + " ×" + item.qty + (item.cashValue > 0 ? " · " + item.cashValue + IceLocalization.T("金币") : ""), 95, i * 88 + 10, 685, 36, 24);
            row.detail = Label(rows, (equipped ? IceLocalization.T("穿戴中") : item.loan ? IceLocalization.T("借用 · 结束回收") : item.source == "loot" ? (IsExtractionRaid ? IceLocalization.T("搜获 · 撤离后入库") : IceLocalization.T("搜获 · 完赛后入库")) : IceLocalization.T("随身物资")) + (Def(item.id).durability > 0 ? IceLocalization.T(" · 耐久 ") + (equipped ? RemainingDurability(item) : item.durability) + "/" + MaxDurability(item) : ""), 95, i * 88 + 49, 685, 29, 18, new Color(0.68f, 0.83f, 0.94f));
            // A container row gets a pickup button. A bag item that is neither equipped nor loaned
            // gets a drop button. Equipped and loaned items get a plain status label instead.
            if (container != null) row.action = Btn("Pick_" + item.uid, rows, IceLocalization.T("拾取 ×") + (IcePartyGame.Guest ? Math.Min(item.qty, 1000) : item.qty), 805, i * 88 + 20, 160, 46, () => PickupLootRow(row), true);
            else if (!equipped && !item.loan) row.action = Btn("Drop_" + item.uid, rows, pendingDropUid == item.uid ? IceLocalization.T("确认中…") : IceLocalization.T("丢弃整组"), 805, i * 88 + 20, 160, 46, () => ConfirmDrop(row.item));
            else HudLine(Label(rows, equipped ? IceLocalization.T("穿戴中") : item.loan ? IceLocalization.T("不可转交") : "", 805, i * 88 + 27, 160, 30, 20, new Color(0.62f, 0.75f, 0.86f), TextAnchor.MiddleCenter), 16);
            // The button's Text child is kept so RefreshLootValues can relabel it without
            // rebuilding the row.
            if (row.action != null) { row.actionLabel = row.action.GetComponentInChildren<Text>(); EnableButton(row.action, !Busy && string.IsNullOrEmpty(pendingDropUid)); }
        }
        if (entries.Count == 0) Label(rows, IceLocalization.T("暂无物品"), 250, 95, 460, 75, 27, new Color(0.6f, 0.74f, 0.86f), TextAnchor.MiddleCenter);
        Btn("BagShop", lootScreen.transform, IceLocalization.T("补给商店 P"), 30, 549, 240, 46, OpenSupplyShop);
        Label(lootScreen.transform, IsExtractionRaid ? IceLocalization.T("背包中的搜获物需要成功撤离才能带出。") : IceLocalization.T("正常完赛返还剩余携带物；主动离开全部丢失。"), 305, 557, 695, 36, 20, new Color(0.71f, 0.83f, 0.93f));
    }

    /// <summary>
    /// Offers two fixed packs: ammo in 20s and medicine singly, each costing the unit price times
    /// the count. The packs sit at y = 214 and 357. The buy buttons are stored in supplyAmmo and
    /// supplyMedicine so RefreshLootValues can re-enable them as gold, location or busy state
    /// change.
    /// </summary>
    void DrawSupplyShop(Transform parent)
    {
        bool atDepot = AtSupplyDepot();
        supplySummary = Label(parent, IceLocalization.T("可用金币  ") + data.gold + IceLocalization.T("   ·   背包 ") + BagCells() + " / " + data.raid.capacity, 30, 88, 950, 45, 24, new Color(0.72f, 0.88f, 1f));
        supplyLocation = Label(parent, atDepot ? IceLocalization.T("已连接出生点补给站") : IceLocalization.T("仅限出生点附近购买 · 野外请搜索物资"), 30, 146, 955, 43, 22, atDepot ? new Color(0.6f, 1f, 0.78f) : new Color(1f, 0.72f, 0.43f));
        string[] ids = { "ammo", "med" };
        int[] counts = { 20, 1 };
        for (int i = 0; i < ids.Length; i++)
        {
            string id = ids[i];
            int count = counts[i];
            int cost = Def(id).price * count;
            float y = 214 + i * 143;
            Box("Supply" + id, parent, 27, y, 985, 125, "Common", "di");
            Icon(parent, id, 47, y + 24, 69);
            Label(parent, IceLocalization.T(Def(id).name) + " ×" + count, 145, y + 17, 575, 43, 27);
            HudLine(Label(parent, id == "ammo" ? HudText("AmmoPurpose") : IceLocalization.T("站定使用，恢复25%最大生命"), 145, y + 64, 575, 49, 20, new Color(0.68f, 0.83f, 0.94f)), 16);
            Button buy = Btn("RaidBuy_" + id, parent, cost + IceLocalization.T("金币 · 购买"), 740, y + 37, 250, 53, () => BuyRaidSupply(id, count), true);
            EnableButton(buy, atDepot && data.gold >= cost && !Busy);
            if (id == "ammo") supplyAmmo = buy; else supplyMedicine = buy;
        }
        // Switches to page 0 with no container, which redraws the window as the player's own bag.
        Btn("ShopBag", parent, IceLocalization.T("查看随身背包 B"), 30, 549, 270, 46, () => { modalPage = 0; selectedContainer = ""; DrawLoot(); });
        Label(parent, IsExtractionRaid ? IceLocalization.T("购买物资直接进入当局背包，死亡会损失。") : IceLocalization.T("购买物资直接进入当局背包，主动退出会损失。"), 330, 557, 674, 36, 20, new Color(0.71f, 0.83f, 0.93f));
    }

    void DrawResults()
    {
        if (resultScreen != null) { ReleaseUi(resultScreen); resultScreen = null; }
        IceSettlementPresentation.Show(false);
    }

    /// <summary>
    /// The settlement overlay gets the first chance to handle the key. Otherwise the named button
    /// is invoked only if it exists, is active in the hierarchy and is interactable. In any other
    /// case, diagnostics are logged and false is returned.
    /// </summary>
    public bool Click(string key)
    {
        if (IceSettlementPresentation.Click(key)) return true;
        Button button;
        if (!buttons.TryGetValue(key, out button) || button == null || !button.gameObject.activeInHierarchy || !button.interactable)
        { Debug.Log("ICE_EXTRACTION_BUTTON_MISSING " + key + " keys=" + string.Join(",", buttons.Keys.ToArray()) + " root=" + canvasRoot.activeInHierarchy + " open=" + open + " page=" + page); return false; }
        button.onClick.Invoke();
        return true;
    }

    void OnDestroy()
    {
        // Clears the singleton only if it still points at this instance, so a newer instance is
        // left in place.
        if (Instance == this) Instance = null;
        DestroyWorld();
        // Cached sprites are destroyed explicitly before the caches are emptied.
        foreach (Sprite sprite in spriteCache.Values) if (sprite != null) Destroy(sprite);
        spriteCache.Clear();
        atlasCache.Clear();
        buttons.Clear();
        lootRows.Clear();
        lootEntries.Clear();
    }
    /// <summary>
    /// True only while the recorded rejection still matches the current raid, the active room, the
    /// settlement overlay's raid, the logged-in user and the session generation. Logging out or
    /// changing session makes it false.
    /// </summary>
    internal bool HasRejectedSettlement
    {
        get
        {
            IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
            return !string.IsNullOrEmpty(settlementRejectedRaid) && data != null && data.raid != null &&
                data.raid.id == settlementRejectedRaid && room != null && room.id == settlementRejectedRoom &&
                IceSettlementPresentation.RaidId == settlementRejectedRaid &&
                settlementRejectedUser == IcePcAccountStore.CurrentUsername &&
                settlementRejectedGeneration == IcePcAccountStore.SessionGeneration;
        }
    }
    /// <summary>
    /// Records a 409 rejection once per raid, and only for the current raid shown in the overlay.
    /// The active room must list this player as a member in that raid. The close-requested flag is
    /// reset so the solo close can run for this rejection.
    /// </summary>
    internal void RecordSettlementRejection(string outcome, int code, string raid)
    {
        if (code != 409 || HasRejectedSettlement || data == null || data.raid == null || data.raid.id != raid || IceSettlementPresentation.RaidId != raid) return;
        IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
        if (room == null || !(room.members ?? new IcePartyClient.Member[0]).Any(v => v.playerId == room.selfPlayerId && v.raidId == raid)) return;
        settlementRejectedUser = IcePcAccountStore.CurrentUsername;
        settlementRejectedGeneration = IcePcAccountStore.SessionGeneration;
        settlementRejectedRaid = raid;
        settlementRejectedRoom = room.id;
        settlementRejectedOutcome = outcome;
        settlementRejectedCloseRequested = false;
        Debug.Log("ICE_SETTLEMENT_REJECTED_RETAINED outcome=" + outcome + " code=409");
    }
    void CloseRejectedSoloFailure(State confirmed)
    {
        // Applies only to a solo host whose confirmed raid is still active under the rejected raid
        // id.
        if (!HasRejectedSettlement || settlementRejectedCloseRequested || !IcePartyClient.SoloHost || !IcePartyClient.IsHost || confirmed.raid == null || confirmed.raid.id != settlementRejectedRaid || confirmed.raid.status != "active") return;
        IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
        // The room must be active, with this player as its only member and still in the rejected
        // raid.
        if (room.phase != "active" || room.members == null || room.members.Length != 1 || room.members[0].playerId != room.selfPlayerId || room.members[0].raidId != settlementRejectedRaid) return;
        if (settlementRejectedOutcome == "timeout")
        {
            // Current Unix time in seconds, compared with the raid's readyAt.
            double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            // A timeout closes the room only after the room duration has passed, both on the wall
            // clock since readyAt and in the local raid ledger.
            if (confirmed.raid.readyAt <= 0 || room.durationSeconds <= 0 || now < confirmed.raid.readyAt + room.durationSeconds || !IceLocalRaidLedger.Active || IceLocalRaidLedger.ElapsedSeconds < room.durationSeconds) return;
        }
        else if (settlementRejectedOutcome != "death" && settlementRejectedOutcome != "abandon") return;
        // Set before EndRoom so repeated polls request the close only once.
        settlementRejectedCloseRequested = true;
        Debug.Log("ICE_SETTLEMENT_REJECTED_SOLO_CLOSE original=" + settlementRejectedOutcome + " requested=abandon");
        IcePartyClient.EndRoom();
    }
    internal void TrackSettlementContinuation(Action done)
    {
        string raid = data != null && data.raid != null ? data.raid.id : "";
        // For the same raid, session and user, the first registered callback is kept. A later one
        // only fills an empty slot.
        if (settlementAfterRaid == raid && settlementAfterGeneration == IcePcAccountStore.SessionGeneration && settlementAfterUser == IcePcAccountStore.CurrentUsername) { if (settlementAfterReceipt == null) settlementAfterReceipt = done; return; }
        settlementAfterRaid = raid; settlementAfterReceipt = done; settlementAfterGeneration = IcePcAccountStore.SessionGeneration; settlementAfterUser = IcePcAccountStore.CurrentUsername;
    }
    /// <summary>
    /// Runs the stored callback once the overlay confirms the same raid for the same session and
    /// user. Both fields are cleared before the call, so a re-entrant call cannot run it again.
    /// </summary>
    internal void CompleteSettlementContinuation()
    {
        if (!IceSettlementPresentation.Confirmed || settlementAfterRaid != IceSettlementPresentation.RaidId || settlementAfterGeneration != IcePcAccountStore.SessionGeneration || settlementAfterUser != IcePcAccountStore.CurrentUsername) return;
        Action done = settlementAfterReceipt;
        settlementAfterReceipt = null;
        settlementAfterRaid = "";
        if (done != null) done();
    }
    public void RequestSettlementRecovery()
    {
        // Resetting settlementReadAt lets the next poll issue a read immediately, provided its
        // other conditions hold. The overlay's retry action calls this method again.
        if (IceSettlementPresentation.Confirmed) return;
        RestartClosedPreparedReadWindow();
        IceSettlementPresentation.Waiting("completed", RequestSettlementRecovery);
        settlementReadAt = 0f;
    }
    void PollSettlementRecovery()
    {
        EnsureClosedPreparedRecovery();
        bool closedReadAllowed = AllowClosedPreparedRead();
        // A changed session or user drops any pending continuation.
        if (settlementAfterGeneration != IcePcAccountStore.SessionGeneration || settlementAfterUser != IcePcAccountStore.CurrentUsername) { settlementAfterReceipt = null; settlementAfterRaid = ""; }
        if (IceSettlementPresentation.Confirmed) CompleteSettlementContinuation();
        // Recovery runs while the overlay is visible, or while a continuation is waiting on the
        // overlay's raid.
        bool rejectedRecovery = IceSettlementPresentation.Visible || !string.IsNullOrEmpty(settlementAfterRaid) && settlementAfterRaid == IceSettlementPresentation.RaidId;
        // When recovery is not needed, an unfinished read is abandoned and the failure count
        // reset. A later read then starts from the shortest backoff.
        if (!rejectedRecovery || IceSettlementPresentation.Confirmed || string.IsNullOrEmpty(IcePcAccountStore.CurrentUsername) || accountGeneration != IcePcAccountStore.SessionGeneration || lastUser != IcePcAccountStore.CurrentUsername) { settlementRead = null; settlementReadFailures = 0; return; }
        if (settlementRead != null && settlementRead.IsCompleted)
        {
            Task<string> read = settlementRead; settlementRead = null;
            bool readClosedPrepared = settlementReadClosedPrepared; settlementReadClosedPrepared = false;
            // The result is discarded if the user, session or raid changed since the read began,
            // or if a closed-prepared read is no longer current.
            if (settlementReadGeneration != IcePcAccountStore.SessionGeneration || settlementReadUser != IcePcAccountStore.CurrentUsername || settlementReadRaid != IceSettlementPresentation.RaidId || readClosedPrepared && !ClosedPreparedCurrent()) return;
            string body = read.IsFaulted || read.IsCanceled ? null : read.Result;
            Reply response = null;
            try { if (body != null) response = JsonUtility.FromJson<Reply>(body); } catch (Exception) { }
            // Failures back off for min(30, 2 << n) seconds, where n is capped at 4: 4, 8, 16,
            // then 30. Codes 1–499 other than 408 and 429 are shown as a failure on the overlay,
            // and the other responses just wait for the retry.
            if (response == null || !response.ok) { settlementReadFailures = Math.Min(4, settlementReadFailures + 1); settlementReadAt = Time.unscaledTime + Math.Min(30, 2 << settlementReadFailures); if (response != null && response.code > 0 && response.code < 500 && response.code != 408 && response.code != 429) IceSettlementPresentation.Failed(response.message); if (readClosedPrepared && response != null) RejectClosedPreparedRead(response.code); return; }
            settlementReadFailures = 0;
            settlementReadAt = Time.unscaledTime + 5f;
            // A successful read schedules the next poll in 5 seconds. A reply for a different
            // user, or one without extraction data, is ignored.
            if (response.username != settlementReadUser || string.IsNullOrEmpty(response.extraction)) return;
            State confirmed = null;
            try { confirmed = JsonUtility.FromJson<State>(response.extraction); } catch (Exception) { }
            if (confirmed == null) return;
            // A raid with an empty id is treated as no raid.
            if (confirmed.raid != null && string.IsNullOrEmpty(confirmed.raid.id)) confirmed.raid = null;
            CloseRejectedSoloFailure(confirmed);
            IceSettlementPresentation.Accept(confirmed);
            // Continues only if the overlay accepted the state as a confirmed settlement.
            if (!IceSettlementPresentation.Confirmed) return;
            IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
            bool currentRoom = room != null && (room.members ?? new IcePartyClient.Member[0]).Any(v => v.playerId == room.selfPlayerId && v.raidId == settlementReadRaid);
            bool soloRoom = currentRoom && IcePartyClient.SoloHost;
            // The host reports its own finish using the outcome from the confirmed history entry
            // of this raid.
            if (currentRoom && IcePartyClient.IsHost) IcePartyGame.MarkSelfFinished(confirmed.history.First(v => v.id == settlementReadRaid).outcome);
            // A solo room is cleared and the local ledger reset once the settlement is confirmed.
            if (soloRoom) { IcePartyClient.ClearCompletedRoom(); IceLocalRaidLedger.Reset(); }
            IcePcAccountStore.AcceptExtraction(body);
            Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", body);
            partySettlementRequested = false;
            EndMatchedGear(response.extraction);
            DrawResults();
            // Party results are refreshed after a closed-prepared read, or in a configured local
            // mode that is not extraction.
            if (readClosedPrepared || IceLocalModes.IsConfigured && !IceLocalModes.IsExtraction) { if (IceMatchmaking.Instance != null) IceMatchmaking.Instance.RefreshPartyResult(); }
            CompleteSettlementContinuation();
            Debug.Log("ICE_SETTLEMENT_RECOVERED outcome=" + confirmed.history.First(v => v.id == settlementReadRaid).outcome);
            return;
        }
        // A new read is issued only when none is pending, no finish request is in flight (its own
        // reply settles the raid), the backoff time has passed, the connection is up, a raid id is
        // known and a closed-prepared read is allowed.
        if (settlementRead != null || finishing || Time.unscaledTime < settlementReadAt || IcePcSecurity.WaitingForConnection || string.IsNullOrEmpty(IceSettlementPresentation.RaidId) || !closedReadAllowed) return;
        settlementReadGeneration = IcePcAccountStore.SessionGeneration;
        settlementReadUser = IcePcAccountStore.CurrentUsername;
        settlementReadRaid = IceSettlementPresentation.RaidId;
        settlementReadClosedPrepared = ClosedPreparedCurrent();
        // The 5-second mark also stops the next poll from reissuing while this read runs.
        settlementReadAt = Time.unscaledTime + 5f;
        // The request is prepared here and then executed by Task.Run on the thread pool. A later
        // poll picks up the completed task.
        Func<string> request = IcePcAccountStore.FreezeExtractionRequest("{\"action\":\"state\"}", Guid.NewGuid().ToString("N"));
        settlementRead = Task.Run(request);
    }
}
