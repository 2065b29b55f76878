// Stand-in for the game's extraction service: POST /api/game/extraction, payload
// IceExtractionGame.Request, reply {ok, code, message, extraction: JSON string of
// IceExtractionGame.State, revision, profile}. Gold, level, inventory, the confirmed preparation
// (expiresAt), the reserved/active raid with its loot plan, and the history are kept per account.
// The rules follow the client's own ledger (IceLocalRaidLedger): cumulative checkpoints, cells by
// stack, whole-stack drops, the 120 s evacuation gate and the 8 s countdown.
using System;
using System.Collections.Generic;
using System.Linq;

namespace IceService {
    public class Item { public string uid, id, slot, source, originUid; public int qty, durability, maxDurability, cashValue; public bool loan, locked, preserveUid, tradeTrusted; }
    public class Definition {
        public string id, name, slot, icon, atlas, description; public int price, sell, stack, capacity, level, durability, battleSkillId, ammoCost, energy, wearEvery;
        public float cooldown, damageScale, attackIntervalScale, defenseRate, regenPerSecond, regenDelaySeconds, repairCostPerPoint;
    }
    public class MapBox { public string id; public float x, z; }
    public class GearUse { public string uid; public int uses; }
    public class BotUsage { public string guid; public int ammoSpent, medSpent, shots, casts, hits, qUses, wUses, eUses, rUses; }
    public class Container { public string id, victim, kind, ownerGuid; public float x, z; public int positionTick; public Item[] items; }
    public class PlanEntry { public string victimId; public Item[] items; }
    public class LootPlan { public PlanEntry[] box, monster, boss, player; }
    public class Raid {
        public string id, status, modeId; public Item[] equipment, bag; public Container[] containers; public MapBox[] mapBoxes; public GearUse[] gearUses;
        public object[] bots = new object[0]; public LootPlan lootPlan;
        public int localBudgetGold, localBudgetTradable, localBudgetSpent, lootConfigVersion, capacity, ammoSpent, medSpent, shots, casts, hits, kills, dropsMade;
        public double readyAt, evacAt;
    }
    public class Reward { public int gold, experience, cupBefore, cup, cupDelta; }
    public class CombatStats { public int rank = 1, placement = 1, score, kills, streak, deaths; }
    public class History { public string id, outcome, modeId; public double finished; public int cash, ammoSpent, medSpent, kills, experience; public Reward reward; public CombatStats stats; public Item[] returned, lost; }
    public class GearPick { public string slot, uid; public bool loan; }
    public class SupplyPick { public string uid; public int count; }
    public class Preparation { public string id; public GearPick[] equipment; public SupplyPick[] supplies; public bool borrowAmmo; public double expiresAt; }
    public class QuoteItem { public string uid, id; public int qty, gold; }
    public class Material { public string id; public int qty; }
    public class Quote { public string id, operation, reason; public int version, gold; public double expiresAt; public bool canCommit; public QuoteItem[] items; public Material[] materials; }
    public class Achievement { public string id, name; public int target, progress; public bool claimed; }
    public class ExtractionState {
        public Preparation preparation; public Quote quote; public int version, gold, level; public Definition[] catalog;
        public Item[] inventory = new Item[0], buffer = new Item[0]; public Raid raid; public History[] history = new History[0]; public Achievement[] achievements;
    }
    public class ExtractionRequest {
        public string action, itemId, itemUid, raidId, victim, kind, containerId, outcome, achievementId, preparationId, operation, scope, quoteId, botGuid, killerGuid;
        public string[] itemUids; public int intentInputId, count, ammoSpent, medSpent, shots, casts, hits; public bool borrowAmmo, locked;
        public GearPick[] equipment; public SupplyPick[] supplies; public GearUse[] gearUses; public BotUsage[] bots; public MapBox[] mapBoxes; public CombatStats combatStats;
    }

