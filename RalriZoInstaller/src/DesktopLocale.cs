/*
 * Holds the UI language and translates the installer's built-in Chinese strings through a catalog
 * embedded as a JSON resource. Each catalog entry maps a source string to an array whose positions
 * follow the Supported list. The static constructor takes the language from the registry value,
 * and Initialize lets command-line arguments override it afterwards. T looks up whole strings
 * first and then falls back to greedy longest-key substitution.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;
using System.Linq;
using Microsoft.Win32;
using System.Text;

public static class DesktopLocale {
    public static string Locale = "en";
    /// <summary>
    /// Source text to translations, indexed by the position of Locale in Supported.
    /// </summary>
    private static Dictionary<string, string[]> entries;
    /// <summary>
    /// Catalog keys sorted longest first, so the fallback scan in T prefers the longest match.
    /// </summary>
    private static string[] ordered;
    private static readonly string[] Supported = new string[] { "en", "es", "fr", "ja", "ko", "zh-Hant" };

    static DesktopLocale() {
        // Registry errors are swallowed so a bad value leaves the default "en"; Set rejects
        // anything that is not an exact supported code.
        try { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\IceClash")) if (key != null) Set(Convert.ToString(key.GetValue("UiLanguage"))); } catch {}
        using (Stream stream = typeof(DesktopLocale).Assembly.GetManifestResourceStream("DesktopLocales")) {
            if (stream == null) throw new InvalidDataException("Desktop translation catalog is missing.");
            using (StreamReader reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                entries = new JavaScriptSerializer().Deserialize<Dictionary<string, string[]>>(reader.ReadToEnd());
        }
        ordered = entries.Keys.OrderByDescending(s => s.Length).ToArray();
    }

    public static void Set(string locale) {
        if (Array.IndexOf(Supported, locale) >= 0) Locale = locale;
    }

    /// <summary>
    /// Arguments apply in order, so a later language switch overrides an earlier one.
    /// </summary>
    public static void Initialize(string[] args) {
        foreach (string argument in args) {
            if (argument.StartsWith("--language=", StringComparison.Ordinal)) Set(argument.Substring(11));
            else if (argument.StartsWith("/LANG=", StringComparison.OrdinalIgnoreCase)) Set(argument.Substring(6));
        }
    }

    public static string T(string source) {
        if (string.IsNullOrEmpty(source)) return source ?? "";
        int index = Array.IndexOf(Supported, Locale);
        string[] translated;
        if (entries.TryGetValue(source, out translated)) return translated[index];
        // With no exact entry, the loop scans left to right and replaces the longest key found at
        // each position. For example, with keys "安装" and "安装位置", the input "安装位置X" matches "安装位置"
        // and then copies "X" unchanged.
        StringBuilder result = new StringBuilder();
        for (int cursor = 0; cursor < source.Length; ) {
            string match = null;
            foreach (string key in ordered)
                if (key.Length <= source.Length - cursor && string.CompareOrdinal(source, cursor, key, 0, key.Length) == 0) { match = key; break; }
            if (match == null) result.Append(source[cursor++]);
            else { result.Append(entries[match][index]); cursor += match.Length; }
        }
        return result.ToString();
    }

    /// <summary>
    /// Languages without their own case here, such as en, es and fr, fall back to Segoe UI.
    /// </summary>
    public static string BodyFont {
        get {
            if (Locale == "ko") return "Malgun Gothic";
            if (Locale == "ja") return "Yu Gothic UI";
            if (Locale == "zh-Hant") return "Microsoft JhengHei UI";
            return "Segoe UI";
        }
    }
}
