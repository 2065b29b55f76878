// Stand-in for the game's market and identity services, as IceTradePanel reads them:
// POST /api/game/market, payload IceTradePanel.Request {action: state|refresh_orders|search_friend|request_friend|
// accept_friend|remove_friend|list_order|buy_order|cancel_order|gift}, reply {ok, code, message,
// market: JSON string of IceTradePanel.State, identity, errorCode, requiredLevel, tradeParty};
// POST /api/game/identity, payload {action: state|start}, reply {ok, identity, browserUrl}.
// Selling, buying and gifting need the trade level (--trade-level) and an approved identity
// (TRADE_LEVEL_REQUIRED / TRADE_IDENTITY_REQUIRED, 403). The identity provider is stood in by the
// page GET /identity/<id> that "start" links to: opening it approves that account. Orders sell gold
// for diamonds; each account gets a granted diamond balance (nothing is ever paid here).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace IceService {
    public sealed class Market {
        public int RewardDiamonds = 100, EarnedDiamonds, Diamonds = 100, FrozenGold, GiftDay, GiftSent;
        public readonly Dictionary<int, double> Friends = new Dictionary<int, double>();
        public readonly List<int> Requests = new List<int>();
        public readonly List<MarketHistory> History = new List<MarketHistory>();
        public string IdentityStatus = "required", IdentityId = "";
    }
    public class MarketHistory { public int id; public string kind, text; public double createdAt; }
    public class Order { public int id, sellerId, gold, price, fee; public string sellerName, status, source; public bool mine; }
    public class MarketRequest { public string action, query, manualGiftId, reason; public int targetId, orderId, gold, price, requestId; }
    public class Identity { public string status, reasonCode, message; public bool eligible; public int minLevel, level; }

    public sealed partial class Game {
        public const int MaxGift = 1000, MaxDailyGift = 3000, FeeBps = 500;
        readonly List<Order> orders = new List<Order>();
        int nextOrder = 1, nextHistory = 1;

        Identity IdentityOf(Account a) {
            bool approved = a.Market.IdentityStatus == "approved";
            return new Identity { status = a.Market.IdentityStatus, eligible = approved && a.Level >= TradeLevel, minLevel = TradeLevel, level = a.Level,
                reasonCode = a.Level < TradeLevel ? "LEVEL_REQUIRED" : approved ? "" : a.Market.IdentityStatus == "pending" ? "IDENTITY_PENDING" : "IDENTITY_REQUIRED" };
        }
        object FriendOf(Account a, double since) {
            var identity = IdentityOf(a);
            return new { id = a.PublicId, fromId = a.PublicId, publicId = a.PublicId, level = a.Level, name = a.DisplayName, username = a.Username, tradeReasonCode = identity.reasonCode, tradeEligible = identity.eligible, since = since };
        }
        int GiftSentToday(Account a) { int day = (int)(Clock() / 86400); if (a.Market.GiftDay != day) { a.Market.GiftDay = day; a.Market.GiftSent = 0; } return a.Market.GiftSent; }

        Dictionary<string, object> MarketReply(Account a, string message, object search = null) {
            var m = a.Market; double now = Clock(); int sent = GiftSentToday(a);
            var state = new {
                playerId = a.PublicId, gold = a.Extraction.gold, tradableGold = a.Extraction.gold, rulesVersion = 1, giftSentToday = sent, giftRemainingToday = MaxDailyGift - sent,
                serverTime = now, giftResetAt = (Math.Floor(now / 86400) + 1) * 86400, environment = "stand-in",
                wallet = new { paid = 0, reward = m.RewardDiamonds, earned = m.EarnedDiamonds, diamonds = m.Diamonds, frozenGold = m.FrozenGold },
                rules = new { sellerMinPaid = 0, minLevel = TradeLevel, giftMinLevel = TradeLevel, listMinLevel = TradeLevel, friendMinHours = 0, maxGift = MaxGift, maxDailyGift = MaxDailyGift, feeBps = FeeBps, enabled = true, giftingEnabled = true },
                self = FriendOf(a, 0),
                friends = m.Friends.Select(f => FriendOf(ByPublicId(f.Key), f.Value)).ToArray(),
                requests = m.Requests.Select(id => FriendOf(ByPublicId(id), now)).ToArray(),
                search = search,
                orders = orders.Where(o => o.status == "open" || o.sellerId == a.PublicId).Select(o => new Order { id = o.id, sellerId = o.sellerId, gold = o.gold, price = o.price, fee = o.fee, sellerName = o.sellerName, status = o.status, source = o.source, mine = o.sellerId == a.PublicId }).ToArray(),
                history = m.History.OrderByDescending(h => h.id).Take(50).ToArray(),
                systemSupply = new { enabled = false, pageSize = 20 },
                identity = IdentityOf(a) };
            return Ok("message", message, "market", Encode(state), "identity", state.identity, "revision", a.Revision, "username", a.Username, "profile", Profile(a));
        }

        void Record(Account a, string kind, string text) { a.Market.History.Add(new MarketHistory { id = nextHistory++, kind = kind, text = text, createdAt = Clock() }); }

        /// <summary>The level and identity gates, for the player ("self") or the other side ("seller", "recipient").</summary>
        void TradeGate(Account a, string party) {
            var identity = IdentityOf(a);
            if (a.Level < TradeLevel || identity.status != "approved") {
                var refusal = new Refusal(403, party == "self" ? (a.Level < TradeLevel ? "等级不足，暂不能交易。" : "请先完成身份认证。") : "对方暂不能交易。",
                    a.Level < TradeLevel ? "TRADE_LEVEL_REQUIRED" : "TRADE_IDENTITY_REQUIRED");
                refusal.Extra["requiredLevel"] = TradeLevel; refusal.Extra["tradeParty"] = party;
                if (party == "self") refusal.Extra["identity"] = identity;
                throw refusal;
            }
        }

        Dictionary<string, object> MarketAction(Session session, Body body) {
            var a = session.Account; var m = a.Market; var x = a.Extraction;
            var r = Decode<MarketRequest>(body.payload);
            Need(r != null && !string.IsNullOrEmpty(r.action), "请求内容无效。", 400, "INVALID_REQUEST");
            switch (r.action) {
                case "state": case "refresh_orders": return MarketReply(a, "");
                case "search_friend": {
                    string q = (r.query ?? "").Trim(); int id; int.TryParse(q, out id);
                    Need(q.Length > 0 && q.Length <= 64, "请输入昵称或 ID。", 400);
                    var found = accounts.Values.Where(v => v != a && (v.PublicId == id || v.DisplayName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0)).Take(20).Select(v => FriendOf(v, 0)).ToArray();
                    return MarketReply(a, found.Length == 0 ? "没有找到玩家。" : "", found);
                }
                case "request_friend": {
                    var target = ByPublicId(r.targetId);
                    Need(target != null && target != a, "玩家不存在。", 404);
                    Need(!m.Friends.ContainsKey(target.PublicId), "已是好友。");
                    if (m.Requests.Remove(target.PublicId)) { m.Friends[target.PublicId] = target.Market.Friends[a.PublicId] = Clock(); return MarketReply(a, "已成为好友。"); }
                    if (!target.Market.Requests.Contains(a.PublicId)) target.Market.Requests.Add(a.PublicId);
                    return MarketReply(a, "好友申请已发送。");
                }
                case "accept_friend": {
                    Need(m.Requests.Remove(r.requestId), "好友申请不存在。", 404);
                    var from = ByPublicId(r.requestId);
                    m.Friends[from.PublicId] = from.Market.Friends[a.PublicId] = Clock();
                    return MarketReply(a, "已成为好友。");
                }
                case "remove_friend": {
                    Need(m.Friends.Remove(r.targetId), "对方不是好友。", 404);
                    var other = ByPublicId(r.targetId); other.Market.Friends.Remove(a.PublicId);
                    return MarketReply(a, "已移除好友。");
                }
                case "list_order": {
                    TradeGate(a, "self");
                    Need(r.gold >= 1 && r.price >= 1 && r.price <= 100000, "挂单数量或价格无效。", 400);
                    Need(x.gold >= r.gold, "金币不足。", 409, "INSUFFICIENT_GOLD");
                    x.gold -= r.gold; m.FrozenGold += r.gold;
                    orders.Add(new Order { id = nextOrder++, sellerId = a.PublicId, sellerName = a.DisplayName, gold = r.gold, price = r.price, fee = r.price * FeeBps / 10000, status = "open", source = "player" });
                    Record(a, "list", "挂单 " + r.gold + " 金币，售价 " + r.price + " 钻石");
                    Changed(a); return MarketReply(a, "挂单成功。");
                }
                case "buy_order": {
                    TradeGate(a, "self");
                    var o = orders.FirstOrDefault(v => v.id == r.orderId && v.status == "open"); Need(o != null, "挂单已成交或已撤回。", 409);
                    Need(o.sellerId != a.PublicId, "不能购买自己的挂单。");
                    var seller = ByPublicId(o.sellerId); TradeGate(seller, "seller");
                    Need(m.Diamonds >= o.price, "钻石不足。", 409, "INSUFFICIENT_DIAMONDS");
                    // The client's balance is paid + reward + earned: the price is taken from the reward diamonds first.
                    int fromReward = Math.Min(m.RewardDiamonds, o.price); m.RewardDiamonds -= fromReward; m.EarnedDiamonds -= o.price - fromReward;
                    m.Diamonds -= o.price; x.gold += o.gold;
                    seller.Market.FrozenGold -= o.gold; seller.Market.Diamonds += o.price - o.fee; seller.Market.EarnedDiamonds += o.price - o.fee;
                    o.status = "sold";
                    Record(a, "buy", "购买 " + o.gold + " 金币，支付 " + o.price + " 钻石"); Record(seller, "sold", "售出 " + o.gold + " 金币，获得 " + (o.price - o.fee) + " 钻石");
                    Changed(a); Changed(seller); return MarketReply(a, "购买成功。");
                }
                case "cancel_order": {
                    var o = orders.FirstOrDefault(v => v.id == r.orderId && v.sellerId == a.PublicId && v.status == "open"); Need(o != null, "挂单已成交或已撤回。", 409);
                    o.status = "cancelled"; m.FrozenGold -= o.gold; x.gold += o.gold;
                    Record(a, "cancel", "撤回挂单，返还 " + o.gold + " 金币");
                    Changed(a); return MarketReply(a, "已撤回挂单。");
                }
                case "gift": {
                    TradeGate(a, "self");
                    var target = ByPublicId(r.targetId);
                    Need(target != null && m.Friends.ContainsKey(r.targetId), "只能赠送给好友。", 409, "FRIEND_REQUIRED");
                    TradeGate(target, "recipient");
                    Need(r.gold >= 1 && r.gold <= MaxGift, "单次赠送超出上限。", 400);
                    Need(r.gold <= MaxDailyGift - GiftSentToday(a), "今日赠送额度已用完。", 409, "GIFT_LIMIT");
                    Need(x.gold >= r.gold, "金币不足。", 409, "INSUFFICIENT_GOLD");
                    x.gold -= r.gold; target.Extraction.gold += r.gold; m.GiftSent += r.gold;
                    Record(a, "gift_sent", "赠送 " + r.gold + " 金币给 " + target.DisplayName); Record(target, "gift_received", "收到 " + a.DisplayName + " 赠送的 " + r.gold + " 金币");
                    Changed(a); Changed(target); return MarketReply(a, "赠送成功。");
                }
                default: throw new Refusal(400, "不支持的市场操作。", "INVALID_REQUEST");
            }
        }

        Dictionary<string, object> IdentityAction(Session session, Body body) {
            var a = session.Account;
            var r = Decode<MarketRequest>(body.payload);
            Need(r != null && (r.action == "state" || r.action == "start"), "请求内容无效。", 400, "INVALID_REQUEST");
            if (r.action == "state") return Ok("identity", IdentityOf(a));
            if (a.Market.IdentityStatus != "approved") { a.Market.IdentityStatus = "pending"; a.Market.IdentityId = NewId(); }
            Log("IceService: identity check for " + a.Username + " at " + url + "/identity/" + a.Market.IdentityId);
            return Ok("identity", IdentityOf(a), "browserUrl", url + "/identity/" + a.Market.IdentityId + "#verify");
        }

        /// <summary>GET /identity/&lt;id&gt;: the stand-in identity provider's page approves the account it was started for.</summary>
        public void IdentityPage(HttpListenerContext c, string id) {
            string text;
            lock (gate) {
                var a = string.IsNullOrEmpty(id) ? null : accounts.Values.FirstOrDefault(v => v.Market.IdentityId == id);
                if (a != null && a.Market.IdentityStatus == "pending") a.Market.IdentityStatus = "approved";
                text = a == null ? "Unknown identity check." : "Identity of " + a.DisplayName + ": " + a.Market.IdentityStatus + ". You can return to the game.";
                c.Response.StatusCode = a == null ? 404 : 200;
            }
            byte[] bytes = Encoding.UTF8.GetBytes("<!doctype html><title>Identity</title><p>" + WebUtility.HtmlEncode(text) + "</p>");
            c.Response.ContentType = "text/html; charset=utf-8"; c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length); c.Response.Close();
        }
    }
}
