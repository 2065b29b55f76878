/*
 * Holds the client's game-account session (token, username, profile revision, public id, display
 * name) and sends account, gameplay and security requests as JSON POSTs to "/api/game/<operation>"
 * on the configured service. The game loop drives it through Execute: "async_begin" checks a
 * payload, stamps it with the current token, revision and an operation ID, and chains its send
 * after any earlier one. "async_take" later collects that result and merges it into session state
 * through Remember, and "poll_start"/"poll_take" do the same for a background poll or for
 * replaying a save whose outcome was lost. The Freeze* methods capture the request body, and
 * mostly the address and pin, when they are called, so a later logout or server change does not
 * alter a request that is already queued. Each send records timings and a coarse failure reason
 * into a bounded, rate-limited queue that callers drain with TryTakeTransportDiagnostic.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Text;
using System.IO;
using UnityEngine;
using System.Threading.Tasks;
using System.Linq;
using RalriZo.Security;

/// <summary>
/// 登录/注册（游戏账号服务器）。快照档全程只走服务器，本地不缓存档本体。
/// </summary>
public static class IcePcAccountStore
{
    /// <summary>
    /// One record per Send call, filled in as the request moves forward: phase holds the last step
    /// reached, and reason starts as NETWORK_INTERRUPTED until a later step overwrites it. Every
    /// duration field is clamped to 0..60000 ms, and droppedCount is only filled in when the record
    /// is taken.
    /// </summary>
    [Serializable]
    public sealed class TransportDiagnostic
    {
        public string type = "network_diagnostic";
        public string operation;
        public string phase;
        public string reason;
        public string requestId;
        public string webExceptionStatus;
        public string gameVersion;
        public string proxyMode;
        public string transportRuntime;
        public string responseEncoding;
        public bool tlsValidationReached;
        public int httpStatus;
        public int serviceCode;
        public int droppedCount;
        public long durationMs;
        public long requestStreamMs;
        public long requestWriteMs;
        public long responseHeadersMs;
        public long responseReadMs;
    }

    /// <summary>
    /// Guards both diagnostic queues and the dropped counter, because sends finish on worker
    /// threads while callers drain from elsewhere.
    /// </summary>
    private static readonly object diagnosticGate = new object();
    private static readonly Queue<TransportDiagnostic> transportDiagnostics = new Queue<TransportDiagnostic>();
    /// <summary>
    /// Timestamps of records accepted in the last 60 seconds; the rate limit in
    /// RecordTransportDiagnostic is counted against this queue.
    /// </summary>
    private static readonly Queue<long> diagnosticTimes = new Queue<long>();
    /// <summary>
    /// Running total of records refused by the rate limit or evicted by the size cap. It is never
    /// reset and stops rising at int.MaxValue.
    /// </summary>
    private static int diagnosticDropped;
    /// <summary>
    /// Worked out once when the type is first used, so each record carries the same version string.
    /// </summary>
    private static readonly string diagnosticGameVersion = GameVersionForDiagnostics();
    /// <summary>
    /// Operation names that appear as-is in diagnostics; DiagnosticOperation turns any other name
    /// into "game_request".
    /// </summary>
    private static readonly HashSet<string> diagnosticOperations = new HashSet<string>(new[]
    {
        "register","login","change_password","load_profile","save_profile","logout",
        "redeem","claim_mail","buy_product","role_unlock","legacy_action","market",
        "community","extraction","match","party","room","support","poll"
    }, StringComparer.Ordinal);
    /// <summary>
    /// Service error codes that pass through as the diagnostic reason; any other rejection is
    /// recorded as SERVICE_REJECTED.
    /// </summary>
    private static readonly HashSet<string> diagnosticServiceReasons = new HashSet<string>(new[]
    {
        "SESSION_REPLACED","SESSION_ROTATED","AUTOMATION_AUTH_REQUIRED",
        "AUTOMATION_SESSION_EXPIRED","AUTOMATION_LEASE_EXPIRED",
        "AUTOMATION_LICENSE_REQUIRED","AUTOMATION_TICKET_INVALID",
        "AUTOMATION_INSTANCE_MISMATCH",
        "AUTOMATION_GAME_ACCOUNT_MISMATCH","AUTOMATION_GAME_ACCOUNT_BUSY",
        "AUTOMATION_LIMIT","AUTOMATION_RATE_LIMIT","AUTOMATION_UPDATE_REQUIRED",
        "AUTOMATION_ACCOUNT_RESTRICTED","AUTOMATION_INVALID_REQUEST",
        "MULTI_LICENSE_REQUIRED","MULTI_LEASE_REJECTED","MULTI_INSTANCE_MISMATCH",
        "MULTI_BINDING_CONFLICT"
    }, StringComparer.Ordinal);

    /// <summary>
    /// Highest profile revision accepted from the server. It is sent with requests, only raised by
    /// Remember, and set back to 0 by ResetSession.
    /// </summary>
    private static int revision;
    /// <summary>
    /// Background poll task, plus the SessionGeneration when it started; poll_take discards the
    /// result if the generation has changed since then.
    /// </summary>
    private static Task<string> poll;
    private static int pollGeneration;
    /// <summary>
    /// Last queued async send; BeginAsync chains new sends after it so they reach the server one
    /// after another, in the order they began.
    /// </summary>
    private static Task<string> transportTail;
    /// <summary>
    /// The single async request in flight; BeginAsync refuses a second one until TakeAsync clears
    /// it.
    /// </summary>
    private static AsyncRequest asyncRequest;
    private static int asyncSequence;
    /// <summary>
    /// Token at poll start; a result that arrives after the token has changed is discarded.
    /// </summary>
    private static string pollToken;
    /// <summary>
    /// Encoded body of a save_profile whose outcome was lost to a -503. The next poll replays it,
    /// and until it is settled BeginAsync refuses everything but logout.
    /// </summary>
    private static string pendingSave;
    /// <summary>
    /// True when the running poll is a replay of pendingSave rather than an ordinary poll.
    /// </summary>
    private static bool pollRecoversSave;

    public static bool TryTakeTransportDiagnostic(
        out TransportDiagnostic value)
    {
        lock (diagnosticGate)
        {
            // Hands out the oldest record first. droppedCount is the running total at take time,
            // so two records taken after five drops both report 5.
            value = transportDiagnostics.Count == 0 ? null
                : transportDiagnostics.Dequeue();
            if (value != null) value.droppedCount = diagnosticDropped;
            return value != null;
        }
    }

    private static string GameVersionForDiagnostics()
    {
        try
        {
            // Returns a version only when the base directory is named "Game" and its parent's name
            // is three dot-separated groups of 1-4 digits, with an optional hyphen and 12 hex
            // characters after them. For example, a parent named "1.2.3-0123456789ab" gives
            // "1.2.3". Anything else, or any exception, gives "".
            var directory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            var match = Regex.Match(directory.Parent == null ? "" : directory.Parent.Name,
                @"\A([0-9]{1,4}\.[0-9]{1,4}\.[0-9]{1,4})(?:-[a-f0-9]{12})?\z");
            return directory.Name == "Game" && match.Success
                ? match.Groups[1].Value : "";
        }
        catch { return ""; }
    }

    /// <summary>
    /// Turns an operation into a fixed label. For "account" and "launcher" it reads the action
    /// field from the request JSON: account plus "refresh" gives account_refresh, and an unknown
    /// action or unparseable JSON (action stays "") gives account_request.
    /// </summary>
    private static string DiagnosticOperation(string operation, string encoded)
    {
        if (operation == "account" || operation == "launcher")
        {
            string action = "";
            try
            {
                var request = JsonUtility.FromJson<Request>(encoded);
                if (request != null) action = request.action;
            }
            catch { }
            if (operation == "account")
                return action == "login" ? "account_login"
                    : action == "refresh" ? "account_refresh"
                    : action == "heartbeat" ? "account_heartbeat" : "account_request";
            return action == "consume" ? "lease_consume"
                : action == "validate" ? "lease_validate" : "game_request";
        }
        return diagnosticOperations.Contains(operation ?? "") ? operation : "game_request";
    }

    /// <summary>
    /// Successes are not kept. Within a sliding 60-second window at most 30 records are accepted,
    /// and the 31st failure in a minute is only counted as dropped. On top of that, the queue holds
    /// at most 32 records, and the oldest is evicted to make room. Any exception is swallowed so
    /// diagnostics can never make a send fail.
    /// </summary>
    private static void RecordTransportDiagnostic(TransportDiagnostic value)
    {
        try
        {
            if (value.reason == "CHECK_OK") return;
            lock (diagnosticGate)
            {
                long now = Stopwatch.GetTimestamp();
                long window = Stopwatch.Frequency * 60L;
                while (diagnosticTimes.Count > 0 && now - diagnosticTimes.Peek() >= window)
                    diagnosticTimes.Dequeue();
                if (diagnosticTimes.Count >= 30)
                {
                    if (diagnosticDropped < int.MaxValue) diagnosticDropped++;
                    return;
                }
                diagnosticTimes.Enqueue(now);
                if (transportDiagnostics.Count >= 32)
                {
                    transportDiagnostics.Dequeue();
                    if (diagnosticDropped < int.MaxValue) diagnosticDropped++;
                }
                transportDiagnostics.Enqueue(value);
            }
        }
        catch { }
    }

    /// <summary>
    /// Returns the body unchanged and only fills in diagnostic fields. A request id from the header
    /// is kept only if it is exactly 32 hex characters, lowercased; a valid requestId in the reply
    /// body replaces it.
    /// </summary>
    private static string DiagnosticResponse(string body, HttpWebResponse response,
        TransportDiagnostic diagnostic)
    {
        if (response != null)
        {
            diagnostic.httpStatus = (int)response.StatusCode;
            string request = response.Headers["X-Ice-Request-Id"] ?? "";
            if (Regex.IsMatch(request, @"\A[a-fA-F0-9]{32}\z"))
                diagnostic.requestId = request.ToLowerInvariant();
        }
        try
        {
            // JsonUtility can return null or throw on text that is not a Reply object; both cases
            // are recorded as NETWORK_RESPONSE.
            var reply = JsonUtility.FromJson<Reply>(body);
            if (reply == null)
            {
                diagnostic.reason = "NETWORK_RESPONSE";
                return body;
            }
            // Codes outside -599..599 are stored as 0, so a reply code of 1000 records 0.
            diagnostic.serviceCode = reply.code >= -599 && reply.code <= 599 ? reply.code : 0;
            if (Regex.IsMatch(reply.requestId ?? "", @"\A[a-fA-F0-9]{32}\z"))
                diagnostic.requestId = reply.requestId.ToLowerInvariant();
            // A success becomes CHECK_OK, which RecordTransportDiagnostic then drops. A failure
            // keeps errorCode if it is on the allowed list, else reason if that is, else
            // SERVICE_REJECTED.
            diagnostic.reason = reply.ok ? "CHECK_OK"
                : diagnosticServiceReasons.Contains(reply.errorCode ?? "") ? reply.errorCode
                : diagnosticServiceReasons.Contains(reply.reason ?? "") ? reply.reason
                : "SERVICE_REJECTED";
            // "completed" is set only when the body parsed as a Reply.
            diagnostic.phase = "completed";
        }
        catch { diagnostic.reason = "NETWORK_RESPONSE"; }
        return body;
    }

    /// <summary>
    /// The same value sets HttpWebRequest.Timeout, ReadWriteTimeout and the abort timer in Send: 8
    /// s for launcher, 2.5 s for room requests whose nested payload action is input, snapshot or
    /// poll, and 10 s otherwise. The room action sits in JSON inside the outer payload string, so
    /// it needs two parses.
    /// </summary>
    private static int RequestTimeout(string operation, string encoded)
    {
        if (operation == "launcher") return 8000;
        if (operation == "room")
        {
            try
            {
                var request = JsonUtility.FromJson<Request>(encoded);
                var inner = request == null ? null : JsonUtility.FromJson<Request>(request.payload);
                if (inner != null && (inner.action == "input" || inner.action == "snapshot"
                    || inner.action == "poll")) return 2500;
            }
            catch { }
        }
        return 10000;
    }

    /// <summary>
    /// One shape for every outgoing body. JsonUtility writes all public fields, so fields a request
    /// does not use still go out with empty or zero values, and remember is true unless set
    /// otherwise.
    /// </summary>
    [Serializable] private sealed class Request
    {
        public string username, password, old_password, new_password, profile,
            token, operationId, idempotencyKey, code, productId, payload, operation,
            action, category, subject, message, email, identifier,
            currentPassword, challengeId, refreshToken, context, instanceLease;
        public int id, revision, mailId, roleId, ticketId;
        public int throughMessageId, targetId;
        public bool remember = true;
    }
    /// <summary>
    /// Fields read from server replies; Failure also uses this shape to build local error replies
    /// that callers handle the same way.
    /// </summary>
    [Serializable] private sealed class Reply
    {
        public bool ok, changed, idempotent, recoveredSave;
        public int code, revision;
        public int publicId;
        public string message, username, profile, token, displayName, serverTimeMs,
            refreshToken, reason, errorCode, requestId;
    }
    /// <summary>
    /// Envelope returned by async_begin and async_take. pending means not ready yet, stale means
    /// the id or session generation is no longer current, and response carries the inner reply
    /// JSON.
    /// </summary>
    [Serializable] private sealed class AsyncReply
    {
        public bool ok = true, pending, stale;
        public int id, sessionGeneration;
        public string response;
    }
    /// <summary>
    /// Shape of game-server.json, read by GetServiceUrl.
    /// </summary>
    [Serializable] private sealed class ServerConfiguration
    {
        public string url;
        public string certificatePin;
    }

    /// <summary>
    /// Session token; empty means signed out. It is written into request bodies, not headers.
    /// </summary>
    private static string token = "";
    private static string username = "";
    /// <summary>
    /// Raised by ResetSession and ConfigureService. Async requests and polls record it when they
    /// start and treat results from an older generation as stale.
    /// </summary>
    public static int SessionGeneration { get; private set; }
    public static int PublicId { get; private set; }
    public static string DisplayName { get; private set; } = "";
    public static bool HasAsyncRequest { get { return asyncRequest != null; } }
    public static bool IsAuthenticated { get { return !string.IsNullOrEmpty(token); } }
    /// <summary>
    /// Set by ForgetRemembered and cleared only after a successful password sign-in. While it is
    /// set, ReadRemembered returns "" so no stored refresh token is used.
    /// </summary>
    public static bool RequiresPassword { get; private set; }
    /// <summary>
    /// Falls back to "single" when the variable is unset, so each profile gets its own stored
    /// credential key.
    /// </summary>
    private static readonly string vaultProfile =
        Environment.GetEnvironmentVariable("ICE_MULTI_PROFILE") ?? "single";
    private static readonly bool hasWindowProfile =
        !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("ICE_MULTI_PROFILE"));
    /// <summary>
    /// Includes the service origin, so switching servers switches to a different stored credential.
    /// </summary>
    private static string VaultKey { get {
        return "game-session:" + DeviceIdentity.ServiceStorageOrigin(serviceUrl) + ":" + vaultProfile;
    } }
    /// <summary>
    /// Refresh token this process last saved or claimed, and the key it lives under.
    /// ForgetRemembered deletes the stored value only if it still equals this, so a newer token
    /// written by another instance under the same key is left in place.
    /// </summary>
    private static string ownedRefresh = "";
    private static string ownedVaultKey = "";
    private static string serverFingerprint = "";
    private static string serviceUrl = GetServiceUrl();
    /// <summary>
    /// Starts 10 s in the past so the first checkout preview is not throttled.
    /// </summary>
    private static float lastCheckoutPreview = -10f;
    /// <summary>
    /// With a profile variable set, the key is derived from the hash of VaultKey so profiles do not
    /// share a remembered username; otherwise it is plain "username".
    /// </summary>
    public static string UsernamePreferenceKey { get {
        return hasWindowProfile
            ? "ice_pc_profile_username." + DeviceIdentity.Hash(VaultKey)
            : "username";
    } }
    /// <summary>
    /// Runs the action under a system-wide named mutex built from the directory path and key,
    /// waiting at most 150 ms. An abandoned mutex counts as acquired. Returns false if the wait
    /// times out or anything throws, including the action. The mutex is released only if it was
    /// acquired.
    /// </summary>
    private static bool WithVaultLock(string key, Action action)
    {
        try
        {
            using (var mutex = new Mutex(false, "Global\\IceClash.Credentials." + DeviceIdentity.Hash(DeviceIdentity.DirectoryPath + "|" + key)))
            {
                bool acquired = false;
                try
                {
                    try { acquired = mutex.WaitOne(150); }
                    catch (AbandonedMutexException) { acquired = true; }
                    if (!acquired) return false;
                    action();
                    return true;
                }
                finally { if (acquired) mutex.ReleaseMutex(); }
            }
        }
        catch { return false; }
    }
    /// <summary>
    /// Returns "" when a password is required, when credential refresh is unavailable, or when the
    /// lock is not obtained, because value then stays at its initial "". With claim set, a
    /// non-empty value is recorded as owned so ForgetRemembered can remove it later.
    /// </summary>
    private static string ReadRemembered(bool claim)
    {
        if (RequiresPassword || !IcePcSecurity.CanRefreshCredentials) return "";
        string value = "";
        string key = VaultKey;
        WithVaultLock(key, () => { value = DeviceIdentity.Read(key); });
        if (claim && !string.IsNullOrEmpty(value)) { ownedRefresh = value; ownedVaultKey = key; }
        return value;
    }
    /// <summary>
    /// Ownership is recorded before the save, so it holds even when the lock or the save fails;
    /// that failure is only logged as a warning.
    /// </summary>
    private static void SaveRemembered(string value)
    {
        string key = VaultKey;
        ownedRefresh = value; ownedVaultKey = key;
        if (!WithVaultLock(key, delegate { DeviceIdentity.Save(key, value); }))
            UnityEngine.Debug.LogWarning("ICE_CREDENTIAL_SAVE_FAILED");
    }
    /// <summary>
    /// Always sets RequiresPassword, even when nothing is owned. The stored value is then deleted
    /// under the lock only if it still matches what this process owns.
    /// </summary>
    public static void ForgetRemembered()
    {
        RequiresPassword = true;
        string expected = ownedRefresh;
        string key = ownedVaultKey;
        ownedRefresh = ""; ownedVaultKey = "";
        if (string.IsNullOrEmpty(expected) || string.IsNullOrEmpty(key)) return;
        WithVaultLock(key, delegate
        {
            if (string.Equals(DeviceIdentity.Read(key), expected, StringComparison.Ordinal))
                DeviceIdentity.Forget(key);
        });
    }
    public static string CurrentServiceUrl { get { return serviceUrl; } }
    public static string ServerFingerprint { get { return serverFingerprint; } }
    public static bool IsLanServer { get { return serviceUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase); } }

    /// <summary>
    /// The fingerprint pin comes from the value after --ice-server-fingerprint, and a flag counts
    /// only if an argument follows it. The smoke flag switches the loopback default to port 18766.
    /// An unreadable game-server.json returns the loopback default straight away, without
    /// validation.
    /// </summary>
    private static string GetServiceUrl()
    {
        string[] args = Environment.GetCommandLineArgs();
        int pinIndex = Array.IndexOf(args, "--ice-server-fingerprint");
        string pin = pinIndex >= 0 && pinIndex + 1 < args.Length ? args[pinIndex + 1] : "";
        int i = Array.IndexOf(args, "--ice-account-service");
        // If --ice-account-service is absent, the older --ice-admin-url flag is accepted. When
        // neither is given, game-server.json overrides the loopback default, and a server chosen
        // with ConfigureService overrides both.
        if (i < 0) // 兼容旧启动入口
            i = Array.IndexOf(args, "--ice-admin-url");
        string url = i >= 0 && i + 1 < args.Length ? args[i + 1]
            : (Array.IndexOf(args, "--ice-pc-accounts-smoke") >= 0
                ? "http://127.0.0.1:18766" : "http://127.0.0.1:18765");
        string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "game-server.json");
        if (i < 0 && File.Exists(config))
        {
            try
            {
                var server = JsonUtility.FromJson<ServerConfiguration>(File.ReadAllText(config));
                url = server.url; pin = server.certificatePin ?? "";
            }
            catch (Exception)
            {
                return "http://127.0.0.1:18765";
            }
        }
        // Settings saved by ConfigureService replace the config file's URL and pin whenever no
        // command-line address was given.
        if (i < 0 && PlayerPrefs.HasKey("IceAccountServerUrl"))
        { url = PlayerPrefs.GetString("IceAccountServerUrl"); pin = PlayerPrefs.GetString("IceAccountServerFingerprint", ""); }
        string normalized, validationError;
        // An invalid address falls back to a loopback URL and clears the pin, so a bad setting
        // never reaches a remote host.
        if (!ValidateService(url, pin, out normalized, out validationError))
        {
            serverFingerprint = "";
            return IceLocalPreview.Enabled ? "http://127.0.0.1:1" : "http://127.0.0.1:18765";
        }
        // Stored without separators and uppercased, e.g. "ab:cd" becomes "ABCD", which matches the
        // uppercase hex that MatchesCertificate computes.
        serverFingerprint = pin.Replace(":", "").Replace(" ", "").ToUpperInvariant();
        return normalized;
    }

    private static bool ValidateService(string address, string pin, out string normalized, out string error)
    {
        normalized = "";
        error = "服务器地址配置无效。";
        Uri uri;
        if (!Uri.TryCreate(address, UriKind.Absolute, out uri)
            || !string.IsNullOrEmpty(uri.UserInfo) || uri.AbsolutePath != "/"
            || !string.IsNullOrEmpty(uri.Query) || !string.IsNullOrEmpty(uri.Fragment))
            return false;
        IPAddress parsed;
        bool loopback = IPAddress.TryParse(uri.Host, out parsed) && IPAddress.IsLoopback(parsed);
        if (IceLocalPreview.Enabled && !loopback) return false;
        if (uri.Scheme == "http" && loopback)
        {
            normalized = uri.GetLeftPart(UriPartial.Authority);
            error = "";
            return true;
        }
        if (uri.Scheme != "https") return false;
        pin = (pin ?? "").Replace(":", "").Replace(" ", "");
        if (pin.Length > 0 && (pin.Length != 64 || !Regex.IsMatch(pin, @"\A[0-9a-fA-F]{64}\z")))
        {
            error = "证书指纹配置无效。";
            return false;
        }
        normalized = uri.GetLeftPart(UriPartial.Authority);
        error = "";
        return true;
    }

    /// <summary>
    /// Refused in local preview and while signed in. On success the server and pin are saved to
    /// PlayerPrefs and SessionGeneration is raised, so any async or poll result still in flight
    /// comes back stale.
    /// </summary>
    public static bool ConfigureService(string address, string fingerprint, out string error)
    {
        if (IceLocalPreview.Enabled)
        {
            error = IceLocalPreview.LockedMessage;
            return false;
        }
        if (!string.IsNullOrEmpty(token))
        {
            error = "请先退出当前账号，再更换服务器。";
            return false;
        }
        string normalized;
        if (!ValidateService(address, fingerprint, out normalized, out error))
            return false;
        serviceUrl = normalized;
        serverFingerprint = (fingerprint ?? "").Replace(":", "").Replace(" ", "").ToUpperInvariant();
        PlayerPrefs.SetString("IceAccountServerUrl", serviceUrl);
        PlayerPrefs.SetString("IceAccountServerFingerprint", serverFingerprint);
        PlayerPrefs.Save();
        SessionGeneration++;
        return true;
    }

    /// <summary>
    /// A host-name mismatch always fails. Without a pin, any other policy error also fails. With a
    /// pin, chain errors are tolerated, but the certificate must be within its validity dates and
    /// the SHA-256 of its raw DER must equal the pin. The pin is expected in uppercase, as stored
    /// in serverFingerprint.
    /// </summary>
    private static bool MatchesCertificate(X509Certificate certificate,
        SslPolicyErrors errors, string pin)
    {
        if (certificate == null || (errors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            return false;
        if (string.IsNullOrEmpty(pin)) return errors == SslPolicyErrors.None;
        try
        {
            var supplied = new X509Certificate2(certificate);
            var now = DateTime.UtcNow;
            if (now < supplied.NotBefore.ToUniversalTime()
                || now > supplied.NotAfter.ToUniversalTime())
                return false;
            byte[] hash;
            using (var sha = System.Security.Cryptography.SHA256.Create())
                hash = sha.ComputeHash(supplied.RawData);
            // BitConverter gives uppercase hex pairs joined by dashes; removing the dashes leaves
            // 64 characters for a SHA-256 hash.
            string actual = BitConverter.ToString(hash).Replace("-", "");
            if (actual.Length != pin.Length) return false;
            int difference = 0;
            // ORs the XOR of every character pair instead of stopping at the first difference, so
            // every character is compared whatever the input.
            for (int i = 0; i < actual.Length; i++) difference |= actual[i] ^ pin[i];
            return difference == 0;
        }
        catch (Exception) { return false; }
    }

    /// <summary>同步入口保留给旧测试/工具；游戏主循环只使用异步 begin/take。</summary>
    public static string Execute(string operation, string json)
    {
        // Local and UI operations are answered directly, and network work is only allowed through
        // the async and poll operations; anything else returns -409. Any exception, such as a JSON
        // parse failure, becomes a -500 reply instead of propagating.
        try
        {
            if (operation == "preference_key")
                return "{\"ok\":true,\"key\":\"" + UsernamePreferenceKey + "\"}";
            if (operation == "async_begin") return BeginAsync(json);
            if (operation == "async_take")
                return TakeAsync(JsonUtility.FromJson<Request>(json));
            if (operation == "session_reset") { ResetSession(); return "{\"ok\":true}"; }
            if (operation == "trade_identity_prompt")
                return IceTradePanel.PresentIdentityFailure(json) ? "{\"ok\":true}" : "{\"ok\":false}";
            if (operation == "header_trophy")
            {
                IceHeaderTrophy.Fit(json);
                return "{\"ok\":true}";
            }
            if (operation == "checkout_preview")
            {
                if (IceLocalPreview.Enabled) return Failure(403, IceLocalPreview.LockedMessage);
                var payload = JsonUtility.FromJson<Request>(json);
                string url = CheckoutPreviewUrl(payload == null ? 0 : payload.id);
                if (url == null || IceServerWorker.Active) return Failure(400, "请求内容无效。");
                // Opens the browser at most once every 1.5 s of real time. A throttled call still
                // reports ok.
                if (Time.realtimeSinceStartup - lastCheckoutPreview >= 1.5f)
                {
                    lastCheckoutPreview = Time.realtimeSinceStartup;
                    Application.OpenURL(url);
                }
                return "{\"ok\":true}";
            }
            // Checks the credential store without claiming the token, so ownership is unchanged.
            if (operation == "security_status")
                return "{\"ok\":true,\"ready\":" + (IcePcSecurity.CanAuthenticate ? "true" : "false")
                    + ",\"remembered\":" + (string.IsNullOrEmpty(ReadRemembered(false)) ? "false" : "true") + "}";
            if (operation == "security_forget")
            {
                ForgetRemembered();
                ResetSession();
                return "{\"ok\":true}";
            }
            if (operation == "security_forms")
            {
                IceAccountForms.Attach();
                return "{\"ok\":true}";
            }
            if (operation == "prepared_start_failed")
            {
                var notice = JsonUtility.FromJson<Request>(json);
                IcePcGame.NotifyPreparedStartFailure(notice == null ? "" : notice.message);
                return "{\"ok\":true}";
            }
            // While the server worker is active, save and poll operations report pending and do
            // nothing.
            if (IceServerWorker.Active && new[]
                {"save_profile", "poll_start", "poll_take", "pending_save"}.Contains(operation))
                return "{\"ok\":true,\"pending\":true}";
            if (operation == "social_ui")
            {
                var input = JsonUtility.FromJson<Request>(json);
                if (input == null || input.action != "invite" || input.targetId <= 0
                    || IcePartyClient.Instance == null) return Failure(400, "邀请信息无效。");
                IcePartyClient.Instance.InviteFriend(input.targetId);
                return "{\"ok\":true}";
            }
            if (operation == "poll_start")
            {
                // Starts only when no poll or async request is running and a session exists. If a
                // save is awaiting confirmation, the poll replays that exact body as save_profile
                // instead of polling.
                if (poll == null && asyncRequest == null && !string.IsNullOrEmpty(token))
                {
                    pollRecoversSave = !string.IsNullOrEmpty(pendingSave);
                    string encoded = pollRecoversSave ? pendingSave
                        : JsonUtility.ToJson(new Request { token = token, revision = revision });
                    string pollOperation = pollRecoversSave ? "save_profile" : "poll";
                    pollToken = token;
                    pollGeneration = SessionGeneration;
                    poll = Task.Run(FreezeSend(pollOperation, encoded));
                }
                return "{\"ok\":true}";
            }
            if (operation == "poll_take")
            {
                // Not started or still running reads as pending, so the caller simply asks again.
                if (poll == null || !poll.IsCompleted)
                    return "{\"ok\":true,\"pending\":true}";
                string result = poll.Result;
                poll = null;
                // The task is cleared first, so a discarded result still lets the next poll_start
                // begin. A result is discarded if the token or generation changed, or an async
                // request started, while the poll ran.
                if (pollToken != token || pollGeneration != SessionGeneration
                    || asyncRequest != null)
                    return "{\"ok\":true,\"pending\":true}";
                var response = JsonUtility.FromJson<Reply>(result);
                // An auth rejection is handed to the security layer with the server message, and
                // the caller gets stale instead of the reply.
                if (!response.ok && (response.code == 401 || response.code == 403))
                {
                    IcePcSecurity.RejectSession(response.message);
                    return "{\"ok\":true,\"pending\":true,\"stale\":true}";
                }
                // A replay is settled by success or by a definite positive code below 500 other
                // than 408 or 429. Codes such as -503, 0, 5xx, 408 and 429 keep pendingSave for
                // the next poll. For example, a 409 carrying a profile clears it and is marked
                // recovered, while a 400 clears it without marking.
                if (pollRecoversSave && (response.ok || (response.code > 0 && response.code < 500
                    && response.code != 408 && response.code != 429)))
                {
                    pendingSave = null;
                    if (response.ok || (response.code == 409
                        && !string.IsNullOrEmpty(response.profile)))
                    {
                        response.changed = true;
                        response.recoveredSave = true;
                        result = JsonUtility.ToJson(response);
                    }
                }
                // 登录、恢复和登出覆盖本地版本；普通轮询不允许把较新快照降级。
                if ((response.ok || response.code == 409)
                    && response.revision < revision)
                    return "{\"ok\":true,\"pending\":true}";
                // Error replies that get this far are merged too, picking up any token, name or
                // newer revision they carry.
                Remember(response);
                return result;
            }
            if (operation == "pending_save")
            {
                // Lets the caller show that a lost save is still being confirmed.
                return string.IsNullOrEmpty(pendingSave) ? "{\"ok\":true,\"pending\":false}"
                    : "{\"ok\":true,\"pending\":true}";
            }
            return Failure(-409, "请通过异步账号请求提交此操作。");
        }
        catch (Exception)
        {
            return Failure(-500, "账号服务返回内容无效，请稍后重试。");
        }
    }

    /// <summary>
    /// Only product ids 1001-1008, 2001 and 2002 build a URL; any other id, or local preview,
    /// returns null.
    /// </summary>
    public static string CheckoutPreviewUrl(int productId)
    {
        if (IceLocalPreview.Enabled) return null;
        if ((productId < 1001 || productId > 1008) && productId != 2001 && productId != 2002)
            return null;
        return "https://shop.example/checkout?product=" + productId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Clears every session field and raises the generation. The poll and async tasks are dropped,
    /// not cancelled, and their late results are ignored because the generation no longer matches.
    /// transportTail is kept, so the next request still queues behind an abandoned send.
    /// </summary>
    private static void ResetSession()
    {
        SessionGeneration++;
        token = "";
        username = "";
        revision = 0;
        PublicId = 0;
        DisplayName = "";
        pendingSave = null;
        poll = null;
        asyncRequest = null;
    }

    /// <summary>
    /// Removes this process's stored refresh token as well as the in-memory session.
    /// </summary>
    public static void InvalidateSession() { ForgetRemembered(); ResetSession(); }

    /// <summary>
    /// authenticated records whether a token was sent, which decides whether a 401 ends the
    /// session. signIn covers token refresh as well as password sign-in, and passwordSignIn alone
    /// clears RequiresPassword.
    /// </summary>
    private sealed class AsyncRequest
    {
        public int id;
        public int generation;
        public string operation;
        public string encoded;
        public bool authenticated;
        public bool signIn;
        public bool passwordSignIn;
        public Task<string> task;
    }

    /// <summary>
    /// Checks run in a set order: the operation allow-list, a payload limit of 13 MiB (13,631,488
    /// UTF-8 bytes), a single outstanding request, and then a parseable inner payload.
    /// </summary>
    private static string BeginAsync(string json)
    {
        var request = JsonUtility.FromJson<Request>(json);
        if (request == null) return Failure(-1, "请求内容无效。");
        string operation = request.operation, payload = request.payload;
        string[] allowed = { "account", "register", "login", "change_password", "load_profile",
            "save_profile", "logout", "redeem", "claim_mail", "buy_product", "role_unlock",
            "legacy_action", "market", "community" };
        if (Array.IndexOf(allowed, operation) < 0)
            return Failure(-1, "不支持的账号操作。");
        if (payload == null || Encoding.UTF8.GetByteCount(payload) > 1024 * 1024 * 13)
            return Failure(-1, "请求内容无效或过大。");
        if (asyncRequest != null)
            return Failure(-409, "上一笔操作正在处理，请稍候。");
        var input = JsonUtility.FromJson<Request>(payload);
        if (input == null) return Failure(-1, "请求内容无效。");
        if (operation == "account" || operation == "login")
        {
            // Sign-in requests need the security layer ready and carry its context and instance
            // lease. A refresh claims the stored refresh token, and an empty one returns 401
            // without sending.
            if (!IcePcSecurity.CanAuthenticate)
                return Failure(-503, IceLocalization.Get("security", "connecting", "Connecting…"));
            input.context = IcePcSecurity.ContextJson();
            input.instanceLease = IcePcSecurity.Lease;
            input.remember = true;
            if (input.action == "refresh")
            {
                input.refreshToken = ReadRemembered(true);
                if (string.IsNullOrEmpty(input.refreshToken))
                    return Failure(401, IceLocalization.Get("security", "signIn", "Please sign in."));
            }
        }
        // While a lost save is unconfirmed, only logout may go ahead; the caller gets -504.
        if (!string.IsNullOrEmpty(pendingSave) && operation != "logout")
            return Failure(-504, "上一笔操作正在确认，请稍后查看资产，暂勿重复操作。");
        // Sign-in operations start from a cleared session, so the request below is stamped with an
        // empty token and revision 0. pendingSave is already known to be empty at this point.
        if (operation == "register" || operation == "login"
            || (operation == "account" && (input.action == "login"
                || input.action == "finish_register" || input.action == "refresh")))
            ResetSession();
        // The server receives the refresh token this process owns so it can revoke it, and the
        // local copy is removed before sending.
        if (operation == "account" && input.action == "logout") { input.refreshToken = ownedRefresh; ForgetRemembered(); }
        // Stamped after any reset, so every request carries the session state as it stands when it
        // leaves.
        input.token = token; input.revision = revision;
        // 多条一级玩法入口共享同一 legacy_action 与 token。只有服务端确定没有
        // 执行时才会回到入口，因此同一入口的重试复用操作 ID，财务类服务仍会
        // 返回既有结果；任何字段变化都形成新 ID，不能在此缓存/伪造奖励。
        if (operation != "legacy_action" || string.IsNullOrEmpty(input.operationId))
            input.operationId = Guid.NewGuid().ToString("N");
        else if (input.operationId.Length < 8 || input.operationId.Length > 128
            || input.operationId.Any(delegate(char c) {
                // A reused ID must be 8-128 characters long and contain only letters, digits, '-'
                // and '_'.
                return !char.IsLetterOrDigit(c) && c != '-' && c != '_'; }))
            return Failure(-1, "操作凭据无效，请重新打开界面。");
        // The idempotency key always equals the operation ID, so a reused legacy_action ID repeats
        // the same key.
        input.idempotencyKey = input.operationId;
        string encoded = JsonUtility.ToJson(input);
        // The body was encoded above with the old token, so the server still learns which session
        // to end while local state is cleared at once.
        if (operation == "logout"
            || (operation == "account" && input.action == "logout"))
        {
            ForgetRemembered();
            ResetSession();
        }
        bool passwordSignIn = operation == "register" || operation == "login"
            || (operation == "account" && (input.action == "login"
                || input.action == "finish_register"));
        var current = new AsyncRequest {
            id = ++asyncSequence, generation = SessionGeneration, operation = operation,
            encoded = encoded, authenticated = !string.IsNullOrEmpty(input.token),
            passwordSignIn = passwordSignIn,
            signIn = passwordSignIn || (operation == "account" && input.action == "refresh") };
        var send = FreezeSend(operation, encoded);
        // A save_profile or legacy_action whose first attempt returns -503 (a transport failure
        // from Send) is sent once more at once, and the second result is used whatever it is.
        Func<string> work = delegate {
            string result = send();
            if (operation == "save_profile" || operation == "legacy_action")
            {
                var reply = JsonUtility.FromJson<Reply>(result);
                if (reply.code == -503) result = send();
            }
            return result;
        };
        // If an earlier send is still running, this one waits for it whatever its outcome, so at
        // most one chained send is on the wire at a time.
        current.task = transportTail != null && !transportTail.IsCompleted
            ? transportTail.ContinueWith(previous => work(), TaskScheduler.Default)
            : Task.Run(work);
        transportTail = current.task;
        asyncRequest = current;
        // The caller passes this id back to async_take to collect the result.
        return JsonUtility.ToJson(new AsyncReply { id = current.id, pending = true,
            sessionGeneration = current.generation });
    }

    /// <summary>
    /// A take for an unknown id, or after the generation changed, is stale.
    /// </summary>
    private static string TakeAsync(Request request)
    {
        var current = asyncRequest;
        if (current == null || request == null || current.id != request.id
            || current.generation != SessionGeneration)
            return JsonUtility.ToJson(new AsyncReply { stale = true });
        if (!current.task.IsCompleted)
            return JsonUtility.ToJson(new AsyncReply { id = current.id, pending = true });
        // A faulted or cancelled task becomes a -500 reply.
        string response = current.task.IsFaulted || current.task.IsCanceled
            ? Failure(-500, "账号服务返回内容无效，请稍后重试。") : current.task.Result;
        var reply = JsonUtility.FromJson<Reply>(response);
        // If the server accepted a sign-in but the security layer cannot complete it yet, the
        // request stays current and pending, and the next take runs the completion check again.
        if (reply != null && reply.ok && current.signIn
            && !string.IsNullOrEmpty(reply.token)
            && !IcePcSecurity.TryCompleteSignIn())
            return JsonUtility.ToJson(new AsyncReply { id = current.id, pending = true,
                sessionGeneration = current.generation });
        asyncRequest = null;
        if (reply == null)
            return JsonUtility.ToJson(new AsyncReply { id = current.id,
                response = Failure(-500, "账号服务返回内容无效，请稍后重试。") });
        // A 401 on a request sent with a token ends the session, and the caller sees stale.
        if (current.authenticated && !reply.ok && reply.code == 401)
        {
            IcePcSecurity.RejectSession(reply.message);
            return JsonUtility.ToJson(new AsyncReply { id = current.id, stale = true });
        }
        // Any 401 on an account request removes the stored refresh token, so a rejected token is
        // not tried again.
        if (current.operation == "account" && reply.code == 401)
            ForgetRemembered();
        if (reply.ok && current.passwordSignIn && !string.IsNullOrEmpty(reply.token))
            RequiresPassword = false;
        // The -503 survived the retry. The body is kept for poll replay, and the caller gets -504
        // so the operation is not repeated; Remember is skipped.
        if (current.operation == "save_profile" && reply.code == -503)
        {
            pendingSave = current.encoded;
            response = Failure(-504, "连接中断，上一笔操作正在确认。恢复连接后会自动核对，请勿重复操作。");
        }
        // 登出是单向清除；丢弃其迟到旧回复，不能再写回会话/存档字段。
        else if (current.operation != "logout") Remember(reply);
        // Carries the current generation so the caller can tell whether the session changed while
        // it waited.
        return JsonUtility.ToJson(new AsyncReply { id = current.id,
            response = response, sessionGeneration = SessionGeneration });
    }

    /// <summary>
    /// Captures the address, pin and the two failure replies now. Those replies are built by
    /// Failure, so they also carry the username and revision at this moment.
    /// </summary>
    private static Func<string> FreezeSend(string operation, string encoded)
    {
        string address = serviceUrl, pin = serverFingerprint,
            unavailable = Failure(-503, "暂时无法连接游戏服务，请稍后重试。"),
            interrupted = Failure(-503, "账号服务连接中断，请重试。");
        return delegate {
            return Send(operation, encoded, address, pin, unavailable, interrupted); };
    }

    /// <summary>副本入口走账号服务器服务端权威，不暴露可伪造的本地构筑。</summary>
    public static string SendExtraction(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return Failure(401, "请先登录账号。");
        return Send("extraction", JsonUtility.ToJson(new Request
        {
            token = token, revision = revision, payload = payload, operationId = operationId }));
    }

    public static Func<string> FreezeExtractionRequest(string payload, string operationId)
    {
        // An empty token gives a delegate that returns 401 without sending; otherwise the body,
        // address and pin are fixed now.
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string encoded = JsonUtility.ToJson(new Request { token = token, revision = revision,
            payload = payload, operationId = operationId });
        return FreezeSend("extraction", encoded);
    }

    public static string SendMatch(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return Failure(401, "请先登录账号。");
        // Match requests carry no revision.
        return Send("match", JsonUtility.ToJson(new Request
        {
            token = token, payload = payload, operationId = operationId }));
    }

    public static Func<string> FreezeMatchRequest(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string encoded = JsonUtility.ToJson(new Request { token = token, payload = payload,
            operationId = operationId });
        // Only the body is fixed here; Send reads the service address and pin when the delegate
        // runs, not when it is created.
        return delegate { return Send("match", encoded); };
    }

    public static Func<string> FreezePartyRequest(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string encoded = JsonUtility.ToJson(new Request { token = token, payload = payload,
            operationId = operationId });
        return delegate { return Send("party", encoded); };
    }

    public static Func<string> FreezeRoomRequest(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string encoded = JsonUtility.ToJson(new Request { token = token, payload = payload,
            operationId = operationId });
        return delegate { return Send("room", encoded); };
    }

    /// <summary>
    /// Delegated entirely to the server worker.
    /// </summary>
    public static Func<string> FreezeWorkerRequest(string payload, string operationId)
    { return IceServerWorker.FreezeRequest(payload, operationId); }

    public static void AcceptExtraction(string json)
    {
        // Merges a reply obtained elsewhere by the same rules as any other reply.
        Remember(JsonUtility.FromJson<Reply>(json));
    }

    public static string CurrentUsername { get { return username; } }

    /// <summary>
    /// Keeps the payload's own fields and overwrites only the token and operation ID.
    /// </summary>
    public static string SendSupport(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return Failure(401, "请先登录账号。");
        var input = JsonUtility.FromJson<Request>(payload);
        input.token = token;
        input.operationId = operationId;
        return Send("support", JsonUtility.ToJson(input));
    }

    public static string SendMarket(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return Failure(401, "请先登录账号。");
        return Send("market", JsonUtility.ToJson(new Request
        { token = token, revision = revision, payload = payload, operationId = operationId }));
    }

    public static Func<string> FreezeMarketRequest(string payload, string operationId)
    {
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string encoded = JsonUtility.ToJson(new Request { token = token, revision = revision,
            payload = payload, operationId = operationId });
        return delegate { return Send("market", encoded); };
    }

    /// <summary>
    /// Only "state" and "start" are accepted. The command travels as nested JSON in payload, and
    /// each call gets a fresh operation ID.
    /// </summary>
    public static Func<string> FreezeIdentityRequest(string action)
    {
        if (action != "state" && action != "start")
            return delegate { return Failure(400, "请求内容无效。"); };
        if (string.IsNullOrEmpty(token)) return delegate { return Failure(401, "请先登录账号。"); };
        string command = JsonUtility.ToJson(new Request { action = action });
        string encoded = JsonUtility.ToJson(new Request
        {
            token = token,
            revision = revision,
            payload = command,
            operationId = Guid.NewGuid().ToString("N")
        });
        return FreezeSend("identity", encoded);
    }

    /// <summary>
    /// Fields are overwritten only by non-empty or positive values, so a sparse error reply leaves
    /// existing data alone. A refresh token is saved only from a successful reply. For the
    /// revision: with local 7, an ok reply at 5 keeps 7, while a 409 carrying a profile at 9 raises
    /// it to 9.
    /// </summary>
    private static void Remember(Reply reply)
    {
        if (reply == null) return;
        if (reply.ok && !string.IsNullOrEmpty(reply.refreshToken))
            SaveRemembered(reply.refreshToken);
        if (reply.publicId > 0) PublicId = reply.publicId;
        if (!string.IsNullOrEmpty(reply.displayName)) DisplayName = reply.displayName;
        if (!string.IsNullOrEmpty(reply.token)) token = reply.token;
        if (!string.IsNullOrEmpty(reply.username)) username = reply.username;
        // 财务类操作即使校验密码失败也会返回最新资料；revision 登出/恢复遵循
        // 服务器权威，保持最大版本，避免沿用旧本地资料推送回服务器。
        // 409 冲突是唯一的已读权威资料例外：必须读取 displayName/PublicId，
        // 但不能用其中的旧 revision 降级本地乐观编号。
        if (reply.revision >= revision && (reply.ok
            || (reply.code == 409 && !string.IsNullOrEmpty(reply.profile))))
            revision = reply.revision;
    }

    /// <summary>
    /// Captures the current address and pin and sends at once on the calling thread.
    /// </summary>
    private static string Send(string operation, string json)
    {
        return FreezeSend(operation, json)();
    }

    /// <summary>
    /// Only these operations ask for gzip; all others receive plain bodies.
    /// </summary>
    private static bool CompressibleResponse(string operation)
    {
        // gzip 属内部封套，读回后仍交给既有完整性校验。
        return operation == "extraction" || operation == "match" || operation == "party"
            || operation == "room" || operation == "community";
    }

    /// <summary>
    /// Accepts gzip or identity. Any other encoding throws IOException, which Send reports as
    /// interrupted. For gzip, raw and decoded byte counts are kept apart. The response counts as
    /// complete only if the gzip length trailer matches the decoded length and, when Content-Length
    /// is known, the raw byte count matches it.
    /// </summary>
    private static string ReadResponse(HttpWebResponse response,
        IceNetworkTelemetry.Measurement measured, TransportDiagnostic diagnostic)
    {
        string encoding = (response.ContentEncoding ?? "").Trim();
        bool compressed = string.Equals(encoding, "gzip", StringComparison.OrdinalIgnoreCase);
        diagnostic.responseEncoding = compressed ? "gzip"
            : encoding.Length == 0
                || string.Equals(encoding, "identity", StringComparison.OrdinalIgnoreCase)
            ? "identity" : "unsupported";
        if (diagnostic.responseEncoding == "unsupported")
            throw new IOException("Unsupported response encoding");
        if (!compressed)
        {
            using (var raw = new IceNetworkTelemetry.ReadStream(response.GetResponseStream(),
                    measured, response.ContentLength))
            using (var reader = new StreamReader(raw, Encoding.UTF8))
                return DiagnosticResponse(reader.ReadToEnd(), response, diagnostic);
        }
        var decodedMeasured = new IceNetworkTelemetry.Measurement();
        using (var encoded = new IceNetworkTelemetry.ReadStream(response.GetResponseStream(),
                measured, response.ContentLength))
        using (var trailer = new GzipTrailerStream(encoded))
        using (var gzip = new System.IO.Compression.GZipStream(trailer,
            System.IO.Compression.CompressionMode.Decompress))
        using (var decoded = new IceNetworkTelemetry.ReadStream(gzip, decodedMeasured, -1L))
        using (var reader = new StreamReader(decoded, Encoding.UTF8))
        {
            var body = reader.ReadToEnd();
            measured.ResponseComplete = trailer.Complete(decodedMeasured.ResponseBytes)
                && (response.ContentLength < 0 || measured.ResponseBytes == response.ContentLength);
            if (!measured.ResponseComplete)
                throw new IOException("Incomplete compressed response");
            return DiagnosticResponse(body, response, diagnostic);
        }
    }

    /// <summary>
    /// Pass-through stream that keeps the last 8 bytes it has read. In the gzip format (RFC 1952)
    /// those bytes are the CRC-32 followed by the uncompressed length mod 2^32, little-endian. At
    /// least 18 bytes are required: a 10-byte header plus the 8-byte trailer.
    /// </summary>
    private sealed class GzipTrailerStream : Stream
    {
        private readonly Stream inner;
        private long count;
        private readonly byte[] tail = new byte[8];
        public GzipTrailerStream(Stream source) { inner = source; }
        public bool Complete(long decodedBytes)
        {
            // Little-endian: bytes 0x10, 0x27, 0x00, 0x00 give 10000. decodedBytes is cast to uint
            // so the comparison also works mod 2^32.
            uint expected = (uint)(tail[4] | tail[5] << 8 | tail[6] << 16 | tail[7] << 24);
            return count >= 18 && expected == (uint)decodedBytes;
        }
        public override int Read(byte[] buffer, int offset, int length)
        {
            int read = inner.Read(buffer, offset, length);
            count += read;
            // A chunk of 8 or more bytes supplies the whole tail. A shorter chunk shifts the old
            // tail left and appends: after reading 3 bytes, the old bytes 3..7 become 0..4 and the
            // new bytes fill 5..7.
            if (read >= 8) Buffer.BlockCopy(buffer, offset + read - 8, tail, 0, 8);
            else if (read > 0) { Buffer.BlockCopy(tail, read, tail, 0, 8 - read);
                Buffer.BlockCopy(buffer, offset, tail, 8 - read, read); }
            return read;
        }
        public override bool CanRead { get { return inner.CanRead; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); } }
        public override void Flush() { inner.Flush(); }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
        public override void Write(byte[] buffer, int offset, int length) { throw new NotSupportedException(); }
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }

    public static Func<string> FreezeSecurityRequest(string operation, string json)
    {
        return FreezeSend(operation, json);
    }

    /// <summary>账号保活请求；action 默认为 heartbeat。</summary>
    public static Func<string> FreezeSecurityHeartbeat(string action = "heartbeat")
    {
        // The token, context and lease are captured when this is called, not when the heartbeat
        // runs.
        return FreezeSend("account", JsonUtility.ToJson(new Request
        {
            action = action, token = token, context = IcePcSecurity.ContextJson(),
            instanceLease = IcePcSecurity.Lease
        }));
    }

    /// <summary>账号保活在后台任务中执行，不占用游戏请求队列。</summary>
    public static Task<string> StartSecurityHeartbeat()
    {
        Task<string> batched;
        // An automation batch may take over the heartbeat; otherwise it runs on its own background
        // task, outside the transportTail chain.
        if (IceAuthorizedAutomation.TryBatchHeartbeat(token, out batched)) return batched;
        return Task.Run(FreezeSecurityHeartbeat());
    }

    private static string Send(string operation, string json, string address,
        string pin, string unavailable, string interrupted)
    {
        // The diagnostic starts pessimistic: reason NETWORK_INTERRUPTED, a fresh request id and
        // proxyMode "invalid". Each later step overwrites what it learns. Failures the catches
        // below cover return the captured failure replies; other exceptions propagate after the
        // finally block has recorded diagnostics.
        var diagnostic = new TransportDiagnostic
        {
            operation = DiagnosticOperation(operation, json), phase = "request_setup",
            reason = "NETWORK_INTERRUPTED",
            requestId = Guid.NewGuid().ToString("N"),
            webExceptionStatus = "", gameVersion = diagnosticGameVersion,
            proxyMode = "invalid",
            transportRuntime = Type.GetType("Mono.Runtime") != null ? "mono"
                : Environment.Version.Major == 4 ? "net_framework" : "other"
        };
        var timer = Stopwatch.StartNew();
        int timedOut = 0;
        Timer timeout = null;
        var measured = new IceNetworkTelemetry.Measurement();
        try
        {
            var request = (HttpWebRequest)WebRequest.Create(address + "/api/game/" + operation);
            request.UserAgent = "IceClashGame/23.0.9";
            if (request.RequestUri.Scheme == "https")
            {
                string expectedFingerprint = pin;
                // The callback uses the pin captured for this request and marks that TLS
                // validation was reached, so a failure after this point is told apart from one
                // before the handshake.
                request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                {
                    diagnostic.tlsValidationReached = true;
                    diagnostic.phase = "tls_validation";
                    return MatchesCertificate(certificate, errors, expectedFingerprint);
                };
            }
            // A redirect reply is handled as the response itself rather than followed to another
            // address.
            request.AllowAutoRedirect = false;
            request.Method = "POST";
            // Also reports the proxy mode. A proxy configuration error is caught below as
            // NETWORK_PROXY_CONFIG.
            request.Proxy = IcePcNetworkRoute.Resolve(request.RequestUri, out diagnostic.proxyMode);
            request.ContentType = "application/json; charset=utf-8";
            if (CompressibleResponse(operation))
            {
                request.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
                request.Headers["X-Ice-Response-Compression"] = "1";
            }
            int timeoutMs = RequestTimeout(operation, json);
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.Headers["X-Ice-Request-Id"] = diagnostic.requestId;
            request.KeepAlive = true;
            // Security and launcher traffic uses its own connection group, so it does not queue
            // behind game requests on shared connections.
            if (operation == "launcher" || (operation == "account" && (diagnostic.operation == "account_heartbeat" || diagnostic.operation == "account_disconnect")))
                request.ConnectionGroupName = "ice-security";
            request.ServicePoint.ConnectionLimit = 8;
            request.ServicePoint.Expect100Continue = false;
            request.ServicePoint.UseNagleAlgorithm = false;
            // JSON 可能承载密码或会话令牌，发送后立即清除字节缓冲。
            byte[] body = Encoding.UTF8.GetBytes(json);
            request.ContentLength = body.Length;
            // 超时通过中止请求表达。
            timeout = new Timer(delegate {
                Interlocked.Exchange(ref timedOut, 1);
                try { request.Abort(); } catch {}
            }, null, timeoutMs, Timeout.Infinite);
            try
            {
                diagnostic.phase = "request_stream";
                long mark = timer.ElapsedMilliseconds;
                Stream stream;
                try { stream = request.GetRequestStream(); }
                finally
                {
                    // Each phase's time is measured even when the step throws, and clamped to
                    // 0..60000 ms.
                    diagnostic.requestStreamMs = Math.Max(0,
                        Math.Min(60000, timer.ElapsedMilliseconds - mark));
                }
                using (stream)
                {
                    diagnostic.phase = "request_write";
                    mark = timer.ElapsedMilliseconds;
                    try
                    {
                        stream.Write(body, 0, body.Length);
                        measured.RequestBytes = body.Length;
                        measured.RequestMeasured = measured.RequestComplete = true;
                    }
                    finally
                    {
                        diagnostic.requestWriteMs = Math.Max(0,
                            Math.Min(60000, timer.ElapsedMilliseconds - mark));
                    }
                }
            }
            finally { Array.Clear(body, 0, body.Length); }
            // The body buffer was cleared by the finally above, whether the write succeeded or
            // not.
            diagnostic.phase = "response_headers";
            long responseMark = timer.ElapsedMilliseconds;
            HttpWebResponse response;
            try
            {
                // A non-success status throws WebException, and the catch below reads the error
                // body so the server's JSON reply still reaches the caller.
                response = (HttpWebResponse)request.GetResponse();
            }
            finally
            {
                diagnostic.responseHeadersMs = Math.Max(0,
                    Math.Min(60000, timer.ElapsedMilliseconds - responseMark));
            }
            using (response)
            {
                diagnostic.phase = "response_body";
                diagnostic.httpStatus = (int)response.StatusCode;
                responseMark = timer.ElapsedMilliseconds;
                try { return ReadResponse(response, measured, diagnostic); }
                finally
                { diagnostic.responseReadMs = Math.Max(0,
                    Math.Min(60000, timer.ElapsedMilliseconds - responseMark)); }
            }
        }
        catch (IcePcProxyConfigurationException)
        {
            diagnostic.reason = "NETWORK_PROXY_CONFIG";
            return unavailable;
        }
        catch (WebException exception)
        {
            // An error response is read like a success, so a rejection reply with its code and
            // message is returned as-is. Reading it can still fail on encoding, IO or abort.
            diagnostic.webExceptionStatus = exception.Status.ToString();
            HttpWebResponse errorResponse = exception.Response as HttpWebResponse;
            if (exception.Response != null)
            {
                diagnostic.phase = "response_body";
                if (errorResponse != null) diagnostic.httpStatus = (int)errorResponse.StatusCode;
                try { using (exception.Response) return ReadResponse(errorResponse, measured, diagnostic); }
                catch (InvalidDataException)
                { diagnostic.reason = "NETWORK_RESPONSE_ENCODING"; return interrupted; }
                catch (IOException) { diagnostic.reason = timedOut != 0 ? "NETWORK_TIMEOUT" : "NETWORK_INTERRUPTED"; return interrupted; }
                catch (WebException) { diagnostic.reason = timedOut != 0 ? "NETWORK_TIMEOUT" : "NETWORK_INTERRUPTED"; return interrupted; }
            }
            // With no response, the status decides the reason: any abort from the timer or a
            // timeout status means NETWORK_TIMEOUT, then DNS, TLS trust, TLS handshake and connect
            // failures, and everything else is NETWORK_INTERRUPTED.
            diagnostic.reason = timedOut != 0 || exception.Status == WebExceptionStatus.Timeout
                ? "NETWORK_TIMEOUT"
                : exception.Status == WebExceptionStatus.NameResolutionFailure
                    || exception.Status == WebExceptionStatus.ProxyNameResolutionFailure ? "NETWORK_DNS"
                : exception.Status == WebExceptionStatus.TrustFailure ? "NETWORK_TLS_TRUST"
                : exception.Status == WebExceptionStatus.SecureChannelFailure ? "NETWORK_TLS_HANDSHAKE"
                : exception.Status == WebExceptionStatus.ConnectFailure ? "NETWORK_CONNECT" : "NETWORK_INTERRUPTED";
            return unavailable;
        }
        catch (InvalidDataException)
        {
            diagnostic.reason = "NETWORK_RESPONSE_ENCODING";
            return interrupted;
        }
        catch (IOException)
        {
            diagnostic.reason = timedOut != 0 ? "NETWORK_TIMEOUT" : "NETWORK_INTERRUPTED";
            return interrupted;
        }
        finally
        {
            // Always runs: the timer is disposed, then telemetry is recorded with failed meaning
            // any reason other than CHECK_OK, then the diagnostic is queued.
            if (timeout != null) timeout.Dispose();
            diagnostic.durationMs = Math.Max(0, Math.Min(60000, timer.ElapsedMilliseconds));
            IceNetworkTelemetry.Record(diagnostic.operation, diagnostic.reason != "CHECK_OK",
                diagnostic.reason == "NETWORK_TIMEOUT", timer.ElapsedMilliseconds, measured);
            RecordTransportDiagnostic(diagnostic);
        }
    }
    /// <summary>
    /// Builds a local error reply in the server's shape with the localized message and the current
    /// username and revision, so callers handle it like a server reply.
    /// </summary>
    private static string Failure(int code, string message)
    {
        return JsonUtility.ToJson(new Reply { ok = false, code = code,
            message = IceLocalization.T(message), username = username, revision = revision });
    }
}
