/*
 * Runs a client for a remote match service: it queues requests, applies the replies to shared
 * match state, and draws a screen for choosing a mode and waiting in the queue. Public actions
 * such as Open, QueueExtraction, Cancel and FinishClassic call Send, which only enqueues a Work
 * item. Each frame, Update calls Pump. Pump runs the head item on a background Task, then parses
 * the Reply, updates Data, routes the nested JSON to other systems, runs the item's callback and
 * redraws. While a ticket waits, Update polls state, and TryLaunch sends one launch once the
 * ticket is ready. All state is cleared when the account user or session generation changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake registers the component as the static Instance. Static helpers such as IsOpen and
/// ClientHostedLobby read it and fall back when it is null.
/// </summary>
public sealed class IceMatchmaking : MonoBehaviour
{
    /// <summary>
    /// Rule for one mode, read through JsonUtility. Draw finds it by id and uses enabled, minLevel,
    /// teamSize and usesLoadout to set labels and decide whether the primary button can be pressed.
    /// </summary>
    [Serializable] public sealed class ModeRule { public string id, name, description, botDifficulty; public int legacyMode, teamSize, minLevel, teamCount, totalPlayers, fillDelaySeconds, maxWaitSeconds, readyTimeoutSeconds; public bool enabled, usesLoadout, botFill; }
    /// <summary>
    /// ClientHostedLobby compares simulationOwner with "service" to choose between the matched flow
    /// and the client-hosted flow.
    /// </summary>
    [Serializable] public sealed class Configuration { public int version, humanPlayers; public bool simulation; public string simulationOwner; public ModeRule[] modes; }
    /// <summary>
    /// RewardText displays gold, experience and cupDelta; cupBefore and cup are carried but not
    /// shown here.
    /// </summary>
    [Serializable] public sealed class Reward { public int gold, experience, cupBefore, cup, cupDelta; }
    /// <summary>
    /// Snapshot of one player's result, built by CaptureStats.
    /// </summary>
    [Serializable] public sealed class CombatStats {
        public int rank, placement, score, kills, streak, deaths;
    }
    /// <summary>
    /// Ticket statuses this code checks are waiting, ready, started, expired and finished. Pump
    /// turns a ticket with an empty id into null. A non-empty roomId makes TryLaunch leave
    /// launching to the party flow.
    /// </summary>
    [Serializable] public sealed class Ticket
    {
        public string id, status, modeId, reason, raidId, roomId, outcome, queueKind, simulationOwner;
        public int legacyMode, seed, teamSize, totalTeams, totalPlayers, humanCount, botCount, allyBotCount, enemyBotCount, durationSeconds, rank, kills, selfCamp;
        public bool fillTeam, simulation; public double createdAt, readyAt, expiresAt;
        public IceLocalModes.RosterSlot[] roster; public Reward reward;
    }

    /// <summary>
    /// Assigned in Awake, so a later instance replaces an earlier one.
    /// </summary>
    public static IceMatchmaking Instance;

    /// <summary>
    /// A null actor gives rank 1, placement 1 and zero counts. In team modes rank is the camp's
    /// team rank; otherwise it is the player's rank. Math.Max raises a reported 0 to 1.
    /// </summary>
    public static CombatStats CaptureStats(BattleAnimalPlayer actor)
    {
        return new CombatStats {
            rank = actor == null ? 1 : Math.Max(1, IceLocalModes.IsTeam ? IceLocalModes.GetTeamRank(actor.animal.camp) : IceLocalModes.GetPlayerRank(actor.animal.guid)),
            placement = actor == null ? 1 : Math.Max(1, IceLocalModes.GetPlayerRank(actor.animal.guid)),
            score = actor == null ? 0 : actor.player.score,
            kills = actor == null ? 0 : actor.player.sha,
            streak = actor == null ? 0 : actor.player.max_lsha,
            deaths = actor == null ? 0 : actor.player.die
        };
    }

    /// <summary>
    /// A null reward gives the round-ended text. A non-negative cupDelta gets an explicit plus, so
    /// 0 shows "+0" and -5 shows "-5".
    /// </summary>
    public static string RewardText(Reward r)
    {
        return r == null ? IceLocalization.T("本局已结束")
            : IceLocalization.T("金币 +") + r.gold + IceLocalization.T("　经验 +") + r.experience + IceLocalization.T("　奖杯 ") + (r.cupDelta >= 0 ? "+" : "") + r.cupDelta;
    }

    /// <summary>
    /// Parsed from Reply.match. Pump uses serverTime to set clockOffset.
    /// </summary>
    [Serializable] public sealed class MatchState { public Configuration config; public Ticket ticket; public double serverTime; public int version; }
    /// <summary>
    /// One JSON body for every action (state, enqueue, launch, cancel, finish). Each action only
    /// fills the fields it needs.
    /// </summary>
    [Serializable] private sealed class Request { public string action, modeId, queueKind, ticketId, preparationId, outcome; public bool fillTeam; public int squadSize, rank, kills; public IceExtractionGame.Request usage; }
    /// <summary>
    /// match, extraction, profile and room are nested JSON strings, and Pump sends each one to a
    /// different consumer. A reply that cannot be parsed, or that has code -503, is retried rather
    /// than dequeued.
    /// </summary>
    [Serializable] private sealed class Reply { public bool ok; public int code; public string message; public string match, extraction, profile, room; }
    /// <summary>
    /// payload and send are built on the first attempt and cached, so a retry resends the same body
    /// with the same key. loadAttempt records AutomationLoadAttempt at Send time, so a late reply
    /// can be matched to its attempt.
    /// </summary>
    private sealed class Work { public Request request; public string key, payload; public Action<Reply> done; public Func<string> send; public int loadAttempt; }

    /// <summary>
    /// True when any of four smoke-test flags appears on the command line; the arguments are
    /// scanned again on every access.
    /// </summary>
    public static bool Automation
    { get { return Environment.GetCommandLineArgs().Any(v => v == "--ice-modes-smoke" || v == "--ice-equipment-modes-smoke" || v == "--ice-party-smoke" || v == "--ice-online-smoke"); } }
    public static bool IsOpen { get { return Instance != null && Instance.open; } }
    /// <summary>
    /// True until a config is loaded whose simulationOwner is "service", so it also holds before
    /// the first state reply.
    /// </summary>
    public static bool ClientHostedLobby
    {
        get { return Instance == null || Instance.Data == null || Instance.Data.config == null
            || Instance.Data.config.simulationOwner != "service"; }
    }
    public IceMatchmaking.MatchState Data { get; private set; }
    public string SelectedMode { get; private set; } = "extraction";
    public int SquadSize { get; private set; } = 3;
    public bool FillTeam { get; private set; }
    /// <summary>
    /// Counts both a request in flight and requests still queued. Close, Begin and most buttons are
    /// blocked while this is true.
    /// </summary>
    public bool Busy { get { return task != null || work.Count > 0; } }
    public bool Waiting { get { return Data != null && Data.ticket != null && (Data.ticket.status == "waiting" || Data.ticket.status == "ready"); } }
    public string SettlementText { get; private set; } = "";
    public int AutomationLoadAttempt { get; private set; }
    public string AutomationLoadTicketId { get; private set; } = "";
    private string automationLoadFailure = "";
    private bool automationLoadRetryable;
    /// <summary>
    /// Answers only for the current attempt; a zero, negative or stale attempt returns false. A
    /// recorded failure wins. Otherwise the ticket bound to this attempt counts as a retryable
    /// failure if it expired or finished with outcome load_failure.
    /// </summary>
    public bool TryGetAutomationLoadFailure(int attempt, out bool retryable)
    {
        retryable = false;
        if (attempt <= 0 || attempt != AutomationLoadAttempt) return false;
        if (automationLoadFailure.Length > 0) { retryable = automationLoadRetryable; return true; }
        var t = Data == null ? null : Data.ticket;
        if (t == null || t.id != AutomationLoadTicketId || string.IsNullOrEmpty(AutomationLoadTicketId)) return false;
        if (t.status == "expired" || (t.status == "finished" && t.outcome == "load_failure"))
        { retryable = true; return true; }
        return false;
    }
    /// <summary>
    /// Ignored when the attempt is no longer current, so a late reply to an earlier attempt cannot
    /// mark the new one as failed.
    /// </summary>
    private void RecordAutomationLoadFailure(int attempt, bool retryable)
    {
        if (attempt > 0 && attempt == AutomationLoadAttempt)
        { automationLoadFailure = "MATCH_LOAD_FAILED"; automationLoadRetryable = retryable; }
    }
    /// <summary>
    /// FIFO queue. Only the head is sent, and it is removed only after a reply that is not retried.
    /// </summary>
    private readonly Queue<Work> work = new Queue<Work>();
    private Task<string> task;
    /// <summary>
    /// The user and generation recorded when the task started. A reply that arrives after either
    /// changes is discarded, along with the whole queue.
    /// </summary>
    private string taskUser;
    private int taskGeneration;
    private readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    private GameObject root, screen;
    private Font font;
    /// <summary>
    /// renderedSignature lets Draw skip rebuilding. finishPending holds the ticket id of a finish
    /// request in flight, and is empty otherwise.
    /// </summary>
    private string renderedSignature = "", lastUser = "", notice = "", finishPending = "";
    /// <summary>
    /// Starts at -1 so the first Update always runs the session reset.
    /// </summary>
    private int generation = -1;
    private Text queueClock, queueClockTarget;
    /// <summary>
    /// Cache keys for the queue clock; -1 forces the first refresh to build the text.
    /// </summary>
    private int queueClockSeconds = -1, queueClockRevision = -1;
    private string queueClockState = "", queueClockText = "";
    private bool queueClockClientHosted;
    private bool open, launched, cancelling, autoLaunchBlocked, publicChatMatching;
    /// <summary>
    /// Both are in Time.unscaledTime, so pausing or slowing time does not stop polling or retries.
    /// </summary>
    private float pollAt, retryAt;
    /// <summary>
    /// Server clock minus local UTC clock, in seconds. It is added to Now so ticket timestamps
    /// compare against server time.
    /// </summary>
    private double clockOffset;
    /// <summary>
    /// Multicast delegate. Repeated FinishClassic calls for the same ticket add their callbacks
    /// here, and all of them run once the finish reply arrives.
    /// </summary>
    private Action settlementContinuation;
    private readonly Color gold = new Color(1f, .85f, .42f), muted = new Color(.73f, .86f, .94f);
    private double Now { get { return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + clockOffset; } }

    private void Awake() { Instance = this; font = IceLocalization.UiFont; }

    /// <summary>
    /// Builds the overlay canvas at sorting order 135. It scales from a 1600x1000 reference and
    /// weights width and height equally. Open returns early while root is null, so it does nothing
    /// before Start.
    /// </summary>
    private void Start()
    {
        root = new GameObject("ModeAndMatchCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        root.transform.SetParent(transform, false);
        Canvas c = root.GetComponent<Canvas>(); c.renderMode = RenderMode.ScreenSpaceOverlay; c.sortingOrder = 135;
        CanvasScaler s = root.GetComponent<CanvasScaler>(); s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        s.referenceResolution = new Vector2(1600, 1000); s.matchWidthOrHeight = .5f;
    }

    /// <summary>
    /// Sending happens later in Pump. A fresh key is created per request, not per retry.
    /// </summary>
    private void Send(Request request, Action<Reply> done = null)
    {
        work.Enqueue(new Work { request = request, key = Guid.NewGuid().ToString("N"), done = done, loadAttempt = AutomationLoadAttempt });
    }

    private void Update()
    {
        string user = IcePcAccountStore.CurrentUsername;
        // When the user logs in, logs out, switches, or the session generation changes, all queued
        // work, match data, flags and the screen are dropped. A running task is abandoned by
        // nulling it, and its result is never read.
        if (user != lastUser || generation != IcePcAccountStore.SessionGeneration)
        {
            lastUser = user; generation = IcePcAccountStore.SessionGeneration; Data = null; work.Clear(); task = null;
            AutomationLoadAttempt = 0; AutomationLoadTicketId = automationLoadFailure = ""; automationLoadRetryable = false;
            open = launched = cancelling = publicChatMatching = false; finishPending = ""; SettlementText = ""; settlementContinuation = null;
            if (screen != null) Destroy(screen);
        }
        // Pump runs first, so the gate and the poll below see the state from any reply that just
        // arrived.
        Pump(); RefreshPublicChatGate();
        // Polls about every 0.7 seconds while the open screen shows a waiting or ready ticket. The
        // Busy check keeps at most one state request in flight, and each reply gives TryLaunch a
        // chance.
        if (open && Waiting && !Busy && !cancelling && Time.unscaledTime >= pollAt)
        {
            pollAt = Time.unscaledTime + .7f;
            Send(new Request { action = "state" }, _ => TryLaunch());
        }
        RefreshQueueClock();
        // Escape cancels a queued ticket or closes the screen. Cancel and Close both check their
        // own guards.
        if (open && Input.GetKeyDown(KeyCode.Escape) && !IcePcGame.Automation)
        {
            if (Waiting) Cancel(); else Close();
        }
    }

    /// <summary>
    /// Rebuilds the text only when the elapsed second, status, localization revision, hosting mode
    /// or target Text changes. Otherwise it reapplies the cached string in case the label was
    /// overwritten.
    /// </summary>
    private void RefreshQueueClock()
    {
        if (queueClock == null || Data == null || Data.ticket == null) return;
        Ticket t = Data.ticket;
        // Whole seconds since the ticket was created, measured on the server clock. A slightly
        // future createdAt clamps to 0.
        int seconds = Math.Max(0, (int)(Now - t.createdAt));
        int revision = IceLocalization.Revision;
        bool clientHosted = ClientHostedLobby;
        if (queueClockTarget == queueClock && queueClockSeconds == seconds
            && queueClockState == t.status && queueClockRevision == revision
            && queueClockClientHosted == clientHosted)
        {
            if (queueClock.text != queueClockText) queueClock.text = queueClockText;
            return;
        }
        queueClockTarget = queueClock; queueClockSeconds = seconds; queueClockState = t.status;
        queueClockRevision = revision; queueClockClientHosted = clientHosted;
        // The suffix is chosen by status: ready and started have their own texts, and other
        // statuses show preparing or matching depending on hosting mode.
        queueClockText = IceLocalization.T("已等待 ") + seconds + IceLocalization.T(" 秒　·　")
            + (t.status == "ready" ? IceLocalization.T("对局已就绪") : t.status == "started"
                ? IceLocalization.T("正在加载地图") : (clientHosted ? IceLocalization.T("正在准备战场") : IceLocalization.T("匹配中")));
        queueClock.text = queueClockText;
    }

    /// <summary>
    /// Skipped on a server worker or with no user. Matching is considered active only in the lobby.
    /// PcOnlineCommunity is called only when the value flips, not every frame.
    /// </summary>
    public void RefreshPublicChatGate()
    {
        if (IceServerWorker.Active || string.IsNullOrEmpty(IcePcAccountStore.CurrentUsername)) return;
        bool active = false;
        if (IcePcGame.Mode == IcePcGame.PcMode.Lobby)
        {
            active = Waiting || (IcePartyClient.Instance != null && IcePartyClient.Instance.PublicChatMatching);
            // A queued enqueue or launch counts as matching even before any ticket exists, so the
            // gate turns on as soon as the player queues.
            if (!active) foreach (Work pending in work)
            {
                if (pending.request.action == "enqueue" || pending.request.action == "launch")
                { active = true; break; }
            }
        }
        if (active == publicChatMatching) return;
        publicChatMatching = active;
        Util.CallMethod("PcOnlineCommunity", "SetMatchmaking", active);
    }

    /// <summary>
    /// First handles a finished task, then starts the head item if nothing is running and the retry
    /// delay has passed.
    /// </summary>
    private void Pump()
    {
        if (task != null && task.IsCompleted)
        {
            // A faulted task gives a null response, which falls into the retry branch below.
            string response = task.IsFaulted ? null : task.Result; task = null;
            // The reply belongs to an earlier session, so it and all queued work are dropped.
            if (taskUser != IcePcAccountStore.CurrentUsername || taskGeneration != IcePcAccountStore.SessionGeneration)
            { work.Clear(); return; }
            Reply reply = null;
            try { if (response != null) reply = JsonUtility.FromJson<Reply>(response); } catch (Exception) { }
            // The item stays at the head, and after two seconds the second phase resends the same
            // cached payload and key.
            if (reply == null || reply.code == -503)
            {
                notice = IceLocalization.T("服务暂未响应，正在重试同一请求…");
                retryAt = Time.unscaledTime + 2f;
                if (open) Draw();
                return;
            }
            // Guards against the queue having been cleared while the request was running.
            if (work.Count == 0) return;
            Work item = work.Dequeue();
            // The failed item has already been dequeued and is not retried, and its done callback
            // is not called, so callers must not expect one.
            if (!reply.ok)
            {
                // A failed enqueue or launch is recorded as not retryable for automation.
                if (item.request.action == "enqueue" || item.request.action == "launch")
                    RecordAutomationLoadFailure(item.loadAttempt, false);
                notice = IceLocalization.T(reply.message); cancelling = false;
                if (item.request.action == "finish")
                {
                    finishPending = ""; SettlementText = IceLocalization.T("结算未完成：") + IceLocalization.T(reply.message);
                    IceSettlementPresentation.Failed(reply.message);
                }
                // A failed launch sets autoLaunchBlocked so polling does not keep relaunching;
                // only a new QueueExtraction clears it.
                if (item.request.action == "launch") { launched = false; autoLaunchBlocked = true; notice += IceLocalization.T("；请取消本次匹配，检查配置后重新出发。"); }
                if (open) Draw();
                return;
            }
            // On success the full response goes to the account store first, then each nested part
            // is applied.
            IcePcAccountStore.AcceptExtraction(response);
            if (!string.IsNullOrEmpty(reply.match)) { Data = JsonUtility.FromJson<MatchState>(reply.match);
                // A ticket with an empty id is treated as no ticket, so Waiting and TryLaunch see
                // none.
                if (Data.ticket != null && string.IsNullOrEmpty(Data.ticket.id)) Data.ticket = null;
                // For example, serverTime 1000 with a local clock of 998 gives an offset of 2, so
                // Now runs two seconds ahead of local time.
                clockOffset = Data.serverTime - (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                if (Data.ticket != null && Data.ticket.status == "expired")
                    notice = string.IsNullOrEmpty(Data.ticket.reason) ? IceLocalization.T("匹配已超时，未扣除备战物资。") : IceLocalization.T(Data.ticket.reason) + IceLocalization.T("，未扣除备战物资。"); }
            if (!string.IsNullOrEmpty(reply.profile)) Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", response);
            if (!string.IsNullOrEmpty(reply.extraction) && IcePcGame.Mode == IcePcGame.PcMode.Lobby)
                IceExtractionGame.Instance.ApplyMatchState(reply.extraction);
            if (!string.IsNullOrEmpty(reply.room)) IcePartyClient.AcceptMatchReply(response);
            // Binds the new ticket id to the attempt that enqueued it, but only if no newer
            // attempt has started since.
            if (item.request.action == "enqueue" && item.loadAttempt == AutomationLoadAttempt
                && Data != null && Data.ticket != null) AutomationLoadTicketId = Data.ticket.id;
            // The callback runs after Data is updated, so callbacks such as TryLaunch read the new
            // ticket; the redraw follows.
            if (item.done != null) item.done(reply);
            if (open) Draw();
        }
        // The payload and the frozen send function are built once and cached on the Work item, so
        // retries reuse them.
        if (task == null && work.Count > 0 && Time.unscaledTime >= retryAt)
        {
            Work item = work.Peek();
            if (item.payload == null) item.payload = JsonUtility.ToJson(item.request);
            if (item.send == null) item.send = IcePcAccountStore.FreezeMatchRequest(item.payload, item.key);
            taskUser = IcePcAccountStore.CurrentUsername; taskGeneration = IcePcAccountStore.SessionGeneration;
            // The request runs on the thread pool. Its result is read back on the main thread by a
            // later Pump.
            task = Task.Run(item.send);
        }
    }

    /// <summary>
    /// Does nothing outside the lobby, before Start, or while the trade or support panel is open.
    /// </summary>
    public void Open(string modeId = "extraction")
    {
        if (root == null || IcePcGame.Mode != IcePcGame.PcMode.Lobby || IceTradePanel.IsOpen || IceSupportPanel.IsOpen) return;
        // Any id other than the four known modes falls back to extraction.
        SelectedMode = new[] { "extraction", "solo", "classic", "team" }.Contains(modeId) ? modeId : "extraction";
        // In a party, a mode different from the party's mode is not opened here. The player gets a
        // notice, or the leader sends a configure request, and then the party panel opens instead.
        if (IcePartyClient.HasParty)
        {
            var p = IcePartyClient.Instance.State.party;
            if (SelectedMode != p.modeId)
            {
                if (SelectedMode == "solo" || SelectedMode == "classic")
                    IcePcGame.ShowNotice(IceLocalization.T("个人玩法请先离开当前小队。"));
                else if (p.leaderId != IcePartyClient.Instance.State.selfPlayerId)
                    IcePcGame.ShowNotice(IceLocalization.T("请由队长选择小队玩法。"));
                else
                    IcePartyClient.Instance.PartyAction(new IcePartyClient.Request {
                        action = "configure", modeId = SelectedMode, queueKind = "squad"
                    });
                IcePartyClient.Instance.Open();
                return;
            }
            // Squad size and fill choice follow the party. Fill is only kept for a matched lobby
            // with more than one player.
            SquadSize = p.queueKind == "solo" ? 1 : 3;
            FillTeam = !ClientHostedLobby && p.fillTeam && SquadSize > 1;
        }
        open = true; IcePcGame.SetOriginalUiInput(false); notice = "";
        // A state request is queued only when idle, so reopening the screen does not stack
        // duplicate requests.
        if (!Busy) Send(new Request { action = "state" });
        Draw();
        IceExtractionGame.Instance.Enqueue(new IceExtractionGame.Request { action = "state" }, () => { if (open) Draw(); }, false);
    }

    /// <summary>
    /// Refuses to close while a ticket is waiting or a request is pending, so the player cannot
    /// leave the queue unseen.
    /// </summary>
    public void Close()
    {
        if (Waiting || Busy) return;
        open = false; if (screen != null) Destroy(screen); IcePcGame.SetOriginalUiInput(true);
    }

    /// <summary>
    /// In a party, readiness goes through the party client. Otherwise a new automation attempt
    /// starts, its failure state is cleared, and an enqueue is sent.
    /// </summary>
    public void QueueExtraction(string preparationId)
    {
        if (IcePartyClient.HasParty) { open = false; if (screen != null) Destroy(screen);
            IcePartyClient.Instance.SetReady(preparationId); IcePartyClient.Instance.Open(); return; }
        if (Busy) return;
        AutomationLoadAttempt++;
        AutomationLoadTicketId = automationLoadFailure = ""; automationLoadRetryable = false;
        open = true; launched = cancelling = autoLaunchBlocked = false;
        IcePcGame.SetOriginalUiInput(false); notice = IceLocalization.T("正在检查配装并准备对局…");
        // queueKind and squadSize follow the mode. Extraction with SquadSize 1 sends solo and 1,
        // and with 3 sends squad and 3. Team always sends squad and 3. Other modes send solo and
        // 1. The callback clears the notice and polls at once.
        Send(new Request {
            action = "enqueue", modeId = SelectedMode, queueKind = SelectedMode == "extraction" ? (SquadSize == 1 ? "solo" : "squad")
                : (SelectedMode == "team" ? "squad" : "solo"),
            fillTeam = !ClientHostedLobby && FillTeam && (SelectedMode == "team" || (SelectedMode == "extraction" && SquadSize > 1)),
            squadSize = SelectedMode == "extraction" ? SquadSize : (SelectedMode == "team" ? 3 : 1),
            preparationId = preparationId
        }, _ => { notice = ""; pollAt = Time.unscaledTime; TryLaunch(); });
        RefreshPublicChatGate();
        Draw();
    }

    /// <summary>
    /// Throws if the match JSON has no ticket. Setting launched keeps TryLaunch from sending its
    /// own launch. A load failure is reported along with the room, the ticket and the current
    /// attempt.
    /// </summary>
    public void StartPartyMatch(string matchJson, string extractionJson)
    {
        Data = JsonUtility.FromJson<MatchState>(matchJson);
        if (Data == null || Data.ticket == null) throw new InvalidOperationException(IceLocalization.T("组队对局缺少匹配凭据。"));
        Ticket t = Data.ticket; SelectedMode = t.modeId; open = false; launched = true;
        finishPending = ""; SettlementText = "";
        if (screen != null) Destroy(screen);
        IceExtractionGame.Instance.StartMatchedRaid(extractionJson);
        if (!IceLocalModes.StartConfiguredRound(t.modeId, JsonUtility.ToJson(t), t.durationSeconds))
        {
            string error = IceLocalModes.LastError;
            IcePcGame.ShowNotice(error); Debug.LogError("ICE_PARTY_LOAD_FAILED " + error);
            IcePcGame.NotifyPreparedRoomStartFailure(error, t.roomId, t.id, AutomationLoadAttempt);
        }
    }

    /// <summary>
    /// Opens the extraction game screen instead of queueing; it is ignored while busy or waiting.
    /// </summary>
    private void Begin()
    {
        if (Busy || Waiting) return;
        open = false; if (screen != null) Destroy(screen); IceExtractionGame.Instance.Open();
    }

    /// <summary>
    /// Tickets with a roomId are launched by the party flow. Otherwise launch needs a ready ticket
    /// and no block, cancel or earlier launch.
    /// </summary>
    private void TryLaunch()
    {
        if (Data != null && Data.ticket != null && !string.IsNullOrEmpty(Data.ticket.roomId)) return;
        if (autoLaunchBlocked || cancelling || launched || Data == null || Data.ticket == null || Data.ticket.status != "ready") return;
        // Captured now so a failure is recorded against the attempt that launched, even if a new
        // attempt starts before the reply.
        int loadAttempt = AutomationLoadAttempt;
        // Set before the reply so polls that arrive meanwhile do not send a second launch.
        launched = true;
        Send(new Request { action = "launch", ticketId = Data.ticket.id }, reply =>
        {
            // The launch reply carries the extraction data used to start the raid, and then the
            // round is started from the ticket.
            Ticket t = Data.ticket; open = false; if (screen != null) Destroy(screen); SettlementText = "";
            IceExtractionGame.Instance.StartMatchedRaid(reply.extraction);
            if (!IceLocalModes.StartConfiguredRound(t.modeId, JsonUtility.ToJson(t), t.durationSeconds))
            {
                // On load failure, extraction mode ends through the extraction game with
                // load_failure. Other modes send their own finish request. Both paths then run
                // RecoverFailedLaunch.
                string error = IceLocalModes.LastError; IceLocalModes.Reset();
                if (t.modeId == "extraction")
                    IceExtractionGame.Instance.Finish("load_failure", () =>
                    {
                        IceExtractionGame.Instance.Return();
                        RecoverFailedLaunch(t.modeId, error, loadAttempt);
                    });
                else
                    Send(new Request { action = "finish", ticketId = t.id, outcome = "load_failure" }, finished =>
                    {
                        IceExtractionGame.Instance.EndMatchedGear(finished.extraction);
                        RecoverFailedLaunch(t.modeId, error, loadAttempt);
                    });
                return;
            }
        });
    }

    /// <summary>
    /// Marks the attempt as a retryable failure and clears all launch flags. The notice is set
    /// after Open because Open clears it.
    /// </summary>
    private void RecoverFailedLaunch(string modeId, string error, int loadAttempt)
    {
        RecordAutomationLoadFailure(loadAttempt, true);
        launched = false; cancelling = false; autoLaunchBlocked = false;
        IcePcGame.SetOriginalUiInput(true);
        if (IcePcGame.Mode == IcePcGame.PcMode.Lobby) Open(modeId);
        notice = IceLocalization.T("地图未能载入，已结束本次匹配。") + (string.IsNullOrEmpty(error) ? "" : error);
        if (open) Draw();
    }

    /// <summary>
    /// Only a waiting or ready ticket that is not already cancelling or launched can be cancelled.
    /// </summary>
    public void Cancel()
    {
        if (Data == null || Data.ticket == null || !Waiting || cancelling || launched) return;
        cancelling = true;
        Send(new Request { action = "cancel", ticketId = Data.ticket.id }, _ => { cancelling = false; launched = false; notice = IceLocalization.T("已取消，未扣除备战物资。"); });
        Draw();
    }

    /// <summary>
    /// Applies a settlement reply received through the party. It routes the parts like Pump, then
    /// shows the ticket's reward; a reply that is not ok is ignored.
    /// </summary>
    public void AcceptPartySettlement(string json)
    {
        var reply = JsonUtility.FromJson<Reply>(json);
        if (reply == null || !reply.ok) return;
        IcePcAccountStore.AcceptExtraction(json);
        if (!string.IsNullOrEmpty(reply.profile)) Util.CallMethod("OfflineBootstrap", "ApplyExtractionReply", json);
        if (!string.IsNullOrEmpty(reply.match)) Data = JsonUtility.FromJson<MatchState>(reply.match);
        IceExtractionGame.Instance.EndMatchedGear(reply.extraction); finishPending = "";
        Reward reward = Data != null && Data.ticket != null ? Data.ticket.reward : null;
        SettlementText = RewardText(reward); IcePcGame.RefreshMatchSettlement();
    }
    /// <summary>
    /// Polls state and shows the reward only once the ticket is finished.
    /// </summary>
    public void RefreshPartyResult()
    {
        Send(new Request { action = "state" }, _ =>
        {
            Ticket t = Data == null ? null : Data.ticket;
            if (t == null || t.status != "finished") return;
            SettlementText = RewardText(t.reward); IcePcGame.RefreshMatchSettlement();
        });
    }

    /// <summary>
    /// Returns false for extraction or unconfigured rounds, and for a ticket already finished. In a
    /// party room, the host finishes through the party game and other members leave on abandon.
    /// </summary>
    public bool FinishClassic(string outcome, Action done = null)
    {
        if (!IceLocalModes.IsConfigured || IceLocalModes.IsExtraction) return false;
        if (IcePartyClient.ActiveRoom != null)
        {
            if (IceExtractionGame.Instance.data == null || IceExtractionGame.Instance.data.raid == null) return false;
            // The waiting presentation may call FinishClassic again with the same outcome.
            // load_failure skips that presentation.
            if (outcome != "load_failure") IceSettlementPresentation.Waiting(outcome, () => FinishClassic(outcome, done));
            if (IcePartyClient.IsHost) return IcePartyGame.FinishClassicSelf(outcome, done);
            if (outcome == "abandon") IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "leave" });
            return true;
        }
        string id = IceLocalModes.Ticket.id;
        if (Data != null && Data.ticket != null && Data.ticket.id == id && Data.ticket.status == "finished") return false;
        // A second call for the same ticket does not send again; its callback is added to the
        // pending continuation.
        if (finishPending == id) { if (done != null) settlementContinuation += done; return true; }
        finishPending = id; settlementContinuation = done; SettlementText = IceLocalization.T("正在结算…");
        if (outcome != "load_failure") IceSettlementPresentation.Waiting(outcome, () => FinishClassic(outcome, done));
        BattleAnimalPlayer me = BattlePlayers.me;
        // Same ranking rule as CaptureStats, without raising 0 to 1.
        int rank = me == null ? 1 : (IceLocalModes.IsTeam ? IceLocalModes.GetTeamRank(me.animal.camp) : IceLocalModes.GetPlayerRank(me.animal.guid));
        // Usage is attached only while an extraction raid is active.
        Send(new Request { action = "finish", ticketId = id, outcome = outcome, rank = rank, kills = me == null ? 0 : me.player.sha,
                           usage = IceExtractionGame.ActiveRaid
                               ? IceExtractionGame.Instance.CaptureUsage() : null }, reply =>
        {
            // Clears the pending mark and then runs all continuations collected for this finish,
            // in the order they were added.
            finishPending = ""; IceExtractionGame.Instance.EndMatchedGear(reply.extraction);
            SettlementText = RewardText(Data.ticket.reward); IcePcGame.RefreshMatchSettlement();
            Action continued = settlementContinuation; settlementContinuation = null; if (continued != null) continued();
        });
        return true;
    }

    /// <summary>
    /// An unfinished extraction ticket goes back to the extraction screen. Other modes are finished
    /// as abandon and the local round is reset.
    /// </summary>
    private void Recover()
    {
        if (Busy || Data == null || Data.ticket == null) return;
        Ticket t = Data.ticket;
        if (t.modeId == "extraction")
        { open = false; if (screen != null) Destroy(screen); IceExtractionGame.Instance.Open(); return; }
        Send(new Request { action = "finish", ticketId = t.id, outcome = "abandon" }, reply =>
        {
            IceExtractionGame.Instance.EndMatchedGear(reply.extraction); IceLocalModes.Reset();
            notice = IceLocalization.T("上次对局已结束，携带物已按离场规则处理。");
        });
    }

    /// <summary>
    /// Presses a button by key. Returns false if the key is unknown, the button is destroyed or
    /// inactive, or it cannot be pressed.
    /// </summary>
    public bool Click(string key)
    {
        Button b; if (!buttons.TryGetValue(key, out b) || b == null || !b.gameObject.activeInHierarchy || !b.interactable) return false;
        b.onClick.Invoke(); return true;
    }

    /// <summary>
    /// Rebuilds the whole screen, but only when the signature changes. Client-hosted lobbies force
    /// FillTeam off first so the signature and the buttons agree.
    /// </summary>
    private void Draw()
    {
        if (!open || root == null) return;
        bool clientHosted = ClientHostedLobby;
        if (clientHosted) FillTeam = false;
        string signature = (Data == null ? "" : JsonUtility.ToJson(Data.config) + JsonUtility.ToJson(Data.ticket))
            + "|" + SelectedMode + "|" + SquadSize + "|" + FillTeam + "|" + notice + "|" + Busy + "|" + cancelling + "|" + launched + "|" + (IceExtractionGame.Instance.data == null ? 0 : IceExtractionGame.Instance.data.level);
        if (screen != null && signature == renderedSignature) return;
        renderedSignature = signature;
        // Deactivating first removes the old screen from hierarchy queries at once, because
        // Destroy only takes effect later in the frame.
        if (screen != null) { screen.SetActive(false); Destroy(screen); }
        // Buttons and the queue clock are rebound to the new screen; RefreshQueueClock pauses
        // while queueClock is null.
        buttons.Clear(); queueClock = null;
        screen = Box("ModeSelector", root.transform, 70, 82, 1460, 838, "di2");
        TextAt(screen.transform, IceLocalization.T("行动准备"), 30, 20, 850, 54, 32, gold);
        TextAt(screen.transform, IceLocalization.T("选择战场 · 完成备战 · 与小队一起出发"), 30, 77, 1260, 36, 22, muted);
        ButtonAt("MatchClose", screen.transform, IceLocalization.T("返回大厅"), 1270, 22, 160, 44, Close).interactable = !Waiting && !Busy;

        // Until a config arrives, only a loading text or the current notice is shown.
        if (Data == null || Data.config == null) { TextAt(screen.transform, notice == "" ? IceLocalization.T("正在读取模式配置…") : notice, 60, 200, 1320, 80, 26, muted); return; }
        Ticket t = Data.ticket;
        // Queue view for waiting, ready or started tickets.
        if (t != null && (t.status == "waiting" || t.status == "ready" || t.status == "started"))
        {
            // The config must list the ticket's mode, otherwise First throws.
            ModeRule rule = Data.config.modes.First(v => v.id == t.modeId);
            TextAt(screen.transform, IceLocalization.T(rule.name) + (t.status == "started"
                ? IceLocalization.T(" · 正在进入战场") : (clientHosted ? IceLocalization.T(" · 正在准备战场")
                    : IceLocalization.T(" · 匹配中"))),
                65, 170, 1280, 60, 34, gold);
            queueClock = TextAt(screen.transform, "", 65, 243, 1280, 50, 28, Color.white);
            queueClock.gameObject.name = "MatchQueueClock";
            IceLocalModes.RosterSlot[] roster = t.roster ?? new IceLocalModes.RosterSlot[0];
            // With an empty roster, local humans come from humanCount with a minimum of 1.
            // Otherwise they are the slots in selfCamp. For example, 6 slots with 2 in selfCamp
            // give 4 opponents.
            int localHumans = roster.Length == 0 ? Math.Max(1, t.humanCount) : roster.Count(v => v.camp == t.selfCamp);
            int opponentSlots = roster.Length - localHumans;
            TextAt(screen.transform, IceLocalization.T("当前小队 ") + (clientHosted ? Math.Max(1, t.humanCount) : localHumans)
                + IceLocalization.T(" 人　·　每队最多 ") + t.teamSize + IceLocalization.T(" 人"),
                65, 320, 1280, 45, 26, Color.white);
            TextAt(screen.transform, clientHosted ? IceLocalization.T("仅当前队伍进入本局，准备完成后共同出发。")
                : (roster.Length == 0 ? IceLocalization.T("正在为你寻找段位与等级相近的对手…")
                    : IceLocalization.T("本场 ") + roster.Length + IceLocalization.T(" 人　·　")
                      + roster.Select(v => v.camp).Distinct().Count() + IceLocalization.T(" 支队伍　·　对手 ")
                      + Math.Max(0, opponentSlots) + IceLocalization.T(" 人")), 65, 382, 1280, 45, 25, muted);
            TextAt(screen.transform, IceLocalization.T("等待期间可以取消，不扣除携带物资。\n进入战场后使用已备战的武器、防具和技能。"), 65, 462, 1280, 100, 23, muted);
            // A started ticket can only be recovered; earlier statuses can only be cancelled.
            if (t.status == "started") ButtonAt("MatchRecover", screen.transform, IceLocalization.T("处理未完成对局"), 500, 630, 460, 64, Recover, true).interactable = !Busy;
            else ButtonAt("MatchCancel", screen.transform, cancelling || launched ? IceLocalization.T("正在处理…") : IceLocalization.T("取消匹配"), 500, 630, 460, 64, Cancel).interactable = !cancelling && !launched;
            TextAt(screen.transform, notice, 355, 760, 705, 49, 19, gold);
            return;
        }

        // Mode view; the config must contain SelectedMode, otherwise First throws.
        ModeRule selected = Data.config.modes.First(v => v.id == SelectedMode);
        bool partyChoice = selected.teamSize > 1;
        Image modeArt = Rect("SelectedModeArt", screen.transform, 35, 133, 275, 286).gameObject.AddComponent<Image>();
        modeArt.sprite = IceExtractionGame.Instance.UiSprite("ModePanel", SelectedMode == "classic" ? "zdmsxz_001" : (SelectedMode == "team" ? "zdmsxz_002" : "zdmsxz_003"));
        modeArt.preserveAspect = true; modeArt.raycastTarget = false;
        TextAt(screen.transform, IceLocalization.T(selected.name), 350, 144, 830, 62, 36, gold);
        TextAt(screen.transform, clientHosted ? PrivateModeDescription(SelectedMode) : IceLocalization.T(selected.description), 350, 226, 1035, 90, 26, Color.white);
        TextAt(screen.transform, (selected.enabled ? IceLocalization.T("开放") : IceLocalization.T("维护中")) + "　·　" + selected.minLevel + IceLocalization.T(" 级解锁　·　") + (selected.teamSize == 1 ? IceLocalization.T("个人积分") : IceLocalization.T("小队协作")), 350, 336, 730, 48, 24, muted);
        ButtonAt("ChangeMode", screen.transform, IceLocalization.T("更换玩法"), 1150, 347, 245, 48, () => { if (Busy) return; Close(); Util.CallMethod("HallPanel", "OpenModePanel"); }).interactable = !Busy && !IcePartyClient.HasParty;

        TextAt(screen.transform, SelectedMode == "extraction" ? IceLocalization.T("行动编队") : IceLocalization.T("参战设置"), 35, 440, 450, 40, 27, gold);
        if (SelectedMode == "extraction")
        {
            // Solo is refused while friends are in the party. A party is reconfigured to match the
            // choice.
            ChoiceAt("SquadSolo", screen.transform, clientHosted ? IceLocalization.Get("ui", "Mode_Solo", "单排") : IceLocalization.T("单排 · 每队一人"), 35, 492, 240, () => {
                if (Busy) return;
                if (IcePartyClient.HasFriendsInParty)
                { notice = IceLocalization.T("多人小队不能选择单人队列。"); Draw(); return; }
                SquadSize = 1; FillTeam = false; if (IcePartyClient.HasParty) IcePartyClient.Instance.Configure("solo", false); Draw();
            }, SquadSize == 1);
            ChoiceAt("SquadTrio", screen.transform, IceLocalization.Get("ui", "Mode_PartyCount", "三人小队"), 290, 492, 240, () => { if (Busy) return; SquadSize = 3; if (IcePartyClient.HasParty) IcePartyClient.Instance.Configure("squad", FillTeam); Draw(); }, SquadSize == 3);
            // For extraction, party options follow the chosen squad size rather than the rule's
            // teamSize.
            partyChoice = SquadSize == 3;
        }
        if (partyChoice)
        {
            ButtonAt("PartyFriends", screen.transform, IceLocalization.T("好友组队"), 1090, 492, 310, 48, () => { open = false; if (screen != null) Destroy(screen); IcePartyClient.Instance.Open(); }).interactable = !Busy;
            if (clientHosted)
                TextAt(screen.transform, IceLocalization.T("仅邀请的好友可以加入；一人、两人或三人均可出发。"), 35, 554, 1360, 45, 23, muted);
            else
            {
                // The fill choice is shown only for matched lobbies and is pushed to the party
                // when there is one.
                ChoiceAt("NeedTeammates", screen.transform, IceLocalization.T("需要队友"), 35, 552, 240, () => { if (Busy) return; FillTeam = true; if (IcePartyClient.HasParty) IcePartyClient.Instance.Configure("squad", true); Draw(); }, FillTeam);
                ChoiceAt("NoTeammates", screen.transform, IceLocalization.T("不需要队友"), 290, 552, 240, () => { if (Busy) return; FillTeam = false; if (IcePartyClient.HasParty) IcePartyClient.Instance.Configure("squad", false); Draw(); }, !FillTeam);
                TextAt(screen.transform, FillTeam ? IceLocalization.T("优先寻找合适队友，保留已有好友。") : IceLocalization.T("按现有成员出发，不再补充队友。"), 560, 561, 835, 42, 22, muted);
            }
        }
        else
            TextAt(screen.transform, clientHosted ? IceLocalization.T("独自进入本局；邀请好友请先选择多人玩法。")
                : IceLocalization.T("独立行动，每支队伍仅一名玩家。"), 35, 554, 1375, 45, 23, muted);
        TextAt(screen.transform, clientHosted ? IceLocalization.T("每局8分钟 · 按当前队伍出发 · 无需等待其他队伍")
            : IceLocalization.T("每局8分钟 · 按段位与等级匹配实力 · 开始后显示实际等待时间"), 35, 612, 1375, 42, 22, muted);
        TextAt(screen.transform, SelectedMode == "extraction" ? IceLocalization.T("必须完成备战；阵亡或离场损失携带物，成功撤离带回仓库。")
            : IceLocalization.T("必须完成备战；正常结束返还剩余装备并保留损耗，主动离场全部损失。"), 35, 662, 1360, 42, 22, gold);
        int level = IceExtractionGame.Instance.data == null ? 1 : IceExtractionGame.Instance.data.level;
        // The label shows the unlock level, the preparation prompt or start. Both bottom buttons
        // call Begin.
        ButtonAt("MatchPrimary", screen.transform, level < selected.minLevel ? selected.minLevel + IceLocalization.T(" 级解锁") : (selected.usesLoadout ? IceLocalization.T("前往备战") : IceLocalization.T("开始匹配")), 1080, 744, 340, 58, Begin, true).interactable = selected.enabled && level >= selected.minLevel && !Busy;
        ButtonAt("BackToPreparation", screen.transform, IceLocalization.T("查看备战仓库"), 35, 744, 285, 58, Begin).interactable = !Busy;
        TextAt(screen.transform, notice, 355, 760, 705, 49, 19, gold);
    }

    /// <summary>
    /// Any mode other than extraction or team gets the solo description.
    /// </summary>
    private static string PrivateModeDescription(string mode)
    {
        if (mode == "extraction") return IceLocalization.T("搜集物资并成功撤离。可以独自行动，也可邀请好友组成一至三人小队。");
        if (mode == "team") return IceLocalization.T("与邀请的好友配合争取队伍排名；一至三人均可出发。");
        return IceLocalization.T("独自进入战场，击败对手、争夺积分并完成本局挑战。");
    }

    /// <summary>
    /// Places a rect by its top-left corner with y growing downward; y 82 becomes anchoredPosition
    /// -82 from the parent's top.
    /// </summary>
    private RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
    {
        RectTransform r = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>(); r.SetParent(parent, false); r.anchorMin = new Vector2(0, 1); r.anchorMax = new Vector2(0, 1); r.pivot = new Vector2(0, 1); r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h); return r;
    }

    private GameObject Box(string name, Transform parent, float x, float y, float w, float h, string sprite)
    {
        // Sliced sprite so the frame scales without stretching its borders.
        RectTransform r = Rect(name, parent, x, y, w, h); Image i = r.gameObject.AddComponent<Image>(); i.sprite = IceExtractionGame.Instance.UiSprite("Common", sprite); i.type = Image.Type.Sliced; return r.gameObject;
    }

    private Text TextAt(Transform parent, string value, float x, float y, float w, float h, int size, Color color)
    {
        // The font is chosen per string. Rich text is off, overflow is cut vertically, and the
        // text never blocks clicks.
        Text t = Rect("Text", parent, x, y, w, h).gameObject.AddComponent<Text>(); t.font = IceLocalization.FontFor(value); t.text = value; t.fontSize = size; t.color = color; t.raycastTarget = false; t.supportRichText = false; t.verticalOverflow = VerticalWrapMode.Truncate; return t;
    }

    /// <summary>
    /// Registers the button under key for Click; a later button with the same key replaces the
    /// earlier one.
    /// </summary>
    private Button ButtonAt(string key, Transform parent, string value, float x, float y, float w, float h, Action action, bool highlight = false)
    {
        GameObject b = Box(key, parent, x, y, w, h, highlight ? "b1_yellow" : "b1"); Button button = b.AddComponent<Button>(); button.targetGraphic = b.GetComponent<Image>(); button.onClick.AddListener(() => action());
        Text t = TextAt(b.transform, value, 6, 4, w - 12, h - 8, 24, Color.white); t.alignment = TextAnchor.MiddleCenter;
        buttons[key] = button; return button;
    }

    /// <summary>
    /// The label moves 35 units right to make room for a 21x21 box at (10,14), and a tick is drawn
    /// inside when selected.
    /// </summary>
    private void ChoiceAt(string key, Transform parent, string value, float x, float y, float w, Action action, bool selected)
    {
        Button b = ButtonAt(key, parent, value, x, y, w, 48, action, selected); b.interactable = !Busy;
        Text label = b.GetComponentInChildren<Text>(); label.fontSize = 22; label.rectTransform.anchoredPosition = new Vector2(35, -4); label.rectTransform.sizeDelta = new Vector2(w - 41, 40);
        RectTransform r = Rect("Selection", b.transform, 10, 14, 21, 21); r.gameObject.AddComponent<Image>().color = new Color(.02f, .13f, .19f, .85f);
        if (selected)
        {
            TickLine(r, "TickShort", 4, 10, 8.5f, 14.5f);
            TickLine(r, "TickLong", 8.5f, 14.5f, 17, 5.5f);
        }
    }

    /// <summary>
    /// Draws a 3-unit segment between two points given in top-down coordinates. ay-by flips y for
    /// rotation. The first tick, from (4,10) to (8.5,14.5), has delta (4.5,-4.5), length about 6.36
    /// and angle -45 degrees.
    /// </summary>
    private void TickLine(Transform parent, string name, float ax, float ay, float bx, float by)
    {
        Vector2 delta = new Vector2(bx - ax, ay - by);
        RectTransform tick = Rect(name, parent, (ax + bx) * .5f, (ay + by) * .5f, delta.magnitude, 3);
        // Moving the pivot to the centre after placement keeps the rect centred on the midpoint,
        // so it rotates about its own centre.
        tick.pivot = new Vector2(.5f, .5f); tick.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
        Image line = tick.gameObject.AddComponent<Image>(); line.color = gold; line.raycastTarget = false;
    }
}
