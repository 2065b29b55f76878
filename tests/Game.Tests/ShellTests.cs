// The PC shell. The built player reaches the local-test battle and passes its smoke run;
// then the shell's rules in process: the components it creates, the mode transitions, the battle
// menu, notices and session revocation.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[CollectionDefinition("IcePcShell", DisableParallelization = true)]
public class IcePcShellCollection { }

[Collection("IcePcShell")]
public class ShellTests
{
    static string Player()
    {
        for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string exe = Path.Combine(dir.FullName, "out", "Game", "IcePcTest.exe");
            if (File.Exists(exe)) return exe;
        }
        throw new FileNotFoundException("out/Game/IcePcTest.exe");
    }

    [Fact]
    public void SmokeRunReachesTheLocalBattleAndPasses()
    {
        string exe = Player();
        var start = new ProcessStartInfo(Path.DirectorySeparatorChar == '/' ? "mono" : exe,
            (Path.DirectorySeparatorChar == '/' ? "\"" + exe + "\" " : "") + "--ice-smoke")
        { WorkingDirectory = Path.GetDirectoryName(exe), UseShellExecute = false, RedirectStandardOutput = true };
        using (var process = Process.Start(start))
        {
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(90000));
            Assert.True(process.ExitCode == 0, output);
            Assert.Contains("ICE_PC_LOBBY local-test", output);
            Assert.Contains("ICE_MATCH_BATTLE players=6", output);
            Assert.Contains("ICE_LOCAL_BATTLE_READY players=6 role=1001", output);
            Assert.Contains("ICE_LOCAL_SMOKE_PASS players=6", output);
        }
    }

    static void Frames(int count)
    {
        var frame = typeof(PlayerLoop).GetMethod("Frame", BindingFlags.Static | BindingFlags.NonPublic);
        for (int i = 0; i < count; i++) { System.Threading.Thread.Sleep(5); frame.Invoke(null, null); }
    }

    static string Notice() { return GameObject.Find("ShellNotice").GetComponent<UnityEngine.UI.Text>().text; }

    [Fact]
    public void ShellModesMenuNoticeAndRevocation()
    {
        // Another test of the collection may have installed the shell already; a fresh one starts at Login.
        bool fresh = GameObject.Find("IcePcGame") == null;
        typeof(IcePcGame).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        if (fresh) Assert.Equal(IcePcGame.PcMode.Login, IcePcGame.Mode);
        Frames(3);
        // Without a login screen the local test opens the lobby; the shell made its components.
        Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
        var shell = GameObject.Find("IcePcGame");
        Assert.NotNull(shell.GetComponent<IceExtractionGame>());
        Assert.NotNull(shell.GetComponent<IceMatchmaking>());
        Assert.NotNull(shell.GetComponent<IceTradePanel>());
        Assert.NotNull(GameObject.Find("IceInventoryBridge").GetComponent<IceInventoryBridge>());
        Assert.NotNull(shell.GetComponent<IcePcGraphics>());
        Assert.NotNull(shell.GetComponent<IceLocalTestOverlay>());
        Assert.NotNull(AppFacade._instance);
        Assert.False(IcePcGame.ClickElement("BattleMenu"));

        // Lobby → Loading → Battle; a second start is refused while one is under way.
        Assert.True(IcePcGame.StartMatch());
        Assert.Equal(IcePcGame.PcMode.Loading, IcePcGame.Mode);
        Assert.False(IcePcGame.StartMatch());
        Frames(4);
        Assert.Equal(IcePcGame.PcMode.Battle, IcePcGame.Mode);
        Assert.True(IcePcGame.BattlePresentationReady);
        Assert.Equal(6, BattlePlayers.players_list.Count);
        Assert.Equal(1001, BattlePlayers.me.animal.role_id);
        int tick = BattlePlayers.zhen;
        Frames(20);
        Assert.True(BattlePlayers.zhen > tick);

        // The battle menu holds input; resume gives it back; leaving a local round returns to the lobby.
        Assert.True(IcePcGame.ClickElement("BattleMenu"));
        Assert.True(IcePcGame.BattleMenuVisible && IcePcGame.BlockInput);
        Assert.True(IcePcGame.ClickElement("ResumeMatch"));
        Assert.False(IcePcGame.BattleMenuVisible || IcePcGame.BlockInput);
        Assert.False(IcePcGame.ClickElement("LeaveMatch"));
        Assert.True(IcePcGame.ClickElement("BattleMenu") && IcePcGame.ClickElement("LeaveMatch"));
        Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
        Assert.Empty(BattlePlayers.players_list);

        // A round that runs out of time shows the results until the player returns.
        Assert.True(IcePcGame.StartMatch());
        Frames(4);
        Battle.is_end = true;
        Frames(1);
        Assert.Equal(IcePcGame.PcMode.Results, IcePcGame.Mode);
        Assert.NotNull(GameObject.Find("MatchResultsPanel"));
        Assert.True(IcePcGame.ClickElement("ReturnLobby"));
        Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);

        // A failed prepared start goes back to the lobby with its reason; a notice clears with "".
        Assert.True(IcePcGame.StartMatch());
        IcePcGame.NotifyPreparedStartFailure("room closed");
        Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
        Assert.Equal("room closed", Notice());
        IcePcGame.ShowNotice("");
        Assert.Equal("", Notice());

        // Revocation ends the battle and holds the sign-in screen until its return completes.
        Assert.True(IcePcGame.StartMatch());
        IcePcGame.BeginSessionRevoked("signed in elsewhere");
        Assert.Equal(IcePcGame.PcMode.Login, IcePcGame.Mode);
        Assert.True(IcePcGame.BlockInput);
        Assert.Null(BattlePlayers.me);
        Assert.Equal("signed in elsewhere", Notice());
        Frames(2);
        Assert.Equal(IcePcGame.PcMode.Login, IcePcGame.Mode);
        IcePcGame.EndSessionRevoked();
        Frames(2);
        Assert.Equal(IcePcGame.PcMode.Lobby, IcePcGame.Mode);
    }

    [Fact]
    public void SavedFullscreenComesBackAtStartAndBattleAndLobbyApplyTheirDisplays()
    {
        var mode = typeof(IcePcWindow).GetField("explicitMode", BindingFlags.Static | BindingFlags.NonPublic);
        PlayerPrefs.SetInt("IcePc.Window.Mode", 1); mode.SetValue(null, -2);
        try
        {
            typeof(IcePcGame).GetMethod("Install", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
            Frames(3);
            // The shell's start (run again here when another test started it already) applies the saved mode.
            var host = GameObject.Find("IcePcGame").GetComponent(typeof(IcePcGame).GetNestedType("Host", BindingFlags.NonPublic));
            host.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host, null);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            IcePcGame.OpenComputerSettings();
            Assert.Equal(IceLocalization.T("Fullscreen"), GameObject.Find("ComputerSettings").transform.Find("WindowMode/Label").GetComponent<UnityEngine.UI.Text>().text);
            host.GetType().GetMethod("CloseSettings").Invoke(host, null);
            // The lobby restores the window; a battle outside automation is shown fullscreen.
            IcePcGame.ReturnToLobby();
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
            Assert.True(IcePcGame.StartMatch());
            Frames(4);
            Assert.Equal(FullScreenMode.FullScreenWindow, Screen.fullScreenMode);
            IcePcGame.ReturnToLobby();
            Assert.Equal(FullScreenMode.Windowed, Screen.fullScreenMode);
        }
        finally { PlayerPrefs.DeleteKey("IcePc.Window.Mode"); PlayerPrefs.Save(); mode.SetValue(null, -2); }
    }
}
