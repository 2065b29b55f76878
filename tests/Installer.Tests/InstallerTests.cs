/*
 * Drives the installer end to end, through Setup.Main's window, through a separate Uninstall.exe
 * process, and through its public helpers, each test inside a throwaway temp folder. The
 * constructor sets Setup's static test mode and clears the product's registry key. Dispose clears
 * the key again, resets the locale and deletes the folder, so each test starts with no prior
 * install. RunWindow pumps Main's window on a WinForms timer and reads its private controls by
 * reflection. Started polls /proc to find a spawned launcher, and Payload unpacks the embedded
 * archive so that installed files can be compared byte for byte.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;
using RalriZoInstaller;
using Xunit;

// Setup keeps its mode in statics and the registry entry is one per product: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installer.Tests {
/// <summary>
/// Every install goes into a temp folder in test mode (/INSTALLTEST=1: its own ".QA" registry key,
/// no shortcuts). The whole-program runs come first, then the rules they rest on.
/// </summary>
public sealed class InstallerTests : IDisposable {
    /// <summary>
    /// Eight hex characters of a fresh GUID keep concurrent test processes apart; the folder is
    /// created in the constructor and removed recursively in Dispose.
    /// </summary>
    readonly string temp = Path.Combine(Path.GetTempPath(), "rz-installer-" + Guid.NewGuid().ToString("N").Substring(0, 8));
    /// <summary>
    /// The log sits inside temp so that Dispose removes it; tests read it back for RECOVERED and
    /// UNINSTALL_ lines.
    /// </summary>
    string Log { get { return Path.Combine(temp, "setup.log"); } }

    /// <summary>
    /// Order matters: the folder must exist before Modes points the log into it, and
    /// DeleteSubKeyTree with false ignores an absent key, so a machine with no install still
    /// passes.
    /// </summary>
    public InstallerTests() { Directory.CreateDirectory(temp); Modes(); Registry.CurrentUser.DeleteSubKeyTree(Setup.RegistryPath, false); }
    /// <summary>
    /// The locale is put back to "en" because runs with language flags may have changed it, and
    /// every later T() lookup depends on it.
    /// </summary>
    public void Dispose() { Registry.CurrentUser.DeleteSubKeyTree(Setup.RegistryPath, false); DesktopLocale.Locale = "en"; Directory.Delete(temp, true); }

    /// <summary>
    /// Sets Setup's statics for a silent test-mode run with the log in temp, for the tests that
    /// call Setup.Install directly rather than going through Main's argument handling.
    /// </summary>
    void Modes() { Setup.Arguments = new[] { "/INSTALLTEST=1" }; Setup.TestMode = true; Setup.Silent = true; Setup.LogPath = Log; DesktopLocale.Locale = "en"; }
    /// <summary>
    /// Installs into a subfolder of temp with no progress reporter and returns that path for the
    /// test to inspect.
    /// </summary>
    string Install(string name) { string root = Path.Combine(temp, name); Setup.Install(root, false, null); return root; }
    /// <summary>
    /// If the named private field is renamed, GetField returns null and the test fails with a
    /// NullReferenceException rather than a clear assertion.
    /// </summary>
    static T Field<T>(InstallerForm form, string name) { return (T)typeof(InstallerForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form); }

    /// <summary>Runs the program's start, Setup.Main, and hands its window to step on a WinForms timer until step says done.</summary>
    static int RunWindow(string[] args, Func<InstallerForm, bool> step) {
        // Started before Main so that the 30 s limit covers the whole run, including a window that
        // never reaches the state step waits for.
        var clock = Stopwatch.StartNew();
        // A WinForms timer raises Tick on the thread that runs Main's message loop, so step can
        // read and click controls directly without Invoke.
        using (var timer = new System.Windows.Forms.Timer { Interval = 100 }) {
            timer.Tick += delegate {
                // OpenForms is copied to a list because closing forms while enumerating the live
                // collection would change it.
                var forms = Application.OpenForms.Cast<Form>().ToList(); var form = forms.OfType<InstallerForm>().FirstOrDefault();
                // Past the time limit every window (an error box too) is closed until Main returns.
                if (clock.Elapsed.TotalSeconds > 30) forms.ForEach(f => f.Close());
                else if (form != null && step(form)) { timer.Stop(); if (!form.IsDisposed) form.Close(); }
            };
            // The timer starts before Main so that its ticks fire once Main's loop is pumping;
            // Main blocks until its window closes, and its exit code is returned.
            timer.Start();
            return Setup.Main(args);
        }
    }

    /// <summary>
    /// Unpacks the installer's embedded zip into a map from entry name to bytes, the reference for
    /// what an install or repair should write.
    /// </summary>
    static Dictionary<string, byte[]> Payload() {
        var files = new Dictionary<string, byte[]>();
        // GetManifestResourceStream returns null for a name that is not embedded, so this name
        // must match the installer assembly's resource exactly.
        using (var zip = new ZipArchive(typeof(Setup).Assembly.GetManifestResourceStream("RalriZo.Payload"), ZipArchiveMode.Read))
            foreach (var entry in zip.Entries) using (var stream = entry.Open()) using (var copy = new MemoryStream()) { stream.CopyTo(copy); files[entry.FullName] = copy.ToArray(); }
        return files;
    }

    /// <summary>The process started from exe (read from /proc: Mono names a managed process after mono), or null after 10 s.</summary>
    static Process Started(string exe) {
        // 100 tries 100 ms apart give the 10 s limit; the Sleep sits in the loop's increment, so
        // the first scan runs at once.
        for (int i = 0; i < 100; i++, Thread.Sleep(100))
            foreach (var dir in Directory.GetDirectories("/proc")) {
                int id; string command;
                // Only numeric /proc entries are processes; entries such as self or sys are
                // skipped.
                if (!int.TryParse(Path.GetFileName(dir), out id)) continue;
                // A process can exit between the listing and the read, or its cmdline can be
                // unreadable; either way it is skipped.
                try { command = File.ReadAllText(Path.Combine(dir, "cmdline")); } catch (Exception) { continue; }
                // cmdline separates arguments with NUL bytes, so exe must equal one whole
                // argument, such as the path that follows mono.
                if (command.Split('\0').Contains(exe)) return Process.GetProcessById(id);
            }
        return null;
    }

    /// <summary>
    /// The first tick clicks the action button to install, later ticks wait for the private
    /// completed flag, then record the button, status and progress and click again, which has to
    /// start the installed launcher.
    /// </summary>
    [Fact]
    public void InstallFromTheWindowThenPlayStartsTheInstalledLauncher() {
        // clicks counts calls to step, so only the very first call clicks Install.
        string root = Path.Combine(temp, "RalriZo"), button = null, status = null; int clicks = 0, percent = -1;
        int result = RunWindow(new[] { "/INSTALLTEST=1", "/DIR=" + root, "/LOG=" + Log }, form => {
            var action = Field<Button>(form, "action");
            if (clicks++ == 0) { action.PerformClick(); return false; }
            if (!Field<bool>(form, "completed")) return false;
            button = action.Text; status = Field<Label>(form, "status").Text; percent = Field<ProgressBar>(form, "progress").Value;
            action.PerformClick(); return true;
        });
        Assert.Equal(0, result);
        Assert.Equal(100, percent);
        Assert.Equal(DesktopLocale.T("安装完成，打开游戏即可自动检查更新并进入登录。"), status);
        Assert.Equal(DesktopLocale.T("进入游戏"), button);
        // The state file records test mode, the root and the installed file list, and each of the
        // four core files must both be listed and exist on disk.
        var state = Setup.Json.Deserialize<InstallState>(File.ReadAllText(Path.Combine(root, Setup.StateName)));
        Assert.True(state.testMode); Assert.Equal(root, state.installPath);
        foreach (var file in new[] { "RalriZoLauncher.exe", "Uninstall.exe", "launcher-config.json", "app.ico" }) { Assert.Contains(file, state.files); Assert.True(File.Exists(Path.Combine(root, file))); }
        using (var key = Registry.CurrentUser.OpenSubKey(Setup.RegistryPath)) {
            Assert.Equal(root, key.GetValue("InstallLocation"));
            // In test mode the quiet uninstall command carries /INSTALLTEST=1, so an uninstall
            // started from the registry entry stays in test mode too.
            Assert.Equal("\"" + Path.Combine(root, "Uninstall.exe") + "\" /VERYSILENT /INSTALLTEST=1", key.GetValue("QuietUninstallString"));
            Assert.Equal(Path.Combine(root, "app.ico") + ",0", key.GetValue("DisplayIcon"));
        }
        // The second click should have started RalriZoLauncher.exe; it is killed so that it does
        // not outlive the test or hold files while temp is deleted.
        using (var launcher = Started(Path.Combine(root, "RalriZoLauncher.exe"))) { Assert.NotNull(launcher); launcher.Kill(); }
    }

    /// <summary>
    /// Three files that the updater rewrites must come through a repair untouched, while a deleted
    /// Uninstall.exe must come back identical to the payload copy.
    /// </summary>
    [Fact]
    public void RepairKeepsTheUpdaterOwnedFilesAndRestoresTheRest() {
        string root = Install("RalriZo");
        // These contents differ from the payload, so a repair that overwrote them would fail the
        // equality checks below.
        var owned = new Dictionary<string, string> { { "launcher-config.json", "{\"feedUrl\":\"https://download.game.example/updates/next.json\",\"websiteUrl\":\"https://game.example\"}" }, { "current.json", "{\"version\":\"1.4.0\"}" }, { "installed-manifest.json", "{\"files\":[]}" } };
        foreach (var item in owned) File.WriteAllText(Path.Combine(root, item.Key), item.Value);
        File.Delete(Path.Combine(root, "Uninstall.exe"));
        Setup.Install(root, false, null);
        foreach (var item in owned) Assert.Equal(item.Value, File.ReadAllText(Path.Combine(root, item.Key)));
        Assert.Equal(Payload()["Uninstall.exe"], File.ReadAllBytes(Path.Combine(root, "Uninstall.exe")));
    }

    [Fact]
    public void ALeftoverTransactionIsRolledBackBeforeTheNextInstall() {
        // state is the state file as the clean install wrote it; it goes into the leftover record
        // as previousState.
        string root = Install("RalriZo"), config = Path.Combine(root, "launcher-config.json"), state = File.ReadAllText(Path.Combine(root, Setup.StateName));
        // What an install killed mid-move leaves: the record, the staging folder with a displaced
        // original, a half-written file over it and a new file that had no original.
        Directory.CreateDirectory(Path.Combine(root, ".s-0badf00d", ".b"));
        File.WriteAllText(Path.Combine(root, ".s-0badf00d", ".b", "launcher-config.json"), "{\"feedUrl\":\"original\"}");
        File.WriteAllText(config, "half"); File.WriteAllText(Path.Combine(root, "extra.bin"), "new");
        // The two entries cover both rollback cases: hadOriginal true means the copy in .b goes
        // back over the half-written file, and false means the file is deleted.
        var leftover = new InstallTransaction { productId = Setup.ProductId, staging = ".s-0badf00d", previousState = state, committed = false, files = new List<TransactionFile> { new TransactionFile { path = "launcher-config.json", hadOriginal = true }, new TransactionFile { path = "extra.bin", hadOriginal = false } } };
        File.WriteAllText(Path.Combine(root, ".setup-transaction.json"), Setup.Json.Serialize(leftover));
        // Before installing, this call must undo the record: restore the config, delete extra.bin,
        // remove the staging folder and the record, and log RECOVERED with the root.
        Setup.Install(root, false, null);
        Assert.Equal("{\"feedUrl\":\"original\"}", File.ReadAllText(config));
        Assert.False(File.Exists(Path.Combine(root, "extra.bin")));
        Assert.Empty(Directory.GetDirectories(root, ".s-*"));
        Assert.False(File.Exists(Path.Combine(root, ".setup-transaction.json")));
        Assert.Contains("RECOVERED " + root, File.ReadAllText(Log));
    }

    /// <summary>
    /// Runs the installed Uninstall.exe as its own process and expects it to finish through one
    /// copy of itself in a chosen folder, leaving files the install never listed.
    /// </summary>
    [Fact]
    public void SilentUninstallRunsTheWorkerCopyAndKeepsPlayerFiles() {
        string root = Install("RalriZo"), workers = Path.Combine(temp, "workers"), log = Path.Combine(temp, "uninstall.log");
        Directory.CreateDirectory(Path.Combine(root, "player")); File.WriteAllText(Path.Combine(root, "player", "save.dat"), "mine");
        var files = Setup.Json.Deserialize<InstallState>(File.ReadAllText(Path.Combine(root, Setup.StateName))).files;
        // --worker-directory names the folder the uninstaller copies itself into, so the test can
        // count the copies afterwards.
        using (var uninstall = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(root, "Uninstall.exe") + "\" /VERYSILENT /INSTALLTEST=1 \"/LOG=" + log + "\" \"--worker-directory=" + workers + "\"") { UseShellExecute = false })) {
            Assert.True(uninstall.WaitForExit(30000)); Assert.Equal(0, uninstall.ExitCode);
        }
        // An exit code of 0 does not mean the removal has finished, so the log is polled up to 300
        // × 100 ms for a line containing UNINSTALL_.
        for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains("UNINSTALL_")); i++) Thread.Sleep(100);
        Assert.Contains("UNINSTALL_OK " + root, File.ReadAllText(log));
        Assert.Single(Directory.GetFiles(workers, "RalriZoUninstall-*.exe"));
        // Every file in the state list is gone, while player/save.dat, created after the install
        // and so absent from that list, must survive.
        Assert.All(files, file => Assert.False(File.Exists(Path.Combine(root, file))));
        Assert.False(File.Exists(Path.Combine(root, Setup.StateName)));
        Assert.Equal("mine", File.ReadAllText(Path.Combine(root, "player", "save.dat")));
        using (var key = Registry.CurrentUser.OpenSubKey(Setup.RegistryPath)) Assert.Null(key);
    }

    [Fact]
    public void EachGuardGivesItsMessage() {
        // Any exception type is accepted; only its message is compared, against the current
        // locale's text from DesktopLocale.T.
        Func<string, string> refused = target => Assert.ThrowsAny<Exception>(() => Setup.Install(target, false, null)).Message;
        string foreign = Path.Combine(temp, "foreign"), file = Path.Combine(temp, "file.txt");
        Directory.CreateDirectory(foreign); File.WriteAllText(Path.Combine(foreign, "notes.txt"), "mine"); File.WriteAllText(file, "mine");
        // A drive root, the desktop, a non-empty folder that is not an install and a plain file
        // are refused in turn.
        Assert.Equal(DesktopLocale.T("请选择独立的游戏文件夹，不能使用磁盘根目录。"), refused(Path.GetPathRoot(temp)));
        Assert.Equal(DesktopLocale.T("请选择独立的游戏文件夹。"), refused(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)));
        Assert.Equal(DesktopLocale.T("该文件夹已有其他文件，请新建独立的 RalriZo 文件夹。"), refused(foreign));
        Assert.Equal(DesktopLocale.T("安装位置是一个文件，请选择文件夹。"), refused(file));
        // Once A is installed, a second location B is refused because the product is already
        // installed elsewhere.
        Install("A");
        Assert.Equal(DesktopLocale.T("已在其他位置安装游戏，请先卸载旧版本，或选择原来的安装目录进行修复。"), refused(Path.Combine(temp, "B")));
        // Refusals leave no trace: the foreign folder still holds only notes.txt and B was never
        // created.
        Assert.Equal(new[] { "notes.txt" }, Directory.GetFileSystemEntries(foreign).Select(Path.GetFileName));
        Assert.False(Directory.Exists(Path.Combine(temp, "B")));
    }

    [Fact]
    public void TheGuardRefusesWhileALauncherRunsFromTheTargetFolder() {
        string root = Install("RalriZo"), exe = Path.Combine(root, "RalriZoLauncher.exe");
        // Started by its full path (as Play does) and by its relative name from the install folder.
        foreach (var start in new[] { new ProcessStartInfo(exe, "--show-error running"), new ProcessStartInfo("mono", "RalriZoLauncher.exe --show-error running") { WorkingDirectory = root, UseShellExecute = false } }) {
            // --show-error keeps the launcher open on its message window; Dispose frees only the
            // Process handle, and the launcher keeps running until it is killed below.
            Process.Start(start).Dispose();
            // Started matches whole cmdline arguments, so the relative start is found by its bare
            // file name, not by the full path.
            using (var launcher = Started(start.FileName == exe ? exe : "RalriZoLauncher.exe"))
                try { Assert.Equal(DesktopLocale.T("请先退出游戏并关闭更新窗口，再安装或卸载。"), Assert.ThrowsAny<Exception>(() => Setup.Install(root, false, null)).Message); }
                finally { launcher.Kill(); launcher.WaitForExit(); }
        }
    }

    [Fact]
    public void LanguageFlagsSwitchTheWindow() {
        // The catalogue maps each source string to a row of translations; indices 2 and 4 are the
        // fr and ko columns in the launcher harness's order.
        var catalog = new JavaScriptSerializer().Deserialize<Dictionary<string, string[]>>(new StreamReader(typeof(Setup).Assembly.GetManifestResourceStream("DesktopLocales"), Encoding.UTF8).ReadToEnd());
        // Both flag spellings, /LANG= and --language=, are tried.
        foreach (var run in new[] { Tuple.Create("/LANG=fr", 2), Tuple.Create("--language=ko", 4) }) {
            string title = null, button = null;
            // step returns true on the first tick, so the window closes before any click, and the
            // check after the loop confirms that nothing was installed.
            RunWindow(new[] { "/INSTALLTEST=1", "/DIR=" + Path.Combine(temp, "RalriZo"), run.Item1 }, form => { title = form.Text; button = Field<Button>(form, "action").Text; return true; });
            Assert.Equal(catalog["冰雪大作战 · 安装"][run.Item2], title);
            Assert.Equal(catalog["开始安装"][run.Item2], button);
        }
        Assert.False(Directory.Exists(Path.Combine(temp, "RalriZo")));
    }

    [Fact]
    public void PayloadListsEachFileWithTheSizeAndHashSetupChecks() {
        var files = Payload();
        // payload-index.json inside the archive lists a path, a size and a sha256 for each file.
        var index = Setup.Json.Deserialize<PayloadIndex>(Encoding.UTF8.GetString(files["payload-index.json"]));
        Assert.Equal(Setup.ProductId, index.productId);
        // Subset allows the index to list more files than the four core ones.
        Assert.Subset(new HashSet<string>(index.files.Select(f => f.path)), new HashSet<string> { "RalriZoLauncher.exe", "Uninstall.exe", "launcher-config.json", "app.ico" });
        foreach (var file in index.files) {
            // Each file is written to disk because HashFile takes a path; its length and hash must
            // both match the index entry.
            string copy = Path.Combine(temp, file.path); File.WriteAllBytes(copy, files[file.path]);
            Assert.Equal(file.size, files[file.path].Length); Assert.Equal(file.sha256, Setup.HashFile(copy));
        }
    }

    [Fact]
    public void PathsOutsideTheRootAreRefused() {
        // The trailing separator is trimmed, so the normalized root equals the plain combined
        // path.
        string root = Setup.NormalizeRoot(Path.Combine(temp, "RalriZo") + Path.DirectorySeparatorChar);
        Assert.Equal(Path.Combine(temp, "RalriZo"), root);
        // Forward slashes in the relative path become platform separators under root.
        Assert.Equal(Path.Combine(root, "a", "b.txt"), Setup.SafePath(root, "a/b.txt"));
        // Parent escapes, an absolute path, a drive-relative form and the empty string are each
        // refused with InvalidDataException.
        foreach (var bad in new[] { "../RalriZo2/x", "a/../../x", "/etc/passwd", "c:x", "" })
            Assert.Throws<InvalidDataException>(() => Setup.SafePath(root, bad));
        // root + "2" begins with the root's text but is a sibling folder; DeleteOwnedTree must
        // refuse it and leave it in place.
        Directory.CreateDirectory(root + "2");
        Assert.Throws<InvalidOperationException>(() => Setup.DeleteOwnedTree(root, root + "2"));
        Assert.True(Directory.Exists(root + "2"));
    }

    [Fact]
    public void AFailedRepairPutsTheInstallBackAsItWas() {
        string root = Install("RalriZo");
        // A hand-edited Uninstall.exe differs from the payload, so a rollback that left the
        // payload copy behind would fail the snapshot comparison.
        File.WriteAllText(Path.Combine(root, "Uninstall.exe"), "patched by hand");
        var before = Directory.GetFiles(root).ToDictionary(Path.GetFileName, File.ReadAllText);
        // Throws on the first report above 82 percent, in the middle of the install; because
        // SyncProgress calls back synchronously, the throw surfaces inside Install.
        var failing = new SyncProgress(p => { if (p.percent > 82) throw new IOException("disk gone"); });
        Assert.Throws<IOException>(() => Setup.Install(root, false, failing));
        // Every top-level file and its text match the snapshot, and no staging or backup folder
        // may remain.
        Assert.Equal(before, Directory.GetFiles(root).ToDictionary(Path.GetFileName, File.ReadAllText));
        Assert.Empty(Directory.GetDirectories(root));
    }

    /// <summary>
    /// Unlike Progress&lt;T&gt;, which posts to a synchronization context, this runs the action on
    /// the reporting thread, so an exception reaches the caller.
    /// </summary>
    sealed class SyncProgress : IProgress<InstallProgress> {
        readonly Action<InstallProgress> report; public SyncProgress(Action<InstallProgress> report) { this.report = report; }
        public void Report(InstallProgress value) { report(value); }
    }

    [Fact]
    public void OwnedDomainMigrationNeedsTheOldPairThePackagePairAndANewerPackage() {
        // root plays the existing install and staging plays the unpacked package; only the files
        // written here are present.
        string root = Path.Combine(temp, "root"), staging = Path.Combine(temp, "staging"); Directory.CreateDirectory(root); Directory.CreateDirectory(staging);
        string old = "{\"feedUrl\":\"https://203.0.113.10:18443/updates/latest.json\",\"websiteUrl\":\"https://203.0.113.10:18443\"}";
        // The package config comes from the real payload, so the package pair is whatever the
        // build ships.
        File.WriteAllBytes(Path.Combine(staging, "launcher-config.json"), Payload()["launcher-config.json"]);
        // Writes the installed config and both current.json versions, then returns whether the
        // installed config was moved to the package's values.
        Func<string, string, string, bool> migrate = (config, current, package) => {
            File.WriteAllText(Path.Combine(root, "launcher-config.json"), config);
            File.WriteAllText(Path.Combine(root, "current.json"), "{\"version\":\"" + current + "\"}"); File.WriteAllText(Path.Combine(staging, "current.json"), "{\"version\":\"" + package + "\"}");
            return Setup.MigrateOwnedDomain(root, staging);
        };
        // Migration happens only when the installed config is exactly the old pair and the
        // installed version is older; equal versions, an unparsable package version, an extra key
        // or a different host all leave it alone.
        Assert.True(migrate(old, "1.0.0", "1.0.1"));
        Assert.False(migrate(old, "1.0.1", "1.0.1"));
        Assert.False(migrate(old, "1.0.0", "soon"));
        Assert.False(migrate(old.Replace("}", ",\"channel\":\"beta\"}"), "1.0.0", "1.0.1"));
        Assert.False(migrate(old.Replace("203.0.113.10", "198.51.100.7"), "1.0.0", "1.0.1"));
    }

    [Fact]
    public void UninstallRemovesOwnedFilesAndCachesThenTheEmptyFolder() {
        string root = Install("RalriZo"), version = Path.Combine(root, "versions", "1.0.1");
        Directory.CreateDirectory(Path.Combine(version, "Game", "Data")); File.WriteAllText(Path.Combine(version, "Game", "Data", "level.bin"), "x");
        // release.json stores its payload as base64 JSON; the one listed file is resolved under
        // the version's Game folder, here versions/1.0.1/Game/Data/level.bin.
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"files\":[{\"path\":\"Game/Data/level.bin\"}]}"));
        File.WriteAllText(Path.Combine(version, "release.json"), "{\"payload\":\"" + payload + "\"}");
        // A cache file named with 64 characters plus .partial, and current.json, must also be
        // removed for the folder to end up empty.
        Directory.CreateDirectory(Path.Combine(root, "cache")); File.WriteAllText(Path.Combine(root, "cache", new string('a', 64) + ".partial"), "x");
        File.WriteAllText(Path.Combine(root, "current.json"), "{}");
        Setup.Uninstall(root);
        // The root can only disappear if every owned, version and cache file went first; the
        // registry key must be gone as well.
        Assert.False(Directory.Exists(root));
        using (var key = Registry.CurrentUser.OpenSubKey(Setup.RegistryPath)) Assert.Null(key);
    }

    [Fact]
    public void UninstallStopsBeforeDeletingOnAPathOutsideGame() {
        string root = Install("RalriZo"), version = Path.Combine(root, "versions", "1.0.1"); Directory.CreateDirectory(version);
        File.WriteAllText(Path.Combine(root, "cache.txt"), "player");
        // Game/../cache.txt resolves outside the version's Game folder, so the whole uninstall
        // must throw before it deletes anything.
        string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"files\":[{\"path\":\"Game/../cache.txt\"}]}"));
        File.WriteAllText(Path.Combine(version, "release.json"), "{\"payload\":\"" + payload + "\"}");
        Assert.Throws<InvalidDataException>(() => Setup.Uninstall(root));
        // The player's file, the uninstaller and the state file all remain, showing that the path
        // check ran before any removal.
        Assert.True(File.Exists(Path.Combine(root, "cache.txt")) && File.Exists(Path.Combine(root, "Uninstall.exe")) && File.Exists(Path.Combine(root, Setup.StateName)));
    }
}
}
