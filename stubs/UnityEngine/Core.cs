// Stand-in for UnityEngine's runtime services: Debug (log to the console), Time (real time), Application
// (paths, Quit(code) after wantsToQuit), Screen, SystemInfo, QualitySettings and Input (no input device).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's logging, frame clock, application, screen, system and quality settings.
    /// Debug sends errors, asserts and exceptions to standard error and everything else to standard
    /// output, then hands each message to Application's log events. Time moves only when NextFrame
    /// is called, counting from the point Begin sets. Quit only records an exit code, which
    /// ConfirmQuit clears when any wantsToQuit handler refuses.
    /// </summary>
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static partial class Debug
    {
        static readonly object s_Lock = new object();
        internal static void Write(LogType type, string message, string stack)
        {
            lock (s_Lock)
            {
                var w = type == LogType.Log || type == LogType.Warning ? Console.Out : Console.Error;
                w.WriteLine(message);
                if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) w.WriteLine(stack);
                w.Flush();
            }
            Application.RaiseLog(message, stack ?? "", type);
        }
        static string S(object o) => o == null ? "Null" : o.ToString();
        public static void Log(object message) => Write(LogType.Log, S(message), null);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, S(message), null);
        public static void LogError(object message) => Write(LogType.Error, S(message), null);
        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        }
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public static partial class Time
    {
        static readonly Stopwatch s_Clock = new Stopwatch();
        static double s_LastReal;
        public static float timeScale { get; set; } = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;
        static Time() { s_Clock.Start(); }
        internal static void Begin() { s_LastReal = s_Clock.Elapsed.TotalSeconds; }
        internal static void NextFrame()
        {
            var now = s_Clock.Elapsed.TotalSeconds;
            var dt = (float)Math.Min(now - s_LastReal, maximumDeltaTime);
            s_LastReal = now;
            frameCount++;
            unscaledDeltaTime = frameCount == 1 ? 0.02f : dt;
            deltaTime = unscaledDeltaTime * timeScale;
            unscaledTime += unscaledDeltaTime;
            time += deltaTime;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static partial class Application
    {
        internal static int? s_QuitCode;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;
        public static event Action unloading;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        static string GameDir => Path.GetDirectoryName(typeof(Application).Assembly.Location);
        public static string productName { get; internal set; } = "IcePcTest";
        public static string companyName { get; internal set; } = "DefaultCompany";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; internal set; } = true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always reports a Windows player whatever the host system, whereas Unity reports the
        /// platform it runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static string dataPath => Path.Combine(GameDir, productName + "_Data").Replace('\\', '/');
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets").Replace('\\', '/');
        /// <summary>$UNITY_PERSISTENT_DATA_PATH when set (tests isolate with it), else $HOME/.local/share/company/product.</summary>
        public static string persistentDataPath
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(dir))
                {
                    var home = Environment.GetEnvironmentVariable("HOME");
                    if (string.IsNullOrEmpty(home)) home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    dir = Path.Combine(home, ".local", "share", companyName, productName);
                }
                Directory.CreateDirectory(dir);
                return dir.Replace('\\', '/');
            }
        }

        /// <summary>Asks to end the player at the end of this frame with the given exit code.</summary>
        public static void Quit(int exitCode) { s_QuitCode = exitCode; }
        public static void Quit() => Quit(0);
        /// <summary>Every wantsToQuit handler must agree; otherwise the quit is cancelled.</summary>
        internal static bool ConfirmQuit()
        {
            var handlers = wantsToQuit?.GetInvocationList() ?? new Delegate[0];
            foreach (Func<bool> h in handlers)
            {
                bool ok;
                try { ok = h(); } catch (Exception e) { Debug.LogException(e); ok = true; }
                if (!ok) { s_QuitCode = null; return false; }
            }
            return true;
        }
        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } try { unloading?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseLog(string message, string stack, LogType type)
        {
            try { logMessageReceived?.Invoke(message, stack, type); logMessageReceivedThreaded?.Invoke(message, stack, type); } catch { }
        }
        /// <summary>
        /// Only logs the URL, whereas Unity opens it.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }
    public partial struct RefreshRate { public uint numerator; public uint denominator; }
    public partial struct DisplayInfo
    {
        public int width, height; public RefreshRate refreshRate; public string name; public RectInt workArea;
    }
    [Serializable] public partial struct RectInt { public int x, y, width, height; public RectInt(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; } }

    /// <summary>A 1920x1080 display with a 1280x720 window unless SetResolution is called.</summary>
    public static partial class Screen
    {
        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 720;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        /// <summary>
        /// A fixed 1920x1080 at 60 Hz, whereas Unity reports the actual display.
        /// </summary>
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        public static DisplayInfo mainWindowDisplayInfo => new DisplayInfo { width = 1920, height = 1080, name = "Display", refreshRate = new RefreshRate { numerator = 60, denominator = 1 }, workArea = new RectInt(0, 0, 1920, 1040) };
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = Math.Max(1, w); height = Math.Max(1, h); fullScreenMode = mode; }
    }

    public static partial class SystemInfo
    {
        /// <summary>
        /// Fixed strings, whereas Unity reports the device's real model, processor and graphics
        /// device.
        /// </summary>
        public static string deviceModel => "PC";
        public static string processorType => "CPU";
        public static string graphicsDeviceName => "Null Device";
    }

    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }

    public static partial class QualitySettings
    {
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        static int s_Level = 3;
        public static int GetQualityLevel() => s_Level;
        /// <summary>
        /// Only stores the clamped index, so the other settings below keep their values. In Unity,
        /// changing the level applies that level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = Mathf.Clamp(index, 0, names.Length - 1); }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static int globalTextureMipmapLimit { get; set; }
        public static bool streamingMipmapsActive { get; set; }
        public static bool softParticles { get; set; }
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.Medium;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static float shadowDistance { get; set; } = 40;
        public static int shadowCascades { get; set; } = 2;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static int pixelLightCount { get; set; } = 4;
        public static int maximumLODLevel { get; set; }
        public static float lodBias { get; set; } = 1;
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
    }

}
