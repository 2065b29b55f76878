/*
 * Handles two things: the lobby preparation plan and the party-match hooks. The plan covers which
 * gear each slot uses, which supply stacks are carried and whether ammo is borrowed. The party
 * hooks exchange map points, drop markers and per-player frames between host and guests, start and
 * end matched raids, and run the leave dialog. Changes to the plan go through PlanChanged, and
 * server actions go through Enqueue with a callback. Readiness must return an empty string before
 * ConfirmPreparation submits anything. Begin then needs the confirmed preparation id that this
 * submission stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public sealed partial class IceExtractionGame : MonoBehaviour
{
    /// <summary>
    /// Groups planned counts by item definition id, so split stacks of one item share cells, then
    /// rounds each total up by its stack size (at least 1). For example, 25 medicine with stack 10
    /// gives (25+9)/10 = 3 cells. Borrowed ammo adds 80 rounds to the ammo total. Supply entries
    /// whose uid is no longer in the inventory are skipped.
    /// </summary>
    int PlannedCells() { var values = new Dictionary<string, int>(); foreach (var choice in supplies) { var item = data.inventory.FirstOrDefault(v => v.uid == choice.Key); if (item != null && choice.Value > 0) values[item.id] = values.ContainsKey(item.id) ? values[item.id] + choice.Value : choice.Value; } return values.Sum(v => (v.Value + Math.Max(1, Def(v.Key).stack) - 1) / Math.Max(1, Def(v.Key).stack)) + (borrowAmmo ? (80 + Math.Max(1, Def("ammo").stack) - 1) / Math.Max(1, Def("ammo").stack) : 0); }
    string Readiness()
    {
        // Returns the first problem found, checking slots in order. An empty-string uid means loan
        // gear and skips all checks. The unlock level is treated as at least 1.
        foreach (var slot in slots) { if (!gear.ContainsKey(slot)) return IceLocalization.Format("尚未配置：{0}", IceLocalization.T(slot)); var id = gear[slot]; if (id == "") continue; var item = data.inventory.FirstOrDefault(v => v.uid == id); if (item == null) return IceLocalization.T(slot) + IceLocalization.T("已不在仓库"); if (item.durability <= 0) return IceLocalization.T(slot) + IceLocalization.T("需要维修"); if (data.level < Math.Max(1, Def(item.id).level)) return IceLocalization.T(slot) + IceLocalization.T("尚未达到解锁等级"); }
        // Flags a carried stack that has vanished from the inventory or now holds fewer than
        // planned.
        foreach (var choice in supplies) { var item = data.inventory.FirstOrDefault(v => v.uid == choice.Key); if (item == null || choice.Value > item.qty) return IceLocalization.T("携带数量超过仓库余量"); }
        // An empty string means ready; ConfirmPreparation treats any other text as the message to
        // show.
        if (PlannedAmmo() == 0) return IceLocalization.T("尚未携带弹药"); if (PlannedCells() > PlannedCapacity()) return IceLocalization.T("背包容量不足，请减少补给或更换背包"); return "";
    }
    /// <summary>
    /// Clamps the new count to 0..item.qty, for example qty 5, current 4, change +3 gives 5. A zero
    /// removes the key, so supplies only keeps positive counts.
    /// </summary>
    void AdjustCarry(Item item, int change) { if (Busy) return; var value = Mathf.Clamp((supplies.ContainsKey(item.uid) ? supplies[item.uid] : 0) + change, 0, item.qty); if (value > 0) supplies[item.uid] = value; else supplies.Remove(item.uid); PlanChanged(); }
    void BuyPreparation(string id, int count, bool configure)
    {
        if (Busy) return;
        // Takes a snapshot of quantities by uid before buying, so the callback can find the stack
        // that appeared or grew.
        var before = data.inventory.ToDictionary(v => v.uid, v => v.qty);
        Enqueue(new Request { action = "buy", itemId = id, count = count }, () =>
        {
            if (configure)
            {
                var definition = Def(id);
                // Picks the first non-loan stack of this id that is new or larger than in the
                // snapshot. If none matches, the player is told to choose from the warehouse.
                var added = data.inventory.FirstOrDefault(v => v.id == id && !v.loan && (!before.ContainsKey(v.uid) || v.qty > before[v.uid]));
                if (added != null)
                {
                    // Items with a slot are equipped directly. Others add the bought count to the
                    // planned carry, capped at that stack's quantity.
                    if (!string.IsNullOrEmpty(definition.slot))
                        gear[definition.slot] = added.uid;
                    else
                        supplies[added.uid] = Math.Min(added.qty, (supplies.ContainsKey(added.uid) ? supplies[added.uid] : 0) + count);
                    page = 0; PlanChanged(); Tell(IceLocalization.T("已购买并加入本次备战，请检查后确认。"));
                }
                else Tell(IceLocalization.T("购买完成，请在仓库选择本次携带物。"));
            }
            else Tell(IceLocalization.T("已购买并存入仓库。可在出发备战中选择携带。"));
        }, true);
        // Redraws right away, without waiting for the purchase callback.
        DrawScreen();
    }
    /// <summary>
    /// An empty string in every slot selects loan gear, because ConfirmPreparation marks such picks
    /// as loan. Carried supplies are kept.
    /// </summary>
    void StarterKit() { foreach (var slot in slots) gear[slot] = ""; borrowAmmo = true; PlanChanged(); Tell(IceLocalization.T("基础装备与80发借用弹药已配置；请选择药品并确认备战。")); }
    public void ClearCarriedPreparation()
    {
        // Clearing is only allowed in the lobby mode while this screen is open.
        if (Busy || IcePcGame.Mode != IcePcGame.PcMode.Lobby || !open) return;
        supplies.Clear();
        PlanChanged();
    }
    public void ConfirmPreparation()
    {
        if (data == null || Busy) return;
        var blocker = Readiness(); if (blocker != "") { Tell(blocker); return; }
        // Readiness has already returned early for any slot missing from gear, so each lookup here
        // finds a key.
        var equipment = slots.Select(slot => new GearPick { slot = slot, uid = gear[slot], loan = gear[slot] == "" }).ToArray();
        var carried = supplies.Where(v => v.Value > 0).Select(v => new SupplyPick { uid = v.Key, count = v.Value }).ToArray();
        // Keeps the plan revision and role as they were at submission. If either changes before
        // the reply, the callback drops the confirmation and asks for a new one.
        var submittedRevision = planRevision;
        var submittedRole = CurrentRole();
        Enqueue(new Request { action = "prepare", equipment = equipment, supplies = carried, borrowAmmo = borrowAmmo }, () => { if (submittedRevision != planRevision || submittedRole != CurrentRole()) { confirmedPreparation = ""; Tell(IceLocalization.T("确认期间配置发生变化，请重新确认备战。")); return; } confirmedPreparation = data.preparation.id; preparedRole = submittedRole; Tell(IceLocalization.T("备战检查通过，可以开始行动。")); }, false);
    }
    static int Count(Item[] list, string id)
    {
        // Sums quantities over all stacks of the id; a null list counts as 0.
        return list == null ? 0 : list.Where(v => v.id == id).Sum(v => v.qty);
    }
    static void Consume(Item[] list, string id, int qty)
    {
        if (list == null) return;
        // Draws from loan stacks first, then owned, then loot; stacks with any other source are
        // left alone. For example, 30 from loan 20 and owned 50 leaves loan 0 and owned 40. Any
        // amount the stacks cannot cover is dropped.
        foreach (var source in new[] { "loan", "owned", "loot" }) foreach (var item in list.Where(v => v.id == id && v.source == source)) { var used = Math.Min(item.qty, qty); item.qty -= used; qty -= used; }
    }
    public void Begin()
    {
        if (data == null || Busy)
            return;
        if (!IsPrepared)
        {
            Tell(IceLocalization.T("请先完成装备和弹药配置，再确认备战。"));
            return;
        }
        // Unless the PC automation is on and matchmaking automation is off, the confirmed
        // preparation is handed to the matchmaking queue and the screen closes. Only that one
        // combination sends a direct begin request.
        if (!IcePcGame.Automation || IceMatchmaking.Automation) { if (IceMatchmaking.Instance.Busy) return; open = false; DestroyScreen(); IceMatchmaking.Instance.QueueExtraction(confirmedPreparation); return; }
        Enqueue(new Request { action = "begin", preparationId = confirmedPreparation }, () =>
        {
            DestroyWorld();
            // Resets the per-raid state before the match starts: the confirmation, screen flags
            // and local usage counters.
            IceSettlementPresentation.Begin(data.raid); confirmedPreparation = ""; open = false; DestroyScreen(); ModeActive = true; finishing = false; worldCreated = false; readyRequested = false; localAmmo = localMed = localShots = localCasts = localHits = 0; localGearUses.Clear();
            Util.CallMethod("OfflineBootstrap", "ExtractionSetActive", true);
            IcePcGame.SelectedMinutes = 8;
            // If the match cannot start, the raid is finished as a load failure and the lobby
            // screen reopens.
            if (!IcePcGame.StartMatch())
                Finish("load_failure", () => { ModeActive = false; Util.CallMethod("OfflineBootstrap", "ExtractionSetActive", false); Open(); });
            Debug.Log("ICE_EXTRACTION_RESERVED " + data.raid.id);
        }, true);
    }
    public void ApplyMatchState(string encoded)
    {
        EnsureAccountSession();
        // Incoming state is ignored while a raid is running. StartMatchedRaid calls this before it
        // sets ModeActive.
        if (ModeActive)
            return;
        var parsed = JsonUtility.FromJson<State>(encoded);
        // JsonUtility fills absent nested objects with default instances, so an empty id is turned
        // back into null.
        if (parsed.raid != null && string.IsNullOrEmpty(parsed.raid.id)) parsed.raid = null;
        if (parsed.preparation != null && string.IsNullOrEmpty(parsed.preparation.id)) parsed.preparation = null;
        data = parsed;
    }
    /// <summary>
    /// Resets more than Begin does: party, bot and spectator state, plus the local raid ledger for
    /// the active room. It does not start the match itself.
    /// </summary>
    public void StartMatchedRaid(string encoded)
    {
        DestroyWorld();
        ApplyMatchState(encoded);
        IceSettlementPresentation.Begin(data.raid);
        confirmedPreparation = "";
        open = false;
        DestroyScreen();
        ModeActive = true;
        finishing = false;
        worldCreated = false;
        readyRequested = false;
        partyMapReady = false;
        localAmmo = localMed = localShots = localCasts = localHits = 0;
        localGearUses.Clear();
        botPending.Clear();
        botEvacOrigins.Clear();
        botEvacActions.Clear();
        botQueuedActions.Clear();
        botLootRetryAt.Clear();
        botCheckpointsQueued = 0;
        nextBotSync = nextBotAction = 0;
        partyLootVictim = "";
        partySettlementRequested = false;
        spectatorRaid = null;
        spectatorOwner = 0;
        IceLocalRaidLedger.Initialize(IcePartyClient.ActiveRoom, data);
        Util.CallMethod("OfflineBootstrap", "ExtractionSetActive", true);
        IcePcGame.SelectedMinutes = 8;
    }
    public Sprite UiSprite(string atlas, string name)
    {
        return GetSprite(atlas, name);
    }
    Request RaidRequest(string action)
    {
        return new Request { action = action, raidId = WorldRaid.id };
    }
    Request CheckpointRequest()
    {
        // Sends the running local counters and per-gear use counts accumulated for this raid.
        var request = RaidRequest("checkpoint"); request.ammoSpent = localAmmo; request.medSpent = localMed; request.shots = localShots; request.casts = localCasts; request.hits = localHits; request.gearUses = localGearUses.Select(v => new GearUse { uid = v.Key, uses = v.Value }).ToArray(); return request;
    }
    public Request CaptureUsage()
    {
        // Returns null under the server worker or when there is no raid, so callers must check for
        // it.
        return IceServerWorker.Active || data == null || data.raid == null ? null : CheckpointRequest();
    }
    public Vector3 PartyEvacPoint { get { return evacPoint; } }
    public Vector3 PartySupplyPoint { get { return startPoint; } }
    public PublicMap CapturePartyMap()
    {
        return new PublicMap
        {
            ready = readyRequested,
            supplyX = startPoint.x,
            supplyZ = startPoint.z,
            evacX = evacPoint.x,
            evacZ = evacPoint.z
        };
    }
    /// <summary>
    /// Only guests accept the host's map. Any coordinate that is NaN, infinite or beyond ±1000
    /// rejects the whole map, and heights are forced to 0.
    /// </summary>
    public bool ApplyPartyMap(PublicMap value)
    {
        if (!IcePartyGame.Guest || value == null || !value.ready)
            return false;
        foreach (var number in new[] { value.supplyX, value.supplyZ, value.evacX, value.evacZ })
        {
            if (float.IsNaN(number) || float.IsInfinity(number) || Math.Abs(number) > 1000f)
                return false;
        }
        startPoint = new Vector3(value.supplyX, 0, value.supplyZ);
        evacPoint = new Vector3(value.evacX, 0, value.evacZ);
        partyMapReady = true;
        readyRequested = true;
        // The marker sits 0.2 above the evac point.
        if (evacMarker != null)
            evacMarker.transform.position = evacPoint + Vector3.up * 0.2f;
        return true;
    }
    public Vector3? PartyLootPoint(string victim)
    {
        // Drops are reconciled first, so the lookup sees current ground drops.
        ReconcileGroundDrops();
        var drop = drops.FirstOrDefault(v => v.victim == victim);
        return drop == null ? (Vector3?)null : drop.point;
    }
    public DropVisual[] CapturePartyDrops()
    {
        return drops.Select(v => new DropVisual { victim = v.victim, kind = v.kind, x = v.point.x, z = v.point.z, available = HasLoot(v) }).ToArray();
    }
    public DropMarkerInspection[] InspectDropMarkers()
    {
        var camera = Camera.main;
        // Without a main camera no frustum exists, and every marker reports as not visible.
        var planes = camera != null ? GeometryUtility.CalculateFrustumPlanes(camera) : null;
        return drops.Select(d =>
        {
            var renderer = d.marker != null ? d.marker.GetComponent<SpriteRenderer>() : null;
            // A marker counts as visible only if its renderer is enabled and active, has a sprite,
            // sits on a layer in the camera's culling mask, and has bounds that touch the frustum.
            return new DropMarkerInspection
            {
                victim = d.victim,
                kind = d.kind,
                point = d.point,
                available = HasLoot(d),
                active = d.marker != null && d.marker.activeInHierarchy,
                hasRenderer = renderer != null,
                hasSprite = renderer != null && renderer.sprite != null,
                originalResource = renderer != null && renderer.sprite != null ? renderer.sprite.name : "",
                renderPoint = d.marker != null ? d.marker.transform.position : d.point,
                boundsMin = renderer != null ? renderer.bounds.min : Vector3.zero,
                boundsMax = renderer != null ? renderer.bounds.max : Vector3.zero,
                rendererVisible = renderer != null && renderer.enabled && renderer.gameObject.activeInHierarchy && renderer.sprite != null && planes != null && (camera.cullingMask & (1 << renderer.gameObject.layer)) != 0 && GeometryUtility.TestPlanesAABB(planes, renderer.bounds)
            };
        }).ToArray();
    }
    public void ApplyPartyDrops(DropVisual[] values)
    {
        if (!IcePartyGame.Guest)
            return;
        // The visible set is rebuilt on each call. Drops missing from this update keep their entry
        // but have their marker hidden by the loop below.
        visiblePartyDrops.Clear();
        foreach (var value in values ?? Array.Empty<DropVisual>())
        {
            // Entries are skipped if the victim is empty or longer than 128 characters, or if a
            // coordinate is non-finite or beyond ±1000.
            if (value == null || string.IsNullOrEmpty(value.victim) || value.victim.Length > 128 || float.IsNaN(value.x) || float.IsNaN(value.z) || float.IsInfinity(value.x) || float.IsInfinity(value.z) || Math.Abs(value.x) > 1000f || Math.Abs(value.z) > 1000f)
                continue;
            // Only the five known drop kinds are accepted.
            if (value.kind != "box" && value.kind != "player" && value.kind != "monster" && value.kind != "boss" && value.kind != "ground")
                continue;
            if (value.available)
                visiblePartyDrops.Add(value.victim);
            AddDrop(value.victim, value.kind, new Vector3(value.x, 0, value.z));
            // This relies on AddDrop leaving an entry for this victim.
            var drop = drops.First(v => v.victim == value.victim);
            if (drop.marker != null)
                drop.marker.SetActive(value.available);
        }
        foreach (var drop in drops)
        {
            if (drop.marker != null && !visiblePartyDrops.Contains(drop.victim))
                drop.marker.SetActive(false);
        }
    }
    public void PartyDrop(string guid, Vector3 point)
    {
        // Prefixing the id with "player:" keeps player drops apart from other victim ids.
        AddDrop("player:" + guid, "player", point);
    }
    public bool PreparePartyMap()
    {
        if (data == null || data.raid == null || BattlePlayers.me == null)
            return false;
        if (IcePartyGame.Guest)
            return partyMapReady;
        var room = IcePartyClient.ActiveRoom;
        // When the simulation is owned by the service, the anchor player is used; otherwise the
        // host is.
        if (room == null || !BattlePlayers.players.TryGetValue(room.simulationOwner == "service" ? room.anchorGuid : room.hostGuid, out var anchorAnimal))
            return false;
        if (!(anchorAnimal is BattleAnimalPlayer anchor))
            return false;
        // Birth coordinates are divided by 10000, so a birth_x of 125000 gives x 12.5. The evac
        // point starts at the supply point.
        startPoint = new Vector3(anchor.player.birth_x / 10000f, 0, anchor.player.birth_y / 10000f);
        evacPoint = startPoint;
        if (!PrepareMapBoxPlacements())
        {
            Tell(IceLocalization.T("地图补给点无法安全布置，请返回大厅重新匹配。"));
            return false;
        }
        readyRequested = true;
        return true;
    }
    public void ActivatePartyMap(double readyAt)
    {
        if (data == null || data.raid == null || BattlePlayers.me == null)
            return;
        // Marks the raid active and starts armor regeneration timing from the current tick. It
        // also records HP as the baseline, builds the world, and builds the HUD only outside the
        // server worker.
        data.raid.status = "active"; data.raid.readyAt = readyAt; IceLocalRaidLedger.Activate(readyAt); armorRegenTick = BattlePlayers.zhen; armorInjuredTick = armorRegenTick; armorRegenFraction = 0; hpBefore = BattlePlayers.me.animal.hp; CreateWorld(); if (!IceServerWorker.Active) BuildHud();
    }
    /// <summary>
    /// Guests mirror the host's view of their raid here: gold, raid copy, timers, usage and pending
    /// loot.
    /// </summary>
    public void ApplyPartyFrame(IcePartyGame.PlayerFrame frame)
    {
        if (!IcePartyGame.Guest || frame == null || data == null || frame.raid == null)
            return;
        data.gold = frame.gold;
        data.raid = frame.raid.PresentationCopy();
        // Remaining seconds become absolute unscaled times, with negative values floored to 0.
        partyHealUntil = Time.unscaledTime + Math.Max(0f, frame.healingSeconds);
        partyMedicineReadyAt = Time.unscaledTime + Math.Max(0f, frame.medicineCooldownSeconds);
        // Converts the Unix-seconds evac timestamp into Time.unscaledTime terms. An evac started
        // 10 s ago with unscaledTime at 500 gives 490; a value of 0 means no evac.
        evacAt = data.raid.evacAt > 0 ? Time.unscaledTime - (float)((DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - data.raid.evacAt) : 0f;
        var usage = frame.usage;
        if (usage != null)
        {
            localAmmo = usage.ammoSpent;
            localMed = usage.medSpent;
            localShots = usage.shots;
            localCasts = usage.casts;
            localHits = usage.hits;
            localGearUses.Clear();
            foreach (var item in usage.gearUses ?? Array.Empty<GearUse>())
                localGearUses[item.uid] = item.uses;
            // Removes from the bag only usage beyond what the raid already records. For example,
            // localAmmo 50 against ammoSpent 30 consumes 20.
            Consume(data.raid.bag, "ammo", Math.Max(0, localAmmo - data.raid.ammoSpent));
            Consume(data.raid.bag, "med", Math.Max(0, localMed - data.raid.medSpent));
        }
        // A pending loot request opens once a container for that victim appears in the raid.
        if (!string.IsNullOrEmpty(partyLootVictim))
        {
            var arrived = (data.raid.containers ?? Array.Empty<Container>()).FirstOrDefault(v => v.victim == partyLootVictim);
            if (arrived != null)
            {
                partyLootVictim = "";
                selectedContainer = arrived.id;
                modalPage = 0;
                lootOpen = true;
                DrawLoot();
            }
        }
        if (lootOpen)
            DrawLoot();
    }
    public void RefreshPartySettlement()
    {
        // Pumps a finished task before asking for settlement recovery.
        if (task != null && task.IsCompleted)
            Pump();
        RequestSettlementRecovery();
    }
    public void EndMatchedGear(string encoded)
    {
        // Spectators still in a room take the host path, which keeps the mode active.
        if (IcePartyGame.IsSpectatingHost && IcePartyClient.InRoom)
        {
            EndPartyHostGear(encoded);
            return;
        }
        // Teardown order: the queue and spectator state are dropped and the world is destroyed
        // before the new state is applied and accepted.
        task = null; commands.Clear(); spectatorRaid = null; spectatorOwner = 0; ModeActive = false; finishing = false; healing = false; evacAt = 0; readyRequested = false; DestroyWorld(); CloseLeave(); CloseLoot(); if (hud != null) hud.SetActive(false); if (resultScreen != null) ReleaseUi(resultScreen);
        if (!string.IsNullOrEmpty(encoded)) ApplyMatchState(encoded); IceSettlementPresentation.Accept(data);
        Util.CallMethod("OfflineBootstrap", "ExtractionSetActive", false);
    }
    /// <summary>
    /// Unlike EndMatchedGear, keeps ModeActive on and unpauses battle. It refreshes the spectator
    /// world and shows results, while only the bot queues are cleared.
    /// </summary>
    public void EndPartyHostGear(string encoded)
    {
        task = null;
        commands.Clear();
        botPending.Clear();
        botQueuedActions.Clear();
        botCheckpointsQueued = 0;
        if (!string.IsNullOrEmpty(encoded))
        {
            var parsed = JsonUtility.FromJson<State>(encoded);
            if (parsed.raid != null && string.IsNullOrEmpty(parsed.raid.id))
                parsed.raid = null;
            if (parsed.preparation != null && string.IsNullOrEmpty(parsed.preparation.id))
                parsed.preparation = null;
            data = parsed;
        }
        IceSettlementPresentation.Accept(data);
        ModeActive = true;
        finishing = false;
        healing = false;
        evacAt = 0;
        RefreshSpectatorWorld();
        CloseLoot();
        CloseLeave();
        if (hud != null) hud.SetActive(false);
        Battle.isPause = false;
        DrawResults();
    }
    public void RequestLeave(Action confirmed)
    {
        if (leaveScreen != null || finishing)
            return;
        // Waiting 5 s applies when any other player shares the local player's camp.
        var squadDelay = BattlePlayers.me != null && BattlePlayers.players_list.Any(v => v != BattlePlayers.me && v.animal.camp == BattlePlayers.me.animal.camp);
        leaveAction = confirmed;
        leaveConfirmAt = Time.unscaledTime + (squadDelay ? 5f : 0f);
        IcePcControls.StopMovement();
        healing = false;
        CancelEvac();
        leaveScreen = Box("LeaveConfirmation", canvasRoot.transform, 0, 0, 1600, 1000, "Common", "di3");
        leaveScreen.GetComponent<Image>().color = new Color(.02f, .04f, .08f, .94f);
        var card = Box("LeaveCard", leaveScreen.transform, 450, 285, 700, 390, "Common", "di2");
        Label(card.transform, IceLocalization.T("确认离开本局？"), 30, 25, 630, 55, 31, new Color(1, .86f, .42f), TextAnchor.UpperLeft);
        Label(card.transform, (squadDelay ? IceLocalization.T("队友仍在本局行动。\n") : "") + IceLocalization.T("主动离开会丢失全部随身装备、技能装置和物资，无法带回仓库。\n关闭游戏同样按主动离开处理。"), 30, 95, 640, 150, 25, new Color(.86f, .93f, 1), TextAnchor.UpperLeft);
        Btn("CancelLeave", card.transform, IceLocalization.T("继续战斗"), 30, 295, 290, 58, () => CloseLeave(), true);
        // The handler checks the delay again and copies leaveAction before CloseLeave clears it.
        leaveConfirm = Btn("ConfirmLeave", card.transform, IceLocalization.T("确认离开"), 360, 295, 310, 58, () => { if (Time.unscaledTime < leaveConfirmAt) return; var action = leaveAction; CloseLeave(); if (action != null) action(); }, false);
        leaveConfirmLabel = leaveConfirm.GetComponentInChildren<Text>();
        UpdateLeave();
    }
    void UpdateLeave()
    {
        if (leaveScreen == null || leaveConfirm == null) return;
        // Rounding up shows 1 second while any fraction remains, for example 0.2 s shows 1.
        var seconds = Math.Max(0, Mathf.CeilToInt(leaveConfirmAt - Time.unscaledTime));
        leaveConfirm.interactable = seconds == 0;
        leaveConfirmLabel.text = seconds > 0 ? IceLocalization.T("确认离开（") + seconds + IceLocalization.T("秒）") : IceLocalization.T("确认离开 · 全部丢失");
    }
    void CloseLeave() { if (leaveScreen != null) ReleaseUi(leaveScreen); leaveScreen = null; leaveConfirm = null; leaveConfirmLabel = null; leaveAction = null; }
    /// <summary>
    /// Checkpoints are only queued for an active raid outside the server worker. The request is
    /// passed as a factory to Enqueue.
    /// </summary>
    void Checkpoint() { if (!IceServerWorker.Active && data != null && data.raid != null && data.raid.status == "active") Enqueue(() => CheckpointRequest(), null, false); }
}
