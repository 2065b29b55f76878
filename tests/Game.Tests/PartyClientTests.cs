/*
 * Tests for the party room client and the PC skill bar, run in process with private members
 * reached by reflection. The helpers build a host frame with one world per team and the service
 * reply that opens a room, and each test feeds these to IcePartyClient. The static room state is
 * shared, so every test ends with ClearCompletedRoom. The HTTP test serves a one-off local
 * listener, pointing the account store's private URL and token at it and putting them back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using ProtoBuf;
using protocol.game;
using UnityEngine;
using Xunit;

// The rules the party room and the PC skill bar rest on: each viewer gets its own team's snapshot,
// a room starts once, guest commands go out in order, the ledger room's calls, the skill gates and the
// stored service URL.
[Collection("battle world")]
public class PartyClientTests
{
	/// <summary>
	/// Calls a static method of any visibility with the given arguments, so tests can reach private
	/// steps such as ViewerSnapshots, PumpRoom and GetServiceUrl.
	/// </summary>
	static object Private(Type type, string name, params object[] args) =>
		type.GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(null, args);

	/// <summary>
	/// Builds a world frame whose battle field is a protobuf msg_battle_state in base64, so a
	/// decoded world shows its zhen value and tests can tell which team's world arrived.
	/// </summary>
	static string World(int zhen)
	{
		using (var stream = new MemoryStream())
		{
			Serializer.Serialize(stream, new msg_battle_state { zhen = zhen });
			return JsonUtility.ToJson(new IcePartyWorld.Frame { version = 1, battle = Convert.ToBase64String(stream.ToArray()) });
		}
	}

	/// <summary>A host frame as IcePartyGame publishes it: no world of its own, one per team.</summary>
	static string HostFrame() => JsonUtility.ToJson(new IcePartyGame.Frame {
		world = "",
		worldByViewer = new[] {
			new IcePartyWorld.ViewerFrame { guids = new[] { "11" }, world = World(7) },
			new IcePartyWorld.ViewerFrame { guids = new[] { "12", "13" }, world = World(9) } },
		actors = new[] { new IcePartyGame.PlayerFrame { guid = "11", gold = 5 }, new IcePartyGame.PlayerFrame { guid = "12", gold = 6 }, new IcePartyGame.PlayerFrame { guid = "13", gold = 7 } } });

	/// <summary>
	/// Wraps a RoomState in the service's reply envelope; the viewer is a guest when self differs
	/// from host, and snapshotSeq is 1 only when a snapshot is given.
	/// </summary>
	static string RoomReply(int self, int host, string snapshot, string id = "r1") => JsonUtility.ToJson(new Envelope {
		ok = true, match = "{\"ticket\":{\"id\":\"t1\"}}", extraction = "{}",
		room = JsonUtility.ToJson(new IcePartyClient.RoomState { id = id, phase = "loading", simulationOwner = "client", hostPlayerId = host, selfPlayerId = self,
			selfGuid = self.ToString(), snapshot = snapshot, snapshotSeq = snapshot == null ? 0 : 1,
			members = new[] { 11, 12, 13 }.Select(v => new IcePartyClient.Member { playerId = v, guid = v.ToString(), status = "active" }).ToArray() }) });

	/// <summary>
	/// Mirrors the reply's fields; room, match and extraction stay JSON strings inside the outer
	/// JSON.
	/// </summary>
	[Serializable] class Envelope { public bool ok; public string room, match, extraction; }

	[Fact]
	public void EachViewerReceivesOnlyItsOwnTeamsWorld()
	{
		// Host side: the relay splits the published frame into one snapshot per team.
		var views = (List<KeyValuePair<string[], string>>)Private(typeof(IcePartyClient), "ViewerSnapshots", HostFrame());
		// The host frame carries two viewer entries, so there are two views: team 11 and team
		// 12+13.
		Assert.Equal(2, views.Count);
		var team = JsonUtility.FromJson<IcePartyGame.Frame>(views[1].Value);
		Assert.Equal(new[] { "12", "13" }, views[1].Key);
		Assert.Equal(World(9), team.world);
		// A team's view has its world moved into the top-level world field and no per-viewer list
		// left.
		Assert.Empty(team.worldByViewer);
		// Actors are filtered to the team too, so gold 5 for player 11 does not reach players 12
		// and 13.
		Assert.Equal(new[] { "12", "13" }, team.actors.Select(v => v.guid));
		// Guest side: a snapshot that still holds every team is narrowed to the viewer's entry, and
		// the guest's own frame decodes as the one IcePartyGame applies.
		int started = 0;
		// Counts MatchStarted events so the test can show that a repeated room id does not start
		// the match again.
		Action<string, string, IcePartyClient.RoomState> count = (m, e, r) => started++;
		IcePartyClient.MatchStarted += count;
		try
		{
			// Viewer 13 with host 11 is a guest; the snapshot still holds both teams.
			IcePartyClient.AcceptMatchReply(RoomReply(13, 11, HostFrame()));
			Assert.True(IcePartyGame.Guest);
			Assert.False(IcePartyClient.SoloHost);
			// Guid 13 is in the entry for 12 and 13, so the guest decodes World(9) and sees zhen
			// 9, not 7.
			Assert.Equal(9, IcePartyClient.ActiveRoom.presentation.decodedWorld.state.zhen);
			// Only this team's world and its own world decode; a snapshot without the viewer gives none.
			IcePartyClient.AcceptMatchReply(RoomReply(13, 11, JsonUtility.ToJson(new IcePartyGame.Frame { world = "",
				worldByViewer = new[] { new IcePartyWorld.ViewerFrame { guids = new[] { "11" }, world = World(7) } } }), "r2"));
			// The only entry lists guid 11, so viewer 13 finds no world and room r2 has no
			// presentation.
			Assert.Null(IcePartyClient.ActiveRoom.presentation);
			// The same room again refreshes it without starting the match twice.
			IcePartyClient.AcceptMatchReply(RoomReply(13, 11, null, "r2"));
			// Room r1 starts once and r2 starts once; the third reply reuses r2, so the count
			// stays at 2.
			Assert.Equal(2, started);
			// The reply's match JSON is kept as the pending match, here with ticket t1.
			Assert.Equal("t1", JsonUtility.FromJson<IceMatchmaking.MatchState>(IcePartyClient.PendingMatchJSON).ticket.id);
		}
		finally { IcePartyClient.MatchStarted -= count; IcePartyClient.ClearCompletedRoom(); }
	}

	[Fact]
	public void HostSnapshotGoesToTheServiceAsOneViewPerTeamAndItsReplyUpdatesTheRoom()
	{
		var listener = new HttpListener();
		// Binding port 0 lets the system pick a free port, which is released so HttpListener can
		// take it.
		var free = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0); free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
		listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
		listener.Start();
		var store = typeof(IcePcAccountStore);
		// The account store keeps the service URL and session token in private static fields;
		// their old values are saved and put back in finally.
		var fields = new[] { "serviceUrl", "token" }.Select(v => store.GetField(v, BindingFlags.Static | BindingFlags.NonPublic)).ToArray();
		var saved = fields.Select(v => v.GetValue(null)).ToArray();
		try
		{
			fields[0].SetValue(null, "http://127.0.0.1:" + port);
			fields[1].SetValue(null, "session-1");
			// Self 11 equals host 11, so this client is the host of room r1.
			IcePartyClient.AcceptMatchReply(RoomReply(11, 11, null));
			// The 3 passed here comes back as ackInputId in the snapshot call.
			IcePartyClient.PublishSnapshot(HostFrame(), 3);
			// The loop pumps the room until the listener sees a request, so the call goes out
			// during PumpRoom.
			var pending = listener.GetContextAsync();
			while (!pending.IsCompleted) Private(typeof(IcePartyClient), "PumpRoom");
			var context = pending.Result;
			string body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
			Assert.Equal("/api/game/room", context.Request.Url.AbsolutePath);
			var envelope = JsonUtility.FromJson<Sent>(body);
			Assert.Equal("session-1", envelope.token);
			// The request body is an envelope with the token beside a payload that is itself JSON.
			var call = JsonUtility.FromJson<SnapshotCall>(envelope.payload);
			Assert.Equal("snapshot", call.action);
			Assert.Equal("r1", call.roomId);
			Assert.Equal(3, call.ackInputId);
			// The first view is team 11's alone, with World(7) as its world.
			Assert.Equal(new[] { "11" }, call.views[0].guids);
			Assert.Equal(World(7), JsonUtility.FromJson<IcePartyGame.Frame>(call.views[0].snapshot).world);
			// Every room reply carries the caller's room; its inputs reach the host's room state.
			var room = JsonUtility.FromJson<IcePartyClient.RoomState>(JsonUtility.FromJson<Envelope>(RoomReply(11, 11, null)).room);
			room.phase = "active";
			// One guest input with inputId 4 from guid 12 stands for what the service passes on to
			// the host.
			room.inputs = new[] { new IcePartyClient.InputMessage { inputId = 4, guid = "12", seq = 1, command = new IcePartyClient.Command { kind = "stop" } } };
			byte[] reply = Encoding.UTF8.GetBytes(JsonUtility.ToJson(new Envelope { ok = true, room = JsonUtility.ToJson(room) }));
			context.Response.OutputStream.Write(reply, 0, reply.Length);
			context.Response.Close();
			// Pumps at most 3000 times, 10 ms apart, which bounds the wait for the reply at about
			// 30 seconds.
			for (int n = 0; n < 3000 && IcePartyClient.ActiveRoom.phase != "active"; n++) { Private(typeof(IcePartyClient), "PumpRoom"); System.Threading.Thread.Sleep(10); }
			Assert.Equal("active", IcePartyClient.ActiveRoom.phase);
			// After the reply the host's room holds the guest's stop command.
			Assert.Equal("stop", IcePartyClient.ActiveRoom.inputs.Single().command.kind);
		}
		finally { listener.Stop(); for (int i = 0; i < fields.Length; i++) fields[i].SetValue(null, saved[i]); IcePartyClient.ClearCompletedRoom(); }
	}

	/// <summary>
	/// Mirrors the outgoing request envelope so the test can read its token and payload.
	/// </summary>
	[Serializable] class Sent { public string token, payload, operationId; }
	[Serializable] class View { public string[] guids; public string snapshot; }
	[Serializable] class SnapshotCall { public string action, roomId; public int ackInputId; public View[] views; }

	[Fact]
	public void GuestCommandsGoOutInOrderAndHostsSendNone()
	{
		// The queue of outgoing room calls is read as a list, since its item type is private.
		var queue = (System.Collections.IList)typeof(IcePartyClient).GetField("roomWork", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		try
		{
			IcePartyClient.AcceptMatchReply(RoomReply(11, 11, null));
			Assert.True(IcePartyClient.IsHost);
			// A host runs the world itself, so its command adds nothing to the queue.
			IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "stop" });
			Assert.Empty(queue);
			// Player 12 with host 11 makes this client a guest in a new room, r3.
			IcePartyClient.AcceptMatchReply(RoomReply(12, 11, null, "r3"));
			IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "move", x = 1, y = 2 });
			IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "attack", targetId = "11" });
			// Each queued item exposes a payload field with the JSON sent to the service.
			var sent = queue.Cast<object>().Select(v => (string)v.GetType().GetField("payload").GetValue(v)).ToArray();
			Assert.Equal(2, sent.Length);
			Assert.Contains("\"action\":\"input\"", sent[0]);
			// Sequence numbers begin at 1 in room r3 and rise with each command: move gets 1,
			// attack gets 2.
			Assert.Contains("\"seq\":1", sent[0]);
			Assert.Contains("\"kind\":\"move\"", sent[0]);
			Assert.Contains("\"seq\":2", sent[1]);
			Assert.Contains("\"targetId\":\"11\"", sent[1]);
			// A closed room takes no more commands.
			IcePartyClient.ClearCompletedRoom();
			// Once the room is cleared, SendCommand leaves the queue empty.
			IcePartyClient.SendCommand(new IcePartyClient.Command { kind = "stop" });
			Assert.Empty(queue);
		}
		finally { IcePartyClient.ClearCompletedRoom(); }
	}

	[Fact]
	public void LedgerRoomAnswersTheHostsMemberCallsHereAndSettlesByOneBatch()
	{
		var queue = (System.Collections.IList)typeof(IcePartyClient).GetField("roomWork", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
		var reply = JsonUtility.FromJson<Envelope>(RoomReply(11, 11, null));
		var room = JsonUtility.FromJson<IcePartyClient.RoomState>(reply.room);
		// Member 11 gets raid raid1, the same id as the ledger's raid, and the room has a ready
		// time of 1000.
		room.readyAt = 1000; room.members[0].raidId = "raid1";
		reply.room = JsonUtility.ToJson(room);
		try
		{
			IcePartyClient.AcceptMatchReply(JsonUtility.ToJson(reply));
			// The ledger starts from a state whose bag holds one stack of ten ammo with uid a1.
			IceLocalRaidLedger.Initialize(IcePartyClient.ActiveRoom, new IceExtractionGame.State {
				catalog = new IceExtractionGame.Definition[0],
				raid = new IceExtractionGame.Raid { id = "raid1", modeId = "extraction", capacity = 8, lootPlan = new IceLocalRaidLedger.LootPlan(),
					equipment = new IceExtractionGame.Item[0], bag = new[] { new IceExtractionGame.Item { uid = "a1", id = "ammo", qty = 10 } } } });
			Assert.True(IceLocalRaidLedger.Active);
			string drop = JsonUtility.ToJson(new IceExtractionGame.Request { action = "drop", raidId = "raid1", itemUid = "a1" }), dropped = null, again = null;
			// Member 11's equipment calls are answered by the local ledger and not sent to the
			// service.
			IcePartyClient.SendEquipment(11, drop, json => dropped = json, 0);
			// The same drop a second time finds a1 already gone from the bag.
			IcePartyClient.SendEquipment(11, drop, json => again = json, 0);
			// Like a network reply, a ledger answer arrives on the next pump, and nothing went out.
			Assert.Null(dropped);
			Assert.Empty(queue);
			// One pump hands out both waiting answers: the first carries the empty bag, the second
			// a 409.
			Private(typeof(IcePartyClient), "PumpRoom");
			var state = JsonUtility.FromJson<IceExtractionGame.State>(JsonUtility.FromJson<Reply>(dropped).extraction);
			Assert.Empty(state.raid.bag);
			Assert.Equal(409, JsonUtility.FromJson<Reply>(again).code);
			// A finish settles the member: the whole journal goes to the service as one batch.
			IcePartyClient.SendEquipment(11, JsonUtility.ToJson(new IceExtractionGame.Request { action = "finish", outcome = "success" }), null, 0);
			// The finish puts one settle call at the front of the queue, carrying the outcome and
			// the journal with the drop of a1.
			string settle = (string)queue[0].GetType().GetField("payload").GetValue(queue[0]);
			Assert.Contains("\"action\":\"settle\"", settle);
			Assert.Contains("\"outcome\":\"success\"", settle);
			Assert.Contains("\"itemUid\":\"a1\"", settle);
		}
		finally { IceLocalRaidLedger.Reset(); IcePartyClient.ClearCompletedRoom(); }
	}

	/// <summary>
	/// Mirrors a ledger answer: the ok flag, a status code and the extraction state as JSON.
	/// </summary>
	[Serializable] class Reply { public bool ok; public int code; public string extraction; }

	[Fact]
	public void SkillSlotsFollowCooldownEnergyAndEquipment()
	{
		// The basic skill has its own slot name, apart from the four letter slots.
		Assert.Equal("武器", IcePcSkillKit.GetEquipmentSlot(IcePcSkillKit.BasicSkillId));
		Assert.Equal(new[] { "Q", "W", "E", "R" }, IcePcSkillKit.Catalog.Select(v => IcePcSkillKit.GetEquipmentSlot(v.SkillId)));
		// An unknown skill id gives an empty slot name and an ammo cost of 0.
		Assert.Equal("", IcePcSkillKit.GetEquipmentSlot(999999));
		Assert.Equal(2, IcePcSkillKit.GetAmmoCost(200701));
		Assert.Equal(0, IcePcSkillKit.GetAmmoCost(999999));
		// Resets the static battle players and marks the battle as started with items loaded, so a
		// join makes a playable local player.
		BattlePlayers.Clear();
		BattlePlayers.battle_guid = "skills";
		BattlePlayers.init_item = true;
		BattlePlayers.start = true;
		var op = new msg_battle_op { opcode = BattlePlayers.OP_JOIN, guid = 21 };
		op.param_strings.Add("p21");
		op.param_ints.AddRange(new[] { 0, 1001, 1, 0, 1011001, 1, 0, 0, 0, 100000, 100000, 0 });
		// Joining with guid 21 adds player "21", which becomes the local player for the skill
		// checks.
		BattlePlayers.In(op);
		var me = BattlePlayers.me = (BattleAnimalPlayer)BattlePlayers.players["21"];
		try
		{
			// E is cast at the caster; once cast, its cooldown and spent energy hold the slot.
			Assert.True(IcePcSkillKit.CanCast(2));
			int energy = IcePcSkillKit.Energy;
			Assert.True(IcePcSkillKit.TryCastWorld(2, new Vector3(50, 0, 50)));
			// The world point passed in does not move re_x away from the caster's own x.
			Assert.Equal(me.animal.x, me.animal.re_x);
			Assert.True(IcePcSkillKit.Energy < energy);
			// The cooldown is about 8 seconds, and the lower bound allows for a little elapsed
			// time.
			Assert.InRange(IcePcSkillKit.GetRemaining(2), 7.9f, 8f);
			Assert.False(IcePcSkillKit.CanCast(2));
			Assert.False(IcePcSkillKit.TryCastWorld(2, Vector3.zero));
			// Without energy no other slot can be cast either.
			me.player.cost = 0;
			Assert.False(IcePcSkillKit.CanCast(3));
			Assert.False(IcePcSkillKit.TryCastWorld(3, Vector3.zero));
		}
		finally { BattlePlayers.Clear(); BattlePlayers.me = null; }
	}

	[Fact]
	public void TheServiceChosenInGameIsTheOneUsedNextStart()
	{
		try
		{
			// A loopback URL stored in PlayerPrefs is read back as it is.
			PlayerPrefs.SetString("IceAccountServerUrl", "http://127.0.0.1:18999");
			Assert.Equal("http://127.0.0.1:18999", Private(typeof(IcePcAccountStore), "GetServiceUrl"));
			// Plain http to a host that is not loopback is refused, and loopback's default is used.
			PlayerPrefs.SetString("IceAccountServerUrl", "http://example.com");
			// A non-loopback plain http URL is rejected and the loopback default takes its place.
			Assert.Equal("http://127.0.0.1:18765", Private(typeof(IcePcAccountStore), "GetServiceUrl"));
		}
		finally { PlayerPrefs.DeleteKey("IceAccountServerUrl"); PlayerPrefs.DeleteKey("IceAccountServerFingerprint"); }
	}
}

// The party panel the lobby opens, over the shell run in process.
[Collection("IcePcShell")]
public class PartyPanelTests
{
	/// <summary>
	/// Advances the in-process player loop one frame at a time, sleeping 5 ms before each so time
	/// moves between frames.
	/// </summary>
	static void Frames(int count)
	{
		var frame = typeof(PlayerLoop).GetMethod("Frame", BindingFlags.Static | BindingFlags.NonPublic);
		for (int i = 0; i < count; i++) { System.Threading.Thread.Sleep(5); frame.Invoke(null, null); }
	}

	[Fact]
	public void PanelOpensInTheLobbyClosesByItsButtonAndWhenTheLobbyIsLeft()
	{
		// Installs the PC game before the party client, then runs frames so the shell reaches the
		// lobby.
		typeof(IcePcGame).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		typeof(IcePartyClient).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
		Frames(3);
		Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
		IcePartyClient.Instance.Open();
		Frames(3);
		Assert.NotNull(GameObject.Find("PartyBackdrop"));
		// Invokes the close button's click handler directly, as a click would.
		GameObject.Find("CloseParty").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Frames(1);
		// After one frame the close button is gone, so the panel is closed.
		Assert.Null(GameObject.Find("CloseParty"));
		// Starting a match takes the player out of the lobby, and an open panel goes with it.
		IcePartyClient.Instance.Open();
		Frames(1);
		// StartMatch leaves the lobby, and the open panel closes with it.
		Assert.True(IcePcGame.StartMatch());
		Frames(2);
		Assert.Null(GameObject.Find("CloseParty"));
		// Going back to the lobby leaves the shared shell as the next test in the collection
		// expects it.
		IcePcGame.ReturnToLobby();
		Frames(1);
	}
}
