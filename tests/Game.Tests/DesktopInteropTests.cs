// The desktop calls the game scripts make through stubs/win32: the clipboard copy, the protected
// credential files (DPAPI for this user), and the custom window frame's rules, which stay in force while
// no Unity window exists (IceNativeWindow finds none, so IcePcWindow keeps its own mode handling).
using System;
using System.IO;
using System.Text;
using RalriZo.Security;
using Xunit;

public class DesktopInteropTests
{
    [Fact]
    public void ClipboardCopyWritesTextThatReadsBackAndRefusesEmbeddedNul()
    {
        // Copy reads the clipboard back and throws "Clipboard verification failed." on a mismatch.
        IceDesktopClipboard.Copy("ICE CLASH · 冰雪大作戰 ❄ 😀");
        IceDesktopClipboard.Copy("UID 100042");
        IceDesktopClipboard.Copy(null);
        Assert.Throws<ArgumentException>(() => IceDesktopClipboard.Copy("a\0b"));
        IceDesktopClipboard.Copy("after a refusal the clipboard is free again");
    }

    [Fact]
    public void ProtectedCredentialsRoundTripForThisUserAndRefuseChangedFiles()
    {
        string key = "game-session:test:" + Guid.NewGuid().ToString("N");
        try
        {
            DeviceIdentity.Save(key, "refresh-token ü");
            Assert.Equal("refresh-token ü", DeviceIdentity.Read(key));
            string path = Directory.GetFiles(DeviceIdentity.DirectoryPath, DeviceIdentity.Hash(key) + ".protected")[0];
            byte[] stored = File.ReadAllBytes(path);
            Assert.DoesNotContain("refresh-token", Encoding.UTF8.GetString(stored));
            DeviceIdentity.Save(key, "second");
            Assert.Equal("second", DeviceIdentity.Read(key));
            stored = File.ReadAllBytes(path);
            stored[stored.Length / 2] ^= 0x20;
            File.WriteAllBytes(path, stored);
            Assert.Equal("", DeviceIdentity.Read(key));
            Assert.Throws<System.Security.Cryptography.CryptographicException>(() => DeviceIdentity.Protect(Encoding.UTF8.GetBytes("not a protected blob"), true));
        }
        finally { DeviceIdentity.Forget(key); }
        Assert.Equal("", DeviceIdentity.Read(key));
        Assert.Matches("^[0-9a-f]{64}$", DeviceIdentity.Id);
        Assert.Equal(DeviceIdentity.Id, DeviceIdentity.MutexName.Substring("Global\\IceClash.Game.".Length));
    }

    [Fact] // No Unity window here, so nothing is attached; the frame's hit rules
    public void NativeFrameAttachesToNoWindowAndKeepsItsHitRules()
    {
        Assert.Equal(IntPtr.Zero, IceNativeWindow.FindCurrentUnityWindow());
        using (var native = new IceNativeWindow())
        {
            Assert.False(native.Attach(IceNativeWindow.FindCurrentUnityWindow()));
            Assert.False(native.Valid);
            Assert.False(native.ClientSize(out _, out _));
            IceNativeWindow.Action action;
            Assert.False(native.TryTake(out action));
        }
        // 1280x800 window, 5 px edges, 44 px header, 48 px buttons.
        Assert.Equal(13, IceNativeWindow.HitTest(2, 2, 1280, 800, 5, 44, 48, false, true));      // corner before edge
        Assert.Equal(12, IceNativeWindow.HitTest(600, 2, 1280, 800, 5, 44, 48, false, true));    // top edge
        Assert.Equal(20, IceNativeWindow.HitTest(1270, 20, 1280, 800, 5, 44, 48, false, true));  // close, rightmost
        Assert.Equal(9, IceNativeWindow.HitTest(1200, 20, 1280, 800, 5, 44, 48, false, true));   // maximize
        Assert.Equal(8, IceNativeWindow.HitTest(1150, 20, 1280, 800, 5, 44, 48, false, true));   // minimize
        Assert.Equal(2, IceNativeWindow.HitTest(2, 20, 1280, 800, 5, 44, 48, true, true));       // maximized: no edges, caption
        Assert.Equal(1, IceNativeWindow.HitTest(600, 400, 1280, 800, 5, 44, 48, false, true));   // Unity's client area
        Assert.Equal(1, IceNativeWindow.HitTest(2, 2, 1280, 800, 5, 44, 48, false, false));      // fullscreen: all client
        Assert.Equal(0, IceNativeWindow.HitTest(1280, 10, 1280, 800, 5, 44, 48, false, true));   // outside
        const long caption = 0xC00000L, thick = 0x40000L, boxes = 0x80000L | 0x20000L | 0x10000L;
        Assert.Equal(boxes | thick, IceNativeWindow.BorderlessStyle(caption | thick, true));
        Assert.Equal(boxes, IceNativeWindow.BorderlessStyle(caption | thick, false));
    }
}
