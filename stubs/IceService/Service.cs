// Stand-in for the game's servers: the account/game service, the update feed and the download host
// that the launcher (RalriZo) and the game call. A plain in-memory HTTP service on 127.0.0.1
// (HttpListener); endpoints exactly as the callers use them:
//   GET /api/auth/status        the service health the launcher checks before it starts the game
//   GET /feed/<path>            files of the --feed folder: the launcher-config.json feedUrl
//                               (http://127.0.0.1:<port>/feed/manifest.json) and blobs/<sha256>
//                               beside it, with HTTP Range (206 + exact Content-Range)
//   POST /api/game/<op>         the game's account/game service (Game.cs, Accounts.cs, Extraction.cs,
//                               Match.cs, Market.cs, Party.cs, Ledger.cs), POST /api/internal/worker
//                               the server worker's room channel, GET /identity/<id> the identity page
// --unavailable N [--retry-after S] answers the next N requests 503 (with Retry-After S), as the
// real service does while it is down for maintenance.
// Later endpoints are added to Routes (exact path → handler); state stays in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace IceService {
    public sealed class Service : IDisposable {
        readonly HttpListener listener = new HttpListener();
        readonly string feed;
        public readonly string Url;
        public readonly Dictionary<string, Action<HttpListenerContext>> Routes = new Dictionary<string, Action<HttpListenerContext>>();
        public int Unavailable, RetryAfterSeconds = -1;
        public readonly Game Game;
        static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        public Service(int port, string feedFolder) {
            feed = feedFolder == null ? null : Path.GetFullPath(feedFolder);
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            Game = new Game(Url.TrimEnd('/'));
            Routes["/api/auth/status"] = c => Reply(c, 200, new Dictionary<string, object> { { "ok", true }, { "data", new Dictionary<string, object> { { "battleConfigured", true } } } });
        }

        public void Start() {
            listener.Start();
            new Thread(() => {
                while (listener.IsListening) {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(context));
                }
            }) { IsBackground = true }.Start();
        }

        void Handle(HttpListenerContext c) {
            try {
                string path = c.Request.Url.AbsolutePath;
                Action<HttpListenerContext> route;
                if (Interlocked.Decrement(ref Unavailable) >= 0) {
                    if (RetryAfterSeconds >= 0) c.Response.Headers["Retry-After"] = RetryAfterSeconds.ToString();
                    Reply(c, 503, new Dictionary<string, object> { { "ok", false }, { "code", 503 }, { "errorCode", "MAINTENANCE" }, { "message", "服务维护中，请稍后重试。" } });
                } else if (Routes.TryGetValue(path, out route)) route(c);
                else if (c.Request.HttpMethod == "POST" && path.StartsWith("/api/game/", StringComparison.Ordinal)) Game.Handle(c, path.Substring(10));
                else if (c.Request.HttpMethod == "POST" && path == "/api/internal/worker") Game.Handle(c, "worker");
                else if (c.Request.HttpMethod == "GET" && path.StartsWith("/identity/", StringComparison.Ordinal)) Game.IdentityPage(c, path.Substring(10));
                else if (path.StartsWith("/feed/", StringComparison.Ordinal) && feed != null && (c.Request.HttpMethod == "GET" || c.Request.HttpMethod == "HEAD")) ServeFile(c, Uri.UnescapeDataString(path.Substring(6)));
                else Reply(c, 404, new Dictionary<string, object> { { "ok", false }, { "code", 404 }, { "errorCode", "NOT_FOUND" } });
            } catch (Exception error) {
                Console.Error.WriteLine("IceService: " + error.Message);
                try { c.Response.Abort(); } catch { }
            }
        }

        public static void Reply(HttpListenerContext c, int status, object body) {
            byte[] bytes = Encoding.UTF8.GetBytes(Json.Serialize(body));
            c.Response.StatusCode = status; c.Response.ContentType = "application/json; charset=utf-8"; c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length); c.Response.Close();
        }

        /// <summary>
        /// Serves one file of the feed folder. "Range: bytes=N-" or "bytes=N-M" gives 206 with
        /// "Content-Range: bytes N-M/size"; a start past the end gives 416.
        /// </summary>
        void ServeFile(HttpListenerContext c, string relative) {
            string full = Path.GetFullPath(Path.Combine(feed, relative));
            if (!full.StartsWith(feed + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(full)) { Reply(c, 404, new Dictionary<string, object> { { "ok", false }, { "code", 404 }, { "errorCode", "NOT_FOUND" } }); return; }
            using (var file = File.OpenRead(full)) {
                long size = file.Length, start = 0, end = size - 1;
                string range = c.Request.Headers["Range"];
                if (range != null && range.StartsWith("bytes=", StringComparison.Ordinal) && range.IndexOf(',') < 0) {
                    string[] parts = range.Substring(6).Split('-');
                    if (parts.Length != 2 || !long.TryParse(parts[0], out start) || (parts[1].Length > 0 && !long.TryParse(parts[1], out end)) || start >= size || end < start) {
                        c.Response.StatusCode = 416; c.Response.Headers["Content-Range"] = "bytes */" + size; c.Response.Close(); return;
                    }
                    end = Math.Min(end, size - 1);
                    c.Response.StatusCode = 206; c.Response.Headers["Content-Range"] = "bytes " + start + "-" + end + "/" + size;
                } else c.Response.StatusCode = 200;
                c.Response.ContentType = "application/octet-stream"; c.Response.ContentLength64 = end - start + 1;
                if (c.Request.HttpMethod == "GET") {
                    file.Position = start; byte[] buffer = new byte[65536]; long left = end - start + 1; int n;
                    while (left > 0 && (n = file.Read(buffer, 0, (int)Math.Min(buffer.Length, left))) > 0) { c.Response.OutputStream.Write(buffer, 0, n); left -= n; }
                }
                c.Response.Close();
            }
        }

        public void Dispose() { try { listener.Close(); } catch { } }
    }

    static class Program {
        /// <summary>IceService.exe --port 18765 [--feed DIR] [--unavailable N] [--retry-after S] [--trade-level N] [--session-seconds S] [--worker-rooms 1] [--preparation-seconds S] [--account NAME:PASSWORD]... [--account-level N]</summary>
        static int Main(string[] args) {
            int port = 18765, unavailable = 0, retryAfter = -1, tradeLevel = 20, sessionSeconds = 900; string feed = null; bool workerRooms = false; double preparationSeconds = 600; int accountLevel = 1; var seeded = new List<string>();
            for (int a = 0; a + 1 < args.Length; a += 2) {
                if (args[a] == "--port") port = int.Parse(args[a + 1]);
                else if (args[a] == "--feed") feed = args[a + 1];
                else if (args[a] == "--unavailable") unavailable = int.Parse(args[a + 1]);
                else if (args[a] == "--retry-after") retryAfter = int.Parse(args[a + 1]);
                else if (args[a] == "--trade-level") tradeLevel = int.Parse(args[a + 1]);
                else if (args[a] == "--session-seconds") sessionSeconds = int.Parse(args[a + 1]);
                else if (args[a] == "--worker-rooms") workerRooms = args[a + 1] == "1";
                else if (args[a] == "--preparation-seconds") preparationSeconds = double.Parse(args[a + 1]);
                else if (args[a] == "--account" && args[a + 1].IndexOf(':') > 0) seeded.Add(args[a + 1]);
                else if (args[a] == "--account-level") accountLevel = int.Parse(args[a + 1]);
                else { Console.Error.WriteLine("unknown argument " + args[a]); return 2; }
            }
            var service = new Service(port, feed) { Unavailable = unavailable, RetryAfterSeconds = retryAfter };
            // --account-level: the seeded QA accounts have already played up to that level (the trade gates need 20).
            foreach (string pair in seeded) { service.Game.AddAccount(pair.Substring(0, pair.IndexOf(':')), pair.Substring(pair.IndexOf(':') + 1)); service.Game.FindAccount(pair.Substring(0, pair.IndexOf(':'))).Experience = (Math.Max(1, accountLevel) - 1) * 200; }
            service.Game.TradeLevel = tradeLevel; service.Game.SessionSeconds = sessionSeconds; service.Game.WorkerRooms = workerRooms; service.Game.PreparationSeconds = preparationSeconds;
            service.Start();
            Console.WriteLine("IceService listening on " + service.Url + (feed != null ? " (feed " + Path.GetFullPath(feed) + " at /feed/)" : ""));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
