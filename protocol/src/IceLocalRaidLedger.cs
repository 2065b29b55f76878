/*
 * Keeps a host-side ledger of a party extraction raid when the room's simulation runs on the
 * client. Initialize snapshots every member's extraction state, the loot plan, containers and bots
 * into shared static fields. TryExecute checks each player request against that in-memory state,
 * applies it, appends accepted changes to a journal with elapsed time and position, and replies
 * with a per-player view built by StateFor. RecordMapLayout must be the first journal event once
 * Activate has set the start time. BuildBatch packages the journal for upload, and CommitBatch
 * settles the owner after a successful reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Every member is static, so one ledger exists per process; a different room id in Initialize
/// clears and rebuilds it.
/// </summary>
public static class IceLocalRaidLedger
{
	/// <summary>
	/// For box victims a row is looked up by victimId; for the other kinds rows are handed out in
	/// array order by Planned.
	/// </summary>
	[Serializable]
	public sealed class PlanEntry { public string victimId; public IceExtractionGame.Item[] items; }

	/// <summary>
	/// The box, monster, boss and player arrays correspond to the kind strings Planned accepts; any
	/// other kind is rejected there.
	/// </summary>
	[Serializable]
	public sealed class LootPlan
	{
		public PlanEntry[] box;
		public PlanEntry[] monster;
		public PlanEntry[] boss;
		public PlanEntry[] player;
	}

	/// <summary>
	/// Built by CurrentPosition from the simulation's integer coordinates divided by 10000; tick is
	/// BattlePlayers.zhen clamped at 0.
	/// </summary>
	[Serializable]
	public sealed class Position { public float x; public float z; public int tick; }

	/// <summary>
	/// One journal entry; elapsed is seconds since Activate on this client's realtime clock when
	/// the action was accepted.
	/// </summary>
	[Serializable]
	public sealed class Event
	{
		public int playerId;
		public double elapsed;
		public IceExtractionGame.Request request;
		public Position position;
	}

	[Serializable]
	public sealed class Result
	{
		public int playerId;
		public string outcome;
		public IceMatchmaking.CombatStats metrics;
	}

	[Serializable]
	public sealed class Batch
	{
		public Event[] events;
		public Result[] results;
	}

	/// <summary>
	/// The JSON shape TryExecute returns and BuildBatch and CommitBatch parse; extraction carries a
	/// serialized StateFor view, and room is only read by CommitBatch.
	/// </summary>
	[Serializable]
	private sealed class Reply
	{
		public bool ok;
		public int code;
		public string message;
		public string extraction;
		public string room;
	}

	/// <summary>
	/// Keyed by playerId; a member without an extraction loadout has no entry, and TryExecute
	/// rejects it.
	/// </summary>
	private static readonly Dictionary<int, IceExtractionGame.State> states = new Dictionary<int, IceExtractionGame.State>();
	/// <summary>
	/// playerId to guid, used to find a player in BattlePlayers, to credit kills and to build the
	/// corpse victim id.
	/// </summary>
	private static readonly Dictionary<int, string> guids = new Dictionary<int, string>();
	/// <summary>
	/// Filled only from the host's baseline state, so any item id missing there makes Definition
	/// throw.
	/// </summary>
	private static readonly Dictionary<string, IceExtractionGame.Definition> catalog = new Dictionary<string, IceExtractionGame.Definition>();
	private static readonly List<Event> journal = new List<Event>();
	/// <summary>
	/// Victim ids that already produced a container; Loot refuses new victims once 64 are recorded.
	/// </summary>
	private static readonly HashSet<string> victims = new HashSet<string>();
	/// <summary>
	/// Per kind, how many plan rows have been handed out; box rows are not counted because they are
	/// found by victim id.
	/// </summary>
	private static readonly Dictionary<string, int> usedPlan = new Dictionary<string, int>();
	/// <summary>
	/// Owners whose batch was committed; any further action from them is rejected.
	/// </summary>
	private static readonly HashSet<int> settled = new HashSet<int>();
	/// <summary>
	/// Shared by all players, so one player's drop or search is visible in everyone's StateFor
	/// view.
	/// </summary>
	private static readonly List<IceExtractionGame.Container> containers = new List<IceExtractionGame.Container>();
	private static IceExtractionGame.BotState[] bots = Array.Empty<IceExtractionGame.BotState>();
	/// <summary>
	/// Private copy of the loot plan; Initialize clears lootPlan in every state so views never
	/// carry it.
	/// </summary>
	private static LootPlan plan;
	private static string roomId;
	/// <summary>
	/// readyAt is the server timestamp; startedAt is the local realtime at Activate, from which
	/// Elapsed is measured.
	/// </summary>
	private static double readyAt;
	private static float startedAt;
	/// <summary>
	/// Reset to 0 by TryExecute before each action, so the ids an action creates depend only on
	/// journal length and call order.
	/// </summary>
	private static int uidCall;
	private static int hostPlayerId;
	private const int MaxEvents = 8192;

	public static bool Active { get { return !string.IsNullOrEmpty(roomId); } }
	public static int EventCount { get { return journal.Count; } }
	public static double ElapsedSeconds { get { return Elapsed; } }

	/// <summary>
	/// A null roomId makes Active false, which lets the next Initialize rebuild everything.
	/// </summary>
	public static void Reset()
	{
		states.Clear(); guids.Clear(); catalog.Clear(); journal.Clear(); victims.Clear();
		usedPlan.Clear(); settled.Clear(); containers.Clear(); bots = Array.Empty<IceExtractionGame.BotState>(); roomId = null;
		plan = null;
		readyAt = 0; startedAt = 0; hostPlayerId = 0;
	}

	/// <summary>
	/// Deep copy through a JsonUtility round trip, so only fields Unity serializes survive in the
	/// copy.
	/// </summary>
	private static T Copy<T>(T value) where T : class { return value == null ? null : JsonUtility.FromJson<T>(JsonUtility.ToJson(value)); }
	private static IceExtractionGame.Item CopyItem(IceExtractionGame.Item e) { return e?.PresentationCopy(); }
	/// <summary>
	/// A null array becomes an empty one; null items stay null.
	/// </summary>
	private static IceExtractionGame.Item[] CopyItems(IceExtractionGame.Item[] entries) { return (entries ?? Array.Empty<IceExtractionGame.Item>()).Select(CopyItem).ToArray(); }
	/// <summary>
	/// Field-by-field copy whose items array is copied, so editing the copy's items leaves the
	/// ledger container intact.
	/// </summary>
	private static IceExtractionGame.Container CopyContainer(IceExtractionGame.Container value)
	{
		return new IceExtractionGame.Container { id = value.id, victim = value.victim, kind = value.kind, ownerGuid = value.ownerGuid, x = value.x, z = value.z, positionTick = value.positionTick, items = CopyItems(value.items) };
	}
	private static IceExtractionGame.BotState CopyBot(IceExtractionGame.BotState v)
	{
		return new IceExtractionGame.BotState
		{
			guid = v.guid, status = v.status, equipment = CopyItems(v.equipment), bag = CopyItems(v.bag), camp = v.camp, roleId = v.roleId,
			capacity = v.capacity, ammoSpent = v.ammoSpent, medSpent = v.medSpent, shots = v.shots, casts = v.casts, hits = v.hits,
			qUses = v.qUses, wUses = v.wUses, eUses = v.eUses, rUses = v.rUses, evacAt = v.evacAt
		};
	}
	/// <summary>
	/// Throws with the localized message; TryExecute turns these into a 409 reply, and the rest of
	/// the action does not run.
	/// </summary>
	private static void Need(bool valid, string message) { if (!valid) throw new InvalidOperationException(IceLocalization.T(message)); }

	private static IceExtractionGame.Definition Definition(string id)
	{
		Need(id != null && catalog.TryGetValue(id, out _), "物品配置不存在");
		return catalog[id];
	}

	/// <summary>
	/// Runs only on the host when simulationOwner is "client"; calling it again for the same room
	/// id does nothing.
	/// </summary>
	public static void Initialize(IcePartyClient.RoomState room, IceExtractionGame.State ownState)
	{
		if (room == null || room.simulationOwner != "client" || room.selfPlayerId != room.hostPlayerId) return;
		if (roomId == room.id) return;
		Reset();
		hostPlayerId = room.hostPlayerId;
		foreach (var m in room.members ?? Array.Empty<IcePartyClient.Member>()) guids[m.playerId] = m.guid;
		// Each member's starting state is parsed from its loadout's extraction JSON.
		foreach (var l in room.loadouts ?? Array.Empty<IcePartyClient.Loadout>())
			if (!string.IsNullOrEmpty(l.extraction)) states[l.playerId] = JsonUtility.FromJson<IceExtractionGame.State>(l.extraction);
		// The host's live state, copied, replaces its loadout entry and becomes the baseline
		// below.
		if (ownState != null) states[room.selfPlayerId] = Copy(ownState);
		Need(states.TryGetValue(room.selfPlayerId, out var baseline) && baseline.raid != null, "开局物资尚未就绪");
		foreach (var d in baseline.catalog ?? Array.Empty<IceExtractionGame.Definition>()) catalog[d.id] = d;
		Need(baseline.raid.lootPlan != null, "本局奖励清单尚未就绪，请更新客户端后重试");
		// The plan is copied before every state's reference is cleared, so the ledger alone holds
		// it.
		plan = Copy(baseline.raid.lootPlan);
		foreach (var s in states.Values) if (s.raid != null) s.raid.lootPlan = null;
		foreach (var box in baseline.raid.containers ?? Array.Empty<IceExtractionGame.Container>()) containers.Add(Copy(box));
		bots = (baseline.raid.bots ?? Array.Empty<IceExtractionGame.BotState>()).Select(Copy).ToArray();
		roomId = room.id;
		// If room.readyAt is not yet positive, the ledger stays without a start time until a later
		// Activate call.
		Activate(room.readyAt);
	}

	/// <summary>
	/// One-shot: ignored when inactive, for a non-positive timestamp, or once readyAt is set; it
	/// marks every raid active.
	/// </summary>
	public static void Activate(double serverReadyAt)
	{
		if (!Active || serverReadyAt <= 0 || readyAt > 0) return;
		readyAt = serverReadyAt; startedAt = Time.realtimeSinceStartup;
		foreach (var s in states.Values) if (s.raid != null) { s.raid.status = "active"; s.raid.readyAt = readyAt; }
	}

	/// <summary>
	/// Zero before activation; measured on the local clock, never negative.
	/// </summary>
	private static double Elapsed { get { return readyAt > 0 ? Math.Max(0, Time.realtimeSinceStartup - startedAt) : 0; } }

	/// <summary>
	/// Checks the host's placement of map boxes and journals it as a "map_layout" event. Ids must
	/// be unique and each must match an expected box, with the same count and at most 64, so the
	/// placement is a rearrangement of the expected set. Example: an expected offset of (9, 12)
	/// gives range 15 + 12 = 27, so the point must lie within 27.01 of the origin and of origin +
	/// (9, 12), at least 2.99 from the origin, and 1.99 from every box placed before it.
	/// </summary>
	public static void RecordMapLayout(IceExtractionGame.MapBox[] placements, Vector3 origin)
	{
		// journal.Count == 0 forces this to be the first recorded event.
		Need(Active && readyAt > 0 && journal.Count == 0, "地图补给点无法安全布置，请返回大厅重新匹配。");
		Need(states.TryGetValue(hostPlayerId, out var state) && state.raid != null, "地图补给点无法安全布置，请返回大厅重新匹配。");
		var expected = state.raid.mapBoxes ?? Array.Empty<IceExtractionGame.MapBox>();
		Need(placements != null && placements.Length == expected.Length && placements.Length <= 64, "地图补给点无法安全布置，请返回大厅重新匹配。");
		Need(FinitePoint(origin.x, origin.z), "地图补给点无法安全布置，请返回大厅重新匹配。");
		var ids = new HashSet<string>();
		var copy = new List<IceExtractionGame.MapBox>();
		foreach (var placement in placements)
		{
			Need(placement != null && placement.id != null && ids.Add(placement.id) && FinitePoint(placement.x, placement.z), "地图补给点无法安全布置，请返回大厅重新匹配。");
			var archetype = expected.FirstOrDefault(v => v.id == placement.id);
			Need(archetype != null, "地图补给点无法安全布置，请返回大厅重新匹配。");
			var point = new Vector3(placement.x, 0, placement.z);
			var range = Mathf.Sqrt(archetype.x * archetype.x + archetype.z * archetype.z) + 12f;
			Need(Vector3.Distance(point, origin) <= range + 0.01f && Vector3.Distance(point, new Vector3(origin.x + archetype.x, 0, origin.z + archetype.z)) <= range + 0.01f, "地图补给点无法安全布置，请返回大厅重新匹配。");
			Need(Vector3.Distance(point, origin) >= 2.99f && copy.All(v => Vector3.Distance(point, new Vector3(v.x, 0, v.z)) >= 1.99f), "地图补给点无法安全布置，请返回大厅重新匹配。");
			copy.Add(new IceExtractionGame.MapBox { id = placement.id, x = placement.x, z = placement.z });
		}
		var request = new IceExtractionGame.Request { action = "map_layout", raidId = state.raid.id, mapBoxes = copy.ToArray() };
		journal.Add(new Event { playerId = hostPlayerId, elapsed = Elapsed, request = request, position = new Position { x = origin.x, z = origin.z, tick = Math.Max(0, BattlePlayers.zhen) } });
		// Bumping version tells clients holding an earlier host view that it changed.
		state.version++;
	}

	/// <summary>
	/// Rejects NaN, infinities and any coordinate beyond ±1000.
	/// </summary>
	private static bool FinitePoint(float x, float z) { return !float.IsNaN(x) && !float.IsNaN(z) && !float.IsInfinity(x) && !float.IsInfinity(z) && Math.Abs(x) <= 1000 && Math.Abs(z) <= 1000; }

	/// <summary>
	/// Top-level fields are assigned by reference, while the raid is rebuilt from copies of the
	/// ledger's equipment, gear uses, shared containers and bots. gold becomes the remaining local
	/// budget, floored at 0: budget 500 with 120 spent shows 380.
	/// </summary>
	public static IceExtractionGame.State StateFor(int owner)
	{
		if (!states.TryGetValue(owner, out var own)) return null;
		var view = new IceExtractionGame.State
		{
			version = own.version, gold = own.gold, level = own.level,
			preparation = own.preparation, quote = own.quote, catalog = own.catalog, inventory = own.inventory, buffer = own.buffer,
			history = own.history, achievements = own.achievements
		};
		if (own.raid != null)
		{
			view.raid = own.raid.PresentationCopy();
			view.raid.equipment = CopyItems(own.raid.equipment);
			view.raid.gearUses = (own.raid.gearUses ?? Array.Empty<IceExtractionGame.GearUse>()).Select(v => new IceExtractionGame.GearUse { uid = v.uid, uses = v.uses }).ToArray();
			view.raid.containers = containers.Select(CopyContainer).ToArray();
			view.raid.bots = bots.Select(CopyBot).ToArray();
			view.gold = Math.Max(0, view.raid.localBudgetGold - view.raid.localBudgetSpent);
		}
		return view;
	}

	/// <summary>
	/// If the guid or the player is not found, x and z stay 0 while tick is still filled.
	/// </summary>
	private static Position CurrentPosition(int owner)
	{
		var position = new Position { tick = Math.Max(0, BattlePlayers.zhen) };
		if (guids.TryGetValue(owner, out var guid) && BattlePlayers.players.TryGetValue(guid, out var player))
		{
			position.x = player.animal.x / 10000f;
			position.z = player.animal.y / 10000f;
		}
		return position;
	}

	// 账本执行者在多个时刻尝试同一套流程，必须从同一房间状态独立得到相同的容器/地面编号。
	private static string NewId()
	{
		// Hashes roomId, journal length and the per-action counter; the second id in one action
		// uses counter 1, giving a different hash.
		var source = roomId + ":" + journal.Count + ":" + (uidCall++);
		using (var sha = SHA256.Create())
		{
			var data = sha.ComputeHash(Encoding.UTF8.GetBytes(source));
			var hex = new StringBuilder(32);
			// The first 16 hash bytes as two hex digits each give a 32-character id.
			for (var i = 0; i < 16; i++) hex.Append(data[i].ToString("x2"));
			return hex.ToString();
		}
	}

	/// <summary>
	/// Sums qty over every entry with that id, whatever its source or loan flag.
	/// </summary>
	private static int Count(IceExtractionGame.Item[] entries, string id) { return (entries ?? Array.Empty<IceExtractionGame.Item>()).Where(v => v.id == id).Sum(v => v.qty); }
	/// <summary>
	/// Slotted items take one cell per unit; other items are pooled by id and loan flag, and each
	/// pool takes its quantity divided by stack size, rounded up. Example: 45 ammo with stack 20
	/// gives (45 + 19) / 20 = 3 cells. A stack size of 0 or less counts as 1.
	/// </summary>
	private static int Cells(IEnumerable<IceExtractionGame.Item> entries)
	{
		var cells = 0;
		var stacks = new Dictionary<string, int>();
		foreach (var entry in entries)
		{
			if (!string.IsNullOrEmpty(Definition(entry.id).slot)) cells += entry.qty;
			else
			{
				var key = entry.id + ":" + (entry.loan ? "1" : "0");
				stacks.TryGetValue(key, out var q);
				stacks[key] = q + entry.qty;
			}
		}
		foreach (var stack in stacks)
		{
			// Splitting at the last colon keeps ids that contain colons intact.
			var id = stack.Key.Substring(0, stack.Key.LastIndexOf(':'));
			var stackSize = Math.Max(1, Definition(id).stack);
			cells += (stack.Value + stackSize - 1) / stackSize;
		}
		return cells;
	}

	/// <summary>
	/// Takes from loan stacks first, then owned (an empty source counts as owned), then loot, and
	/// drops emptied stacks. Example: 5 needed from loan 3 and owned 4 leaves loan 0 and owned 2.
	/// The first check counts every source, so the second catches quantity that sits only under
	/// another source name.
	/// </summary>
	private static IceExtractionGame.Item[] Consume(IceExtractionGame.Item[] input, string id, int count)
	{
		Need(count >= 0 && Count(input, id) >= count, "当局补给不足");
		var copy = CopyItems(input);
		foreach (var source in new[] { "loan", "owned", "loot" })
			foreach (var item in copy)
				if (item.id == id && (string.IsNullOrEmpty(item.source) ? "owned" : item.source) == source)
				{
					var take = Math.Min(count, item.qty); item.qty -= take; count -= take;
				}
		Need(count == 0, "补给来源无效");
		return copy.Where(v => v.qty > 0).ToArray();
	}
	/// <summary>
	/// Merges into an existing stack only when uid preservation, loan, source and trust flags all
	/// match; anything else is appended as its own entry.
	/// </summary>
	private static IceExtractionGame.Item[] Add(IceExtractionGame.Item[] input, IceExtractionGame.Item item)
	{
		var copy = CopyItems(input).ToList();
		var incoming = CopyItem(item);
		if (!incoming.preserveUid && string.IsNullOrEmpty(Definition(incoming.id).slot) && incoming.id != "money" && incoming.id != "super_money")
		{
			// 只合并客户端无法观察随机身份的普通标签物品；带真实 uid 的掠夺、设备和金币保持独立。
			var stack = copy.FirstOrDefault(v => !v.preserveUid && v.id == incoming.id && v.loan == incoming.loan && v.source == incoming.source && v.tradeTrusted == incoming.tradeTrusted);
			if (stack != null) { stack.qty += incoming.qty; return copy.ToArray(); }
		}
		copy.Add(incoming);
		return copy.ToArray();
	}

	/// <summary>
	/// Box rows are found by victim id; other kinds take the next unused row, and MarkPlan advances
	/// the counter only after Loot has built the container.
	/// </summary>
	private static IceExtractionGame.Item[] Planned(string kind, string victim)
	{
		var rows = kind == "box" ? plan.box : kind == "monster" ? plan.monster : kind == "boss" ? plan.boss : kind == "player" ? plan.player : null;
		Need(rows != null, "掉落来源无效");
		PlanEntry entry;
		if (kind == "box") entry = rows.FirstOrDefault(v => v.victimId == victim);
		else
		{
			usedPlan.TryGetValue(kind, out var used);
			entry = used < rows.Length ? rows[used] : null;
		}
		Need(entry != null, "该来源已达本局掉落上限");
		return CopyItems(entry.items);
	}

	private static void MarkPlan(string kind) { usedPlan.TryGetValue(kind, out var used); usedPlan[kind] = used + 1; }
	/// <summary>
	/// Derives wear from counters: armor loses hits / step, a backpack 1 + hits / step, other slots
	/// uses / step. Example: wearEvery 10 and 25 hits give armor 2 and backpack 3.
	/// </summary>
	private static int Wear(IceExtractionGame.Item item, IceExtractionGame.Raid raid, int uses)
	{
		var d = Definition(item.id); var step = Math.Max(1, d.wearEvery);
		if (item.slot == "防具") return raid.hits / step;
		if (item.slot == "背包") return 1 + (raid.hits / step);
		return uses / step;
	}
	/// <summary>
	/// The weapon slot maps to shots and skill slots to their use counters; any other slot counts
	/// 0.
	/// </summary>
	private static int BotUse(IceExtractionGame.BotState bot, string slot) { return slot == "武器" ? bot.shots : slot == "Q" ? bot.qUses : slot == "W" ? bot.wUses : slot == "E" ? bot.eUses : slot == "R" ? bot.rUses : 0; }
	private static IceExtractionGame.BotState Bot(string guid)
	{
		var bot = bots.FirstOrDefault(v => v.guid == guid);
		Need(bot != null, "角色不在本局名单中");
		return bot;
	}

	/// <summary>
	/// Returns the existing container for a victim without further checks, so repeats change
	/// nothing. A new victim id must start with its kind and a colon. In extraction mode a player
	/// victim is a bot whose gear becomes loot and who is marked dead; otherwise the next planned
	/// row supplies the items. Except for box victims and camp-0 bots, the first member whose guid
	/// matches killerGuid gets one kill.
	/// </summary>
	private static IceExtractionGame.Container Loot(IceExtractionGame.Raid raid, IceExtractionGame.Request request, Position position)
	{
		var existing = containers.FirstOrDefault(v => v.victim == request.victim);
		if (existing != null) return existing;
		Need(request.victim != null && request.kind != null && request.victim.StartsWith(request.kind + ":", StringComparison.Ordinal) && victims.Count < 64, "掉落来源无效或已达上限");
		IceExtractionGame.Item[] items; IceExtractionGame.BotState fallenBot = null;
		if (request.kind == "player" && raid.modeId == "extraction")
		{
			// Substring(7) drops the "player:" prefix, leaving the bot guid.
			fallenBot = Bot(request.victim.Substring(7)); Need(fallenBot.status == "active", "该角色已经离场");
			var gear = new List<IceExtractionGame.Item>();
			foreach (var entry in (fallenBot.equipment ?? Array.Empty<IceExtractionGame.Item>()).Concat(fallenBot.bag ?? Array.Empty<IceExtractionGame.Item>()))
			{
				var item = CopyItem(entry);
				// Wear is computed from a temporary raid holding only the bot's hits, with the
				// bot's use counter for that slot.
				if (!string.IsNullOrEmpty(item.slot)) item.durability = Math.Max(0, item.durability - Wear(item, new IceExtractionGame.Raid { hits = fallenBot.hits }, BotUse(fallenBot, item.slot)));
				item.slot = null; item.source = "loot"; gear.Add(item);
			}
			items = gear.ToArray();
		}
		else items = Planned(request.kind, request.victim);
		var container = new IceExtractionGame.Container { id = NewId(), victim = request.victim, kind = request.kind, items = items, x = position.x, z = position.z };
		var point = IceExtractionGame.Instance == null ? null : IceExtractionGame.Instance.PartyLootPoint(request.victim);
		// 没有玩法对象时使用上报坐标；玩法对象可用时使用其拾取点。
		if (point.HasValue) { container.x = point.Value.x; container.z = point.Value.z; }
		containers.Add(container);
		victims.Add(request.victim);
		if (fallenBot != null) { fallenBot.equipment = Array.Empty<IceExtractionGame.Item>(); fallenBot.bag = Array.Empty<IceExtractionGame.Item>(); fallenBot.status = "dead"; }
		else MarkPlan(request.kind);
		if (request.kind != "box" && (fallenBot == null || fallenBot.camp != 0))
			foreach (var pair in guids)
				if (pair.Value == request.killerGuid)
				{
					if (!states.TryGetValue(pair.Key, out var killer) || killer.raid == null) break;
					killer.raid.kills++;
					break;
				}
		return container;
	}
	/// <summary>
	/// Applies cumulative counters reported by the owner. Each counter must not go back and stays
	/// at most 100000. Up to 7 gear entries with unique equipped uids may not go back either. The
	/// ammo and med differences are consumed from the bag: stored ammoSpent 10 and reported 14
	/// consume 4 ammo. It returns false when nothing moved, so an identical repeat is not
	/// journaled.
	/// </summary>
	private static bool Checkpoint(IceExtractionGame.Raid raid, IceExtractionGame.Request request)
	{
		Need(request.ammoSpent >= raid.ammoSpent && request.medSpent >= raid.medSpent && request.shots >= raid.shots
			&& request.casts >= raid.casts && request.hits >= raid.hits, "累计消耗不能倒退");
		Need(new[] { request.ammoSpent, request.medSpent, request.shots, request.casts, request.hits }.All(v => v <= 100000), "累计消耗超出限制");
		// Gear uids absent from the request keep their earlier counts in this merged map.
		var previous = (raid.gearUses ?? Array.Empty<IceExtractionGame.GearUse>()).ToDictionary(v => v.uid, v => v.uses);
		var incoming = request.gearUses ?? Array.Empty<IceExtractionGame.GearUse>();
		var identifiers = new HashSet<string>();
		var hasGearUseChange = false;
		Need(incoming.Length <= 7, "装备使用计数无效");
		foreach (var gear in incoming)
		{
			Need(gear != null && gear.uid != null && identifiers.Add(gear.uid), "装备使用计数重复");
			previous.TryGetValue(gear.uid, out var before);
			Need(raid.equipment.Any(v => v.uid == gear.uid) && gear.uses >= before && gear.uses <= 100000, "装备使用计数无效");
			hasGearUseChange |= gear.uses != before;
			previous[gear.uid] = gear.uses;
		}
	// Both sums run over the merged map, so earlier counts still count against the new totals.
	Need(previous.Where(v => raid.equipment.Any(e => e.uid == v.Key && e.slot == "武器")).Sum(v => v.Value) <= request.shots, "装备使用计数超出攻击或技能次数");
	Need(previous.Where(v => raid.equipment.Any(e => e.uid == v.Key && (e.slot == "Q" || e.slot == "W" || e.slot == "E" || e.slot == "R"))).Sum(v => v.Value) <= request.casts, "装备使用计数超出攻击或技能次数");
		var bag = Consume(raid.bag, "ammo", request.ammoSpent - raid.ammoSpent);
		bag = Consume(bag, "med", request.medSpent - raid.medSpent);
		var changed = request.ammoSpent != raid.ammoSpent || request.medSpent != raid.medSpent
			|| request.shots != raid.shots || request.casts != raid.casts || request.hits != raid.hits || hasGearUseChange;
		raid.bag = bag;
		raid.ammoSpent = request.ammoSpent; raid.medSpent = request.medSpent;
		raid.shots = request.shots; raid.casts = request.casts; raid.hits = request.hits;
		raid.gearUses = previous.Select(v => new IceExtractionGame.GearUse { uid = v.Key, uses = v.Value }).ToArray();
		return changed;
	}

	/// <summary>
	/// Checks each reported bot's counters for monotonic growth, limits, skill uses within casts,
	/// and an ammo total matching the new shots and skill uses. Example: 3 new shots at cost 2 plus
	/// one Q use at cost 5 must equal an ammo increase of 11. Updates go to copies and are swapped
	/// in only after every entry passes, so a later failure leaves earlier bots unchanged.
	/// </summary>
	private static bool BotCheckpoint(IceExtractionGame.Request request)
	{
		var updates = new List<IceExtractionGame.BotState>();
		var changed = false;
		var guidsSeen = new HashSet<string>();
		Need(request.bots != null && request.bots.Length <= 23, "角色补给记录无效");
		foreach (var usage in request.bots ?? Array.Empty<IceExtractionGame.BotUsage>())
		{
			Need(usage != null && usage.guid != null && guidsSeen.Add(usage.guid), "角色补给记录重复");
			var bot = Bot(usage.guid);
			var previous = CopyBot(bot);
			Need(usage.ammoSpent >= bot.ammoSpent && usage.medSpent >= bot.medSpent && usage.shots >= bot.shots
				&& usage.casts >= bot.casts && usage.hits >= bot.hits && usage.qUses >= bot.qUses
				&& usage.wUses >= bot.wUses && usage.eUses >= bot.eUses && usage.rUses >= bot.rUses, "角色累计计数不能倒退");
			Need(new[] { usage.ammoSpent, usage.medSpent, usage.shots, usage.casts, usage.hits, usage.qUses, usage.wUses, usage.eUses, usage.rUses }.All(v => v <= 100000)
				&& usage.qUses + usage.wUses + usage.eUses + usage.rUses <= usage.casts, "角色技能计数无效");
			var spent = usage.ammoSpent != bot.ammoSpent || usage.medSpent != bot.medSpent || usage.shots != bot.shots
				|| usage.casts != bot.casts || usage.hits != bot.hits || usage.qUses != bot.qUses
				|| usage.wUses != bot.wUses || usage.eUses != bot.eUses || usage.rUses != bot.rUses;
			Need(bot.status == "active" || !spent, "角色已离场");
			if (spent)
			{
				// Shot cost is taken from the bot's first equipment entry.
				var expectedAmmo = (usage.shots - bot.shots) * Definition(bot.equipment[0].id).ammoCost;
				foreach (var slot in new[] { "Q", "W", "E", "R" })
				{
					var uses = slot == "Q" ? usage.qUses : slot == "W" ? usage.wUses : slot == "E" ? usage.eUses : usage.rUses;
					var equipped = bot.equipment.FirstOrDefault(v => v.slot == slot);
					// Only the W slot may be empty, and then only with zero uses.
					Need(equipped != null || (slot == "W" && uses == 0), "角色装置不存在");
					if (equipped != null) expectedAmmo += (uses - BotUse(bot, slot)) * Definition(equipped.id).ammoCost;
				}
				Need(usage.ammoSpent - bot.ammoSpent == expectedAmmo, "角色弹药与攻击技能消耗不一致");
				previous.bag = Consume(previous.bag, "ammo", usage.ammoSpent - bot.ammoSpent);
				previous.bag = Consume(previous.bag, "med", usage.medSpent - bot.medSpent);
				previous.ammoSpent = usage.ammoSpent; previous.medSpent = usage.medSpent;
				previous.shots = usage.shots; previous.casts = usage.casts; previous.hits = usage.hits;
				previous.qUses = usage.qUses; previous.wUses = usage.wUses; previous.eUses = usage.eUses; previous.rUses = usage.rUses;
				updates.Add(previous);
				changed = true;
			}
		}
		foreach (var update in updates) bots[Array.FindIndex(bots, v => v.guid == update.guid)] = update;
		return changed;
	}

	/// <summary>
	/// Returns false when inactive, for a null request, for "finish" and for unknown actions;
	/// otherwise true, with a failed check encoded as ok = false and code 409. "state" only needs
	/// membership and returns the current view.
	/// </summary>
	public static bool TryExecute(int owner, IceExtractionGame.Request request, out string encoded)
	{
		encoded = null;
		if (!Active || request == null) return false;
		if (request.action == "finish") return false;
		try
		{
			Need(states.TryGetValue(owner, out var state), "房间成员不存在");
			if (request.action == "state")
			{
				encoded = Success(owner); return true;
			}
			Need(state.raid != null && !settled.Contains(owner), "对局已结束");
			var raid = state.raid;
			Need(readyAt > 0 && raid.status == "active", "对局尚未就绪");
			Need(request.raidId == raid.id, "对局编号不一致");
			Need(journal.Count < MaxEvents, "本局操作记录已满，请结束对局后同步");
			uidCall = 0;
			// Position is sampled before the action runs and recorded with the event.
			var position = CurrentPosition(owner);
			// Defaults to true, so actions without their own change test are always journaled.
			var changed = true;
			switch (request.action)
			{
				case "checkpoint": changed = Checkpoint(raid, request); break;
				case "bot_checkpoint": changed = BotCheckpoint(request); break;
				// A victim already looted still returns its container, but nothing is journaled.
				case "loot": changed = !victims.Contains(request.victim); Loot(raid, request, position); break;
				// Opens the victim as a box if no container exists, then moves items into the
				// active bot's bag one by one while the cell count fits; an item that does not fit
				// stays, yet later smaller items may still go in.
				case "bot_search":
				{
					var bot = Bot(request.botGuid); Need(bot.status == "active", "角色已离场");
					var container = containers.FirstOrDefault(v => v.victim == request.victim);
					if (container == null) container = Loot(raid, new IceExtractionGame.Request { victim = request.victim, kind = "box" }, position);
					// 角色补给只接受容器已有的物品数据，绝不复制任何本地提交的新物品。
					var unloaded = new List<IceExtractionGame.Item>();
					foreach (var item in container.items ?? Array.Empty<IceExtractionGame.Item>())
					{
						var next = Add(bot.bag, item);
						if (Cells(next) <= bot.capacity) bot.bag = next;
						else unloaded.Add(item);
					}
					container.items = unloaded.ToArray();
					break;
				}
				// Start needs 120 seconds elapsed and keeps an earlier evacAt; cancel clears it.
				// Extract needs 8 seconds since evacAt, so starting at 130 allows extraction from
				// 138. An already extracted bot repeating extract is accepted without change.
				case "bot_evac_start": case "bot_evac_cancel": case "bot_extract":
				{
					Need(raid.modeId == "extraction", "此模式不能撤离");
					var bot = Bot(request.botGuid);
					Need(bot.status == "active" || (request.action == "bot_extract" && bot.status == "extracted"), "角色已离场");
					if (request.action == "bot_evac_start") { Need(Elapsed >= 120, "撤离点尚未开放"); if (bot.evacAt <= 0) bot.evacAt = readyAt + Elapsed; break; }
					if (request.action == "bot_evac_cancel") { bot.evacAt = 0; break; }
					if (bot.status == "extracted") break;
					Need(bot.evacAt > 0 && readyAt + Elapsed - bot.evacAt >= 8, "撤离读条未完成");
					bot.status = "extracted"; bot.equipment = Array.Empty<IceExtractionGame.Item>(); bot.bag = Array.Empty<IceExtractionGame.Item>();
					break;
				}
				// Drops a whole non-loan stack as its own ground container, keeping the item's
				// uid. Limits: 60 drops per raid, 128 ground containers, and 24 of them still
				// holding items. Dropping clears the owner's evacAt.
				case "drop":
				{
					var item = (raid.bag ?? Array.Empty<IceExtractionGame.Item>()).FirstOrDefault(v => v.uid == request.itemUid);
					Need(item != null && !item.loan && item.qty > 0, "物品不能丢弃");
					Need(request.count == 0 || request.count == item.qty, "请整组丢弃");
					Need(raid.dropsMade < 60 && containers.Count(v => v.kind == "ground") < 128 && containers.Count(v => v.kind == "ground" && v.items.Length > 0) < 24, "地面物品过多");
					var id = NewId();
					var ground = CopyItem(item); ground.preserveUid = true;
					containers.Add(new IceExtractionGame.Container { id = id, victim = "ground:" + id, kind = "ground", ownerGuid = guids[owner], items = new[] { ground }, x = position.x, z = position.z, positionTick = position.tick });
					raid.bag = raid.bag.Where(v => v.uid != item.uid).ToArray(); raid.dropsMade++; raid.evacAt = 0;
					break;
				}
				// Takes 1 to qty units of one item from any container within 2.999 units, since
				// 2.999² is 8.994001, measured to the loot point when one exists. A partial take
				// gets a new uid, with originUid pointing to the first uid in the chain. The taken
				// item is appended without stack merging before the capacity check.
				case "pickup":
				{
					var box = containers.FirstOrDefault(v => v.id == request.containerId); Need(box != null, "容器不存在");
					var found = (box.items ?? Array.Empty<IceExtractionGame.Item>()).FirstOrDefault(v => v.uid == request.itemUid);
					Need(found != null && !found.loan && request.count >= 1 && request.count <= found.qty, "物品已被拾取或数量无效");
					Need(!(raid.bag ?? Array.Empty<IceExtractionGame.Item>()).Concat(raid.equipment ?? Array.Empty<IceExtractionGame.Item>()).Any(v => v.uid == found.uid), "物品编号冲突");
					var boxPoint = IceExtractionGame.Instance == null ? null : IceExtractionGame.Instance.PartyLootPoint(box.victim);
					var boxPosition = boxPoint ?? new Vector3(box.x, 0, box.z);
					var dx = (double)position.x - boxPosition.x; var dz = (double)position.z - boxPosition.z;
					Need(dx * dx + dz * dz <= 8.994001, "距离物品太远");
					var taken = CopyItem(found);
					taken.qty = request.count;
					taken.preserveUid = true;
					if (request.count < found.qty) { taken.uid = NewId(); taken.originUid = string.IsNullOrEmpty(found.originUid) ? found.uid : found.originUid; }
					var nextBag = (raid.bag ?? Array.Empty<IceExtractionGame.Item>()).Concat(new[] { taken }).ToArray();
					Need(Cells(nextBag) <= raid.capacity, "背包已满");
					raid.bag = nextBag;
					found.qty -= request.count; box.items = (box.items ?? Array.Empty<IceExtractionGame.Item>()).Where(v => v.qty > 0).ToArray(); raid.evacAt = 0;
					break;
				}
				// Buys only ammo or med, 1 to 1000 units, from the local budget: price 3 × 50
				// units needs at least 150 remaining. The purchase is trade-trusted only when the
				// tradable budget equals the whole budget.
				case "resupply":
				{
					Need((request.itemId == "ammo" || request.itemId == "med") && request.count > 0 && request.count <= 1000, "补给数量无效");
					var definition = Definition(request.itemId); var cost = checked(definition.price * request.count);
					Need(cost <= raid.localBudgetGold - raid.localBudgetSpent, "本局金币预算不足");
					var bought = new IceExtractionGame.Item { uid = NewId(), id = request.itemId, qty = request.count, durability = definition.durability > 0 ? definition.durability : 100, maxDurability = definition.durability > 0 ? definition.durability : 100, source = "owned", tradeTrusted = raid.localBudgetTradable == raid.localBudgetGold };
					var nextBag = Add(raid.bag, bought);
					Need(Cells(nextBag) <= raid.capacity, "背包已满"); raid.bag = nextBag; raid.localBudgetSpent += cost;
					break;
				}
				// Start needs 120 seconds elapsed; cancel is allowed any time, and both overwrite
				// evacAt.
				case "evac_start": case "evac_cancel":
					Need(raid.modeId == "extraction", "此模式不能撤离");
					Need(request.action == "evac_cancel" || Elapsed >= 120, "撤离点尚未开放");
					raid.evacAt = request.action == "evac_start" ? readyAt + Elapsed : 0;
					break;
				default: return false;
			}
			if (changed)
			{
				// The request is copied so later edits by the caller cannot change the journal.
				journal.Add(new Event { playerId = owner, elapsed = Elapsed, request = Copy(request), position = position });
				state.version++;
			}
			encoded = Success(owner); return true;
		}
		catch (InvalidOperationException e)
		{
			encoded = JsonUtility.ToJson(new Reply { ok = false, code = 409, message = e.Message });
			return true;
		}
	}

	private static string Success(int owner) { return JsonUtility.ToJson(new Reply { ok = true, code = 0, message = "", extraction = JsonUtility.ToJson(StateFor(owner)) }); }

	/// <summary>
	/// An optional final usage is forced into a "checkpoint" for the current raid and run through
	/// TryExecute; a failed reply is raised again with its message. Events are copied, and missing
	/// metrics become a default CombatStats.
	/// </summary>
	public static Batch BuildBatch(int owner, string outcome, IceMatchmaking.CombatStats metrics, IceExtractionGame.Request usage)
	{
		Need(Active && states.ContainsKey(owner) && !settled.Contains(owner), "对局已结束或不存在");
		if (usage != null)
		{
			var copy = Copy(usage); copy.action = "checkpoint"; copy.raidId = states[owner].raid.id;
			Need(TryExecute(owner, copy, out var checkpointEncoded), "消耗记录不可用");
			var checkpoint = JsonUtility.FromJson<Reply>(checkpointEncoded);
			Need(checkpoint.ok, checkpoint.message);
		}
		return new Batch
		{
			events = journal.Select(Copy).ToArray(),
			results = new[] { new Result { playerId = owner, outcome = outcome, metrics = Copy(metrics) ?? new IceMatchmaking.CombatStats() } }
		};
	}

	/// <summary>
	/// A missing or failed reply is ignored, leaving the owner unsettled so a later batch can be
	/// built. On success the owner is settled and its raid cleared, so later actions fail and
	/// "state" still answers.
	/// </summary>
	public static void CommitBatch(int owner, string encoded)
	{
		var reply = JsonUtility.FromJson<Reply>(encoded);
		if (reply == null || !reply.ok) return;
		// 补入远端房间状态中本玩家的尸体容器，使其可被搜索。
		if (!string.IsNullOrEmpty(reply.room) && guids.TryGetValue(owner, out var guid))
			foreach (var resource in JsonUtility.FromJson<IcePartyClient.RoomState>(reply.room).resources ?? Array.Empty<IcePartyClient.ResourceState>())
			{
				if (resource.raid == null) continue;
				var corpse = (resource.raid.containers ?? Array.Empty<IceExtractionGame.Container>()).FirstOrDefault(v => v.victim == "player:" + guid);
				// Only the first corpse found is imported, and only if no container already uses
				// that victim id; registering it in victims lets Loot return it instead of
				// creating another.
				if (corpse != null && !containers.Any(v => v.victim == corpse.victim)) { containers.Add(CopyContainer(corpse)); victims.Add(corpse.victim); break; }
			}
		settled.Add(owner);
		if (states.TryGetValue(owner, out var state)) state.raid = null;
	}
}
