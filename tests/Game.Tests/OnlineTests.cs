// The game service stand-in (stubs/IceService), started by the tests on a free
// loopback port: the online smoke run of the built player signs in with a QA account, buys,
// confirms, queues, launches, raids, evacuates and settles; then a 503 retried as the same
// operation and an operation id reused for another body.
// (Sign-in, register, heartbeat, revocation, wrong password, insufficient gold and an expired plan:
// ServiceContractTests; the remembered session and sign-out: the accounts smoke in HarnessTests.)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

public sealed class OnlineServiceFixture : IDisposable
{
    public readonly IceService.Service Service;
    public readonly string Url;
    readonly List<string> log = new List<string>();
    /// <summary>Seconds the service's clock runs behind; the smoke run uses it to open the 120 s exit at once.</summary>
    public volatile int Lag;
    public readonly string Data = Path.Combine(Path.GetTempPath(), "ice-online-" + Guid.NewGuid().ToString("N"));

    public OnlineServiceFixture()
    {
        var free = new TcpListener(IPAddress.Loopback, 0); free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
        Service = new IceService.Service(port, null);
        Service.Game.Log = line => { lock (log) log.Add(line); };
        Service.Game.Clock = () => (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds - Lag;
        Service.Game.AddAccount("qaonline", "qa-password-1");
        Service.Start();
        Url = "http://127.0.0.1:" + port;
    }

    public string[] Log() { lock (log) return log.ToArray(); }

    /// <summary>The code the stand-in "mails" to an address (its log).</summary>
    public string Code(string email, string kind)
    {
        var line = Log().Last(v => v.Contains("mail to " + email + ": " + kind + " code"));
        return Regex.Match(line, kind + @" code (\d{6})").Groups[1].Value;
    }

    public IceService.ExtractionState State(string user) { return Service.Game.FindAccount(user).Extraction; }

    /// <summary>Starts the built player with its own data folders; every stdout line is collected.</summary>
    public Process Player(string arguments, List<string> output, Action<string> line = null, string home = null)
    {
        string exe = null;
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null && exe == null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "out", "Game", "IcePcTest.exe"))) exe = Path.Combine(dir.FullName, "out", "Game", "IcePcTest.exe");
        bool mono = Path.DirectorySeparatorChar == '/';
        var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "--ice-account-service " + Url + " " + arguments)
        { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true };
        home = home ?? Path.Combine(Data, Guid.NewGuid().ToString("N"));
        start.EnvironmentVariables["UNITY_PERSISTENT_DATA_PATH"] = home;
        start.EnvironmentVariables["HOME"] = home;
        start.EnvironmentVariables["XDG_DATA_HOME"] = home;
        var process = new Process { StartInfo = start };
        process.OutputDataReceived += (_, e) => { if (e.Data == null) return; lock (output) output.Add(e.Data); if (line != null) line(e.Data); };
        process.Start(); process.BeginOutputReadLine();
        return process;
    }

    public static bool WaitFor(List<string> output, string text, int ms)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        while (DateTime.UtcNow < until) { lock (output) if (output.Any(v => v.Contains(text))) return true; Thread.Sleep(50); }
        return false;
    }

    public void Dispose()
    {
        Service.Dispose();
        try { Directory.Delete(Data, true); } catch (IOException) { }
    }
}

/// <summary>The account requests IceAccountForms sends, made through IcePcAccountStore in this process.</summary>
static class Store
{
    [Serializable] class Bridge { public string operation, payload; public int id; }
    [Serializable] class Body { public string action, identifier, password, email, code, challengeId; }
    [Serializable] public class Async { public bool ok, pending, stale; public int id; public string response; }
    [Serializable] public class Reply { public bool ok; public int code; public string message, username, challengeId, extraction, errorCode; }

    public static void Use(string url)
    {
        typeof(IcePcSecurity).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        IcePcAccountStore.Execute("session_reset", "{}");
        string error;
        if (IcePcAccountStore.CurrentServiceUrl != url) Assert.True(IcePcAccountStore.ConfigureService(url, "", out error), error);
        // The choice of server is a player preference; the tests leave none behind.
        PlayerPrefs.DeleteKey("IceAccountServerUrl"); PlayerPrefs.DeleteKey("IceAccountServerFingerprint"); PlayerPrefs.Save();
    }

    public static Reply Account(string action, string identifier = null, string password = null, string email = null, string code = null, string challengeId = null)
    {
        string payload = JsonUtility.ToJson(new Body { action = action, identifier = identifier, password = password, email = email, code = code, challengeId = challengeId });
        string begun = IcePcAccountStore.Execute("async_begin", JsonUtility.ToJson(new Bridge { operation = "account", payload = payload }));
        var start = JsonUtility.FromJson<Async>(begun);
        if (!start.pending) return JsonUtility.FromJson<Reply>(begun);
        for (int i = 0; i < 400; i++)
        {
            var taken = JsonUtility.FromJson<Async>(IcePcAccountStore.Execute("async_take", JsonUtility.ToJson(new Bridge { id = start.id })));
            if (taken.stale) return new Reply { ok = false, code = -1, message = "stale" };
            if (!taken.pending) return JsonUtility.FromJson<Reply>(taken.response);
            Thread.Sleep(25);
        }
        throw new TimeoutException(action);
    }

    /// <summary>One extraction request as the game freezes it: the same body and operation id on every send.</summary>
    public static Func<Reply> Extraction(IceExtractionGame.Request request, string operationId = null)
    {
        var send = IcePcAccountStore.FreezeExtractionRequest(JsonUtility.ToJson(request), operationId ?? Guid.NewGuid().ToString("N"));
        return () => { string raw = send(); var reply = JsonUtility.FromJson<Reply>(raw); if (reply.ok) IcePcAccountStore.AcceptExtraction(raw); return reply; };
    }
}

