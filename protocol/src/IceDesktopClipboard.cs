/*
 * Puts Unicode text on the Windows clipboard through user32 and kernel32 calls and reads it back
 * to confirm the write. Copy copies the text into a movable global memory block, creates a hidden
 * window to own the clipboard, and opens the clipboard with retries. It saves the current text,
 * empties the clipboard, sets the new data and verifies it. If a step fails after the clipboard
 * was emptied, it tries to restore the saved text. Cleanup closes the clipboard, frees the block
 * unless the system took it, and destroys the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

public static class IceDesktopClipboard
{
    /// <summary>
    /// Standard clipboard format number for UTF-16 text.
    /// </summary>
    const uint UnicodeText = 13u;
    /// <summary>
    /// GMEM_MOVEABLE; SetClipboardData expects a handle allocated with this flag.
    /// </summary>
    const uint Moveable = 2u;
    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Unicode, EntryPoint = "CreateWindowEx")]
    static extern IntPtr CreateWindowEx(uint ex, string cls, string name, uint style, int x, int y, int w, int h, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
    [DllImport("user32.dll", EntryPoint = "DestroyWindow")]
    static extern bool DestroyWindow(IntPtr window);
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "OpenClipboard")]
    static extern bool OpenClipboard(IntPtr owner);
    [DllImport("user32.dll", EntryPoint = "CloseClipboard")]
    static extern bool CloseClipboard();
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "EmptyClipboard")]
    static extern bool EmptyClipboard();
    [DllImport("user32.dll", SetLastError = true, EntryPoint = "SetClipboardData")]
    static extern IntPtr SetClipboardData(uint format, IntPtr data);
    [DllImport("user32.dll", EntryPoint = "GetClipboardData")]
    static extern IntPtr GetClipboardData(uint format);
    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GlobalAlloc")]
    static extern IntPtr GlobalAlloc(uint flags, UIntPtr bytes);
    [DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GlobalLock")]
    static extern IntPtr GlobalLock(IntPtr data);
    [DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
    static extern bool GlobalUnlock(IntPtr data);
    [DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
    static extern IntPtr GlobalFree(IntPtr data);
    /// <summary>
    /// Returns an unlocked handle that the caller owns until SetClipboardData accepts it; for
    /// example, "ab" becomes 6 bytes: two UTF-16 units plus the terminator.
    /// </summary>
    static IntPtr Allocate(string text)
    {
        // The terminator lets PtrToStringUni find the end of the text when it is read back.
        byte[] bytes = Encoding.Unicode.GetBytes(text + "\0");
        IntPtr data = GlobalAlloc(Moveable, (UIntPtr)bytes.Length);
        if (data == IntPtr.Zero)
        {
            throw new InvalidOperationException("Clipboard allocation failed.");
        }
        IntPtr locked = GlobalLock(data);
        if (locked == IntPtr.Zero)
        {
            // Frees the block on lock failure so the handle is not leaked.
            GlobalFree(data);
            throw new InvalidOperationException("Clipboard memory unavailable.");
        }
        try
        {
            Marshal.Copy(bytes, 0, locked, bytes.Length);
        }
        catch
        {
            GlobalUnlock(data);
            GlobalFree(data);
            throw;
        }
        GlobalUnlock(data);
        return data;
    }
    /// <summary>
    /// Valid only while the clipboard is open; returns null when there is no text or it cannot be
    /// locked, and never frees the handle, which the clipboard owns.
    /// </summary>
    static string ReadText()
    {
        IntPtr data = GetClipboardData(UnicodeText);
        if (data == IntPtr.Zero)
        {
            return null;
        }
        IntPtr locked = GlobalLock(data);
        if (locked == IntPtr.Zero)
        {
            return null;
        }
        try
        {
            return Marshal.PtrToStringUni(locked);
        }
        finally
        {
            GlobalUnlock(data);
        }
    }
    public static void Copy(string text)
    {
        text = text ?? "";
        // An embedded null would cut the read-back string short, so verification could never
        // match.
        if (text.IndexOf('\0') >= 0)
        {
            throw new ArgumentException("Clipboard text contains an invalid character.");
        }
        IntPtr data = Allocate(text);
        IntPtr owner = IntPtr.Zero;
        bool opened = false;
        bool ownershipTaken = false;
        string previous = null;
        try
        {
            // 0x80000000 is WS_POPUP; without WS_VISIBLE the 1x1 window stays hidden and only
            // serves as clipboard owner.
            owner = CreateWindowEx(0, "STATIC", "", unchecked((uint)0x80000000), 0, 0, 1, 1,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (owner == IntPtr.Zero)
            {
                throw new InvalidOperationException("Clipboard owner unavailable.");
            }
            // Five attempts with a 20 ms sleep between them, so at most 80 ms of waiting; there is
            // no sleep after the last attempt.
            for (int attempt = 0; attempt < 5 && !opened; attempt++)
            {
                opened = OpenClipboard(owner);
                if (!opened && attempt < 4)
                {
                    Thread.Sleep(20);
                }
            }
            if (!opened)
            {
                throw new InvalidOperationException("Clipboard is busy. Please retry.");
            }
            // Read before EmptyClipboard, which discards the current contents.
            previous = ReadText();
            if (!EmptyClipboard())
            {
                throw new InvalidOperationException("Clipboard could not be cleared.");
            }
            // From here the old contents are gone, so the catch block may restore them.
            ownershipTaken = true;
            if (SetClipboardData(UnicodeText, data) == IntPtr.Zero)
            {
                throw new InvalidOperationException("Clipboard write failed.");
            }
            // The system now owns the block; clearing the handle stops the finally block from
            // freeing it.
            data = IntPtr.Zero;
            if (!string.Equals(ReadText(), text, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("Clipboard verification failed.");
            }
        }
        catch
        {
            // Only previous text is restored; other formats are lost. Errors during restore are
            // swallowed so the original exception is rethrown.
            if (opened && ownershipTaken && previous != null)
            {
                IntPtr recovery = IntPtr.Zero;
                try
                {
                    recovery = Allocate(previous);
                    if (EmptyClipboard() && SetClipboardData(UnicodeText, recovery) != IntPtr.Zero)
                    {
                        // Cleared once handed over; otherwise the finally block frees it.
                        recovery = IntPtr.Zero;
                    }
                }
                catch
                {
                }
                finally
                {
                    if (recovery != IntPtr.Zero)
                    {
                        GlobalFree(recovery);
                    }
                }
            }
            throw;
        }
        finally
        {
            if (opened)
            {
                CloseClipboard();
            }
            if (data != IntPtr.Zero)
            {
                GlobalFree(data);
            }
            if (owner != IntPtr.Zero)
            {
                DestroyWindow(owner);
            }
        }
    }
}