    public sealed partial class Game {
        public const int StartGold = 1000, InventoryLimit = 60;
        public double PreparationSeconds = 600;
        static readonly string[] Slots = { "武器", "防具", "背包", "Q", "W", "E", "R" };
        static readonly string[] LoanIds = { "gun", "armor", "bag", "q", "w", "e", "r" };
        static Definition D(string id, string name, string slot, int price, int sell, int stack = 1, int durability = 0, int level = 1) {
            return new Definition { id = id, name = name, slot = slot, icon = id, atlas = "Common", price = price, sell = sell, stack = stack, durability = durability, level = level, wearEvery = 20, repairCostPerPoint = 1, damageScale = 1, attackIntervalScale = 1 };
        }
        /// <summary>The item ids the client and its checks name: the loaned default of each of the seven slots, the shop's gear, supplies and materials.</summary>
        public static readonly Definition[] Catalog = {
            D("gun", "制式步枪", "武器", 0, 0, 1, 100), D("gun_fast", "速射步枪", "武器", 260, 90, 1, 120), D("gun_heavy", "重型步枪", "武器", 300, 100, 1, 140),
            D("armor", "基础护甲", "防具", 0, 0, 1, 100), D("armor_plus", "加固护甲", "防具", 240, 80, 1, 160, 2),
            D("bag", "基础背包", "背包", 0, 0, 1, 100), D("bag12", "扩容背包", "背包", 360, 120, 1, 120, 3), D("bag16", "远征背包", "背包", 700, 280, 1, 140, 5),
            D("q", "冲击装置", "Q", 0, 40, 1, 80), D("w", "护盾装置", "W", 0, 40, 1, 80), D("e", "震荡装置", "E", 0, 50, 1, 80), D("r", "聚能装置", "R", 0, 90, 1, 80),
            D("ammo", "弹药", null, 2, 1, 30), D("med", "药剂", null, 40, 15, 5), D("fiber", "纤维", null, 0, 5, 20), D("core", "核心", null, 0, 20, 10),
            D("money", "现金", null, 0, 50, 1), D("super_money", "金条", null, 0, 500, 1),
        };
        static Game() {
            foreach (var d in Catalog) {
                if (d.slot == "背包") d.capacity = d.id == "bag" ? 8 : d.id == "bag12" ? 12 : 16;
                if (d.slot == "武器") d.ammoCost = 1;
                if (d.slot == "Q" || d.slot == "W" || d.slot == "E" || d.slot == "R") { d.ammoCost = 2; d.energy = 30; d.cooldown = 6; }
                if (d.slot == "防具") { d.defenseRate = d.id == "armor" ? .1f : .2f; d.regenPerSecond = 2; d.regenDelaySeconds = 4; }
            }
        }
        static Definition Def(string id) {
            var d = Catalog.FirstOrDefault(v => v.id == id);
            if (d == null) throw new Refusal(409, "物品配置不存在", "ITEM_UNKNOWN");
            return d;
        }
        static void Need(bool valid, string message, int code = 409, string errorCode = null) { if (!valid) throw new Refusal(code, message, errorCode); }

        Item NewItem(string id, int qty, string source = "owned") {
            var d = Def(id);
            return new Item { uid = NewId(), id = id, qty = qty, source = source, durability = d.durability, maxDurability = d.durability, cashValue = id == "money" || id == "super_money" ? d.sell : 0 };
        }

        ExtractionState NewExtraction() {
            return new ExtractionState { gold = StartGold, inventory = new[] { NewItem("med", 2), NewItem("ammo", 60), NewItem("fiber", 4) },
                achievements = new[] { new Achievement { id = "extract_1", name = "成功撤离1次", target = 1 }, new Achievement { id = "raids_3", name = "参加行动3次", target = 3 },
                    new Achievement { id = "kills_10", name = "累计击杀10", target = 10 } } };
        }

        /// <summary>The state as the client reads it: catalog, level and version filled in.</summary>
        string StateJson(Account account) {
            var x = account.Extraction;
            x.catalog = Catalog; x.level = account.Level; x.version = account.Revision;
            foreach (var a in x.achievements)
                a.progress = Math.Min(a.target, a.id == "extract_1" ? x.history.Count(h => h.outcome == "success") : a.id == "raids_3" ? x.history.Count(h => h.modeId == "extraction" && h.outcome != "load_failure") : x.history.Sum(h => h.kills));
            // The loot plan (future drops) goes only to the host of a client-run room, whose ledger needs it.
            var plan = x.raid == null ? null : x.raid.lootPlan;
            if (plan != null && !rooms.Values.Any(r => r.State.phase != "closed" && r.State.simulationOwner == "client" && r.State.hostPlayerId == account.PublicId)) x.raid.lootPlan = null;
            try { return Encode(x); } finally { if (plan != null) x.raid.lootPlan = plan; }
        }
        Dictionary<string, object> ExtractionReply(Account account, string message = "") {
            return Ok("message", message, "extraction", StateJson(account), "revision", account.Revision, "username", account.Username, "profile", Profile(account));
        }
        void Changed(Account account) { account.Revision++; }

        /// <summary>A lobby write sent with an older revision than the account's is a conflict; the reply carries the current state.</summary>
        void CheckRevision(Account account, Body body) {
            if (body.revision > 0 && body.revision < account.Revision) {
                var refusal = new Refusal(409, "资料已在其他地方更新，请刷新后重试。", "REVISION_CONFLICT");
                refusal.Extra["revision"] = account.Revision; refusal.Extra["profile"] = Profile(account); refusal.Extra["extraction"] = StateJson(account);
                throw refusal;
            }
        }

