/*
 * Gates sign-in on either a launcher-issued lease or a machine-wide named mutex, and keeps that
 * gate current with periodic server checks. One persistent component is created at assembly load.
 * Awake reads and clears three environment variables, then either starts a lease validation or
 * opens the mutex and marks itself ready. Each frame, Update consumes the single outstanding
 * request task and applies success, rejection or retry backoff, then schedules the next heartbeat
 * or lease check. A rejection either sends the player back to login through a coroutine or shows a
 * full-screen message and closes the window after six seconds.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using RalriZo.Security;
using UnityEngine;

/// <summary>
/// The negative execution order runs Awake and Update before default-order scripts, so the gate
/// state is settled before they read it in the same frame.
/// </summary>
[DefaultExecutionOrder(-1000)]
public sealed class IcePcSecurity : MonoBehaviour
{
    private static IcePcSecurity instance;
    private Mutex mutex;
    /// <summary>
    /// owns is true only while this process holds the mutex; consumeAttempted lets the one-shot
    /// consume request go out at most once per run.
    /// </summary>
    private bool owns, consumeAttempted;
    /// <summary>
    /// Only one request is ever in flight, because Update returns early while this is non-null and
    /// polls IsCompleted to collect the result.
    /// </summary>
    private Task<string> pending;
    /// <summary>
    /// next is the realtime before which no new request starts, validatedAt is the last successful
    /// check, and any positive exitAt means the fatal countdown is running.
    /// </summary>
    private float next, validatedAt, exitAt;
    /// <summary>
    /// Holds the session generation a heartbeat was started for; -1 marks a lease validation, whose
    /// reply is accepted whatever the current session is.
    /// </summary>
    private int generation;
    private string returnReason;
    private bool returnStarted;
    private string failure = "";
    private bool everAuthorized;
    /// <summary>
    /// Capped at 5 and drives backoff of min(20, 1 &lt;&lt; n) seconds: 2, 4, 8, 16, then 20
    /// instead of 32.
    /// </summary>
    private int leaseFailures;
    private string ticket = "";
    private const float SessionHeartbeatSeconds = 5f;
    /// <summary>
    /// VM signals are gathered once on the first ContextJson call and reused afterwards.
    /// </summary>
    private static string[] signals;
    public static bool Ready { get; private set; }
    public static bool WaitingForConnection { get; private set; }
    public static bool ReturningToLogin { get; private set; }
    /// <summary>
    /// A fresh 32-hex-digit id per process, replaced by the launcher's id in lease mode.
    /// </summary>
    public static string InstanceId { get; private set; } = Guid.NewGuid().ToString("N");
    public static string Lease { get; private set; } = "";
    /// <summary>
    /// Time scale saved when a connection hold begins and restored when it ends.
    /// </summary>
    private float beforeConnectionHold = 1f;
    /// <summary>
    /// Starting at -1 makes the first authenticated frame see a new generation and request a
    /// heartbeat immediately.
    /// </summary>
    private int observedSessionGeneration = -1;

    [Serializable]
    public sealed class Context
    {
        public string deviceId, instanceId, language, systemLanguage, timezone, clientTime;
        public string platform, clientVersion, integrity;
        public int timezoneOffsetMinutes;
        public bool virtualMachine;
        public string[] vmSignals;
    }

    [Serializable]
    private sealed class Reply
    {
        public bool ok;
        public int code;
        public string message;
        public string errorCode;
    }

    /// <summary>
    /// Zero without an instance and never negative.
    /// </summary>
    public static float HeartbeatAgeSeconds
    {
        get { return instance == null ? 0f : Math.Max(0f, Time.realtimeSinceStartup - instance.validatedAt); }
    }

    public static bool CanAuthenticate
    {
        get { return Ready && !ReturningToLogin; }
    }

    public static bool CanRefreshCredentials
    {
        // Evaluating this can acquire the mutex as a side effect when no lease is present.
        get { return CanAuthenticate && (instance == null || instance.LeaseAuthorized || instance.TryOwnMutex()); }
    }

    public static bool InitialAuthorizationPending
    {
        // True in lease mode before any successful reply and before any fatal countdown has
        // started.
        get { return instance != null && Lease.Length > 0 && !instance.everAuthorized && instance.exitAt <= 0f; }
    }

    private bool LeaseAuthorized
    {
        get { return Lease.Length > 0; }
    }

    public static string ContextJson()
    {
        if (signals == null) signals = RalriZo.Security.DeviceIdentity.VirtualMachineSignals();
        // The offset uses the local zone at the current moment, so UTC+5:30 gives 330 minutes and
        // daylight saving shifts are reflected.
        return JsonUtility.ToJson(new Context
        {
            deviceId = RalriZo.Security.DeviceIdentity.Id, instanceId = InstanceId,
            language = IceLocalization.Locale, systemLanguage = CultureInfo.CurrentUICulture.Name,
            timezone = TimeZoneInfo.Local.Id, timezoneOffsetMinutes = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes,
            clientTime = DateTime.UtcNow.ToString("o"),
            platform = "Windows", clientVersion = "22.0.0", integrity = "signed-update",
            virtualMachine = signals.Length != 0, vmSignals = signals
        });
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
    private static void Install()
    {
        // Processes started with the worker-config flag get no security component at all.
        if (Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-worker-config") >= 0) return;
        if (instance != null) return;
        var owner = new GameObject("IceAccountSecurity");
        UnityEngine.Object.DontDestroyOnLoad(owner);
        instance = owner.AddComponent<IcePcSecurity>();
    }

    private void Awake()
    {
        // Keeps Update, and with it heartbeats, running while the window is unfocused.
        Application.runInBackground = true;
        ticket = Environment.GetEnvironmentVariable("ICE_MULTI_TICKET") ?? "";
        Lease = Environment.GetEnvironmentVariable("ICE_MULTI_LEASE") ?? "";
        string id = Environment.GetEnvironmentVariable("ICE_MULTI_INSTANCE") ?? "";
        // Cleared after reading so that processes launched from this one do not inherit the
        // credentials.
        foreach (string key in new[] { "ICE_MULTI_TICKET", "ICE_MULTI_LEASE", "ICE_MULTI_INSTANCE" })
            Environment.SetEnvironmentVariable(key, null);
        // All three values are required; if any is missing, lease mode is dropped and Lease is
        // blanked.
        if (ticket.Length > 0 && Lease.Length > 0 && id.Length > 0)
        {
            InstanceId = id;
            // Ready stays false until the validation reply comes back ok.
            ValidateLease(true);
            return;
        }
        Lease = "";
        // The mutex is opened but not taken here; ownership is claimed later through TryOwnMutex.
        mutex = new Mutex(false, RalriZo.Security.DeviceIdentity.MutexName);
        Ready = true;
        validatedAt = Time.realtimeSinceStartup;
    }

    private bool TryOwnMutex()
    {
        if (owns) return true;
        if (mutex == null) return false;
        // WaitOne(0) never blocks; a mutex abandoned by an exited owner counts as acquired.
        try { owns = mutex.WaitOne(0); }
        catch (AbandonedMutexException) { owns = true; }
        return owns;
    }

    private void ReleaseMutex()
    {
        // owns is reset even if the release throws.
        if (!owns || mutex == null) return;
        try { mutex.ReleaseMutex(); }
        finally { owns = false; }
    }

    /// <summary>
    /// Returns true whenever authentication is allowed, even if the mutex attempt fails; the
    /// attempt happens only outside lease mode.
    /// </summary>
    public static bool TryCompleteSignIn()
    {
        if (!CanAuthenticate) return false;
        if (instance != null && !instance.LeaseAuthorized) instance.TryOwnMutex();
        return true;
    }

    [Serializable]
    private sealed class Validate
    {
        public string action, ticket, deviceId, instanceId, instanceLease;
    }

    private static Reply LeaseReply(string value)
    {
        try { return JsonUtility.FromJson<Reply>(value); }
        catch { return null; }
    }

    /// <summary>
    /// Marks replies whose outcome is unknown: unparsable, negative code, 408, 429 or any 5xx. A
    /// 503 is uncertain, while a 403 is a definite answer.
    /// </summary>
    private static bool UncertainLeaseReply(Reply reply)
    {
        return reply == null || (!reply.ok && (reply.code < 0
            || reply.code == 408 || reply.code == 429 || reply.code >= 500));
    }

    private void ValidateLease(bool consume)
    {
        // Once a consume has been tried, later calls send only validate requests.
        consume = consume && !consumeAttempted; consumeAttempted |= consume;
        // Both request functions are built on the calling thread and only invoked inside the
        // background task.
        Func<string> verify = IcePcAccountStore.FreezeSecurityRequest(
            "launcher", JsonUtility.ToJson(new Validate {
                action = "validate", instanceLease = Lease,
                deviceId = RalriZo.Security.DeviceIdentity.Id, instanceId = InstanceId }));
        Func<string> send = consume ? IcePcAccountStore.FreezeSecurityRequest(
            "launcher", JsonUtility.ToJson(new Validate {
                action = "consume", ticket = ticket, instanceLease = Lease,
                deviceId = RalriZo.Security.DeviceIdentity.Id, instanceId = InstanceId }))
            : verify;
        // If the consume reply is uncertain, a validate shows whether it landed. A 403 with an
        // expired or rejected lease means it did not, so consume is resent. If that retry is
        // uncertain or reports an invalid ticket or rejected lease, the validate result decides.
        // Example: consume times out with 408, validate answers ok, and that ok is returned.
        pending = Task.Run(delegate {
            string first = send();
            if (!consume || !UncertainLeaseReply(LeaseReply(first))) return first;
            string second = verify();
            Reply reply = LeaseReply(second);
            if (reply != null && !reply.ok && reply.code == 403
                && (reply.errorCode == "AUTOMATION_LEASE_EXPIRED"
                    || reply.errorCode == "MULTI_LEASE_REJECTED"))
            {
                first = send(); reply = LeaseReply(first);
                if (UncertainLeaseReply(reply) || (reply != null && !reply.ok && reply.code == 403
                    && (reply.errorCode == "AUTOMATION_TICKET_INVALID"
                        || reply.errorCode == "MULTI_LEASE_REJECTED"))) return verify();
                return first;
            }
            return second;
        });
        generation = -1;
    }

    private void Update()
    {
        IceAuthorizedAutomation.TickHeartbeat();
        // During the fatal countdown, game time stays frozen and nothing else runs until the
        // window is force-closed.
        if (exitAt > 0f) { Time.timeScale = 0f; if (Time.realtimeSinceStartup >= exitAt) IcePcWindow.ForceClose(); return; }
        if (ReturningToLogin) { if (!returnStarted) { returnStarted = true; StartCoroutine(ReturnToLogin()); } return; }
        // The mutex is released only when signed out with no request in flight, and re-taken when
        // signed in without a lease.
        if (!IcePcAccountStore.IsAuthenticated && !IcePcAccountStore.HasAsyncRequest) ReleaseMutex();
        else if (IcePcAccountStore.IsAuthenticated && !LeaseAuthorized && !owns) TryOwnMutex();
        if (IcePcAccountStore.IsAuthenticated && observedSessionGeneration != IcePcAccountStore.SessionGeneration)
        { observedSessionGeneration = IcePcAccountStore.SessionGeneration; next = 0; }
        if (pending != null && pending.IsCompleted)
        {
            Reply reply = null;
            try { reply = JsonUtility.FromJson<Reply>(pending.Result); }
            catch { }
            pending = null;
            // A heartbeat reply from an earlier session is ignored, and control falls through to
            // rescheduling.
            if (reply != null && reply.ok && (generation < 0 || generation == IcePcAccountStore.SessionGeneration))
            {
                Ready = true; everAuthorized = true;
                leaseFailures = 0; validatedAt = Time.realtimeSinceStartup; EndConnectionHold();
            }
            else if (reply != null && (reply.code == 401 || reply.code == 403)
                && (generation < 0 || generation == IcePcAccountStore.SessionGeneration))
            {
                // A rejection during lease validation is fatal; a rejected heartbeat instead
                // returns the player to login.
                if (generation < 0) { IcePcAccountStore.InvalidateSession(); Fail(reply.message); return; }
                RejectSession(reply.message);
                return;
            }
            else if (generation < 0 && UncertainLeaseReply(reply))
            {
                // Only uncertain lease validations count toward backoff, and each one pauses the
                // game.
                leaseFailures = Math.Min(5, leaseFailures + 1); HoldConnection();
            }
            next = Time.realtimeSinceStartup + (IcePcAccountStore.IsAuthenticated ? 5f
                : leaseFailures > 0 ? Math.Min(20, 1 << leaseFailures) : 20f);
        }
        // In lease mode, 60 seconds without a success pauses the game and clears Ready until a
        // check succeeds.
        if (Lease.Length > 0 && Time.realtimeSinceStartup - validatedAt > 60f) HoldConnection();
        if (pending != null || Time.realtimeSinceStartup < next) return;
        if (IcePcAccountStore.IsAuthenticated)
        {
            generation = IcePcAccountStore.SessionGeneration;
            pending = IcePcAccountStore.StartSecurityHeartbeat();
        }
        else if (Lease.Length > 0) ValidateLease(!Ready);
        // A provisional deadline that is replaced when the reply is processed.
        next = Time.realtimeSinceStartup + (IcePcAccountStore.IsAuthenticated ? 5f : 20f);
    }

    private void HoldConnection()
    {
        // Repeated calls only re-freeze time, so the time scale saved on the first call is kept.
        if (WaitingForConnection) { Time.timeScale = 0f; return; }
        WaitingForConnection = true;
        Ready = false;
        beforeConnectionHold = Time.timeScale;
        Time.timeScale = 0f;
    }

    private void EndConnectionHold()
    {
        if (!WaitingForConnection) return;
        WaitingForConnection = false;
        // Restores only if time is still frozen, so a scale set by other code during the hold
        // survives.
        if (Time.timeScale == 0f) Time.timeScale = beforeConnectionHold;
    }

    private void Fail(string text)
    {
        EndConnectionHold(); Ready = false;
        // An empty reason falls back to a localized default message.
        failure = string.IsNullOrEmpty(text) ? IceLocalization.Get("security", "licenseEnded", "Authorization ended. Please reopen the tool.") : text;
        exitAt = Time.realtimeSinceStartup + 6f; Time.timeScale = 0f;
    }

    public static void RejectSession(string text)
    {
        // Ignored while a return to login or the fatal countdown is already under way.
        if (instance != null && (ReturningToLogin || instance.exitAt > 0f)) return;
        // Ready stays true once the process has ever been authorized, so the player can sign in
        // again.
        if (instance != null) { instance.EndConnectionHold(); Ready = Ready || instance.everAuthorized; }
        IcePcAccountStore.InvalidateSession();
        if (instance == null) return;
        ReturningToLogin = true;
        instance.returnStarted = false; instance.returnReason = text;
        // Drops any in-flight result and forces a fresh heartbeat once a new session appears.
        instance.pending = null; instance.observedSessionGeneration = -1;
        instance.ReleaseMutex();
        IcePcGame.BeginSessionRevoked(text);
    }

    /// <summary>
    /// Waits for the facade and Lua manager, passes the reason to the script side, waits for map
    /// loading to finish, then clears the return state and unfreezes time.
    /// </summary>
    private IEnumerator ReturnToLogin()
    {
        while (AppFacade._instance == null || AppFacade._instance.LuaManager == null) yield return null;
        Util.CallMethod("OfflineBootstrap", "SessionRevoked", returnReason ?? IceLocalization.Get("security", "signIn", "Please sign in."));
        while (AppFacade._instance != null && AppFacade._instance.MapManager.IsLoading()) yield return null;
        returnReason = null; ReturningToLogin = false; returnStarted = false;
        next = 0f; Time.timeScale = 1f;
        IcePcGame.EndSessionRevoked();
    }

    private void OnGUI()
    {
        // Draws only during the fatal countdown: a near-opaque full-screen fill with a centered
        // 540x200 title and message.
        if (exitAt <= 0f) return;
        GUI.depth = -10000;
        Rect r = new Rect((Screen.width - 540) / 2f, (Screen.height - 200) / 2f, 540, 200);
        GUI.color = new Color(0.025f, 0.08f, 0.13f, 0.98f);
        GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture);
        GUI.color = Color.white;
        GUIStyle style = new GUIStyle(GUI.skin.label) { font = IceLocalization.UiFont, fontSize = 22, wordWrap = true, alignment = TextAnchor.MiddleCenter };
        GUI.Label(new Rect(r.x, r.y, r.width, 45), "ICE CLASH", style);
        GUI.Label(new Rect(r.x + 24, r.y + 50, r.width - 48, 125), failure, style);
    }

    private void OnApplicationQuit()
    {
        if (IcePcAccountStore.IsAuthenticated)
        {
            // Sends a disconnect heartbeat but waits at most 750 ms, so quitting is never held up
            // for long; errors are ignored.
            try { Task.Run(IcePcAccountStore.FreezeSecurityHeartbeat("disconnect")).Wait(750); }
            catch { }
        }
    }

    private void OnDestroy()
    {
        EndConnectionHold();
        // Release errors are swallowed so the mutex is still disposed and the static instance
        // cleared.
        try { ReleaseMutex(); } catch { }
        if (mutex != null) mutex.Dispose();
        if (instance == this) instance = null;
    }
}
