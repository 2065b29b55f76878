/*
 * Checks the launcher's rules by driving Updater, GameNetworkRoute and DesktopLocale directly,
 * with Site serving feeds and service routes on loopback. Run starts the real window. Expected
 * messages are written as source strings and passed through En, so each assertion compares against
 * the English text the launcher would show. Most tests build a fresh Site and Updater inside using
 * blocks. The locale test changes process-wide state and puts English back when it ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using RalriZo;
using Xunit;

namespace Launcher.Tests {
    /// <summary>The rules the launcher jobs rest on.</summary>
    public class RuleTests {
        /// <summary>
        /// Passes the source string and the "en" locale to Run.Catalog, so expectations follow the
        /// English catalog rather than fixed English literals.
        /// </summary>
        static string En(string source) => Run.Catalog(source, "en");

        /// <summary>
        /// Runs one update against the site's root and requires it to end in a
        /// LauncherNetworkException. It hands that exception to check and returns every network
        /// diagnostic the updater raised, in the order they came.
        /// </summary>
        static List<LauncherNetworkEvent> UpdateFails(Site site, Action<LauncherNetworkException> check) {
            var events = new List<LauncherNetworkEvent>();
            using (var updater = new Updater(site.Root)) {
                updater.NetworkDiagnostic = events.Add;
                check(Assert.Throws<LauncherNetworkException>(() => updater.Update(CancellationToken.None)));
            }
            return events;
        }

        [Fact]
        public void Envelope_RefusedUnlessCompleteAndSignedByPublisher() {
            // A null envelope gets the same size message as an oversized one, so a missing body is
            // not reported separately.
            Assert.Equal(En("版本记录过大。"), Assert.Throws<InvalidDataException>(() => Updater.VerifyManifestEnvelope(null)).Message);
            // 8388609 is 8 MiB plus one byte, the smallest size past the cap.
            Assert.Equal(En("版本记录过大。"), Assert.Throws<InvalidDataException>(() => Updater.VerifyManifestEnvelope(new byte[8388609])).Message);
            // A body with a payload but no other envelope fields is reported as incomplete before
            // any signature work.
            Assert.Equal(En("更新清单不完整。"), Assert.Throws<InvalidDataException>(() => Updater.VerifyManifestEnvelope(Encoding.UTF8.GetBytes("{\"payload\":\"e30=\"}"))).Message);
            // A complete envelope built by the test site still fails on its signature, so a
            // well-formed envelope alone is not enough.
            Assert.Equal(En("更新签名校验失败，已保留当前版本。"), Assert.Throws<InvalidDataException>(() => Updater.VerifyManifestEnvelope(Encoding.UTF8.GetBytes(Site.Envelope(Site.Release("https://ice.example"))))).Message);
        }

        [Theory]
        [InlineData("https://ice.example/feed/manifest.json", true)]
        [InlineData("http://127.0.0.1:18765/feed", true)]
        [InlineData("http://localhost/x", true)]
        [InlineData("http://ice.example/feed", false)]
        [InlineData("https://user:pw@ice.example/", false)]
        [InlineData("https://ice.example/#top", false)]
        [InlineData("https://ice.example/a b", false)]
        [InlineData("ftp://127.0.0.1/", false)]
        [InlineData("", false)]
        public void ServiceUrls_HttpsOrLoopbackOnly(string url, bool accepted) {
            // Record.Exception captures the failure instead of throwing, so one body checks both
            // outcomes; a refusal must be exactly InvalidDataException.
            var error = Record.Exception(() => Updater.ValidateUrl(url));
            if (accepted) Assert.Null(error); else Assert.Equal(En("服务地址无效：公网连接必须使用 HTTPS。"), Assert.IsType<InvalidDataException>(error).Message);
        }

        [Fact]
        public void Paths_OutsideRootOrThroughLinksAreRefused() {
            using (var site = new Site()) {
                // A sibling of the root, so it lies outside the game directory without any link
                // involved.
                string elsewhere = Path.Combine(site.Dir, "root2", "versions", "1");
                Directory.CreateDirectory(elsewhere);
                string link = Path.Combine(site.Root, "versions", "linked");
                Directory.CreateDirectory(Path.GetDirectoryName(link));
                // Creates a symbolic link inside versions that points outside the root; this needs
                // an ln command on the test machine.
                Process.Start("ln", "-s \"" + elsewhere + "\" \"" + link + "\"").WaitForExit();
                using (var updater = new Updater(site.Root)) {
                    // Setting ready and readyDirectory directly skips the update, so Launch goes
                    // straight to its path checks.
                    updater.ready = new Release { gameServiceUrl = site.Service.Url, entrypoint = "Game/IcePcTest.exe" };
                    // The plain outside path and the link get different messages, so link
                    // detection is a separate check from the containment check.
                    foreach (var (directory, message) in new[] { (elsewhere, "文件路径超出游戏目录。"), (link, "游戏目录不能包含链接或目录重定向。") }) {
                        updater.readyDirectory = directory;
                        Assert.Equal(En(message), Assert.Throws<InvalidDataException>(() => updater.Launch(CancellationToken.None)).Message);
                    }
                }
                foreach (var (directory, message) in new[] { ("versions/../../x", "更新清单包含无效文件路径。"), ("cache/x", "当前版本目录无效。") }) {
                    // Each case overwrites current.json and builds a new Updater, so Inspect reads
                    // the recorded directory fresh each time.
                    File.WriteAllText(Path.Combine(site.Root, "current.json"), "{\"version\":\"1.0.0\",\"directory\":\"" + directory + "\",\"sequence\":1}");
                    using (var updater = new Updater(site.Root))
                        Assert.Equal(En(message), Assert.Throws<InvalidDataException>(() => updater.Inspect(CancellationToken.None)).Message);
                }
            }
        }

        /// <summary>
        /// Auth failures, 404, proxy authentication, a gzip-encoded body and an oversized announced
        /// length must each fail at once as non-retryable.
        /// </summary>
        [Theory]
        [InlineData(401, "NETWORK_ACCESS_DENIED", null)]
        [InlineData(403, "NETWORK_ACCESS_DENIED", null)]
        [InlineData(404, "NETWORK_RESPONSE", null)]
        [InlineData(407, "NETWORK_PROXY_AUTH", null)]
        [InlineData(200, "NETWORK_RESPONSE", "gzip")]
        [InlineData(200, "NETWORK_RESPONSE", "oversize")]
        public void NetworkFailures_NotWorthRetrying_AreClassifiedOnFirstAttempt(int status, string code, string variant) {
            using (var site = new Site()) {
                site.Service.Routes["/feed/manifest.json"] = c => {
                    c.Response.StatusCode = status;
                    if (variant == "gzip") c.Response.Headers["Content-Encoding"] = "gzip";
                    // The manifest is capped at 8 MiB; an announced length past it is refused unread.
                    if (variant == "oversize") { c.Response.ContentLength64 = 8388609; c.Response.OutputStream.Write(new byte[1], 0, 1); c.Response.Abort(); } else c.Response.Close();
                };
                // Exactly one event with the expected code proves no second attempt was made.
                var events = UpdateFails(site, e => { Assert.Equal(code, e.Code); Assert.False(e.Retryable); });
                Assert.Equal(new[] { code }, events.Select(e => e.Code));
                // The host is reported as "loopback" rather than the literal address.
                Assert.Equal("loopback", events[0].Host);
            }
        }

        [Fact]
        public void Window_NetworkFailureShowsConnectionTitleAndReconnect() {
            using (var site = new Site()) {
                site.Service.Routes["/feed/manifest.json"] = c => { c.Response.StatusCode = 403; c.Response.Close(); };
                // Starts the launcher against the site root. Run.Window then waits for a visible
                // form whose errorTitle field has been filled.
                var main = Run.Main("--root", site.Root);
                var form = Run.Window(f => f.Visible && Run.Field(f, "errorTitle") != "");
                Assert.Equal(En("连接暂时中断"), Run.Field(form, "errorTitle"));
                Assert.Equal(En("检查网络后重试，已下载的内容会保留。"), Run.Field(form, "errorHelp"));
                Assert.True(Run.Button(form, En("重新连接")).Visible);
                var exit = Run.Button(form, En("暂时退出"));
                // The click runs through Run.On so it happens on the form's thread. The launcher
                // must then exit with code 0.
                Run.On(form, () => { exit.PerformClick(); return 0; });
                Assert.Equal(0, Run.Exit(main));
            }
        }

        [Fact]
        public void NetworkFailures_NothingListening_IsConnectAfterThreeAttempts() {
            using (var site = new Site()) {
                // The config points at a loopback port from Site.FreePort, so every connection
                // attempt is refused.
                site.WriteConfig("http://127.0.0.1:" + Site.FreePort() + "/feed/manifest.json");
                var events = UpdateFails(site, e => Assert.Equal(En("The service could not be reached. Check your connection or system proxy and retry."), e.Message));
                // Three connect failures numbered 1 to 3, each retryable, come before the
                // exception, so the retry limit is three attempts.
                Assert.Equal(new[] { "NETWORK_CONNECT|1", "NETWORK_CONNECT|2", "NETWORK_CONNECT|3" }, events.Select(e => e.Code + "|" + e.Attempt));
                Assert.All(events, e => Assert.True(e.Retryable));
            }
        }

        [Fact]
        public void NetworkFailures_503IsRetriedAfterItsRetryAfter() {
            using (var site = new Site()) {
                // The service answers 503 once, with a Retry-After of 2 seconds.
                site.Service.Unavailable = 1; site.Service.RetryAfterSeconds = 2;
                var events = new List<LauncherNetworkEvent>(); var clock = Stopwatch.StartNew();
                using (var updater = new Updater(site.Root)) {
                    updater.NetworkDiagnostic = events.Add;
                    // Reaching the signature failure shows the second request got the manifest
                    // through.
                    Assert.Equal(En("更新签名校验失败，已保留当前版本。"), Assert.Throws<InvalidDataException>(() => updater.Update(CancellationToken.None)).Message);
                }
                Assert.True(clock.ElapsedMilliseconds >= 2000, "Retry-After 2 s outweighs the 1 s fixed delay");
                // The 503 attempt is logged as retryable, and the second attempt as OK with status
                // 200.
                Assert.Equal(new[] { "NETWORK_SERVER|503|True|1", "OK|200|False|2" }, events.Select(e => e.Code + "|" + e.HttpStatus + "|" + e.Retryable + "|" + e.Attempt));
            }
        }

        /// <summary>
        /// The cases cover battleConfigured false, ok sent as the string "true" instead of a
        /// boolean, and data missing entirely. All three are refused as maintenance with an
        /// IOException.
        /// </summary>
        [Theory]
        [InlineData("{\"ok\":true,\"data\":{\"battleConfigured\":false}}")]
        [InlineData("{\"ok\":\"true\",\"data\":{\"battleConfigured\":true}}")]
        [InlineData("{\"ok\":true}")]
        public void Launch_RefusedUnlessServiceReadyForBattle(string status) {
            using (var site = new Site()) {
                site.Service.Routes["/api/auth/status"] = c => { var b = Encoding.UTF8.GetBytes(status); c.Response.OutputStream.Write(b, 0, b.Length); c.Response.Close(); };
                using (var updater = new Updater(site.Root)) {
                    updater.ready = new Release { gameServiceUrl = site.Service.Url, entrypoint = "Game/IcePcTest.exe" };
                    updater.readyDirectory = Path.Combine(site.Root, "versions", "1");
                    Assert.Equal(En("游戏服务器正在维护，请稍后重试。"), Assert.Throws<IOException>(() => updater.Launch(CancellationToken.None)).Message);
                }
            }
        }

        [Fact]
        public void NetworkRoute_NamesTheProxyTheLauncherUsesWithoutCredentials() {
            var info = new ProcessStartInfo("game");
            // The proxy URI carries credentials and a path, and the origin has a non-default port.
            GameNetworkRoute.Apply(info, "https://ice.example:8443/api", new WebProxy("http://user:pw@proxy.example:3128/path"));
            // The origin keeps the 8443 port but drops the path. The proxy is named by scheme,
            // host and port with a trailing slash, and its user, password and path are removed.
            Assert.Equal(new[] { "https://ice.example:8443", "system-http", "http://proxy.example:3128/" }, new[] { "ORIGIN", "PROXY_MODE", "PROXY" }.Select(n => info.EnvironmentVariables["ICE_NETWORK_" + n]));
            // The bypass list is a regular expression that matches the service host, so the route
            // must report direct with an empty PROXY.
            GameNetworkRoute.Apply(info, "https://ice.example/", new WebProxy("http://proxy.example:3128", true, new[] { "ice\\.example" }));
            Assert.Equal(new[] { "https://ice.example", "direct", "" }, new[] { "ORIGIN", "PROXY_MODE", "PROXY" }.Select(n => info.EnvironmentVariables["ICE_NETWORK_" + n]));
        }

        [Fact]
        public void Locale_UnsupportedCodesKeepThePreviousAndUnknownTextPassesThrough() {
            try {
                // "/lang=ja" selects Japanese. The unsupported "de" and the empty value that
                // follow leave it at "ja".
                DesktopLocale.Initialize(new[] { "/lang=ja", "--language=de", "--language=" });
                Assert.Equal("ja", DesktopLocale.Locale);
                // Known text is translated while the trailing " 1.2.3" is kept unchanged.
                Assert.Equal(Run.Catalog("重新检查", "ja") + " 1.2.3", DesktopLocale.T("重新检查 1.2.3"));
                Assert.Equal("", DesktopLocale.T(null));
            } finally { DesktopLocale.Set("en"); }
        }
    }
}
