using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using ProtoBuf;
using protocol.game;
using UnityEngine;
using Xunit;

// A party room with a host and a guest, each a built game process, against the built service,
// from the party to every member's settlement and the closed room; then the rules the room rests on:
// snapshots that never go back and that do not decode, and the ledger's caps and 409 refusals.
// Without the protected Lua package (OfflineBootstrap, content) the matched round cannot be configured:
// each member reports the load failure, its raid settles as load_failure, the room closes, and each
// member's run fails, naming what stopped the room's battle.
// The game processes run beside the shell's other process tests, not in parallel with them.
[Collection("IcePcShell")]
public class RoomTests
{
	static string Find(params string[] path)
	{
		for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
		{
			string file = Path.Combine(new[] { dir.FullName }.Concat(path).ToArray());
			if (File.Exists(file)) return file;
		}
		throw new FileNotFoundException(string.Join("/", path));
	}

	static Process Start(string exe, string arguments)
	{
		bool mono = Path.DirectorySeparatorChar == '/';
		return Process.Start(new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + arguments)
			{ WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true });
	}

	[Fact]
	public void PartyRoomRunsFromMatchStartToEveryMembersSettlementAndCloses()
	{
		string game = Find("out", "Game", "IcePcTest.exe"), reports = Path.Combine(Path.GetTempPath(), "rooms-" + Guid.NewGuid().ToString("N"));
		var free = new TcpListener(IPAddress.Loopback, 0); free.Start(); int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
		using (var service = Start(Find("stubs", "IceService", "bin", "Debug", "net48", "IceService.exe"),
			"--port " + port + " --account qaonlinehost:Password123 --account qaonlineguest:Password123"))
		{
			try
			{
				string log = "";
				service.OutputDataReceived += (s, e) => { lock (this) log += e.Data + "\n"; };
				service.BeginOutputReadLine();
				string common = "--ice-party-smoke --ice-loot-mode-v13 --ice-account-service http://127.0.0.1:" + port + " --ice-online-password Password123 --ice-online-report-dir \"" + reports + "\" --ice-online-account ";
				using (var host = Start(game, common + "qaonlinehost"))
				using (var guest = Start(game, common + "qaonlineguest"))
				{
					var hostOut = host.StandardOutput.ReadToEndAsync(); string guestOut = guest.StandardOutput.ReadToEnd();
					Assert.True(host.WaitForExit(60000) && guest.WaitForExit(60000));
					Assert.True(guest.ExitCode == 1, guestOut);
					Assert.True(host.ExitCode == 1, hostOut.Result);
					Assert.Contains("ICE_PARTY_SMOKE_MATCH_STARTED", guestOut);
					foreach (string output in new[] { guestOut, hostOut.Result })
					{
						Assert.Contains("ICE_PARTY_CHECK FAIL Room battle is shown with the host's world (stopped by absent content: the protected Lua package", output);
						Assert.Contains("ICE_PARTY_CHECK PASS Every member of the room is settled", output);
						Assert.Contains("ICE_PARTY_SMOKE_FAIL", output);
					}
				}
				lock (this)
				{
					// Both members' reserved raids settle as load failures, and the room closes.
					Assert.Matches("qaonlinehost settled raid \\S+ outcome load_failure", log);
					Assert.Matches("qaonlineguest settled raid \\S+ outcome load_failure", log);
					Assert.Contains(" closed (", log);
				}
				string guestReport = File.ReadAllText(Path.Combine(reports, "party-guest.json"));
				Assert.Contains("\"lastPhase\": \"closed\"", guestReport);
				Assert.Contains("\"stoppedBy\": \"absent content: the protected Lua package", guestReport);
				Assert.True(File.Exists(Path.Combine(reports, "party-host.json")));
				// The room harness under its flag reports what stopped it (IceRoomQaStart).
				Assert.Contains("\"name\": \"loot-mode-v13\"", File.ReadAllText(Path.Combine(reports, "guest-room-qa.json")));
				Assert.Contains("absent content", File.ReadAllText(Path.Combine(reports, "host-room-qa.json")));
			}
			finally
			{
				if (!service.HasExited) service.Kill();
				if (Directory.Exists(reports)) Directory.Delete(reports, true);
			}
		}
	}

}

