// IceLocalization over the shipped catalog (Resources/localization): the locale switch, saved for the
// game (PlayerPrefs) and in HKCU\Software\IceClash\UiLanguage for the launcher and installer; pattern
// translation with captures; fallbacks; labels bound with IceLocalization.Bind follow the switch.
// HOME points at a temporary folder meanwhile (Mono's registry files and the player's prefs live under it).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[CollectionDefinition("IceLocale", DisableParallelization = true)]
public class IceLocaleCollection { }

[Collection("IceLocale")]
public class LocalizationTests : IDisposable
{
    readonly string home = Path.Combine(Path.GetTempPath(), "ice-locale-" + Guid.NewGuid().ToString("N"));
    readonly string previousHome = Environment.GetEnvironmentVariable("HOME");
    readonly string original;

    public LocalizationTests()
    {
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        original = IceLocalization.Locale;
    }

    public void Dispose()
    {
        IceLocalization.SetLocale(original, false);
        Environment.SetEnvironmentVariable("HOME", previousHome);
        Directory.Delete(home, true);
    }

    static string Root()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "Program.sln"))) return dir.FullName;
        throw new DirectoryNotFoundException("Program.sln");
    }

    [Fact] // A locale chosen in the game is the one the launcher then shows
    public void SetLocaleSwitchesSavesRaisesChangedAndTheLauncherFollows()
    {
        string target = original == "ja" ? "ko" : "ja";
        int changed = 0;
        Action count = () => changed++;
        IceLocalization.Changed += count;
        try
        {
            Assert.True(IceLocalization.SetLocale(target, false));
            Assert.Equal(1, changed);
            Assert.Equal(target, IceLocalization.Locale);
            Assert.Equal(target, PlayerPrefs.GetString("Ice.Locale.v1", ""));
            Assert.True(IceLocalization.SetLocale(target, false));   // the current locale: no reload, no event
            Assert.False(IceLocalization.SetLocale("de", false));
            Assert.Equal(1, changed);
            Assert.Equal(target, IceLocalization.Locale);
        }
        finally { IceLocalization.Changed -= count; }
        string values = File.ReadAllText(Path.Combine(home, ".mono", "registry", "CurrentUser", "software", "iceclash", "values.xml"));
        Assert.Matches("<value name=\"UiLanguage\"\\s+type=\"string\">" + target + "</value>", values);

        // The launcher (its own process, same HOME) reads the value and reports in that language.
        string root = Root(), report = Path.Combine(home, "report.json"), game = Directory.CreateDirectory(Path.Combine(home, "game")).FullName;
        File.WriteAllText(Path.Combine(game, "launcher-config.json"), "{\"feedUrl\":\"http://127.0.0.1:9/feed/manifest.json\",\"websiteUrl\":\"http://127.0.0.1:9/\"}");
        string launcher = Directory.GetFiles(Path.Combine(root, "RalriZo", "bin"), "RalriZoLauncher.exe", SearchOption.AllDirectories).First();
        var start = new ProcessStartInfo("mono", "\"" + launcher + "\" --inspect --root \"" + game + "\" --report \"" + report + "\"") { UseShellExecute = false };
        start.EnvironmentVariables["HOME"] = home;
        using (var child = Process.Start(start)) { Assert.True(child.WaitForExit(30000)); Assert.Equal(1, child.ExitCode); }
        var catalog = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(root, "RalriZo", "DesktopLocales.json")));
        string expected = (string)catalog["尚未安装游戏。"][Array.IndexOf(IceLocalization.Supported, target)];
        Assert.Equal(expected, (string)Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(report))["error"]);
    }

    [Fact]
    public void PatternsTranslateWithCapturesAndMissingTextFallsBack()
    {
        IceLocalization.SetLocale("fr", false);
        Assert.Equal("Offre de 120 or pour 7 diamants", IceLocalization.T("挂单 120 金币，售价 7 钻石"));
        Assert.Equal("30 or reçu de Ann", IceLocalization.T("收到 Ann 赠送的 30 金币"));      // captures reordered
        Assert.Equal("L'enregistrement 3 est invalide : 背包已满", IceLocalization.T("第 3 条记录无效：背包已满"));
        IceLocalization.SetLocale("en", false);
        Assert.Equal("Not set: Weapon", IceLocalization.Format("尚未配置：{0}", IceLocalization.T("武器")));
        Assert.Equal("Ammo 12", string.Format(IceLocalization.Get("ui", "Battle_AmmoCount", "AmmoCount"), 12));
        Assert.Equal("挂单 一百 金币，售价 7 钻石", IceLocalization.T("挂单 一百 金币，售价 7 钻石"));   // no pattern matches
        Assert.Equal("尚未收录的文字", IceLocalization.T("尚未收录的文字"));
        Assert.Equal("", IceLocalization.T(null));
        Assert.Equal("Fallback", IceLocalization.Get("ui", "NoSuchKey", "Fallback"));
        Assert.Equal("", IceLocalization.Get("ui", "NoSuchKey", null));
        Assert.Equal("Equip", IceLocalization.Get("script", "ItemPanel_007", "?"));
        IceLocalization.SetLocale("zh-Hant", false);
        Assert.Equal("確認丟棄 ×", IceLocalization.T("确认丢弃 ×"));
        Assert.Equal(1, platform_config_common.languageType);
        IceLocalization.SetLocale("ko", false);
        Assert.Equal(2, platform_config_common.languageType);
        // Every source the catalog holds has text in every locale (none falls back to English).
        foreach (var text in new[] { "开始行动", "Exit game?", "制式步枪", "]第", "队[-]" })
            foreach (var locale in IceLocalization.Supported)
            {
                IceLocalization.SetLocale(locale, false);
                Assert.False(string.IsNullOrEmpty(IceLocalization.T(text)));
            }
    }

    [Fact] // labels bound to a source follow the switch unless other code changed their text
    public void BoundTextFollowsTheLocaleUntilEditedElsewhere()
    {
        IceLocalization.SetLocale("en", false);
        var bound = new GameObject("Bound").AddComponent<UnityEngine.UI.Text>();
        var edited = new GameObject("Edited").AddComponent<UnityEngine.UI.Text>();
        IceLocalization.Bind(bound, "开始行动");
        IceLocalization.Bind(edited, "开始行动");
        // An NGUI label bound while it still shows its original text takes the catalog entry.
        var label = new GameObject("Label").AddComponent<UILabel>();
        label.text = "维修";
        IceLocalization.Bind(label, "ui", "Preparation_Repair", "维修");
        Assert.Equal("Start Operation", bound.text);
        Assert.Equal("Repair Gear", label.text);
        IceLocalization.SetLocale("es", false);
        Assert.Equal("Iniciar misión", bound.text);
        Assert.Equal("Reparar equipo", label.text);
        edited.text = "Ready?";
        IceLocalization.SetLocale("ja", false);
        Assert.Equal("行動開始", bound.text);
        Assert.Equal("Ready?", edited.text);
        UnityEngine.Object.DestroyImmediate(bound.gameObject);
        UnityEngine.Object.DestroyImmediate(edited.gameObject);
        UnityEngine.Object.DestroyImmediate(label.gameObject);
    }
}