        static int Cells(IEnumerable<Item> entries) {
            int cells = 0; var stacks = new Dictionary<string, int>();
            foreach (var e in entries) {
                if (!string.IsNullOrEmpty(Def(e.id).slot)) cells += e.qty;
                else { string key = e.id + ":" + (e.loan ? "1" : "0"); int q; stacks.TryGetValue(key, out q); stacks[key] = q + e.qty; }
            }
            foreach (var s in stacks) cells += (s.Value + Math.Max(1, Def(s.Key.Substring(0, s.Key.LastIndexOf(':'))).stack) - 1) / Math.Max(1, Def(s.Key.Substring(0, s.Key.LastIndexOf(':'))).stack);
            return cells;
        }
        /// <summary>Takes loaned stock first, then owned, then looted, on a copy, so a refusal leaves the bag as it was.</summary>
        static Item[] Consume(Item[] bag, string id, int count) {
            var input = (bag ?? new Item[0]).Select(Copy).ToArray();
            Need(count >= 0 && input.Where(v => v.id == id).Sum(v => v.qty) >= count, "当局补给不足");
            foreach (var source in new[] { "loan", "owned", "loot" })
                foreach (var item in input.Where(v => v.id == id && (string.IsNullOrEmpty(v.source) ? "owned" : v.source) == source)) { int take = Math.Min(count, item.qty); item.qty -= take; count -= take; }
            return input.Where(v => v.qty > 0).ToArray();
        }
        static bool Protected(ExtractionState x, Item item) {
            var p = x.preparation;
            return item.locked || (p != null && ((p.equipment ?? new GearPick[0]).Any(v => v.uid == item.uid) || (p.supplies ?? new SupplyPick[0]).Any(v => v.uid == item.uid)));
        }
        static void Store(ExtractionState x, IEnumerable<Item> items) {
            // Items go to the warehouse while it has room, the rest to the hand-over buffer.
            var inventory = x.inventory.ToList(); var buffer = x.buffer.ToList();
            foreach (var item in items) { item.slot = null; item.source = "owned"; if (inventory.Count < InventoryLimit) inventory.Add(item); else buffer.Add(item); }
            x.inventory = inventory.ToArray(); x.buffer = buffer.ToArray();
        }

