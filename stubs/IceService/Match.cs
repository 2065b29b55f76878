// Stand-in for the game's matchmaking service: POST /api/game/match, payload IceMatchmaking.Request
// {action: state|enqueue|launch|cancel|finish, modeId, queueKind, fillTeam, squadSize,
// preparationId, ticketId, outcome, rank, kills, usage}, reply {ok, code, message, match: JSON
// string of IceMatchmaking.MatchState, extraction, profile, revision}. A ticket waits FillSeconds,
// is "ready" on the next state poll, "started" at launch (the raid is reserved then, from the
// confirmed preparation for extraction) and "finished" with its reward; an unlaunched ticket
// expires. Rounds run on the client (simulation), so rosters are the player plus bots.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IceService {
    public class ModeRule { public string id, name, description, botDifficulty; public int legacyMode, teamSize, minLevel, teamCount, totalPlayers, fillDelaySeconds, maxWaitSeconds, readyTimeoutSeconds; public bool enabled, usesLoadout, botFill; }
    public class MatchConfiguration { public int version = 1, humanPlayers = 1; public bool simulation = true; public string simulationOwner = "client"; public ModeRule[] modes; }
    public class RosterSlot {
        public string guid, name, weaponId, qId, eId, rId, difficulty, botTier, armorId; public int roleId, roleLevel, cup, skillRating, botModelVersion, botConfigVersion, camp, ammo, med, capacity; public bool bot;
    }
    public class Ticket {
        public string id, status, modeId, reason, raidId, roomId, outcome, queueKind, simulationOwner = "", owner, preparationId;
        public int legacyMode, seed, teamSize, totalTeams, totalPlayers, humanCount, botCount, allyBotCount, enemyBotCount, durationSeconds, rank, kills, selfCamp;
        public bool fillTeam, simulation; public double createdAt, readyAt, expiresAt; public RosterSlot[] roster; public Reward reward;
    }
    public class MatchRequest { public string action, modeId, queueKind, ticketId, preparationId, outcome; public bool fillTeam; public int squadSize, rank, kills; public ExtractionRequest usage; }

    public sealed partial class Game {
        public double FillSeconds = 2, MaxWaitSeconds = 120, ReadyTimeoutSeconds = 60;
        readonly List<Ticket> tickets = new List<Ticket>();
        static readonly int[] BotRoles = { 1001, 1002, 1003, 1004, 1005, 1006, 1007, 1008, 2001, 2002, 2003 };

        IEnumerable<Ticket> Tickets(Account account) { return tickets.Where(t => t.owner == account.Username); }

        MatchConfiguration Configuration() {
            Func<string, string, int, int, bool, ModeRule> mode = (id, name, size, teams, loadout) => new ModeRule { id = id, name = name, teamSize = size, teamCount = teams, totalPlayers = size * teams,
                enabled = true, usesLoadout = loadout, botFill = true, botDifficulty = "normal", fillDelaySeconds = (int)FillSeconds, maxWaitSeconds = (int)MaxWaitSeconds, readyTimeoutSeconds = (int)ReadyTimeoutSeconds, minLevel = 1 };
            return new MatchConfiguration { modes = new[] { mode("extraction", "搜打撤", 1, 6, true), mode("solo", "个人赛", 1, 8, false), mode("classic", "经典", 1, 8, false), mode("team", "团队战", 3, 2, false) } };
        }

        /// <summary>Moves a ticket along the clock: waiting becomes ready after the fill delay; an unlaunched one expires.</summary>
        void Advance(Ticket t, double now) {
            if (t.status == "waiting" && now - t.createdAt > MaxWaitSeconds) { t.status = "expired"; t.reason = "匹配已超时"; }
            else if (t.status == "waiting" && now >= t.readyAt) { t.status = "ready"; t.expiresAt = now + ReadyTimeoutSeconds; }
            else if (t.status == "ready" && now > t.expiresAt) { t.status = "expired"; t.reason = "对局确认超时"; }
        }

        Dictionary<string, object> MatchReply(Account account, Ticket ticket, bool withExtraction) {
            var state = new { config = Configuration(), ticket = ticket, serverTime = Clock(), version = account.Revision };
            var reply = Ok("match", Encode(state), "revision", account.Revision, "username", account.Username, "profile", Profile(account));
            if (withExtraction) reply["extraction"] = StateJson(account);
            return reply;
        }

        Dictionary<string, object> MatchAction(Session session, Body body) {
            var account = session.Account; double now = Clock();
            var r = Decode<MatchRequest>(body.payload);
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            foreach (var t in Tickets(account)) Advance(t, now);
            var current = Tickets(account).LastOrDefault();
            Ticket ticket = r.ticketId == null ? null : Tickets(account).FirstOrDefault(t => t.id == r.ticketId);
            switch (r.action) {
                case "state": return MatchReply(account, current, false);
                case "enqueue": {
                    Need(new[] { "extraction", "solo", "classic", "team" }.Contains(r.modeId), "模式配置无效。", 400);
                    Need(current == null || current.status == "finished" || current.status == "expired" || current.status == "cancelled", "已有一场匹配正在进行。");
                    Need(account.Extraction.raid == null, "上一局行动尚未结束。");
                    int size = r.modeId == "extraction" ? (r.queueKind == "solo" ? 1 : 3) : r.modeId == "team" ? 3 : 1;
                    if (r.modeId == "extraction") {
                        var p = account.Extraction.preparation;
                        Need(p != null && p.id == r.preparationId, "请先确认备战。", 409, "PREPARATION_REQUIRED");
                        Need(now <= p.expiresAt, "备战已过期，请重新确认。", 409, "PREPARATION_EXPIRED");
                    }
                    var rule = Configuration().modes.First(m => m.id == r.modeId);
                    int teams = size == 3 ? (r.modeId == "team" ? 2 : 4) : rule.teamCount;
                    var t = new Ticket { id = NewId(), status = "waiting", modeId = r.modeId, owner = account.Username, queueKind = size == 1 ? "solo" : "squad", preparationId = r.preparationId,
                        teamSize = size, totalTeams = teams, humanCount = 1, simulation = true, durationSeconds = 480, createdAt = now, readyAt = now + FillSeconds, legacyMode = Array.IndexOf(new[] { "extraction", "solo", "classic", "team" }, r.modeId) };
                    lock (random) t.seed = random.Next(1, 1000000);
                    // Camp 0 holds the player alone (no team fill in a client-run round); every other camp is full of bots.
                    var roster = new List<RosterSlot> { new RosterSlot { guid = account.PublicId.ToString(), name = account.DisplayName, roleId = 1001, roleLevel = 1, cup = account.Cup, camp = 0 } };
                    for (int camp = 1; camp < teams; camp++)
                        for (int i = 0; i < size; i++) {
                            int n = roster.Count(v => v.bot) + 1;
                            roster.Add(new RosterSlot { guid = n.ToString(), name = "Bot" + n, bot = true, camp = camp, roleId = BotRoles[n % BotRoles.Length], roleLevel = 1, cup = 1000, difficulty = "normal",
                                weaponId = "gun", armorId = "armor", qId = "q", eId = "e", rId = "r", ammo = 120, med = 3, capacity = 8 });
                        }
                    t.roster = roster.ToArray(); t.totalPlayers = t.roster.Length; t.botCount = t.totalPlayers - 1; t.allyBotCount = 0; t.enemyBotCount = t.botCount;
                    tickets.Add(t);
                    return MatchReply(account, t, false);
                }
                case "launch": {
                    Need(ticket != null, "匹配不存在。", 404);
                    if (ticket.status == "started") return MatchReply(account, ticket, true);
                    Need(ticket.status == "ready", ticket.status == "expired" ? "匹配已超时，未扣除备战物资。" : "对局尚未就绪。");
                    var raid = Reserve(account, ticket.preparationId, ticket.modeId, true);
                    ticket.raidId = raid.id; ticket.status = "started";
                    Changed(account);
                    return MatchReply(account, ticket, true);
                }
                case "cancel": {
                    Need(ticket != null, "匹配不存在。", 404);
                    Need(ticket.status == "waiting" || ticket.status == "ready", "匹配已开始，不能取消。");
                    ticket.status = "cancelled"; ticket.reason = "已取消";
                    return MatchReply(account, ticket, true);
                }
                case "finish": {
                    Need(ticket != null, "匹配不存在。", 404);
                    if (ticket.status == "finished") return MatchReply(account, ticket, true);
                    Need(ticket.status == "started", "对局尚未开始。");
                    var raid = account.Extraction.raid;
                    if (raid != null && raid.id == ticket.raidId) {
                        if (r.usage != null && raid.status == "active") { r.usage.raidId = raid.id; Checkpoint(raid, r.usage); }
                        Reward reward = null;
                        // Ranked modes pay by placement: first of eight gets the most.
                        if (ticket.modeId != "extraction" && r.outcome != "load_failure") {
                            int rank = Math.Max(1, Math.Min(ticket.totalTeams, r.rank));
                            reward = new Reward { gold = 20 * (ticket.totalTeams - rank + 1) + 10 * Math.Max(0, r.kills), experience = 30 + 10 * (ticket.totalTeams - rank), cupDelta = rank <= ticket.totalTeams / 2 ? 10 : -6 };
                        }
                        Settle(account, r.outcome, new CombatStats { rank = Math.Max(1, r.rank), placement = Math.Max(1, r.rank), kills = Math.Max(0, r.kills) }, reward);
                    } else { ticket.status = "finished"; ticket.outcome = r.outcome; ticket.reward = new Reward { cup = account.Cup, cupBefore = account.Cup }; Changed(account); }
                    return MatchReply(account, ticket, true);
                }
                default: throw new Refusal(400, "不支持的匹配操作。", "INVALID_REQUEST");
            }
        }
    }
}
