/*
 * Sets up an offline local test session and watches it from an in-game overlay. Configure writes
 * the platform config fields for a debug run and starts localization. When any smoke switch is on
 * the command line, it also keeps the player running in the background. The Lua path properties
 * choose editor or built-player folders. The overlay reads its switches in Awake. Each Update then
 * logs battle readiness, requests one screenshot two seconds later and, in smoke mode, samples
 * frame times and quits with an exit code once the battle checks finish. LateUpdate counts frames
 * after the capture request so Update can judge when the file may be complete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class IceLocalTest
{
    /// <summary>
    /// Set after the first Configure so the enabled message is logged once; the config assignments
    /// above it still run on every call.
    /// </summary>
    static bool configured;

    public static bool Enabled
    {
        // Fixed at true, so any caller gating on this property always takes the local-test path.
        get { return true; }
    }

    public static void Configure()
    {
        platform_config_common.m_debug = true;
        platform_config_common.m_platform = "local_test";
        platform_config_common.m_common_url = string.Empty;
        platform_config_common.m_login = 0;
        // Initializing here restores the stored locale and sets
        // platform_config_common.languageType as part of configuration.
        IceLocalization.Initialize();
        string[] arguments = Environment.GetCommandLineArgs();
        // Any of the three smoke switches keeps the player running without window focus, so
        // unattended runs keep ticking.
        if (Array.IndexOf(arguments, "--ice-smoke") >= 0 ||
            Array.IndexOf(arguments, "--ice-combat-smoke") >= 0 ||
            Array.IndexOf(arguments, "--ice-end-smoke") >= 0)
        {
            Application.runInBackground = true;
        }
        if (!configured)
        {
            Debug.Log("ICE_LOCAL_TEST_ENABLED: original local battle; updates, login, SDKs and sockets disabled.");
            configured = true;
        }
    }

    public static string GameLuaPath
    {
        get
        {
            // In the editor, Lua sources come from the project's Assets folder; a built player
            // reads a copy under StreamingAssets.
            return Application.isEditor
                ? Path.Combine(Application.dataPath, "Lua")
                : Path.Combine(Application.streamingAssetsPath, "IceLocalLua/Game");
        }
    }

    public static string ToLuaPath
    {
        get
        {
            return Application.isEditor
                ? Path.Combine(Application.dataPath, "ToLua/Lua")
                : Path.Combine(Application.streamingAssetsPath, "IceLocalLua/ToLua");
        }
    }
}

public sealed class IceLocalTestOverlay : MonoBehaviour
{
    bool showHelp;
    bool smoke;
    bool readyLogged;
    float started;
    float readyAt;
    /// <summary>
    /// BattlePlayers.zhen at readiness; the smoke verdict requires it to have advanced, which shows
    /// the battle is ticking.
    /// </summary>
    int readyTick;
    string capturePath;
    bool captureRequested;
    bool captureCompleteLogged;
    float captureAt;
    /// <summary>
    /// Incremented in LateUpdate once a capture is requested; Update waits for at least 2 so the
    /// screenshot has had frames to be written.
    /// </summary>
    int captureLateFrames;
    GUIStyle textStyle;
    /// <summary>
    /// Minimum time after readiness before the smoke verdict; a command-line override is clamped to
    /// 3..90 seconds.
    /// </summary>
    float observationSeconds = 3f;
    /// <summary>
    /// Per-frame durations in milliseconds, collected only in smoke mode and only from 2 seconds
    /// after readiness.
    /// </summary>
    readonly List<float> frameTimes = new List<float>();

    void Awake()
    {
        started = Time.realtimeSinceStartup;
        string[] arguments = Environment.GetCommandLineArgs();
        // Only --ice-smoke turns on the verdict logic here; the combat and end switches seen in
        // Configure do not.
        smoke = Array.IndexOf(arguments, "--ice-smoke") >= 0;
        int observe = Array.IndexOf(arguments, "--ice-observe-seconds");
        float declaredObservation;
        // The override is read only in smoke mode and only if the next argument parses with
        // invariant culture, e.g. "120" becomes 90 and "1" becomes 3.
        if (smoke && observe >= 0 && observe + 1 < arguments.Length &&
            float.TryParse(arguments[observe + 1], NumberStyles.Float,
                CultureInfo.InvariantCulture, out declaredObservation))
        {
            observationSeconds = Mathf.Clamp(declaredObservation, 3f, 90f);
        }
        int index = Array.IndexOf(arguments, "--ice-capture");
        if (index < 0)
        {
            return;
        }
        // A missing or relative path is rejected; in smoke mode the process exits with code 2
        // rather than waiting for a capture that never comes.
        if (index + 1 >= arguments.Length || !Path.IsPathRooted(arguments[index + 1]))
        {
            Debug.LogError("ICE_LOCAL_CAPTURE_FAIL: --ice-capture requires an absolute local screenshot path.");
            if (smoke)
            {
                Application.Quit(2);
            }
            return;
        }
        // The path is normalized and its folder created up front so CaptureScreenshot has
        // somewhere to write.
        capturePath = Path.GetFullPath(arguments[index + 1]);
        string folder = Path.GetDirectoryName(capturePath);
        if (!string.IsNullOrEmpty(folder))
        {
            Directory.CreateDirectory(folder);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            showHelp = !showHelp;
        }
        if (Input.GetKeyDown(KeyCode.F10))
        {
            Application.Quit();
        }
        // Readiness is logged once, when the local player exists and the battle start flag is set;
        // its time and tick are the baseline for later checks.
        if (!readyLogged && BattlePlayers.me != null && BattlePlayers.start)
        {
            readyLogged = true;
            readyAt = Time.realtimeSinceStartup;
            readyTick = BattlePlayers.zhen;
            Debug.LogFormat("ICE_LOCAL_BATTLE_READY players={0} role={1} tick={2} items={3} screen={4}x{5} fullscreen={6}",
                BattlePlayers.players_list.Count, BattlePlayers.me.player.role_id,
                BattlePlayers.zhen, BattlePlayers.items.Count, Screen.width,
                Screen.height, Screen.fullScreenMode);
        }
        // One screenshot, requested 2 seconds after readiness.
        if (readyLogged && !string.IsNullOrEmpty(capturePath) &&
            !captureRequested && Time.realtimeSinceStartup - readyAt >= 2f)
        {
            ScreenCapture.CaptureScreenshot(capturePath);
            captureRequested = true;
            captureAt = Time.realtimeSinceStartup;
            captureLateFrames = 0;
            Debug.Log("ICE_LOCAL_CAPTURE_REQUESTED: " + capturePath);
        }
        // Without a capture path this is true at once. Otherwise it needs the request, 2 late
        // frames, 3 seconds elapsed and the file on disk, because the screenshot is written
        // asynchronously.
        bool captured = string.IsNullOrEmpty(capturePath) ||
            (captureRequested && captureLateFrames >= 2 &&
            Time.realtimeSinceStartup - captureAt >= 3f && File.Exists(capturePath));
        if (captureRequested && captured && !captureCompleteLogged)
        {
            captureCompleteLogged = true;
            Debug.Log("ICE_LOCAL_CAPTURE_COMPLETE: " + capturePath);
        }
        // Everything below runs only in smoke mode; a normal session keeps running until F10 or
        // the overlay's quit button.
        if (!smoke)
        {
            return;
        }
        if (readyLogged && Time.realtimeSinceStartup - readyAt >= 2f)
        {
            frameTimes.Add(Time.unscaledDeltaTime * 1000f);
        }
        // The verdict waits for both the observation window and the capture; with the default 3
        // seconds and a capture path, the earliest exit is 5 seconds after readiness (request at
        // 2, plus 3).
        if (readyLogged && captured &&
            Time.realtimeSinceStartup - readyAt >= observationSeconds)
        {
            // Passing requires the local player to exist, be non-AI and have role id 1001. It also
            // needs exactly 6 players, a tick past readyTick and an offline battle; the loop then
            // demands exactly 5 AI players.
            bool pass = BattlePlayers.me != null &&
                        BattlePlayers.players_list.Count == 6 &&
                        BattlePlayers.me.player.role_id == 1001 &&
                        BattlePlayers.me.player.is_ai == 0 &&
                        BattlePlayers.zhen > readyTick && !Battle.is_online;
            int aiPlayers = 0;
            foreach (BattleAnimalPlayer player in BattlePlayers.players_list)
            {
                if (player.player.is_ai > 0)
                {
                    ++aiPlayers;
                }
            }
            pass = pass && aiPlayers == 5;
            frameTimes.Sort();
            double total = 0.0;
            foreach (float time in frameTimes)
            {
                total += time;
            }
            // Nearest-rank 95th percentile on the sorted list: 40 samples give ceil(38)-1 = index
            // 37; Min keeps the index in range, and an empty list reports 0.
            int index = Mathf.Min(frameTimes.Count - 1, Mathf.CeilToInt(frameTimes.Count * 0.95f) - 1);
            float p95 = frameTimes.Count > 0 ? frameTimes[index] : 0.0f;
            // Seconds is the sum of the sampled frame times, and average fps divides the sample
            // count by that sum, e.g. 120 frames over 2000 ms gives 60.00.
            Debug.Log(string.Format(
                CultureInfo.InvariantCulture, "ICE_LOCAL_FRAME_SAMPLE frames={0} seconds={1:F2} average_fps={2:F2} p95_ms={3:F2} ai_players={4}",
                frameTimes.Count, total / 1000.0,
                total > 0.0 ? frameTimes.Count * 1000.0 / total : 0.0, p95, aiPlayers));
            Debug.LogFormat("ICE_LOCAL_SMOKE_{0} players={1} tick={2} online={3}",
                pass ? "PASS" : "FAIL", BattlePlayers.players_list.Count,
                BattlePlayers.zhen, Battle.is_online);
            // Exit code 0 means pass; every failure path in this method uses 2.
            Application.Quit(pass ? 0 : 2);
        }
        else if (captureRequested && !captured && Time.realtimeSinceStartup - captureAt > 15f)
        {
            Debug.LogError("ICE_LOCAL_SMOKE_FAIL: screenshot file was not written within 15 seconds.");
            Application.Quit(2);
        }
        else if (!readyLogged && Time.realtimeSinceStartup - started > 45f)
        {
            Debug.LogError("ICE_LOCAL_SMOKE_FAIL: local battle did not finish initialization within 45 seconds.");
            Application.Quit(2);
        }
    }

    void LateUpdate()
    {
        if (captureRequested)
        {
            ++captureLateFrames;
        }
    }

    void OnGUI()
    {
        // Help is drawn only outside smoke runs, after F1 has toggled it on and while
        // IcePcGame.LegacyAutomation is set.
        if (smoke || !showHelp || !IcePcGame.LegacyAutomation)
        {
            return;
        }
        // The style is built lazily on the first draw because GUI.skin is only usable inside
        // OnGUI; the bundled font is used only if it loads.
        if (textStyle == null)
        {
            textStyle = new GUIStyle(GUI.skin.label);
            Font localFont = Resources.Load<Font>("font/fzcy");
            if (localFont != null)
            {
                textStyle.font = localFont;
            }
            textStyle.fontSize = 16;
            textStyle.normal.textColor = Color.white;
        }
        // The panel is at most 560 px wide, inset 8 px per side on narrow screens and centered;
        // the quit button sits at its right edge.
        float width = Mathf.Min(Screen.width - 16, 560);
        GUI.Box(new Rect((Screen.width - width) / 2f, 8, width, 78), string.Empty);
        GUI.Label(new Rect((Screen.width - width) / 2f + 12, 14, width - 24, 25), "原玩法本地试玩 · 六人单人战局 · 无账号、充值和联网", textStyle);
        GUI.Label(new Rect((Screen.width - width) / 2f + 12, 40, width - 116, 36),
            "移动 I / J / K / L；攻击和技能拖动原屏幕按钮\nF1 隐藏说明；F10 退出；重新试玩请再次打开程序", textStyle);
        if (GUI.Button(new Rect((Screen.width + width) / 2f - 88, 44, 76, 30), "退出"))
        {
            Application.Quit();
        }
    }
}