        Dictionary<string, object> ExtractionAction(Session session, Body body) {
            var account = session.Account; var x = account.Extraction;
            var r = Decode<ExtractionRequest>(body.payload);
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            double now = Clock();
            switch (r.action) {
                case "state": return ExtractionReply(account);
                case "buy": {
                    CheckRevision(account, body);
                    var d = Def(r.itemId);
                    Need(d.price > 0 && r.count >= 1 && r.count <= 1000, "该物品不能购买。", 400);
                    Need(account.Level >= Math.Max(1, d.level), "尚未达到解锁等级");
                    int cost = checked(d.price * r.count);
                    Need(x.gold >= cost, "金币不足。", 409, "INSUFFICIENT_GOLD");
                    Need(x.inventory.Length < InventoryLimit, "仓库已满，请先出售整理。");
                    x.gold -= cost;
                    // Each purchase is its own stack (gear one item each), so it can be planned apart from older stock.
                    var bought = new List<Item>();
                    if (string.IsNullOrEmpty(d.slot)) bought.Add(NewItem(d.id, r.count)); else for (int i = 0; i < r.count; i++) bought.Add(NewItem(d.id, 1));
                    Need(x.inventory.Length + bought.Count <= InventoryLimit, "仓库已满，请先出售整理。");
                    x.inventory = x.inventory.Concat(bought).ToArray();
                    Changed(account); return ExtractionReply(account, "已购买。");
                }
                case "prepare": {
                    CheckRevision(account, body);
                    Need(x.raid == null, "上一局行动尚未结束。");
                    var equipment = r.equipment ?? new GearPick[0];
                    Need(equipment.Length == Slots.Length && Slots.All(s => equipment.Count(v => v.slot == s) == 1), "装备配置不完整。");
                    var used = new HashSet<string>(); int capacity = Def("bag").capacity;
                    foreach (var pick in equipment) {
                        if (pick.loan || string.IsNullOrEmpty(pick.uid)) { pick.loan = true; pick.uid = ""; continue; }
                        var item = x.inventory.FirstOrDefault(v => v.uid == pick.uid);
                        Need(item != null && used.Add(item.uid), pick.slot + "已不在仓库");
                        Need(Def(item.id).slot == pick.slot, "装备与槽位不符。");
                        Need(item.durability > 0, pick.slot + "需要维修");
                        Need(account.Level >= Math.Max(1, Def(item.id).level), pick.slot + "尚未达到解锁等级");
                        if (pick.slot == "背包") capacity = Def(item.id).capacity;
                    }
                    var supplies = (r.supplies ?? new SupplyPick[0]).Where(v => v.count > 0).ToArray();
                    var carried = new List<Item>();
                    foreach (var pick in supplies) {
                        var item = x.inventory.FirstOrDefault(v => v.uid == pick.uid);
                        Need(item != null && used.Add(item.uid) && pick.count <= item.qty && string.IsNullOrEmpty(Def(item.id).slot), "携带数量超过仓库余量");
                        carried.Add(new Item { id = item.id, qty = pick.count });
                    }
                    if (r.borrowAmmo) carried.Add(new Item { id = "ammo", qty = 80, loan = true });
                    Need(carried.Where(v => v.id == "ammo").Sum(v => v.qty) > 0, "尚未携带弹药");
                    Need(Cells(carried) <= capacity, "背包容量不足，请减少补给或更换背包");
                    x.preparation = new Preparation { id = NewId(), equipment = equipment, supplies = supplies, borrowAmmo = r.borrowAmmo, expiresAt = now + PreparationSeconds };
                    Changed(account); return ExtractionReply(account, "备战检查通过。");
                }
                case "begin": {
                    CheckRevision(account, body);
                    Reserve(account, r.preparationId, "extraction");
                    Changed(account); return ExtractionReply(account, "行动已预留。");
                }
                case "ready": {
                    var raid = RaidOf(x, r, false);
                    if (raid.status == "reserved") { raid.status = "active"; raid.readyAt = now; Changed(account); }
                    return ExtractionReply(account);
                }
                case "checkpoint": {
                    var raid = RaidOf(x, r, true);
                    Checkpoint(raid, r); Changed(account); return ExtractionReply(account);
                }
                case "bot_checkpoint":
                    RaidOf(x, r, true);
                    // The service's raids carry no bots: only an empty usage list is valid.
                    Need(r.bots == null || r.bots.Length == 0, "角色不在本局名单中");
                    return ExtractionReply(account);
                case "bot_search": case "bot_evac_start": case "bot_evac_cancel": case "bot_extract":
                    RaidOf(x, r, true); throw new Refusal(409, "角色不在本局名单中");
                case "loot": {
                    var raid = RaidOf(x, r, true);
                    if (!(raid.containers ?? new Container[0]).Any(v => v.victim == r.victim)) { Loot(account, raid, r); Changed(account); }
                    return ExtractionReply(account);
                }
                case "pickup": {
                    var raid = RaidOf(x, r, true);
                    var box = (raid.containers ?? new Container[0]).FirstOrDefault(v => v.id == r.containerId); Need(box != null, "容器不存在");
                    var found = (box.items ?? new Item[0]).FirstOrDefault(v => v.uid == r.itemUid);
                    Need(found != null && !found.loan && r.count >= 1 && r.count <= found.qty, "物品已被拾取或数量无效");
                    var taken = Copy(found); taken.qty = r.count; taken.preserveUid = true;
                    if (r.count < found.qty) { taken.uid = NewId(); taken.originUid = string.IsNullOrEmpty(found.originUid) ? found.uid : found.originUid; }
                    var next = (raid.bag ?? new Item[0]).Concat(new[] { taken }).ToArray();
                    Need(Cells(next) <= raid.capacity, "背包已满");
                    raid.bag = next; found.qty -= r.count; box.items = box.items.Where(v => v.qty > 0).ToArray(); raid.evacAt = 0;
                    Changed(account); return ExtractionReply(account, "物资已装入背包。");
                }
                case "drop": {
                    var raid = RaidOf(x, r, true);
                    var item = (raid.bag ?? new Item[0]).FirstOrDefault(v => v.uid == r.itemUid);
                    Need(item != null && !item.loan && item.qty > 0, "物品不能丢弃");
                    Need(r.count == 0 || r.count == item.qty, "请整组丢弃");
                    Need(raid.dropsMade < 60 && raid.containers.Count(v => v.kind == "ground" && v.items.Length > 0) < 24, "地面物品过多");
                    string id = NewId(); item.preserveUid = true;
                    raid.containers = raid.containers.Concat(new[] { new Container { id = id, victim = "ground:" + id, kind = "ground", ownerGuid = account.PublicId.ToString(), items = new[] { item } } }).ToArray();
                    raid.bag = raid.bag.Where(v => v.uid != item.uid).ToArray(); raid.dropsMade++; raid.evacAt = 0;
                    Changed(account); return ExtractionReply(account);
                }
                case "resupply": {
                    var raid = RaidOf(x, r, true);
                    Need((r.itemId == "ammo" || r.itemId == "med") && r.count > 0 && r.count <= 1000, "补给数量无效");
                    int cost = checked(Def(r.itemId).price * r.count);
                    Need(x.gold >= cost, "金币不足。", 409, "INSUFFICIENT_GOLD");
                    var next = (raid.bag ?? new Item[0]).Concat(new[] { NewItem(r.itemId, r.count) }).ToArray();
                    Need(Cells(next) <= raid.capacity, "背包已满");
                    raid.bag = next; x.gold -= cost;
                    Changed(account); return ExtractionReply(account, "补给已放入当局背包。");
                }
                case "evac_start": case "evac_cancel": {
                    var raid = RaidOf(x, r, true);
                    Need(raid.modeId == "extraction", "此模式不能撤离");
                    Need(r.action == "evac_cancel" || now - raid.readyAt >= 120, "撤离点尚未开放");
                    raid.evacAt = r.action == "evac_start" ? (raid.evacAt > 0 ? raid.evacAt : now) : 0;
                    Changed(account); return ExtractionReply(account);
                }
                case "finish": {
                    Need(x.raid != null && x.raid.id == r.raidId, "对局已结束或不存在");
                    Settle(account, r.outcome, r.combatStats, null);
                    return ExtractionReply(account, "结算完成。");
                }
                case "buffer": {
                    CheckRevision(account, body);
                    Need(x.buffer.Length > 0, "交接区没有物资。");
                    int room = InventoryLimit - x.inventory.Length;
                    Need(room > 0, "仓库已满，请先出售整理。");
                    x.inventory = x.inventory.Concat(x.buffer.Take(room)).ToArray(); x.buffer = x.buffer.Skip(room).ToArray();
                    Changed(account); return ExtractionReply(account, "已取回带出物资。");
                }
                case "lock": {
                    CheckRevision(account, body);
                    var item = x.inventory.FirstOrDefault(v => v.uid == r.itemUid); Need(item != null, "物品不存在");
                    item.locked = r.locked; Changed(account); return ExtractionReply(account);
                }
                case "sell": {
                    CheckRevision(account, body);
                    var item = x.inventory.FirstOrDefault(v => v.uid == r.itemUid); Need(item != null, "物品不存在");
                    Need(!Protected(x, item) && !item.loan, "该物品受出售保护。");
                    Need(Def(item.id).sell > 0 && r.count >= 1 && r.count <= item.qty, "出售数量无效。");
                    x.gold += Def(item.id).sell * r.count; item.qty -= r.count;
                    x.inventory = x.inventory.Where(v => v.qty > 0).ToArray();
                    Changed(account); return ExtractionReply(account, "已出售。");
                }
                case "quote": {
                    CheckRevision(account, body);
                    x.quote = MakeQuote(x, r, now); x.quote.version = account.Revision;
                    return ExtractionReply(account);
                }
                case "commit_quote": {
                    CheckRevision(account, body);
                    var q = x.quote;
                    Need(q != null && q.id == r.quoteId, "报价不存在，请重新报价。");
                    Need(now <= q.expiresAt, "报价已过期，请重新报价。");
                    Need(q.version == account.Revision, "仓库已变化，请重新报价。");
                    Need(q.canCommit, string.IsNullOrEmpty(q.reason) ? "报价不可确认。" : q.reason);
                    foreach (var line in q.items) {
                        var item = x.inventory.First(v => v.uid == line.uid);
                        if (q.operation == "sell") item.qty -= line.qty; else item.durability = item.maxDurability > 0 ? item.maxDurability : Def(item.id).durability;
                    }
                    x.gold += q.operation == "sell" ? q.gold : -q.gold;
                    x.inventory = x.inventory.Where(v => v.qty > 0).ToArray(); x.quote = null;
                    Changed(account); return ExtractionReply(account, q.operation == "sell" ? "已出售。" : "维修完成。");
                }
                case "craft": {
                    CheckRevision(account, body);
                    Need(x.inventory.Length < InventoryLimit, "仓库已满，请先出售整理。");
                    int level, gold, count; string material;
                    switch (r.itemId) {
                        case "bag12": level = 3; gold = Math.Max(120, Def("bag12").sell); material = "fiber"; count = 6; break;
                        case "bag16": level = 5; gold = Math.Max(280, Def("bag16").sell); material = "fiber"; count = 12; break;
                        case "q": level = 1; gold = Math.Max(80, Def("q").sell); material = "core"; count = 2; break;
                        case "e": level = 1; gold = Math.Max(100, Def("e").sell); material = "core"; count = 2; break;
                        case "r": level = 1; gold = Math.Max(180, Def("r").sell); material = "core"; count = 3; break;
                        default: throw new Refusal(400, "没有该配方。");
                    }
                    Need(account.Level >= level, "尚未达到解锁等级");
                    Need(x.gold >= gold, "金币不足。", 409, "INSUFFICIENT_GOLD");
                    var stock = x.inventory.Where(v => v.id == material && !Protected(x, v)).ToArray();
                    Need(stock.Sum(v => v.qty) >= count, "材料不足。");
                    foreach (var item in stock) { int take = Math.Min(count, item.qty); item.qty -= take; count -= take; }
                    x.gold -= gold; x.inventory = x.inventory.Where(v => v.qty > 0).Concat(new[] { NewItem(r.itemId, 1) }).ToArray();
                    Changed(account); return ExtractionReply(account, "制造成功，已进入仓库。");
                }
                case "claim": {
                    CheckRevision(account, body);
                    StateJson(account);
                    var a = x.achievements.FirstOrDefault(v => v.id == r.achievementId); Need(a != null, "成就不存在。");
                    Need(!a.claimed, "奖励已领取。"); Need(a.progress >= a.target, "成就尚未完成。");
                    Need(x.inventory.Length < InventoryLimit, "仓库已满，请先出售整理。");
                    a.claimed = true; x.inventory = x.inventory.Concat(new[] { NewItem("fiber", 3) }).ToArray();
                    Changed(account); return ExtractionReply(account, "成就奖励纤维×3已入库。");
                }
                default: throw new Refusal(400, "不支持的行动操作。", "INVALID_REQUEST");
            }
        }

