/*
 * Keeps a game install under one root directory current from a signed online manifest and starts
 * it. Inspect, Update and Launch each run through WithOperation, which admits one operation at a
 * time in this process through a semaphore and across processes through an exclusive lock file,
 * and links the caller's token to a lifetime token that Dispose cancels. Update fetches and
 * verifies the signed envelope, checks it against the installed one to block downgrades, fills a
 * staging directory from reused files or downloaded content-addressed blobs, moves it under
 * versions/ and then switches current.json. Inspect re-hashes the installed files instead; both
 * set ready and readyDirectory, which Launch uses after a service health check. Every path passes
 * through Under or SafePath so it stays inside the root and crosses no reparse point, and progress
 * and network events leave through the two callback fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;
namespace RalriZo
{
    public sealed class Updater : IDisposable
    {
        /// <summary>
        /// Compared with each manifest's minimumLauncherVersion; a release that asks for a higher
        /// launcher version is rejected.
        /// </summary>
        public const string LauncherVersion = "1.2.2";
        private readonly string root;
        /// <summary>
        /// The 8 MiB JSON limit matches the byte cap that manifest envelopes and local manifests
        /// are checked against.
        /// </summary>
        private readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = 8388608 };
        private Configuration config;
        /// <summary>
        /// The first value bounds the wait for a response; the second bounds each read or write on
        /// the response stream.
        /// </summary>
        private readonly int requestTimeoutMilliseconds = 30000, readTimeoutMilliseconds = 60000;
        /// <summary>
        /// One entry per retry, so a request gets at most three attempts; the entry for the failed
        /// attempt is raised to any Retry-After value.
        /// </summary>
        private readonly int[] networkRetryDelays = { 1000, 2500 };
        /// <summary>
        /// Allows one public operation at a time within this process; the lock file in
        /// AcquireUpdateLock covers other processes.
        /// </summary>
        private readonly SemaphoreSlim operationGate = new SemaphoreSlim(1);
        private readonly CancellationTokenSource lifetime = new CancellationTokenSource();
        /// <summary>
        /// 0 while live, 1 after Dispose; changed only through Interlocked so that only the first
        /// Dispose cancels.
        /// </summary>
        private int disposed;
        /// <summary>
        /// Starts as a no-op so Say can call it before a listener is attached.
        /// </summary>
        public Action<Progress> progress = _ => { };
        public Action<LauncherNetworkEvent> NetworkDiagnostic = _ => { };
        /// <summary>
        /// Update replaces this with a fresh instance, so counters such as downloadedBytes cover
        /// only the latest update.
        /// </summary>
        public Outcome result = new Outcome();
        /// <summary>
        /// Set by Inspect or Update; LaunchCore runs an inspection first while ready is still null.
        /// </summary>
        public Release ready; public string readyDirectory;
        /// <summary>
        /// Started by the first blob download of an update and reset at its start; Say derives the
        /// transfer speed from it.
        /// </summary>
        private readonly Stopwatch transferClock = new Stopwatch();
        /// <summary>
        /// Normalizes and creates the root, rejects a root that is or contains a reparse point,
        /// then loads the configuration, which throws if the file is missing, too large or has
        /// invalid URLs.
        /// </summary>
        public Updater(string installRoot)
        {
            root = NormalPath(installRoot);
            Directory.CreateDirectory(IoPath(root));
            SafePath(root);
            ReloadConfiguration();
        }

        private void ReloadConfiguration()
        {
            string path = Under("launcher-config.json");
            // FileInfo.Length throws when the file is missing, so a missing configuration surfaces
            // as an exception here as well.
            if (new FileInfo(path).Length > 65536)
                throw new InvalidDataException(DesktopLocale.T("启动配置不完整，请重新运行安装包修复。"));
            var loaded = json.Deserialize<Configuration>(File.ReadAllText(path, Encoding.UTF8));
            if (loaded == null)
                throw new InvalidDataException(DesktopLocale.T("启动配置不完整，请重新运行安装包修复。"));
            ValidateUrl(loaded.feedUrl);
            ValidateUrl(loaded.websiteUrl);
            // Assigned only after both URLs pass, so a failed reload during Update leaves the
            // previous configuration in place.
            config = loaded;
        }
        public void Dispose()
        {
            // Cancelling the lifetime source aborts any running operation and makes waiting ones
            // stop; later calls do nothing.
            if (Interlocked.Exchange(ref disposed, 1) == 0) lifetime.Cancel();
        }
        /// <summary>
        /// Runs one action under the in-process gate and the cross-process lock, passing it a token
        /// that fires on either the caller's cancellation or Dispose.
        /// </summary>
        private T WithOperation<T>(CancellationToken token, Func<CancellationToken, T> action)
        {
            if (Volatile.Read(ref disposed) != 0) throw new ObjectDisposedException("Updater");
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(token, lifetime.Token))
            {
                // Waiting with the linked token lets a Dispose or caller cancel release a caller
                // blocked behind another operation.
                operationGate.Wait(linked.Token);
                // Cancellation is checked again after the gate is won; the lock file is closed
                // before the gate is released in finally.
                try { linked.Token.ThrowIfCancellationRequested(); using (AcquireUpdateLock(linked.Token)) return action(linked.Token); }
                finally { operationGate.Release(); }
            }
        }
        /// <summary>
        /// Polls every 100 ms for an exclusive handle on the lock file and gives up with
        /// UpdateBusyException after 30 seconds; the caller owns and must close the returned
        /// stream.
        /// </summary>
        private FileStream AcquireUpdateLock(CancellationToken token)
        {
            var started = Stopwatch.StartNew(); bool waiting = false;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                try { return new FileStream(Under(".update-lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException error)
                {
                    // The low 16 bits of HResult carry the system error code; only the two codes
                    // checked below lead to waiting, any other IO error is rethrown at once.
                    int code = error.HResult & 0xffff;
                    if (code != 32 && code != 33) throw;
                    if (started.Elapsed.TotalSeconds >= 30) throw new UpdateBusyException();
                    // The waiting message is reported once per acquisition, not on every poll.
                    if (!waiting) { waiting = true; Say(DesktopLocale.T("Waiting for the current update to finish."), 0); }
                    // WaitOne returns true only when the token is cancelled, which then throws;
                    // otherwise the loop retries after 100 ms.
                    if (token.WaitHandle.WaitOne(100)) token.ThrowIfCancellationRequested();
                }
            }
        }
        /// <summary>
        /// Accepts only absolute https URLs, or plain http to a loopback host, with no whitespace
        /// or control characters, no user info and no fragment; anything else throws
        /// InvalidDataException.
        /// </summary>
        public static void ValidateUrl(string text)
        {
            Uri uri;
            if (string.IsNullOrWhiteSpace(text) || text.Any(c => char.IsWhiteSpace(c) || char.IsControl(c))
                || !Uri.TryCreate(text, UriKind.Absolute, out uri) || (uri.Scheme != "https" && !(uri.Scheme == "http" && uri.IsLoopback))
                || !string.IsNullOrEmpty(uri.UserInfo) || !string.IsNullOrEmpty(uri.Fragment))
                throw new InvalidDataException(DesktopLocale.T("服务地址无效：公网连接必须使用 HTTPS。"));
        }
        /// <summary>
        /// Produces 64 lowercase hex characters, the same form the manifest's sha256 fields must
        /// match.
        /// </summary>
        static string Hash(byte[] b)
        {
            using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(b)).Replace("-", "").ToLowerInvariant();
        }
        static string HashFile(string path)
        {
            using (var sha = SHA256.Create()) using (var stream = File.OpenRead(path)) return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
        }
        /// <summary>
        /// Strips an extended-length prefix (turning the UNC form back into a leading double
        /// backslash) so prefix comparisons in SafePath see ordinary full paths.
        /// </summary>
        static string NormalPath(string path)
        {
            if (path.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase)) path = @"\\" + path.Substring(8);
            else if (path.StartsWith(@"\\?\", StringComparison.Ordinal)) path = path.Substring(4);
            return Path.GetFullPath(path);
        }
        static string IoPath(string path)
        {
            string full = NormalPath(path);
            // Adds the extended-length prefix back for actual IO, so paths longer than MAX_PATH
            // still work. Where '/' separates paths (Mono on Linux) the prefix means nothing and
            // would be read as part of a relative name, so the plain full path is used.
            if (Path.DirectorySeparatorChar == '/') return full;
            // UNC paths get the extended UNC prefix and other full paths the plain extended
            // prefix.
            return full.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + full.Substring(2) : @"\\?\" + full;
        }
        /// <summary>
        /// Throws unless the path is the root or below it, case-insensitively, then walks parent by
        /// parent from the path up to the root and rejects any existing element, root included,
        /// that is a reparse point; missing elements are skipped.
        /// </summary>
        void SafePath(string path)
        {
            string full = NormalPath(path), prefix = root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (full != root && !full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(DesktopLocale.T("文件路径超出游戏目录。"));
            for (string p = full; !string.IsNullOrEmpty(p); p = Path.GetDirectoryName(p))
            {
                // The existence check comes first because File.GetAttributes throws for a path
                // that does not exist yet, such as a file about to be downloaded.
                if ((File.Exists(IoPath(p)) || Directory.Exists(IoPath(p))) && (File.GetAttributes(IoPath(p)) & FileAttributes.ReparsePoint) != 0) throw new InvalidDataException(DesktopLocale.T("游戏目录不能包含链接或目录重定向。"));
                if (string.Equals(p, root, StringComparison.OrdinalIgnoreCase)) break;
            }
        }
        /// <summary>
        /// Turns a slash-separated relative path into a checked extended-length path under the
        /// root; a rooted or escaping relative value fails in SafePath.
        /// </summary>
        string Under(string relative)
        {
            string path = NormalPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar)));
            SafePath(path);
            return IoPath(path);
        }
        /// <summary>
        /// Allows only non-empty relative paths up to 220 characters, split by forward slashes,
        /// whose segments are not empty, '.' or '..', do not end in a dot or space, hold no invalid
        /// file name characters and are not reserved device names; for example a segment "nul.txt"
        /// or a path containing a colon is rejected.
        /// </summary>
        static void ValidRelative(string p)
        {
            if (string.IsNullOrEmpty(p) || p.Length > 220 || p.StartsWith("/") || p.Contains("\\") || p.Contains(":") || p.Any(char.IsControl) || p.Split('/').Any(x => string.IsNullOrEmpty(x) || x == "." || x == ".." || x.EndsWith(".") || x.EndsWith(" ") || x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || Regex.IsMatch(x, @"^(CON|PRN|AUX|NUL|COM[0-9]|LPT[0-9])($|\.)", RegexOptions.IgnoreCase))) throw new InvalidDataException(DesktopLocale.T("更新清单包含无效文件路径。"));
        }
        /// <summary>
        /// Instance wrapper over the static check, used by Inspect and Update.
        /// </summary>
        public Release VerifyEnvelope(byte[] raw)
        {
            return VerifyManifestEnvelope(raw);
        }
        /// <summary>
        /// Parses the JSON envelope, verifies the RSA signature over the base64-decoded payload,
        /// then deserializes and validates the release; every failure throws InvalidDataException,
        /// OverflowException or a parsing exception, never returns null.
        /// </summary>
        public static Release VerifyManifestEnvelope(byte[] raw)
        {
            if (raw == null || raw.Length > 8388608) throw new InvalidDataException(DesktopLocale.T("版本记录过大。"));
            var ser = new JavaScriptSerializer { MaxJsonLength = 8388608 };
            var env = ser.Deserialize<Envelope>(Encoding.UTF8.GetString(raw));
            if (env == null || string.IsNullOrEmpty(env.payload) || string.IsNullOrEmpty(env.signature)) throw new InvalidDataException(DesktopLocale.T("更新清单不完整。"));
            var payload = Convert.FromBase64String(env.payload);
            using (var rsa = new RSACryptoServiceProvider()) {
                // Keeps the imported key out of the machine's key store.
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString("<RSAKeyValue><Modulus>pMhEj6dhUekHbTFwnFVkX/mFpopBieogZ4cZBHA5yNkTbj4YJ1/B2WtEaDrz6LDTsaxCp+MPUdvtVabKWJo7GdqkoaTYAxRjFZ1pE1DhgpagIeyLVgVLZqDMCY2mgCxa3bjiPyeg7D4xY38CsckP7nGSCUAB8rWUVKXYSXD48oufefaj4YER0wE5hkbRpg2UH4bcYb39y2W07ws5iEJg/B1peJK9T58hUrH7uPMqMGgzcGhxK1u4O9RQGNjK2r5cHYARWw4ofRdVj7pmpG1XPgz2HNrfIAXZhmW+rjSi0b1Nppv1FMqhbGDrICEmVsGmoatJpNfnIe2PCvdwLrxMJwyz5tWzI0ifuHUEfByOHBSMWX7M0OZ6i0Bd6HJEYmzJQ7T2LmjEZiCE31Xw5FilMQpnGQ//Shw66Y1qEHC99QvunWC4NNIkCU9WdmCBO98ljnrNBHexm4I4ELT0PTg2MMfUu54q6R2EhoA7QGbRrmL1T7XW+LWpUctQ1SMgnNiT</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");
                // VerifyData on this provider checks a PKCS#1 v1.5 signature over the SHA-256
                // digest of the payload bytes.
                if (!rsa.VerifyData(payload, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(env.signature))) throw new InvalidDataException(DesktopLocale.T("更新签名校验失败，已保留当前版本。"));
            }
            // The payload is only interpreted after its signature has passed.
            var release = ser.Deserialize<Release>(Encoding.UTF8.GetString(payload));
            Version minimum;
            // Requires schema 1, a three-part numeric version of 1 to 4 digits each, a sequence of
            // at least 1 and a minimum launcher version no higher than LauncherVersion; a minimum
            // of 1.3.0 against 1.2.2 is rejected.
            if (release == null || release.schema != 1 || !Regex.IsMatch(release.version ?? "", @"^[0-9]{1,4}\.[0-9]{1,4}\.[0-9]{1,4}$") || release.sequence < 1 || !Version.TryParse(release.minimumLauncherVersion, out minimum) || minimum > new Version(LauncherVersion)) throw new InvalidDataException(DesktopLocale.T("请到官网下载新版启动器。"));
            ValidateUrl(release.gameServiceUrl); ValidateUrl(release.websiteUrl);
            // Between 1 and 20000 files are allowed, and the entry point must be exactly the fixed
            // path checked here.
            if (release.files == null || release.files.Length == 0 || release.files.Length > 20000 || release.entrypoint != "Game/IcePcTest.exe") throw new InvalidDataException(DesktopLocale.T("更新清单格式无效。"));
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase); long total = 0;
            foreach (var f in release.files) {
                ValidRelative(f.path);
                // Each file must lie under Game/, be unique ignoring case, have a size from 0 to 8
                // GiB and a 64-character lowercase hex hash.
                if (!f.path.StartsWith("Game/", StringComparison.Ordinal) || !set.Add(f.path) || f.size < 0 || f.size > 8589934592 || !Regex.IsMatch(f.sha256 ?? "", "^[a-f0-9]{64}$")) throw new InvalidDataException(DesktopLocale.T("更新文件清单无效。"));
                // checked makes an overflowing sum throw instead of wrapping past the total limit
                // below.
                total = checked(total + f.size);
            }
            // The total must stay within 32 GiB and the entry point must be one of the listed
            // files.
            if (total > 34359738368 || !set.Contains(release.entrypoint)) throw new InvalidDataException(DesktopLocale.T("更新大小或入口无效。"));
            // Rejects a list in which one file's path is a parent directory of another, such as
            // "Game/a" together with "Game/a/b", since one path cannot be both a file and a
            // folder.
            foreach (string item in set) { string parent = item; while (parent.Contains("/")) { parent = parent.Substring(0, parent.LastIndexOf('/')); if (set.Contains(parent)) throw new InvalidDataException(DesktopLocale.T("更新路径冲突。")); } }
            return release;
        }
        private HttpWebRequest Request(string url)
        {
            ValidateUrl(url);
            // Redirects are not followed, so a redirect response reaches the status check in
            // GetWithRetry and fails; decompression is off, matching the Content-Encoding check
            // there.
            var request = (HttpWebRequest)WebRequest.Create(url); request.AllowAutoRedirect = false; request.Timeout = requestTimeoutMilliseconds; request.ReadWriteTimeout = readTimeoutMilliseconds; request.UserAgent = "PrinoDex/1.2.2"; request.AutomaticDecompression = DecompressionMethods.None; return request;
        }
        static string DiagnosticHost(string url)
        {
            Uri uri = new Uri(url);
            // Reports only "loopback", "ip-address" or the DNS host name, so diagnostics carry no
            // literal IP address.
            return uri.IsLoopback ? "loopback" : (Uri.CheckHostName(uri.Host) == UriHostNameType.Dns ? uri.IdnHost : "ip-address");
        }
        static bool IsTransientStatus(int status)
        {
            // These statuses mark a failure as retryable in HttpFailure.
            return status == 408 || status == 429 || status == 500 || status == 502 || status == 503 || status == 504;
        }
        /// <summary>
        /// Copies the status, a server request id only if it is 32 lowercase hex characters, and
        /// Retry-After given as seconds or a date, clamped to 0 to 10000 ms; "2" gives 2000 and
        /// "30" gives 10000.
        /// </summary>
        static void ResponseMetadata(NetworkAttempt attempt, HttpWebResponse response)
        {
            attempt.HttpStatus = (int)response.StatusCode;
            string requestId = response.Headers["X-Ice-Request-Id"];
            if (requestId != null && Regex.IsMatch(requestId, @"\A[a-f0-9]{32}\z")) attempt.RequestId = requestId;
            int seconds;
            DateTimeOffset retryAt;
            if (int.TryParse(response.Headers["Retry-After"], out seconds))
                attempt.RetryAfterMilliseconds = (int)Math.Min(10000, Math.Max(0, (long)seconds * 1000));
            else if (DateTimeOffset.TryParse(response.Headers["Retry-After"], System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal, out retryAt))
                attempt.RetryAfterMilliseconds = (int)Math.Min(10000, Math.Max(0, (retryAt - DateTimeOffset.UtcNow).TotalMilliseconds));
        }
        static LauncherNetworkException HttpFailure(NetworkAttempt attempt)
        {
            int status = attempt.HttpStatus;
            // Maps the status to a diagnostic code; for example 503 becomes NETWORK_SERVER and is
            // retryable, while 404 becomes NETWORK_RESPONSE and is not.
            string code = status == 407 ? "NETWORK_PROXY_AUTH" : status == 429 ? "NETWORK_RATE_LIMIT" : (status == 401 || status == 403 ? "NETWORK_ACCESS_DENIED" : (status == 408 ? "NETWORK_TIMEOUT" : (status >= 500 ? "NETWORK_SERVER" : "NETWORK_RESPONSE")));
            return attempt.Failure(code, IsTransientStatus(status));
        }
        static LauncherNetworkException WebFailure(NetworkAttempt attempt, WebException error)
        {
            attempt.WebStatus = error.Status.ToString();
            attempt.ErrorHResult = error.HResult;
            HttpWebResponse response = error.Response as HttpWebResponse;
            // A WebException that carries an HTTP response is classified by that status, and the
            // response is disposed first.
            if (response != null) { using (response) { ResponseMetadata(attempt, response); } return HttpFailure(attempt); }
            switch (error.Status)
            {
                case WebExceptionStatus.NameResolutionFailure:
                case WebExceptionStatus.ProxyNameResolutionFailure: return attempt.Failure("NETWORK_DNS", true);
                case WebExceptionStatus.Timeout: return attempt.Failure("NETWORK_TIMEOUT", true);
                // TLS trust and handshake failures are not retried, unlike the transport failures
                // around them.
                case WebExceptionStatus.TrustFailure: return attempt.Failure("NETWORK_TLS_TRUST", false);
                case WebExceptionStatus.SecureChannelFailure: return attempt.Failure("NETWORK_TLS_HANDSHAKE", false);
                case WebExceptionStatus.ConnectFailure: return attempt.Failure("NETWORK_CONNECT", true);
                default: return attempt.Failure("NETWORK_INTERRUPTED", true);
            }
        }
        /// <summary>
        /// Mutable record of one request attempt; its Clock starts when the attempt is created, so
        /// reported durations include connecting and reading.
        /// </summary>
        sealed class NetworkAttempt
        {
            public string Stage, Host, AssetHash, RequestId;
            public int Attempt, HttpStatus, RetryAfterMilliseconds, ErrorHResult;
            public string WebStatus = "";
            public readonly Stopwatch Clock = Stopwatch.StartNew();
            public LauncherNetworkEvent Event(string code, bool retryable, bool succeeded = false)
            { return new LauncherNetworkEvent(code, Stage, HttpStatus, RequestId, retryable, Host, AssetHash, Attempt, Clock.ElapsedMilliseconds, succeeded, WebStatus, ErrorHResult); }
            public LauncherNetworkException Failure(string code, bool retryable)
            { return new LauncherNetworkException(Event(code, retryable)); }
        }
        void EmitNetwork(LauncherNetworkEvent value)
        {
            // Exceptions thrown by the listener are swallowed so diagnostics can never fail an
            // update or launch.
            try { var callback = NetworkDiagnostic; if (callback != null) callback(value); }
            catch { }
        }
        /// <summary>
        /// Sends a GET, lets prepare adjust the request and read consume a 200 or 206 response;
        /// retryable failures are tried again after the delays in networkRetryDelays, and one
        /// diagnostic event is emitted per attempt.
        /// </summary>
        private T GetWithRetry<T>(string url, string stage, string assetHash, CancellationToken token, Action<HttpWebRequest> prepare, Func<HttpWebResponse, NetworkAttempt, T> read)
        {
            ValidateUrl(url);
            for (int attempt = 1; ; attempt++)
            {
                token.ThrowIfCancellationRequested();
                // Each attempt gets a new 32-hex request id, sent as a header; a valid id echoed
                // by the server replaces it in ResponseMetadata.
                var metadata = new NetworkAttempt { Stage = stage, Host = DiagnosticHost(url), AssetHash = assetHash ?? "", RequestId = Guid.NewGuid().ToString("N"), Attempt = attempt };
                LauncherNetworkException failure = null;
                try
                {
                    var request = Request(url);
                    request.Headers["X-Ice-Request-Id"] = metadata.RequestId;
                    if (prepare != null) prepare(request);
                    // Registering Abort lets cancellation interrupt a blocking GetResponse or
                    // stream read, which then surfaces as a WebException or IOException.
                    using (token.Register(request.Abort))
                    {
                        token.ThrowIfCancellationRequested();
                        using (var response = (HttpWebResponse)request.GetResponse())
                        {
                            ResponseMetadata(metadata, response);
                            // 206 is allowed here for range requests in FetchBlob; ReadUrl accepts
                            // only 200.
                            if (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.PartialContent) throw HttpFailure(metadata);
                            // With decompression off, a compressed body could not be hashed or
                            // length-checked, so any encoding other than identity fails without
                            // retry.
                            if (!string.IsNullOrEmpty(response.Headers["Content-Encoding"]) && !string.Equals(response.Headers["Content-Encoding"], "identity", StringComparison.OrdinalIgnoreCase))
                                throw metadata.Failure("NETWORK_RESPONSE", false);
                            // The token is checked after read so a read cut short by cancellation
                            // is not reported as OK.
                            var value = read(response, metadata); token.ThrowIfCancellationRequested(); EmitNetwork(metadata.Event("OK", false, true)); return value;
                        }
                    }
                }
                catch (WebException error) { if (token.IsCancellationRequested) { if (error.Response != null) error.Response.Dispose(); EmitNetwork(metadata.Event("CANCELLED", false)); token.ThrowIfCancellationRequested(); } failure = WebFailure(metadata, error); }
                catch (LauncherNetworkException error) { if (token.IsCancellationRequested) { EmitNetwork(metadata.Event("CANCELLED", false)); token.ThrowIfCancellationRequested(); } failure = error; }
                catch (OperationCanceledException) { EmitNetwork(metadata.Event("CANCELLED", false)); throw; }
                // Reached only after a network failure that was not caused by cancellation.
                EmitNetwork(metadata.Event(failure.Code, failure.Retryable));
                // Trace: attempt 1 fails retryable and waits at least 1000 ms, attempt 2 waits at
                // least 2500 ms, attempt 3 exceeds the two delays and throws; a non-retryable
                // failure throws on any attempt.
                if (!failure.Retryable || attempt > networkRetryDelays.Length) throw failure;
                int delay = Math.Max(networkRetryDelays[attempt - 1], metadata.RetryAfterMilliseconds);
                if (token.WaitHandle.WaitOne(delay)) token.ThrowIfCancellationRequested();
            }
        }
        /// <summary>
        /// Turns IOException from a response stream into a LauncherNetworkException, classified as
        /// a timeout when the inner socket error says so and as an interruption otherwise, both
        /// retryable.
        /// </summary>
        static int ReadNetwork(Stream stream, byte[] buffer, CancellationToken token, NetworkAttempt attempt)
        {
            token.ThrowIfCancellationRequested();
            try { return stream.Read(buffer, 0, buffer.Length); }
            catch (IOException error)
            {
                token.ThrowIfCancellationRequested();
                attempt.ErrorHResult = error.HResult;
                WebException webError = error.InnerException as WebException;
                if (webError != null) throw WebFailure(attempt, webError);
                var socketError = error.InnerException as System.Net.Sockets.SocketException;
                bool timeout = socketError != null && socketError.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut;
                attempt.WebStatus = timeout ? WebExceptionStatus.Timeout.ToString() : WebExceptionStatus.ReceiveFailure.ToString();
                throw attempt.Failure(timeout ? "NETWORK_TIMEOUT" : "NETWORK_INTERRUPTED", true);
            }
        }
        /// <summary>
        /// Returns a whole response body of at most max bytes, failing without retry when the
        /// declared or actual length exceeds it.
        /// </summary>
        private byte[] ReadUrl(string url, int max, CancellationToken token, string stage)
        {
            return GetWithRetry(url, stage, null, token, null, (response, attempt) => {
                if (response.StatusCode != HttpStatusCode.OK || response.ContentLength > max) throw attempt.Failure("NETWORK_RESPONSE", false);
                using (var input = response.GetResponseStream()) using (var mem = new MemoryStream())
                {
                    var buffer = new byte[65536]; int n;
                    while ((n = ReadNetwork(input, buffer, token, attempt)) > 0)
                    {
                        // The running total is checked before each write, so a body without a
                        // Content-Length is still bounded.
                        if (mem.Length + n > max) throw attempt.Failure("NETWORK_RESPONSE", false);
                        mem.Write(buffer, 0, n);
                    }
                    // A body shorter than its declared length is retried as NETWORK_TRUNCATED.
                    if (response.ContentLength >= 0 && mem.Length != response.ContentLength) throw attempt.Failure("NETWORK_TRUNCATED", true);
                    return mem.ToArray();
                }
            });
        }
        /// <summary>
        /// Clamps percent to 0..100 and attaches the bytes downloaded so far and the average speed
        /// since transferClock started, or 0 before it starts.
        /// </summary>
        private void Say(string text, int percent, bool downloading = false) { progress(new Progress { message = text, percent = Math.Max(0, Math.Min(100, percent)), downloading = downloading, downloadedBytes = result.downloadedBytes, bytesPerSecond = transferClock.Elapsed.TotalSeconds > 0 ? result.downloadedBytes / transferClock.Elapsed.TotalSeconds : 0 }); }
        /// <summary>
        /// Returns null when no version is recorded; otherwise checks the version format and
        /// requires the directory to be exactly "versions/&lt;name&gt;", defaulting it to
        /// "versions/&lt;version&gt;".
        /// </summary>
        private Current ReadCurrent() {
            string path = Under("current.json"); if (!File.Exists(path)) return null;
            var c = json.Deserialize<Current>(File.ReadAllText(path, Encoding.UTF8));
            if (c == null || !Regex.IsMatch(c.version ?? "", @"^[0-9]{1,4}\.[0-9]{1,4}\.[0-9]{1,4}$")) throw new InvalidDataException(DesktopLocale.T("当前版本记录损坏，请使用安装包修复。"));
            if (string.IsNullOrEmpty(c.directory)) c.directory = "versions/" + c.version;
            ValidRelative(c.directory); if (!c.directory.StartsWith("versions/", StringComparison.Ordinal) || c.directory.Split('/').Length != 2) throw new InvalidDataException(DesktopLocale.T("当前版本目录无效。")); Under(c.directory); return c;
        }
        /// <summary>
        /// Prefers release.json inside the version directory and falls back to
        /// installed-manifest.json only when the directory has the default name.
        /// </summary>
        private byte[] LocalManifest(Current c) {
            string path = Under(c.directory + "/release.json"); if (!File.Exists(path) && c.directory == "versions/" + c.version) path = Under("installed-manifest.json");
            var raw = File.ReadAllBytes(path); if (raw.Length > 8388608) throw new InvalidDataException(DesktopLocale.T("版本记录过大。")); return raw;
        }
        /// <summary>
        /// Comparing the size first avoids hashing a file whose length is already wrong.
        /// </summary>
        private bool ValidFile(string path, Asset file) { SafePath(path); return File.Exists(path) && new FileInfo(path).Length == file.size && HashFile(path) == file.sha256; }
        public Release Inspect(CancellationToken token) { return WithOperation(token, InspectCore); }
        /// <summary>
        /// Re-verifies the installed manifest signature, checks it matches current.json (sequence 0
        /// there skips the sequence check) and hashes every listed file, throwing on the first
        /// mismatch.
        /// </summary>
        private Release InspectCore(CancellationToken token)
        {
            var current = ReadCurrent(); if (current == null) throw new InvalidDataException(DesktopLocale.T("尚未安装游戏。"));
            var release = VerifyEnvelope(LocalManifest(current));
            if (release.version != current.version || (current.sequence > 0 && release.sequence != current.sequence)) throw new InvalidDataException(DesktopLocale.T("当前版本与清单不一致。"));
            int i = 0;
            // Progress runs from 100/n to 100 percent as each of the n files passes.
            foreach (var f in release.files) { token.ThrowIfCancellationRequested(); if (!ValidFile(Under(current.directory + "/" + f.path), f)) throw new InvalidDataException(DesktopLocale.T("游戏文件需要修复，请检查更新。")); Say(DesktopLocale.T("正在校验游戏文件"), ++i * 100 / release.files.Length); }
            ready = release; readyDirectory = Under(current.directory); result.version = release.version; result.ok = true; return release;
        }
        /// <summary>
        /// Ensures a content-addressed cache file for the asset, resuming a .partial download with
        /// a Range request and moving it into place only after size and hash match.
        /// </summary>
        private void FetchBlob(Asset asset, string destination, long completed, long total, CancellationToken token)
        {
            string tempPath = destination + ".partial"; SafePath(tempPath); Directory.CreateDirectory(Path.GetDirectoryName(destination));
            if (ValidFile(destination, asset)) return;
            if (File.Exists(destination)) File.Delete(destination);
            // Example: size 1000 with 400 partial bytes resumes from 400; 1000 valid bytes are
            // moved at once; 1200 bytes or 1000 bad bytes restart from zero.
            long offset = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0;
            if (offset == asset.size && ValidFile(tempPath, asset)) { File.Move(tempPath, destination); return; }
            if (offset >= asset.size) { File.Delete(tempPath); offset = 0; }
            // Blobs are fetched from "blobs/<sha256>" relative to the folder that contains the
            // feed URL.
            string baseUrl = new Uri(new Uri(config.feedUrl), ".").AbsoluteUri;
            if (!transferClock.IsRunning) transferClock.Start();
            // Downloading fills the 12 to 90 percent band, scaled by bytes completed against the
            // total size.
            Say(DesktopLocale.T("正在下载更新"), total == 0 ? 12 : 12 + (int)(completed * 78 / total), true);
            GetWithRetry(baseUrl + "blobs/" + asset.sha256, "update_file", asset.sha256, token, request =>
            {
                // The offset is recomputed on each attempt because an earlier failed attempt may
                // have appended to the partial file.
                offset = File.Exists(tempPath) ? new FileInfo(tempPath).Length : 0;
                if (offset >= asset.size) { File.Delete(tempPath); offset = 0; }
                if (offset > 0) request.AddRange(offset);
            }, (response, attempt) =>
            {
                bool partial = offset > 0 && response.StatusCode == HttpStatusCode.PartialContent;
                // With offset 400 and size 1000 the server must answer with Content-Range "bytes
                // 400-999/1000"; any other range fails.
                if (partial) { string expected = "bytes " + offset + "-" + (asset.size - 1) + "/" + asset.size; if (response.Headers["Content-Range"] != expected) throw attempt.Failure("NETWORK_RESPONSE", false); }
                else { if (response.StatusCode != HttpStatusCode.OK) throw attempt.Failure("NETWORK_RESPONSE", false); offset = 0; }
                if (response.ContentLength >= 0 && response.ContentLength != asset.size - offset) throw attempt.Failure("NETWORK_RESPONSE", false);
                using (var input = response.GetResponseStream()) using (var output = new FileStream(tempPath, partial ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    var buffer = new byte[131072]; int read; long copied = offset; var stopwatch = Stopwatch.StartNew();
                    while ((read = ReadNetwork(input, buffer, token, attempt)) > 0) {
                        token.ThrowIfCancellationRequested();
                        copied += read;
                        // Stops before writing any byte past the asset size.
                        if (copied > asset.size) throw attempt.Failure("NETWORK_RESPONSE", false);
                        output.Write(buffer, 0, read);
                        result.downloadedBytes += read;
                        if (stopwatch.ElapsedMilliseconds > 100) { Say(DesktopLocale.T("正在下载更新"), total == 0 ? 90 : 12 + (int)((completed + copied) * 78 / total), true); stopwatch.Restart(); }
                    }
                    // Flushing to disk before the length check keeps a completed partial file
                    // intact for the hash check and move that follow.
                    output.Flush(true); if (copied != asset.size) throw attempt.Failure("NETWORK_TRUNCATED", true);
                }
                return true;
            });
            // A full-length file with the wrong hash is deleted so the next run downloads it
            // again.
            token.ThrowIfCancellationRequested(); if (!ValidFile(tempPath, asset)) { File.Delete(tempPath); throw new InvalidDataException(DesktopLocale.T("下载文件校验失败，请重试。当前游戏未改动。")); }
            File.Move(tempPath, destination);
        }
        public Release Update(CancellationToken token) { return WithOperation(token, UpdateCore); }
        /// <summary>
        /// Builds or reuses the version directory for the signed online manifest and makes it
        /// current, leaving the running version untouched until the final switch.
        /// </summary>
        private Release UpdateCore(CancellationToken token)
        {
            // The configuration is reloaded so an edited feed URL applies; headHash covers the raw
            // envelope bytes, not just the payload.
            result = new Outcome(); ready = null; transferClock.Reset(); Say(DesktopLocale.T("正在连接更新服务"), 0); ReloadConfiguration(); token.ThrowIfCancellationRequested(); byte[] rawHead = ReadUrl(config.feedUrl, 8388608, token, "update_manifest"); Release head = VerifyEnvelope(rawHead); string headHash = Hash(rawHead);
            // Blocks a lower sequence, and for an equal sequence requires byte-identical envelopes
            // so the same release number cannot carry different content.
            Current current = ReadCurrent(); Release localOld = null; if (current != null) { localOld = VerifyEnvelope(LocalManifest(current)); if (localOld.version != current.version) throw new InvalidDataException(DesktopLocale.T("本地版本记录不一致。")); if (head.sequence < localOld.sequence) throw new InvalidDataException(DesktopLocale.T("更新版本早于已安装版本，已阻止降级。")); if (head.sequence == localOld.sequence && Hash(LocalManifest(current)) != headHash) throw new InvalidDataException(DesktopLocale.T("相同版本的更新内容不一致，已停止更新。")); }
            // A new target is named by version plus the first 12 hex characters of the envelope
            // hash; an identical envelope keeps the current directory.
            string target = "versions/" + head.version + "-" + headHash.Substring(0, 12); if (current != null && Hash(LocalManifest(current)) == headHash) target = current.directory;
            bool complete = Directory.Exists(Under(target)); int i = 0;
            // Checking fills 0 to 12 percent; complete stays true only if the target exists and
            // every file hashes correctly.
            foreach (var f in head.files) { token.ThrowIfCancellationRequested(); if (!ValidFile(Under(target + "/" + f.path), f)) complete = false; Say(DesktopLocale.T("正在检查本地版本"), ++i * 12 / head.files.Length); }
            if (!complete) {
                long required = head.files.Sum(f => f.size), drive = root.StartsWith(@"\\", StringComparison.Ordinal) ? long.MaxValue : new System.IO.DriveInfo(System.IO.Path.GetPathRoot(root)).AvailableFreeSpace;
                // On a local drive, requires the full release size plus 512 MiB free, even when
                // many files will be reused. A network share root is not checked here.
                if (drive < required + 512L*1024*1024) throw new IOException(DesktopLocale.T("磁盘空间不足，请至少预留 ") + ((required + 512L*1024*1024)/1024/1024) + " MB。");
                // The staging name depends only on version and hash, so an interrupted update
                // resumes with files already staged.
                string staging = "versions/.staging-" + head.version + "-" + headHash.Substring(0,12), stagingRoot = Under(staging); Directory.CreateDirectory(stagingRoot); long completed = 0;
                foreach (var f in head.files) {
                    token.ThrowIfCancellationRequested(); string staged = Under(staging + "/" + f.path); Directory.CreateDirectory(Path.GetDirectoryName(staged));
                    if (!ValidFile(staged, f)) {
                        string oldPath = current == null ? null : Under(current.directory + "/" + f.path);
                        // Sources are tried in order: an already staged file, the current version,
                        // a plain versions/<version> folder, then the blob cache, downloading into
                        // it when needed.
                        if (oldPath != null && ValidFile(oldPath, f)) { File.Copy(oldPath, staged, true); result.reusedFiles++; }
                        else { string existingVersion = Under("versions/" + head.version + "/" + f.path); if (ValidFile(existingVersion, f)) { File.Copy(existingVersion, staged, true); result.reusedFiles++; } else { string blob = Under("cache/" + f.sha256); FetchBlob(f, blob, completed, required, token); File.Copy(blob, staged, true); } }
                    } else result.reusedFiles++;
                    // Completed counts every file, reused or downloaded, so the bar reaches 90
                    // percent at the end.
                    completed += f.size; Say(DesktopLocale.T("正在准备游戏文件"), required == 0 ? 90 : 12 + (int)(completed * 78 / required));
                }
                // A second full pass re-hashes every staged file before anything is moved.
                Say(DesktopLocale.T("正在完成文件校验"), 95); foreach (var f in head.files) { token.ThrowIfCancellationRequested(); if (!ValidFile(Under(staging + "/" + f.path), f)) throw new InvalidDataException(DesktopLocale.T("最终文件校验失败。")); }
                // If an incomplete target folder exists the new one gets a tick suffix, so the
                // move never merges into or overwrites it.
                File.WriteAllBytes(Under(staging + "/release.json"), rawHead); token.ThrowIfCancellationRequested(); if (Directory.Exists(Under(target))) target += "-" + DateTime.UtcNow.Ticks; Directory.Move(stagingRoot, Under(target));
            }
            // Covers a complete target that has no release.json, which Inspect and LocalManifest
            // need later.
            token.ThrowIfCancellationRequested(); string releasePath = Under(target + "/release.json"); if (!File.Exists(releasePath)) File.WriteAllBytes(releasePath, rawHead);
            var next = new Current { version = head.version, directory = target, sequence = head.sequence, manifestSha256 = headHash };
            // current.json is rewritten only when the directory or sequence actually changes.
            if (current == null || current.directory != target || current.sequence != head.sequence) {
                string pending = Under("current.json.new"); File.WriteAllText(pending, json.Serialize(next), new UTF8Encoding(false));
                using (var file = new FileStream(pending, FileMode.Open, FileAccess.ReadWrite)) file.Flush(true);
                // The new record is written and flushed beside the old one, then swapped in with
                // File.Replace, which keeps the previous record as current.json.bak.
                token.ThrowIfCancellationRequested(); if (File.Exists(Under("current.json"))) File.Replace(pending, Under("current.json"), Under("current.json.bak")); else File.Move(pending, Under("current.json"));
                result.activated = true;
            }
            ready = head; readyDirectory = Under(target); result.ok = true; result.version = head.version; Say(DesktopLocale.T("已是最新版本 · ") + head.version, 100); return head;
        }
        public Process Launch(CancellationToken token, IDictionary<string, string> environment = null) { return WithOperation(token, t => LaunchCore(t, environment)); }
        /// <summary>
        /// Runs an inspection first when nothing is ready, then requires the health response to
        /// hold a boolean ok of true and a data object whose battleConfigured is true, otherwise
        /// reports maintenance.
        /// </summary>
        private Process LaunchCore(CancellationToken token, IDictionary<string, string> environment) { if (ready == null) InspectCore(token); Say(DesktopLocale.T("正在连接游戏服务器"), 100); var health = json.Deserialize<Dictionary<string, object>>(Encoding.UTF8.GetString(ReadUrl(ready.gameServiceUrl.TrimEnd('/') + "/api/auth/status", 131072, token, "service_health"))); var data = health.ContainsKey("data") ? health["data"] as Dictionary<string, object> : null; if (!health.ContainsKey("ok") || !(health["ok"] is bool) || !(bool)health["ok"] || data == null || !data.ContainsKey("battleConfigured") || !(data["battleConfigured"] is bool) || !(bool)data["battleConfigured"]) throw new IOException(DesktopLocale.T("游戏服务器正在维护，请稍后重试。"));
            // The entry point is resolved under readyDirectory and checked again, and the service
            // URL is passed as one quoted argument.
            string path = NormalPath(Path.Combine(readyDirectory, ready.entrypoint.Replace('/', Path.DirectorySeparatorChar))); SafePath(path); token.ThrowIfCancellationRequested(); var info = new ProcessStartInfo(path, "--ice-account-service \"" + ready.gameServiceUrl + "\"") { WorkingDirectory = Path.GetDirectoryName(path), UseShellExecute = false };
            // Caller variables are copied in before the route setup and LUA_PATH below.
            if (environment != null) foreach (var item in environment) info.EnvironmentVariables[item.Key] = item.Value;
            GameNetworkRoute.Apply(info, ready.gameServiceUrl, WebRequest.DefaultWebProxy);
            // Set last so it replaces any LUA_PATH given by the caller.
            token.ThrowIfCancellationRequested(); info.EnvironmentVariables["LUA_PATH"] = "./?.lua";
            return Process.Start(info);
        }
        /// <summary>
        /// Reflects the configuration from the most recent successful reload.
        /// </summary>
        public string Website { get { return config.websiteUrl; } }
    }
}