[Collection("battle world")]
public class RoomRuleTests
{
	[Serializable] class Envelope { public bool ok; public string room, match; }
	[Serializable] class Reply { public bool ok; public int code; public string message; }

	static string World(int zhen)
	{
		using (var stream = new MemoryStream())
		{
			Serializer.Serialize(stream, new msg_battle_state { zhen = zhen });
			return JsonUtility.ToJson(new IcePartyWorld.Frame { version = 1, battle = Convert.ToBase64String(stream.ToArray()) });
		}
	}

	static string Guest(int seq, string snapshot) => JsonUtility.ToJson(new Envelope { ok = true, match = "{\"ticket\":{\"id\":\"t1\"}}",
		room = JsonUtility.ToJson(new IcePartyClient.RoomState { id = "room1", phase = "active", simulationOwner = "client", hostPlayerId = 11, selfPlayerId = 12,
			selfGuid = "12", snapshotSeq = seq, snapshot = snapshot, members = new[] { 11, 12 }.Select(v => new IcePartyClient.Member { playerId = v, guid = v.ToString(), status = "active" }).ToArray() }) });

	[Fact]
	public void GuestSnapshotsNeverGoBackAndOneThatDoesNotDecodeIsNotPresented()
	{
		try
		{
			IcePartyClient.AcceptMatchReply(Guest(2, JsonUtility.ToJson(new IcePartyGame.Frame { world = World(40) })));
			Assert.Equal(40, IcePartyClient.ActiveRoom.presentation.decodedWorld.state.zhen);
			// A late reply with an older snapshot refreshes the room but keeps the newer world.
			IcePartyClient.AcceptMatchReply(Guest(1, JsonUtility.ToJson(new IcePartyGame.Frame { world = World(20) })));
			Assert.Equal(2, IcePartyClient.ActiveRoom.snapshotSeq);
			Assert.Equal(40, IcePartyClient.ActiveRoom.presentation.decodedWorld.state.zhen);
			// A newer snapshot that does not decode is taken with no presentation (the guest retries it).
			IcePartyClient.AcceptMatchReply(Guest(3, "{\"world\":\"not a world\"}"));
			Assert.Equal(3, IcePartyClient.ActiveRoom.snapshotSeq);
			Assert.Null(IcePartyClient.ActiveRoom.presentation);
			// A guest publishes nothing: only the room's host sends snapshots.
			IcePartyClient.PublishSnapshot(JsonUtility.ToJson(new IcePartyGame.Frame { world = World(50) }), 0);
			Assert.Null(typeof(IcePartyClient).GetField("snapshotWork", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null));
		}
		finally { IcePartyClient.ClearCompletedRoom(); }
	}

	static string Execute(IceExtractionGame.Request request)
	{
		request.raidId = request.raidId ?? "raid1";
		Assert.True(IceLocalRaidLedger.TryExecute(11, request, out string reply));
		return reply;
	}

	static void Refused(string message, IceExtractionGame.Request request)
	{
		var reply = JsonUtility.FromJson<Reply>(Execute(request));
		Assert.False(reply.ok);
		Assert.Equal(409, reply.code);
		Assert.Equal(IceLocalization.T(message), reply.message);
	}

