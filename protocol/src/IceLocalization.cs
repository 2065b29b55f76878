/*
 * Translates UI text into one of six supported locales from JSON catalogs and keeps bound labels
 * in sync when the locale changes. Initialize runs once, restoring the saved locale and indexing
 * catalog entries by key, alias, source text and optional regex pattern. T, Get and Format look
 * text up, and Resolve falls back to English, then to the caller's text, when a translation is
 * empty. SetLocale persists the choice, bumps Revision and rebuilds config. Unless told not to, it
 * also asks the Lua side and the lobby reloader to rebuild, then raises Changed. Both label
 * components subscribe to Changed while enabled.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public static class IceLocalization
{
    /// <summary>
    /// PlayerPrefs key holding the chosen locale code.
    /// </summary>
    const string Preference = "Ice.Locale.v1";
    /// <summary>
    /// Win32 registry calls used only by SetLocale to mirror the chosen locale in the Windows
    /// registry.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegCreateKeyEx(IntPtr key, string subKey, int reserved, string className,
        uint options, uint access, IntPtr security, out IntPtr handle, out uint disposition);
    [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
    static extern int RegSetValueEx(IntPtr key, string name, int reserved, uint type,
        byte[] data, int count);
    [DllImport("advapi32.dll")]
    static extern int RegCloseKey(IntPtr key);
    /// <summary>
    /// Parallel arrays: NativeNames[i] is the display name of Supported[i], and Value maps each
    /// code to an Entry field.
    /// </summary>
    public static readonly string[] Supported = { "en", "es", "fr", "ja", "ko", "zh-Hant" };
    public static readonly string[] NativeNames = { "English", "Español", "Français", "日本語", "한국어", "繁體中文" };
    /// <summary>
    /// Filled by Initialize: keys by key and alias for Get, sources by exact source text for T; a
    /// later duplicate overwrites an earlier one.
    /// </summary>
    static readonly Dictionary<string, Entry> keys = new Dictionary<string, Entry>(StringComparer.Ordinal);
    static readonly Dictionary<string, Entry> sources = new Dictionary<string, Entry>(StringComparer.Ordinal);
    /// <summary>
    /// Locale:key markers already warned about, so each missing translation is logged once.
    /// </summary>
    static readonly HashSet<string> missing = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>
    /// Tried in load order by T when no exact source matches; the first regex that matches wins.
    /// </summary>
    static readonly List<KeyValuePair<Regex, Entry>> patterns = new List<KeyValuePair<Regex, Entry>>();
    static bool initialized;
    static string locale = "en";
    static Font latin;
    static Font universal;

    public static event Action Changed;
    public static string Locale { get { Initialize(); return locale; } }
    /// <summary>
    /// Incremented on each real locale change; IceLocaleLobbyReload compares it to drop stale
    /// reloads.
    /// </summary>
    public static int Revision { get; private set; }
    public static Font UiFont
    {
        get
        {
            Initialize();
            if (latin == null) latin = Resources.Load<Font>("font/community-latin");
            if (universal == null) universal = Resources.Load<Font>("font/community-universal");
            // Japanese, Korean and Traditional Chinese use the universal font, the others the
            // Latin one; if that did not load, universal and then Unity's built-in font are used.
            Font selected = locale == "ja" || locale == "ko" || locale == "zh-Hant" ? universal : latin;
            return selected ?? universal ?? Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        }
    }
    public static Font FontFor(string value)
    {
        Font font = UiFont;
        // Switches to the universal font at the first non-control character the locale font lacks;
        // null counts as empty and keeps the locale font.
        foreach (char character in value ?? string.Empty)
        {
            if (!font.HasCharacter(character) && !char.IsControl(character))
            {
                return universal ?? font;
            }
        }
        return font;
    }

    /// <summary>
    /// JsonUtility cannot read a top-level array, so each catalog file is an object with an entries
    /// list.
    /// </summary>
    [Serializable] sealed class Catalog { public Entry[] entries; }
    [Serializable] public sealed class Entry
    {
        public string key;
        public string source;
        public string en;
        public string es;
        public string fr;
        public string ja;
        public string ko;
        public string zhHant;
        /// <summary>
        /// Optional regex over source text; its capture groups fill {0}, {1} and so on in the
        /// translation.
        /// </summary>
        public string pattern;
        public string[] aliases;
    }

    public static void Initialize()
    {
        // Marked before loading, so catalogs are read once per process even if loading stops
        // partway.
        if (initialized) return;
        initialized = true;
        string stored = PlayerPrefs.GetString(Preference, "en");
        // An unknown stored code falls back to en; languageType is 1 for zh-Hant and 2 for every
        // other locale.
        locale = Array.IndexOf(Supported, stored) >= 0 ? stored : "en";
        platform_config_common.languageType = locale == "zh-Hant" ? 1 : 2;
        TextAsset[] catalogs = Resources.LoadAll<TextAsset>("localization");
        // Sorting by asset name makes the override order repeatable: for a duplicate key, alias or
        // source, the entry from the alphabetically last file wins.
        Array.Sort(catalogs, (a, b) => StringComparer.Ordinal.Compare(a.name, b.name));
        foreach (TextAsset file in catalogs)
        {
            Catalog catalog;
            // A file that fails to parse is logged and skipped without stopping the remaining
            // catalogs.
            try { catalog = JsonUtility.FromJson<Catalog>(file.text); }
            catch (Exception error) { Debug.LogError("ICE_LOCALE_CATALOG: " + file.name + " " + error.Message); continue; }
            if (catalog == null || catalog.entries == null) continue;
            foreach (Entry entry in catalog.entries)
            {
                if (entry == null || string.IsNullOrEmpty(entry.key)) continue;
                keys[entry.key] = entry;
                if (!string.IsNullOrEmpty(entry.pattern))
                {
                    patterns.Add(new KeyValuePair<Regex, Entry>(new Regex(entry.pattern, RegexOptions.CultureInvariant), entry));
                }
                if (entry.aliases != null)
                {
                    foreach (string alias in entry.aliases)
                    {
                        if (!string.IsNullOrEmpty(alias)) keys[alias] = entry;
                    }
                }
                if (!string.IsNullOrEmpty(entry.source)) sources[entry.source] = entry;
            }
        }
    }

    public static bool SetLocale(string value, bool rebuildInterface = true)
    {
        Initialize();
        if (Array.IndexOf(Supported, value) < 0) return false;
        // Unsupported codes return false and change nothing; re-selecting the current locale
        // returns true without saving, reloading or raising Changed.
        if (locale == value) return true;
        locale = value;
        platform_config_common.languageType = locale == "zh-Hant" ? 1 : 2;
        PlayerPrefs.SetString(Preference, locale);
        PlayerPrefs.Save();
        // The registry write is best effort: a failed key creation is ignored and an exception
        // only logs its type name, so the locale change still completes.
        try
        {
            const uint SetValue = 0x0002;
            IntPtr current;
            uint disposition;
            if (RegCreateKeyEx(new IntPtr(unchecked((int)0x80000001)),
                "Software\\IceClash", 0, null, 0, SetValue, IntPtr.Zero,
                out current, out disposition) == 0)
            {
                try
                {
                    // Stored as UTF-16 with a terminating null, counted in the length, e.g. "ko"
                    // becomes 6 bytes.
                    byte[] stored = Encoding.Unicode.GetBytes(locale + "\0");
                    RegSetValueEx(current, "UiLanguage", 0, 1, stored, stored.Length);
                }
                finally { RegCloseKey(current); }
            }
        }
        catch (Exception error)
        {
            Debug.LogWarning("ICE_LOCALE_DESKTOP_PREF: " + error.GetType().Name);
        }
        // Bumped before the reloads so the scheduled lobby reload captures the new number.
        Revision++;
        // Config is rebuilt only when its role table is already loaded.
        if (Config.t_roles != null) Config.Init();
        // Passing false keeps persistence and the Changed event but skips the Lua, lobby and PC
        // interface rebuilds.
        if (rebuildInterface)
        {
            Util.CallMethod("PcLocalization", "Reload");
            IceLocaleLobbyReload.Schedule(Revision);
            IcePcGame.RefreshLanguage();
        }
        if (Changed != null) Changed();
        return true;
    }

    /// <summary>
    /// Any locale not listed, en included, reads the en field.
    /// </summary>
    static string Value(Entry entry)
    {
        switch (locale)
        {
            case "es": return entry.es;
            case "fr": return entry.fr;
            case "ja": return entry.ja;
            case "ko": return entry.ko;
            case "zh-Hant": return entry.zhHant;
            default: return entry.en;
        }
    }
    /// <summary>
    /// An empty translation logs once per locale and key, then falls back to the English text, then
    /// the caller's fallback, then an empty string. In translations, both ## and {nn} become line
    /// breaks, e.g. "A##B" becomes two lines.
    /// </summary>
    static string Resolve(Entry entry, string fallback)
    {
        string value = Value(entry);
        if (string.IsNullOrEmpty(value))
        {
            string marker = locale + ":" + entry.key;
            if (missing.Add(marker)) Debug.LogWarning("ICE_LOCALE_MISSING: " + marker);
            value = string.IsNullOrEmpty(entry.en) ? fallback : entry.en.Replace("##", "\n").Replace("{nn}", "\n");
            return value == null ? "" : value;
        }
        return value.Replace("##", "\n").Replace("{nn}", "\n");
    }
    public static string T(string source)
    {
        // Null returns an empty string and empty returns itself, without loading the catalogs.
        if (string.IsNullOrEmpty(source)) return source ?? "";
        Initialize();
        Entry direct;
        // An exact source match takes priority over patterns; text matching neither is returned
        // unchanged.
        if (sources.TryGetValue(source, out direct)) return Resolve(direct, source);
        foreach (KeyValuePair<Regex, Entry> candidate in patterns)
        {
            Match match = candidate.Key.Match(source);
            if (!match.Success) continue;
            // Group 0 is the whole match, so only groups 1..n become arguments, e.g. "^Level
            // (\d+)$" on "Level 5" passes "5" as {0}.
            object[] values = new object[match.Groups.Count - 1];
            for (int i = 0; i < values.Length; i++) values[i] = match.Groups[i + 1].Value;
            return string.Format(CultureInfo.InvariantCulture, Resolve(candidate.Value, source), values);
        }
        return source;
    }
    public static string Get(string table, string key, string fallback)
    {
        Initialize();
        Entry entry;
        // The lookup key is table and key joined by a colon, e.g. roles and 12 give "roles:12"; a
        // miss returns the fallback or an empty string.
        return keys.TryGetValue(table + ":" + key, out entry) ? Resolve(entry, fallback) : (fallback ?? "");
    }

    public static string Format(string source, params object[] values)
    {
        // Arguments are formatted into the translated template with invariant culture, so numbers
        // do not follow the selected locale.
        return string.Format(CultureInfo.InvariantCulture, T(source), values);
    }

    public static void Bind(UILabel label, string table, string key, string original)
    {
        if (label == null) return;
        // An existing binding on the label's object is reused, so binding twice reconfigures it
        // rather than stacking components.
        IceLocalizedLabel binding = label.GetComponent<IceLocalizedLabel>();
        if (binding == null) binding = label.gameObject.AddComponent<IceLocalizedLabel>();
        binding.Configure(label, table, key, original);
    }
    public static void Bind(UnityEngine.UI.Text label, string source)
    {
        if (label == null) return;
        IceLocalizedText binding = label.GetComponent<IceLocalizedText>();
        if (binding == null) binding = label.gameObject.AddComponent<IceLocalizedText>();
        binding.Configure(label, source);
    }
}

public sealed class IceLocaleLobbyReload : MonoBehaviour
{
    /// <summary>
    /// A single persistent host, created on first use and kept across scene loads.
    /// </summary>
    static IceLocaleLobbyReload instance;
    public static void Schedule(int revision)
    {
        if (instance == null)
        {
            GameObject host = new GameObject("LocaleLobbyReload");
            DontDestroyOnLoad(host);
            instance = host.AddComponent<IceLocaleLobbyReload>();
        }
        // Stopping earlier coroutines leaves only the latest request, so rapid locale changes lead
        // to one CompleteReload.
        instance.StopAllCoroutines();
        instance.StartCoroutine(instance.Reopen(revision));
    }
    System.Collections.IEnumerator Reopen(int revision)
    {
        // Waits one frame, then skips the completion if another locale change has bumped Revision
        // meanwhile.
        yield return null;
        if (IceLocalization.Revision == revision) Util.CallMethod("PcLocalization", "CompleteReload");
    }
}

public sealed class IceLocalizedLabel : MonoBehaviour
{
    UILabel label;
    string table, key, original, last;
    public string LocalizedValue { get { return IceLocalization.Get(table, key, original); } }
    public void Configure(UILabel target, string tableName, string id, string fallback)
    {
        label = target; table = tableName; key = id; original = fallback;
        last = IceLocalization.Get(table, key, original);
        label.text = last;
        label.trueTypeFont = IceLocalization.FontFor(label.text);
        label.keepCrispWhenShrunk = UILabel.Crispness.Always;
    }
    /// <summary>
    /// Subscribed only while enabled, so a disabled label misses changes and keeps its old text
    /// until a later change.
    /// </summary>
    void OnEnable() { IceLocalization.Changed += Refresh; }
    void OnDisable() { IceLocalization.Changed -= Refresh; }
    void Refresh()
    {
        if (label == null) return;
        label.trueTypeFont = IceLocalization.FontFor(label.text);
        // The text is replaced only while it still shows the last value set here or the raw key,
        // so text written by other code is kept.
        if (label.text != last && label.text != key) return;
        last = IceLocalization.Get(table, key, original);
        label.text = last;
    }
}

public sealed class IceLocalizedText : MonoBehaviour
{
    UnityEngine.UI.Text label;
    string source, last;
    public void Configure(UnityEngine.UI.Text target, string value)
    {
        label = target; source = value; last = IceLocalization.T(value);
        label.text = last; label.font = IceLocalization.FontFor(label.text);
    }
    void OnEnable() { IceLocalization.Changed += Refresh; }
    void OnDisable() { IceLocalization.Changed -= Refresh; }
    void Refresh()
    {
        if (label == null) return;
        label.font = IceLocalization.FontFor(label.text);
        // Only text still equal to the last translation is replaced; anything another writer put
        // on the label is left alone.
        if (label.text != last) return;
        last = IceLocalization.T(source);
        label.text = last;
    }
}
