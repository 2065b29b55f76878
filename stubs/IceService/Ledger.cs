// Stand-in for the game's settlement of client-run rooms: POST /api/game/room {action: "settle",
// playerId, batch} carries the host's IceLocalRaidLedger journal (every member's events in order)
// and the member's result. The service replays the whole journal from the raids as they were at the
// room's start, over one shared set of containers and the room's loot plan, with the ledger's own
// rules and ids (SHA-256 of room id, journal position and call number), so an event the rules
// refuse rejects the batch (409 LEDGER_REJECTED) and the member's raid is settled from the replay.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace IceService {
    public class LedgerPosition { public float x, z; public int tick; }
    public class LedgerEvent { public int playerId; public double elapsed; public ExtractionRequest request; public LedgerPosition position; }
    public class LedgerResult { public int playerId; public string outcome; public CombatStats metrics; }
    public class LedgerBatch { public LedgerEvent[] events; public LedgerResult[] results; }

    public sealed partial class Game {
        public const int LedgerMaxEvents = 8192;
        sealed class Replay {
            public string RoomId; public int Index, UidCall; public double ReadyAt; public LootPlan Plan;
            public Dictionary<int, Raid> Raids = new Dictionary<int, Raid>(); public List<Container> Containers = new List<Container>();
            public HashSet<string> Victims = new HashSet<string>(); public Dictionary<string, int> Used = new Dictionary<string, int>();
            public string NewId() {
                using (var sha = SHA256.Create()) {
                    var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(RoomId + ":" + Index + ":" + (UidCall++)));
                    var hex = new StringBuilder(32); for (int i = 0; i < 16; i++) hex.Append(hash[i].ToString("x2")); return hex.ToString();
                }
            }
        }

        LedgerResult ReplayLedger(Room room, int playerId, LedgerBatch batch) {
            Need(batch != null && batch.events != null && batch.events.Length <= LedgerMaxEvents, "本局操作记录无效");
            var result = (batch.results ?? new LedgerResult[0]).FirstOrDefault(v => v != null && v.playerId == playerId);
            Need(result != null && !string.IsNullOrEmpty(result.outcome), "结算结果缺失");
            var replay = new Replay { RoomId = room.State.id, ReadyAt = room.State.readyAt };
            foreach (var pair in room.Start) replay.Raids[pair.Key] = Decode<Raid>(Encode(pair.Value));
            replay.Plan = Decode<LootPlan>(Encode(room.Start[room.State.members[0].playerId].lootPlan));
            for (int i = 0; i < batch.events.Length; i++) {
                var e = batch.events[i];
                replay.Index = i; replay.UidCall = 0;
                try {
                    Need(e != null && e.request != null && replay.Raids.ContainsKey(e.playerId), "房间成员不存在");
                    ReplayEvent(room, replay, e);
                } catch (Refusal refusal) { throw new Refusal(409, "第 " + (i + 1) + " 条记录无效：" + refusal.Message, "LEDGER_REJECTED"); }
            }
            var raid = ByPublicId(playerId).Extraction.raid; var done = replay.Raids[playerId];
            raid.bag = done.bag; raid.gearUses = done.gearUses; raid.ammoSpent = done.ammoSpent; raid.medSpent = done.medSpent; raid.shots = done.shots;
            raid.casts = done.casts; raid.hits = done.hits; raid.kills = done.kills; raid.dropsMade = done.dropsMade; raid.evacAt = done.evacAt;
            raid.localBudgetSpent = done.localBudgetSpent; raid.containers = replay.Containers.ToArray();
            return result;
        }

        void ReplayEvent(Room room, Replay replay, LedgerEvent e) {
            var r = e.request; var raid = replay.Raids[e.playerId]; var position = e.position ?? new LedgerPosition();
            var guid = e.playerId.ToString();
            if (r.action == "map_layout") { Need(replay.Index == 0, "地图补给点无法安全布置"); return; }
            Need(r.raidId == raid.id, "对局编号不一致");
            switch (r.action) {
                case "checkpoint": Checkpoint(raid, r); break;
                case "bot_checkpoint": Need(r.bots == null || r.bots.Length == 0, "角色不在本局名单中"); break;
                case "loot": {
                    if (replay.Containers.Any(v => v.victim == r.victim)) break;
                    Need(r.victim != null && r.kind != null && r.victim.StartsWith(r.kind + ":", StringComparison.Ordinal) && replay.Victims.Count < 64, "掉落来源无效或已达上限");
                    Need(r.kind != "player" || raid.modeId != "extraction", "角色不在本局名单中");
                    var rows = r.kind == "box" ? replay.Plan.box : r.kind == "monster" ? replay.Plan.monster : r.kind == "boss" ? replay.Plan.boss : r.kind == "player" ? replay.Plan.player : null;
                    Need(rows != null, "掉落来源无效");
                    int used; replay.Used.TryGetValue(r.kind, out used);
                    var entry = r.kind == "box" ? rows.FirstOrDefault(v => v.victimId == r.victim) : used < rows.Length ? rows[used] : null;
                    Need(entry != null, "该来源已达本局掉落上限");
                    replay.Containers.Add(new Container { id = replay.NewId(), victim = r.victim, kind = r.kind, items = entry.items.Select(Copy).ToArray(), x = position.x, z = position.z });
                    replay.Victims.Add(r.victim);
                    if (r.kind != "box") {
                        replay.Used[r.kind] = used + 1;
                        int killer; if (int.TryParse(r.killerGuid, out killer) && replay.Raids.ContainsKey(killer)) replay.Raids[killer].kills++;
                    }
                    break;
                }
                case "drop": {
                    var item = (raid.bag ?? new Item[0]).FirstOrDefault(v => v.uid == r.itemUid);
                    Need(item != null && !item.loan && item.qty > 0, "物品不能丢弃");
                    Need(r.count == 0 || r.count == item.qty, "请整组丢弃");
                    Need(raid.dropsMade < 60 && replay.Containers.Count(v => v.kind == "ground") < 128 && replay.Containers.Count(v => v.kind == "ground" && v.items.Length > 0) < 24, "地面物品过多");
                    string id = replay.NewId(); var ground = Copy(item); ground.preserveUid = true;
                    replay.Containers.Add(new Container { id = id, victim = "ground:" + id, kind = "ground", ownerGuid = guid, items = new[] { ground }, x = position.x, z = position.z, positionTick = position.tick });
                    raid.bag = raid.bag.Where(v => v.uid != item.uid).ToArray(); raid.dropsMade++; raid.evacAt = 0;
                    break;
                }
                case "pickup": {
                    var box = replay.Containers.FirstOrDefault(v => v.id == r.containerId); Need(box != null, "容器不存在");
                    var found = (box.items ?? new Item[0]).FirstOrDefault(v => v.uid == r.itemUid);
                    Need(found != null && !found.loan && r.count >= 1 && r.count <= found.qty, "物品已被拾取或数量无效");
                    Need(!(raid.bag ?? new Item[0]).Concat(raid.equipment ?? new Item[0]).Any(v => v.uid == found.uid), "物品编号冲突");
                    var taken = Copy(found); taken.qty = r.count; taken.preserveUid = true;
                    if (r.count < found.qty) { taken.uid = replay.NewId(); taken.originUid = string.IsNullOrEmpty(found.originUid) ? found.uid : found.originUid; }
                    var next = (raid.bag ?? new Item[0]).Concat(new[] { taken }).ToArray();
                    Need(Cells(next) <= raid.capacity, "背包已满");
                    raid.bag = next; found.qty -= r.count; box.items = box.items.Where(v => v.qty > 0).ToArray(); raid.evacAt = 0;
                    break;
                }
                case "resupply": {
                    Need((r.itemId == "ammo" || r.itemId == "med") && r.count > 0 && r.count <= 1000, "补给数量无效");
                    var d = Def(r.itemId); int cost = checked(d.price * r.count);
                    Need(cost <= raid.localBudgetGold - raid.localBudgetSpent, "本局金币预算不足");
                    int durability = d.durability > 0 ? d.durability : 100;
                    var bought = new Item { uid = replay.NewId(), id = r.itemId, qty = r.count, durability = durability, maxDurability = durability, source = "owned", tradeTrusted = raid.localBudgetTradable == raid.localBudgetGold };
                    var next = AddStack(raid.bag, bought);
                    Need(Cells(next) <= raid.capacity, "背包已满"); raid.bag = next; raid.localBudgetSpent += cost;
                    break;
                }
                case "evac_start": case "evac_cancel":
                    Need(raid.modeId == "extraction", "此模式不能撤离");
                    Need(r.action == "evac_cancel" || e.elapsed >= 120, "撤离点尚未开放");
                    raid.evacAt = r.action == "evac_start" ? replay.ReadyAt + e.elapsed : 0;
                    break;
                default: throw new Refusal(409, "当前对局不支持该物资操作", "LEDGER_REJECTED");
            }
        }

        /// <summary>The ledger's stacking: plain supplies of one kind, loan, source and trade flag share a stack.</summary>
        static Item[] AddStack(Item[] bag, Item incoming) {
            var copy = (bag ?? new Item[0]).Select(Copy).ToList();
            if (!incoming.preserveUid && string.IsNullOrEmpty(Def(incoming.id).slot) && incoming.id != "money" && incoming.id != "super_money") {
                var stack = copy.FirstOrDefault(v => !v.preserveUid && v.id == incoming.id && v.loan == incoming.loan && v.source == incoming.source && v.tradeTrusted == incoming.tradeTrusted);
                if (stack != null) { stack.qty += incoming.qty; return copy.ToArray(); }
            }
            copy.Add(incoming);
            return copy.ToArray();
        }
    }
}
