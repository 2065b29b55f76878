/*
 * Installs a game payload that is embedded as a zip resource into a per-user folder. Run without
 * that resource, the same program uninstalls. Install checks the target folder, then extracts and
 * hashes each file into a staging folder. It then moves the files into place while keeping a
 * transaction record, so RecoverTransaction can roll back an interrupted run on the next attempt.
 * On success it writes the install state file, the per-user uninstall registry key and shortcuts.
 * Uninstall runs from a temporary copy of the exe and deletes only files it can attribute to the
 * install; every path is confined under the root and checked for reparse points.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Web.Script.Serialization;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
namespace RalriZoInstaller {
 public static class Setup {
  /// <summary>
  /// ProductId must match the payload index, the state file and the transaction record. StateName
  /// is the state file kept directly in the root.
  /// </summary>
  internal const string ProductId="RalriZo.Game.5DAE599F-9973-4884-B9AE-ECAB6C1F1488", StateName=".ralrizo-install.json";
  /// <summary>
  /// Set once in Main from the command line, then read by the other methods. An empty LogPath turns
  /// WriteLog into a no-op.
  /// </summary>
  internal static bool TestMode, Silent; internal static string LogPath;
  internal static string[] Arguments;
  /// <summary>
  /// The length limit is raised to 64 MiB (64×1024×1024) so large manifests still deserialize under
  /// JavaScriptSerializer's much lower default.
  /// </summary>
  internal static readonly JavaScriptSerializer Json=new JavaScriptSerializer {MaxJsonLength=67108864};
  [DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Unicode)] static extern uint GetFinalPathNameByHandle(SafeFileHandle handle, StringBuilder path, uint size, uint flags);
  [DllImport("shell32.dll", CharSet=CharSet.Unicode)] static extern void SHChangeNotify(uint eventId, uint flags, string item, IntPtr unused);
  /// <summary>
  /// Test-mode runs use a separate key ending in ".QA", so a test install and a regular install
  /// never share or remove each other's registration.
  /// </summary>
  internal static string RegistryPath { get { return "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + ProductId + (TestMode?".QA":""); } }
  /// <summary>
  /// Returns 0 on success or on a declined prompt and 1 on any caught exception. The installer path
  /// returns InstallerForm.Result.
  /// </summary>
  [STAThread] public static int Main(string[] args) {
   // Both switches must be set before any path API runs, so that paths longer than the legacy
   // limit are accepted.
   AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
   AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
   // DesktopLocale is initialised first because every later message goes through DesktopLocale.T.
   Arguments=args; DesktopLocale.Initialize(args); TestMode=Has("/INSTALLTEST=1"); Silent=Has("/VERYSILENT") || Has("--silent"); LogPath=Value("/LOG=");
   try {
    // The installer carries the payload and shows its window; Uninstall.exe (no payload) goes on below.
    if(Assembly.GetExecutingAssembly().GetManifestResourceInfo("RalriZo.Payload")!=null) { System.Windows.Forms.Application.EnableVisualStyles(); System.Windows.Forms.Application.Run(new InstallerForm(Value("/DIR=")??Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Programs","RalriZo"))); return InstallerForm.Result; }
    // Worker mode waits up to 15 seconds for the process given by --wait-pid= to exit, so the
    // original exe inside the root is no longer running when Uninstall deletes files.
    // ArgumentException means that process is already gone.
    if(Has("--uninstall-worker")) { int pid; if(int.TryParse(Value("--wait-pid="), out pid)) { try { Process.GetProcessById(pid).WaitForExit(15000); } catch(ArgumentException) { } } Uninstall(Value("--root=")); if(!Silent) System.Windows.Forms.MessageBox.Show(DesktopLocale.T("冰雪大作战已卸载。账号和角色资料仍保存在服务器。"), DesktopLocale.T("卸载完成"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information); return 0; }
    // Started directly, the uninstaller treats its own folder as the root. After confirmation,
    // which silent mode skips, it hands the work to a temporary copy and returns at once.
    string root=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); if(!Silent && System.Windows.Forms.MessageBox.Show(DesktopLocale.T("卸载冰雪大作战及已下载的游戏更新？\n\n账号、角色与资产保存在服务器，不会因卸载客户端被删除。"), DesktopLocale.T("卸载冰雪大作战"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question)!=System.Windows.Forms.DialogResult.Yes) return 0; StartUninstallWorker(root); return 0;
   } catch(Exception ex) { WriteLog("ERROR: "+ex.Message); if(!Silent) System.Windows.Forms.MessageBox.Show(DesktopLocale.T(ex.Message), DesktopLocale.T("冰雪大作战"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error); return 1; }
  }
  /// <summary>
  /// Matches a whole argument, ignoring case. A "/LOG=x" argument does not satisfy Has("/LOG").
  /// </summary>
  internal static bool Has(string value) { return Arguments.Any(a=>string.Equals(a,value,StringComparison.OrdinalIgnoreCase)); }
  /// <summary>
  /// Returns the first argument that starts with the prefix, minus the prefix and surrounding
  /// quotes, or null when none does. For example, /DIR="D:\G" yields D:\G.
  /// </summary>
  internal static string Value(string prefix) { var item=Arguments.FirstOrDefault(a=>a.StartsWith(prefix,StringComparison.OrdinalIgnoreCase)); return item==null?null:item.Substring(prefix.Length).Trim('"'); }
  /// <summary>
  /// Each line starts with an ISO 8601 UTC timestamp and is appended in UTF-8.
  /// </summary>
  internal static void WriteLog(string message) { if(!string.IsNullOrWhiteSpace(LogPath)) File.AppendAllText(LogPath, DateTime.UtcNow.ToString("o")+" "+message+Environment.NewLine, Encoding.UTF8); }
  /// <summary>
  /// Produces a full path with no trailing separator. It rejects empty input, drive roots, anything
  /// shorter than 8 characters and a fixed set of system and user folders, then checks for reparse
  /// points. For example, "D:\" trims to "D:" (length 2) and is rejected, while "C:\Games" (length
  /// 8) passes.
  /// </summary>
  internal static string NormalizeRoot(string path) {
   if(string.IsNullOrWhiteSpace(path)) throw new InvalidOperationException(DesktopLocale.T("安装目录不能为空。"));
   string root=Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
   if(root.Length<8 || string.Equals(root+Path.DirectorySeparatorChar, Path.GetPathRoot(root), StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("请选择独立的游戏文件夹，不能使用磁盘根目录。"));
   string[] blocked=new[]{Environment.GetFolderPath(Environment.SpecialFolder.Windows), Environment.GetFolderPath(Environment.SpecialFolder.System), Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), Environment.GetFolderPath(Environment.SpecialFolder.Personal), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)};
   // Only an exact match is blocked, so a subfolder such as Documents\Games is still allowed.
   if(blocked.Any(p=>!string.IsNullOrWhiteSpace(p) && string.Equals(root,p.TrimEnd('\\'),StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException(DesktopLocale.T("请选择独立的游戏文件夹。"));
   AssertNoReparse(root); return root;
  }
  /// <summary>
  /// Walks from the path up to the volume root and throws if any existing component is a reparse
  /// point. Components that do not exist yet are skipped, so a target can be checked before it is
  /// created.
  /// </summary>
  internal static void AssertNoReparse(string path) {
   string full=Path.GetFullPath(path);
   while(!string.IsNullOrEmpty(full)) {
    if((Directory.Exists(full)||File.Exists(full)) && (File.GetAttributes(full)&FileAttributes.ReparsePoint)!=0) throw new InvalidOperationException(DesktopLocale.T("安装路径不能包含目录链接，请选择普通文件夹。"));
    // At the volume root GetDirectoryName returns null or the same path, which ends the loop.
    string parent=Path.GetDirectoryName(full); if(parent==full) break; full=parent;
   }
  }
  /// <summary>
  /// Forward slashes in relative are converted. Rooted paths, colons (drive-relative paths or
  /// stream names) and NUL are rejected before combining. GetFullPath resolves "..", so with root
  /// C:\G the input "a/../../x" becomes C:\x and fails the prefix test.
  /// </summary>
  internal static string SafePath(string root, string relative) {
   if(string.IsNullOrWhiteSpace(relative)||Path.IsPathRooted(relative)||relative.IndexOf(':')>=0||relative.IndexOf('\0')>=0) throw new InvalidDataException(DesktopLocale.T("安装包路径无效。"));
   string path=Path.GetFullPath(Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar))); if(!path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException(DesktopLocale.T("安装包包含越界路径。")); AssertNoReparse(path); return path;
  }
  /// <summary>
  /// Returns lowercase hex with no dashes. Callers compare it ordinally, so index hashes must also
  /// be lowercase.
  /// </summary>
  internal static string HashFile(string path) { using(var sha=SHA256.Create()) using(var stream=File.OpenRead(path)) return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-","").ToLowerInvariant(); }
  /// <summary>
  /// Throws if a launcher or test process is running an exe under the root or under the launcher's
  /// physical folder. The second check catches a root that is reached through a different path.
  /// </summary>
  internal static void CheckRunning(string root) {
   // When no launcher is installed yet, launcherDir is simply the root.
   var current=Path.Combine(root,"RalriZoLauncher.exe"); string launcherDir=File.Exists(current)?Path.GetDirectoryName(PhysicalFilePath(current)):root;
   // Under Mono each is a mono process: the exe it runs is read from its command line.
   bool mono=Path.DirectorySeparatorChar=='/'; var names=new[]{"RalriZoLauncher","IcePcTest"};
   foreach(var process in (mono?new[]{"mono","mono-sgen"}:names).SelectMany(name=>Process.GetProcessesByName(name))) using(process) {
    // Processes whose module path cannot be read are skipped. Under Mono the exe is resolved as the
    // process sees it, against its working folder, so a launcher started by a relative name counts.
    string path=null; try { path=mono?File.ReadAllText("/proc/"+process.Id+"/cmdline").Split('\0').FirstOrDefault(a=>names.Any(n=>Path.GetFileName(a)==n+".exe")):process.MainModule.FileName; if(mono && path!=null) path=PhysicalFilePath(Path.Combine("/proc/"+process.Id+"/cwd",path)); } catch(Win32Exception) { } catch(InvalidOperationException) { } catch(IOException) { } catch(UnauthorizedAccessException) { }
    // The separator in the prefix test keeps root C:\G from matching a process in C:\G2.
    if(path!=null && (path.StartsWith(root+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)||path.StartsWith(launcherDir+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase))) throw new InvalidOperationException(DesktopLocale.T("请先退出游戏并关闭更新窗口，再安装或卸载。"));
   }
  }
  /// <summary>
  /// A null progress sink is allowed and ignored.
  /// </summary>
  internal static void Progress(IProgress<InstallProgress> progress, int percent, string text) { if(progress!=null) progress.Report(new InstallProgress { percent=percent, text=text }); }
  /// <summary>
  /// Returns true only when both launcher configs have exactly two keys with the expected old and
  /// new URL values, and the package version is strictly newer. When true, Install overwrites the
  /// three launcher-owned files; otherwise existing copies of them are kept.
  /// </summary>
  internal static bool MigrateOwnedDomain(string root, string staging) {
    try {
      // A missing file, or one over 8192 bytes, reads as null, which makes the method return
      // false. Parse failures land in the catch clauses below.
      Func<string, Dictionary<string, object>> read=path=>File.Exists(path) && new FileInfo(path).Length<=8192 ? Json.Deserialize<Dictionary<string, object>>(File.ReadAllText(path, Encoding.UTF8)) : null;
      var currentConfig=read(SafePath(root, "launcher-config.json")); var packageConfig=read(SafePath(staging, "launcher-config.json"));
      var currentManifest=read(SafePath(root, "current.json")); var packageManifest=read(SafePath(staging, "current.json"));
      Func<Dictionary<string, object>, string, string> get=(obj, key)=>obj!=null && obj.ContainsKey(key) ? obj[key] as string : null;
      if(currentConfig==null || packageConfig==null || currentConfig.Count!=2 || packageConfig.Count!=2 || get(currentConfig,"feedUrl")!="https://203.0.113.10:18443/updates/latest.json" || get(currentConfig,"websiteUrl")!="https://203.0.113.10:18443" || get(packageConfig,"websiteUrl")!="https://game.example" || get(packageConfig,"feedUrl")!="https://download.game.example/updates/latest.json") return false;
      // Version.TryParse fails on null. Versions compare numerically, so 1.10.0 counts as newer
      // than 1.2.0.
      Version currentVersion, packageVersion; return Version.TryParse(get(currentManifest,"version"),out currentVersion) && Version.TryParse(get(packageManifest,"version"),out packageVersion) && packageVersion>currentVersion;
    } catch(ArgumentException) { return false; } catch(InvalidOperationException) { return false; } catch(IOException) { return false; }
  }
  /// <summary>
  /// The order matters. It validates, takes both locks, recovers any earlier transaction, records a
  /// new one, extracts and verifies into staging, then lists and moves files. After that it writes
  /// state, registry entries and shortcuts, and marks the transaction committed.
  /// </summary>
  internal static void Install(string requestedRoot, bool desktop, IProgress<InstallProgress> progress) {
   if(!Environment.Is64BitOperatingSystem) throw new InvalidOperationException(DesktopLocale.T("冰雪大作战需要 64 位 Windows。"));
   string root=NormalizeRoot(requestedRoot); CheckRunning(root);
   // An existing registration pointing at another folder blocks the install. The same folder is
   // allowed, which makes a rerun a repair.
   using(var key=Registry.CurrentUser.OpenSubKey(RegistryPath)) if(key!=null && !string.Equals(Convert.ToString(key.GetValue("InstallLocation")),root,StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("已在其他位置安装游戏，请先卸载旧版本，或选择原来的安装目录进行修复。"));
   if(File.Exists(root)) throw new InvalidOperationException(DesktopLocale.T("安装位置是一个文件，请选择文件夹。"));
   bool existed=Directory.Exists(root); string statePath=Path.Combine(root,StateName), transactionPath=Path.Combine(root,".setup-transaction.json");
   // A non-empty folder is accepted only if it holds a state file or a transaction record from an
   // earlier run.
   if(existed && Directory.EnumerateFileSystemEntries(root).Any() && !File.Exists(statePath) && !File.Exists(transactionPath)) throw new InvalidOperationException(DesktopLocale.T("该文件夹已有其他文件，请新建独立的 RalriZo 文件夹。"));
   // Skipped while a transaction record exists, because recovery will first restore the previous
   // state text.
   if(File.Exists(statePath) && !File.Exists(transactionPath)) { var old=Json.Deserialize<InstallState>(File.ReadAllText(statePath, Encoding.UTF8)); if(old.productId!=ProductId || old.testMode!=TestMode || !string.Equals(old.installPath,root,StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("安装信息不匹配，请使用其他文件夹。")); }
   // The staging name is ".s-" plus 8 hex characters, which is the exact form RecoverTransaction's
   // pattern accepts.
   Directory.CreateDirectory(root); string staging; do { staging=Path.Combine(root,".s-"+Guid.NewGuid().ToString("N").Substring(0,8)); } while(Directory.Exists(staging));
   string backupRoot=Path.Combine(staging,".b"); var written=new List<string>(); var displaced=new List<string>(); bool committed=false;
   // Both lock files are opened exclusively and deleted on close. Another process holding either
   // one makes this open throw, and the locks are held for the whole transaction.
   using(var setupLock=new FileStream(Path.Combine(root,".setup.lock"),FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None,4096,FileOptions.DeleteOnClose))
   using(var updateLock=new FileStream(Path.Combine(root,".update-lock"),FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None,4096,FileOptions.DeleteOnClose)) {
   try {
    // Rolls back any interrupted earlier run before the new record overwrites its transaction
    // file.
    RecoverTransaction(root);
    // previousState keeps the raw state text so a rollback can restore it byte for byte.
    var transaction=new InstallTransaction { productId=ProductId, staging=Path.GetFileName(staging), previousState=File.Exists(statePath)?File.ReadAllText(statePath, Encoding.UTF8):null, committed=false, files=new List<TransactionFile>() };
    // The record is saved before staging is created, so a crash still leaves a pointer for
    // cleanup. Its file list is empty here, so recovery at this point only removes staging.
    WriteTransaction(transactionPath,transaction); Directory.CreateDirectory(staging);
    PayloadIndex index;
    using(var stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("RalriZo.Payload")) {
     if(stream==null) throw new InvalidDataException(DesktopLocale.T("安装包内容缺失。"));
     using(var archive=new ZipArchive(stream, ZipArchiveMode.Read)) {
      var indexEntry=archive.GetEntry("payload-index.json"); if(indexEntry==null) throw new InvalidDataException(DesktopLocale.T("安装包校验清单缺失。"));
      using(var reader=new StreamReader(indexEntry.Open(), Encoding.UTF8)) index=Json.Deserialize<PayloadIndex>(reader.ReadToEnd());
      if(index.productId!=ProductId || index.files==null || index.files.Count==0) throw new InvalidDataException(DesktopLocale.T("安装包身份校验失败。"));
      // Final paths inside the root are capped at 235 characters.
      if(index.files.Any(f=>SafePath(root,f.path).Length>235)) throw new InvalidOperationException(DesktopLocale.T("安装目录层级过深，请选择更短的位置，例如 D:\\Games\\RalriZo。"));
      // On a local drive, twice the payload size plus 128 MB is required, because staging and
      // backups can hold a second copy. For example, a 1,000 MB payload needs 2,128 MB free. A
      // network share root is not checked here.
      long required=index.files.Sum(f=>f.size); long free=root.StartsWith(@"\\",StringComparison.Ordinal)?long.MaxValue:new DriveInfo(Path.GetPathRoot(root)).AvailableFreeSpace; if(free < required*2+128L*1024*1024) throw new IOException(DesktopLocale.T("磁盘空间不足，请至少保留 ")+((required*2+128L*1024*1024)/1048576)+DesktopLocale.T(" MB 可用空间。"));
      // Extraction covers 0 to 82 percent. For example, 500 of 1,000 bytes done gives 500×82/1000
      // = 41.
      long done=0; var seen=new HashSet<string>(StringComparer.OrdinalIgnoreCase); foreach(var file in index.files) {
       // Duplicates are detected ignoring case, matching how Windows compares file names.
       if(!seen.Add(file.path)) throw new InvalidDataException(DesktopLocale.T("安装包包含重复文件。"));
       // The entry size must match the index before copying, and the SHA-256 must match after
       // copying.
       string target=SafePath(staging,file.path); var entry=archive.GetEntry(file.path); if(entry==null || entry.Length!=file.size) throw new InvalidDataException(DesktopLocale.T("安装包文件大小校验失败：")+file.path);
       Directory.CreateDirectory(Path.GetDirectoryName(target)); using(var source=entry.Open()) using(var output=File.Create(target)) source.CopyTo(output);
       if(!string.Equals(HashFile(target), file.sha256, StringComparison.Ordinal)) throw new InvalidDataException(DesktopLocale.T("安装包文件校验失败：")+file.path);
       done+=file.size; Progress(progress, (int)(done*82/Math.Max(1,required)), DesktopLocale.T("正在安装并校验游戏文件…"));
      }
     }
    }
    // Checked again because a launcher could have started during a long extraction.
    CheckRunning(root); bool migrateOwnedDomain=MigrateOwnedDomain(root,staging);
    // The move list, with whether each destination already existed, is saved before any file
    // moves. Recovery then knows whether to restore a backup or delete a new file. Existing
    // launcher-owned files are left out unless migrating.
    foreach(var item in index.files) { string destination=SafePath(root,item.path); bool ownedUpdate=!migrateOwnedDomain && (item.path=="current.json" || item.path=="launcher-config.json" || item.path=="installed-manifest.json"); if(!ownedUpdate || !File.Exists(destination)) transaction.files.Add(new TransactionFile{ path=item.path, hadOriginal=File.Exists(destination) }); }
    WriteTransaction(transactionPath,transaction); int moved=0;
    foreach(var file in index.files) {
     string destination=SafePath(root,file.path);
     bool ownedUpdate=!migrateOwnedDomain && (file.path=="current.json" || file.path=="launcher-config.json" || file.path=="installed-manifest.json");
     if(!ownedUpdate || !File.Exists(destination)) {
      Directory.CreateDirectory(Path.GetDirectoryName(destination));
      // A displaced original moves to staging\.b under the same relative path, where recovery
      // looks for it.
      if(File.Exists(destination)) { string backup=SafePath(backupRoot,file.path); Directory.CreateDirectory(Path.GetDirectoryName(backup)); File.Move(destination,backup); displaced.Add(file.path); }
      // Moving covers 82 to 96 percent. With 50 files, the 25th move reports 82+25×14/50 = 89.
      // Skipped files are not counted, so the bar may stop short of 96.
      File.Move(SafePath(staging,file.path),destination); written.Add(file.path); Progress(progress,82+(++moved)*14/index.files.Count,DesktopLocale.T("正在配置游戏入口…"));
     }
    }
    // The state lists every index file, including launcher-owned files that were kept rather than
    // replaced.
    var state=new InstallState { productId=ProductId, installPath=root, installedAt=DateTime.UtcNow.ToString("o"), testMode=TestMode, files=index.files.Select(f=>f.path).ToList() };
    File.WriteAllText(statePath,Json.Serialize(state),new UTF8Encoding(false));
    RegisterUninstall(root,index.files.Sum(f=>f.size),index.version);
    // Shortcuts are skipped with /NOICONS or in test mode. A shortcut failure is only logged and
    // does not undo the install.
    if(!Has("/NOICONS") && !TestMode) {
     string group=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"ICE CLASH"); Directory.CreateDirectory(group);
     try {
      CreateShortcut(Path.Combine(group,"ICE CLASH.lnk"),Path.Combine(root,"RalriZoLauncher.exe"),root);
      CreateShortcut(Path.Combine(group,"Uninstall ICE CLASH.lnk"),Path.Combine(root,"Uninstall.exe"),root);
      string oldGroup=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"冰雪大作战");
      // Old-named shortcuts are deleted only when they point at this root's executables, so
      // unrelated ones stay.
      foreach(var name in new[]{"冰雪大作战.lnk","卸载冰雪大作战.lnk"}) { string old=Path.Combine(oldGroup,name); if(ShortcutTargets(old,Path.Combine(root,name.StartsWith("卸载")?"Uninstall.exe":"RalriZoLauncher.exe"))) File.Delete(old); }
      if(Directory.Exists(oldGroup) && !Directory.EnumerateFileSystemEntries(oldGroup).Any()) Directory.Delete(oldGroup);
      string desktopRoot=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); string oldDesktop=Path.Combine(desktopRoot,"冰雪大作战.lnk"), newDesktop=Path.Combine(desktopRoot,"ICE CLASH.lnk");
      bool oldDesktopOurs=ShortcutTargets(oldDesktop,Path.Combine(root,"RalriZoLauncher.exe")), newDesktopOurs=ShortcutTargets(newDesktop,Path.Combine(root,"RalriZoLauncher.exe"));
      // A desktop shortcut is made when requested, or when one of ours already exists so that a
      // repair keeps it. The old-named one is then removed.
      if(desktop || oldDesktopOurs || newDesktopOurs) { CreateShortcut(newDesktop,Path.Combine(root,"RalriZoLauncher.exe"),root); if(oldDesktopOurs) File.Delete(oldDesktop); }
     } catch(Exception ex) { WriteLog("SHORTCUT_WARNING "+ex.Message); }
    }
    // The committed flag is saved to the record before the local flag is set. A crash in between
    // leaves a committed record, and recovery then only cleans up staging.
    transaction.committed=true; WriteTransaction(transactionPath,transaction); committed=true; Progress(progress,100,DesktopLocale.T("安装完成，打开游戏即可自动检查更新并进入登录。")); WriteLog("INSTALL_OK "+root+" files="+index.files.Count);
   } finally {
    // A failed run is rolled back here, which also deletes the record. On success the backups in
    // staging\.b are discarded with staging, and the record is deleted last.
    if(!committed) RecoverTransaction(root);
    if(Directory.Exists(staging)) DeleteOwnedTree(root,staging); if(committed && File.Exists(transactionPath)) File.Delete(transactionPath);
   }
  }
 }
 /// <summary>
 /// Writing to ".new" and then replacing or moving it means a reader never sees a half-written
 /// record.
 /// </summary>
 internal static void WriteTransaction(string path, InstallTransaction transaction) { var next=path+".new"; File.WriteAllText(next,Json.Serialize(transaction),new UTF8Encoding(false)); if(File.Exists(path)) File.Replace(next,path,null); else File.Move(next,path); }
 /// <summary>
 /// Returns at once when no record exists. Otherwise it validates the record; if the record is
 /// uncommitted, it restores files in reverse order and then the previous state or registration. In
 /// every case it deletes staging and the record.
 /// </summary>
 internal static void RecoverTransaction(string root) {
  // The pattern limits staging to one direct child name of the root, so a tampered record cannot
  // point DeleteOwnedTree elsewhere.
  string transactionPath=Path.Combine(root,".setup-transaction.json"); if(!File.Exists(transactionPath)) return; var transaction=Json.Deserialize<InstallTransaction>(File.ReadAllText(transactionPath,Encoding.UTF8)); if(transaction.productId!=ProductId || !Regex.IsMatch(transaction.staging??"", @"^\.s-[0-9a-f]{8}$") || transaction.files==null) throw new InvalidDataException(DesktopLocale.T("安装恢复记录无效，请使用新的安装目录。"));
  string staging=SafePath(root,transaction.staging), backupRoot=Path.Combine(staging,".b");
  if(!transaction.committed) {
   foreach(var item in transaction.files.AsEnumerable().Reverse()) {
    string destination=SafePath(root,item.path), backup=SafePath(backupRoot,item.path);
    // If a backup exists, it replaces the new file. If there is no backup and nothing existed
    // before, the new file is deleted. A file that existed but was never moved is left alone.
    if(File.Exists(backup)) { if(File.Exists(destination)) File.Delete(destination); Directory.CreateDirectory(Path.GetDirectoryName(destination)); File.Move(backup,destination); }
    else if(!item.hadOriginal && File.Exists(destination)) File.Delete(destination);
   }
   string statePath=Path.Combine(root,StateName);
   if(transaction.previousState!=null) File.WriteAllText(statePath,transaction.previousState,new UTF8Encoding(false));
   else { if(File.Exists(statePath)) File.Delete(statePath); using(var key=Registry.CurrentUser.OpenSubKey(RegistryPath)) if(key!=null && string.Equals(Convert.ToString(key.GetValue("InstallLocation")),root,StringComparison.OrdinalIgnoreCase)) Registry.CurrentUser.DeleteSubKeyTree(RegistryPath,false); }
  }
  if(Directory.Exists(staging)) DeleteOwnedTree(root,staging); File.Delete(transactionPath); WriteLog("RECOVERED "+root);
 }
 /// <summary>
 /// Writes the per-user uninstall entry. EstimatedSize is in KB, so 1,048,576,000 bytes becomes
 /// 1,024,000. The uninstall strings carry the test flag so the uninstaller reads the same key.
 /// app.ico must exist because PhysicalFilePath opens it.
 /// </summary>
 internal static void RegisterUninstall(string root,long size,string version) {
  using(var key=Registry.CurrentUser.CreateSubKey(RegistryPath)) { string suffix=TestMode?DesktopLocale.T(" 安装验证"):""; key.SetValue("DisplayName",DesktopLocale.T("冰雪大作战")+suffix); key.SetValue("DisplayVersion",version); key.SetValue("Publisher",DesktopLocale.T("冰雪大作战")); key.SetValue("InstallLocation",root); key.SetValue("DisplayIcon",PhysicalFilePath(Path.Combine(root,"app.ico"))+",0"); string testArg=TestMode?" /INSTALLTEST=1":""; key.SetValue("UninstallString","\""+Path.Combine(root,"Uninstall.exe")+"\""+testArg); key.SetValue("QuietUninstallString","\""+Path.Combine(root,"Uninstall.exe")+"\" /VERYSILENT"+testArg); key.SetValue("NoModify",1,RegistryValueKind.DWord); key.SetValue("NoRepair",1,RegistryValueKind.DWord); key.SetValue("EstimatedSize",(int)(size/1024),RegistryValueKind.DWord); }
 }
 /// <summary>
 /// Uses WScript.Shell through late-bound COM calls. The target is resolved to its physical path
 /// first, and both COM objects are released in finally even if saving fails.
 /// </summary>
 internal static void CreateShortcut(string path,string target,string root) {
  var type=Type.GetTypeFromProgID("WScript.Shell"); object shell=Activator.CreateInstance(type),link=null;
  try { link=type.InvokeMember("CreateShortcut",System.Reflection.BindingFlags.InvokeMethod,null,shell,new object[]{path}); var linkType=link.GetType(); string physicalTarget=PhysicalFilePath(target); linkType.InvokeMember("TargetPath",System.Reflection.BindingFlags.SetProperty,null,link,new object[]{physicalTarget}); linkType.InvokeMember("WorkingDirectory",System.Reflection.BindingFlags.SetProperty,null,link,new object[]{Path.GetDirectoryName(physicalTarget)}); linkType.InvokeMember("IconLocation",System.Reflection.BindingFlags.SetProperty,null,link,new object[]{PhysicalFilePath(Path.Combine(root,"app.ico"))+",0"}); linkType.InvokeMember("Save",System.Reflection.BindingFlags.InvokeMethod,null,link,null); SHChangeNotify(0x2000,5,PhysicalFilePath(path),IntPtr.Zero); }
  finally { if(link!=null) Marshal.FinalReleaseComObject(link); Marshal.FinalReleaseComObject(shell); }
 }
 /// <summary>
 /// Opens the file, which must exist, and asks Windows for its final path with links resolved. The
 /// \\?\ prefix is stripped, and \\?\UNC\s\x becomes \\s\x. A zero or too-large length throws.
 /// </summary>
 internal static string PhysicalFilePath(string path) {
  using(var stream=new FileStream(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite|FileShare.Delete)) {
   var buffer=new StringBuilder(32768); uint length=GetFinalPathNameByHandle(stream.SafeFileHandle,buffer,(uint)buffer.Capacity,0);
   if(length==0 || length>=buffer.Capacity) throw new IOException("Cannot resolve installed file path.");
   string resolved=buffer.ToString();
   if(resolved.StartsWith(@"\\?\UNC\",StringComparison.Ordinal)) return @"\\"+resolved.Substring(8);
   return resolved.StartsWith(@"\\?\",StringComparison.Ordinal)?resolved.Substring(4):resolved;
  }
 }
 /// <summary>
 /// Returns false if either the shortcut or the target is missing. Otherwise it accepts a match
 /// against the target as given or against its physical path.
 /// </summary>
 internal static bool ShortcutTargets(string path,string target) {
  if(!File.Exists(path) || !File.Exists(target)) return false;
  var type=Type.GetTypeFromProgID("WScript.Shell"); object shell=Activator.CreateInstance(type),link=null;
  try { link=type.InvokeMember("CreateShortcut",System.Reflection.BindingFlags.InvokeMethod,null,shell,new object[]{path}); var actual=Convert.ToString(link.GetType().InvokeMember("TargetPath",System.Reflection.BindingFlags.GetProperty,null,link,null)); return string.Equals(actual,target,StringComparison.OrdinalIgnoreCase)||string.Equals(actual,PhysicalFilePath(target),StringComparison.OrdinalIgnoreCase); }
  finally { if(link!=null) Marshal.FinalReleaseComObject(link); Marshal.FinalReleaseComObject(shell); }
 }
 /// <summary>
 /// Deletes depth-first, so each Directory.Delete sees an empty folder. It refuses paths outside
 /// the root and checks each file and folder for reparse points before deleting it.
 /// </summary>
 internal static void DeleteOwnedTree(string root,string path) {
  string full=Path.GetFullPath(path); if(!full.StartsWith(root+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("拒绝清理游戏目录之外的文件。"));
  AssertNoReparse(full); foreach(var file in Directory.GetFiles(full)) { AssertNoReparse(file); File.Delete(file); } foreach(var dir in Directory.GetDirectories(full)) DeleteOwnedTree(root,dir); Directory.Delete(full);
 }
 /// <summary>
 /// Copies this exe to a randomly named file in the temp or --worker-directory= folder. It passes
 /// the root, its own process id and the silent, test and log flags.
 /// </summary>
 internal static void StartUninstallWorker(string root) {
  root=NormalizeRoot(root); CheckRunning(root); string tempRoot=Value("--worker-directory=")??Path.GetTempPath(); Directory.CreateDirectory(tempRoot); string worker=Path.Combine(tempRoot,"RalriZoUninstall-"+Guid.NewGuid().ToString("N")+".exe");
  File.Copy(Assembly.GetExecutingAssembly().Location,worker); string args="--uninstall-worker --root=\""+root+"\" --wait-pid="+Process.GetCurrentProcess().Id+(Silent?" --silent":"")+(TestMode?" /INSTALLTEST=1":"")+(string.IsNullOrWhiteSpace(LogPath)?"":" /LOG=\""+LogPath+"\"");
  // Mono reads its dllmap from the exe's own .config and finds the win32 stand-in beside the exe, so
  // the worker copy takes both along there (Windows has neither need).
  string self=Assembly.GetExecutingAssembly().Location, stub=Path.Combine(Path.GetDirectoryName(self),"libwin32stub.so"); if(Path.DirectorySeparatorChar=='/' && File.Exists(self+".config")) { File.Copy(self+".config",worker+".config"); if(File.Exists(stub) && !File.Exists(Path.Combine(tempRoot,"libwin32stub.so"))) File.Copy(stub,Path.Combine(tempRoot,"libwin32stub.so")); }
  // Does not wait. This process exits right after, which is what the worker's --wait-pid= waits
  // for.
  Process.Start(new ProcessStartInfo(worker,args){ UseShellExecute=false, CreateNoWindow=true });
 }
 /// <summary>
 /// Runs only when the state file and the registry entry both match this root. It builds a set of
 /// owned files, deletes those alone, prunes empty folders, and removes shortcuts and the key. The
 /// root itself is removed only if nothing else is left in it.
 /// </summary>
 internal static void Uninstall(string requestedRoot) {
  string root=NormalizeRoot(requestedRoot); CheckRunning(root); string statePath=Path.Combine(root,StateName);
  if(!File.Exists(statePath)) throw new InvalidOperationException(DesktopLocale.T("缺少安装信息，已停止卸载。"));
  var state=Json.Deserialize<InstallState>(File.ReadAllText(statePath,Encoding.UTF8));
  if(state.productId!=ProductId || state.testMode!=TestMode || !string.Equals(root,state.installPath,StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("安装路径与登记信息不符，已停止卸载。"));
  using(var key=Registry.CurrentUser.OpenSubKey(RegistryPath)) if(key==null || !string.Equals(Convert.ToString(key.GetValue("InstallLocation")),root,StringComparison.OrdinalIgnoreCase)) throw new InvalidOperationException(DesktopLocale.T("卸载登记不存在或路径不符。"));
	  // The update lock is held while files are deleted, so another process holding it makes
	  // uninstall stop.
	  using(new FileStream(Path.Combine(root,".update-lock"),FileMode.OpenOrCreate,FileAccess.ReadWrite,FileShare.None,4096,FileOptions.DeleteOnClose)) {
   var owned=new HashSet<string>(StringComparer.OrdinalIgnoreCase); foreach(var item in state.files) owned.Add(SafePath(root,item));
   // Each version folder's release.json holds a base64-encoded payload index. Paths must start
   // with "Game/" and have no empty, "." or ".." segments. For example, "Game/bin/a.dll" maps to
   // versions\<v>\Game\bin\a.dll.
   string versions=SafePath(root,"versions"); if(Directory.Exists(versions)) foreach(var versionDir in Directory.GetDirectories(versions)) { AssertNoReparse(versionDir); string release=Path.Combine(versionDir,"release.json"); if(!File.Exists(release)) continue; var manifest=Json.Deserialize<Dictionary<string,object>>(File.ReadAllText(release,Encoding.UTF8)); object b64; if(!manifest.TryGetValue("payload",out b64)) continue; var payload=Json.Deserialize<PayloadIndex>(Encoding.UTF8.GetString(Convert.FromBase64String(Convert.ToString(b64)))); if(payload.files==null) continue; foreach(var item in payload.files) { if(!item.path.StartsWith("Game/",StringComparison.Ordinal) || item.path.Split('/').Any(s=>s==".."|| s=="."|| s=="")) throw new InvalidDataException(DesktopLocale.T("更新清单路径无效，已停止卸载。")); string file=SafePath(Path.Combine(versionDir,"Game"),item.path.Substring(5)); owned.Add(file); } owned.Add(release); }
   // Only cache names of 64 hex characters, optionally ending in ".partial", are treated as owned.
   string cacheDir=SafePath(root,"cache"); if(Directory.Exists(cacheDir)) foreach(var cacheFile in Directory.GetFiles(cacheDir)) { if(Regex.IsMatch(Path.GetFileName(cacheFile),"^[0-9a-f]{64}(\\.partial)?$")) { AssertNoReparse(cacheFile); owned.Add(cacheFile); } }
   foreach(var item in new[]{".setup.lock","current.json","current.json.bak","current.json.new","installed-manifest.json","launcher-config.json","launcher.log","logs/launcher.log","update-state.json",".update.lock"}) owned.Add(SafePath(root,item));
   // Shortcuts are matched before any deletion because ShortcutTargets needs the target exe to
   // still exist.
   var shortcutFiles=new List<string>(); if(!TestMode) {
    string group=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"冰雪大作战"), newGroup=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"ICE CLASH");
    string desktopRoot=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
    foreach(var item in new[]{Path.Combine(group,"冰雪大作战.lnk"),Path.Combine(newGroup,"ICE CLASH.lnk"),Path.Combine(desktopRoot,"冰雪大作战.lnk"),Path.Combine(desktopRoot,"ICE CLASH.lnk")}) if(ShortcutTargets(item,Path.Combine(root,"RalriZoLauncher.exe"))) shortcutFiles.Add(item);
    foreach(var item in new[]{Path.Combine(group,"卸载冰雪大作战.lnk"),Path.Combine(newGroup,"Uninstall ICE CLASH.lnk")}) if(ShortcutTargets(item,Path.Combine(root,"Uninstall.exe"))) shortcutFiles.Add(item);
   }
   foreach(var file in owned) if(File.Exists(file)) File.Delete(file);
   if(Directory.Exists(versions)) RemoveEmptyDirectories(versions); if(Directory.Exists(cacheDir)) RemoveEmptyDirectories(cacheDir);
   string logs=SafePath(root,"logs"); if(Directory.Exists(logs)) RemoveEmptyDirectories(logs);
   string licenses=SafePath(root,"licenses"); if(Directory.Exists(licenses)) RemoveEmptyDirectories(licenses);
   File.Delete(statePath);
   // Each group is emptied of our shortcuts and then removed if empty. The final loop removes
   // desktop shortcuts, which sit outside both groups.
   if(!TestMode) { foreach(var group in new[]{Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"冰雪大作战"),Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs),"ICE CLASH")}) { foreach(var shortcut in shortcutFiles) if(File.Exists(shortcut)) File.Delete(shortcut); if(Directory.Exists(group) && !Directory.EnumerateFileSystemEntries(group).Any()) Directory.Delete(group); } foreach(var shortcut in shortcutFiles) if(File.Exists(shortcut)) File.Delete(shortcut); }
   Registry.CurrentUser.DeleteSubKeyTree(RegistryPath,false);
  }
  // This runs after the lock file has been closed and deleted, so the lock itself does not keep
  // the root non-empty.
  if(!Directory.EnumerateFileSystemEntries(root).Any()) Directory.Delete(root); WriteLog("UNINSTALL_OK "+root);
 }
 /// <summary>
 /// Recurses depth-first, skips child folders that are reparse points, and deletes a folder only if
 /// it ends up empty.
 /// </summary>
 internal static void RemoveEmptyDirectories(string directory) { AssertNoReparse(directory); foreach(var child in Directory.GetDirectories(directory)) if((File.GetAttributes(child)&FileAttributes.ReparsePoint)==0) RemoveEmptyDirectories(child); if(!Directory.EnumerateFileSystemEntries(directory).Any()) Directory.Delete(directory); }
}
}
