/*
 * Runs the process as a headless battle host when it is started with a --ice-worker-config
 * argument. Before the first scene loads, it creates a persistent object, reads a JSON file naming
 * a room, a token and a loopback HTTP service, and posts a bootstrap request from a background
 * task. Update polls that task each frame, retries failures after one second, and quits on code
 * 403 or 404 or after 75 seconds. On success it feeds the reply's profile to
 * OfflineBootstrap.StartServerWorker and the reply itself to IcePartyClient.AcceptMatchReply. Once
 * joined, it exits when the room phase is "closed" or when MarkContact has been silent for 30
 * seconds.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;

/// <summary>A dedicated battle host started with a worker configuration file.</summary>
[DefaultExecutionOrder(-150)] public sealed class IceServerWorker : MonoBehaviour
{
    /// <summary>
    /// Active is computed once from the command line, and every static entry point returns early or
    /// answers with a 403 failure when it is false.
    /// </summary>
    public static bool Active { get; private set; } = Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-worker-config") >= 0;
    /// <summary>
    /// configuration is read from the file in Awake and shared by every FreezeRequest call;
    /// lastContact holds the realtimeSinceStartup of the last MarkContact.
    /// </summary>
    private static Configuration configuration; private static float lastContact;
    [Serializable] private sealed class Configuration { public string roomId, workerToken, serviceUrl; }
    [Serializable] private sealed class Envelope { public string roomId, workerToken, payload, operationId; }
    [Serializable] private sealed class Bootstrap { public bool ok; public int code; public string profile; }
    private Task<string> request; private string reply; public static bool ProfileReady { get; private set; }
    /// <summary>
    /// joined switches Update from bootstrap mode to watchdog mode; retryAt is the earliest time of
    /// the next bootstrap attempt.
    /// </summary>
    private bool joined; private float deadline, retryAt;

    public static void MarkContact()
    {
        if (Active) lastContact = Time.realtimeSinceStartup;
    }

    public static void IdentityRejected()
    {
        if (!Active) return;
        UnityEngine.Debug.LogWarning("ICE_WORKER_IDENTITY_REVOKED");
        Application.Quit(14);
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Install()
    {
        if (!Active) return;
        GameObject host = new GameObject("IceServerWorker");
        UnityEngine.Object.DontDestroyOnLoad(host);
        host.AddComponent<IceServerWorker>();
    }

    private void Awake()
    {
        Application.runInBackground = true; QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60; AudioListener.volume = 0f;
        // Calling MarkContact here starts the 30-second silence timer from startup.
        deadline = Time.realtimeSinceStartup + 75f; MarkContact();
        try
        {
            string[] argv = Environment.GetCommandLineArgs();
            int index = Array.IndexOf(argv, "--ice-worker-config");
            // The path is the argument after the flag; if the flag is last, indexing throws and
            // the catch quits with code 12.
            configuration = UnityEngine.JsonUtility.FromJson<Configuration>(File.ReadAllText(argv[index + 1]));
            Uri uri;
            if (configuration == null || string.IsNullOrEmpty(configuration.roomId) ||
                string.IsNullOrEmpty(configuration.workerToken) ||
                !Uri.TryCreate(configuration.serviceUrl, UriKind.Absolute, out uri) ||
                uri.Scheme != "http" || !IPAddress.TryParse(uri.Host, out IPAddress address) ||
                !IPAddress.IsLoopback(address) || !string.IsNullOrEmpty(uri.UserInfo) ||
                uri.AbsolutePath != "/" || !string.IsNullOrEmpty(uri.Query))
                throw new InvalidOperationException();
            // Each attempt gets a fresh operationId, and the blocking HTTP call runs on the thread
            // pool so it does not stall the frame.
            request = Task.Run(FreezeRequest("{\"action\":\"bootstrap\"}", Guid.NewGuid().ToString("N")));
        }
        catch (Exception) { UnityEngine.Debug.LogError("ICE_WORKER_CONFIG_INVALID"); Application.Quit(12); enabled = false; }
    }

    public static Func<string> FreezeRequest(string payload, string operationId)
    {
        // Update treats this fixed 403 reply as a rejected identity.
        if (!Active || configuration == null)
            return () => "{\"ok\":false,\"code\":403,\"message\":\"战斗服务身份无效\"}";
        string endpoint = configuration.serviceUrl.TrimEnd('/') + "/api/internal/worker";
        string body = UnityEngine.JsonUtility.ToJson(new Envelope {
            roomId = configuration.roomId, workerToken = configuration.workerToken,
            payload = payload, operationId = operationId
        });
        // The body is serialized now, so the returned function only performs the POST and can run
        // later on another thread.
        return () => Send(endpoint, body);
    }

    /// <summary>
    /// WebException and IOException become a returned string instead of a throw: an error body or a
    /// synthetic code -503. Other exceptions fault the calling task.
    /// </summary>
    private static string Send(string endpoint, string body)
    {
        try
        {
            HttpWebRequest wire = (HttpWebRequest)WebRequest.Create(endpoint);
            wire.Method = "POST"; wire.Proxy = null; wire.AllowAutoRedirect = false;
            wire.KeepAlive = true; wire.ServicePoint.ConnectionLimit = 8;
            wire.ServicePoint.Expect100Continue = false;
            wire.ServicePoint.UseNagleAlgorithm = false;
            wire.Timeout = wire.ReadWriteTimeout = 3500;
            wire.ContentType = "application/json; charset=utf-8";
            byte[] data = System.Text.Encoding.UTF8.GetBytes(body);
            wire.ContentLength = data.Length;
            using (Stream output = wire.GetRequestStream()) output.Write(data, 0, data.Length);
            using (WebResponse raw = wire.GetResponse())
            using (StreamReader input = new StreamReader(raw.GetResponseStream(), System.Text.Encoding.UTF8))
                return input.ReadToEnd();
        }
        catch (WebException failure)
        {
            // HTTP error statuses still carry a body, which is returned so the caller can read its
            // code, for example 403.
            if (failure.Response != null) using (WebResponse raw = failure.Response)
                using (StreamReader reader = new StreamReader(raw.GetResponseStream())) return reader.ReadToEnd();
            return "{\"ok\":false,\"code\":-503}";
        }
        catch (IOException) { return "{\"ok\":false,\"code\":-503}"; }
    }

    private void Update()
    {
        if (joined)
        {
            IcePartyClient.RoomState room = IcePartyClient.ActiveRoom;
            if (room != null && room.phase == "closed") { Application.Quit(0); return; }
            if (Time.realtimeSinceStartup - lastContact > 30f) { UnityEngine.Debug.LogWarning("ICE_WORKER_SERVICE_LOST"); Application.Quit(15); enabled = false; }
            return;
        }
        // deadline is never extended, so retries stop 75 seconds after Awake.
        if (Time.realtimeSinceStartup > deadline) { UnityEngine.Debug.LogError("ICE_WORKER_BOOTSTRAP_TIMEOUT"); Application.Quit(13); enabled = false; return; }
        if (request != null && request.IsCompleted)
        {
            // A faulted task is treated like an empty reply, which "{}" parses as ok false with
            // code 0, leading to a retry.
            reply = request.IsFaulted ? null : request.Result; request = null;
            Bootstrap status = null;
            try { status = UnityEngine.JsonUtility.FromJson<Bootstrap>(reply ?? "{}"); } catch (Exception) { }
            if (status == null || !status.ok)
            {
                // Only 403 and 404 are final; any other code, including -503, retries one second
                // later.
                if (status != null && (status.code == 403 || status.code == 404))
                { IdentityRejected(); enabled = false; return; }
                reply = null; retryAt = Time.realtimeSinceStartup + 1f;
            }
            else MarkContact();
        }
        // After a successful bootstrap, reply stays set, so no new request is sent and later
        // frames move on to the profile and lobby steps.
        if (reply == null)
        {
            if (request == null && Time.realtimeSinceStartup >= retryAt)
                request = Task.Run(FreezeRequest("{\"action\":\"bootstrap\"}", Guid.NewGuid().ToString("N")));
            return;
        }
        // Only a first returned element that is boolean true marks the profile ready; otherwise
        // the call repeats on the next frame in login mode.
        if (IcePcGame.Mode == IcePcGame.PcMode.Login && !ProfileReady)
        {
            Bootstrap status = UnityEngine.JsonUtility.FromJson<Bootstrap>(reply);
            object[] arguments = Util.CallMethod("OfflineBootstrap", "StartServerWorker", new object[] { status.profile });
            ProfileReady = arguments != null && arguments.Length > 0 && arguments[0] is bool && (bool)arguments[0];
            if (ProfileReady) UnityEngine.Debug.Log("ICE_WORKER_PROFILE_READY");
        }
        if (ProfileReady && IcePcGame.Mode == IcePcGame.PcMode.Lobby && IcePartyClient.Instance != null)
        {
            // If no room results, joined stays false and the same reply is passed again on the
            // next frame.
            IcePartyClient.AcceptMatchReply(reply);
            joined = IcePartyClient.ActiveRoom != null;
            UnityEngine.Debug.Log("ICE_WORKER_ROOM_JOINED");
        }
    }
}
