// The exit confirmation the PC window opens on a quit outside a raid: "Keep playing" closes it and gives
// NGUI its input back; only "Exit game" runs the quit; one dialog at a time.
using UnityEngine;
using Xunit;

[Collection("IceLocale")]
public class ExitConfirmationTests
{
    static void Click(string button) =>
        GameObject.Find("IceExitConfirmation").transform.Find("FrostBorder/Card/" + button).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

    [Fact]
    public void OnlyExitGameQuitsAndKeepPlayingRestoresInput()
    {
        var ngui = new GameObject("UI Root Camera").AddComponent<UICamera>();
        ngui.useMouse = ngui.useKeyboard = true;
        int quits = 0;
        IceExitConfirmation.Show(() => quits++);
        Assert.True(IceExitConfirmation.Visible);
        Assert.True(IceExitConfirmation.BlocksEscape);
        Assert.False(ngui.useMouse || ngui.useKeyboard);            // NGUI is silenced under the dialog
        Assert.Equal(IceLocalization.T("Exit game?"), GameObject.Find("IceExitConfirmation").transform.Find("FrostBorder/Card/Title").GetComponent<UnityEngine.UI.Text>().text);
        IceExitConfirmation.Show(() => quits += 10);                // a second request while open is dropped
        Click("KeepPlaying");
        Assert.False(IceExitConfirmation.Visible);
        Assert.Equal(0, quits);
        Assert.True(ngui.useMouse && ngui.useKeyboard);
        IceExitConfirmation.Show(() => quits++);
        Click("ExitGame");
        Assert.False(IceExitConfirmation.Visible);
        Assert.Equal(1, quits);
        Object.DestroyImmediate(ngui.gameObject);
    }
}
