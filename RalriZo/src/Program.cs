/*
 * Parses the command line, then either runs an updater with no window, or shows the launcher
 * window on a message loop. In the no-window mode the outcome is reported through the exit code
 * and an optional JSON report file. DesktopLocale takes a UI language from the registry and then
 * from --language= or /LANG= arguments. It translates strings from an embedded JSON catalog, where
 * each source string maps to an array with one entry per locale, in the same order as Supported.
 * Text with no exact catalog entry is translated piece by piece, longest known substring first.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Web.Script.Serialization;

namespace RalriZo {
    public static class Program {
        [STAThread]
        public static int Main(string[] args) {
            // Runs first so that a language argument overrides the registry value before any
            // option error below is translated.
            DesktopLocale.Initialize(args);
            // These two switches turn off legacy path handling and long-path blocking, so paths
            // longer than the old limit are accepted.
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
            AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 6;
            string installRoot = AppDomain.CurrentDomain.BaseDirectory;
            string report = null, message = null;
            int instances = 1;
            bool headless = args.Contains("--headless-update") || args.Contains("--inspect");
            for (int a = 0; a < args.Length; a++) {
                // A value option takes the next argument through ++a; a trailing option with no
                // value falls to the else branch, so a lone "--root" sets the incomplete-arguments
                // message.
                if ((args[a] == "--root" || args[a] == "--report" || args[a] == "--show-error" || args[a] == "--instances") && a + 1 < args.Length) {
                    string key = args[a], value = args[++a];
                    // Only exactly 1 is accepted: "--instances 2" or "--instances abc" resets
                    // instances to 1 and sets an error message.
                    if (key == "--root") installRoot = value; else if (key == "--report") report = value; else if (key == "--show-error") message = value;
                    else if (!int.TryParse(value, out instances) || instances != 1) { instances = 1; message = DesktopLocale.T("Multi-instance access requires an authorized tool."); }
                } else if (args[a] == "--root" || args[a] == "--report" || args[a] == "--show-error" || args[a] == "--instances")
                    message = DesktopLocale.T("启动参数不完整，请使用桌面游戏图标重新启动。");
            }
            if (message != null && message.Length > 1200) message = message.Substring(0, 1200);
            // --show-error forces the window even when --headless-update or --inspect was also
            // given.
            if (args.Contains("--show-error")) headless = false;
            if (headless) {
                Outcome result;
                try {
                    // An argument error never reaches the updater; the outer catch turns it into a
                    // failed Outcome carrying that message.
                    if (message != null) throw new InvalidDataException(message);
                    using (var updater = new Updater(installRoot)) {
                        // Errors from Inspect or Update are written onto the updater's own result,
                        // so the fields it already filled are kept.
                        try { if (args.Contains("--inspect")) updater.Inspect(CancellationToken.None); else updater.Update(CancellationToken.None); }
                        catch (Exception ex) { updater.result.ok = false; updater.result.error = ex.Message; }
                        result = updater.result;
                    }
                } catch (Exception ex) { result = new Outcome { ok = false, error = ex.Message }; }
                // The report is the serialized Outcome in UTF-8, and the exit code is 0 only when
                // ok is true.
                if (report != null) File.WriteAllText(report, new JavaScriptSerializer().Serialize(result), Encoding.UTF8);
                return result.ok ? 0 : 1;
            }
            Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
            using (var launcher = new LauncherWindow(installRoot, report, instances, message)) {
                using (var context = new ApplicationContext()) {
                    // Closing the launcher ends the context's message loop, which lets Main
                    // return.
                    launcher.FormClosed += (_, __) => context.ExitThread(); launcher.Start(); Application.Run(context);
                }
            }
            return 0;
        }
    }
}
public static class DesktopLocale {
    public static string Locale = "en";
    /// <summary>
    /// Each value array is indexed by the locale's position in Supported.
    /// </summary>
    static Dictionary<string, string[]> entries;
    static string[] ordered;
    static readonly string[] Supported = new[] { "en", "es", "fr", "ja", "ko", "zh-Hant" };
    static DesktopLocale() {
        try {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\IceClash")) if (key != null) Set(Convert.ToString(key.GetValue("UiLanguage")));
        } catch { }
        using (Stream stream = typeof(DesktopLocale).Assembly.GetManifestResourceStream("DesktopLocales")) {
            if (stream == null) throw new InvalidDataException("Desktop translation catalog is missing.");
            using (var reader = new StreamReader(stream, Encoding.UTF8))
                entries = new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string, string[]>>(reader.ReadToEnd());
        }
        // Keys are sorted longest first, so the first match found at a position is the longest
        // one; "Play now" wins over "Play".
        ordered = entries.Keys.OrderByDescending(s => s.Length).ToArray();
    }
    /// <summary>
    /// An unsupported locale is ignored and the previous one stays.
    /// </summary>
    public static void Set(string locale) { if (Array.IndexOf(Supported, locale) >= 0) Locale = locale; }
    public static void Initialize(string[] args) {
        foreach (string a in args) {
            if (a.StartsWith("--language=", StringComparison.Ordinal)) Set(a.Substring("--language=".Length));
            else if (a.StartsWith("/LANG=", StringComparison.OrdinalIgnoreCase)) Set(a.Substring("/LANG=".Length));
        }
    }
    public static string T(string source) {
        // Null becomes "", and an empty string is returned unchanged.
        if (string.IsNullOrEmpty(source)) return source ?? "";
        int index = Array.IndexOf(Supported, Locale); string[] values;
        if (entries.TryGetValue(source, out values)) return values[index];
        StringBuilder result = new StringBuilder(); int position = 0;
        while (position < source.Length) {
            string match = null;
            foreach (string candidate in ordered)
                if (candidate.Length <= source.Length - position && string.CompareOrdinal(source, position, candidate, 0, candidate.Length) == 0) { match = candidate; break; }
            // Characters with no matching key are copied as they are, so "Play now!" becomes the
            // translation of "Play now" followed by "!".
            if (match == null) result.Append(source[position++]); else { result.Append(entries[match][index]); position += match.Length; }
        }
        return result.ToString();
    }
    public static string BodyFont {
        get {
            switch (Locale) {
                case "ja": return "Yu Gothic UI";
                case "ko": return "Malgun Gothic";
                case "zh-Hant": return "Microsoft JhengHei UI";
                default: return "Segoe UI";
            }
        }
    }
}
