// Stand-in for the game's party and room relay (IcePcAccountStore.FreezePartyRequest /
// FreezeRoomRequest, used by IcePartyClient) and the server worker's channel (IceServerWorker).
// POST /api/game/party, payload {action: state|create|invite|accept|decline|leave|configure|ready|
//   queue|cancel, modeId, queueKind, fillTeam, targetId, inviteId, ready, preparationId} (an invite
//   without a party forms one), reply
//   {ok, party: JSON string of PartyState {selfPlayerId, serverTime, self, party, invitations,
//   friends}, room, match, extraction}. A queued party whose members are all ready starts after
//   FillSeconds: every member gets a ticket and a reserved raid, and one room holds them.
// POST /api/game/room, payload {action: state|poll|loaded|load_failed|input|snapshot|equipment|
//   finish|settle|leave|end, roomId, seq, command {kind, targetId, x, y, slot, count}, views
//   [{guids, snapshot}], ackInputId, playerId, payload, outcome, rank, kills, usage, combatStats,
//   batch (IceLocalRaidLedger.Batch, replayed by Ledger.cs)},
//   reply {ok, room: JSON string of RoomState as that viewer sees it, match, extraction}. The host
//   (the party leader, or the worker when the room is "service"-simulated) publishes snapshots and
//   reads the guests' inputs; each guest is handed only the view published for its guid (or its
//   camp's entry of a whole frame's worldByViewer); "equipment" runs an extraction request on a
//   member's raid.
// POST /api/internal/worker {roomId, workerToken, payload, operationId}: "bootstrap" answers the
//   room for a worker started with that room's token; any other payload is a room action as host.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IceService {
    public class PreviewGear { public string slot, name; public int durability, maxDurability; }
    public class Member {
        public int playerId, publicId, level, roleId = 1001, roleLevel = 1, avatarId, camp, ammo, med;
        public string guid, name, raidId, status = "joined", preparationId; public bool ready, preparationValid, online = true; public PreviewGear[] equipment;
    }
    public class Invitation { public int id, playerId; public string name, modeId; }
    public class Party { public string id; public int leaderId, capacity; public string modeId, queueKind, status = "forming"; public bool fillTeam; public double queueStartedAt; public List<Member> members = new List<Member>(); }
    public class Loadout { public int playerId; public string guid, extraction; }
    public class ResourceState { public int playerId; public string guid; public Raid raid; }
    public class Command { public string kind, targetId; public float x, y; public int slot, count; }
    public class InputMessage { public int inputId, seq, playerId; public string guid; public Command command; }
    public class SnapshotView { public string[] guids; public string snapshot; }
    public class RoomState {
        public string id, phase = "loading", modeId, simulationOwner, hostGuid, selfGuid, selfRaidId, anchorGuid, snapshot, reason;
        public int seed, durationSeconds, hostPlayerId, selfPlayerId, anchorPlayerId, snapshotSeq;
        public double readyAt; public Member[] members; public RosterSlot[] roster; public Loadout[] loadouts; public ResourceState[] resources; public InputMessage[] inputs;
    }
    public class PartyRequest {
        public string action, modeId, queueKind, preparationId, roomId, snapshot, outcome; public bool fillTeam, ready;
        public int targetId, inviteId, ackInputId, playerId, roleId, seq, rank, kills; public string payload; public Command command; public SnapshotView[] views;
        public ExtractionRequest usage; public CombatStats combatStats; public LedgerBatch batch;
    }

    public sealed partial class Game {
        public bool WorkerRooms;
        readonly List<Party> parties = new List<Party>();
        readonly List<Invitation> invitations = new List<Invitation>();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        int nextParty = 1, nextInvite = 1;
        sealed class Room {
            public RoomState State; public string WorkerToken; public List<InputMessage> Inputs = new List<InputMessage>(); public int NextInput = 1;
            public HashSet<int> Loaded = new HashSet<int>(); public Dictionary<int, Ticket> Tickets = new Dictionary<int, Ticket>();
            public SnapshotView[] Views = new SnapshotView[0]; public Dictionary<int, Raid> Start = new Dictionary<int, Raid>();
        }
        static readonly string[] CommandKinds = { "move", "stop", "skill", "attack", "medicine", "loot", "pickup", "drop", "purchase", "extract", "leave" };

        Party PartyOf(Account a) { return parties.FirstOrDefault(p => p.status != "closed" && p.members.Any(m => m.playerId == a.PublicId)); }
        Room RoomOf(Account a) { return rooms.Values.FirstOrDefault(r => r.State.phase != "closed" && r.State.members.Any(m => m.playerId == a.PublicId && m.status != "left")); }

        Member MemberOf(Account a) {
            var raid = a.Extraction.raid; var p = a.Extraction.preparation;
            var gear = raid != null ? raid.equipment : new Item[0];
            return new Member { playerId = a.PublicId, publicId = a.PublicId, guid = a.PublicId.ToString(), name = a.DisplayName, level = a.Level,
                ammo = raid == null ? 0 : raid.bag.Where(v => v.id == "ammo").Sum(v => v.qty), med = raid == null ? 0 : raid.bag.Where(v => v.id == "med").Sum(v => v.qty),
                equipment = gear.Select(v => new PreviewGear { slot = v.slot, name = Def(v.id).name, durability = v.durability, maxDurability = v.maxDurability }).ToArray(),
                preparationValid = p != null && p.expiresAt >= Clock() };
        }

        Dictionary<string, object> PartyReply(Account a, string message = "") {
            var party = PartyOf(a);
            if (party != null) foreach (var m in party.members) { var fresh = MemberOf(ByPublicId(m.playerId)); m.level = fresh.level; m.name = fresh.name; m.preparationValid = m.preparationId != null && fresh.preparationValid && ByPublicId(m.playerId).Extraction.preparation.id == m.preparationId; }
            var state = new { selfPlayerId = a.PublicId, serverTime = Clock(), self = MemberOf(a), party = party,
                invitations = invitations.Where(i => ByPublicId(i.playerId) != null && TargetOf(i) == a.PublicId).ToArray(),
                friends = a.Market.Friends.Keys.Select(id => MemberOf(ByPublicId(id))).ToArray() };
            var reply = Ok("message", message, "party", Encode(state), "revision", a.Revision, "username", a.Username);
            var room = RoomOf(a);
            if (room != null) { reply["room"] = Encode(View(room, a.PublicId)); reply["match"] = MatchStateOf(a, room); reply["extraction"] = StateJson(a); }
            return reply;
        }
        readonly Dictionary<int, int> inviteTargets = new Dictionary<int, int>();
        readonly Dictionary<int, string> invitePartyIds = new Dictionary<int, string>();
        int TargetOf(Invitation i) { int t; return inviteTargets.TryGetValue(i.id, out t) ? t : 0; }
        string MatchStateOf(Account a, Room room) {
            Ticket t; room.Tickets.TryGetValue(a.PublicId, out t);
            return Encode(new { config = Configuration(), ticket = t, serverTime = Clock(), version = a.Revision });
        }

        Dictionary<string, object> PartyAction(Session session, Body body) {
            var a = session.Account; var r = Decode<PartyRequest>(body.payload); double now = Clock();
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            var party = PartyOf(a);
            StartIfDue(party);
            party = PartyOf(a);
            switch (r.action) {
                case "state": break;
                case "create": {
                    Need(party == null, "已在小队中。");
                    Need(new[] { "extraction", "team" }.Contains(r.modeId), "模式配置无效。", 400);
                    var p = new Party { id = "p" + nextParty++, leaderId = a.PublicId, modeId = r.modeId, queueKind = r.queueKind == "solo" ? "solo" : "squad", fillTeam = r.fillTeam && r.queueKind != "solo" };
                    p.capacity = p.queueKind == "solo" ? 1 : 3; p.members.Add(MemberOf(a));
                    parties.Add(p); break;
                }
                case "invite": {
                    Need(a.Market.Friends.ContainsKey(r.targetId), "只能邀请好友。", 409, "FRIEND_REQUIRED");
                    if (party == null) {
                        Need(new[] { "extraction", "team" }.Contains(r.modeId), "模式配置无效。", 400);
                        party = new Party { id = "p" + nextParty++, leaderId = a.PublicId, modeId = r.modeId, queueKind = "squad", capacity = 3 };
                        party.members.Add(MemberOf(a)); parties.Add(party);
                    }
                    Need(party.leaderId == a.PublicId && party.status == "forming", "只有队长可以邀请。");
                    Need(party.members.Count < party.capacity, "小队已满。");
                    var inv = new Invitation { id = nextInvite++, playerId = a.PublicId, name = a.DisplayName, modeId = party.modeId };
                    invitations.Add(inv); inviteTargets[inv.id] = r.targetId; invitePartyIds[inv.id] = party.id; break;
                }
                case "accept": case "decline": {
                    var inv = invitations.FirstOrDefault(i => i.id == r.inviteId && TargetOf(i) == a.PublicId); Need(inv != null, "邀请已失效。", 404);
                    invitations.Remove(inv);
                    if (r.action == "decline") break;
                    Need(party == null, "已在小队中。");
                    var p = parties.FirstOrDefault(v => v.id == invitePartyIds[inv.id] && v.status == "forming");
                    Need(p != null && p.members.Count < p.capacity, "小队已满或已出发。");
                    p.members.Add(MemberOf(a)); break;
                }
                case "leave": {
                    Need(party != null && party.status != "started", "不在可离开的小队中。");
                    party.members.RemoveAll(m => m.playerId == a.PublicId);
                    if (party.members.Count == 0) party.status = "closed";
                    else { if (party.leaderId == a.PublicId) party.leaderId = party.members[0].playerId; party.status = "forming"; }
                    break;
                }
                case "configure": {
                    Need(party != null && party.leaderId == a.PublicId && party.status == "forming", "请由队长选择小队玩法。");
                    Need(new[] { "extraction", "team" }.Contains(r.modeId), "模式配置无效。", 400);
                    party.modeId = r.modeId; party.queueKind = r.queueKind == "solo" ? "solo" : "squad"; party.fillTeam = r.fillTeam && party.queueKind != "solo";
                    party.capacity = party.queueKind == "solo" ? 1 : 3;
                    Need(party.members.Count <= party.capacity, "小队人数超过该玩法上限。");
                    foreach (var m in party.members) m.ready = false;
                    break;
                }
                case "ready": {
                    Need(party != null && party.status == "forming", "不在小队中。");
                    var m = party.members.First(v => v.playerId == a.PublicId);
                    if (r.ready || r.preparationId != null) {
                        if (party.modeId == "extraction") {
                            var p = a.Extraction.preparation;
                            Need(p != null && p.id == r.preparationId, "请先确认备战。", 409, "PREPARATION_REQUIRED");
                            Need(now <= p.expiresAt, "备战已过期，请重新确认。", 409, "PREPARATION_EXPIRED");
                        }
                        m.ready = true; m.preparationId = r.preparationId;
                    } else m.ready = false;
                    break;
                }
                case "queue": {
                    Need(party != null && party.leaderId == a.PublicId && party.status == "forming", "只有队长可以出发。");
                    Need(party.members.All(v => v.ready), "还有队员未准备。");
                    party.status = "queued"; party.queueStartedAt = now; break;
                }
                case "cancel": {
                    Need(party != null && party.status == "queued", "小队未在匹配中。");
                    party.status = "forming"; break;
                }
                default: throw new Refusal(400, "不支持的小队操作。", "INVALID_REQUEST");
            }
            return PartyReply(a);
        }

        /// <summary>A queued party starts once FillSeconds have passed: tickets, reserved raids and one room.</summary>
        void StartIfDue(Party party) {
            if (party == null || party.status != "queued" || Clock() - party.queueStartedAt < FillSeconds) return;
            var humans = party.members.Select(m => ByPublicId(m.playerId)).ToList();
            // Every raid is reserved or none: a member whose plan expired (or who is still in a raid) is un-readied and the party waits.
            var unready = party.members.Where(m => { var x = ByPublicId(m.playerId).Extraction; return x.raid != null || (party.modeId == "extraction" && (x.preparation == null || x.preparation.id != m.preparationId || Clock() > x.preparation.expiresAt)); }).ToList();
            if (unready.Count > 0) { party.status = "forming"; foreach (var m in unready) m.ready = false; return; }
            int size = party.queueKind == "solo" ? 1 : 3, teams = party.modeId == "team" ? 2 : size == 1 ? 6 : 4;
            var room = new Room { WorkerToken = WorkerRooms ? NewId() + NewId() : null };
            var s = room.State = new RoomState { id = NewId(), modeId = party.modeId, durationSeconds = 480, simulationOwner = WorkerRooms ? "service" : "client", hostPlayerId = WorkerRooms ? 0 : party.leaderId };
            lock (random) s.seed = random.Next(1, 1000000);
            s.hostGuid = WorkerRooms ? "" : party.leaderId.ToString();
            var roster = humans.Select(h => new RosterSlot { guid = h.PublicId.ToString(), name = h.DisplayName, roleId = party.members.First(m => m.playerId == h.PublicId).roleId, roleLevel = 1, cup = h.Cup, camp = 0 }).ToList();
            // Team fill tops camp 0 up with bots; every other camp is full of bots.
            for (int camp = 0; camp < teams; camp++)
                for (int i = roster.Count(v => v.camp == camp); i < size && (camp > 0 || party.fillTeam); i++) {
                    int n = roster.Count(v => v.bot) + 1;
                    roster.Add(new RosterSlot { guid = n.ToString(), name = "Bot" + n, bot = true, camp = camp, roleId = BotRoles[n % BotRoles.Length], roleLevel = 1, cup = 1000, difficulty = "normal",
                        weaponId = "gun", armorId = "armor", qId = "q", eId = "e", rId = "r", ammo = 120, med = 3, capacity = 8 });
                }
            s.roster = roster.ToArray();
            var members = new List<Member>();
            foreach (var h in humans) {
                var pm = party.members.First(m => m.playerId == h.PublicId);
                var raid = Reserve(h, pm.preparationId, party.modeId, true); Changed(h);
                var member = MemberOf(h); member.raidId = raid.id; member.roleId = pm.roleId; member.status = "loading"; members.Add(member);
                int allies = roster.Count(v => v.bot && v.camp == 0);
                room.Tickets[h.PublicId] = new Ticket { id = NewId(), status = "started", modeId = party.modeId, owner = h.Username, raidId = raid.id, roomId = s.id, queueKind = party.queueKind,
                    simulationOwner = s.simulationOwner, seed = s.seed, teamSize = size, totalTeams = teams, totalPlayers = roster.Count, humanCount = humans.Count, botCount = roster.Count - humans.Count,
                    allyBotCount = allies, enemyBotCount = roster.Count - humans.Count - allies, durationSeconds = 480, fillTeam = party.fillTeam, createdAt = Clock(), readyAt = Clock(), roster = s.roster };
                tickets.Add(room.Tickets[h.PublicId]);
            }
            s.members = members.ToArray();
            // One map and one loot plan per room (the host's); each raid's start is kept for the ledger replay.
            var hostRaid = humans[0].Extraction.raid;
            foreach (var h in humans) { h.Extraction.raid.lootPlan = hostRaid.lootPlan; h.Extraction.raid.mapBoxes = hostRaid.mapBoxes; room.Start[h.PublicId] = Decode<Raid>(Encode(h.Extraction.raid)); }
            s.loadouts = humans.Select(h => new Loadout { playerId = h.PublicId, guid = h.PublicId.ToString(), extraction = StateJson(h) }).ToArray();
            rooms[s.id] = room; party.status = "started";
            if (WorkerRooms) Log("IceService: room " + s.id + " waits for its worker: {\"roomId\":\"" + s.id + "\",\"workerToken\":\"" + room.WorkerToken + "\",\"serviceUrl\":\"" + url + "/\"}");
            else Log("IceService: room " + s.id + " started, host " + party.leaderId);
        }

        /// <summary>The room as one viewer (a member's publicId, or 0 for the worker) sees it.</summary>
        RoomState View(Room room, int viewer) {
            var s = room.State; bool host = viewer == s.hostPlayerId;
            var view = Decode<RoomState>(Encode(s));
            view.selfPlayerId = viewer; view.selfGuid = viewer == 0 ? "" : viewer.ToString();
            var me = s.members.FirstOrDefault(m => m.playerId == viewer); view.selfRaidId = me == null ? "" : me.raidId;
            if (viewer == 0 && s.members.Length > 0) { view.anchorPlayerId = s.members[0].playerId; view.anchorGuid = s.members[0].guid; }
            view.resources = s.members.Where(m => m.status != "left" && m.status != "finished").Select(m => new ResourceState { playerId = m.playerId, guid = m.guid, raid = PublicRaid(ByPublicId(m.playerId).Extraction.raid) }).ToArray();
            view.inputs = host ? room.Inputs.ToArray() : new InputMessage[0];
            if (!host && viewer != 0) {
                var own = room.Views.FirstOrDefault(v => v.guids != null && v.guids.Contains(view.selfGuid));
                view.snapshot = room.Views.Length > 0 ? (own == null ? "" : own.snapshot) : ForViewer(s.snapshot, view.selfGuid);
            } else view.snapshot = null;
            return view;
        }

        /// <summary>
        /// The host publishes one world per camp (worldByViewer, IcePartyGame.Frame); each guest is
        /// handed only the entry whose guids hold it, as its world and drops.
        /// </summary>
        static string ForViewer(string snapshot, string guid) {
            JObject frame;
            try { frame = string.IsNullOrEmpty(snapshot) ? null : JObject.Parse(snapshot); } catch (JsonException) { return snapshot; }
            var views = frame == null ? null : frame["worldByViewer"] as JArray;
            if (views == null) return snapshot;
            var mine = views.OfType<JObject>().FirstOrDefault(v => v["guids"] is JArray && ((JArray)v["guids"]).Any(g => (string)g == guid));
            frame.Remove("worldByViewer");
            frame["world"] = mine == null ? "" : (string)mine["world"] ?? "";
            if (mine != null && mine["drops"] != null) frame["drops"] = mine["drops"];
            return frame.ToString(Formatting.None);
        }

        static Raid PublicRaid(Raid raid) {
            if (raid == null) return null;
            var copy = Decode<Raid>(Encode(raid)); copy.lootPlan = null; return copy;
        }

        Dictionary<string, object> RoomReply(Room room, int viewer, string message = "") {
            var reply = Ok("message", message, "room", Encode(View(room, viewer)));
            var account = ByPublicId(viewer);
            if (account != null) { reply["match"] = MatchStateOf(account, room); reply["extraction"] = StateJson(account); reply["revision"] = account.Revision; reply["username"] = account.Username; }
            return reply;
        }

        Dictionary<string, object> RoomAction(Session session, Body body) {
            var a = session.Account; var r = Decode<PartyRequest>(body.payload);
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            Room room = null;
            Need(r.roomId != null && rooms.TryGetValue(r.roomId, out room) && room.State.members.Any(m => m.playerId == a.PublicId), "房间不存在。", 404, "ROOM_NOT_FOUND");
            return RoomCommand(room, a.PublicId, r);
        }

        Dictionary<string, object> RoomCommand(Room room, int viewer, PartyRequest r) {
            var s = room.State; bool host = viewer == s.hostPlayerId;
            switch (r.action) {
                case "state": case "poll": break;
                case "loaded": {
                    room.Loaded.Add(viewer);
                    if (viewer != 0) { var m = s.members.First(v => v.playerId == viewer); if (m.status == "loading") m.status = "active"; }
                    // The round begins when every member still in it (and a service room's worker) has loaded.
                    if (s.phase == "loading" && s.members.All(m => m.status == "left" || room.Loaded.Contains(m.playerId)) && (s.simulationOwner != "service" || room.Loaded.Contains(0))) {
                        s.phase = "active"; s.readyAt = Clock();
                        foreach (var m in s.members) { var raid = ByPublicId(m.playerId).Extraction.raid; if (raid != null && raid.id == m.raidId && raid.status == "reserved") { raid.status = "active"; raid.readyAt = s.readyAt; } }
                    }
                    break;
                }
                case "load_failed": {
                    // A member that cannot load leaves with its raid settled as load_failure; without the
                    // host (or with nobody left) the round cannot start and every reserved raid is settled so.
                    Need(s.phase == "loading", "对局已开始。");
                    foreach (var m in s.members.Where(m => m.status != "left" && (m.playerId == viewer || host))) {
                        var account = ByPublicId(m.playerId); var raid = account.Extraction.raid;
                        if (raid != null && raid.id == m.raidId) Settle(account, "load_failure", null, null);
                        m.status = "left";
                    }
                    if (host || s.members.All(m => m.status == "left")) Close(room, "load_failed");
                    else goto case "loaded";
                    break;
                }
                case "input": {
                    Need(!host && viewer != 0 && s.phase == "active", "对局未在进行中。");
                    Need(r.command != null && CommandKinds.Contains(r.command.kind), "指令无效。", 400);
                    var member = s.members.First(m => m.playerId == viewer);
                    Need(member.status == "active", "对局已结束");
                    Need(room.Inputs.Count < 512, "指令过多，请稍后。", 429);
                    room.Inputs.Add(new InputMessage { inputId = room.NextInput++, seq = r.seq, playerId = viewer, guid = viewer.ToString(), command = r.command });
                    break;
                }
                case "snapshot": {
                    Need(host, "只有房主可以同步对局。", 403);
                    var views = r.views ?? new SnapshotView[0];
                    Need((r.snapshot ?? "").Length + views.Sum(v => (v.snapshot ?? "").Length) <= 4 * 1024 * 1024 && views.Length <= 24, "快照无效。", 400);
                    s.snapshot = r.snapshot; room.Views = views; s.snapshotSeq++;
                    room.Inputs.RemoveAll(i => i.inputId <= r.ackInputId);
                    break;
                }
                case "equipment": {
                    // The host runs a member's raid action (loot, pickup, drop, resupply...) on that member's account.
                    Need(host, "只有房主可以同步对局。", 403);
                    var member = s.members.FirstOrDefault(m => m.playerId == r.playerId); Need(member != null, "房间成员不存在。", 404);
                    var account = ByPublicId(r.playerId);
                    var reply = ExtractionAction(new Session { Account = account }, new Body { payload = r.payload });
                    reply["room"] = Encode(View(room, viewer));
                    return reply;
                }
                case "finish": case "leave": {
                    int who = r.action == "finish" && host ? r.playerId : viewer;
                    var member = s.members.FirstOrDefault(m => m.playerId == who); Need(member != null, "房间成员不存在。", 404);
                    var account = ByPublicId(who); var raid = account.Extraction.raid;
                    if (raid != null && raid.id == member.raidId) {
                        if (r.usage != null && raid.status == "active") { r.usage.raidId = raid.id; Checkpoint(raid, r.usage); }
                        var stats = r.combatStats ?? new CombatStats { rank = Math.Max(1, r.rank), placement = Math.Max(1, r.rank), kills = Math.Max(0, r.kills) };
                        Reward reward = null; int teams = s.roster.Select(v => v.camp).Distinct().Count();
                        // Ranked rounds pay by placement, as the match service does.
                        if (s.modeId != "extraction" && r.action == "finish" && r.outcome != "load_failure")
                            reward = new Reward { gold = 20 * (teams - Math.Min(teams, stats.rank) + 1) + 10 * stats.kills, experience = 30 + 10 * (teams - Math.Min(teams, stats.rank)), cupDelta = stats.rank <= teams / 2 ? 10 : -6 };
                        Settle(account, r.action == "leave" ? "abandon" : r.outcome, stats, reward);
                    }
                    member.status = r.action == "leave" ? "left" : "finished";
                    if (s.members.All(m => m.status == "finished" || m.status == "left")) Close(room, "settled");
                    var reply = RoomReply(room, viewer);
                    if (who != viewer) { reply["extraction"] = StateJson(account); reply["match"] = MatchStateOf(account, room); }
                    return reply;
                }
                case "settle": {
                    Need(host, "只有房主可以结算。", 403);
                    var member = s.members.FirstOrDefault(m => m.playerId == r.playerId); Need(member != null, "房间成员不存在。", 404);
                    var account = ByPublicId(r.playerId);
                    Need(account.Extraction.raid != null && account.Extraction.raid.id == member.raidId, "对局已结束或不存在");
                    var result = ReplayLedger(room, r.playerId, r.batch);
                    Settle(account, result.outcome, result.metrics, null);
                    member.status = "finished";
                    if (s.members.All(m => m.status == "finished" || m.status == "left")) Close(room, "settled");
                    var reply = RoomReply(room, viewer);
                    reply["extraction"] = StateJson(account); reply["match"] = MatchStateOf(account, room); reply["revision"] = account.Revision;
                    return reply;
                }
                case "end": Need(host, "只有房主可以结束对局。", 403); Close(room, "ended"); break;
                default: throw new Refusal(400, "不支持的房间操作。", "INVALID_REQUEST");
            }
            return RoomReply(room, viewer);
        }

        void Close(Room room, string reason) {
            room.State.phase = "closed"; room.State.reason = reason;
            foreach (var p in parties.Where(p => p.status == "started" && p.members.Any(m => room.State.members.Any(v => v.playerId == m.playerId)))) { p.status = "forming"; foreach (var m in p.members) m.ready = false; }
            Log("IceService: room " + room.State.id + " closed (" + reason + ")");
        }

        Dictionary<string, object> WorkerAction(Body body) {
            Room room;
            // A wrong room or token is refused with 403, which the worker ends on (exit 14).
            if (string.IsNullOrEmpty(body.roomId) || !rooms.TryGetValue(body.roomId, out room) || room.WorkerToken == null || body.workerToken != room.WorkerToken)
                throw new Refusal(403, "战斗服务身份无效", "WORKER_TOKEN_INVALID");
            var r = Decode<PartyRequest>(body.payload);
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            if (r.action == "bootstrap") {
                var anchor = ByPublicId(room.State.members[0].playerId);
                var reply = RoomReply(room, 0);
                reply["profile"] = Profile(anchor); reply["match"] = MatchStateOf(anchor, room); reply["extraction"] = StateJson(anchor);
                return reply;
            }
            r.roomId = room.State.id;
            return RoomCommand(room, 0, r);
        }
    }
}
