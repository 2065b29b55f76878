/*
 * Validates a matchmaking ticket given as JSON and, if every check passes, holds it as the static
 * configuration for a local round. Configure checks the ticket against the lobby state, the active
 * party room, the local account identity and its own counts. Only after all checks pass does it
 * commit the ticket, player camp and sorted bot table. ApplyBattleConfiguration then copies that
 * state into the battle globals, the ranking helpers order players and teams by score, and Reset
 * undoes everything. Every accessor falls back to fixed defaults while no ticket is held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class IceLocalModes
{
	/// <summary>
	/// One roster entry, human or bot. For bots, guid must be the canonical decimal bot id, and the
	/// supply and difficulty fields are range-checked by Configure.
	/// </summary>
	[Serializable]
	public sealed class RosterSlot
	{
		public string guid;
		public string name;
		public int roleId;
		public int roleLevel;
		public string weaponId;
		public string qId;
		public string eId;
		public string rId;
		public int cup;
		public string difficulty;
		public string botTier;
		public int skillRating;
		public int botModelVersion;
		public int botConfigVersion;
		public int camp;
		public bool bot;
		public int ammo;
		public int med;
		public int capacity;
		public string armorId;
		public string backpackId;
	}

	/// <summary>
	/// Parsed with JsonUtility.FromJson, so the JSON keys must match these field names. The roster
	/// must hold exactly totalPlayers rows.
	/// </summary>
	[Serializable]
	public sealed class MatchTicket
	{
		public string id;
		public string status;
		public string modeId;
		public string raidId;
		public string roomId;
		public string simulationOwner;
		public string queueKind;
		public int legacyMode;
		public int teamSize;
		public int totalTeams;
		public int totalPlayers;
		public int humanCount;
		public int botCount;
		public int allyBotCount;
		public int enemyBotCount;
		public int seed;
		public int durationSeconds;
		public int selfCamp;
		public bool fillTeam;
		public bool simulation;
		public RosterSlot[] roster;
	}

	/// <summary>
	/// These accessors read the committed ticket. With none, they return defaults: 480 seconds, 6
	/// teams of 1, 6 players and 5 bots.
	/// </summary>
	public static bool IsConfigured { get { return ticket != null; } }
	public static bool IsExtraction { get { return ticket != null && ticket.modeId == "extraction"; } }
	public static bool IsTeam { get { return ticket != null && ticket.teamSize > 1; } }
	public static string ModeId { get { return ticket == null ? "" : ticket.modeId; } }
	public static string TicketId { get { return ticket == null ? "" : ticket.id; } }
	public static string DisplayName
	{
		get
		{
			if (ModeId == "solo") return IceLocalization.T("极地猎场");
			if (ModeId == "classic") return IceLocalization.T("大乱斗");
			if (ModeId == "team") return IceLocalization.T("雪地会战");
			return IceLocalization.T("冰原搜撤");
		}
	}
	public static int DurationSeconds { get { return ticket == null ? 480 : ticket.durationSeconds; } }
	public static int TeamCount { get { return ticket == null ? 6 : ticket.totalTeams; } }
	public static int MemberCount { get { return ticket == null ? 1 : ticket.teamSize; } }
	public static int TotalPlayers { get { return ticket == null ? 6 : ticket.totalPlayers; } }
	public static int BotCount { get { return ticket == null ? 5 : ticket.botCount; } }
	public static int PlayerCamp { get { return playerCamp; } }
	public static int Seed { get { return ticket == null ? 0 : ticket.seed; } }
	public static RosterSlot[] BotSlots { get { return bots; } }
	public static MatchTicket Ticket { get { return ticket; } }
	public static string LastError { get; private set; }

	/// <summary>
	/// Returns green for the local player's own actor and red for any actor outside the local camp.
	/// Every other actor gets cyan. When BattlePlayers.me is null, the comparison uses PlayerCamp
	/// instead.
	/// </summary>
	public static Color RelationColor(BattleAnimal actor)
	{
		if (actor == null || actor.animal == null) return Color.white;
		if (actor == BattlePlayers.me) return new Color(.62f, 1f, .63f);
		if (actor.animal.camp != (BattlePlayers.me != null ? BattlePlayers.me.animal.camp : PlayerCamp))
			return new Color(1f, .43f, .40f);
		return new Color(.35f, .90f, 1f);
	}

	/// <summary>
	/// Does nothing until a ticket is configured. It turns off markup encoding and the gradient so
	/// that the single relation colour shows, then adds a dark outline.
	/// </summary>
	public static void ColorName(UILabel label, BattleAnimal actor)
	{
		if (label == null || !IsConfigured) return;
		label.supportEncoding = false;
		label.applyGradient = false;
		label.color = RelationColor(actor);
		label.effectStyle = UILabel.Effect.Outline;
		label.effectColor = new Color(.025f, .045f, .065f, .95f);
	}

	/// <summary>
	/// The lookup is keyed by the numeric bot id parsed from guid. It is empty until Configure
	/// succeeds.
	/// </summary>
	public static RosterSlot GetBot(int id) { RosterSlot slot; return botLookup.TryGetValue(id, out slot) ? slot : null; }

	public static int GetBotCamp(int id)
	{
		var slot = GetBot(id);
		// Without a slot, the camp falls back to id - 1; for example, bot 3 gets camp 2.
		return slot == null ? id - 1 : slot.camp;
	}

	public static int GetBotRole(int id)
	{
		var slot = GetBot(id);
		return slot == null ? 1001 : slot.roleId;
	}

	/// <summary>
	/// "easy" maps to 1 and "hard" maps to 3. "normal", a missing slot or any other value maps to
	/// 2.
	/// </summary>
	public static int GetBotDifficulty(int id)
	{
		var slot = GetBot(id);
		if (slot != null && slot.difficulty == "easy") return 1;
		return slot != null && slot.difficulty == "hard" ? 3 : 2;
	}

	private static void Require(bool condition, string message)
	{
		// Throwing lets Configure stop at the first failed check and report that message through a
		// single catch.
		if (!condition) throw new InvalidOperationException(message);
	}

	/// <summary>
	/// Runs the checks in order and commits no state until the bootstrap accepts the round. Any
	/// failure sets LastError, logs a warning and returns false, leaving any previous configuration
	/// untouched.
	/// </summary>
	public static bool Configure(string modeId, string rosterJSON, int durationSeconds)
	{
		LastError = "";
		try
		{
			Require(IcePcGame.Mode == IcePcGame.PcMode.Lobby, IceLocalization.T("请先返回大厅。"));
			// A held ticket must be cleared with Reset before another can be configured.
			Require(ticket == null, IceLocalization.T("已有一场准备中的行动，请先结束或取消。"));
			Require(!string.IsNullOrEmpty(rosterJSON) && rosterJSON.Length <= 100000, IceLocalization.T("匹配名单无效。"));
			var candidate = JsonUtility.FromJson<MatchTicket>(rosterJSON);
			Require(candidate != null && !string.IsNullOrEmpty(candidate.id) && candidate.id.Length <= 128, IceLocalization.T("匹配凭据无效。"));
			Require(candidate.status == "started", IceLocalization.T("该场匹配尚未确认出发。"));
			string[] modes = { "extraction", "solo", "classic", "team" };
			Require(modeId == candidate.modeId && modes.Contains(modeId), IceLocalization.T("模式配置无效。"));
			var room = IcePartyClient.ActiveRoom;
			// A ticket is foreign when it is not a simulation and its roomId names the active
			// party room. That room's simulationOwner then selects either the service path or the
			// peer-host path.
			bool foreign = !candidate.simulation && room != null && room.id == candidate.roomId;
			bool service = foreign && room.simulationOwner == "service";
			bool peerHost = foreign && room.simulationOwner == "client";
			Require(candidate.simulationOwner != "service" || service, IceLocalization.T("对局服务尚未连接。"));
			Require(candidate.simulationOwner != "client" || peerHost, IceLocalization.T("对局房间尚未连接。"));
			// Allowed human counts are 1 to 24 for a service room, 1 to 3 for a peer host and 2 to
			// 5 for any other foreign room. A non-foreign ticket must be a simulation with exactly
			// one human.
			Require(foreign ? candidate.humanCount >= ((service || peerHost) ? 1 : 2) && candidate.humanCount <= (service ? 24 : peerHost ? 3 : 5) : candidate.simulation && candidate.humanCount == 1, IceLocalization.T("对局连接或人数无效。"));
			Require(candidate.durationSeconds == 480 && durationSeconds == candidate.durationSeconds, IceLocalization.T("对局时长配置不一致。"));
			Require(candidate.totalTeams >= 2 && candidate.totalTeams <= 24 && candidate.totalPlayers >= 2 && candidate.totalPlayers <= 24, IceLocalization.T("对局人数超出当前地图范围。"));
			// In team mode, a service or peer room forces the team size to 3. Otherwise team and
			// extraction modes take the ticket's size, and solo and classic use 1.
			int expectedSize = modeId == "team" ? ((service || peerHost) ? 3 : candidate.teamSize) : modeId == "extraction" ? candidate.teamSize : 1;
			Require(candidate.teamSize == expectedSize && (expectedSize == 1 || expectedSize == 3 || expectedSize == 5), IceLocalization.T("队伍人数配置无效。"));
			Require(modeId != "team" || expectedSize == 3 || (!service && expectedSize == 5), IceLocalization.T("会战队伍人数配置无效。"));
			Require(modeId != "extraction" || candidate.teamSize == 1 || candidate.teamSize == 3, IceLocalization.T("搜撤队伍人数配置无效。"));
			Require(candidate.roster != null && candidate.roster.Length == candidate.totalPlayers && candidate.botCount == candidate.totalPlayers - candidate.humanCount, IceLocalization.T("名单与人数不一致。"));
		// The bootstrap returns the account guid in slot 0 and the role id in slot 1. Both are
		// compared against roster rows below.
		object[] identity = Util.CallMethod("OfflineBootstrap", "GetMatchIdentity");
		Require(identity != null && identity.Length >= 2, IceLocalization.T("无法确认当前出战账号。"));
		string playerGuid = Convert.ToString(identity[0]);
		int playerRoleId = Convert.ToInt32(identity[1]);
		// A missing room or a null member list becomes an empty array, so the Any checks below
		// simply fail.
		var members = room == null ? new IcePartyClient.Member[0] : (room.members ?? new IcePartyClient.Member[0]);
		if (service || peerHost)
		{
			Require(room.modeId == modeId && room.seed == candidate.seed && room.durationSeconds == candidate.durationSeconds, IceLocalization.T("房间与匹配配置不一致。"));
			// A service room has no host player. A peer room's host must appear among the members
			// with a matching id and guid.
			Require(service
				? room.hostPlayerId == 0 && candidate.simulationOwner == "service"
				: candidate.simulationOwner == "client" && members.Any(v => v.playerId == room.hostPlayerId && v.guid == room.hostGuid), IceLocalization.T("对局服务配置无效。"));
			Require(candidate.teamSize > 1 || !candidate.fillTeam, IceLocalization.T("单人队列不能补充队友。"));
			// The member list must match humanCount exactly, with unique guids and player ids and
			// no blank entries.
			Require(members.Length == candidate.humanCount
				&& members.All(v => v != null && v.playerId > 0 && !string.IsNullOrEmpty(v.guid))
				&& members.Select(v => v.guid).Distinct().Count() == members.Length
				&& members.Select(v => v.playerId).Distinct().Count() == members.Length, IceLocalization.T("房间成员信息不完整。"));
			// When IceServerWorker is active, the self fields must be empty and the anchor fields
			// identify the local account. Otherwise the self fields must.
			Require(IceServerWorker.Active
					? room.selfPlayerId == 0 && string.IsNullOrEmpty(room.selfGuid) && room.anchorGuid == playerGuid && members.Any(v => v.playerId == room.anchorPlayerId && v.guid == playerGuid)
					: room.selfGuid == playerGuid && members.Any(v => v.playerId == room.selfPlayerId && v.guid == playerGuid), IceLocalization.T("当前账号与房间不一致。"));
			Require(members.Any(v => v.guid == playerGuid && v.raidId == candidate.raidId) && !string.IsNullOrEmpty(candidate.raidId), IceLocalization.T("当前战备与房间不一致。"));
			// Each ticket row must match exactly one room roster row on guid, camp, role and bot
			// flag.
			Require(room.roster != null && room.roster.Length == candidate.roster.Length && candidate.roster.All(v => v != null && room.roster.Count(r => r != null && r.guid == v.guid && r.camp == v.camp && r.roleId == v.roleId && r.bot == v.bot) == 1), IceLocalization.T("房间与参战名单不一致。"));
			Require(modeId != "extraction" || (candidate.queueKind == "solo" && candidate.teamSize == 1) || (candidate.queueKind == "squad" && candidate.teamSize == 3), IceLocalization.T("匹配分组配置无效。"));
			if (peerHost)
			{
				// Peer-hosted rooms keep every member in one camp, with no more members than
				// teamSize.
				Require(members.Select(v => v.camp).Distinct().Count() == 1 && members.Length <= candidate.teamSize, IceLocalization.T("好友必须处于同一支队伍。"));
				Require(candidate.teamSize > 1 || members.Length == 1, IceLocalization.T("单人队伍不能邀请好友。"));
			}
		}

		// A single pass over the roster checks guid uniqueness, counts rows per camp, counts
		// humans and collects the bot rows.
		var ids = new HashSet<string>();
		var camps = new Dictionary<int, int>();
		var humanCamps = new HashSet<int>();
		var ownCamp = 0;
		var botRows = new List<RosterSlot>();
		int humans = 0, own = 0;
		foreach (var row in candidate.roster)
		{
			Require(row != null && !string.IsNullOrEmpty(row.guid) && ids.Add(row.guid), IceLocalization.T("名单存在重复角色。"));
			Require(row.camp >= 0 && row.camp < candidate.totalTeams && playableRoles.Contains(row.roleId), IceLocalization.T("名单阵营或角色无效。"));
			camps[row.camp] = camps.ContainsKey(row.camp) ? camps[row.camp] + 1 : 1;
			Require(camps[row.camp] <= candidate.teamSize, IceLocalization.T("队伍人数超过上限。"));
			if (row.bot)
			{
				int botId;
				// The guid must round-trip through int parsing, so "07" is rejected. Together with
				// guid uniqueness and the count check after the loop, this makes the bot ids
				// exactly 1 to botCount.
				Require(int.TryParse(row.guid, out botId) && botId >= 1 && botId <= candidate.botCount && row.guid == botId.ToString(), IceLocalization.T("参战席位无效。"));
				Require(row.ammo >= 0 && row.ammo <= 1000 && row.med >= 0 && row.med <= 20 && row.capacity >= 1 && row.capacity <= 48, IceLocalization.T("参战物资配置无效。"));
				Require(row.difficulty == "easy" || row.difficulty == "normal" || row.difficulty == "hard", IceLocalization.T("对手强度配置无效。"));
				// A bot with no tier must have both versions at 0. A tiered bot needs model
				// version 1, a positive config version, a tier known to IceBotRules and a skill
				// rating from 10 to 95.
				Require(string.IsNullOrEmpty(row.botTier)
					? (row.botModelVersion == 0 && row.botConfigVersion == 0)
					: (row.botModelVersion == 1 && row.botConfigVersion > 0 && IceBotRules.TierIndex(row.botTier) >= 0 && row.skillRating >= 10 && row.skillRating <= 95), IceLocalization.T("对手强度配置无效。"));
				botRows.Add(row); continue;
			}
			humans++;
			humanCamps.Add(row.camp);
			// The local account's row must still use the role reported by the bootstrap. Other
			// humans are allowed only in a foreign room and only if they are members.
			if (row.guid == playerGuid) { own++; ownCamp = row.camp; Require(row.roleId == playerRoleId, IceLocalization.T("出战角色已变化，请重新匹配。")); }
			else Require(foreign && members.Any(v => v.guid == row.guid), IceLocalization.T("参战成员无效。"));
			// In service and peer rooms, each human row must match its member's camp and role.
			// Otherwise all humans must sit in camp 0.
			if (service || peerHost) Require(members.Any(v => v.guid == row.guid && v.camp == row.camp && v.roleId == row.roleId), IceLocalization.T("参战成员与队伍不一致。"));
			else Require(row.camp == 0, IceLocalization.T("好友阵营无效。"));
		}
		// Since every camp is below totalTeams and the number of distinct camps equals totalTeams,
		// every camp from 0 to totalTeams-1 has at least one row.
		Require(own == 1 && humans == candidate.humanCount && botRows.Count == candidate.botCount && camps.Count == candidate.totalTeams, IceLocalization.T("匹配席位不完整。"));
		int allyBots = botRows.Count(v => v.camp == ownCamp);
		Require(allyBots == candidate.allyBotCount && candidate.enemyBotCount == botRows.Count - allyBots, IceLocalization.T("队友数量不一致。"));
		if (service || peerHost)
		{
			// Without fillTeam, no bot may share the local player's camp.
			Require(candidate.selfCamp == ownCamp && (candidate.fillTeam || allyBots == 0), IceLocalization.T("当前队伍与匹配名单不一致。"));
			// Any camp that holds a bot must be filled to teamSize.
			Require(botRows.All(v => camps[v.camp] == candidate.teamSize), IceLocalization.T("队伍成员配置不一致。"));
		}
		else Require(candidate.fillTeam ? camps[0] == candidate.teamSize : camps[0] == humans, IceLocalization.T("补队友设置与名单不一致。"));
		Require(!string.IsNullOrEmpty(candidate.raidId), IceLocalization.T("出战装备尚未预留。"));
		// The bootstrap must return true before any field below is assigned, so a refusal leaves
		// the state unchanged.
		object[] prepared = Util.CallMethod("OfflineBootstrap", "SetConfiguredRound", modeId, candidate.id, candidate.durationSeconds);
		Require(prepared != null && prepared.Length > 0 && prepared[0] is bool && (bool)prepared[0], IceLocalization.T("无法准备当前模式。"));
		ticket = candidate;
		playerCamp = ownCamp;
		// Bots are stored in ascending numeric id order, and the lookup is rebuilt from that same
		// array.
		bots = botRows.OrderBy(v => int.Parse(v.guid)).ToArray();
		botLookup.Clear();
		foreach (var bot in bots) botLookup.Add(int.Parse(bot.guid), bot);
		// 480 seconds gives 8 minutes.
		IcePcGame.SelectedMinutes = candidate.durationSeconds / 60f;
		Debug.Log("ICE_MODE_CONFIGURED mode=" + modeId + " total=" + TotalPlayers + " bots=" + BotCount + " teams=" + TeamCount + " size=" + MemberCount);
		return true;
	}
	catch (Exception exception)
	{
		LastError = exception.Message;
		Debug.LogWarning("ICE_MODE_CONFIG_REJECT " + exception.Message);
		return false;
	}
	}

	/// <summary>
	/// If loading the match fails after a successful Configure, LastError is set first and then
	/// Reset clears the ticket and the bootstrap round. Reset does not touch LastError.
	/// </summary>
	public static bool StartConfiguredRound(string modeId, string rosterJSON, int durationSeconds)
	{
		if (!Configure(modeId, rosterJSON, durationSeconds)) return false;
		if (IcePcGame.StartMatch()) return true;
		LastError = IceLocalization.T("无法载入对局，请返回大厅重试。");
		Reset();
		return false;
	}

	/// <summary>
	/// Copies the committed ticket into the BattlePlayers globals and does nothing when no ticket
	/// is held.
	/// </summary>
	public static void ApplyBattleConfiguration()
	{
		if (ticket == null) return;
		BattlePlayers.battle_guid = "local:" + ticket.id;
		BattlePlayers.team_num = TeamCount;
		BattlePlayers.member_num = MemberCount;
		BattlePlayers.battle_type = IsTeam ? 1 : 0;
		BattlePlayers.self_camp = PlayerCamp;
		BattlePlayers.seed = ticket.seed;
		// C# remainder keeps the dividend's sign, so a seed of -1000 gives -3.
		BattlePlayers.seed_add = ticket.seed % 997;
		Battle.turnTime = DurationSeconds / 60.0;
		// Adds a label, coloured from a cycle of six, only for camp ids with no existing entry. It
		// records those ids so that Reset removes only what was added here.
		var colors = new[] { "1EF2FA", "FF676A", "FF64FF", "84FF5E", "FBA50B", "E6E600" };
		for (int i = 0; i < TeamCount; i++)
		{
			if (!Config.t_teamids.ContainsKey(i))
			{
				Config.t_teamids.Add(i, new BattleDB.t_teamid
				{
					id = i,
					name = "[" + colors[i % colors.Length] + IceLocalization.T("]第") + (i + 1) + IceLocalization.T("队[-]"),
				});
				addedCampLabels.Add(i);
			}
		}
	}

	/// <summary>
	/// Orders players by score descending, then sha descending, then die ascending, and finally by
	/// guid in ordinal order so ties resolve deterministically.
	/// </summary>
	public static BattleAnimalPlayer[] GetRankedPlayers()
	{
		var ordered = BattlePlayers.players_list
			.OrderByDescending(v => v.player.score)
			.ThenByDescending(v => v.player.sha)
			.ThenBy(v => v.player.die)
			.ThenBy(v => v.player.guid, StringComparer.Ordinal);
		// In team mode, players are grouped by their team's rank and keep the same per-player
		// order inside each team.
		if (!IsTeam) return ordered.ToArray();
		var ranks = TeamRanks();
		return ordered
			.OrderBy(v => ranks[v.player.camp])
			.ThenByDescending(v => v.player.score)
			.ThenByDescending(v => v.player.sha)
			.ThenBy(v => v.player.die)
			.ThenBy(v => v.player.guid, StringComparer.Ordinal)
			.ToArray();
	}

	/// <summary>
	/// Only camps with at least one player get a rank. Scores are summed as long, higher totals
	/// rank first, ties go to the lower camp id, and ranks start at 1.
	/// </summary>
	private static Dictionary<int, int> TeamRanks()
	{
		var groups = BattlePlayers.players_list
			.GroupBy(v => v.player.camp)
			.OrderByDescending(v => v.Sum(p => (long)p.player.score))
			.ThenBy(v => v.Key)
			.ToArray();
		var ranks = new Dictionary<int, int>();
		for (int i = 0; i < groups.Length; i++) ranks[groups[i].Key] = i + 1;
		return ranks;
	}

	public static int GetTeamRank(int camp)
	{
		int rank;
		// Returns 0 when the camp has no players.
		return TeamRanks().TryGetValue(camp, out rank) ? rank : 0;
	}


	public static int GetPlayerRank(string guid)
	{
		var ordered = GetRankedPlayers();
		// Positions are 1-based, and an absent guid returns 0.
		for (int i = 0; i < ordered.Length; i++) if (ordered[i].player.guid == guid) return i + 1;
		return 0;
	}

	public static int GetTeamScore(int camp)
	{
		long score = BattlePlayers.players_list.Where(v => v.player.camp == camp).Sum(v => (long)v.player.score);
		// The long sum is clamped into the int range instead of wrapping.
		return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, score));
	}

	/// <summary>
	/// Clears all configured state and removes only the team labels that ApplyBattleConfiguration
	/// added. It notifies the bootstrap only when a ticket was actually held.
	/// </summary>
	public static void Reset()
	{
		bool hadTicket = ticket != null;
		ticket = null;
		playerCamp = 0;
		bots = new RosterSlot[0];
		botLookup.Clear();
		if (Config.t_teamids != null)
			foreach (int id in addedCampLabels) Config.t_teamids.Remove(id);
		addedCampLabels.Clear();
		if (hadTicket) Util.CallMethod("OfflineBootstrap", "ClearConfiguredRound");
	}

	/// <summary>
	/// Null means unconfigured. It is set only at the end of a successful Configure.
	/// </summary>
	private static MatchTicket ticket;
	private static int playerCamp;
	/// <summary>
	/// Never null, so BotSlots can be enumerated without a check.
	/// </summary>
	private static RosterSlot[] bots = new RosterSlot[0];
	private static readonly Dictionary<int, RosterSlot> botLookup = new Dictionary<int, RosterSlot>();
	/// <summary>
	/// Camp ids whose labels ApplyBattleConfiguration inserted into Config.t_teamids.
	/// </summary>
	private static readonly List<int> addedCampLabels = new List<int>();
	/// <summary>
	/// Every roster row's roleId must be in this set.
	/// </summary>
	private static readonly HashSet<int> playableRoles = new HashSet<int>
	{
		1001, 1002, 1003, 1004, 1005, 1006, 1007, 1008,
		2001, 2002, 2003, 2004, 2005, 2006, 3001, 3002, 3003, 3004, 3005, 3006
	};
}
