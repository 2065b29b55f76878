/*
 * Keeps a three-level graphics tier (0, 1 or 2) in static state and pushes it into Unity
 * QualitySettings, screen cameras, mipmapped textures, UI labels and battle shadow objects. The
 * tier is loaded once from PlayerPrefs, under a key chosen by command-line flags. One
 * MonoBehaviour instance polls that stored key every quarter second and reapplies settings if the
 * quality level, mip limit or MSAA drift from the tier. Scene loads and display changes schedule a
 * deferred, batched coroutine that retunes textures and labels once per scene and tier. Static
 * members call Initialize lazily, so they work before Awake.
 */
using UnityEngine;
using SceneManagement = UnityEngine.SceneManagement;

[DefaultExecutionOrder(900)]
public sealed class IcePcGraphics : MonoBehaviour
{
    const string ProductionPreference = "IcePc.GraphicsTier";
    /// <summary>
    /// Holds 1 only until Initialize reads the stored preference; every writer clamps it to 0..2.
    /// </summary>
    static int tier = 1;
    static IcePcGraphics instance;
    /// <summary>
    /// automation is set by any argument that starts with "--ice-" and ends with "-smoke", so the
    /// graphics flag sets both fields.
    /// </summary>
    static bool initialized, automation, graphicsSmoke;
    /// <summary>
    /// The last stored value that Update saw or SetTier wrote; a different stored value is treated
    /// as a change made elsewhere.
    /// </summary>
    static int observedPreference = 1;
    /// <summary>
    /// Evaluated once at type initialization; when set, camera, texture and label work is skipped
    /// and the frame rate stays at 60.
    /// </summary>
    static readonly bool workerProcess = System.Array.IndexOf(System.Environment.GetCommandLineArgs(), "--ice-worker-config") >= 0;
    static string preferenceKey = ProductionPreference;
    static int nativeWidth, nativeHeight;
    /// <summary>
    /// A refreshAt of -1 means no asset refresh is pending; otherwise it is the unscaled time at
    /// which the scan starts.
    /// </summary>
    float pollAt, refreshAt = -1f;
    /// <summary>
    /// scanned* record the last finished scan and scanning* the one in flight; -1 never equals a
    /// real tier.
    /// </summary>
    int scannedTier = -1, scanningTier = -1;
    Coroutine refreshWork;
    SceneManagement.SceneHandle scannedScene, scanningScene;
    public static int AssetScanCount { get; private set; }
    /// <summary>
    /// True while a delayed start is armed or the coroutine is running; false when no instance
    /// exists.
    /// </summary>
    public static bool AssetRefreshPending { get { return instance != null && (instance.refreshAt >= 0f || instance.refreshWork != null); } }

    public static int Tier { get { Initialize(); return tier; } }
    public static string PreferenceKey { get { Initialize(); return preferenceKey; } }
    public static int NativeWidth { get { Initialize(); return nativeWidth; } }
    public static int NativeHeight { get { Initialize(); return nativeHeight; } }
    public static string TierLabel
    {
        get { return Tier == 0 ? IceLocalization.T("低 · 流畅") : Tier == 1 ? IceLocalization.T("中 · 均衡") : IceLocalization.T("高 · 精细"); }
    }
    public static string Description
    {
        get
        {
            return TierLabel + IceLocalization.T("  |  原生分辨率  |  ")
                +
                (Tier == 0 ? IceLocalization.T("无抗锯齿") : Tier == 1 ? IceLocalization.T("2× 抗锯齿") : IceLocalization.T("4× 抗锯齿"));
        }
    }

    /// <summary>
    /// The key must be chosen before the stored tier is read, because each key keeps its own value.
    /// </summary>
    static void Initialize()
    {
        if (initialized)
            return;
        initialized = true;
        string[] args = System.Environment.GetCommandLineArgs();
        graphicsSmoke = System.Array.IndexOf(args, "--ice-graphics-smoke") >= 0;
        foreach (string a in args)
            if (a.StartsWith("--ice-", System.StringComparison.Ordinal) && a.EndsWith("-smoke", System.StringComparison.Ordinal))
                automation = true;
        // Graphics QA, other automated runs and normal play each read a separate key, so test runs
        // leave the player's choice alone.
        preferenceKey = graphicsSmoke ? "IcePc.GraphicsQA.Tier" :
            automation ? "IcePc.GraphicsQA.Legacy" :
            ProductionPreference;
        // Graphics QA may select any profile explicitly.  Scope its persistence to
        // the profile name so verifying Low cannot rewrite another profile's Medium/High preference.
        if (graphicsSmoke)
        {
            int profileIndex = System.Array.IndexOf(args, "--ice-graphics-profile");
            if (profileIndex >= 0 && profileIndex + 1 < args.Length)
            {
                string profile = args[profileIndex + 1];
                // A profile name is appended only if it is 1 to 80 letters, digits, '_' or '-';
                // e.g. "Low" gives "IcePc.GraphicsQA.Tier.Low". Any other name keeps the base QA
                // key.
                bool safeProfile = profile.Length > 0 && profile.Length <= 80;
                foreach (char c in profile)
                    if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
                        safeProfile = false;
                if (safeProfile)
                    preferenceKey = preferenceKey + "." + profile;
            }
        }
        // With no stored tier, automated runs start at 1, and otherwise a legacy flag of 1 maps to
        // 2 and anything else to 1.
        int defaultTier = automation ? 1 : PlayerPrefs.GetInt("IcePc.ClearGraphics", 0) == 1 ? 2 : 1;
        // Clamping turns a stored 7 into 2 and a stored -1 into 0.
        tier = Mathf.Clamp(PlayerPrefs.GetInt(preferenceKey, defaultTier), 0, 2);
        observedPreference = tier;
        CaptureNativeDisplay();
    }

