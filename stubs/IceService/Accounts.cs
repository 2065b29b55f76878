// Stand-in for the game's account server: POST /api/game/account with the actions IceAccountForms
// and IcePcSecurity send (request_register, finish_register, login, refresh, heartbeat, disconnect,
// logout, request_reset, finish_reset). The e-mail a real server would send is written to stdout.
// One session per account: a new sign-in replaces the old one (SESSION_REPLACED); a refresh token
// is used once and rotated (SESSION_ROTATED); a token unused for SessionSeconds expires.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IceService {
    public sealed class Account {
        public string Username, Email, DisplayName, PasswordHash, Salt;
        public int PublicId, Revision = 1, Experience, Cup = 1000;
        public int Level { get { return 1 + Experience / 200; } }
        public ExtractionState Extraction;
        public Market Market = new Market();
    }
    public sealed class Session {
        public string Token, Refresh, Ended; public Account Account; public double LastSeen;
    }
    sealed class Challenge {
        public string Id, Kind, Email, Code; public double ExpiresAt; public int Attempts; public bool Used;
    }

    public sealed partial class Game {
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
        readonly Dictionary<string, Session> refreshTokens = new Dictionary<string, Session>();
        readonly Dictionary<string, Challenge> challenges = new Dictionary<string, Challenge>();
        readonly Dictionary<string, List<double>> failures = new Dictionary<string, List<double>>(StringComparer.OrdinalIgnoreCase);
        int nextPublicId = 100001;

        public Account FindAccount(string username) { Account account; return accounts.TryGetValue(username ?? "", out account) ? account : null; }
        Account ByPublicId(int id) { return accounts.Values.FirstOrDefault(v => v.PublicId == id); }
        Account ByEmail(string email) { return accounts.Values.FirstOrDefault(v => string.Equals(v.Email, (email ?? "").Trim(), StringComparison.OrdinalIgnoreCase)); }

        /// <summary>The session behind a request's token, or the 401 the client turns into a return to sign-in.</summary>
        Session Auth(Body body) {
            Session session;
            if (string.IsNullOrEmpty(body.token) || !sessions.TryGetValue(body.token, out session)) throw new Refusal(401, "登录已失效，请重新登录。", "SESSION_EXPIRED");
            if (session.Ended != null) throw new Refusal(401, session.Ended == "SESSION_REPLACED" ? "账号已在其他设备登录。" : "登录已失效，请重新登录。", session.Ended);
            if (Clock() - session.LastSeen > SessionSeconds) { session.Ended = "SESSION_EXPIRED"; throw new Refusal(401, "登录已失效，请重新登录。", "SESSION_EXPIRED"); }
            session.LastSeen = Clock();
            return session;
        }

        string Profile(Account account) {
            return Encode(new { username = account.Username, displayName = account.DisplayName, publicId = account.PublicId, level = account.Level,
                experience = account.Experience, cup = account.Cup, gold = account.Extraction.gold, revision = account.Revision });
        }

        Dictionary<string, object> SignedIn(Account account, string message) {
            // One session per account: the previous one is ended and its refresh token dropped.
            foreach (var old in sessions.Values.Where(v => v.Account == account && v.Ended == null)) { old.Ended = "SESSION_REPLACED"; refreshTokens.Remove(old.Refresh ?? ""); }
            var session = new Session { Token = NewId(), Refresh = NewId() + NewId(), Account = account, LastSeen = Clock() };
            sessions[session.Token] = session; refreshTokens[session.Refresh] = session;
            return Ok("message", message, "token", session.Token, "refreshToken", session.Refresh, "username", account.Username,
                "displayName", account.DisplayName, "publicId", account.PublicId, "revision", account.Revision, "profile", Profile(account));
        }

        /// <summary>An account provisioned at start (--account name:password), as a test environment's QA accounts are.</summary>
        public void AddAccount(string username, string password) {
            lock (gate) {
                CheckPassword(password);
                var account = new Account { Username = username, Email = username + "@qa.local", DisplayName = username, PublicId = nextPublicId++, Salt = NewId(), Extraction = NewExtraction() };
                account.PasswordHash = PasswordHash(account, password);
                accounts[username] = account;
            }
        }

        static void CheckPassword(string password) {
            if (password == null || password.Length < 10 || password.Length > 128) throw new Refusal(400, "新密码需为 10–128 个字符。", "PASSWORD_INVALID");
        }
        string PasswordHash(Account account, string password) { return Hash(account.Salt + ":" + password); }

        Challenge IssueCode(string kind, string email, bool deliver) {
            var challenge = new Challenge { Id = NewId(), Kind = kind, Email = email, Code = NewCode(), ExpiresAt = Clock() + 600 };
            challenges[challenge.Id] = challenge;
            // Stand-in for the e-mail: the code goes to the service's log.
            if (deliver) Log("IceService: mail to " + email + ": " + kind + " code " + challenge.Code + " (challenge " + challenge.Id + ")");
            return challenge;
        }

        void UseCode(string kind, Body body) {
            Challenge challenge;
            if (string.IsNullOrEmpty(body.challengeId) || !challenges.TryGetValue(body.challengeId, out challenge) || challenge.Kind != kind
                || !string.Equals(challenge.Email, (body.email ?? "").Trim(), StringComparison.OrdinalIgnoreCase))
                throw new Refusal(400, "请先为该邮箱获取验证码。", "CHALLENGE_INVALID");
            if (challenge.Used) throw new Refusal(409, "验证码已使用，请重新获取。", "CODE_USED");
            if (Clock() > challenge.ExpiresAt) throw new Refusal(410, "验证码已过期，请重新获取。", "CODE_EXPIRED");
            if (++challenge.Attempts > 5) throw new Refusal(429, "尝试次数过多，请重新获取验证码。", "CODE_ATTEMPTS");
            if (challenge.Code != (body.code ?? "").Trim()) throw new Refusal(400, "验证码错误。", "CODE_INVALID");
            challenge.Used = true;
        }

        void CountFailure(string identifier) {
            List<double> list;
            if (!failures.TryGetValue(identifier, out list)) failures[identifier] = list = new List<double>();
            list.Add(Clock());
        }

        Dictionary<string, object> AccountAction(Body body) {
            switch (body.action) {
                case "request_register": {
                    string email = (body.email ?? "").Trim();
                    if (!Regex.IsMatch(email, @"\A[^@\s]+@[^@\s]+\.[^@\s]+\z") || email.Length > 254) throw new Refusal(400, "邮箱格式无效。", "EMAIL_INVALID");
                    if (ByEmail(email) != null) throw new Refusal(409, "该邮箱已注册，请直接登录或找回密码。", "EMAIL_TAKEN");
                    var challenge = IssueCode("register", email, true);
                    return Ok("message", "验证码已发送到邮箱。", "challengeId", challenge.Id);
                }
                case "finish_register": {
                    CheckPassword(body.password);
                    UseCode("register", body);
                    string email = body.email.Trim();
                    if (ByEmail(email) != null) throw new Refusal(409, "该邮箱已注册，请直接登录或找回密码。", "EMAIL_TAKEN");
                    string name = email.Substring(0, email.IndexOf('@'));
                    string username = name; for (int n = 2; accounts.ContainsKey(username); n++) username = name + n;
                    var account = new Account { Username = username, Email = email, DisplayName = username, PublicId = nextPublicId++, Salt = NewId() };
                    account.PasswordHash = PasswordHash(account, body.password);
                    account.Extraction = NewExtraction();
                    accounts[username] = account;
                    Log("IceService: registered " + username + " (" + email + ") publicId " + account.PublicId);
                    return SignedIn(account, "注册成功。");
                }
                case "login": {
                    string identifier = (body.identifier ?? body.username ?? "").Trim();
                    List<double> recent;
                    double now = Clock();
                    // Five wrong passwords within five minutes hold further tries for a minute.
                    if (failures.TryGetValue(identifier, out recent) && recent.Count(t => now - t < 300) >= 5 && now - recent.Last() < 60) {
                        throw new Refusal(429, "尝试次数过多，请稍后再试。", "LOGIN_RATE_LIMIT");
                    }
                    var account = identifier.Contains("@") ? ByEmail(identifier) : FindAccount(identifier);
                    // Unknown account and wrong password give the same answer.
                    if (account == null || account.PasswordHash != PasswordHash(account, body.password ?? "")) {
                        CountFailure(identifier);
                        throw new Refusal(401, "账号或密码错误。", "CREDENTIALS_INVALID");
                    }
                    failures.Remove(identifier);
                    return SignedIn(account, "登录成功。");
                }
                case "refresh": {
                    Session old;
                    if (string.IsNullOrEmpty(body.refreshToken) || !refreshTokens.TryGetValue(body.refreshToken, out old))
                        throw new Refusal(401, "登录已失效，请重新登录。", sessions.Values.Any(v => v.Refresh == body.refreshToken) ? "SESSION_ROTATED" : "SESSION_EXPIRED");
                    refreshTokens.Remove(body.refreshToken);
                    return SignedIn(old.Account, "已恢复登录。");
                }
                case "heartbeat": {
                    var session = Auth(body);
                    return Ok("username", session.Account.Username, "revision", session.Account.Revision, "serverTimeMs", ((long)(Clock() * 1000)).ToString());
                }
                case "disconnect": {
                    // The game is closing: the access token ends, the remembered refresh token stays.
                    Session session;
                    if (!string.IsNullOrEmpty(body.token) && sessions.TryGetValue(body.token, out session) && session.Ended == null) session.Ended = "SESSION_DISCONNECTED";
                    return Ok();
                }
                case "logout": {
                    Session session;
                    if (!string.IsNullOrEmpty(body.token) && sessions.TryGetValue(body.token, out session)) { session.Ended = "SESSION_LOGGED_OUT"; refreshTokens.Remove(session.Refresh ?? ""); }
                    if (!string.IsNullOrEmpty(body.refreshToken)) refreshTokens.Remove(body.refreshToken);
                    return Ok("message", "已退出登录。");
                }
                case "request_reset": {
                    string email = (body.email ?? "").Trim();
                    if (!Regex.IsMatch(email, @"\A[^@\s]+@[^@\s]+\.[^@\s]+\z")) throw new Refusal(400, "邮箱格式无效。", "EMAIL_INVALID");
                    // The answer is the same whether the e-mail is registered; only a registered one gets a code.
                    var challenge = IssueCode("reset", email, ByEmail(email) != null);
                    return Ok("message", "如果该邮箱已注册，验证码已发送。", "challengeId", challenge.Id);
                }
                case "finish_reset": {
                    CheckPassword(body.password);
                    var account = ByEmail(body.email);
                    if (account == null) throw new Refusal(400, "验证码错误。", "CODE_INVALID");
                    UseCode("reset", body);
                    account.PasswordHash = PasswordHash(account, body.password);
                    // Every session and remembered sign-in of the account is revoked.
                    foreach (var session in sessions.Values.Where(v => v.Account == account && v.Ended == null)) { session.Ended = "SESSION_REVOKED"; refreshTokens.Remove(session.Refresh ?? ""); }
                    return Ok("message", "密码已重置，请使用新密码登录。");
                }
                default: throw new Refusal(400, "不支持的账号操作。", "INVALID_REQUEST");
            }
        }
    }
}
