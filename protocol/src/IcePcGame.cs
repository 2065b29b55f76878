using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The PC shell. It installs itself before the first scene, creates the game's PC components and
/// the local-test overlay, and owns the shell mode: Login, Lobby, Loading, Battle and Results.
/// With no account service and no login screen it plays the local test that IceLocalTest
/// configures: offline, the local role 1001 and five AI bots.
/// </summary>
public static class IcePcGame
{
    public enum PcMode { Login, Lobby, Loading, Battle, Results }

    const string LocalGuid = "100001";
    const string MapName = "field";
    static Host host;
    static bool worldApplied, settlementVisible, sessionRevoked;
    static string notice = "";
    static float noticeUntil;
    static float loadingSince;

    public static PcMode Mode { get; private set; }
    public static bool InBattle { get { return Mode == PcMode.Battle; } }
    /// <summary>The battle is shown: the map is loaded and, in a room, the host's world has been applied.</summary>
    public static bool BattlePresentationReady { get { return Mode == PcMode.Battle && worldApplied && BattlePlayers.start && BattlePlayers.me != null; } }
    public static bool BattleMenuVisible { get; private set; }
    /// <summary>Battle input is held while a shell overlay, the settlement or an exit/revocation covers the battle.</summary>
    public static bool BlockInput { get { return BattleMenuVisible || settlementVisible || sessionRevoked || IceExitConfirmation.Visible || IceExtractionGame.BlocksOriginalUiInput; } }
    /// <summary>Any --ice-…-smoke flag marks an automated run, as IcePcWindow and IcePcGraphics read it.</summary>
    public static bool Automation { get; private set; }
    /// <summary>The local-test smoke flags that IceLocalTest knows (--ice-smoke, --ice-combat-smoke, --ice-end-smoke).</summary>
    public static bool LegacyAutomation { get; private set; }
    public static float SelectedMinutes { get; set; } = 8f;
    public static int SelectedRole
    {
        get
        {
            object[] value = AppFacade._instance == null ? null : Util.CallMethod("OfflineBootstrap", "GetSelectedRole");
            return value == null || value.Length == 0 ? 1001 : Convert.ToInt32(value[0]);
        }
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static void Install()
    {
        if (host != null) return;
        foreach (string arg in Environment.GetCommandLineArgs())
        {
            if (arg.StartsWith("--ice-", StringComparison.Ordinal) && arg.EndsWith("-smoke", StringComparison.Ordinal)) Automation = true;
            if (arg == "--ice-smoke" || arg == "--ice-combat-smoke" || arg == "--ice-end-smoke") LegacyAutomation = true;
        }
        Mode = PcMode.Login;
        // The local test settings come first, so every component below starts in local mode.
        IceLocalTest.Configure();
        var owner = new GameObject("IcePcGame");
        UnityEngine.Object.DontDestroyOnLoad(owner);
        host = owner.AddComponent<Host>();
        owner.AddComponent<IcePcGraphics>();
        // The inventory bridge names and keeps its own object, so it gets one.
        new GameObject("IceInventoryBridge").AddComponent<IceInventoryBridge>();
        owner.AddComponent<IceExtractionGame>();
        owner.AddComponent<IceMatchmaking>();
        owner.AddComponent<IceTradePanel>();
        owner.AddComponent<IceSupportPanel>();
        owner.AddComponent<IceLocalTestOverlay>();
        if (LegacyAutomation) owner.AddComponent<IceExtractionSmoke>();
    }

    public static bool IsPointerOverUI(Vector2 screenPosition)
    {
        if (BattleMenuVisible || settlementVisible || IceExitConfirmation.Visible || IceExtractionGame.BlocksOriginalUiInput) return true;
        return host != null && host.Covers(screenPosition);
    }

    /// <summary>Shows a one-line notice over the game for five seconds; an empty text clears it.</summary>
    public static void ShowNotice(string text)
    {
        notice = text ?? "";
        noticeUntil = notice.Length == 0 ? 0f : Time.unscaledTime + 5f;
        if (notice.Length > 0) Debug.Log("ICE_PC_NOTICE " + notice);
        if (host != null) host.Refresh();
    }

    public static void RefreshLanguage()
    {
        if (host == null) return;
        host.Rebuild();
    }

    /// <summary>Turns the original NGUI interface's mouse, touch and keyboard input on or off.</summary>
    public static void SetOriginalUiInput(bool enabled)
    {
        foreach (UICamera camera in UnityEngine.Object.FindObjectsByType<UICamera>(FindObjectsSortMode.None))
        {
            camera.useMouse = enabled; camera.useTouch = enabled; camera.useKeyboard = enabled;
        }
    }

    public static void SetSettlementVisible(bool visible)
    {
        settlementVisible = visible;
        if (visible) BattleMenuVisible = false;
        if (host != null) host.Refresh();
    }

    /// <summary>
    /// Leaves the lobby for a battle: the configured round (IceLocalModes) or, without one, the
    /// local test round. False leaves the shell in the lobby.
    /// </summary>
    public static bool StartMatch()
    {
        if (Mode != PcMode.Lobby || host == null) return false;
        try
        {
            StopBattle();
            BuildBattle();
        }
        catch (Exception error)
        {
            Debug.LogError("ICE_MATCH_START_FAILED " + error.Message);
            StopBattle();
            return false;
        }
        Mode = PcMode.Loading;
        loadingSince = Time.realtimeSinceStartup;
        // A room's world is shown only once the room applies it; a local round is shown as it stands.
        worldApplied = IcePartyClient.ActiveRoom == null;
        BattleMenuVisible = false;
        SetOriginalUiInput(false);
        Debug.Log("ICE_MATCH_LOADING mode=" + (IceLocalModes.IsConfigured ? IceLocalModes.ModeId : "local") + " minutes=" + SelectedMinutes);
        return true;
    }

    public static void ReturnToLobby()
    {
        StopBattle();
        IceLocalModes.Reset();
        BattleMenuVisible = false;
        if (Mode != PcMode.Login) Mode = PcMode.Lobby;
        SetOriginalUiInput(true);
        IcePcGraphics.ApplyWindowDisplay(true);
        if (host != null) host.Refresh();
        Debug.Log("ICE_PC_LOBBY");
    }

    public static void NotifyPreparedStartFailure(string reason)
    {
        // Only a start that never reached a shown battle goes back; a running battle settles itself.
        if (Mode != PcMode.Loading && !(Mode == PcMode.Battle && !worldApplied)) return;
        Debug.LogWarning("ICE_PREPARED_START_FAILED " + reason);
        ReturnToLobby();
        if (!string.IsNullOrEmpty(reason)) ShowNotice(reason);
    }

    public static void NotifyPreparedRoomStartFailure(string error, string roomId, string ticketId, int attempt)
    {
        Debug.LogWarning("ICE_PREPARED_ROOM_START_FAILED room=" + roomId + " ticket=" + ticketId + " attempt=" + attempt + " " + error);
        // The room is told the load failed, so it can settle this member as a load failure.
        if (IcePartyClient.InRoom) IcePartyClient.NotifyLoadFailed(_ => { if (IceExtractionGame.Instance != null) IceExtractionGame.Instance.RefreshPartySettlement(); });
        NotifyPreparedStartFailure(error);
    }

    public static void NotifyBattleWorldApplied()
    {
        worldApplied = true;
        if (host != null) host.Refresh();
    }

    public static void RefreshMatchSettlement()
    {
        if (host != null) host.Refresh();
    }

    public static void BeginSessionRevoked(string text)
    {
        sessionRevoked = true;
        BattleMenuVisible = false;
        StopBattle();
        IceLocalModes.Reset();
        Mode = PcMode.Login;
        ShowNotice(text);
    }

    public static void EndSessionRevoked()
    {
        sessionRevoked = false;
        Mode = PcMode.Login;
        if (host != null) host.Refresh();
    }

    /// <summary>Clicks one of the shell's own battle controls, as a player would; false when it is not shown.</summary>
    public static bool ClickElement(string name)
    {
        if (host == null) return false;
        if (name == "BattleMenu")
        {
            if (Mode != PcMode.Battle || BattleMenuVisible || settlementVisible) return false;
            BattleMenuVisible = true; SetOriginalUiInput(false); host.Refresh(); return true;
        }
        if (name == "ResumeMatch")
        {
            if (!BattleMenuVisible) return false;
            BattleMenuVisible = false; SetOriginalUiInput(true); host.Refresh(); return true;
        }
        if (name == "LeaveMatch")
        {
            if (!BattleMenuVisible) return false;
            LeaveMatch();
            return true;
        }
        if (name == "ReturnLobby")
        {
            if (Mode != PcMode.Results) return false;
            ReturnToLobby(); return true;
        }
        return false;
    }

    public static void OpenComputerSettings() { if (host != null) host.OpenSettings(); }

    public static void CloseLanguageParent() { if (host != null) host.CloseSettings(); }

    static void LeaveMatch()
    {
        var game = IceExtractionGame.Instance;
        if (IceExtractionGame.ModeActive && game != null && game.data != null && game.data.raid != null)
        {
            // The extraction game asks for confirmation; the raid settles as abandoned and returns.
            BattleMenuVisible = false; host.Refresh();
            game.RequestLeave(game.Return);
            return;
        }
        BattleMenuVisible = false;
        if (IceLocalModes.IsConfigured && IceMatchmaking.Instance != null && IceMatchmaking.Instance.FinishClassic("abandon", ReturnToLobby)) { Mode = PcMode.Results; host.Refresh(); return; }
        ReturnToLobby();
    }

    /// <summary>Builds the battle world from the configured ticket or the local test roster.</summary>
    static void BuildBattle()
    {
        Battle.is_online = false;
        Battle.is_end = false;
        Battle.isPause = false;
        Battle.turnTime = SelectedMinutes;
        BattlePlayers.battle_guid = "local:" + Guid.NewGuid().ToString("N");
        // The local test roster is one fixed battle: equal seeds give equal battles, so its spawns
        // and bots are the same on every run; a configured ticket brings its own seed below.
        BattlePlayers.seed = IceBotRules.StableSeed(MapName);
        BattlePlayers.seed_add = 0;
        IceLocalModes.ApplyBattleConfiguration();
        // The open field: its scene root, and its navigation mesh and walk grid.
        MapManager map = AppFacade.StartUp().MapManager;
        map.clear_nmi();
        map.load_nmi(MapName);
        map.LoadScene(MapName, null);
        IceBotTactics.ConfigureRound(IceLocalModes.ModeId);
        IceMonsterTactics.Reset();
        var me = new battle_player { guid = LocalGuid, role_id = SelectedRole, camp = IceLocalModes.PlayerCamp, is_ai = 0, name = "Player" };
        object[] identity = Util.CallMethod("OfflineBootstrap", "GetMatchIdentity");
        if (identity != null && identity.Length >= 2) { me.guid = Convert.ToString(identity[0]); me.role_id = Convert.ToInt32(identity[1]); }
        BattlePlayers.addplayer(me, true);
        int bots = IceLocalModes.IsConfigured ? IceLocalModes.BotCount : 5;
        for (int id = 1; id <= bots; id++)
        {
            BattlePlayers.addplayer(new battle_player
            {
                guid = id.ToString(), role_id = IceLocalModes.GetBotRole(id), camp = IceLocalModes.IsConfigured ? IceLocalModes.GetBotCamp(id) : id,
                is_ai = IceLocalModes.GetBotDifficulty(id), name = "AI " + id
            }, false);
        }
        BattlePlayers.me = (BattleAnimalPlayer)BattlePlayers.players[me.guid];
        host.StartCoroutine(IceBattlePrewarm.Prewarm(BattlePlayers.players_list.Select(v => Config.get_t_role(v.animal.role_id))
            .Where(v => v != null && !string.IsNullOrEmpty(v.icon)).Select(v => v.icon).Distinct().ToArray()));
    }

    static void StopBattle()
    {
        worldApplied = false;
        BattlePlayers.Clear();
    }

    static void EnterBattle()
    {
        Mode = PcMode.Battle;
        BattlePlayers.start = true;
        SetOriginalUiInput(true);
        IcePcGraphics.ApplyBattleDisplay();
        Debug.Log("ICE_MATCH_BATTLE players=" + BattlePlayers.players_list.Count + " tick=" + BattlePlayers.zhen);
        if (host != null) host.Refresh();
    }

    static void EndBattle()
    {
        Mode = PcMode.Results;
        BattleMenuVisible = false;
        Debug.Log("ICE_MATCH_RESULTS tick=" + BattlePlayers.zhen);
        // Classic, solo and team rounds settle with the service; extraction raids settle themselves.
        if (IceLocalModes.IsConfigured && !IceLocalModes.IsExtraction && IcePartyClient.ActiveRoom == null && IceMatchmaking.Instance != null)
            IceMatchmaking.Instance.FinishClassic("completed");
        if (host != null) host.Refresh();
    }

    /// <summary>Moves the shell between modes each frame and draws its own overlay.</summary>
    sealed class Host : MonoBehaviour
    {
        GameObject canvas, menu, results, settings;
        Text noticeLabel, resultLabel;
        Font font;
        bool iconsReady;
        float nextIconCheck;

        void Start() { AppFacade.StartUp(); IcePcGraphics.ApplyWindowDisplay(); font = IceLocalization.UiFont; Rebuild(); }

        void Update()
        {
            if (!iconsReady && Time.unscaledTime >= nextIconCheck) InitIcons();
            if (Mode == PcMode.Login) UpdateLogin();
            if (Mode == PcMode.Loading)
            {
                bool loading = AppFacade._instance != null && AppFacade._instance.MapManager != null && AppFacade._instance.MapManager.IsLoading();
                if (!loading && IceBattlePrewarm.Complete) EnterBattle();
                else if (Time.realtimeSinceStartup - loadingSince > 60f) NotifyPreparedStartFailure(IceLocalization.T("无法载入对局，请返回大厅重试。"));
            }
            // The shell drives the battle at its 20 Hz rate; a room guest only shows the host's frames.
            if ((Mode == PcMode.Battle || Mode == PcMode.Results) && !IcePartyGame.Guest) BattlePlayers.Update(Time.deltaTime);
            if (Mode == PcMode.Battle && Battle.is_end) EndBattle();
            if (Mode == PcMode.Battle && Input.GetKeyDown(KeyCode.Escape) && !Automation && !IceExitConfirmation.BlocksEscape && !IceExtractionGame.Blocking)
                ClickElement(BattleMenuVisible ? "ResumeMatch" : "BattleMenu");
            if (noticeLabel != null && noticeUntil > 0f && Time.unscaledTime >= noticeUntil) { notice = ""; noticeUntil = 0f; Refresh(); }
        }

        /// <summary>The icon factories read their templates from the NGUI root, once it holds them.</summary>
        void InitIcons()
        {
            nextIconCheck = Time.unscaledTime + .5f;
            GameObject root = GameObject.FindWithTag("UIRoot");
            if (root == null || root.transform.Find("IconPanel/altas_root") == null || root.transform.Find("AvaIconPanel") == null) return;
            IconPanel.Init(); AvaIconPanel.Init();
            iconsReady = true;
        }

        void UpdateLogin()
        {
            if (sessionRevoked || AppFacade._instance == null || AppFacade._instance.LuaManager == null) return;
            IceAccountForms.Attach();
            // The original start panel carries the sign-in forms; without it (the local test
            // build) or once signed in, the lobby opens; a server worker waits for its profile first.
            bool loginScreen = Resources.FindObjectsOfTypeAll<LuaUIBehaviour>().Any(v => v.name == "StartPanel" && v.gameObject.scene.IsValid());
            if ((IcePcAccountStore.IsAuthenticated || !loginScreen) && (!IceServerWorker.Active || IceServerWorker.ProfileReady))
            {
                Mode = PcMode.Lobby;
                Debug.Log("ICE_PC_LOBBY " + (IcePcAccountStore.IsAuthenticated ? "account" : "local-test"));
                Refresh();
            }
        }

        public bool Covers(Vector2 point)
        {
            foreach (GameObject panel in new[] { menu, results, settings })
            {
                if (panel == null || !panel.activeInHierarchy) continue;
                var rect = panel.GetComponent<RectTransform>();
                if (rect != null && RectTransformUtility.RectangleContainsScreenPoint(rect, point, null)) return true;
            }
            return false;
        }

        public void Rebuild()
        {
            if (canvas != null) Destroy(canvas);
            canvas = new GameObject("IcePcShellCanvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvas.transform.SetParent(transform, false);
            var c = canvas.GetComponent<Canvas>(); c.renderMode = RenderMode.ScreenSpaceOverlay; c.sortingOrder = 150;
            var s = canvas.GetComponent<CanvasScaler>(); s.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize; s.referenceResolution = new Vector2(1600, 1000); s.matchWidthOrHeight = .5f;
            noticeLabel = Label(canvas.transform, "ShellNotice", "", 300, 40, 1000, 46, 24);
            menu = Panel("BattleMenuPanel", 550, 300, 500, 400);
            Label(menu.transform, "BattleMenuTitle", IceLocalization.T("菜单"), 0, 20, 500, 60, 32);
            Button(menu.transform, "ResumeMatch", IceLocalization.T("继续战斗"), 75, 120, 350, 60, () => ClickElement("ResumeMatch"));
            Button(menu.transform, "LeaveMatch", IceLocalization.T("离开对局"), 75, 210, 350, 60, () => ClickElement("LeaveMatch"))
                .AddComponent<IcePcTooltip>().Message = IceLocalization.T("搜撤行动中主动离开会丢失全部随身物资。");
            Button(menu.transform, "MenuSettings", IceLocalization.T("电脑设置"), 75, 300, 350, 60, OpenSettings);
            results = Panel("MatchResultsPanel", 400, 250, 800, 500);
            resultLabel = Label(results.transform, "MatchResultText", "", 40, 30, 720, 340, 24);
            Button(results.transform, "ReturnLobby", IceLocalization.T("返回大厅"), 225, 400, 350, 60, () => ClickElement("ReturnLobby"));
            if (settings != null) { settings = null; OpenSettings(); }
            Refresh();
        }

        public void Refresh()
        {
            if (canvas == null) return;
            noticeLabel.text = notice;
            menu.SetActive(BattleMenuVisible && Mode == PcMode.Battle);
            bool showResults = Mode == PcMode.Results && !settlementVisible && !IceExtractionGame.ModeActive;
            results.SetActive(showResults);
            if (showResults) resultLabel.text = ResultText();
        }

        static string ResultText()
        {
            string settled = IceMatchmaking.Instance == null ? "" : IceMatchmaking.Instance.SettlementText;
            var ranked = BattlePlayers.players_list.Count == 0 ? new BattleAnimalPlayer[0] : IceLocalModes.GetRankedPlayers();
            var lines = ranked.Select((v, i) => (i + 1) + ".  " + v.player.name + "   " + v.player.score + "   " + v.player.sha + "/" + v.player.die);
            return IceLocalization.T("本局已结束") + (settled.Length > 0 ? "\n" + settled : "") + "\n" + string.Join("\n", lines.ToArray());
        }

        public void OpenSettings()
        {
            if (settings != null) return;
            settings = Panel("ComputerSettings", 450, 200, 700, 560);
            settings.SetActive(true);
            Label(settings.transform, "SettingsHeader", IceLocalization.T("电脑设置"), 0, 20, 700, 60, 32);
            Button(settings.transform, "WindowMode", IcePcWindow.DisplayLabel, 175, 120, 350, 60, () => { IcePcWindow.ToggleFullscreen(); settings.transform.Find("WindowMode/Label").GetComponent<Text>().text = IcePcWindow.DisplayLabel; })
                .AddComponent<IcePcTooltip>().Message = IceLocalization.T("在窗口与全屏之间切换。");
            Button(settings.transform, "LanguageSettings", IceLocalization.T("语言与地区"), 175, 210, 350, 60, IceLanguageSettings.Open);
            Button(settings.transform, "CloseSettings", IceLocalization.T("关闭"), 175, 460, 350, 60, CloseSettings);
        }

        public void CloseSettings()
        {
            IceLanguageSettings.Close();
            if (settings != null) Destroy(settings);
            settings = null;
        }

        GameObject Panel(string name, float x, float y, float w, float h)
        {
            var panel = new GameObject(name, typeof(RectTransform), typeof(Image));
            Place(panel, canvas.transform, x, y, w, h);
            panel.GetComponent<Image>().color = new Color(.03f, .07f, .12f, .94f);
            panel.SetActive(false);
            return panel;
        }

        static void Place(GameObject go, Transform parent, float x, float y, float w, float h)
        {
            go.transform.SetParent(parent, false);
            var r = go.GetComponent<RectTransform>();
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
            r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h);
        }

        Text Label(Transform parent, string name, string text, float x, float y, float w, float h, int size)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Text));
            Place(go, parent, x, y, w, h);
            var t = go.GetComponent<Text>();
            t.font = font; t.fontSize = size; t.text = text; t.color = new Color(.88f, .95f, 1f); t.alignment = TextAnchor.MiddleCenter; t.raycastTarget = false;
            return t;
        }

        GameObject Button(Transform parent, string name, string text, float x, float y, float w, float h, Action click)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(UnityEngine.UI.Button));
            Place(go, parent, x, y, w, h);
            go.GetComponent<Image>().color = new Color(.12f, .36f, .5f, 1f);
            go.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => click());
            Label(go.transform, "Label", text, 0, 0, w, h, 24);
            return go;
        }
    }
}