    void Awake()
    {
        // A duplicate removes only this component, not its GameObject.
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }
        instance = this;
        Initialize();
        // Removed again in OnDestroy; Apply then pushes the loaded tier at once.
        SceneManagement.SceneManager.sceneLoaded += SceneLoaded;
        Apply();
    }

    void OnDestroy()
    {
        SceneManagement.SceneManager.sceneLoaded -= SceneLoaded;
        if (instance == this)
            instance = null;
    }
    void SceneLoaded(SceneManagement.Scene scene, SceneManagement.LoadSceneMode mode)
    {
        RefreshScene();
    }

    void Update()
    {
        if (Time.unscaledTime >= pollAt)
        {
            // Unscaled time keeps polling while the game is paused, and the 0.25 s gap avoids a
            // PlayerPrefs read every frame.
            pollAt = Time.unscaledTime + 0.25f;
            // Defaulting to observedPreference makes a missing key read as no change.
            int current = Mathf.Clamp(PlayerPrefs.GetInt(preferenceKey, observedPreference), 0, 2);
            if (current != observedPreference)
            {
                observedPreference = current;
                // The value is already stored, so it is not written back.
                SetTier(current, false);
            }
            else
            {
                // Mirrors Apply's MSAA mapping (0→0, 1→2, 2→4); the quality level index is
                // expected to equal the tier.
                int expectedAA = tier == 0 ? 0 : tier == 1 ? 2 : 4;
                if (QualitySettings.GetQualityLevel() != tier ||
                    QualitySettings.globalTextureMipmapLimit != 0 ||
                    QualitySettings.antiAliasing != expectedAA)
                    Apply();
            }
        }

        // The flag is reset before starting so StartAssetRefresh can re-arm it when the map is
        // still loading.
        if (refreshAt >= 0f && Time.unscaledTime >= refreshAt)
        {
            refreshAt = -1f;
            StartAssetRefresh();
        }
    }

    /// <summary>
    /// Automated runs other than graphics QA change the tier only in memory. Persisting also
    /// updates observedPreference, so the next poll does not treat the write as a change made
    /// elsewhere.
    /// </summary>
    public static void SetTier(int value, bool persist = true)
    {
        Initialize();
        tier = Mathf.Clamp(value, 0, 2);
        if (persist && (!automation || graphicsSmoke))
        {
            PlayerPrefs.SetInt(preferenceKey, tier);
            PlayerPrefs.Save();
            observedPreference = tier;
        }
        Apply();
    }

    public static void Apply()
    {
        Initialize();
        // Switching the quality level first lets the assignments below override that level's own
        // values.
        QualitySettings.SetQualityLevel(tier, true);
        QualitySettings.globalTextureMipmapLimit = 0;
        QualitySettings.streamingMipmapsActive = false;
        QualitySettings.anisotropicFiltering = AnisotropicFiltering.ForceEnable;
        // Tiers 0, 1 and 2 give 4, 8 and 16, the same levels RefreshAssets writes to each texture.
        int aniso = tier == 0 ? 4 : tier == 1 ? 8 : 16;
        Texture.SetGlobalAnisotropicFilteringLimits(aniso, aniso);
        QualitySettings.antiAliasing = tier == 0 ? 0 : tier == 1 ? 2 : 4;
        // Tier 0 turns shadows off with a distance of 0; only tier 2 gets soft shadows, medium
        // resolution and two cascades.
        QualitySettings.shadows = tier == 0 ? ShadowQuality.Disable : tier == 1 ? ShadowQuality.HardOnly : ShadowQuality.All;
        QualitySettings.shadowResolution = tier == 2 ? ShadowResolution.Medium : ShadowResolution.Low;
        QualitySettings.shadowDistance = tier == 0 ? 0f : tier == 1 ? 24f : 36f;
        QualitySettings.shadowCascades = tier == 2 ? 2 : 0;
        QualitySettings.shadowProjection = ShadowProjection.CloseFit;
        QualitySettings.pixelLightCount = tier == 0 ? 1 : tier == 1 ? 2 : 4;
        QualitySettings.softParticles = false;
        QualitySettings.realtimeReflectionProbes = false;
        QualitySettings.lodBias = tier == 0 ? 1.0f : tier == 1 ? 1.5f : 2.0f;
        QualitySettings.maximumLODLevel = 0;
        QualitySettings.skinWeights = SkinWeights.Unlimited;
        QualitySettings.vSyncCount = 0;
        // 60 fps when focused, 30 when not, unless this is a worker.
        ApplyFrameRate(Application.isFocused);
        // Keep every camera independent of Windows DPI/Unity dynamic scaling policy.
        ScalableBufferManager.ResizeBuffers(1f, 1f);
        // Cameras, the texture scan and battle shadows follow the new tier; this also runs on
        // every scene load.
        RefreshScene();
        Debug.Log("ICE_PC_GRAPHICS tier=" + tier + " msaa=" + QualitySettings.antiAliasing +
            " textureLimit=" + QualitySettings.globalTextureMipmapLimit + " aniso=" + aniso +
            " native=" + nativeWidth + "x" + nativeHeight + " preference=" + preferenceKey);
    }

    public static void RefreshScene()
    {
        Initialize();
        RefreshCameras();
        if (instance != null)
            instance.ScheduleAssetRefresh();
        RefreshShadows();
    }

    static void RefreshCameras()
    {
        if (workerProcess || IceServerWorker.Active)
            return;
        foreach (Camera camera in Camera.allCameras)
        {
            // Cameras rendering into a texture keep their own settings.
            if (camera.targetTexture != null)
                continue;
            // MSAA is allowed only from tier 1 up, matching antiAliasing 0 on tier 0.
            camera.allowMSAA = tier > 0;
            camera.allowDynamicResolution = false;
            camera.allowHDR = false;
        }
    }

    public static void ApplyFrameRate(bool focused)
    {
        Application.targetFrameRate = workerProcess || IceServerWorker.Active || focused ? 60 : 30;
    }

    void ScheduleAssetRefresh()
    {
        if (workerProcess || IceServerWorker.Active)
            return;
        // Do not call Resources.FindObjectsOfTypeAll/Object.FindObjectsByType every frame,
        // and never rescan the same scene/tier.
        var scene = SceneManagement.SceneManager.GetActiveScene().handle;
        // Skips when this scene and tier are already scanned or being scanned. Otherwise the 0.5 s
        // delay is reset, so repeated calls inside that window push the start later.
        if ((scannedScene == scene && scannedTier == tier) || (scanningScene == scene && scanningTier == tier))
            return;
        refreshAt = Time.unscaledTime + 0.5f;
    }

    void StartAssetRefresh()
    {
        if (workerProcess || IceServerWorker.Active)
            return;
        // Do not overlap the map asset load; keep the pending intent and
        // try again shortly after it ends.
        if (AppFacade._instance != null && AppFacade._instance.MapManager != null
            && AppFacade._instance.MapManager.IsLoading())
        {
            refreshAt = Time.unscaledTime + 0.1f;
            return;
        }
        // A newer request replaces a running scan; the stopped one never records its result.
        if (refreshWork != null)
            StopCoroutine(refreshWork);
        scanningScene = SceneManagement.SceneManager.GetActiveScene().handle;
        scanningTier = tier;
        refreshWork = StartCoroutine(RefreshAssets(scanningScene, scanningTier));
    }

    /// <summary>
    /// Changes mipmapped textures and then labels, yielding a frame after every 48 changes.
    /// </summary>
    System.Collections.IEnumerator RefreshAssets(SceneManagement.SceneHandle scene, int targetTier)
    {
        // Wait one frame so the scene has loaded its assets before mutating
        // texture metadata.
        yield return null;
        // Scene lifecycle can recreate or replace camera objects after the first
        // apply.
        RefreshCameras();

        AssetScanCount++;
        int batch = 0;
        foreach (Texture2D texture in Resources.FindObjectsOfTypeAll<Texture2D>())
        {
            // Only textures with more than one mip level are changed.
            if (texture == null || texture.mipmapCount <= 1)
                continue;
            texture.filterMode = targetTier == 0 ? FilterMode.Bilinear : FilterMode.Trilinear;
            texture.anisoLevel = targetTier == 0 ? 4 : targetTier == 1 ? 8 : 16;
            texture.mipMapBias = 0f;
            // The counter is shared with the label loop; with 100 textures it pauses after the
            // 48th and 96th.
            if (++batch % 48 == 0) yield return null;
        }

        foreach (UILabel label in Object.FindObjectsByType<UILabel>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            if (label == null || label.trueTypeFont == null)
                continue;
            // Labels with no valid scene, or already set to Always, are left alone and do not
            // count toward a batch.
            if (label.gameObject.scene.IsValid() && label.keepCrispWhenShrunk != UILabel.Crispness.Always)
            {
                label.keepCrispWhenShrunk = UILabel.Crispness.Always;
                label.MarkAsChanged();
                if (++batch % 48 == 0) yield return null;
            }
        }

        // Recorded only when the coroutine completes, so a stopped scan lets the same scene and
        // tier be scheduled again.
        scannedScene = scene;
        scannedTier = targetTier;
        scanningTier = -1;
        refreshWork = null;
    }

    // Keep this intentionally hierarchy-local and idempotent:
    // a panel open must never scan every root scene.
    public static void ConfigureHierarchy(GameObject root)
    {
        if (root == null || workerProcess || IceServerWorker.Active)
            return;
        // Includes inactive children; labels that are already crisp are skipped, so repeated calls
        // cost only the traversal.
        foreach (UILabel label in root.GetComponentsInChildren<UILabel>(true))
        {
            if (label.trueTypeFont == null || label.keepCrispWhenShrunk == UILabel.Crispness.Always)
                continue;
            label.keepCrispWhenShrunk = UILabel.Crispness.Always;
            label.MarkAsChanged();
        }
    }
    /// <summary>
    /// The shadow_res objects are active only on tier 0, where Apply disables real-time shadows,
    /// and only for units with hp and alpha above 0.
    /// </summary>
    static void RefreshShadows()
    {
        if (BattlePlayers.players_list != null)
            foreach (var player in BattlePlayers.players_list)
                if (player != null && player.shadow_res != null)
                    player.shadow_res.SetActive(tier == 0 && player.animal.hp > 0 && player.alpha > 0);
        if (BattlePlayers.penguin_list != null)
            foreach (var monster in BattlePlayers.penguin_list)
                if (monster != null && monster.shadow_res != null)
                    monster.shadow_res.SetActive(tier == 0 && monster.animal.hp > 0 && monster.alpha > 0);
    }

    /// <summary>
    /// Falls back from the window's display info to the current resolution and then to the main
    /// display's system size, with a floor of 640x480.
    /// </summary>
    static void CaptureNativeDisplay()
    {
        DisplayInfo info = Screen.mainWindowDisplayInfo;
        nativeWidth = info.width > 0 ? info.width : Screen.currentResolution.width;
        nativeHeight = info.height > 0 ? info.height : Screen.currentResolution.height;
        if (nativeWidth <= 0)
            nativeWidth = Display.main.systemWidth;
        if (nativeHeight <= 0)
            nativeHeight = Display.main.systemHeight;
        nativeWidth = Mathf.Max(640, nativeWidth);
        nativeHeight = Mathf.Max(480, nativeHeight);
    }

    public static void ApplyWindowDisplay(bool restoreLobbyWindow = false)
    {
        Initialize();
        CaptureNativeDisplay();
        // Fits 1280x800 into the display less a 64x96 margin and never scales up; e.g. 1366x768
        // gives min(1, 1.017, 0.84) = 0.84, so 1075x672.
        float scale = Mathf.Min(1f, (nativeWidth - 64) / 1280f, (nativeHeight - 96) / 800f);
        IcePcWindow.ApplyDisplay(false, nativeWidth, nativeHeight,
            Mathf.RoundToInt(1280f * scale), Mathf.RoundToInt(800f * scale),
            restoreLobbyWindow ? false : (bool?)null);
        // A window change reschedules the asset scan but does not reapply quality settings.
        if (instance != null)
            instance.ScheduleAssetRefresh();
    }

    public static void ApplyBattleDisplay()
    {
        Initialize();
        CaptureNativeDisplay();
        // Use the largest centered 16:10 client that fits this display.
        float scale = Mathf.Min(1f, (nativeWidth - 64) / 1280f, (nativeHeight - 96) / 800f);
        // Counts as production only when none of the automation flag, authorized session or "ga1."
        // lease prefix applies; the same value goes as the first and last argument.
        bool production = !IcePcGame.Automation && !IceAuthorizedAutomation.HasSession &&
            !IcePcSecurity.Lease.StartsWith("ga1.", System.StringComparison.Ordinal);
        IcePcWindow.ApplyDisplay(production, nativeWidth, nativeHeight,
            Mathf.RoundToInt(1280f * scale), Mathf.RoundToInt(800f * scale), production);
        // Reapplied after the resize so quality settings, buffer scale and cameras match the new
        // client.
        Apply();
    }
}
