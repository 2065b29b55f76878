/* Stand-in for the Windows DLLs that the project's code P/Invokes (user32, gdi32, dwmapi, kernel32,
 * advapi32, crypt32, shell32). It is not Windows: each function does only what lets the calling code
 * run on this machine under Mono. Mono maps the DLL names to this library through <dllmap> entries in
 * each program's .config (see win32.targets). */
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <unistd.h>
#include <limits.h>

typedef uint16_t WCHAR;

/* user32: there is no window manager to hand the mouse to, so a drag does nothing. */
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(void *window, int message, intptr_t w, intptr_t l) { return 0; }
intptr_t SendMessageW(void *window, int message, intptr_t w, intptr_t l) { return 0; }

/* kernel32: the final path of an open file is read from /proc/self/fd; it is returned as UTF-16
 * like the wide Windows call. Returns the length without the terminator, or the size needed. */
uint32_t GetFinalPathNameByHandleW(intptr_t handle, WCHAR *path, uint32_t size, uint32_t flags) {
    char link[64], target[PATH_MAX];
    snprintf(link, sizeof link, "/proc/self/fd/%d", (int)handle);
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n < 0) return 0;
    target[n] = 0;
    /* decode UTF-8 into UTF-16 */
    WCHAR wide[PATH_MAX]; uint32_t count = 0;
    for (ssize_t i = 0; i < n && count < PATH_MAX - 2;) {
        unsigned char c = (unsigned char)target[i];
        uint32_t cp; int len;
        if (c < 0x80) { cp = c; len = 1; }
        else if ((c >> 5) == 6) { cp = c & 0x1f; len = 2; }
        else if ((c >> 4) == 14) { cp = c & 0x0f; len = 3; }
        else { cp = c & 0x07; len = 4; }
        for (int k = 1; k < len && i + k < n; k++) cp = (cp << 6) | ((unsigned char)target[i + k] & 0x3f);
        i += len;
        if (cp >= 0x10000) { cp -= 0x10000; wide[count++] = 0xD800 + (cp >> 10); wide[count++] = 0xDC00 + (cp & 0x3ff); }
        else wide[count++] = (WCHAR)cp;
    }
    if (count + 1 > size) return count + 1;
    memcpy(path, wide, count * sizeof(WCHAR));
    path[count] = 0;
    return count;
}
uint32_t GetFinalPathNameByHandle(intptr_t handle, WCHAR *path, uint32_t size, uint32_t flags) {
    return GetFinalPathNameByHandleW(handle, path, size, flags);
}

/* shell32: there is no shell to tell of new files. */
void SHChangeNotify(uint32_t eventId, uint32_t flags, const void *item, void *unused) { }
