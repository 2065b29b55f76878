// The QA harnesses, each started from the built player with its flag against the
// service stand-in on loopback; each runs until absent Lua/NGUI content stops it and leaves its
// report or log lines. Then the harnesses' own refusals.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("IcePcShell")]
public class HarnessTests : IDisposable
{
	readonly System.Collections.Generic.List<string> folders = new System.Collections.Generic.List<string>();

	public void Dispose() { foreach (string folder in folders) try { Directory.Delete(folder, true); } catch (IOException) { } }

	[Serializable] class LocaleReport { public bool passed; public string error, initialLocale, restoredLocale; public string[] locales; }
	[Serializable] class Page { public string locale, page, status, reason; }
	[Serializable] class LocalesReport { public bool complete; public int expectedPages; public string[] requestedLocales; public Page[] pages; }

	string Folder() { string path = Path.Combine(Path.GetTempPath(), "ice-harness-" + Guid.NewGuid().ToString("N")); Directory.CreateDirectory(path); folders.Add(path); return path; }

	/// <summary>Runs IcePcTest.exe with the arguments; the exit code and its log (errors after the rest).</summary>
	static int Run(string arguments, out string log, int seconds = 120)
	{
		var start = IceServiceProcess.Mono(IceServiceProcess.Find("out", "Game", "IcePcTest.exe"), arguments);
		start.RedirectStandardError = true;
		using (var process = Process.Start(start))
		{
			var output = process.StandardOutput.ReadToEndAsync();
			var errors = process.StandardError.ReadToEndAsync();
			if (!process.WaitForExit(seconds * 1000)) { process.Kill(); throw new TimeoutException(arguments); }
			log = output.Result + errors.Result;
			return process.ExitCode;
		}
	}

	[Fact]
	public void LocaleSmokeSignsInNothingWithoutTheStartPanelAndReportsWhy()
	{
		string dir = Folder();
		using (var service = new IceServiceProcess("--account qalocale001:Locale-12345"))
		{
			Assert.Equal(1, Run("--ice-locale-smoke --ice-locale-account qalocale001 --ice-locale-report-dir \"" + dir + "\" --ice-locale-languages fr,ja --ice-account-service " + service.Url, out string log));
			var report = JsonUtility.FromJson<LocaleReport>(File.ReadAllText(Path.Combine(dir, "result.json")));
			Assert.False(report.passed);
			// The first page it needs is the original start panel (NGUI/Lua content).
			Assert.StartsWith("System.Exception: Original login is visible in fr", report.error);
			Assert.Equal(new[] { "fr", "ja" }, report.locales);
			Assert.Equal(report.initialLocale, report.restoredLocale);
			// A lobby-only pass skips the login pages and stops at the Lua sign-in.
			string lobby = Folder();
			Assert.Equal(1, Run("--ice-locale-smoke --ice-locale-account qalocale001 --ice-locale-report-dir \"" + lobby + "\" --ice-locale-pages lobby --ice-account-service " + service.Url, out log));
			Assert.StartsWith("System.Exception: Real isolated account login started", JsonUtility.FromJson<LocaleReport>(File.ReadAllText(Path.Combine(lobby, "result.json"))).error);
		}
	}

	[Fact]
	public void BattleLocaleEvidenceRunsInARaidBegunOnTheServiceAndLeavesIt()
	{
		string dir = Folder();
		using (var service = new IceServiceProcess("--account qabattle001:Battle-12345"))
		{
			Assert.Equal(1, Run("--ice-battle-locales --ice-mode-ui-evidence --ice-battle-locale-list en,fr --ice-online-account qabattle001 --ice-online-password Battle-12345 --ice-online-report-dir \"" + dir + "\" --ice-account-service " + service.Url, out string log));
			Assert.Contains("ICE_QA_CHECK PASS service reserves the raid", log);
			Assert.Contains("ICE_QA_CHECK PASS shell starts the battle for the raid", log);
			var report = JsonUtility.FromJson<LocalesReport>(File.ReadAllText(Path.Combine(dir, "battle-locales-result.json")));
			Assert.Equal(new[] { "en", "fr" }, report.requestedLocales);
			Assert.Equal(30, report.expectedPages);
			Assert.Equal(30, report.pages.Length);
			// The raid's own HUD, menu, leave dialog, bag and supply screens are captured in both locales;
			// the skill bar (NGUI battle panel) and hover tooltips (the scene's EventSystem) are content.
			foreach (string page in new[] { "hud", "evac-info", "menu", "leave-confirmation", "bag", "bag-bottom", "supply" })
				Assert.Equal(2, report.pages.Count(p => p.page == page && p.status == "captured"));
			Assert.Equal(8, report.pages.Count(p => p.page.StartsWith("skill-") && p.status == "unavailable"));
			Assert.True(File.Exists(Path.Combine(dir, "fr-battle-hud.png")));
			Assert.False(report.complete);
			// The mode pass asks for the French team round, which the Lua matchmaking round sets up.
			Assert.Contains("ICE_QA_CHECK FAIL mode-ui-evidence: InvalidOperationException: Mode evidence requires the declared French team scenario.", log);
			Assert.Contains("ICE_QA_CHECK PASS raid left and settled", log);
			Assert.Contains("ICE_QA_FAIL", log);
		}
	}

