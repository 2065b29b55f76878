/*
 * Exercises each launcher mode from Program.Main: headless runs directly, windowed runs through
 * Run.Main, and a separate mono process where HOME has to differ. Every test builds its own Site,
 * so each has a private feed and service, and most read the outcome from the JSON report the
 * launcher writes. Expected texts come from Run.Catalog in the locale the run asked for. The
 * default manifest is refused at signature checking, so update runs end in refusal, and launching
 * is reached by filling the updater's public fields instead.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RalriZo;
using Xunit;

namespace Launcher.Tests {
    /// <summary>One test per launcher job, each from the program's own start.</summary>
    public class JobTests {
        /// <summary>
        /// The catalogue's source key for the refusal message, translated per locale by
        /// Run.Catalog.
        /// </summary>
        const string SignatureRefused = "更新签名校验失败，已保留当前版本。";

        [Fact] // headless update
        public void HeadlessUpdate_RefusesManifestNotSignedByPublisher() {
            using (var site = new Site()) {
                // Exit code 1, ok false and no versions folder: a refused manifest leaves nothing
                // installed.
                Assert.Equal(1, Program.Main(new[] { "--headless-update", "--root", site.Root, "--report", site.ReportPath }));
                var report = site.Report();
                Assert.False((bool)report["ok"]);
                Assert.Equal(Run.Catalog(SignatureRefused, "en"), report["error"]);
                Assert.False(Directory.Exists(Path.Combine(site.Root, "versions")));
            }
        }

        [Fact] // headless inspect
        public void Inspect_NamesEachMissingPiece() {
            // Three states in one site: a config but no game, a plain-HTTP feed on a non-local
            // host, and no config at all, whose error must name the missing file.
            using (var site = new Site()) {
                Assert.Equal(1, Program.Main(new[] { "--inspect", "--root", site.Root, "--report", site.ReportPath }));
                Assert.Equal(Run.Catalog("尚未安装游戏。", "en"), site.Report()["error"]);
                site.WriteConfig("http://ice.example/feed/manifest.json");
                Assert.Equal(1, Program.Main(new[] { "--inspect", "--root", site.Root, "--report", site.ReportPath }));
                Assert.Equal(Run.Catalog("服务地址无效：公网连接必须使用 HTTPS。", "en"), site.Report()["error"]);
                File.Delete(Path.Combine(site.Root, "launcher-config.json"));
                Assert.Equal(1, Program.Main(new[] { "--inspect", "--root", site.Root, "--report", site.ReportPath }));
                Assert.Contains("launcher-config.json", (string)site.Report()["error"]);
            }
        }

        [Fact] // network failures classified, retried and reported
        public void HeadlessUpdate_ReportsServiceOutageInChosenLanguage() {
            using (var site = new Site()) {
                // Unavailable counts down as requests are refused, so ending below 98 means the
                // launcher retried at least twice after the first refusal before it reported the
                // outage.
                site.Service.Unavailable = 100; site.Service.RetryAfterSeconds = 1;
                Assert.Equal(1, Program.Main(new[] { "--headless-update", "--root", site.Root, "--report", site.ReportPath, "--language=fr" }));
                Assert.Equal(Run.Catalog("The service is temporarily unavailable. Please retry shortly.", "fr"), site.Report()["error"]);
                Assert.True(site.Service.Unavailable < 100 - 2);
            }
        }

        [Fact] // window: error title and help by kind, Retry runs again, Escape closes
        public void Window_ShowsErrorKind_RetriesAndClosesOnEscape() {
            using (var site = new Site()) {
                // With no mode flag the launcher opens its window and runs an update, which fails
                // at the signature check and fills errorTitle.
                var main = Run.Main("--root", site.Root, "--report", site.ReportPath);
                var form = Run.Window(f => f.Visible && Run.Field(f, "errorTitle") != "");
                Assert.EndsWith(Run.Catalog("更新尚未通过校验", "en"), Run.On(form, () => form.Text));
                Assert.Equal(Run.Catalog("为保证文件完整，校验通过后才会启动游戏。", "en"), Run.Field(form, "errorHelp"));
                // windowShown in the report records that the window actually appeared.
                Assert.True((bool)site.Report()["windowShown"]);
                // A drag on the top band goes through user32 (libwin32stub.so by the exe's dllmap).
                Run.On(form, () => { typeof(Control).GetMethod("OnMouseDown", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(form, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 20, 0) }); return 0; });
                // The report is deleted so that its reappearance shows the retry has run.
                File.Delete(site.ReportPath);
                var retry = Run.Button(form, Run.Catalog("重新检查", "en"));
                Run.On(form, () => { retry.PerformClick(); return 0; });
                // Waits up to 200 × 50 ms for the retried update's report.
                for (int i = 0; i < 200 && !File.Exists(site.ReportPath); i++) Thread.Sleep(50);
                Assert.False((bool)site.Report()["ok"]);
                // Retry becomes visible again only once the second attempt has failed.
                Run.Window(f => retry.Visible);
                Run.Key(form, Keys.Escape);
                // Escape closes the window, and Main returns 0 even though the update failed.
                Assert.Equal(0, Run.Exit(main));
            }
        }

        [Fact] // window: closing while the update waits on the network cancels it and ends the program
        public void Window_CloseDuringUpdate_CancelsSafely() {
            using (var site = new Site()) {
                // A 10 s retry hint keeps the update waiting on the network while the window is
                // closed.
                site.Service.Unavailable = 100; site.Service.RetryAfterSeconds = 10;
                var main = Run.Main("--root", site.Root, "--report", site.ReportPath);
                var form = Run.Window(f => f.Visible);
                // An empty errorTitle confirms that the update is still running and has not failed
                // yet.
                Assert.Equal("", Run.Field(form, "errorTitle"));
                var clock = Stopwatch.StartNew();
                Run.On(form, () => { Run.Button(form, "×").PerformClick(); return 0; });
                Assert.Equal(0, Run.Exit(main));
                // Closing has to cancel the wait rather than sit out the 10 s hint; 5 s is the
                // bound.
                Assert.True(clock.ElapsedMilliseconds < 5000);
                // A cancelled update writes neither a report nor a versions folder.
                Assert.False(File.Exists(site.ReportPath));
                Assert.False(Directory.Exists(Path.Combine(site.Root, "versions")));
            }
        }

        [Fact] // message window and language (--language): capped text, every shown string in French
        public void ShowError_ShowsMessageInChosenLanguageAndExitCloses() {
            using (var site = new Site()) {
                // 1300 characters, more than the 1200 kept in the report, so the cap shows in the
                // report's length.
                string text = new string('x', 1300);
                var main = Run.Main("--root", site.Root, "--report", site.ReportPath, "--show-error", text, "--language=fr");
                var form = Run.Window(f => f.Visible);
                Assert.EndsWith(Run.Catalog("启动尚未完成", "fr"), Run.On(form, () => form.Text));
                // The title starts with the product name and ends with the message heading, both
                // in French.
                Assert.StartsWith(Run.Catalog("冰雪大作战", "fr"), Run.On(form, () => form.Text));
                Assert.Equal(1200, ((string)site.Report()["error"]).Length);
                var exit = Run.Button(form, Run.Catalog("知道了", "fr"));
                // The button's visible text and its accessible name differ, and both are
                // translated.
                Assert.Equal(Run.Catalog("退出", "fr"), exit.AccessibleName);
                Run.On(form, () => { exit.PerformClick(); return 0; });
                Assert.Equal(0, Run.Exit(main));
            }
        }

        [Fact] // language: /LANG= and the registry value (Mono keeps HKCU in files under $HOME/.mono/registry)
        public void Language_FromLangFlagAndRegistry() {
            using (var site = new Site()) {
                // /LANG=ja can be tested in process; the registry case needs a child process
                // because HOME must point at a private Mono registry.
                Assert.Equal(1, Program.Main(new[] { "--inspect", "--root", site.Root, "--report", site.ReportPath, "/LANG=ja" }));
                Assert.Equal(Run.Catalog("尚未安装游戏。", "ja"), site.Report()["error"]);
                string values = Path.Combine(site.Dir, "home", ".mono", "registry", "CurrentUser", "software", "iceclash");
                Directory.CreateDirectory(values);
                // values.xml gives UiLanguage the value ko for the child's HOME.
                File.WriteAllText(Path.Combine(values, "values.xml"), "<values><value name=\"UiLanguage\" type=\"string\">ko</value></values>");
                // With no flag the child must take ko from the registry; an explicit --language=es
                // must win over it.
                foreach (var (flag, locale) in new[] { ("", "ko"), ("--language=es", "es") }) {
                    var info = new ProcessStartInfo("mono", "\"" + typeof(Program).Assembly.Location + "\" --inspect --root \"" + site.Root + "\" --report \"" + site.ReportPath + "\" " + flag) { UseShellExecute = false };
                    info.EnvironmentVariables["HOME"] = Path.Combine(site.Dir, "home");
                    // Exit code 1 is the inspect refusal for a root with no game installed.
                    using (var child = Process.Start(info)) { Assert.True(child.WaitForExit(20000)); Assert.Equal(1, child.ExitCode); }
                    Assert.Equal(Run.Catalog("尚未安装游戏。", locale), site.Report()["error"]);
                }
            }
        }

        [Fact] // argument checks
        public void Arguments_RefuseOtherInstanceCountsAndMissingValues() {
            using (var site = new Site()) {
                // --instances 2 is refused with the multi-instance message before any update work.
                Assert.Equal(1, Program.Main(new[] { "--headless-update", "--root", site.Root, "--instances", "2", "--report", site.ReportPath }));
                Assert.Equal(Run.Catalog("Multi-instance access requires an authorized tool.", "en"), site.Report()["error"]);
                // --root as the last argument, with no value after it, gives the
                // incomplete-arguments message.
                Assert.Equal(1, Program.Main(new[] { "--inspect", "--report", site.ReportPath, "--root" }));
                Assert.Equal(Run.Catalog("启动参数不完整，请使用桌面游戏图标重新启动。", "en"), site.Report()["error"]);
            }
        }

        [Fact] // window: launch, reached through the public ready/readyDirectory (no release can be verified here)
        public void Launch_StartsGameWithServiceUrlAndNetworkRoute() {
            using (var site = new Site()) {
                string game = Path.Combine(site.Root, "versions", "1.0.0-test", "Game");
                Directory.CreateDirectory(game);
                // Compiles a probe game that writes its arguments joined by | and four environment
                // variables into probe.txt, relative to its working directory, which must
                // therefore be the Game folder.
                var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(game, "IcePcTest.exe") },
                    "class Probe { static void Main(string[] a) { System.Func<string, string> e = System.Environment.GetEnvironmentVariable; System.IO.File.WriteAllLines(\"probe.txt\", new[] { string.Join(\"|\", a), e(\"ICE_NETWORK_ORIGIN\"), e(\"ICE_NETWORK_PROXY_MODE\"), e(\"ICE_NETWORK_PROXY\") ?? \"\", e(\"LUA_PATH\") }); } }");
                Assert.Empty(compiled.Errors);
                string service = site.Service.Url.TrimEnd('/');
                using (var updater = new Updater(site.Root)) {
                    // ready and readyDirectory are set by hand to what a verified update would
                    // leave, so Launch runs without any feed.
                    updater.ready = new Release { schema = 1, version = "1.0.0", sequence = 1, gameServiceUrl = service, entrypoint = "Game/IcePcTest.exe" };
                    updater.readyDirectory = Path.Combine(site.Root, "versions", "1.0.0-test");
                    using (var process = updater.Launch(CancellationToken.None)) Assert.True(process.WaitForExit(20000));
                }
                var probe = File.ReadAllLines(Path.Combine(game, "probe.txt"));
                // The game gets --ice-account-service with the service URL, an origin equal to it,
                // proxy mode direct, an empty proxy value and LUA_PATH ./?.lua.
                Assert.Equal(new[] { "--ice-account-service|" + service, service, "direct", "", "./?.lua" }, probe);
            }
        }
    }
}
