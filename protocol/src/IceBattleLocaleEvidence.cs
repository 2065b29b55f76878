/*
 * Collects screenshot and layout evidence of battle UI from a live raid, as coroutines driven by
 * the caller. Capture loops over the requested locales, switches each one in, and runs
 * CaptureCurrent, which opens or hovers each control and hands every state to Frame. Frame waits,
 * captures and appends one Page per state; Skip records states that cannot be reached. CaptureMode
 * is a separate pass for the French team mode: it captures the HUD, a held-Tab scoreboard and a
 * respawn screen if one appears. Both passes write their JSON report in a finally block, so a
 * report is written even when the pass stops early.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// One real-match evidence pass. Existing natural state only: no simulation freeze,
/// item/actor creation, purchase, pickup, death injection, or leave confirmation.
/// Screenshot numbers are therefore UI-reachability evidence, not benchmarks.
/// </summary>
public static class IceBattleLocaleEvidence {
  /// <summary>
  /// JSON record for CaptureMode; sameRaid is filled in only at the end, by comparing the current
  /// raid id with the one recorded at the start.
  /// </summary>
  [Serializable] private sealed class ModeReport {
    public string scope; public string mode; public string locale; public string raidId;
    public string deathStatus; // captured-natural-death | not-observed-within-60-seconds
    public bool hud; public bool scoreboard; public bool naturalRespawn;
    public bool sameRaid; public int deathTick;
  }
  /// <summary>Captures the French team HUD and the held-Tab scoreboard. Natural death is
  /// waited for ordinarily and is never applied, skipped, or manufactured.</summary>
  public static IEnumerator CaptureMode(string directory) {
    // The raid id is read here, before the try, so sameRaid can later tell whether the same raid
    // lasted through the whole pass.
    IceExtractionGame game = IceExtractionGame.Instance;
    ModeReport report = new ModeReport {
      scope = "French team HUD, actual held-Tab scoreboard, and natural respawn when observed within 60 seconds. An ordinary abandon receipt follows; this is not a full-match performance sample.",
      mode = IceLocalModes.ModeId, locale = IceLocalization.Locale,
      raidId = game.data.raid.id, deathStatus = "not-observed-within-60-seconds"
    };
    // This check is outside the try, so a wrong mode or locale throws without writing
    // mode-ui-result.json.
    if (report.mode != "team" || report.locale != "fr")
      throw new InvalidOperationException("Mode evidence requires the declared French team scenario.");
    try {
      // Let first-frame state settle before asking the real game for its image.
      float readyAt = Time.realtimeSinceStartup + 0.45f;
      while (Time.realtimeSinceStartup < readyAt) yield return null;
      // The extra frame after the 0.45 s real-time wait lets UI changes from the last waited frame
      // be laid out before capture.
      yield return null;
      IceLayoutEvidence.Capture(directory, "mode-hud");
      ScreenCapture.CaptureScreenshot(Path.Combine(directory, "fr-mode-hud.png")); report.hud = true;
      // The Tab press is sent to the OS, so it only reaches the game if this process's main window
      // is in front; with no window handle the scoreboard step is skipped and scoreboard stays
      // false.
      IntPtr window = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
      if (window != IntPtr.Zero) {
        SetForegroundWindow(window);
        float focusAt = Time.realtimeSinceStartup + 0.2f;
        while (Time.realtimeSinceStartup < focusAt) yield return null;
        if (GetForegroundWindow() == window) {
          try {
            // Sends a Tab key-down through user32; the finally below always sends the matching
            // key-up (flag 0x02), so Tab is never left held, even if the coroutine is stopped.
            keybd_event(0x09, 0, 0, UIntPtr.Zero);
            // Waits up to 2 s for Unity to see Tab as held; if it never does, the check below
            // fails and no scoreboard image is taken.
            float until = Time.realtimeSinceStartup + 2f;
            while (!Input.GetKey(KeyCode.Tab) && Time.realtimeSinceStartup < until) yield return null;
            float scoreAt = Time.realtimeSinceStartup + 0.45f;
            while (Time.realtimeSinceStartup < scoreAt) yield return null;
            yield return null;
            // Counts the scoreboard only if Tab is still held and ScoreRow0_1 exists with
            // non-empty text, so an empty or closed board is not recorded.
            if (Input.GetKey(KeyCode.Tab) && GameObject.Find("Scoreboard") != null &&
                GameObject.Find("ScoreRow0_1") != null &&
                !string.IsNullOrEmpty(GameObject.Find("ScoreRow0_1").GetComponent<Text>().text)) {
              IceLayoutEvidence.Capture(directory, "mode-scoreboard");
              ScreenCapture.CaptureScreenshot(Path.Combine(directory, "fr-mode-scoreboard.png")); report.scoreboard = true;
            }
          } finally { keybd_event(0x09, 0, 0x02, UIntPtr.Zero); }
        }
      }
      // Watches for up to 60 s of real time, and stops early if the battle ends or the raid
      // becomes null.
      float deadline = Time.realtimeSinceStartup + 60f;
      while (IcePcGame.InBattle && game.data.raid != null && Time.realtimeSinceStartup < deadline) {
        if (BattlePlayers.me != null && BattlePlayers.me.is_die) {
          // An is_die state is checked again after 0.2 s plus a frame, so a flag that clears at
          // once is not recorded as a death.
          float focusAt = Time.realtimeSinceStartup + 0.2f;
          while (Time.realtimeSinceStartup < focusAt) yield return null;
          yield return null;
          if (BattlePlayers.me.is_die) {
            IceLayoutEvidence.Capture(directory, "mode-respawn");
            ScreenCapture.CaptureScreenshot(Path.Combine(directory, "fr-mode-respawn.png"));
            // deathTick stores BattlePlayers.zhen at capture time; break ends the wait after the
            // first confirmed death.
            report.naturalRespawn = true; report.deathTick = BattlePlayers.zhen;
            report.deathStatus = "captured-natural-death"; break;
          }
        }
        yield return null;
      }
      yield return null;
    } finally {
      // A null raid, or a different id than the one read at the start, gives sameRaid false.
      report.sameRaid = game.data.raid != null && game.data.raid.id == report.raidId;
      File.WriteAllText(Path.Combine(directory, "mode-ui-result.json"), JsonUtility.ToJson(report, true));
    }
  }

  /// <summary>
  /// Win32 calls used only by CaptureMode to bring the window to the front and inject the Tab key.
  /// </summary>
  [DllImport("user32.dll")] private static extern bool SetForegroundWindow(IntPtr window);
  [DllImport("user32.dll")] private static extern IntPtr GetForegroundWindow();
  [DllImport("user32.dll")] private static extern void keybd_event(byte key, byte scan, uint flags, UIntPtr extra);
  /// <summary>
  /// Both switches are plain presence checks on the command line; neither takes a value.
  /// </summary>
  public static bool Enabled => Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-battle-locales") >= 0;
  public static bool ModeEvidenceEnabled => Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-mode-ui-evidence") >= 0;

  /// <summary>
  /// Returns every supported locale when --ice-battle-locale-list is absent; otherwise the next
  /// argument is split on commas and trimmed. For example "fr, de" gives ["fr","de"], while "fr,fr"
  /// or an unsupported code throws.
  /// </summary>
  private static string[] RequestedLocales() {
    string[] args = Environment.GetCommandLineArgs();
    int index = Array.IndexOf(args, "--ice-battle-locale-list");
    if (index < 0) return IceLocalization.Supported.ToArray();
    if (index + 1 >= args.Length)
      throw new ArgumentException("Battle locale list requires a comma-separated value.");
    string[] requested = args[index + 1].Split(',').Select(value => value.Trim()).ToArray();
    if (requested.Length == 0 || requested.Distinct().Count() != requested.Length ||
        requested.Any(value => !IceLocalization.Supported.Contains(value)))
      throw new ArgumentException("Battle locale list must contain unique supported locales.");
    return requested;
  }

  /// <summary>
  /// True only while the same raid is in battle, BattlePlayers.me exists and is not is_die, and the
  /// settlement screen is hidden. Every step checks this, so sampling stops once the natural match
  /// state changes.
  /// </summary>
  private static bool Active(string raid) {
    IceExtractionGame game = IceExtractionGame.Instance;
    return IcePcGame.InBattle && game != null && game.data != null && game.data.raid != null &&
      game.data.raid.id == raid && BattlePlayers.me != null && !BattlePlayers.me.is_die &&
      !IceSettlementPresentation.Visible;
  }

  /// <summary>
  /// Sends a synthetic pointer enter or exit to the named object at its screen position (null
  /// camera, as for an overlay canvas). It returns false when the object or EventSystem is missing,
  /// and callers record a skip in that case.
  /// </summary>
  private static bool Hover(string name, bool enter) {
    GameObject target = GameObject.Find(name);
    if (target == null || EventSystem.current == null) return false;
    PointerEventData data = new PointerEventData(EventSystem.current) {
      position = RectTransformUtility.WorldToScreenPoint(null, target.transform.position)
    };
    if (enter) ExecuteEvents.Execute(target, data, ExecuteEvents.pointerEnterHandler);
    else ExecuteEvents.Execute(target, data, ExecuteEvents.pointerExitHandler);
    return true;
  }

  /// <summary>
  /// Skipped states are still added as Page entries with status "unavailable", so any skip makes
  /// the report incomplete.
  /// </summary>
  private static void Skip(List<Page> pages, string page, string reason, string raid) {
    pages.Add(new Page { locale = IceLocalization.Locale, page = page, status = "unavailable", reason = reason, raidId = raid, tick = BattlePlayers.zhen });
  }

  private static ScrollRect BagScroll() {
    GameObject bag = GameObject.Find("LootWindow");
    return bag == null ? null : bag.GetComponentInChildren<ScrollRect>();
  }

  /// <summary>
  /// Sets the bag's vertical position, where 1 is top and 0 is bottom. Canvases are rebuilt before,
  /// so content size is current, and after, so the new offset is laid out before the next frame.
  /// </summary>
  private static bool MoveBagScroll(float position) {
    ScrollRect scroll = BagScroll();
    if (scroll == null || scroll.content == null || scroll.viewport == null) return false;
    Canvas.ForceUpdateCanvases();
    // Stop any inertia so the requested position holds.
    scroll.StopMovement();
    scroll.verticalNormalizedPosition = position;
    Canvas.ForceUpdateCanvases();
    return true;
  }

  /// <summary>
  /// Captures one UI state and appends exactly one Page, either captured or skipped, to pages.
  /// </summary>
  private static IEnumerator Frame(string directory, string page, string raid, List<Page> pages) {
    float readyAt = Time.realtimeSinceStartup + 0.45f;
    while (Time.realtimeSinceStartup < readyAt) yield return null;
    Canvas.ForceUpdateCanvases();
    yield return null;
    // The state is checked after the wait, since the match can end while waiting.
    if (!Active(raid)) { Skip(pages, page, "Match ended naturally while sampling; no replacement state was created.", raid); yield break; }
    if (page == "evac-info" && GameObject.Find("ExtractionRoute") == null) {
      Skip(pages, page, "The extraction information panel did not become visible.", raid); yield break;
    }
    string filename = IceLocalization.Locale + "-battle-" + page + ".png";
    // The layout dump is taken in the same frame the screenshot is requested.
    IceLayoutEvidence.Capture(directory, "battle-" + page);
    ScreenCapture.CaptureScreenshot(Path.Combine(directory, filename));
    // CaptureScreenshot writes the file later, at the end of the frame, so this polls for up to 3
    // s; if the file never appears, status becomes "capture-timeout".
    float deadline = Time.realtimeSinceStartup + 3f;
    while (!File.Exists(Path.Combine(directory, filename)) && Time.realtimeSinceStartup < deadline)
      yield return null;
    IceExtractionGame.State state = IceExtractionGame.Instance.data;
    Page captured = new Page { locale = IceLocalization.Locale, page = page, screenshot = filename, status = File.Exists(Path.Combine(directory, filename)) ? "captured" : "capture-timeout", raidId = state.raid == null ? "" : state.raid.id, tick = BattlePlayers.zhen, gold = state.gold };
    if (page == "bag-bottom") {
      ScrollRect scroll = BagScroll();
      if (scroll != null && scroll.content != null && scroll.viewport != null) {
        captured.scrollNormalized = scroll.verticalNormalizedPosition;
        captured.scrollContentHeight = scroll.content.rect.height;
        captured.scrollViewportHeight = scroll.viewport.rect.height;
        // Bottom means the content fits the viewport with 1 unit of slack, or the position is at
        // most 0.01. For example, content 900 and viewport 600 at position 0.005 counts as bottom;
        // at 0.2 it does not.
        captured.scrollAtBottom = captured.scrollContentHeight <= captured.scrollViewportHeight + 1f || captured.scrollNormalized <= 0.01f;
      }
      // A failed mechanical scroll fails the whole pass instead of being documented as
      // an ordinary reachability skip; that distinguishes UI failure from unavailability.
      if (!captured.scrollAtBottom) { captured.status = "scroll-not-at-bottom"; captured.reason = "The real bag scroll did not reach its bottom."; }
    }
    pages.Add(captured);
  }

  /// <summary>
  /// Visits 15 states in a fixed order: hud, evac-info, menu, leave-confirmation, four skills,
  /// three action tooltips, bag, bag-bottom, supply and pickup. Each nested Frame is stepped by
  /// hand with MoveNext so its yields pass through to the outer coroutine. Each overlay is closed
  /// before the next one opens.
  /// </summary>
  private static IEnumerator CaptureCurrent(string directory, string raid, List<Page> pages) {
    IceExtractionGame game = IceExtractionGame.Instance;
    IEnumerator frame = Frame(directory, "hud", raid, pages);
    while (frame.MoveNext()) yield return frame.Current;
    if (!Active(raid)) yield break;
    if (game.Click("ShowEvacInfo")) { frame = Frame(directory, "evac-info", raid, pages); while (frame.MoveNext()) yield return frame.Current; game.Click("CloseEvacInfo"); }
    else Skip(pages, "evac-info", "The production extraction information control is unavailable.", raid);
    if (IcePcGame.ClickElement("BattleMenu")) {
      frame = Frame(directory, "menu", raid, pages); while (frame.MoveNext()) yield return frame.Current;
      // The leave dialog is only shown and then cancelled through CancelLeave; the menu is resumed
      // afterwards whatever happened.
      if (Active(raid) && IcePcGame.ClickElement("LeaveMatch")) { frame = Frame(directory, "leave-confirmation", raid, pages); while (frame.MoveNext()) yield return frame.Current; game.Click("CancelLeave"); }
      else Skip(pages, "leave-confirmation", "The production leave control is unavailable.", raid);
      IcePcGame.ClickElement("ResumeMatch");
    } else Skip(pages, "menu", "The production menu control is unavailable.", raid);
    // The loop stops as soon as Active fails; skills not yet visited get no Page, so the page
    // count falls short.
    for (int i = 0; i < 4 && Active(raid); i++) {
      string name = "Skill" + i;
      if (Hover(name, true)) { frame = Frame(directory, "skill-" + new[] { "q", "w", "e", "r" }[i], raid, pages); while (frame.MoveNext()) yield return frame.Current; Hover(name, false); }
      else Skip(pages, "skill-" + i, "The equipped skill control is unavailable.", raid);
    }
    string[][] actions = { new[] { "OpenRaidBag", "bag-tooltip" }, new[] { "OpenSupplyShop", "supply-tooltip" }, new[] { "UseMedicine", "medicine-tooltip" } };
    foreach (string[] pair in actions) {
      if (!Active(raid)) yield break;
      if (Hover(pair[0], true)) { frame = Frame(directory, pair[1], raid, pages); while (frame.MoveNext()) yield return frame.Current; Hover(pair[0], false); }
      else Skip(pages, pair[1], "The production action control is unavailable.", raid);
    }
    if (!Active(raid)) yield break;
    game.ToggleBag();
    if (GameObject.Find("LootWindow") != null) {
      // Capture the top of the real bag first, then scroll to its bottom and capture again.
      MoveBagScroll(1f);
      frame = Frame(directory, "bag", raid, pages); while (frame.MoveNext()) yield return frame.Current;
      // After the bottom capture the scroll goes back to the top, so the real bag is left as it
      // was found.
      if (Active(raid) && MoveBagScroll(0f)) { frame = Frame(directory, "bag-bottom", raid, pages); while (frame.MoveNext()) yield return frame.Current; MoveBagScroll(1f); }
      else Skip(pages, "bag-bottom", "The current raid bag scroll is unavailable.", raid);
      game.Click("CloseLoot");
    } else { Skip(pages, "bag", "The current raid bag cannot be opened.", raid); Skip(pages, "bag-bottom", "The current raid bag cannot be opened.", raid); }
    if (!Active(raid)) yield break;
    game.OpenSupplyShop();
    if (GameObject.Find("LootWindow") != null) { frame = Frame(directory, "supply", raid, pages); while (frame.MoveNext()) yield return frame.Current; game.Click("CloseLoot"); }
    else Skip(pages, "supply", "The current raid supply screen cannot be opened.", raid);
    if (!Active(raid)) yield break;
    BattleAnimalPlayer me = BattlePlayers.me;
    // Game coordinates are divided by 10000 to compare with drop positions; for example x = 25000
    // becomes 2.5.
    Vector3 myPos = new Vector3(me.animal.x / 10000f, 0f, me.animal.y / 10000f);
    IceExtractionGame.DropVisual nearest = null;
    // 6.25 is a squared distance, a radius of 2.5 units; the loop keeps the nearest available drop
    // within it.
    float nearestDistance = 6.25f;
    foreach (IceExtractionGame.DropVisual drop in game.CapturePartyDrops()) {
      float distance = (myPos - new Vector3(drop.x, 0f, drop.z)).sqrMagnitude;
      if (!drop.available || distance > nearestDistance) continue;
      nearest = drop; nearestDistance = distance;
    }
    // A ground drop within 2 units of an open extraction point is treated as the extraction area
    // and skipped, so Interact does not start an extraction.
    bool extractionArea = nearest != null && nearest.kind == "ground" && game.ExtractionOpen &&
      Vector3.Distance(myPos, game.ExtractionPoint) <= 2f;
    if (nearest == null || nearest.kind != "ground" || extractionArea) {
      Skip(pages, "pickup", "No naturally existing available ground drop is within interaction range.", raid);
    } else {
      // One frame is yielded after Interact so the loot window can appear before it is looked for.
      game.Interact(); yield return null;
      if (GameObject.Find("LootWindow") != null) { frame = Frame(directory, "pickup", raid, pages); while (frame.MoveNext()) yield return frame.Current; game.Click("CloseLoot"); }
      else Skip(pages, "pickup", "The existing nearby ground drop could not be opened.", raid);
    }
  }

  /// <summary>
  /// Returns at once without the --ice-battle-locales switch. It needs an absolute directory and an
  /// active raid, and throws before the try otherwise, so no report is written in those cases.
  /// </summary>
  public static IEnumerator Capture(string directory) {
    if (!Enabled) yield break;
    if (!Path.IsPathRooted(directory)) throw new ArgumentException("Battle locale evidence requires an absolute report directory.");
    Directory.CreateDirectory(directory);
    IceExtractionGame game = IceExtractionGame.Instance;
    string raid = game != null && game.data != null && game.data.raid != null ? game.data.raid.id : "";
    if (string.IsNullOrEmpty(raid)) throw new InvalidOperationException("A real active raid is required for locale evidence.");
    // The starting locale is saved so the finally block can restore it.
    string previous = IceLocalization.Locale;
    string[] requested = RequestedLocales();
    List<Page> pages = new List<Page>();
    try {
      foreach (string locale in requested) {
        if (!Active(raid)) break;
        // Switch the locale and reinitialise the configuration before capturing.
        IceLocalization.SetLocale(locale, false);
        Util.CallMethod("Config", "Init");
        yield return null;
        IEnumerator flow = CaptureCurrent(directory, raid, pages);
        while (flow.MoveNext()) yield return flow.Current;
      }
    } finally {
      // Cleanup runs on completion, break, exception or stop: hovers are cleared, open dialogs are
      // cancelled or closed, the match is resumed, and the original locale and config are
      // restored.
      foreach (string hover in new[] { "Skill0", "Skill1", "Skill2", "Skill3", "OpenRaidBag", "OpenSupplyShop", "UseMedicine" }) Hover(hover, false);
      if (game != null) {
        if (GameObject.Find("CancelLeave") != null) game.Click("CancelLeave");
        if (GameObject.Find("CloseLoot") != null) game.Click("CloseLoot");
      }
      IcePcGame.ClickElement("ResumeMatch");
      IceLocalization.SetLocale(previous, false);
      Util.CallMethod("Config", "Init");
      // Only captured pages are compared with the raid; skipped pages do not affect sameRaid.
      bool sameRaid = pages.Where(p => p.status == "captured").All(p => p.raidId == raid);
      // Complete means exactly 15 captured pages per locale, all from the same raid. For example,
      // two locales need 30, and a single skip or scroll-not-at-bottom status makes it false.
      bool complete = pages.Count == requested.Length * 15 && pages.All(p => p.status == "captured") && sameRaid;
      Report report = new Report {
        scope = "One real raid, 15 existing UI states per requested locale including the real bag scroll bottom. A selected-language run is not full six-language coverage. No simulation freeze, actor/item creation, purchases, pickups or leave confirmation. Screenshot capture is not a performance benchmark.",
        raidId = raid, originalLocale = previous, requestedLocales = requested,
        expectedPages = requested.Length * 15, pages = pages.ToArray(), complete = complete,
        fullSixLocaleCoverage = complete && requested.Length == IceLocalization.Supported.Length,
        sameRaid = sameRaid, naturalDeath = BattlePlayers.me != null && BattlePlayers.me.is_die
      };
      File.WriteAllText(Path.Combine(directory, "battle-locales-result.json"), JsonUtility.ToJson(report, true));
    }
  }
  /// <summary>
  /// One sampled state; the scroll fields are filled in only for bag-bottom and stay zero or false
  /// elsewhere.
  /// </summary>
  [Serializable] private sealed class Page {
    public string locale; public string page; public string screenshot; public string status; public string reason;
    public string raidId; public int tick; public double gold;
    public float scrollNormalized; public float scrollContentHeight; public float scrollViewportHeight;
    public bool scrollAtBottom;
  }
  /// <summary>
  /// Top-level JSON written by Capture; fullSixLocaleCoverage needs complete plus every supported
  /// locale requested.
  /// </summary>
  [Serializable] private sealed class Report {
    public string scope; public string raidId; public string originalLocale; public string[] requestedLocales;
    public int expectedPages; public bool complete; public bool fullSixLocaleCoverage; public bool sameRaid;
    public bool naturalDeath; public Page[] pages;
  }
}