	[Fact]
	public void GraphicsSmokeAppliesEachTierWatchdogAndBattle()
	{
		Assert.Equal(0, Run("--ice-graphics-smoke", out string log));
		foreach (string tier in new[] { "Low", "Medium", "High" })
			Assert.Contains("ICE_QA_CHECK PASS tier " + tier + " applied and saved under IcePc.GraphicsQA.Tier", log);
		Assert.Contains("ICE_PC_GRAPHICS tier=0 msaa=0", log);
		Assert.Contains("ICE_PC_GRAPHICS tier=2 msaa=4", log);
		Assert.Equal(3, log.Split('\n').Count(l => l.StartsWith("ICE_QA_CHECK PASS watchdog applies tier")));
		Assert.Contains("ICE_QA_PASS", log);
		// A named profile checks only its tier, under a key of its own.
		Assert.Equal(0, Run("--ice-graphics-smoke --ice-graphics-profile Low", out log));
		Assert.Contains("ICE_QA_CHECK PASS tier Low applied and saved under IcePc.GraphicsQA.Tier.Low", log);
		Assert.DoesNotContain("tier Medium applied", log);
	}

	[Fact]
	public void AccountsSmokeSignsInRemembersAndSignsOut()
	{
		using (var service = new IceServiceProcess("--account qaaccounts001:Accounts-12345"))
		{
			Assert.Equal(0, Run("--ice-pc-accounts-smoke --ice-online-account qaaccounts001 --ice-online-password Accounts-12345 --ice-account-service " + service.Url, out string log));
			Assert.Contains("ICE_QA_ACCOUNTS service=" + service.Url + " account=qaaccounts001", log);
			Assert.Contains("ICE_QA_CHECK PASS session is remembered for the next start", log);
			Assert.Contains("ICE_QA_CHECK PASS sign-out ends and forgets the session", log);
			Assert.Contains("ICE_QA_CHECK PASS a wrong password is refused", log);
			Assert.DoesNotContain("token", log);
		}
		// Without a service the sign-in has no answer to give, and the pass fails.
		Assert.Equal(1, Run("--ice-pc-accounts-smoke --ice-online-account qaaccounts001 --ice-online-password Accounts-12345 --ice-account-service http://127.0.0.1:9", out string failed));
		Assert.Contains("ICE_QA_CHECK FAIL QA account signs in", failed);
	}

	[Fact]
	public void SmokeCaptureWritesTheScreenshotOfTheLocalBattle()
	{
		string shot = Path.Combine(Folder(), "battle.png");
		Assert.Equal(0, Run("--ice-smoke --ice-capture \"" + shot + "\"", out string log));
		Assert.Contains("ICE_LOCAL_CAPTURE_COMPLETE: " + shot, log);
		Assert.Contains("ICE_LOCAL_SMOKE_PASS", log);
		Assert.True(new FileInfo(shot).Length > 0);
	}

	[Fact]
	public void HarnessesRefuseWhatTheyMayNotRunWith()
	{
		string dir = Folder();
		// The locale pass: only its fixed account, a rooted report folder and supported locales.
		Assert.Equal(1, Run("--ice-locale-smoke --ice-locale-account someoneelse --ice-locale-report-dir \"" + dir + "\"", out string log));
		Assert.Contains("ICE_LOCALE_QA requires qalocale001, absolute report path and loopback service", log);
		Assert.Equal(1, Run("--ice-locale-smoke --ice-locale-account qalocale001 --ice-locale-report-dir relative/dir", out log));
		Assert.Contains("ICE_LOCALE_QA requires qalocale001", log);
		Assert.Equal(1, Run("--ice-locale-smoke --ice-locale-account qalocale001 --ice-locale-report-dir \"" + dir + "\" --ice-locale-languages fr,de", out log));
		Assert.Contains("ICE_LOCALE_QA Unsupported QA locale", log);
		Assert.Empty(Directory.GetFiles(dir));
		// The capture needs an absolute path: a smoke run stops with 2.
		Assert.Equal(2, Run("--ice-smoke --ice-capture shot.png", out log));
		Assert.Contains("ICE_LOCAL_CAPTURE_FAIL", log);
		// Without an account no raid begins, and the evidence refuses the local round.
		Assert.Equal(1, Run("--ice-battle-locales --ice-online-report-dir \"" + dir + "\"", out log));
		Assert.Contains("ICE_QA_STOPPED no account session", log);
		Assert.Contains("ICE_QA_CHECK FAIL battle-locales: InvalidOperationException: A real active raid is required for locale evidence.", log);
	}
}
