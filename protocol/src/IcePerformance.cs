/*
 * Measures a timed phase of frame, network and world-sync timings, plus GC and allocation counts,
 * and writes them as a JSON report. It runs only when a performance-worker or online-smoke
 * argument is present. Begin takes baselines and starts collecting samples. Per-frame timings come
 * from LateUpdate, and the static Request, SnapshotArrived, CapturedWorld and AppliedWorld hooks
 * add network and world timings. End turns each sample list into percentile statistics and writes
 * "<side>-performance.json" into the report directory. All state is static and shared between one
 * phase's Begin and End, and most hooks also forward to IcePerformanceJourney whether or not a
 * phase is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;
using Unity.Profiling;
using GC = System.GC;
/// <summary>IcePerformance类型声明</summary>
public sealed class IcePerformance : MonoBehaviour {
    /// <summary>
    /// Computed once when the type is first used; without either flag, Install creates nothing and
    /// Begin does nothing.
    /// </summary>
    static readonly bool available = Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-performance-worker") >= 0 || Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-online-smoke") >= 0;
    static bool measuring;
    static double started, lastFrame, lastSnapshot;
    static string phase = "";
    /// <summary>
    /// One list of millisecond samples per metric key, cleared by each Begin.
    /// </summary>
    static readonly Dictionary<string, List<double>> samples = new Dictionary<string, List<double>>();
    static string directory;
    static string side;
    static long characters;
    static int commands;
    static int snapshots, snapshotSequence;
    [DllImport("user32.dll")] static extern IntPtr GetForegroundWindow();
    [DllImport("user32.dll")] static extern uint GetWindowThreadProcessId(IntPtr window, out uint id);
    static Func<long> AllocationCounter() {
        // Looked up through reflection, so on runtimes without this GC method the counter is null
        // and allocation is reported as -1.
        var method = typeof(GC).GetMethod("GetAllocatedBytesForCurrentThread", Type.EmptyTypes);
        return method == null ? null : (Func<long>)Delegate.CreateDelegate(typeof(Func<long>), method);
    }
    static int ownProcessId = Process.GetCurrentProcess().Id;
    static bool Foreground() {
        // Outside the Windows player this falls back to Unity's focus flag. On Windows it checks
        // whether the foreground window belongs to this process.
        if (Application.platform != RuntimePlatform.WindowsPlayer) return Application.isFocused;
        uint id;
        GetWindowThreadProcessId(GetForegroundWindow(), out id);
        return (int)id == ownProcessId;
    }
    static readonly Func<long> allocatedBytes = AllocationCounter();
    static int initialPlans;
    static int gc0, gc1, gc2;
    static long initialHeap, initialAllocation;
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Install() {
        if (!available) return;
        var host = new GameObject("IcePerformanceQA");
        DontDestroyOnLoad(host);
        host.AddComponent<IcePerformance>();
    }
    static string Arg(string key) {
        var args = Environment.GetCommandLineArgs();
        var at = Array.IndexOf(args, key);
        // Returns the argument after the key, or "" when the key is absent or last.
        return at >= 0 && at + 1 < args.Length ? args[at + 1] : "";
    }
    void Awake() {
        directory = Arg("--ice-online-report-dir");
        // Names the report file: the worker probe wins, then the two guest account names,
        // otherwise "host".
        side = workerProbe ? "worker" : Arg("--ice-online-account") == "qaonlineguest2" ? "guest2" : Arg("--ice-online-account") == "qaonlineguest" ? "guest" : "host";
    }
    /// <summary>
    /// Seconds from the high-resolution stopwatch; callers multiply differences by 1000 to get
    /// milliseconds.
    /// </summary>
    public static double Now { get { return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency; } }
    public static void Begin(string name) {
        if (!available) return;
        samples.Clear();
        // Zeroing snapshotSequence means a phase accepts any positive snapshot sequence first.
        snapshotSequence = snapshots = commands = 0;
        characters = 0;
        phase = name;
        initialPlans = IceNpcNavigation.TotalPlans;
        gc0 = GC.CollectionCount(0);
        gc1 = GC.CollectionCount(1);
        gc2 = GC.CollectionCount(2);
        initialHeap = GC.GetTotalMemory(false);
        initialAllocation = allocatedBytes == null ? 0 : allocatedBytes();
        // Reads Unity's per-frame GC allocation counter; LateUpdate adds its last value every
        // frame, and End disposes it.
        gcAllocation = ProfilerRecorder.StartNew(ProfilerCategory.Memory, "GC Allocated In Frame", 1, ProfilerRecorderOptions.Default);
        frameAllocation = 0;
        started = lastFrame = Now;
        lastSnapshot = 0;
        measuring = true;
    }
    static readonly double workerDuration =
        Array.IndexOf(Environment.GetCommandLineArgs(),
            "--ice-performance-patrol") >= 0 ? 90.5 : 60.5;
    static readonly bool workerProbe = Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-performance-worker") >= 0;
    bool workerRecorded;
    float workerReadyAt;
    void LateUpdate() {
        if (workerProbe && !workerRecorded && IceServerWorker.Active && IcePartyClient.InRoom && IcePartyGame.RoomReady && BattlePlayers.start && !BattlePlayers.jiasu) {
            // The start time is fixed the first time every readiness condition holds: three
            // seconds later without the journey, or immediately with it.
            if (workerReadyAt == 0) workerReadyAt = Time.realtimeSinceStartup + (IcePerformanceJourney.Enabled ? 0f : 3f);
            if (!measuring && Time.realtimeSinceStartup >= workerReadyAt)
                Begin("Authoritative worker active simulation, navigation and 20Hz world capture");
            // Without the journey, the worker phase is a fixed 16-second window.
            if (measuring && !IcePerformanceJourney.Enabled && Now - started >= 16) {
                workerRecorded = true;
                End();
            }
            if (measuring && IcePerformanceJourney.Enabled && Now - started >= workerDuration && IcePerformanceJourney.CombatSeconds >= workerDuration) {
                workerRecorded = true;
                End();
                IcePerformanceJourney.End("fixed-worker-workload-completed");
            }
        }
        if (!measuring) return;
        var now = Now;
        // Frame time is the wall time since the previous LateUpdate, or since Begin for the first
        // frame.
        var frame = (now - lastFrame) * 1000d;
        Add("frame", frame);
        // Each frame is also filed under foreground or background, so the two counts add up to the
        // frame count.
        Add(Foreground() ? "foreground" : "background", frame);
        if (gcAllocation.Valid) frameAllocation += gcAllocation.LastValue;
        lastFrame = now;
    }
    static void Add(string key, double value) {
        if (!measuring) return;
        List<double> list;
        if (!samples.TryGetValue(key, out list)) samples[key] = list = new List<double>();
        // Each key keeps at most 60000 samples; later values are dropped, which also caps the
        // frame count behind averageFps.
        if (list.Count < 60000) list.Add(value);
    }
    public static void FirstMovement(double elapsedMs) { Add("firstMovement", elapsedMs); }
    public static void FirstVisibleMovement(double elapsedMs) { Add("firstVisibleMovement", elapsedMs); }
    public static void Request(string action, double queued, double sent, double done, int length) {
        IcePerformanceJourney.Request(action, queued, sent, done, length);
        if (!measuring) return;
        characters += length;
        if (action == "input") {
            commands++;
            // Round trip is done minus sent and queue wait is sent minus queued. Sent at 10.000 s
            // and done at 10.045 s records 45 ms.
            Add("input", (done - sent) * 1000d);
            Add("queue", (sent - queued) * 1000d);
        } else if (action == "poll") Add("poll", (done - sent) * 1000d);
        else if (action == "snapshot") Add("upload", (done - sent) * 1000d);
    }
    public static void SnapshotArrived(int sequence) {
        IcePerformanceJourney.Snapshot(sequence);
        // Duplicate or older sequences are ignored. The first accepted snapshot only sets the
        // baseline, so n snapshots give n-1 intervals.
        if (!measuring || sequence <= snapshotSequence) return;
        var now = Now;
        if (lastSnapshot > 0) Add("snapshot", (now - lastSnapshot) * 1000d);
        lastSnapshot = now;
        snapshotSequence = sequence;
        snapshots++;
    }
    /// <summary>
    /// The timing is recorded only during a phase, but it is always forwarded to the journey.
    /// </summary>
    public static void CapturedWorld(double start) { IcePerformanceJourney.Work("capture", start); if (measuring) Add("capture", (Now - start) * 1000d); }
    public static void AppliedWorld(double start) { IcePerformanceJourney.Work("apply", start); if (measuring) Add("apply", (Now - start) * 1000d); }

    [Serializable] sealed class Metric {
        public int count, over50Ms, over100Ms;
        public double p50, p95, p99, max, mean;
    }
    [Serializable] sealed class Report {
        public string phase, device, cpu, gpu;
        public int width, height;
        public double seconds, averageFps;
        public int navigationPlans;
        /// <summary>
        /// The JsonUtility report uses these field names as JSON keys; a metric with no samples
        /// serializes as all zeros.
        /// </summary>
        public Metric captureWorldMs, frameMs, foregroundFrameMs, backgroundFrameMs, firstMovementMs, firstVisibleMovementMs, inputRoundTripMs, inputQueueMs, pollRoundTripMs, uploadRoundTripMs, snapshotIntervalMs, applyWorldMs;
        public int gc0Collections, gc1Collections, gc2Collections;
        public long mainThreadAllocatedBytes, frameAllocatedBytes, managedHeapDeltaBytes;
        public bool allocationCounterAvailable;
        public string allocationScope;
        public long responseCharacters;
        public int commandRequests, snapshots;
    }
    static ProfilerRecorder gcAllocation;
    static long frameAllocation;
    static Metric Stats(string key) {
        List<double> values;
        if (!samples.TryGetValue(key, out values) || values.Count == 0) return new Metric();
        var sorted = values.ToArray();
        Array.Sort(sorted);
        double sum = 0; int over50 = 0, over100 = 0;
        foreach (var value in sorted) { sum += value; if (value > 50) over50++; if (value > 100) over100++; }
        // Percentiles use the sorted sample at index floor((n-1)*p). With 10 samples, p50 is index
        // 4 and both p95 and p99 are index 8. Thresholds count values strictly above 50 and 100
        // ms.
        return new Metric { count = sorted.Length, over50Ms = over50, over100Ms = over100, p50 = sorted[(int)((sorted.Length - 1) * 0.50)], p95 = sorted[(int)((sorted.Length - 1) * 0.95)], p99 = sorted[(int)((sorted.Length - 1) * 0.99)], max = sorted[sorted.Length - 1], mean = sum / sorted.Length };
    }
    public static void End() {
        if (!measuring) return;
        var seconds = Now - started;
        // Set to -1 when the reflected counter is missing.
        var allocated = allocatedBytes == null ? -1 : allocatedBytes() - initialAllocation;
        var report = new Report {
            phase = phase, seconds = seconds, navigationPlans = IceNpcNavigation.TotalPlans - initialPlans, captureWorldMs = Stats("capture"), device = SystemInfo.deviceModel, cpu = SystemInfo.processorType, gpu = SystemInfo.graphicsDeviceName, width = Screen.width, height = Screen.height,
            averageFps = seconds > 0 ? Stats("frame").count / seconds : 0, frameMs = Stats("frame"), foregroundFrameMs = Stats("foreground"), backgroundFrameMs = Stats("background"), firstMovementMs = Stats("firstMovement"), firstVisibleMovementMs = Stats("firstVisibleMovement"),
            gc0Collections = GC.CollectionCount(0) - gc0, gc1Collections = GC.CollectionCount(1) - gc1, gc2Collections = GC.CollectionCount(2) - gc2,
            allocationCounterAvailable = gcAllocation.Valid || allocated > 0,
            mainThreadAllocatedBytes = allocated > 0 ? allocated : -1,
            frameAllocatedBytes = gcAllocation.Valid ? frameAllocation : -1,
            managedHeapDeltaBytes = GC.GetTotalMemory(false) - initialHeap,
            allocationScope = "ProfilerRecorder GC Allocated In Frame includes QA. mainThread=-1 when Mono allocation API returns zero or unavailable. Heap delta is separate net memory. Foreground uses Win32 foreground process.",
            inputRoundTripMs = Stats("input"), inputQueueMs = Stats("queue"), pollRoundTripMs = Stats("poll"), uploadRoundTripMs = Stats("upload"), snapshotIntervalMs = Stats("snapshot"), applyWorldMs = Stats("apply"), responseCharacters = characters, commandRequests = commands, snapshots = snapshots
        };
        gcAllocation.Dispose();
        measuring = false;
        // An empty or relative report directory means no file is written, but the phase still
        // ends.
        if (Path.IsPathRooted(directory)) IceQaFiles.WriteText(Path.Combine(directory, side + "-performance.json"), JsonUtility.ToJson(report, true));
    }
    public static void EffectEvent(string kind, string ownerGuid, int effectId, GameObject obj = null, int skillId = 0) {
        IcePerformanceJourney.Event(kind, ownerGuid, effectId, obj, skillId);
    }
    /// <summary>
    /// Ends the phase on quit so a run still in progress still writes its report.
    /// </summary>
    void OnApplicationQuit() { End(); }
}
