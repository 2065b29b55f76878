// The game service: the game's own IcePcAccountStore (as IceAccountForms,
// IcePcSecurity, IceExtractionGame and IceMatchmaking call it) talks to the built stand-in
// stubs/IceService/.../IceService.exe, then the error paths those jobs rest on: a wrong password,
// a reused code, a revoked session, insufficient gold, a stale revision (409), a retried request,
// a 503 with Retry-After, an expired preparation.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[Collection("IcePcShell")]
public class ServiceContractTests
{
    /// <summary>
    /// Runs the IceService executable on a free loopback port for one test, waits until it reports
    /// that it is listening, and points the static IcePcAccountStore at it. Dispose undoes each of
    /// these steps. The captured output doubles as the log that Code() reads verification codes
    /// from.
    /// </summary>
    sealed class Service : IDisposable
    {
        /// <summary>
        /// The output is appended on the process reader thread and read by test code on another
        /// thread, so both sides lock the same builder.
        /// </summary>
        readonly Process process; readonly StringBuilder output = new StringBuilder(); readonly string prefs;
        public readonly string Url;
        public Service(string arguments)
        {
            string exe = null;
            // The search walks up from the test binaries' folder. It stops at the first folder
            // that holds the built executable, or after the filesystem root.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && exe == null; dir = dir.Parent)
            {
                string candidate = Path.Combine(dir.FullName, "stubs", "IceService", "bin", "Debug", "net48", "IceService.exe");
                if (File.Exists(candidate)) exe = candidate;
            }
            Assert.True(exe != null, "build stubs/IceService first");
            // Binding port 0 makes the OS choose a free port. The listener is stopped straight
            // away so that the service can bind that same port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0); listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port; listener.Stop();
            Url = "http://127.0.0.1:" + port;
            // On a system whose path separator is '/', the executable is launched through mono
            // with its quoted path as the first argument. For example, port 5000 with no extra
            // arguments gives: mono "…/IceService.exe" --port 5000.
            bool mono = Path.DirectorySeparatorChar == '/';
            process = Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--port " + port + " " + arguments)
            { UseShellExecute = false, RedirectStandardOutput = true });
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
            // SpinWait polls the captured log for up to 10000 ms. Nothing is pointed at the
            // service before it has announced that it is listening.
            Assert.True(SpinWait.SpinUntil(() => Log.Contains("listening"), 10000), "IceService did not start");
            // The store remembers the chosen server in PlayerPrefs: kept in a folder of this test's own.
            prefs = Path.Combine(Path.GetTempPath(), "ice-service-test-" + port);
            // The folder name carries the port, so each Service instance gets its own folder, and
            // Dispose deletes it again.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", prefs);
            // Resetting before configuring drops any sign-in left over from an earlier test of the
            // collection.
            IcePcAccountStore.Execute("session_reset", "{}");
            Assert.True(IcePcAccountStore.ConfigureService(Url, "", out string error), error);
            // The security component is created only once per process; the Ready check keeps a
            // later Service from adding a second one.
            if (!IcePcSecurity.Ready) new GameObject("IceAccountSecurity").AddComponent<IcePcSecurity>();
        }
        /// <summary>
        /// The log is returned as a copy taken under the lock, so callers never see a half-appended
        /// line.
        /// </summary>
        public string Log { get { lock (output) return output.ToString(); } }
        /// <summary>
        /// The session is reset before the process is killed. Kill throws InvalidOperationException
        /// when the process has already exited, and that is ignored. The same goes for an
        /// IOException while deleting the prefs folder.
        /// </summary>
        public void Dispose()
        {
            IcePcAccountStore.Execute("session_reset", "{}");
            try { process.Kill(); } catch (InvalidOperationException) { }
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
            try { Directory.Delete(prefs, true); } catch (IOException) { }
        }
    }

    /// <summary>Runs the built player as a server worker with the given config; returns its exit code and output.</summary>
    static int Worker(string config, out string output)
    {
        string exe = null;
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && exe == null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "out", "Game", "IcePcTest.exe"))) exe = Path.Combine(dir.FullName, "out", "Game", "IcePcTest.exe");
        Assert.True(exe != null, "build stubs/UnityPlayer first");
        // The config goes into a temporary file whose quoted path is passed to the player. The
        // file is deleted once the player has exited.
        string file = Path.GetTempFileName(); File.WriteAllText(file, config);
        bool mono = Path.DirectorySeparatorChar == '/';
        var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--ice-worker-config \"" + file + "\"")
        { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true };
        using (var process = Process.Start(start))
        {
            // Reading stdout to its end before waiting keeps the child from blocking on a full
            // output pipe. The 60 s wait then only covers shutdown.
            output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000));
            File.Delete(file);
            return process.ExitCode;
        }
    }

    [Fact]
    public void WorkerChannelRefusesAStrangerAndTheWorkerEndsOnIt()
    {
        using (var service = new Service("--worker-rooms 1"))
        {
            // A room and token the service never issued: 403, on which IceServerWorker quits 14.
            Assert.True(14 == Worker("{\"roomId\":\"nosuchroom\",\"workerToken\":\"guess\",\"serviceUrl\":\"" + service.Url + "/\"}", out string refused), refused);
            // A config that names no loopback service is refused before any request: 12.
            Assert.True(12 == Worker("{\"roomId\":\"r\",\"workerToken\":\"t\",\"serviceUrl\":\"http://example.com/\"}", out string invalid), invalid);
        }
    }

    /// <summary>An account request as IceAccountForms makes it: async_begin, then async_take until it is done.</summary>
    static JObject Account(object body)
    {
        // The payload is sent as a JSON string, not as a nested object. A begin that fails, or
        // that carries no "pending", is returned as it is, for example a request refused at once.
        var begin = JObject.Parse(IcePcAccountStore.Execute("async_begin", new JObject { ["operation"] = "account", ["payload"] = JObject.FromObject(body).ToString() }.ToString()));
        if (!(bool)begin["ok"] || begin["pending"] == null) return begin;
        JObject taken;
        // Polling happens every 10 ms with the id from async_begin. The nullable cast treats a
        // reply with no "pending" as done.
        do { Thread.Sleep(10); taken = JObject.Parse(IcePcAccountStore.Execute("async_take", new JObject { ["id"] = begin["id"] }.ToString())); } while ((bool?)taken["pending"] == true);
        // A stale take is returned itself. Otherwise the service's own reply sits inside
        // "response" as a string and is parsed, so callers read ok, code and message from it
        // directly.
        return (bool?)taken["stale"] == true ? taken : JObject.Parse((string)taken["response"]);
    }

    static JObject Extraction(string payload)
    {
        // Each call passes a new GUID, so no two Extraction calls share that value. The retry
        // check instead replays one frozen request.
        string raw = IcePcAccountStore.SendExtraction(payload, Guid.NewGuid().ToString("N"));
        // The raw reply goes to AcceptExtraction before parsing. This is the same step the test
        // takes by hand for frozen and match replies.
        IcePcAccountStore.AcceptExtraction(raw);
        return JObject.Parse(raw);
    }

    /// <summary>The state as IceExtractionGame.Pump reads it: JsonUtility's empty raid or plan (no id) is none.</summary>
    static IceExtractionGame.State State(JObject reply)
    {
        var state = JsonUtility.FromJson<IceExtractionGame.State>((string)reply["extraction"]);
        if (state.raid != null && string.IsNullOrEmpty(state.raid.id)) state.raid = null;
        if (state.preparation != null && string.IsNullOrEmpty(state.preparation.id)) state.preparation = null;
        return state;
    }

    /// <summary>
    /// Finds the log line "code NNNNNN (challenge &lt;id&gt;" and returns its six digits. It
    /// returns an empty string when no such line exists, because the challenge id is inserted into
    /// the pattern as it stands.
    /// </summary>
    static string Code(Service service, string challenge) { return Regex.Match(service.Log, "code (\\d{6}) \\(challenge " + challenge).Groups[1].Value; }

    [Fact]
    public void AccountRegisterSignInHeartbeatAndReset()
    {
        using (var service = new Service(""))
        {
            const string email = "ana@example.com", password = "correct-horse-1";
            var sent = Account(new { action = "request_register", email });
            Assert.True((bool)sent["ok"], (string)sent["message"]);
            string challenge = (string)sent["challengeId"], code = Code(service, challenge);
            var created = Account(new { action = "finish_register", email, password, code, challengeId = challenge });
            Assert.True((bool)created["ok"], (string)created["message"]);
            Assert.True(IcePcAccountStore.IsAuthenticated && IcePcAccountStore.CurrentUsername == "ana" && IcePcAccountStore.PublicId > 0);
            // The frozen heartbeat is called at once here. The second one, frozen before the
            // reset, is only called after it, so it still carries the old session.
            Assert.True((bool)JObject.Parse(IcePcAccountStore.FreezeSecurityHeartbeat()())["ok"]);
            // The same code cannot create a second account.
            Assert.Equal(409, (int)Account(new { action = "finish_register", email, password, code, challengeId = challenge })["code"]);
            // Besides the 409, the refused reuse leaves the store signed out.
            Assert.False(IcePcAccountStore.IsAuthenticated);
            Assert.Equal(401, (int)Account(new { action = "login", identifier = email, password = "wrong-password" })["code"]);
            Assert.Equal(401, (int)Account(new { action = "login", identifier = "nobody@example.com", password })["code"]);
            Assert.True((bool)Account(new { action = "login", identifier = email, password })["ok"]);
            // A reset revokes the session the heartbeat keeps: the next heartbeat is refused with 401.
            var heartbeat = IcePcAccountStore.FreezeSecurityHeartbeat();
            challenge = (string)Account(new { action = "request_reset", email })["challengeId"];
            Assert.True((bool)Account(new { action = "finish_reset", email, password = "another-horse-2", code = Code(service, challenge), challengeId = challenge })["ok"]);
            Assert.Equal(401, (int)JObject.Parse(heartbeat())["code"]);
            Assert.True((bool)Account(new { action = "login", identifier = email, password = "another-horse-2" })["ok"]);
        }
    }

    [Fact]
    public void ShopPreparationMatchAndRaidWithTheirRefusals()
    {
        // These arguments give the service a ready account "qa", a 2 s preparation lifetime and
        // one request answered as unavailable with Retry-After 1.
        using (var service = new Service("--account qa:qa-password-1 --preparation-seconds 2 --unavailable 1 --retry-after 1"))
        {
            // The first request meets maintenance: 503 with Retry-After, nothing done; the retry signs in.
            var down = Account(new { action = "login", identifier = "qa", password = "qa-password-1" });
            Assert.Equal(503, (int)down["code"]);
            Assert.False(IcePcAccountStore.IsAuthenticated);
            Assert.True((bool)Account(new { action = "login", identifier = "qa", password = "qa-password-1" })["ok"]);
            int gold = State(Extraction("{\"action\":\"state\"}")).gold;
            // This buy is frozen before the gun purchase, so it carries the older revision; it is
            // only sent further down.
            var stale = IcePcAccountStore.FreezeExtractionRequest("{\"action\":\"buy\",\"itemId\":\"med\",\"count\":1}", Guid.NewGuid().ToString("N"));
            var bought = State(Extraction("{\"action\":\"buy\",\"itemId\":\"gun_heavy\",\"count\":1}"));
            int price = Array.Find(bought.catalog, v => v.id == "gun_heavy").price;
            // For example, with 1000 gold and a price of 300, the balance must read 700.
            Assert.Equal(gold - price, bought.gold);
            // Sent with the revision from before the purchase: refused 409, and the reply brings the current one.
            var conflict = JObject.Parse(stale());
            Assert.Equal("REVISION_CONFLICT", (string)conflict["errorCode"]);
            // The conflict reply is accepted so that the next buy goes out from the state that the
            // 409 brought back.
            IcePcAccountStore.AcceptExtraction(conflict.ToString());
            Assert.Equal("INSUFFICIENT_GOLD", (string)Extraction("{\"action\":\"buy\",\"itemId\":\"gun_heavy\",\"count\":9}")["errorCode"]);
            // The same frozen request sent twice (a lost reply retried) is done once.
            var retry = IcePcAccountStore.FreezeExtractionRequest("{\"action\":\"buy\",\"itemId\":\"med\",\"count\":1}", Guid.NewGuid().ToString("N"));
            // Both calls replay one frozen request. The equal extraction states, and the gold
            // below dropping by a single med price, show it was applied once.
            string first = retry(), again = retry();
            Assert.Equal((string)JObject.Parse(first)["extraction"], (string)JObject.Parse(again)["extraction"]);
            IcePcAccountStore.AcceptExtraction(again);
            var state = State(Extraction("{\"action\":\"state\"}"));
            Assert.Equal(bought.gold - Array.Find(bought.catalog, v => v.id == "med").price, state.gold);
            string gun = Array.Find(state.inventory, v => v.id == "gun_heavy").uid, med = Array.Find(state.inventory, v => v.id == "med").uid;
            // The gun fills its slot by uid, the six other slots are loaned, one med goes in as
            // supply and ammo is borrowed.
            string plan = "{\"action\":\"prepare\",\"equipment\":[{\"slot\":\"武器\",\"uid\":\"" + gun + "\"},{\"slot\":\"防具\",\"loan\":true},{\"slot\":\"背包\",\"loan\":true},"
                + "{\"slot\":\"Q\",\"loan\":true},{\"slot\":\"W\",\"loan\":true},{\"slot\":\"E\",\"loan\":true},{\"slot\":\"R\",\"loan\":true}],\"supplies\":[{\"uid\":\"" + med + "\",\"count\":1}],\"borrowAmmo\":true}";
            string expired = State(Extraction(plan)).preparation.id;
            // 2100 ms is just past the 2 s lifetime set by --preparation-seconds, so the begin
            // below is refused. A fresh plan is then prepared for the match.
            Thread.Sleep(2100);
            Assert.Equal("PREPARATION_EXPIRED", (string)Extraction("{\"action\":\"begin\",\"preparationId\":\"" + expired + "\"}")["errorCode"]);
            string prepared = State(Extraction(plan)).preparation.id;
            // Matchmaking: enqueue with the confirmed plan, poll until ready, launch reserves the raid.
            JObject match = JObject.Parse(IcePcAccountStore.SendMatch("{\"action\":\"enqueue\",\"modeId\":\"extraction\",\"queueKind\":\"solo\",\"squadSize\":1,\"preparationId\":\"" + prepared + "\"}", Guid.NewGuid().ToString("N")));
            var ticket = JsonUtility.FromJson<IceMatchmaking.MatchState>((string)match["match"]).ticket;
            Assert.Equal("waiting", ticket.status);

            // SpinUntil keeps calling the predicate. The 200 ms sleep inside it spaces out the
            // state requests within the 10 s cap.
            Assert.True(SpinWait.SpinUntil(() => { Thread.Sleep(200); var st = IcePcAccountStore.SendMatch("{\"action\":\"state\"}", Guid.NewGuid().ToString("N")); return JsonUtility.FromJson<IceMatchmaking.MatchState>((string)JObject.Parse(st)["match"]).ticket.status == "ready"; }, 10000));
            string launched = IcePcAccountStore.SendMatch("{\"action\":\"launch\",\"ticketId\":\"" + ticket.id + "\"}", Guid.NewGuid().ToString("N"));
            // The launch reply carries the extraction state, which is accepted into the store and
            // read for the reserved raid.
            IcePcAccountStore.AcceptExtraction(launched);
            var raid = State(JObject.Parse(launched)).raid;
            Assert.True(raid.status == "reserved" && Array.Exists(raid.equipment, v => v.uid == gun && v.slot == "武器"));
            Assert.Equal("active", State(Extraction("{\"action\":\"ready\",\"raidId\":\"" + raid.id + "\"}")).raid.status);
            var spent = State(Extraction("{\"action\":\"checkpoint\",\"raidId\":\"" + raid.id + "\",\"ammoSpent\":10,\"shots\":10,\"gearUses\":[{\"uid\":\"" + gun + "\",\"uses\":10}]}")).raid;
            // With ammoSpent 10, the bag's ammo stack must read 70.
            Assert.Equal(70, Array.Find(spent.bag, v => v.id == "ammo").qty);
            // A second checkpoint is refused with 409, and so is evac_start on this raid.
            Assert.Equal(409, (int)Extraction("{\"action\":\"checkpoint\",\"raidId\":\"" + raid.id + "\",\"ammoSpent\":5,\"shots\":10}")["code"]);
            Assert.Equal(409, (int)Extraction("{\"action\":\"evac_start\",\"raidId\":\"" + raid.id + "\"}")["code"]);
            var settled = State(Extraction("{\"action\":\"finish\",\"raidId\":\"" + raid.id + "\",\"outcome\":\"death\",\"combatStats\":{\"rank\":1,\"kills\":0}}"));
            // The receipt the settlement screen accepts: no raid left, a history entry with reward and stats.
            var receipt = new IceSettlementReceipt();
            // The receipt is tied to the raid id, mode, username and session generation. Accept
            // gets the same user and generation back together with the settled state.
            receipt.Begin(raid.id, "extraction", IcePcAccountStore.CurrentUsername, IcePcAccountStore.SessionGeneration);
            Assert.True(receipt.Accept(settled, IcePcAccountStore.CurrentUsername, IcePcAccountStore.SessionGeneration));
            Assert.Equal("death", receipt.History.outcome);
            // After a death outcome the gun no longer appears in the inventory, and the match
            // ticket reads "finished".
            Assert.DoesNotContain(settled.inventory, v => v.uid == gun);
            Assert.Equal("finished", JsonUtility.FromJson<IceMatchmaking.MatchState>((string)JObject.Parse(IcePcAccountStore.SendMatch("{\"action\":\"state\"}", Guid.NewGuid().ToString("N")))["match"]).ticket.status);
        }
    }
}
