/*
 * Records, for a QA run switched on by a command-line flag, what the client actually shows at the
 * end of each rendered frame: the loading panel widgets and progress, each actor's health-bar
 * state, camera views of a watched point, and screenshots. A coroutine started in Awake calls
 * ObserveFrame once per frame after rendering, and the samples build up in instance fields. Static
 * members then let test code read those samples (GetBar, View, ViewReady), assert on them through
 * a supplied check callback (VerifyLoading, VerifyBar), and write everything to a JSON report.
 * View samples are only collected after Watch has set a key. If observing a frame throws, an
 * incomplete report is written and observation stops.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public sealed class IceV12PresentationProbe : MonoBehaviour {
    /// <summary>
    /// Both flags are re-read from the process arguments on every access. Enabled gates
    /// installation and loading verification. Controlled gates projectile screenshots and all
    /// battle-time sampling.
    /// </summary>
    public static bool Enabled { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-presentation-v12") >= 0; } }
    public static bool Controlled { get { return Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-projectile-v12") >= 0; } }
    /// <summary>
    /// One entry per observed loading frame; displayed is -1 when the slider component is missing.
    /// </summary>
    [Serializable] public sealed class LoadingSample {
        public int frame; public string mode, text; public float resource, displayed;
        public bool mapLoading, originalPanel, originalSlider, originalLabel, replacementOverlay;
    }
    /// <summary>
    /// Latest state of one actor's health bar; hp, maxHp, fill and projectionError stay -1 when
    /// they were not measured.
    /// </summary>
    [Serializable] public sealed class BarSample {
        public string guid, kind; public int frame, tick, hp, maxHp;
        public bool serverVisible, alive, authorized, rendered, registered, active, originalPrefab;
        public float fill, projectionError;
    }
    /// <summary>
    /// Snapshot of the local actor and the camera for one watch key; rendered is (-10000,0,-10000)
    /// when the actor has no transform.
    /// </summary>
    [Serializable] public sealed class ViewSample {
        public string watch; public int frame, tick, cullingMask;
        public bool hasCamera;
        public Vector3 logical, rendered, cameraPosition, cameraForward, sourceViewport, targetViewport;
        public IceExtractionGame.DropVisual[] drops;
        public IceExtractionGame.DropMarkerInspection[] markers;
    }
    /// <summary>
    /// Shape serialized by JsonUtility in Write; the bars dictionary is flattened to an array of
    /// its values here.
    /// </summary>
    [Serializable] sealed class Report {
        public bool complete; public string failure, scope; public int resourceFrames;
        public string[] screenshots; public LoadingSample[] loading; public BarSample[] bars; public ViewSample[] views;
    }
    static IceV12PresentationProbe instance;
    readonly List<LoadingSample> loading = new List<LoadingSample>();
    /// <summary>
    /// Keyed by actor guid, so each frame overwrites an actor's previous sample and only the latest
    /// one survives.
    /// </summary>
    readonly Dictionary<string, BarSample> bars = new Dictionary<string, BarSample>();
    readonly List<string> screenshots = new List<string>();
    /// <summary>
    /// Effect ids already screenshotted, so each projectile effect is captured at most once.
    /// </summary>
    readonly HashSet<int> capturedShots = new HashSet<int>();
    readonly List<ViewSample> views = new List<ViewSample>();
    /// <summary>
    /// Set by Watch; the key tags view samples, and the two points are projected into the viewport
    /// each frame.
    /// </summary>
    string watch; Vector3 watchSource, watchTarget;
    string directory, side, failure;
    /// <summary>
    /// captured marks the single loading screenshot, resources counts frames with intermediate map
    /// progress, and completed records whether the last Write was a complete one.
    /// </summary>
    bool captured, completed; int resources;
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Install() {
        // Skips the worker process, detected either by the active worker or by its config
        // argument, so only presenting clients observe.
        if (!Enabled || IceServerWorker.Active || Array.IndexOf(Environment.GetCommandLineArgs(), "--ice-worker-config") >= 0) return;
        var host = new GameObject("IceV12PresentationProbe");
        // Survives scene loads so samples keep building up from loading through battle.
        DontDestroyOnLoad(host);
        instance = host.AddComponent<IceV12PresentationProbe>();
    }
    /// <summary>
    /// Returns the argument after key, or an empty string when the key is absent or is the last
    /// argument.
    /// </summary>
    static string Arg(string key) {
        var args = Environment.GetCommandLineArgs();
        int i = Array.IndexOf(args, key);
        return i >= 0 && i + 1 < args.Length ? args[i + 1] : "";
    }
    void Awake() {
        instance = this;
        directory = Arg("--ice-online-report-dir");
        // The account name picks the file prefix, so host and guest reports in one directory get
        // separate names.
        side = Arg("--ice-online-account") == "qaonlineguest" ? "guest" : "host";
        // A missing or relative directory aborts here, before the coroutine starts.
        if (!Path.IsPathRooted(directory)) throw new Exception("Native V12 report path is not absolute");
        StartCoroutine(Observe());
    }
    IEnumerator Observe() {
        for (;;) {
            // Waiting for end of frame samples state after rendering and UI layout, so it matches
            // what is on screen.
            yield return new WaitForEndOfFrame();
            try { ObserveFrame(); }
            catch (Exception error) {
                failure = error.ToString();
                Write(false);
                Debug.LogError("ICE_V12_PRESENTATION_FAILED " + failure);
                yield break;
            }
        }
    }
    void ObserveFrame() {
        // Each projectile effect that has had at least one visible frame gets one screenshot,
        // named by side and effect id.
        IceProjectileRegressionChecks.Observe();
        if (Controlled) foreach (var shot in IceProjectileRegressionChecks.Snapshot())
            if (shot.visibleFrames > 0 && capturedShots.Add(shot.effectTid)) {
                string name = side + "-visible-projectile-" + shot.effectTid + ".png";
                ScreenCapture.CaptureScreenshot(Path.Combine(directory, name));
                screenshots.Add(name);
            }
        // Loading samples are taken in Loading mode, and in Battle mode until battle presentation
        // is ready.
        if (IcePcGame.Mode == IcePcGame.PcMode.Loading || (IcePcGame.Mode == IcePcGame.PcMode.Battle && !IcePcGame.BattlePresentationReady)) {
            var panel = GameObject.Find("LoadPanel");
            if (panel != null) {
                var slider = panel.transform.Find("Anchor_bottom/pro_slider");
                var label = panel.transform.Find("Anchor_bottom/des");
                var bar = slider == null ? null : slider.GetComponent<UISlider>();
                var text = label == null ? null : label.GetComponent<UILabel>();
                var map = LuaHelper.GetMapManager();
                // A panel without a map manager is a hard failure and ends observation through the
                // coroutine's catch.
                if (map == null) throw new InvalidOperationException("Original loading panel exists without its scene resource manager");
                bool mapLoading = map.IsLoading();
                float resource = map.LoadProgress();
                loading.Add(new LoadingSample { frame = Time.frameCount, mode = IcePcGame.Mode.ToString(),
                    text = text == null ? "" : text.text, resource = resource, displayed = bar == null ? -1 : bar.value,
                    mapLoading = mapLoading, originalPanel = panel.GetComponent<UIPanel>() != null, originalSlider = bar != null, originalLabel = text != null,
                    replacementOverlay = GameObject.Find("LoadingTitle") != null || GameObject.Find("LoadingState") != null});
                // Only strictly intermediate progress counts as real loading evidence: 0.4 counts,
                // while 0 and 1 do not. The first such frame is also screenshotted once.
                if (mapLoading && resource > 0 && resource < 1) {
                    resources++;
                    if (!captured) {
                        captured = true;
                        string name = side + "-original-loading.png";
                        ScreenCapture.CaptureScreenshot(Path.Combine(directory, name));
                        screenshots.Add(name);
                    }
                }
            }
        }
        // Everything below needs a controlled run with battle presentation ready and the battle
        // panel present.
        if (!Controlled || !IcePcGame.BattlePresentationReady || Battle.battle_panel == null) return;
        // View samples are only taken after Watch has set a key and while a local actor exists.
        if (watch != null && BattlePlayers.me != null) {
            var actor = BattlePlayers.me; var camera = Camera.main; var world = IceExtractionGame.Instance;
            // Logical position divides the simulation's integer coordinates by 10000, so x=96875
            // becomes 9.6875, and the simulation y maps to world z.
            var view = new ViewSample { watch = watch, frame = Time.frameCount, tick = BattlePlayers.zhen, hasCamera = camera != null,
                logical = new Vector3(actor.animal.x / 10000f, 0, actor.animal.y / 10000f),
                rendered = actor.objt == null ? new Vector3(-10000, 0, -10000) : actor.objt.position,
                drops = world == null ? new IceExtractionGame.DropVisual[0] : world.CapturePartyDrops(),
                markers = world == null ? new IceExtractionGame.DropMarkerInspection[0] : world.InspectDropMarkers()};
            if (camera != null) {
                view.cameraPosition = camera.transform.position; view.cameraForward = camera.transform.forward; view.cullingMask = camera.cullingMask;
                // Both points are lifted half a unit. Viewport z is positive only in front of the
                // camera, which InViewport requires.
                view.sourceViewport = camera.WorldToViewportPoint(watchSource + Vector3.up * .5f);
                view.targetViewport = camera.WorldToViewportPoint(watchTarget + Vector3.up * .5f);
            }
            views.Add(view);
            // Keeps only the 96 most recent views, dropping the oldest.
            if (views.Count > 96) views.RemoveAt(0);
        }
        foreach (var actor in BattlePlayers.players.Values) {
            if (actor == null || actor.animal == null) continue;
            BattlePanel.xt_info info;
            // registered tells whether the battle panel has a health-bar entry for this guid. info
            // is default otherwise, so every later use checks registered first.
            bool registered = Battle.battle_panel.min_pro_map_.TryGetValue(actor.animal.guid, out info);
            bool serverVisible = IcePartyWorld.IsServerVisible(actor);
            var sample = new BarSample { guid = actor.animal.guid, kind = actor.GetType().Name, frame = Time.frameCount, tick = BattlePlayers.zhen,
                serverVisible = serverVisible, hp = -1, maxHp = -1,
                registered = registered, active = registered && info.obj != null && info.obj.activeInHierarchy,
                fill = registered && info.hp != null ? info.hp.value : -1, projectionError = -1 };
            if (serverVisible) {
                var authorizedPlayer = actor as BattleAnimalPlayer;
                // Visible actors must have complete attribute lists before health is read;
                // otherwise the whole observation fails.
                if (actor.attr == null || actor.attr_value == null || actor.attr_value.Count < 77 ||
                    (authorizedPlayer != null && (authorizedPlayer.player.lattr_value == null || authorizedPlayer.player.lattr_value.Count < 2)))
                    throw new InvalidOperationException("Authorized actor has incomplete health attributes: " + sample.guid + " " + sample.kind);
                sample.hp = actor.animal.hp;
                sample.maxHp = actor.attr.max_hp();
                // alive requires both no death flag and hp above zero.
                sample.alive = !actor.is_die && sample.hp > 0;
                sample.authorized = BattlePlayers.me != null && BattleOperation.can_see(BattlePlayers.me, actor);
                sample.rendered = actor.unit != null && actor.unit.is_vis();
                if (registered && info.obj != null && actor.objt != null && actor.objt.parent != null) {
                    var expected = actor.objt.position;
                    // The expected bar anchor sits 1 unit above the model plus 3 for bosses or 1.5
                    // otherwise, scaled by the parent's y scale. For example, a non-boss with
                    // parent scale 2 gives 1 + 3 = 4 units up.
                    expected.y += 1 + (actor is BattleAnimalBoss ? 3f : 1.5f) * actor.objt.parent.localScale.y;
                    // Distance between the bar's local position and the map manager's screen
                    // projection of that anchor; VerifyBar requires it to be under .05.
                    sample.projectionError = Vector3.Distance(info.objt.localPosition, LuaHelper.GetMapManager().WorldToScreenPoint(expected));
                    var hp = info.objt.Find("bg/hp");
                    // originalPrefab needs a UIPanel on the bar object and a UISprite at bg/hp.
                    sample.originalPrefab = info.obj.GetComponent<UIPanel>() != null && hp != null && hp.GetComponent<UISprite>() != null;
                }
            }
            // Actors that are not server-visible are still recorded, with their health fields left
            // at -1.
            bars[sample.guid] = sample;
        }
    }
    /// <summary>
    /// Runs the loading assertions through check, then writes a complete report.
    /// </summary>
    public static void VerifyLoading(Action<bool, string> check) {
        if (!Enabled) return; // This observer is absent from ordinary native runs.
        check(instance != null && string.IsNullOrEmpty(instance.failure), "Native original presentation observer has no failure");
        check(instance.loading.Count > 0 && instance.resources > 0 && instance.captured,
            "Original loading panel and real intermediate scene/prewarm progress were captured before Battle mode");
        check(instance.loading.All(v => v.originalPanel && v.originalSlider && v.originalLabel && !v.replacementOverlay),
            "Every captured loading frame uses the original NGUI widgets with no replacement cover");
        // Bounds apply only to frames where the map was loading; a missing slider's -1 fails this
        // check.
        check(instance.loading.Where(v => v.mapLoading).All(v => v.displayed >= 0f && v.displayed <= 1f),
            "Actual loading slider values remain finite and bounded");
        instance.Write(true);
    }
    public static BarSample GetBar(string guid) {
        BarSample sample;
        return instance != null && instance.bars.TryGetValue(guid, out sample) ? sample : null;
    }
    public static void Watch(string key, Vector3 source, Vector3 target) { if (instance != null) { instance.watch = key; instance.watchSource = source; instance.watchTarget = target; } }
    /// <summary>
    /// Returns the most recent view for the key, or null.
    /// </summary>
    public static ViewSample View(string key) { return instance == null ? null : instance.views.LastOrDefault(v => v.watch == key); }
    /// <summary>
    /// True only for points in front of the camera and inside a 3% margin on every side.
    /// </summary>
    static bool InViewport(Vector3 point) { return point.z > 0 && point.x >= .03f && point.x <= .97f && point.y >= .03f && point.y <= .97f; }
    public static bool ViewReady(ViewSample sample, int tick, Vector3 source) {
        // Rejects samples more than 3 frames old, from before the requested tick, or taken without
        // a camera.
        if (sample == null || sample.frame < Time.frameCount - 3 || sample.tick < tick || !sample.hasCamera) return false;
        // Rendered height is dropped so only horizontal distance counts against the .18 tolerance.
        var rendered = sample.rendered; rendered.y = 0;
        return Vector3.Distance(sample.logical, source) < .18f && Vector3.Distance(rendered, source) < .18f &&
            InViewport(sample.sourceViewport) && InViewport(sample.targetViewport);
    }
    public static void SaveDiagnostic() { if (instance != null) instance.Write(true); }
    public static void VerifyBar(string guid, Action<bool, string> check) {
        var bar = GetBar(guid);
        check(bar != null && bar.frame >= Time.frameCount - 3 && bar.alive && bar.authorized && bar.rendered,
            "Read-only end-of-frame fixture observes a live legitimately visible actor: " + guid);
        check(bar.registered && bar.active && bar.originalPrefab, "Original enemy/monster NGUI health bar is rendered: " + guid);
        // Fill must match hp/maxHp clamped to [0,1] within .01, with maxHp floored at 1 so the
        // division is never by zero. For example, hp 50 of 200 expects a fill of 0.25.
        check(Math.Abs(bar.fill - Mathf.Clamp01(bar.hp / (float)Math.Max(1, bar.maxHp))) < .01f, "Original health fill matches authoritative health: " + guid);
        check(bar.projectionError >= 0 && bar.projectionError < .05f, "Original health bar projects from this frame's model and final camera: " + guid);
        instance.Write(true);
    }
    public static void Finish() { if (instance != null) instance.Write(true); }
    /// <summary>
    /// Each call overwrites the side's single JSON file, so the last write wins.
    /// </summary>
    void Write(bool complete) {
        completed = complete;
        IceQaFiles.WriteText(Path.Combine(directory, side + "-original-presentation-v12.json"),
            JsonUtility.ToJson(new Report { complete = complete, failure = failure,
                scope = "Original loading observed before Battle; bars and camera/marker bounds measured at real end of frame. Controlled shots are never performance evidence.",
                resourceFrames = resources, screenshots = screenshots.ToArray(), loading = loading.ToArray(), bars = bars.Values.ToArray(), views = views.ToArray() }, true));
    }
    /// <summary>
    /// On quit, a run that never wrote a complete report, or that recorded a failure, is rewritten
    /// as incomplete.
    /// </summary>
    void OnApplicationQuit() { if (!completed || !string.IsNullOrEmpty(failure)) Write(false); }
}
