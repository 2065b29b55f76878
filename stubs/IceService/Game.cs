// Stand-in for the game's servers: POST <service>/api/game/<op>, as IcePcAccountStore sends it
// (body {token, revision, operationId, idempotencyKey, payload, action, ...}; every reply carries
// {ok, code, message, ...} and the HTTP status of its code). One lock over plain in-memory state.
// A reply is remembered by its operationId, so a retried request gets the first result back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IceService {
    /// <summary>A refusal: the reply's code (and HTTP status), message and errorCode.</summary>
    public sealed class Refusal : Exception {
        public readonly int Code; public readonly string ErrorCode; public readonly Dictionary<string, object> Extra = new Dictionary<string, object>();
        public Refusal(int code, string message, string errorCode = null) : base(message) { Code = code; ErrorCode = errorCode; }
    }

    /// <summary>The outer body IcePcAccountStore.Request sends.</summary>
    public sealed class Body {
        public string username, password, profile, token, operationId, idempotencyKey, code, payload, operation,
            action, category, subject, message, email, identifier, challengeId, refreshToken, context, instanceLease;
        public int id, revision, ticketId, targetId;
        // the worker channel (IceServerWorker)
        public string roomId, workerToken;
    }

    public sealed partial class Game {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        readonly object gate = new object();
        readonly string url;
        readonly Random random = new Random();
        readonly Dictionary<string, Remembered> done = new Dictionary<string, Remembered>();
        sealed class Remembered { public string Hash, Reply; public double At; }
        /// <summary>How long a reply stays remembered for a retry of the same operation.</summary>
        public double RememberSeconds = 600;
        public int TradeLevel = 20, SessionSeconds = 900;
        /// <summary>Unix seconds; tests may move it.</summary>
        public Func<double> Clock = () => (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        public Action<string> Log = line => { Console.WriteLine(line); };

        public Game(string serviceUrl) { url = serviceUrl; }

        public static string Encode(object value) { return JsonConvert.SerializeObject(value, Settings); }
        public static T Decode<T>(string json) where T : class {
            if (string.IsNullOrEmpty(json)) return null;
            try { return JsonConvert.DeserializeObject<T>(json, Settings); }
            catch (JsonException) { throw new Refusal(400, "请求内容无效。", "INVALID_REQUEST"); }
        }
        string NewId() { lock (random) { var bytes = new byte[16]; random.NextBytes(bytes); return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant(); } }
        string NewCode() { lock (random) return random.Next(0, 1000000).ToString("D6"); }
        static string Hash(string value) { using (var sha = SHA256.Create()) return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value ?? ""))).Replace("-", ""); }

        public static Dictionary<string, object> Ok(params object[] pairs) {
            var reply = new Dictionary<string, object> { { "ok", true }, { "code", 200 }, { "message", "" } };
            for (int i = 0; i + 1 < pairs.Length; i += 2) reply[(string)pairs[i]] = pairs[i + 1];
            return reply;
        }

        public void Handle(HttpListenerContext c, string op) {
            // The client's own request id (32 hex) is kept, so its diagnostics and the service log agree.
            string requestId = c.Request.Headers["X-Ice-Request-Id"] ?? "", raw;
            requestId = requestId.Length == 32 && requestId.All(Uri.IsHexDigit) ? requestId.ToLowerInvariant() : NewId();
            using (var reader = new StreamReader(c.Request.InputStream, Encoding.UTF8)) raw = reader.ReadToEnd();
            Dictionary<string, object> reply; int status;
            string cacheKey = null, bodyHash = Hash(op + "\n" + raw);
            lock (gate) {
                try {
                    var body = Decode<Body>(raw) ?? new Body();
                    // JsonUtility (the client) writes an unset string as "", so an empty key falls through too.
                    string key = string.IsNullOrEmpty(body.idempotencyKey) ? body.operationId : body.idempotencyKey;
                    // A request is remembered under its key only when it carries one; the same key
                    // with another body is a different request and is refused.
                    // Reads and snapshots (frequent, superseded by the next one) are not remembered.
                    string action = body.action ?? InnerAction(body.payload);
                    if (!string.IsNullOrEmpty(key) && action != "state" && action != "poll" && action != "snapshot") {
                        cacheKey = op + ":" + (body.token ?? body.workerToken ?? "") + ":" + key;
                        Remembered first;
                        if (done.TryGetValue(cacheKey, out first) && Clock() - first.At <= RememberSeconds) {
                            if (first.Hash != bodyHash) throw new Refusal(409, "操作凭据已用于其他请求。", "IDEMPOTENCY_MISMATCH");
                            Send(c, first.Reply, requestId, true); return;
                        }
                    }
                    reply = Dispatch(op, body);
                } catch (Refusal refusal) {
                    reply = new Dictionary<string, object> { { "ok", false }, { "code", refusal.Code }, { "message", refusal.Message } };
                    if (refusal.ErrorCode != null) { reply["errorCode"] = refusal.ErrorCode; reply["reason"] = refusal.ErrorCode; }
                    foreach (var pair in refusal.Extra) reply[pair.Key] = pair.Value;
                    if (refusal.Code == 400 || refusal.Code == 404) cacheKey = null;
                } catch (Exception error) {
                    // A fault of the stand-in itself: logged in full, answered 500 (the client retries the same request).
                    Log("IceService: " + op + " failed: " + error);
                    reply = new Dictionary<string, object> { { "ok", false }, { "code", 500 }, { "message", "服务暂时不可用，请稍后重试。" } };
                }
                reply["requestId"] = requestId;
                status = Convert.ToInt32(reply["code"]);
                string encoded = Encode(reply);
                // Only definite answers are remembered; a 5xx or 429 may be retried for real.
                if (cacheKey != null && status < 500 && status != 429) {
                    if (done.Count >= 4096) foreach (var old in done.Where(v => Clock() - v.Value.At > RememberSeconds).Select(v => v.Key).ToList()) done.Remove(old);
                    done[cacheKey] = new Remembered { Hash = bodyHash, Reply = encoded, At = Clock() };
                }
                Send(c, encoded, requestId, false);
            }
        }

        static string InnerAction(string payload) {
            try { var inner = string.IsNullOrEmpty(payload) ? null : JToken.Parse(payload) as JObject; return inner != null && inner["action"] != null && inner["action"].Type == JTokenType.String ? (string)inner["action"] : null; }
            catch (JsonException) { return null; }
        }

        static void Send(HttpListenerContext c, string encoded, string requestId, bool replay) {
            var reply = JObject.Parse(encoded);
            int code = (int)reply["code"];
            byte[] bytes = Encoding.UTF8.GetBytes(encoded);
            c.Response.StatusCode = code >= 400 && code <= 599 ? code : 200;
            if (code == 429 || code == 503) c.Response.Headers["Retry-After"] = "2";
            c.Response.Headers["X-Ice-Request-Id"] = requestId;
            if (replay) c.Response.Headers["X-Ice-Replay"] = "1";
            c.Response.ContentType = "application/json; charset=utf-8"; c.Response.ContentLength64 = bytes.Length;
            c.Response.OutputStream.Write(bytes, 0, bytes.Length); c.Response.Close();
        }

        Dictionary<string, object> Dispatch(string op, Body body) {
            switch (op) {
                case "account": return AccountAction(body);
                case "buy_product":
                    // The stand-in takes no payment: every order stays unpaid.
                    throw new Refusal(402, "订单未支付。", "PAYMENT_REQUIRED");
                case "launcher":
                    // The multi-instance licence: the stand-in grants no lease.
                    throw new Refusal(403, "多开授权不可用。", "MULTI_LEASE_REJECTED");
                case "extraction": return ExtractionAction(Auth(body), body);
                case "match": return MatchAction(Auth(body), body);
                case "market": return MarketAction(Auth(body), body);
                case "identity": return IdentityAction(Auth(body), body);
                case "support": return SupportAction(Auth(body), body);
                case "poll": return PollAction(Auth(body), body);
                case "party": return PartyAction(Auth(body), body);
                case "room": return RoomAction(Auth(body), body);
                case "worker": return WorkerAction(body);
                default: throw new Refusal(404, "不支持的服务操作。", "NOT_FOUND");
            }
        }

        Dictionary<string, object> PollAction(Session session, Body body) {
            var account = session.Account;
            return Ok("revision", account.Revision, "changed", account.Revision != body.revision, "username", account.Username, "profile", Profile(account));
        }

        readonly List<Dictionary<string, object>> supportTickets = new List<Dictionary<string, object>>();
        Dictionary<string, object> SupportAction(Session session, Body body) {
            // "state": the player's own tickets, as IceSupportPanel reads them when it opens.
            if (body.action == "state") return Ok("tickets", Encode(supportTickets.Where(t => (int)t["playerId"] == session.Account.PublicId).ToArray()));
            if (string.IsNullOrWhiteSpace(body.message) || body.message.Length > 4000) throw new Refusal(400, "请填写问题描述。", "INVALID_REQUEST");
            var ticket = new Dictionary<string, object> { { "id", supportTickets.Count + 1 }, { "playerId", session.Account.PublicId }, { "category", body.category ?? "" },
                { "subject", body.subject ?? "" }, { "message", body.message }, { "createdAt", Clock() } };
            supportTickets.Add(ticket);
            Log("IceService: support ticket " + ticket["id"] + " from " + session.Account.Username + ": " + body.subject);
            return Ok("message", "已提交，客服会通过邮箱回复。", "ticketId", ticket["id"]);
        }
    }
}