/// <summary>One online smoke run of the built player, with the service's clock behind until the raid is ready.</summary>
public sealed class OnlineSmokeRun : IDisposable
{
    public readonly OnlineServiceFixture Service = new OnlineServiceFixture();
    public readonly List<string> Output = new List<string>();
    public readonly int ExitCode;
    public readonly string Report;

    public OnlineSmokeRun()
    {
        Service.Lag = 130;
        string directory = Path.Combine(Service.Data, "report");
        using (var player = Service.Player("--ice-online-smoke --ice-online-account qaonline --ice-online-password qa-password-1 --ice-online-report-dir \"" + directory + "\"",
            Output, line => { if (line.Contains("ICE_EXTRACTION_BATTLE_READY")) Service.Lag = 0; }))
        {
            if (!player.WaitForExit(120000)) { player.Kill(); throw new TimeoutException(string.Join("\n", Output)); }
            player.WaitForExit();
            ExitCode = player.ExitCode;
        }
        string path = Path.Combine(directory, "online-smoke.json");
        Report = File.Exists(path) ? File.ReadAllText(path) : "";
    }

    public string Text { get { lock (Output) return string.Join("\n", Output); } }
    public void Dispose() { Service.Dispose(); }
}

[Collection("IcePcShell")]
public class OnlineSmokeTests : IClassFixture<OnlineSmokeRun>
{
    readonly OnlineSmokeRun run;
    public OnlineSmokeTests(OnlineSmokeRun fixture) { run = fixture; }

    [Fact]
    public void PreparationBuysAndConfirmsThePlanWithTheService()
    {
        Assert.Contains("ICE_ONLINE_CHECK PASS Weapon purchase debits its configured gold price once", run.Text);
        Assert.Contains("ICE_ONLINE_CHECK PASS Confirmed server plan contains seven slots and the purchased weapon identity", run.Text);
        Assert.Contains("ICE_ONLINE_CHECK PASS Reconfirmation preserves balance and the final supply count", run.Text);
        var state = run.Service.State("qaonline");
        Assert.Contains(state.inventory, v => v.id == "gun_heavy");
    }

    [Fact]
    public void MatchTicketIsQueuedReadiedAndLaunched()
    {
        foreach (string status in new[] { "waiting", "ready", "started" }) Assert.Matches("ICE_ONLINE_TICKET [0-9a-f]{32} " + status, run.Text);
        // The matched round stops at the absent protected Lua package; its reserved raid settles as a load failure.
        Assert.Contains("ICE_ONLINE_CHECK ABSENT_CONTENT Launched ticket starts the matched round (the protected Lua package", run.Text);
        Assert.Contains("ICE_EXTRACTION_SETTLED load_failure", run.Text);
        Assert.Contains(run.Service.State("qaonline").history, v => v.outcome == "load_failure");
    }

    [Fact]
    public void RaidEvacuatesAndSettlesWithTheService()
    {
        Assert.True(run.ExitCode == 0, run.Text);
        Assert.Contains("ICE_EXTRACTION_BATTLE_READY", run.Text);
        Assert.Contains("ICE_EXTRACTION_SETTLED success", run.Text);
        Assert.Contains("ICE_ONLINE_SMOKE_PASS", run.Text);
        var settled = run.Service.State("qaonline").history[0];
        Assert.Equal("success", settled.outcome);
        Assert.Contains("\"raidId\": \"" + settled.id + "\"", run.Report);
        Assert.Contains("\"passed\": true", run.Report);
    }
}

[Collection("IcePcShell")]
public class OnlineErrorPathTests : IClassFixture<OnlineServiceFixture>
{
    readonly OnlineServiceFixture service;
    public OnlineErrorPathTests(OnlineServiceFixture fixture) { service = fixture; }

    static IceExtractionGame.Request Buy(string item, int count = 1) { return new IceExtractionGame.Request { action = "buy", itemId = item, count = count }; }

    [Fact]
    public void AFrozenPurchaseRetriedAfter503IsOneOperationAndItsIdCannotCarryAnotherBody()
    {
        Store.Use(service.Url);
        try
        {
            Assert.True(Store.Account("login", identifier: "qaonline", password: "qa-password-1").ok);
            var state = service.State("qaonline");
            int gold = state.gold, stacks = state.inventory.Count(v => v.id == "med");
            // A 503 is answered before the purchase runs; the same frozen request then buys once,
            // and a repeat of it is answered from the first result.
            var buy = Store.Extraction(Buy("med"));
            service.Service.Unavailable = 1;
            Assert.Equal(503, buy().code);
            Assert.True(buy().ok);
            Assert.True(buy().ok);
            int price = gold - state.gold;
            Assert.True(price > 0);
            Assert.Equal(stacks + 1, state.inventory.Count(v => v.id == "med"));
            // The same operation id with another body is a different request: refused with 409.
            string operation = Guid.NewGuid().ToString("N");
            Assert.True(Store.Extraction(Buy("med"), operation)().ok);
            var mismatch = Store.Extraction(Buy("med", 2), operation)();
            Assert.Equal(409, mismatch.code);
            Assert.Equal("IDEMPOTENCY_MISMATCH", mismatch.errorCode);
            Assert.Equal(gold - 2 * price, state.gold);
        }
        finally { IcePcAccountStore.Execute("session_reset", "{}"); }
    }
}