        static Item Copy(Item item) { return Decode<Item>(Encode(item)); }

        static Raid RaidOf(ExtractionState x, ExtractionRequest r, bool active) {
            Need(x.raid != null, "对局已结束");
            Need(r.raidId == x.raid.id, "对局编号不一致");
            Need(!active || x.raid.status == "active", "对局尚未就绪");
            return x.raid;
        }

        /// <summary>Turns the confirmed preparation into a reserved raid: planned gear and supplies leave the warehouse.</summary>
        Raid Reserve(Account account, string preparationId, string modeId, bool queued = false) {
            var x = account.Extraction; double now = Clock();
            Need(x.raid == null, "上一局行动尚未结束。");
            var raid = new Raid { id = NewId(), status = "reserved", modeId = modeId, containers = new Container[0], gearUses = new GearUse[0], lootConfigVersion = 1, capacity = Def("bag").capacity };
            if (modeId == "extraction") {
                var p = x.preparation;
                Need(p != null && !string.IsNullOrEmpty(preparationId) && p.id == preparationId, "请先确认备战。", 409, "PREPARATION_REQUIRED");
                // A plan taken into a match queue was checked when it was queued; the ticket's own expiry governs it then.
                Need(queued || now <= p.expiresAt, "备战已过期，请重新确认。", 409, "PREPARATION_EXPIRED");
                var equipment = new List<Item>(); var bag = new List<Item>();
                foreach (var pick in p.equipment) {
                    Item item;
                    if (pick.loan) { item = NewItem(LoanIds[Array.IndexOf(Slots, pick.slot)], 1, "loan"); item.loan = true; }
                    else {
                        item = x.inventory.FirstOrDefault(v => v.uid == pick.uid);
                        Need(item != null && item.durability > 0, pick.slot + "已不在仓库");
                        x.inventory = x.inventory.Where(v => v != item).ToArray();
                    }
                    item.slot = pick.slot; equipment.Add(item);
                    if (pick.slot == "背包") raid.capacity = Def(item.id).capacity;
                }
                foreach (var pick in p.supplies) {
                    var item = x.inventory.FirstOrDefault(v => v.uid == pick.uid);
                    Need(item != null && item.qty >= pick.count, "携带数量超过仓库余量");
                    if (item.qty == pick.count) { x.inventory = x.inventory.Where(v => v != item).ToArray(); bag.Add(item); }
                    else { item.qty -= pick.count; var part = NewItem(item.id, pick.count); part.originUid = item.uid; bag.Add(part); }
                }
                if (p.borrowAmmo) { var loan = NewItem("ammo", 80, "loan"); loan.loan = true; bag.Add(loan); }
                raid.equipment = equipment.ToArray(); raid.bag = bag.ToArray();
                raid.localBudgetGold = raid.localBudgetTradable = Math.Min(x.gold, 500);
                x.preparation = null;
            } else { raid.equipment = new Item[0]; raid.bag = new Item[0]; raid.status = "active"; raid.readyAt = now; }
            raid.mapBoxes = Enumerable.Range(1, 6).Select(i => new MapBox { id = "box:" + i, x = (float)Math.Round(Math.Cos(i) * (6 + i * 2), 2), z = (float)Math.Round(Math.Sin(i) * (6 + i * 2), 2) }).ToArray();
            raid.lootPlan = new LootPlan {
                box = raid.mapBoxes.Select(b => new PlanEntry { victimId = b.id, items = Drops(new[] { "ammo", "med", "fiber", "money" }) }).ToArray(),
                monster = Enumerable.Range(0, 24).Select(i => new PlanEntry { items = Drops(new[] { "fiber", "money", "ammo" }) }).ToArray(),
                boss = Enumerable.Range(0, 3).Select(i => new PlanEntry { items = new[] { NewItem("super_money", 1, "loot"), NewItem("core", 2, "loot") } }).ToArray(),
                player = Enumerable.Range(0, 24).Select(i => new PlanEntry { items = Drops(new[] { "ammo", "money", "core" }) }).ToArray() };
            x.raid = raid;
            Log("IceService: " + account.Username + " reserved raid " + raid.id + " (" + modeId + ")");
            return raid;
        }