	[Fact]
	public void LedgerRefusesWith409UntilReadyOverBudgetWhenFullAndAfterSettlement()
	{
		var room = JsonUtility.FromJson<IcePartyClient.RoomState>(JsonUtility.FromJson<Envelope>(Guest(0, null)).room);
		room.selfPlayerId = 11; room.selfGuid = "11";
		try
		{
			IcePartyClient.AcceptMatchReply(JsonUtility.ToJson(new Envelope { ok = true, room = JsonUtility.ToJson(room) }));
			// Called before the host state is ready, the ledger stays off, so the next call builds it.
			Assert.Throws<InvalidOperationException>(() => IceLocalRaidLedger.Initialize(IcePartyClient.ActiveRoom, null));
			Assert.False(IceLocalRaidLedger.Active);
			IceLocalRaidLedger.Initialize(IcePartyClient.ActiveRoom, new IceExtractionGame.State {
				catalog = new[] { new IceExtractionGame.Definition { id = "ammo", price = 2, stack = 100 }, new IceExtractionGame.Definition { id = "med", price = 30, stack = 5 } },
				raid = new IceExtractionGame.Raid { id = "raid1", modeId = "extraction", capacity = 1, localBudgetGold = 100, lootPlan = new IceLocalRaidLedger.LootPlan(),
					equipment = new IceExtractionGame.Item[0], bag = new IceExtractionGame.Item[0] } });
			// Nothing runs before the room's ready time, nor on another raid.
			Refused("对局尚未就绪", new IceExtractionGame.Request { action = "resupply", itemId = "ammo", count = 10 });
			IceLocalRaidLedger.Activate(1000);
			Refused("对局编号不一致", new IceExtractionGame.Request { action = "resupply", raidId = "raid2", itemId = "ammo", count = 10 });
			// Resupply: counts 1..1000, within the raid's gold budget, into a bag with room.
			Refused("补给数量无效", new IceExtractionGame.Request { action = "resupply", itemId = "ammo", count = 1001 });
			Refused("本局金币预算不足", new IceExtractionGame.Request { action = "resupply", itemId = "med", count = 4 });
			Assert.True(JsonUtility.FromJson<Reply>(Execute(new IceExtractionGame.Request { action = "resupply", itemId = "med", count = 3 })).ok);
			Assert.Equal(1, IceLocalRaidLedger.EventCount);
			Refused("背包已满", new IceExtractionGame.Request { action = "resupply", itemId = "ammo", count = 1 });
			// The exit opens two minutes into the raid.
			Refused("撤离点尚未开放", new IceExtractionGame.Request { action = "evac_start" });
			// The journal holds at most 8192 events; a full one refuses every further action.
			var journal = (System.Collections.IList)typeof(IceLocalRaidLedger).GetField("journal", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			var entry = journal[0];
			while (journal.Count < 8192) journal.Add(entry);
			Refused("本局操作记录已满，请结束对局后同步", new IceExtractionGame.Request { action = "resupply", itemId = "ammo", count = 1 });
			while (journal.Count > 1) journal.RemoveAt(journal.Count - 1);
			// A refused settlement leaves the member open; an accepted one closes it to every later call.
			IceLocalRaidLedger.CommitBatch(11, "{\"ok\":false,\"code\":409}");
			Assert.NotNull(IceLocalRaidLedger.BuildBatch(11, "success", null, null));
			IceLocalRaidLedger.CommitBatch(11, "{\"ok\":true}");
			Assert.True(IceLocalRaidLedger.TryExecute(12, new IceExtractionGame.Request { action = "checkpoint", raidId = "raid1" }, out string stranger));
			Assert.Equal(IceLocalization.T("房间成员不存在"), JsonUtility.FromJson<Reply>(stranger).message);
			Refused("对局已结束", new IceExtractionGame.Request { action = "checkpoint" });
			string settled = null;
			IcePartyClient.SettleLocalMember(11, "success", null, null, json => settled = json);
			// The refusal is delivered on the next pump (the room is left first, so the pump sends nothing).
			IcePartyClient.ClearCompletedRoom();
			typeof(IcePartyClient).GetMethod("PumpRoom", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			Assert.Equal(409, JsonUtility.FromJson<Reply>(settled).code);
		}
		finally { IceLocalRaidLedger.Reset(); IcePartyClient.ClearCompletedRoom(); }
	}
}
