/*
 * Shared fixtures for the launcher tests. Site builds a temp root holding launcher-config.json and
 * a feed folder with a manifest envelope, starts IceService.Service on a free loopback port, and
 * tears everything down afterwards. Run reads translations from the launcher's embedded catalogue,
 * runs windowed Program.Main calls one at a time on a dedicated STA thread, and drives the
 * resulting LauncherWindow only through Invoke, so the xUnit thread never touches its controls
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using RalriZo;
using Xunit;

// DesktopLocale.Locale and the WinForms message loop are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests {
    /// <summary>A temp install root, a feed folder and the stand-in service on a free port.</summary>
    public sealed class Site : IDisposable {
        /// <summary>
        /// A full GUID per site; every path below sits under it, so Dispose removes everything with
        /// one recursive delete.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "launcher-tests-" + Guid.NewGuid().ToString("N"));
        public string Root => Path.Combine(Dir, "root");
        public string Feed => Path.Combine(Dir, "feed");
        public string ReportPath => Path.Combine(Dir, "report.json");
        public readonly IceService.Service Service;
        /// <summary>
        /// payload replaces the default release JSON, and null uses Release built from the service
        /// URL.
        /// </summary>
        public Site(string payload = null) {
            Directory.CreateDirectory(Root); Directory.CreateDirectory(Path.Combine(Feed, "blobs"));
            // The service starts before the config is written because the config embeds its Url.
            Service = new IceService.Service(FreePort(), Feed); Service.Start();
            WriteConfig(Service.Url + "feed/manifest.json");
            // No publisher key exists here: the signature is zero bytes of the key's length, so the
            // launcher must refuse it.
            File.WriteAllText(Path.Combine(Feed, "manifest.json"), Envelope(payload ?? Release(Service.Url.TrimEnd('/'))));
        }
        /// <summary>
        /// Wraps payload as base64 of its UTF-8 bytes next to a 384-byte signature field, also in
        /// base64.
        /// </summary>
        public static string Envelope(string payload) =>
            "{\"payload\":\"" + Convert.ToBase64String(Encoding.UTF8.GetBytes(payload)) + "\",\"signature\":\"" + Convert.ToBase64String(new byte[384]) + "\"}";
        /// <summary>
        /// A one-file release whose entrypoint is Game/IcePcTest.exe with size 1 and a fixed hash,
        /// with the game service and website both at the local service.
        /// </summary>
        public static string Release(string service) =>
            "{\"schema\":1,\"version\":\"1.0.0\",\"sequence\":1,\"minimumLauncherVersion\":\"1.0.0\",\"gameServiceUrl\":\"" + service + "\",\"websiteUrl\":\"" + service + "/\",\"entrypoint\":\"Game/IcePcTest.exe\",\"files\":[{\"path\":\"Game/IcePcTest.exe\",\"size\":1,\"sha256\":\"" + new string('a', 64) + "\"}]}";
        /// <summary>
        /// Rewrites only launcher-config.json; tests call it to swap in another feed URL.
        /// </summary>
        public void WriteConfig(string feedUrl) =>
            File.WriteAllText(Path.Combine(Root, "launcher-config.json"), "{\"feedUrl\":\"" + feedUrl + "\",\"websiteUrl\":\"" + Service.Url + "\"}");
        public Dictionary<string, object> Report() => new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(File.ReadAllText(ReportPath));
        /// <summary>
        /// Binding port 0 lets the OS pick a free port, which is read back and released for the
        /// service to bind.
        /// </summary>
        public static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int port = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return port; }
        /// <summary>
        /// The folder delete can fail while a child process still holds a file; the catch lets
        /// Dispose finish anyway.
        /// </summary>
        public void Dispose() { Service.Dispose(); DesktopLocale.Set("en"); try { Directory.Delete(Dir, true); } catch { } }
    }

    public static class Run {
        /// <summary>
        /// The column order of each catalogue row; Catalog indexes by position, so an unlisted
        /// locale gives IndexOf -1 and an IndexOutOfRangeException.
        /// </summary>
        static readonly string[] Order = { "en", "es", "fr", "ja", "ko", "zh-Hant" };
        static Dictionary<string, string[]> catalog;
        /// <summary>The catalog's translation of a source string, read from the launcher's own resource.</summary>
        public static string Catalog(string source, string locale) {
            // Read from the launcher assembly once and cached for the rest of the process.
            if (catalog == null) using (var reader = new StreamReader(typeof(Program).Assembly.GetManifestResourceStream("DesktopLocales"), Encoding.UTF8))
                catalog = new JavaScriptSerializer().Deserialize<Dictionary<string, string[]>>(reader.ReadToEnd());
            Assert.True(catalog.ContainsKey(source), "catalog lacks " + source);
            return catalog[source][Array.IndexOf(Order, locale)];
        }
        // Mono's WinForms keeps per-thread state, so every windowed Main runs on this one STA thread.
        static readonly System.Collections.Concurrent.BlockingCollection<Action> UiWork = StartUi();
        /// <summary>
        /// A background thread runs queued actions in order for the life of the process, so
        /// windowed Main calls never overlap, and being a background thread it does not keep the
        /// test host alive.
        /// </summary>
        static System.Collections.Concurrent.BlockingCollection<Action> StartUi() {
            var work = new System.Collections.Concurrent.BlockingCollection<Action>();
            var thread = new Thread(() => { foreach (var item in work.GetConsumingEnumerable()) item(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA); thread.Start();
            return work;
        }
        /// <summary>
        /// Returns at once; the task completes with Main's exit code, or faults with its exception,
        /// once the UI thread has run the call.
        /// </summary>
        public static Task<int> Main(params string[] args) {
            var done = new TaskCompletionSource<int>();
            UiWork.Add(() => { try { done.SetResult(Program.Main(args)); } catch (Exception e) { done.SetException(e); } });
            return done.Task;
        }
        /// <summary>
        /// Polls every 50 ms for the newest undisposed LauncherWindow, evaluates until on its own
        /// thread and returns the window once that holds; after the given seconds it throws
        /// TimeoutException.
        /// </summary>
        public static LauncherWindow Window(Func<LauncherWindow, bool> until, int seconds = 20) {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (clock.Elapsed.TotalSeconds < seconds) {
                // IsHandleCreated is checked first because Invoke throws on a control with no
                // handle.
                var form = Application.OpenForms.OfType<LauncherWindow>().LastOrDefault(f => !f.IsDisposed);
                if (form != null && form.IsHandleCreated && (bool)form.Invoke(new Func<bool>(() => until(form)))) return form;
                Thread.Sleep(50);
            }
            throw new TimeoutException("launcher window did not reach the expected state");
        }
        public static T On<T>(LauncherWindow form, Func<T> action) => (T)form.Invoke(action);
        public static string Field(LauncherWindow form, string name) => On(form, () => (string)typeof(LauncherWindow).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
        public static Button Button(LauncherWindow form, string text) => On(form, () => form.Controls.OfType<Button>().First(b => b.Text == text));
        /// <summary>
        /// Calls the protected OnKeyDown by reflection to simulate a key press without a real input
        /// event.
        /// </summary>
        public static void Key(LauncherWindow form, Keys key) => On(form, () => { typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { new KeyEventArgs(key) }); return 0; });
        /// <summary>
        /// Waits up to 15 s for Main to return, so a launcher that never exits fails the test
        /// instead of hanging it.
        /// </summary>
        public static int Exit(Task<int> main) { Assert.True(main.Wait(15000), "launcher did not exit"); return main.Result; }
    }
}