        Item[] Drops(string[] ids) {
            var items = new List<Item>();
            foreach (var id in ids) {
                int roll; lock (random) roll = random.Next(0, 4);
                if (roll == 0) continue;
                int qty = id == "ammo" ? 10 * roll : id == "fiber" ? 2 * roll : Math.Min(roll, 2);
                items.Add(NewItem(id, qty, "loot"));
            }
            return items.ToArray();
        }

        void Loot(Account account, Raid raid, ExtractionRequest r) {
            Need(r.victim != null && r.kind != null && r.victim.StartsWith(r.kind + ":", StringComparison.Ordinal) && raid.containers.Length < 64, "掉落来源无效或已达上限");
            var rows = r.kind == "box" ? raid.lootPlan.box : r.kind == "monster" ? raid.lootPlan.monster : r.kind == "boss" ? raid.lootPlan.boss : r.kind == "player" ? raid.lootPlan.player : null;
            Need(rows != null, "掉落来源无效");
            PlanEntry entry = r.kind == "box" ? rows.FirstOrDefault(v => v.victimId == r.victim) : rows.FirstOrDefault(v => v.victimId == null);
            Need(entry != null, "该来源已达本局掉落上限");
            if (r.kind != "box") entry.victimId = r.victim;
            raid.containers = raid.containers.Concat(new[] { new Container { id = NewId(), victim = r.victim, kind = r.kind, items = entry.items } }).ToArray();
            if (r.kind != "box" && r.killerGuid == account.PublicId.ToString()) raid.kills++;
        }

