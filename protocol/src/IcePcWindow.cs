/*
 * Keeps one persistent window controller that holds back application quit until a leave-or-confirm
 * flow finishes, remembers the player's windowed or fullscreen choice, and drives a native window
 * wrapper. ApplyDisplay stores a pending mode and size, and Update applies the native client
 * resize a few frames later. Update also re-attaches the native window when it is lost and drains
 * its title-bar actions. Once closing is set by a leave callback or the exit confirmation, Update
 * waits until the raid and the hosted room have wound down before it allows the quit.
 */
using System;
using UnityEngine;
[DefaultExecutionOrder(-900)]
public sealed class IcePcWindow : MonoBehaviour {
    const string Preference = "IcePc.Window.Mode";
    static IcePcWindow instance;
    static bool automation;
    /// <summary>
    /// -2 means the preference has not been read yet, -1 means no preference (use the caller's
    /// default), 0 means windowed and 1 means fullscreen.
    /// </summary>
    static int explicitMode = -2;
    /// <summary>
    /// Last windowed size the player used; ApplyDisplay restores it when going windowed.
    /// </summary>
    static int lastWindowWidth = 1280;
    static int lastWindowHeight = 800;
    float findAt;
    bool closing;
    bool allowQuit;
    bool pendingFull;
    int desiredWidth;
    int desiredHeight;
    /// <summary>
    /// Frame number at which the pending native resize runs; -1 means no display change is pending.
    /// </summary>
    int displayAt = -1;
    IceNativeWindow native;
    public static bool PointerOverChrome { get { return false; } }
    public static bool IsWindowed { get { return Screen.fullScreenMode == FullScreenMode.Windowed || Screen.fullScreenMode == FullScreenMode.MaximizedWindow; } }
    public static string DisplayLabel { get { return IceLocalization.T(IsWindowed ? "Windowed" : "Fullscreen"); } }
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Install() {
        if (instance != null) return;
        // An earlier smoke argument can still set automation even if a later worker-config
        // argument stops the install, since the loop returns as soon as it meets that argument.
        foreach (var arg in Environment.GetCommandLineArgs()) {
            if (arg == "--ice-worker-config") return;
            if (arg.StartsWith("--ice-", StringComparison.Ordinal) && arg.EndsWith("-smoke", StringComparison.Ordinal)) automation = true;
        }
        var host = new GameObject("IcePcWindow");
        DontDestroyOnLoad(host);
        instance = host.AddComponent<IcePcWindow>();
    }
    void Awake() { Application.wantsToQuit += WantsToQuit; }
    bool WantsToQuit() {
        // Smoke automation and an already approved quit pass straight through; any other quit is
        // cancelled and sent through the leave flow.
        if (allowQuit || automation) return true;
        BeginClose();
        return false;
    }
    void BeginClose() {
        // Repeated quit requests do nothing while a close is running or the confirmation dialog is
        // open.
        if (closing || IceExitConfirmation.Visible) return;
        var game = IceExtractionGame.Instance;
        // During a party room or a live raid, the window is marked closing only after the game's
        // leave request calls back. Outside the room, the solo raid is finished as an abandon.
        if ((IcePartyClient.InRoom || game != null && game.data != null && game.data.raid != null) && game != null) {
            game.RequestLeave(() => {
                closing = true;
                IcePcGame.ShowNotice(IceLocalization.T("Saving match results. Stay connected…"));
                IcePartyGame.BeginWindowExit();
                if (!IcePartyClient.InRoom) game.Finish("abandon", null);
            });
            return;
        }
        IceExitConfirmation.Show(() => { closing = true; });
    }
    public static bool PreferredFullscreen(bool original) {
        // Automation never reads the stored preference, so smoke runs always follow the caller's
        // default.
        if (explicitMode == -2) explicitMode = automation ? -1 : PlayerPrefs.GetInt(Preference, -1);
        if (explicitMode >= 0) return explicitMode == 1;
        return original;
    }
    public static void ApplyDisplay(bool originalFullscreen, int nativeWidth, int nativeHeight, int windowWidth, int windowHeight, bool? sceneFullscreen = null) {
        // A scene-forced mode overrides the stored preference.
        var full = sceneFullscreen.HasValue ? sceneFullscreen.Value : PreferredFullscreen(originalFullscreen);
        if (!full) {
            windowWidth = Math.Min(lastWindowWidth, nativeWidth);
            windowHeight = Math.Min(lastWindowHeight, nativeHeight);
        }
        if (instance != null && instance.native != null) {
            instance.native.Configure(!full);
            if (!full) {
                // Shrinks the client area so the native frame still fits the display. With a
                // 1366x768 display, a 1280x800 last size, an 8 px border and a 32 px header, width
                // stays 1280 and height becomes min(768, 768-32-8) = 728.
                windowWidth = Math.Min(windowWidth, nativeWidth - instance.native.BorderWidth * 2);
                windowHeight = Math.Min(windowHeight, nativeHeight - instance.native.HeaderHeight - instance.native.BorderWidth);
            }
        }
        if (instance != null) {
            instance.pendingFull = full;
            instance.desiredWidth = windowWidth;
            instance.desiredHeight = windowHeight;
            // The native client resize is deferred to Update at least three frames later, and
            // Update keeps the frame configured for the pending mode until then.
            instance.displayAt = Time.frameCount + 3;
        }
        Screen.SetResolution(full ? nativeWidth : windowWidth, full ? nativeHeight : windowHeight, full ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
    }
    static void RememberMode(bool full) {
        explicitMode = full ? 1 : 0;
        if (!automation) {
            PlayerPrefs.SetInt(Preference, explicitMode);
            PlayerPrefs.Save();
        }
    }
    public static void ToggleFullscreen() {
        var windowed = IsWindowed;
        var remember = windowed;
        // A maximized window's size is not kept as the restore size.
        if (instance != null && instance.native != null && instance.native.Maximized) remember = false;
        if (remember) {
            lastWindowWidth = Screen.width;
            lastWindowHeight = Screen.height;
        }
        // Being windowed now means the toggle goes to fullscreen, so this stores 1; from
        // fullscreen it stores 0.
        RememberMode(windowed);
        IcePcGraphics.ApplyWindowDisplay(false);
    }
    void Update() {
        if (closing) {
            var game = IceExtractionGame.Instance;
            var room = IcePartyClient.ActiveRoom;
            // The game counts as done when there is no game, or when it has no raid and is not
            // busy. The room counts as done when there is none, it is closed, or this client is
            // not the host.
            var gameDone = game == null || (game.data == null || game.data.raid == null) && !game.Busy;
            var roomDone = room == null || room.phase == "closed" || !IcePartyClient.IsHost;
            if (gameDone && roomDone) {
                allowQuit = true;
                Application.Quit();
                return;
            }
        }
        if (native == null || !native.Valid) {
            // A lost native window is looked for again at most every 0.25 s of unscaled time.
            if (Time.unscaledTime < findAt) return;
            findAt = Time.unscaledTime + 0.25f;
            if (native != null) native.Dispose();
            native = new IceNativeWindow();
            var font = Resources.Load<TextAsset>("IcePcDesktop/title-font");
            var icon = Resources.Load<TextAsset>("IcePcDesktop/brand-icon");
            native.LoadArt(font == null ? null : font.bytes, icon == null ? null : icon.bytes);
            // If attaching fails, the new wrapper stays invalid and the next retry disposes it.
            if (!native.Attach(IceNativeWindow.FindCurrentUnityWindow(), displayAt >= 0 ? !pendingFull : IsWindowed)) return;
        }
        native.Configure(displayAt >= 0 ? !pendingFull : IsWindowed);
        if (displayAt >= 0 && Time.frameCount >= displayAt) {
            if (!pendingFull) native.ResizeClient(desiredWidth, desiredHeight);
            displayAt = -1;
        }
        // The live window size is tracked as the restore size only when no change is pending and
        // the window is neither maximized nor minimized.
        if (displayAt < 0 && IsWindowed && !native.Maximized && !native.Minimized) {
            lastWindowWidth = Screen.width;
            lastWindowHeight = Screen.height;
        }
        IceNativeWindow.Action action;
        while (native.TryTake(out action)) {
            if (action == IceNativeWindow.Action.Minimize) native.Minimize();
            else if (action == IceNativeWindow.Action.Fullscreen) ToggleFullscreen();
            else if (action == IceNativeWindow.Action.Maximize) {
                // Maximize from fullscreen first goes back to windowed and stores that choice.
                // From windowed, it stores windowed and toggles the native maximize.
                if (!IsWindowed) {
                    RememberMode(false);
                    IcePcGraphics.ApplyWindowDisplay(false);
                } else {
                    RememberMode(false);
                    native.ToggleMaximize();
                }
            } else RequestClose();
        }
    }
    public static void RequestClose() {
        if (instance != null) {
            instance.BeginClose();
            return;
        }
        // With no controller, no wantsToQuit handler is registered here, so the quit is not held
        // back.
        Application.Quit();
    }
    public static void ForceClose() {
        // Setting allowQuit lets WantsToQuit pass this quit without the leave flow.
        if (instance != null) instance.allowQuit = true;
        Application.Quit();
    }
    void OnDestroy() {
        Application.wantsToQuit -= WantsToQuit;
        if (native != null) native.Dispose();
        // Only the registered controller clears the static, so a stray duplicate being destroyed
        // does not unregister it.
        if (instance == this) instance = null;
    }
}
