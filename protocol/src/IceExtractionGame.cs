/*
 * Runs the extraction raid mode as a single MonoBehaviour instance that the static properties
 * reach through Instance. It queues server requests as commands and sends them one at a time from
 * Pump. Each reply is applied to `data`, to the party world, or to an inventory read. Every
 * command records the account session generation and user, so replies that arrive after an account
 * change are dropped. It also captures and watches a "closed prepared" settlement receipt
 * recovery, holds the static gates that block original UI input, and keeps the local preparation
 * plan used before a raid.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Threading.Tasks;

public sealed partial class IceExtractionGame : MonoBehaviour {
    /// <summary>
    /// These fields, with the closedPreparedRaid, Room, Ticket and User strings set beside them,
    /// form the snapshot that EnsureClosedPreparedRecovery captures. ClosedPreparedCurrent compares
    /// each of them to live state, so any change ends the recovery.
    /// </summary>
    private int closedPreparedGeneration;
    private int closedPreparedAttempt;
    /// <summary>
    /// An unscaled-time deadline set by RestartClosedPreparedReadWindow. Once it has passed,
    /// AllowClosedPreparedRead pauses recovery reads.
    /// </summary>
    private float closedPreparedReadUntil;
    private bool closedPreparedPaused;
    public static IceExtractionGame Instance;
    public IceExtractionGame.State data;
    private bool boxPlacementReady;
    private bool partyMapReady;
    private bool applyingReply;
    private Text lootSummary;
    private Text supplySummary;
    private Text supplyLocation;
    private Button supplyAmmo;
    private Button supplyMedicine;
    private bool partySettlementRequested;
    private IceExtractionGame.Raid spectatorRaid;
    private int spectatorOwner;
    private GameObject quoteScreen;
    private GameObject leaveScreen;
    private Button leaveConfirm;
    private Text leaveConfirmLabel;
    private float leaveConfirmAt;
    private Action leaveAction;
    private int armorRegenTick;
    private float armorRegenFraction;
    /// <summary>
    /// The reply of the command at the head of the queue; null means nothing is in flight. Pump
    /// polls it and clears it before it handles the result.
    /// </summary>
    private Task<string> task;
    private GameObject canvasRoot;
    private GameObject entry;
    private GameObject screen;
    private GameObject hud;
    private GameObject lootScreen;
    private GameObject resultScreen;
    private Text status;
    private Text raidLabel;
    private Text hudLabel;
    private Text toast;
    private Text bagCount;
    private Text medicineCount;
    private Text routeDetail;
    private Text interactionLabel;
    private Text shopStatus;
    private Text evacButtonText;
    private Text worldEvacTitle;
    private Text worldEvacDetail;
    private Text tooltipTitle;
    private Text tooltipBody;
    private GameObject evacMarker;
    private GameObject worldEvacLabel;
    private GameObject actionTooltip;
    private Button evacButton;
    private GameObject evacuationRoute;
    private GameObject evacuationPeek;
    private float evacuationTipUntil;
    private float nextBotSync;
    private float nextBotAction;
    private float nextHudAt;
    private int botCheckpointsQueued;
    private Font font;
    private float noticeUntil;
    /// <summary>
    /// Pump starts no new send before this unscaled time. Retry backoff moves it forward, and a
    /// session reset or a cancelled head read sets it back to 0.
    /// </summary>
    private float nextPump;
    private float checkpointAt;
    private float healAt;
    private float medReadyAt;
    private float evacAt;
    private float lastHitAt;
    private float partyHealUntil;
    private float partyMedicineReadyAt;
    private Vector3 evacPoint;
    private Vector3 startPoint;
    private Vector3 healPoint;
    private Vector3 evacStartPoint;
    private int localAmmo;
    private int localMed;
    private int localShots;
    private int localCasts;
    private int localHits;
    private int hpBefore;
    private bool open;
    private bool lootOpen;
    private bool finishing;
    private bool healing;
    private bool readyRequested;
    private bool worldCreated;
    private bool borrowAmmo;
    private int preparedRole;
    private int planRevision;
    private int modalPage;
    private int page;
    private int preparationFilter;
    private float pendingDropAt;
    private int pendingDropSequence;
    private GameObject dropConfirmScreen;
    /// <summary>
    /// When settlementReadClosedPrepared is set, this read belongs to the closed prepared recovery,
    /// and EnsureClosedPreparedRecovery drops it once that recovery is no longer current.
    /// </summary>
    private Task<string> settlementRead;
    private bool settlementReadClosedPrepared;
    private float settlementReadAt;
    private int settlementReadGeneration;
    private int settlementReadFailures;
    private Action settlementAfterReceipt;
    private int settlementAfterGeneration;
    private int settlementRejectedGeneration;
    private bool settlementRejectedCloseRequested;
    private int automationSaleCount;
    private Request confirmedAutomationSale;
    /// <summary>
    /// True only when all of these hold: the session and user match the recorded ones, the room is
    /// closed with no readyAt, the raid is reserved and has an id, and the ticket is the one used
    /// by the current automation load. The ticket's room and raid must match, and it must be
    /// unfinished or finished with "load_failure". The settlement presentation must show this raid,
    /// and the local member must be on it. The out values are set even on false, so callers read
    /// them only after true.
    /// </summary>
    private bool ClosedPreparedIdentity(out IcePartyClient.RoomState room, out IceMatchmaking.Ticket ticket) {
        room = IcePartyClient.ActiveRoom;
        ticket = IceMatchmaking.Instance == null || IceMatchmaking.Instance.Data == null ? null : IceMatchmaking.Instance.Data.ticket;
        int selfPlayerId = room == null ? 0 : room.selfPlayerId;
        return accountGeneration == IcePcAccountStore.SessionGeneration && lastUser == IcePcAccountStore.CurrentUsername && !String.IsNullOrEmpty(IcePcAccountStore.CurrentUsername) && room != null && room.phase == "closed" && room.readyAt <= 0 && data != null && data.raid != null && data.raid.status == "reserved" && !String.IsNullOrEmpty(data.raid.id) && ticket != null && IceMatchmaking.Instance.AutomationLoadAttempt > 0 && !String.IsNullOrEmpty(ticket.id) && ticket.id == IceMatchmaking.Instance.AutomationLoadTicketId && ticket.roomId == room.id && ticket.raidId == data.raid.id && (ticket.status != "finished" || ticket.outcome == "load_failure") && IceSettlementPresentation.RaidId == data.raid.id && (room.members ?? new IcePartyClient.Member[0]).Any(v => v.playerId == selfPlayerId && v.raidId == data.raid.id);
    }
    /// <summary>
    /// An empty closedPreparedRaid means no snapshot exists. Because ClosedPreparedIdentity is
    /// checked first, room, data.raid and ticket are non-null by the time they are compared.
    /// </summary>
    private bool ClosedPreparedCurrent() {
        IcePartyClient.RoomState room;
        IceMatchmaking.Ticket ticket;
        return closedPreparedRaid.Length > 0 && closedPreparedGeneration == IcePcAccountStore.SessionGeneration && closedPreparedUser == IcePcAccountStore.CurrentUsername && ClosedPreparedIdentity(out room, out ticket) && room.id == closedPreparedRoom && data.raid.id == closedPreparedRaid && ticket.id == closedPreparedTicket && IceMatchmaking.Instance.AutomationLoadAttempt == closedPreparedAttempt;
    }
    /// <summary>
    /// Recovery stays pending until the settlement presentation is confirmed.
    /// </summary>
    public bool ClosedPreparedRecoveryPending { get { return ClosedPreparedCurrent() && !IceSettlementPresentation.Confirmed; } }
    public bool ClosedPreparedRecoveryPaused { get { return ClosedPreparedRecoveryPending && closedPreparedPaused; } }
    /// <summary>
    /// Runs in two phases. It first tears down a snapshot that no longer matches live state, then
    /// captures a new one when conditions allow. While a snapshot is current, the early return
    /// keeps it from being recaptured.
    /// </summary>
    public void EnsureClosedPreparedRecovery() {
        if (closedPreparedRaid.Length > 0 && !ClosedPreparedCurrent()) {
            // Only a read started for this recovery is dropped; an ordinary settlement read is
            // left alone.
            if (settlementReadClosedPrepared) {
                settlementRead = null;
                settlementReadClosedPrepared = false;
            }
            // Hides the settlement screen only when it still belongs to the same account and raid
            // and is unconfirmed. A confirmed result, or another account's screen, stays visible.
            if (closedPreparedGeneration == IcePcAccountStore.SessionGeneration && closedPreparedUser == IcePcAccountStore.CurrentUsername && !IceSettlementPresentation.Confirmed && IceSettlementPresentation.RaidId == closedPreparedRaid)
                IceSettlementPresentation.Hide();
            // Resetting to "" rather than null is what marks no recovery, and the Length checks
            // depend on it.
            closedPreparedRaid = closedPreparedRoom = closedPreparedTicket = closedPreparedUser = "";
            closedPreparedPaused = false;
        }
        // Capture waits until no snapshot exists, nothing is confirmed, battle presentation is
        // ready, and the map has finished loading.
        if (closedPreparedRaid.Length > 0 || IceSettlementPresentation.Confirmed || !IcePcGame.BattlePresentationReady || AppFacade._instance == null || AppFacade._instance.MapManager.IsLoading()) return;
        IcePartyClient.RoomState room;
        IceMatchmaking.Ticket ticket;
        if (!ClosedPreparedIdentity(out room, out ticket)) return;
        closedPreparedRoom = room.id;
        closedPreparedRaid = data.raid.id;
        closedPreparedTicket = ticket.id;
        closedPreparedUser = IcePcAccountStore.CurrentUsername;
        closedPreparedGeneration = IcePcAccountStore.SessionGeneration;
        closedPreparedAttempt = IceMatchmaking.Instance.AutomationLoadAttempt;
        // The snapshot is stored before the request, so checks made during the request already see
        // this recovery as current.
        RequestSettlementRecovery();
        Debug.Log("ICE_CLOSED_PREPARED_RECEIPT_RECOVERY");
    }
    /// <summary>
    /// Unpauses and gives another 120 seconds. For example, a call at unscaled time 30 allows reads
    /// until 150.
    /// </summary>
    private void RestartClosedPreparedReadWindow() {
        if (!ClosedPreparedCurrent()) return;
        closedPreparedPaused = false;
        closedPreparedReadUntil = Time.unscaledTime + 120f;
    }
    /// <summary>
    /// Does nothing unless recovery is both current and paused; RequestSettlementRecovery then
    /// restarts it.
    /// </summary>
    public void ResumeClosedPreparedRecovery() {
        if (!ClosedPreparedRecoveryPaused) return;
        RequestSettlementRecovery();
    }
    /// <summary>
    /// Reads unrelated to a current recovery are always allowed. With readUntil at 150, a call at
    /// 151 pauses and shows the failure once, because later calls find it already paused, and
    /// returns false.
    /// </summary>
    private bool AllowClosedPreparedRead() {
        if (!ClosedPreparedCurrent()) return true;
        if (!closedPreparedPaused && Time.unscaledTime >= closedPreparedReadUntil) {
            closedPreparedPaused = true;
            IceSettlementPresentation.Failed("The loading result is still unconfirmed. Check the connection, then choose Check again or resume the tool.");
            Debug.Log("ICE_CLOSED_PREPARED_RECEIPT_PAUSED timeout");
        }
        return !closedPreparedPaused;
    }
    /// <summary>
    /// Pauses only on codes from 1 to 499 other than 408 and 429. For example, 403 pauses, while 0,
    /// 408, 429 and 503 leave reads running.
    /// </summary>
    private void RejectClosedPreparedRead(int code) {
        if (!ClosedPreparedCurrent() || code <= 0 || code >= 500 || code == 408 || code == 429) return;
        closedPreparedPaused = true;
        Debug.Log("ICE_CLOSED_PREPARED_RECEIPT_PAUSED rejected=" + code);
    }
    public static bool ModeActive { get; private set; }
    /// <summary>
    /// An empty modeId counts as an extraction raid.
    /// </summary>
    public static bool IsExtractionRaid {
        get {
            return ModeActive && Instance != null && Instance.data != null && Instance.WorldRaid != null && (String.IsNullOrEmpty(Instance.WorldRaid.modeId) || Instance.WorldRaid.modeId == "extraction");
        }
    }
    /// <summary>
    /// True while any menu, loot view or leave screen is open, while a settlement is finishing,
    /// after a party world finish, or while the mode is active without an active raid, including
    /// when data is null.
    /// </summary>
    public static bool Blocking {
        get { return Instance != null && (Instance.open || IcePartyWorld.LocalFinished || Instance.lootOpen || Instance.leaveScreen != null || Instance.finishing || ModeActive && (Instance.data == null || Instance.data.raid == null || Instance.data.raid.status != "active")); }
    }
    /// <summary>
    /// Unlike Blocking, a visible settlement presentation lets original UI input through, unless
    /// the menu, loot view or leave screen is open.
    /// </summary>
    public static bool BlocksOriginalUiInput {
        get { return Instance != null && (Instance.open || Instance.lootOpen || Instance.leaveScreen != null || Blocking && !IceSettlementPresentation.Visible); }
    }
    public int PreparationBuildCount { get; private set; }
    public int LootBuildCount { get; private set; }
    public int RegisteredButtonCount { get { return buttons.Count; } }
    private bool WorldAuthority { get { return IceServerWorker.Active || IcePartyGame.IsSpectatingHost; } }
    /// <summary>
    /// A server worker uses the party world raid and falls back to its own raid only while the room
    /// is not ready. A spectating host uses spectatorRaid, and everyone else uses data.raid.
    /// </summary>
    private IceExtractionGame.Raid WorldRaid {
        get {
            if (IceServerWorker.Active) return IcePartyGame.WorldRaid ?? (IcePartyGame.RoomReady || data == null ? null : data.raid);
            return IcePartyGame.IsSpectatingHost ? spectatorRaid : data == null ? null : data.raid;
        }
    }
    public string BoxPlacementNavigation { get; private set; }
    /// <summary>
    /// Counts from the later of the raid's and the room's readyAt, in Unix seconds. For example,
    /// raid 1000, room 1010 and now 1130 give 120. It returns 0 without a ready raid.
    /// </summary>
    private double ElapsedSeconds {
        get { if (WorldRaid == null || WorldRaid.readyAt <= 0) return 0; double start = WorldRaid.readyAt; var room = IcePartyClient.ActiveRoom; if (room != null && room.readyAt > 0) start = Math.Max(start, room.readyAt); return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - start; }
    }
    private float elapsed { get { return (float)ElapsedSeconds; } }
    /// <summary>
    /// Quiet background commands do not count as busy.
    /// </summary>
    public bool Busy { get { return commands.Any(v => !v.quiet); } }
    public bool PendingLocalCommands {
        get { return IceLocalRaidLedger.Active && (task != null || commands.Count > 0); }
    }
    /// <summary>
    /// The state read queues behind every command already waiting, so done runs after their
    /// replies. It runs only if that read succeeds, because rejections call just always.
    /// </summary>
    public void AfterLocalCommands(Action done) {
        EnqueueQuiet(() => new IceExtractionGame.Request { action = "state" }, done);
    }
    /// <summary>
    /// Each money stack with a cashValue of 0 or less counts as 50 per unit. For example, qty 3
    /// gives 150. A spectating host always reports 0.
    /// </summary>
    public static int CarriedMoney { get {
        return ActiveRaid && !IcePartyGame.IsSpectatingHost ? Instance.data.raid.bag.Where(v => v.id == "money" || v.id == "super_money").Sum(v => (v.cashValue > 0 ? v.cashValue : 50) * v.qty) : 0;
    } }
    public static bool ActiveRaid { get { return ModeActive && Instance != null && Instance.data != null && Instance.WorldRaid != null && Instance.WorldRaid.status == "active" && !Instance.finishing; } }
    /// <summary>
    /// Extraction opens once 120 elapsed seconds have passed.
    /// </summary>
    public bool ExtractionOpen { get { return ActiveRaid && IsExtractionRaid && ElapsedSeconds >= 120; } }
    private void Awake() { Instance = this; font = IceLocalization.UiFont; }
    private void Start() { BuildRoot(); }
    /// <summary>
    /// First throws when the catalog lacks the id, unlike GearDefinition, which returns null.
    /// </summary>
    private IceExtractionGame.Definition Def(string id) { return data.catalog.First(v => v.id == id); }
    /// <summary>
    /// Falls back to 100 for a null item or a non-positive maxDurability.
    /// </summary>
    public static int MaxDurability(IceExtractionGame.Item item) {
        return item == null || item.maxDurability <= 0 ? 100 : item.maxDurability;
    }
    private IceExtractionGame.Definition GearDefinition(IceExtractionGame.Item item) {
        return item != null && data != null && data.catalog != null ? data.catalog.FirstOrDefault(v => v.id == item.id) : null;
    }
    /// <summary>
    /// The notice lasts 5 unscaled seconds and is mirrored to the status text when it exists.
    /// </summary>
    private void Tell(string message) { message = IceLocalization.T(message); notice = message; noticeUntil = Time.unscaledTime + 5; Debug.Log("ICE_EXTRACTION_NOTICE " + message); if (status != null) status.text = message; }
    public void ClearRevokedSession() { EnsureAccountSession(); }
    /// <summary>
    /// Compares the stored generation and user with the account store. When the stored generation
    /// was negative, the first call only records the values. Any later change discards all raid
    /// state, the queue, the in-flight task and the UI.
    /// </summary>
    private void EnsureAccountSession() {
        int generation = IcePcAccountStore.SessionGeneration; string username = IcePcAccountStore.CurrentUsername;
        if (accountGeneration == generation && lastUser == username) return;
        bool hadAccount = accountGeneration >= 0; accountGeneration = generation; lastUser = username;
        if (!hadAccount) return;
        // Clearing task abandons the in-flight reply. Pump would also drop it, because the
        // command's generation no longer matches.
        task = null; commands.Clear(); nextPump = 0; data = null; confirmedPreparation = ""; partySettlementRequested = false; ModeActive = false; finishing = false; healing = false; readyRequested = false; spectatorRaid = null; spectatorOwner = 0;
        localAmmo = localMed = localShots = localCasts = localHits = 0; localGearUses.Clear(); gear.Clear(); supplies.Clear(); IceLocalRaidLedger.Reset();
        DestroyWorld(); CloseLoot(); CloseLeave(); open = false; DestroyScreen();
        IceSettlementPresentation.Begin(null);
        if (hud != null) hud.SetActive(false);
        if (resultScreen != null) { ReleaseUi(resultScreen); resultScreen = null; }
    }
    public void Enqueue(IceExtractionGame.Request request, Action done = null, bool applyProfile = false) { Enqueue(() => request, done, applyProfile); }
    /// <summary>
    /// Queues a state read with no callbacks and returns a tracker. Pump marks it Started when sent
    /// and Transient on a retryable failure, then fills Success, Code and Reason when it completes.
    /// </summary>
    public IceExtractionGame.InventoryRead BeginInventoryRead() {
        EnsureAccountSession(); var read = new IceExtractionGame.InventoryRead();
        commands.Enqueue(new Command { build = () => new IceExtractionGame.Request { action = "state" }, key = Guid.NewGuid().ToString("N"), generation = accountGeneration, user = lastUser, inventoryRead = read });
        return read;
    }
    /// <summary>
    /// If the read is at the head, its in-flight reply is discarded and nextPump is reset, so the
    /// next command is not held back by backoff. The queue is rebuilt in its original order without
    /// this read's commands.
    /// </summary>
    public void CancelInventoryRead(IceExtractionGame.InventoryRead read) {
        if (read == null || read.Completed) return;
        if (commands.Count > 0 && commands.Peek().inventoryRead == read) { task = null; nextPump = 0; }
        var queued = commands.ToArray(); commands.Clear();
        foreach (Command value in queued) if (value.inventoryRead != read) commands.Enqueue(value);
        read.Cancelled = true; read.Completed = true;
    }
    /// <summary>
    /// Later completions are ignored, so a cancelled or finished read keeps its first result.
    /// </summary>
    private static void CompleteInventoryRead(Command command, bool success, int code, string reason) {
        var read = command.inventoryRead; if (read == null || read.Completed) return;
        read.Success = success; read.Code = code; read.Reason = reason ?? ""; read.Completed = true;
    }
    /// <summary>
    /// Each command gets a fresh 32-hex-digit key and captures the session. Retries reuse the same
    /// payload and key, which FreezeExtractionRequest binds together.
    /// </summary>
    private void Enqueue(Func<IceExtractionGame.Request> build, Action done = null, bool profile = false) { EnsureAccountSession(); commands.Enqueue(new Command { build = build, done = done, profile = profile, key = Guid.NewGuid().ToString("N"), generation = accountGeneration, user = lastUser }); }
    private void EnqueueQuiet(Func<IceExtractionGame.Request> build, Action done = null, Action always = null) { EnsureAccountSession(); commands.Enqueue(new Command { build = build, done = done, always = always, quiet = true, key = Guid.NewGuid().ToString("N"), generation = accountGeneration, user = lastUser }); }
    /// <summary>
    /// Only these actions are sent to the party world, and only when this side has world authority.
    /// </summary>
    private static bool WorldAction(string action) { return action == "loot" || action == "bot_checkpoint" || action == "bot_search" || action == "bot_evac_start" || action == "bot_evac_cancel" || action == "bot_extract"; }
    private void RefreshSpectatorWorld() {
        if (!WorldAuthority) { return; }
        spectatorOwner = IcePartyGame.WorldOwnerId;
        spectatorRaid = IcePartyGame.WorldRaid;
    }
    /// <summary>
    /// First handles a finished task, then may start the next command; at most one request is in
    /// flight. A faulted task yields a null raw reply and is treated like a timeout.
    /// </summary>
    private void Pump() {
        EnsureAccountSession();
        if (task != null && task.IsCompleted) {
            string raw = task.IsFaulted ? null : task.Result; task = null;
            Reply firstReply = null;
            try { if (raw != null) firstReply = JsonUtility.FromJson<Reply>(raw); } catch (Exception) { }
            // The queue may have been emptied by a session reset or a cancel, so the reply has no
            // owner.
            if (commands.Count == 0) return;
            // For transient failures (no parse, negative code, 408, 429 or 5xx), the head command
            // stays queued and is retried after 2 << min(4, retries) seconds, capped at 30. That
            // gives 2, 4, 8, 16, then 30 seconds.
            if (firstReply == null || firstReply.code < 0 || firstReply.code == 408 || firstReply.code == 429 || firstReply.code >= 500) {
                var wait = commands.Peek();
                var waitingRead = wait.inventoryRead;
                if (waitingRead != null) {
                    waitingRead.Transient = true; waitingRead.Code = firstReply == null ? 0 : firstReply.code;
                }
                if (finishing || partySettlementRequested) IceSettlementPresentation.Failed(IceLocalization.T("连接暂时中断，正在重试同一笔结算。"));
                if (!commands.Peek().quiet) Tell(IceLocalization.T("服务暂时未响应，正在重试同一笔操作；不要重复点击。")); else Debug.LogWarning("ICE_WORLD_SYNC_RETRY");
                nextPump = Time.unscaledTime + Math.Min(30, 2 << Math.Min(4, wait.retries++));
                return;
            }
            // Dequeued before the session check, so a stale command is dropped without any
            // callbacks. A reply naming another user is dropped the same way.
            Command command = commands.Dequeue();
            if (command.generation != IcePcAccountStore.SessionGeneration || command.user != IcePcAccountStore.CurrentUsername || (!String.IsNullOrEmpty(firstReply.username) && firstReply.username != command.user)) return;
            // The action is parsed back from the frozen payload, since the builder may not give
            // the same request again.
            Request request = JsonUtility.FromJson<Request>(command.payload);
            if (!firstReply.ok) {
                CompleteInventoryRead(command, false, firstReply.code, String.IsNullOrEmpty(firstReply.machineCode) ? firstReply.errorCode : firstReply.machineCode);
                // A world command rejected after the world owner changed gets a cleared payload
                // and a new key. It is moved back to the front so it is rebuilt for the new owner.
                if (command.world && WorldAuthority && IcePartyGame.WorldOwnerId > 0 && IcePartyGame.WorldOwnerId != command.owner) {
                    command.payload = null; command.key = Guid.NewGuid().ToString("N");
                    var waiting = commands.ToArray(); commands.Clear(); commands.Enqueue(command);
                    foreach (Command value in waiting) commands.Enqueue(value);
                    return;
                }
                if (!command.quiet) Tell(firstReply.message); else Debug.LogWarning("ICE_WORLD_SYNC_REJECT " + request.action + " " + firstReply.message);
                if (command.always != null) command.always();
                // A rejected finish clears finishing, records the rejection, shows the failure and
                // starts settlement recovery.
                if (request.action == "finish") { finishing = false; RecordSettlementRejection(request.outcome, firstReply.code, request.raidId); IceSettlementPresentation.Failed(firstReply.message); RequestSettlementRecovery(); }
                if (request.action == "state" && partySettlementRequested) { partySettlementRequested = false; IceSettlementPresentation.Failed(firstReply.message); }
                // A rejected begin or prepare invalidates the confirmed plan, so IsPrepared turns
                // false.
                if (request.action == "begin" || request.action == "prepare") confirmedPreparation = "";
                if (open) DrawScreen(); if (lootOpen) DrawLoot();
                return;
            }
            // World replies update the party world and bots, never this account's data.
            if (command.world) {
                IcePartyGame.AcceptWorldReply(command.owner, raw);
                RefreshSpectatorWorld();
                ReconcileBots();
            }
            else {
                // Replies produced by the local ledger are not forwarded to the account store.
                if (!command.local) IcePcAccountStore.AcceptExtraction(raw);
                if (!String.IsNullOrEmpty(firstReply.extraction)) {
                    State loaded = JsonUtility.FromJson<State>(firstReply.extraction);
                    // JsonUtility fills nested objects instead of leaving them null, so an empty
                    // id is treated as absent.
                    if (loaded.raid != null && String.IsNullOrEmpty(loaded.raid.id)) loaded.raid = null;
                    if (loaded.preparation != null && String.IsNullOrEmpty(loaded.preparation.id)) loaded.preparation = null;
                    // Local spent counters can run ahead of the server during the same raid. The
                    // difference is removed from the incoming bag, so spent items do not reappear.
                    // For example, local ammo 30 against server 20 removes 10.
                    if (ModeActive && loaded.raid != null && data != null && data.raid != null && loaded.raid.id == data.raid.id) {
                        int ammoUsed = Math.Max(0, localAmmo - loaded.raid.ammoSpent);
                        int medUsed = Math.Max(0, localMed - loaded.raid.medSpent);
                        Consume(loaded.raid.bag, "ammo", ammoUsed);
                        Consume(loaded.raid.bag, "med", medUsed);
                    }
                    else if (!ModeActive) { localAmmo = loaded.raid == null ? 0 : loaded.raid.ammoSpent; localMed = loaded.raid == null ? 0 : loaded.raid.medSpent; localShots = loaded.raid == null ? 0 : loaded.raid.shots; localCasts = loaded.raid == null ? 0 : loaded.raid.casts; localHits = loaded.raid == null ? 0 : loaded.raid.hits; }
                    data = loaded;
                    ReconcileBots();
                    // The host shares its raid with the room after each state reply.
                    if (IcePartyClient.IsHost && loaded.raid != null) IcePartyGame.ShareWorldState(loaded.raid);
                }
                // Only commands queued with the profile flag pass the raw reply to
                // OfflineBootstrap.
                if (command.profile && !command.local) Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", raw);
                if (!command.local && !String.IsNullOrEmpty(firstReply.extraction)) IceSettlementPresentation.Accept(data);
            }
            // An inventory read succeeds only when the reply carried an extraction state.
            CompleteInventoryRead(command, !String.IsNullOrEmpty(firstReply.extraction) && data != null, firstReply.code, "");
            // applyingReply is true only while callbacks run and is reset even if a callback
            // throws.
            applyingReply = true;
            try { if (command.done != null) command.done(); if (command.always != null) command.always(); }
            finally { applyingReply = false; }
            if (open) DrawScreen(); if (lootOpen) DrawLoot();
        }
        // Sends nothing while a task is in flight or before nextPump.
        if (task == null && commands.Count > 0 && Time.unscaledTime >= nextPump) {
            var command = commands.Peek(); if (command.inventoryRead != null) command.inventoryRead.Started = true;
            // The request is built once; retries reuse the same payload.
            if (command.payload == null) {
                var request = command.build();
                command.world = WorldAuthority && WorldAction(request.action);
                if (command.world) {
                    RefreshSpectatorWorld();
                    // Without a spectated world to target, the command is dropped and only always
                    // runs.
                    if (spectatorRaid == null || spectatorOwner <= 0) { commands.Dequeue(); if (command.always != null) command.always(); return; }
                    command.owner = spectatorOwner; request.raidId = spectatorRaid.id;
                }
                command.payload = JsonUtility.ToJson(request);
            }
            if (command.world) {
                // World commands need this client to be host in a room; otherwise they are
                // dropped.
                if (!IcePartyClient.InRoom || !IcePartyClient.IsHost) { commands.Dequeue(); if (command.always != null) command.always(); return; }
                // The callback result is bridged into a task, so the same polling in Pump handles
                // it.
                var completion = new TaskCompletionSource<string>();
                task = completion.Task;
                IcePartyClient.SendEquipment(command.owner, command.payload, json => completion.TrySetResult(json), 0);
                return;
            }
            // Inside a room with the local ledger active, finish goes to SettleLocalMember. Other
            // actions run through the ledger immediately, and anything it refuses is dropped with
            // a notice.
            if (IceLocalRaidLedger.Active && IcePartyClient.InRoom) {
                Request localRequest = JsonUtility.FromJson<Request>(command.payload);
                if (localRequest.action == "finish") {
                    var completion = new TaskCompletionSource<string>();
                    task = completion.Task;
                    IcePartyClient.SettleLocalMember(IcePartyClient.ActiveRoom.selfPlayerId, localRequest.outcome, localRequest.combatStats, null, json => completion.TrySetResult(json));
                    return;
                }
                string localReply;
                if (IceLocalRaidLedger.TryExecute(IcePartyClient.ActiveRoom.selfPlayerId, localRequest, out localReply)) {
                    command.local = true;
                    task = Task.FromResult(localReply);
                    return;
                }
                commands.Dequeue();
                if (command.always != null) command.always();
                Tell(IceLocalization.T("当前对局不支持该物资操作，请返回大厅处理。"));
                return;
            }
            // The frozen send is created once, so every retry resends the identical request.
            if (command.send == null) command.send = IcePcAccountStore.FreezeExtractionRequest(command.payload, command.key);
            // Runs on the thread pool; the result is read later by Pump.
            task = Task.Run(command.send);
        }
    }
    /// <summary>
    /// Opens only in lobby mode when the trade and support panels are closed. It draws at once,
    /// then restores the plan and redraws when the state reply arrives.
    /// </summary>
    public void Open() { EnsureAccountSession(); if (IcePcGame.Mode != IcePcGame.PcMode.Lobby || open || IceTradePanel.IsOpen || IceSupportPanel.IsOpen) return; Util.CallMethod("SignPanel", "ClosePanel"); IcePcGame.SetOriginalUiInput(false); open = true; page = 0; Enqueue(new IceExtractionGame.Request { action = "state" }, () => { RestorePlan(); DrawScreen(); }); DrawScreen(); }
    /// <summary>
    /// Page 1 is forced even when the menu was already open.
    /// </summary>
    public void OpenSkillPreparation(string itemId) {
        focusedItem = itemId;
        if (!open) Open();
        page = 1; notice = IceLocalization.T("购买技能装置后，在出发备战中装备到对应 Q / W / E / R 槽。"); DrawScreen();
    }
    /// <summary>
    /// Falls back to role 1001 when OfflineBootstrap returns nothing.
    /// </summary>
    private int CurrentRole() { object[] value = Util.CallMethod("OfflineBootstrap", "GetSelectedRole"); return value == null || value.Length == 0 ? 1001 : Convert.ToInt32(value[0]); }
    /// <summary>
    /// Every plan change bumps planRevision and clears the confirmation.
    /// </summary>
    private void PrunePlan() {
        planRevision++;
        gear.Clear(); supplies.Clear(); borrowAmmo = false; confirmedPreparation = "";
    }
    /// <summary>
    /// Loaned gear is restored as an empty slot value. The current role is captured so IsPrepared
    /// fails after a role switch.
    /// </summary>
    private void RestorePlan() {
        PrunePlan();
        var plan = data.preparation; if (plan == null) return;
        foreach (GearPick pick in plan.equipment) gear[pick.slot] = pick.loan ? "" : pick.uid;
        foreach (SupplyPick pick in plan.supplies) supplies[pick.uid] = pick.count;
        borrowAmmo = plan.borrowAmmo;
        confirmedPreparation = plan.id; preparedRole = CurrentRole();
    }
    private void PlanChanged() { planRevision++; confirmedPreparation = ""; notice = IceLocalization.T("配置已更改，请重新确认备战。"); DrawScreen(); }
    /// <summary>
    /// Requires the server plan to be the confirmed one, unexpired in Unix seconds, and made for
    /// the current role.
    /// </summary>
    private bool IsPrepared { get {
        return data != null && data.preparation != null && data.preparation.id == confirmedPreparation && data.preparation.expiresAt > (DateTime.UtcNow - new DateTime(1970,1,1)).TotalSeconds && preparedRole == CurrentRole();
    } }
    /// <summary>
    /// Borrowing adds 80, plus each planned count whose uid is an ammo item. For example, borrowing
    /// with stacks of 30 and 20 gives 130.
    /// </summary>
    private int PlannedAmmo() { return (borrowAmmo ? 80 : 0) + supplies.Where(v => v.Value > 0 && data.inventory.Any(e => e.uid == v.Key && e.id == "ammo")).Sum(v => v.Value); }
    /// <summary>
    /// Returns 0 without a "背包" slot. An empty or unknown uid falls back to the "bag" definition,
    /// and Def throws if that is missing.
    /// </summary>
    private int PlannedCapacity() { string selected; if (!gear.TryGetValue("背包", out selected)) return 0; var item = data.inventory.FirstOrDefault(v => v.uid == selected); return Def(item == null ? "bag" : item.id).capacity; }
}