        static void Checkpoint(Raid raid, ExtractionRequest r) {
            Need(r.ammoSpent >= raid.ammoSpent && r.medSpent >= raid.medSpent && r.shots >= raid.shots && r.casts >= raid.casts && r.hits >= raid.hits, "累计消耗不能倒退");
            Need(new[] { r.ammoSpent, r.medSpent, r.shots, r.casts, r.hits }.All(v => v <= 100000), "累计消耗超出限制");
            var uses = (raid.gearUses ?? new GearUse[0]).ToDictionary(v => v.uid, v => v.uses);
            var seen = new HashSet<string>();
            foreach (var g in r.gearUses ?? new GearUse[0]) {
                int before; uses.TryGetValue(g.uid ?? "", out before);
                Need(g.uid != null && seen.Add(g.uid) && raid.equipment.Any(v => v.uid == g.uid) && g.uses >= before && g.uses <= 100000, "装备使用计数无效");
                uses[g.uid] = g.uses;
            }
            Need(uses.Where(v => raid.equipment.Any(e => e.uid == v.Key && e.slot == "武器")).Sum(v => v.Value) <= r.shots
                && uses.Where(v => raid.equipment.Any(e => e.uid == v.Key && "QWER".Contains(e.slot))).Sum(v => v.Value) <= r.casts, "装备使用计数超出攻击或技能次数");
            var bag = Consume(raid.bag, "ammo", r.ammoSpent - raid.ammoSpent);
            raid.bag = Consume(bag, "med", r.medSpent - raid.medSpent);
            raid.ammoSpent = r.ammoSpent; raid.medSpent = r.medSpent; raid.shots = r.shots; raid.casts = r.casts; raid.hits = r.hits;
            raid.gearUses = uses.Select(v => new GearUse { uid = v.Key, uses = v.Value }).ToArray();
        }

        /// <summary>
        /// Ends the raid: gear wears by its use counts; success and load_failure bring gear and bag home
        /// (cash counted as gold), other outcomes lose what was carried; loans go back. Writes the history
        /// entry with reward and stats, and settles the match ticket that reserved the raid.
        /// </summary>
        History Settle(Account account, string outcome, CombatStats stats, Reward fixedReward) {
            var x = account.Extraction; var raid = x.raid; double now = Clock();
            Need(new[] { "success", "completed", "death", "timeout", "abandon", "load_failure" }.Contains(outcome), "结算结果无效。", 400);
            Need(outcome != "success" || (raid.modeId == "extraction" && raid.status == "active" && raid.evacAt > 0 && now - raid.evacAt >= 7), "撤离读条未完成");
            Need(raid.status == "active" || outcome == "load_failure" || outcome == "abandon", "对局尚未就绪");
            bool home = outcome == "success" || outcome == "completed" || outcome == "load_failure";
            var carried = (raid.equipment ?? new Item[0]).Concat(raid.bag ?? new Item[0]).Where(v => !v.loan).ToList();
            if (outcome != "load_failure")
                foreach (var item in carried.Where(v => !string.IsNullOrEmpty(v.slot))) {
                    int step = Math.Max(1, Def(item.id).wearEvery), use = (raid.gearUses ?? new GearUse[0]).Where(g => g.uid == item.uid).Sum(g => g.uses);
                    int wear = item.slot == "防具" ? raid.hits / step : item.slot == "背包" ? 1 + raid.hits / step : use / step;
                    item.durability = Math.Max(0, item.durability - wear);
                }
            int cash = home ? carried.Where(v => v.id == "money" || v.id == "super_money").Sum(v => (v.cashValue > 0 ? v.cashValue : Def(v.id).sell) * v.qty) : 0;
            var returned = home ? carried.Where(v => v.id != "money" && v.id != "super_money").ToList() : new List<Item>();
            stats = stats ?? new CombatStats(); stats.rank = Math.Max(1, stats.rank); stats.placement = Math.Max(1, stats.placement); stats.kills = Math.Max(stats.kills, raid.kills);
            var reward = fixedReward ?? (outcome == "load_failure" ? new Reward()
                : home ? new Reward { gold = 100 + 25 * stats.kills, experience = 80 + 10 * stats.kills, cupDelta = 12 }
                : new Reward { gold = 0, experience = 20, cupDelta = outcome == "abandon" ? -12 : -8 });
            reward.cupBefore = account.Cup; account.Cup = Math.Max(0, account.Cup + reward.cupDelta); reward.cupDelta = account.Cup - reward.cupBefore; reward.cup = account.Cup;
            Store(x, returned);
            x.gold += reward.gold + cash; account.Experience += reward.experience;
            var history = new History { id = raid.id, outcome = outcome, modeId = raid.modeId, finished = now, cash = cash, ammoSpent = raid.ammoSpent, medSpent = raid.medSpent,
                kills = stats.kills, experience = reward.experience, reward = reward, stats = stats, returned = returned.ToArray(), lost = home ? new Item[0] : carried.ToArray() };
            x.history = new[] { history }.Concat(x.history).Take(20).ToArray();
            x.raid = null;
            var ticket = Tickets(account).FirstOrDefault(t => t.raidId == raid.id && t.status != "finished");
            if (ticket != null) { ticket.status = "finished"; ticket.outcome = outcome; ticket.reward = reward; ticket.rank = stats.rank; ticket.kills = stats.kills; }
            Changed(account);
            Log("IceService: " + account.Username + " settled raid " + raid.id + " outcome " + outcome + " gold +" + (reward.gold + cash) + " xp +" + reward.experience);
            return history;
        }

        Quote MakeQuote(ExtractionState x, ExtractionRequest r, double now) {
            Need(r.operation == "sell" || r.operation == "repair", "报价类型无效。", 400);
            IEnumerable<Item> chosen = r.scope == "all" ? x.inventory
                : (r.itemUids ?? new string[0]).Distinct().Select(uid => x.inventory.FirstOrDefault(v => v.uid == uid)).Where(v => v != null);
            var lines = new List<QuoteItem>(); string reason = "";
            foreach (var item in chosen) {
                var d = Def(item.id);
                if (r.operation == "sell") {
                    if (Protected(x, item) || item.loan || d.sell <= 0) { reason = "部分物品受出售保护。"; continue; }
                    lines.Add(new QuoteItem { uid = item.uid, id = item.id, qty = item.qty, gold = d.sell * item.qty });
                } else {
                    int max = item.maxDurability > 0 ? item.maxDurability : d.durability;
                    if (d.durability <= 0 || item.durability >= max) continue;
                    lines.Add(new QuoteItem { uid = item.uid, id = item.id, qty = 1, gold = (int)Math.Ceiling((max - item.durability) * d.repairCostPerPoint) });
                }
            }
            int gold = lines.Sum(v => v.gold);
            if (lines.Count == 0) reason = r.operation == "sell" ? "没有可出售的物品。" : "没有需要维修的装备。";
            else if (r.operation == "repair" && gold > x.gold) reason = "金币不足。";
            return new Quote { id = NewId(), operation = r.operation, reason = reason, gold = gold, expiresAt = now + 60,
                canCommit = lines.Count > 0 && (r.operation == "sell" || gold <= x.gold), items = lines.ToArray(), materials = new Material[0] };
        }
    }
}
