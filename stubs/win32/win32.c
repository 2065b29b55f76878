/* Stand-in for the Windows DLLs that the project's code P/Invokes (user32, gdi32, dwmapi, kernel32,
 * advapi32, crypt32, shell32). It is not Windows: each function does only what lets the calling code
 * run on this machine under Mono. Mono maps the DLL names to this library through <dllmap> entries in
 * each program's .config (see win32.targets). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <limits.h>
#include <errno.h>
#include <fcntl.h>
#include <pthread.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;

/* user32: there is no window manager to hand the mouse to, so a drag does nothing. */
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(void *window, int message, intptr_t w, intptr_t l) { return 0; }
intptr_t SendMessageW(void *window, int message, intptr_t w, intptr_t l) { return 0; }

/* UTF-8 <-> UTF-16, as the wide Windows calls take and give text. */
static uint32_t utf8_to_wide(const char *text, size_t n, WCHAR *wide, uint32_t room) {
    uint32_t count = 0;
    for (size_t i = 0; i < n && count < room;) {
        unsigned char c = (unsigned char)text[i];
        uint32_t cp; int len;
        if (c < 0x80) { cp = c; len = 1; }
        else if ((c >> 5) == 6) { cp = c & 0x1f; len = 2; }
        else if ((c >> 4) == 14) { cp = c & 0x0f; len = 3; }
        else { cp = c & 0x07; len = 4; }
        for (int k = 1; k < len && i + k < n; k++) cp = (cp << 6) | ((unsigned char)text[i + k] & 0x3f);
        i += len;
        if (cp >= 0x10000) { cp -= 0x10000; wide[count++] = 0xD800 + (cp >> 10); wide[count++] = 0xDC00 + (cp & 0x3ff); }
        else wide[count++] = (WCHAR)cp;
    }
    return count;
}
/* Appends up to count UTF-16 units (count < 0: up to the terminator) to out as UTF-8; returns the bytes written. */
static size_t wide_to_utf8(const WCHAR *wide, long count, char *out, size_t room) {
    size_t used = 0;
    for (long i = 0; wide && (count < 0 ? wide[i] != 0 : i < count); i++) {
        uint32_t cp = wide[i];
        if (cp >= 0xD800 && cp < 0xDC00 && (count < 0 || i + 1 < count) && wide[i + 1] >= 0xDC00 && wide[i + 1] < 0xE000)
            cp = 0x10000 + ((cp - 0xD800) << 10) + (wide[++i] - 0xDC00);
        if (used + 5 > room) break;
        if (cp < 0x80) out[used++] = (char)cp;
        else if (cp < 0x800) { out[used++] = 0xC0 | (cp >> 6); out[used++] = 0x80 | (cp & 0x3f); }
        else if (cp < 0x10000) { out[used++] = 0xE0 | (cp >> 12); out[used++] = 0x80 | ((cp >> 6) & 0x3f); out[used++] = 0x80 | (cp & 0x3f); }
        else { out[used++] = 0xF0 | (cp >> 18); out[used++] = 0x80 | ((cp >> 12) & 0x3f); out[used++] = 0x80 | ((cp >> 6) & 0x3f); out[used++] = 0x80 | (cp & 0x3f); }
    }
    out[used] = 0;
    return used;
}

/* kernel32: the final path of an open file is read from /proc/self/fd; it is returned as UTF-16
 * like the wide Windows call. Returns the length without the terminator, or the size needed. */
uint32_t GetFinalPathNameByHandleW(intptr_t handle, WCHAR *path, uint32_t size, uint32_t flags) {
    char link[64], target[PATH_MAX];
    snprintf(link, sizeof link, "/proc/self/fd/%d", (int)handle);
    ssize_t n = readlink(link, target, sizeof target - 1);
    if (n < 0) return 0;
    target[n] = 0;
    WCHAR wide[PATH_MAX];
    uint32_t count = utf8_to_wide(target, n, wide, PATH_MAX - 2);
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

/* ---- user32: windows. There is no window manager here: a window is a row in this table, made by
 * CreateWindowExW, with its class, style and rectangle; it has no window procedure, no monitor and
 * no device context, and it is never zoomed, iconic or in the foreground. */
typedef struct { intptr_t id; WCHAR cls[64]; uint32_t style; int x, y, w, h; } Window;
static Window windows[64];
static intptr_t next_window = 0x10;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
#define WS_VISIBLE 0x10000000u
static Window *find_window(intptr_t id) {
    for (int i = 0; id && i < 64; i++) if (windows[i].id == id) return &windows[i];
    return NULL;
}
intptr_t CreateWindowExW(uint32_t ex, const WCHAR *cls, const WCHAR *name, uint32_t style, int x, int y, int w, int h,
                         intptr_t parent, intptr_t menu, intptr_t instance, void *param) {
    pthread_mutex_lock(&lock);
    Window *slot = NULL;
    for (int i = 0; !slot && i < 64; i++) if (!windows[i].id) slot = &windows[i];
    intptr_t id = 0;
    if (slot) {
        memset(slot, 0, sizeof *slot);
        for (int i = 0; cls && cls[i] && i < 63; i++) slot->cls[i] = cls[i];
        slot->id = id = next_window++; slot->style = style; slot->x = x; slot->y = y; slot->w = w; slot->h = h;
    } else errno = 1158; /* ERROR_NO_MORE_USER_HANDLES */
    pthread_mutex_unlock(&lock);
    return id;
}
int DestroyWindow(intptr_t window) {
    pthread_mutex_lock(&lock);
    Window *found = find_window(window);
    if (found) found->id = 0;
    pthread_mutex_unlock(&lock);
    return found != NULL;
}
typedef int (*EnumProc)(intptr_t window, intptr_t parameter);
int EnumWindows(EnumProc callback, intptr_t parameter) {
    intptr_t ids[64]; int count = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 64; i++) if (windows[i].id) ids[count++] = windows[i].id;
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < count; i++) if (!callback(ids[i], parameter)) break;
    return 1;
}
uint32_t GetCurrentProcessId(void) { return (uint32_t)getpid(); }
uint32_t GetWindowThreadProcessId(intptr_t window, uint32_t *pid) {
    int known = find_window(window) != NULL;
    if (pid) *pid = known ? (uint32_t)getpid() : 0;
    return known ? (uint32_t)getpid() : 0;
}
int GetClassNameW(intptr_t window, WCHAR *name, int capacity) {
    Window *found = find_window(window);
    int n = 0;
    if (!found || capacity <= 0) return 0;
    while (found->cls[n] && n < capacity - 1) { name[n] = found->cls[n]; n++; }
    name[n] = 0;
    return n;
}
int SetWindowTextW(intptr_t window, const WCHAR *text) { return find_window(window) != NULL; }
int IsWindow(intptr_t window) { return find_window(window) != NULL; }
int IsWindowVisible(intptr_t window) { Window *found = find_window(window); return found && (found->style & WS_VISIBLE); }
int IsZoomed(intptr_t window) { return 0; }
int IsIconic(intptr_t window) { return 0; }
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;
int GetClientRect(intptr_t window, RECT *rect) {
    Window *found = find_window(window);
    if (!found) return 0;
    rect->left = rect->top = 0; rect->right = found->w; rect->bottom = found->h;
    return 1;
}
int GetWindowRect(intptr_t window, RECT *rect) {
    Window *found = find_window(window);
    if (!found) return 0;
    rect->left = found->x; rect->top = found->y; rect->right = found->x + found->w; rect->bottom = found->y + found->h;
    return 1;
}
int ClientToScreen(intptr_t window, POINT *point) {
    Window *found = find_window(window);
    if (!found) return 0;
    point->x += found->x; point->y += found->y;
    return 1;
}
uint32_t GetDpiForWindow(intptr_t window) { return find_window(window) ? 96 : 0; }
/* Only the style is kept; a window here has no procedure (GWLP_WNDPROC gives 0, so subclassing fails). */
intptr_t GetWindowLongPtrW(intptr_t window, int index) { Window *found = find_window(window); return found && index == -16 ? (intptr_t)found->style : 0; }
intptr_t SetWindowLongPtrW(intptr_t window, int index, intptr_t value) {
    Window *found = find_window(window);
    if (!found || index != -16) return 0;
    intptr_t old = found->style; found->style = (uint32_t)value;
    return old;
}
int GetWindowLongW(intptr_t window, int index) { return (int)GetWindowLongPtrW(window, index); }
int SetWindowLongW(intptr_t window, int index, int value) { return (int)SetWindowLongPtrW(window, index, (uint32_t)value); }
intptr_t CallWindowProcW(intptr_t previous, intptr_t window, uint32_t message, intptr_t w, intptr_t l) { return 0; }
int SetWindowPos(intptr_t window, intptr_t after, int x, int y, int w, int h, uint32_t flags) {
    Window *found = find_window(window);
    if (!found) return 0;
    if (!(flags & 0x0002)) { found->x = x; found->y = y; }   /* SWP_NOMOVE */
    if (!(flags & 0x0001)) { found->w = w; found->h = h; }   /* SWP_NOSIZE */
    return 1;
}
int ShowWindow(intptr_t window, int command) {
    Window *found = find_window(window);
    if (!found) return 0;
    int was = (found->style & WS_VISIBLE) != 0;
    if (command == 0) found->style &= ~WS_VISIBLE; else found->style |= WS_VISIBLE;
    return was;
}
/* No display: no monitor, no device context to draw on, no mouse to track. */
intptr_t MonitorFromWindow(intptr_t window, uint32_t flags) { return 0; }
int GetMonitorInfoW(intptr_t monitor, void *info) { return 0; }
int TrackMouseEvent(void *track) { return 0; }
int RedrawWindow(intptr_t window, void *rect, intptr_t region, uint32_t flags) { return find_window(window) != NULL; }
intptr_t GetWindowDC(intptr_t window) { return 0; }
int ReleaseDC(intptr_t window, intptr_t dc) { return 0; }
int FillRect(intptr_t dc, const RECT *rect, intptr_t brush) { return 0; }
int DrawTextW(intptr_t dc, const WCHAR *text, int count, RECT *rect, uint32_t format) { return 0; }
intptr_t CreateIconFromResourceEx(const void *data, uint32_t size, int icon, uint32_t version, int w, int h, uint32_t flags) { return 0; }
int DrawIconEx(intptr_t dc, int x, int y, intptr_t icon, int w, int h, uint32_t step, intptr_t brush, uint32_t flags) { return 0; }
int DestroyIcon(intptr_t icon) { return 0; }
intptr_t GetForegroundWindow(void) { return 0; }
int SetForegroundWindow(intptr_t window) { return 0; }
/* No keyboard device to send the key to. */
void keybd_event(uint8_t key, uint8_t scan, uint32_t flags, uintptr_t extra) { }

/* ---- gdi32: brushes, pens and fonts are handles with nothing behind them (nothing is drawn);
 * drawing without a device context fails. */
static intptr_t next_object = 0x1000;
static intptr_t new_object(void) { return __sync_add_and_fetch(&next_object, 1); }
intptr_t AddFontMemResourceEx(const void *bytes, uint32_t count, void *reserved, uint32_t *fonts) { return 0; }
int RemoveFontMemResourceEx(intptr_t font) { return 0; }
intptr_t CreateSolidBrush(uint32_t colour) { return new_object(); }
intptr_t CreatePen(int style, int width, uint32_t colour) { return new_object(); }
intptr_t CreateFontW(int height, int width, int escape, int orientation, int weight, uint32_t italic, uint32_t underline,
                     uint32_t strike, uint32_t charset, uint32_t out, uint32_t clip, uint32_t quality, uint32_t pitch,
                     const WCHAR *face) { return new_object(); }
int DeleteObject(intptr_t value) { return value != 0; }
intptr_t SelectObject(intptr_t dc, intptr_t value) { return 0; }
int SaveDC(intptr_t dc) { return 0; }
int RestoreDC(intptr_t dc, int saved) { return 0; }
int IntersectClipRect(intptr_t dc, int left, int top, int right, int bottom) { return 0; }
int SetBkMode(intptr_t dc, int mode) { return 0; }
uint32_t SetTextColor(intptr_t dc, uint32_t colour) { return 0xFFFFFFFFu; }
int MoveToEx(intptr_t dc, int x, int y, void *previous) { return 0; }
int LineTo(intptr_t dc, int x, int y) { return 0; }
int Polygon(intptr_t dc, const POINT *points, int count) { return 0; }

/* ---- dwmapi: no compositor. */
int DwmGetWindowAttribute(intptr_t window, int attribute, void *value, int size) { return (int)0x80263001; } /* DWM_E_COMPOSITIONDISABLED */
int DwmSetWindowAttribute(intptr_t window, int attribute, const void *value, int size) { return (int)0x80263001; }

/* ---- kernel32: global/local memory is plain heap memory; the handle is the address. */
void *GlobalAlloc(uint32_t flags, size_t bytes) {
    void *block = (flags & 0x40) ? calloc(1, bytes ? bytes : 1) : malloc(bytes ? bytes : 1); /* GMEM_ZEROINIT */
    if (!block) errno = 8; /* ERROR_NOT_ENOUGH_MEMORY */
    return block;
}
void *GlobalLock(void *block) { if (!block) errno = 6; return block; }
int GlobalUnlock(void *block) { errno = 0; return 0; }  /* 0 with no error: the block is unlocked */
void *GlobalFree(void *block) { free(block); return NULL; }
void *LocalFree(void *block) { free(block); return NULL; }

/* ---- user32: the clipboard of this process (there is no desktop to share it with): text handed
 * to SetClipboardData is kept, by format, until the next EmptyClipboard. */
static int clipboard_is_open;
static struct { uint32_t format; void *data; } clipboard[16];
int OpenClipboard(intptr_t owner) {
    pthread_mutex_lock(&lock);
    int ok = !clipboard_is_open;
    if (ok) clipboard_is_open = 1; else errno = 5; /* ERROR_ACCESS_DENIED */
    pthread_mutex_unlock(&lock);
    return ok;
}
int CloseClipboard(void) {
    pthread_mutex_lock(&lock);
    int ok = clipboard_is_open;
    clipboard_is_open = 0;
    pthread_mutex_unlock(&lock);
    return ok;
}
int EmptyClipboard(void) {
    pthread_mutex_lock(&lock);
    int ok = clipboard_is_open;
    if (ok) for (int i = 0; i < 16; i++) { free(clipboard[i].data); clipboard[i].data = NULL; clipboard[i].format = 0; }
    else errno = 1418; /* ERROR_CLIPBOARD_NOT_OPEN */
    pthread_mutex_unlock(&lock);
    return ok;
}
void *SetClipboardData(uint32_t format, void *data) {
    pthread_mutex_lock(&lock);
    int slot = -1;   /* the slot holding this format, else a free one */
    for (int i = 0; clipboard_is_open && data && i < 16; i++) if (clipboard[i].data && clipboard[i].format == format) slot = i;
    for (int i = 0; clipboard_is_open && data && slot < 0 && i < 16; i++) if (!clipboard[i].data) slot = i;
    if (slot >= 0) {
        if (clipboard[slot].data != data) free(clipboard[slot].data);
        clipboard[slot].format = format; clipboard[slot].data = data;
    } else errno = 1418;
    pthread_mutex_unlock(&lock);
    return slot >= 0 ? data : NULL;
}
void *GetClipboardData(uint32_t format) {
    void *data = NULL;
    pthread_mutex_lock(&lock);
    for (int i = 0; clipboard_is_open && i < 16; i++) if (clipboard[i].data && clipboard[i].format == format) data = clipboard[i].data;
    pthread_mutex_unlock(&lock);
    return data;
}

/* ---- advapi32: the registry is Mono's own file store, the one Microsoft.Win32.Registry reads and
 * writes: a key is a folder (its path lowercased) under ~/.mono/registry/CurrentUser (HKCU) or
 * Mono's machine store (HKLM), and its values are in values.xml, one element each:
 * <value name="UiLanguage" type="string">ja</value>; "string", "expand" and "int" are handled here. */
typedef struct { char dir[PATH_MAX]; } Key;
static const char *key_dir(intptr_t key, char *buffer) {
    uint32_t root = (uint32_t)key;
    const char *home = getenv("HOME");
    if (root == 0x80000001u) { snprintf(buffer, PATH_MAX, "%s/.mono/registry/CurrentUser", home ? home : ""); return buffer; }
    if (root == 0x80000002u) {   /* Mono's machine store: $MONO_REGISTRY_PATH, else /etc/mono/registry */
        const char *store = getenv("MONO_REGISTRY_PATH");
        snprintf(buffer, PATH_MAX, "%s/LocalMachine", store ? store : "/etc/mono/registry");
        return buffer;
    }
    return key ? ((Key *)key)->dir : NULL;
}
/* The folder of subKey below key: backslashes become folders, ASCII letters are lowercased as Mono does. */
static int sub_dir(intptr_t key, const WCHAR *sub, char *out) {
    char root[PATH_MAX], name[PATH_MAX];
    const char *base = key_dir(key, root);
    if (!base) return 0;
    wide_to_utf8(sub, -1, name, sizeof name);
    int n = snprintf(out, PATH_MAX, "%s/%s", base, name);
    for (char *c = out + strlen(base) + 1; *c; c++) { if (*c == '\\') *c = '/'; else if (*c >= 'A' && *c <= 'Z') *c += 32; }
    while (n > 0 && out[n - 1] == '/') out[--n] = 0;
    return 1;
}
static intptr_t open_key(const char *dir) {
    Key *handle = malloc(sizeof *handle);
    snprintf(handle->dir, PATH_MAX, "%s", dir);
    return (intptr_t)handle;
}
int RegOpenKeyExW(intptr_t key, const WCHAR *sub, uint32_t options, uint32_t rights, intptr_t *result) {
    char dir[PATH_MAX]; struct stat info;
    if (!sub_dir(key, sub, dir)) return 6;                        /* ERROR_INVALID_HANDLE */
    if (stat(dir, &info) != 0 || !S_ISDIR(info.st_mode)) return 2;  /* ERROR_FILE_NOT_FOUND */
    *result = open_key(dir);
    return 0;
}
int RegCreateKeyExW(intptr_t key, const WCHAR *sub, uint32_t reserved, const WCHAR *cls, uint32_t options, uint32_t access,
                    void *security, intptr_t *result, uint32_t *disposition) {
    char dir[PATH_MAX]; struct stat info;
    if (!sub_dir(key, sub, dir)) return 6;
    int existed = stat(dir, &info) == 0;
    for (char *c = dir + 1; ; c++) {
        if (*c == '/' || !*c) {
            char end = *c; *c = 0;
            if (mkdir(dir, 0755) != 0 && errno != EEXIST) return 5; /* ERROR_ACCESS_DENIED */
            *c = end;
            if (!end) break;
        }
    }
    if (disposition) *disposition = existed ? 2 : 1;           /* REG_OPENED_EXISTING_KEY : REG_CREATED_NEW_KEY */
    *result = open_key(dir);
    return 0;
}
int RegCloseKey(intptr_t key) {
    uint32_t root = (uint32_t)key;
    if (root != 0x80000001u && root != 0x80000002u) free((void *)key);
    return 0;
}
static char *read_all(const char *path) {
    FILE *file = fopen(path, "rb");
    if (!file) return NULL;
    fseek(file, 0, SEEK_END); long n = ftell(file); fseek(file, 0, SEEK_SET);
    char *text = malloc(n + 1);
    n = (long)fread(text, 1, n, file); text[n] = 0;
    fclose(file);
    return text;
}
static void xml_unescape(const char *from, size_t n, char *out) {
    static const char *names[] = { "&lt;", "&gt;", "&amp;", "&quot;", "&apos;" }, chars[] = "<>&\"'";
    size_t used = 0;
    for (size_t i = 0; i < n;) {
        int k = 0;
        while (k < 5 && strncmp(from + i, names[k], strlen(names[k])) != 0) k++;
        if (k < 5) { out[used++] = chars[k]; i += strlen(names[k]); } else out[used++] = from[i++];
    }
    out[used] = 0;
}
static void xml_escape(const char *from, char *out, size_t room) {
    size_t used = 0;
    for (; *from && used + 7 < room; from++) {
        const char *e = *from == '<' ? "&lt;" : *from == '>' ? "&gt;" : *from == '&' ? "&amp;" : *from == '"' ? "&quot;" : *from == '\'' ? "&apos;" : NULL;
        if (e) { strcpy(out + used, e); used += strlen(e); } else out[used++] = *from;
    }
    out[used] = 0;
}
/* Finds the <value> element named name in text: start/end of the element, its type and its text. */
typedef struct { const char *start, *end; char type[32]; char *value; } Value;
static int attribute(const char *tag, const char *tag_end, const char *name, char *out, size_t room) {
    char pattern[32]; snprintf(pattern, sizeof pattern, "%s=\"", name);
    for (const char *at = tag; (at = strstr(at, pattern)) && at < tag_end; at++) {
        if (at[-1] != ' ' && at[-1] != '\n' && at[-1] != '\t' && at[-1] != '\r') continue;
        const char *from = at + strlen(pattern), *to = strchr(from, '"');
        if (!to || to > tag_end || (size_t)(to - from) >= room) return 0;
        xml_unescape(from, to - from, out);
        return 1;
    }
    return 0;
}
static const char *next_value(const char *at) {   /* the next "<value " element, not "<values>" */
    while (at && (at = strstr(at, "<value")) && at[6] != ' ' && at[6] != '\n' && at[6] != '\t' && at[6] != '\r') at++;
    return at;
}
static int find_value(const char *text, const char *name, Value *found) {
    for (const char *at = text; text && (at = next_value(at)); at++) {
        const char *tag_end = strchr(at, '>');
        char current[1024], type[32] = "";
        if (!tag_end) return 0;
        if (!attribute(at, tag_end, "name", current, sizeof current) || strcasecmp(current, name) != 0) continue;
        attribute(at, tag_end, "type", type, sizeof type);
        found->start = at; snprintf(found->type, sizeof found->type, "%s", type);
        if (tag_end[-1] == '/') { found->end = tag_end + 1; found->value = strdup(""); return 1; }
        const char *close = strstr(tag_end, "</value>");
        if (!close) return 0;
        found->end = close + 8;
        found->value = malloc(close - tag_end);
        xml_unescape(tag_end + 1, close - tag_end - 1, found->value);
        return 1;
    }
    return 0;
}
int RegQueryValueExW(intptr_t key, const WCHAR *name, void *reserved, uint32_t *kind, uint8_t *data, uint32_t *size) {
    char root[PATH_MAX], path[PATH_MAX + 16], wanted[1024];
    const char *dir = key_dir(key, root);
    if (!dir) return 6;
    snprintf(path, sizeof path, "%s/values.xml", dir);
    wide_to_utf8(name, -1, wanted, sizeof wanted);
    char *text = read_all(path);
    Value found;
    if (!find_value(text, wanted, &found)) { free(text); return 2; }
    int status = 0;
    uint32_t type = !strcmp(found.type, "string") ? 1 : !strcmp(found.type, "expand") ? 2 : !strcmp(found.type, "int") ? 4 : 0;
    if (!type) status = 50;                                       /* ERROR_NOT_SUPPORTED */
    else {
        WCHAR *wide = calloc(strlen(found.value) + 1, sizeof(WCHAR));
        uint32_t units = utf8_to_wide(found.value, strlen(found.value), wide, (uint32_t)strlen(found.value));
        int32_t number = (int32_t)strtol(found.value, NULL, 10);
        uint32_t needed = type == 4 ? 4 : (units + 1) * 2;
        if (kind) *kind = type;
        if (data && size && *size < needed) status = 234;          /* ERROR_MORE_DATA */
        else if (data) memcpy(data, type == 4 ? (void *)&number : (void *)wide, needed);
        if (size) *size = needed;
        free(wide);
    }
    free(found.value); free(text);
    return status;
}
int RegSetValueExW(intptr_t key, const WCHAR *name, uint32_t reserved, uint32_t type, const uint8_t *data, uint32_t count) {
    char root[PATH_MAX], path[PATH_MAX + 16], temporary[PATH_MAX + 32], wanted[1024], escaped[6144], plain[4096], body[24576];
    const char *dir = key_dir(key, root);
    if (!dir) return 6;
    if (type == 4 && count >= 4) { int32_t number; memcpy(&number, data, 4); snprintf(plain, sizeof plain, "%d", number); }
    else if (type == 1 || type == 2) {
        long units = count / 2;
        while (units > 0 && ((const WCHAR *)data)[units - 1] == 0) units--;   /* drop the terminator */
        wide_to_utf8((const WCHAR *)data, units, plain, sizeof plain);
    }
    else return 50;
    snprintf(path, sizeof path, "%s/values.xml", dir);
    wide_to_utf8(name, -1, wanted, sizeof wanted);
    char *text = read_all(path);
    Value found = { 0 };
    int replace = find_value(text, wanted, &found);
    FILE *file;
    snprintf(temporary, sizeof temporary, "%s.%d", path, (int)getpid());
    if (!(file = fopen(temporary, "wb"))) { free(text); return 5; }
    fputs("<values>\n", file);
    /* Every other value is copied as it stands. */
    const char *from = text ? next_value(text) : NULL;
    const char *last = text ? strstr(text, "</values>") : NULL;
    if (from && last) {
        if (replace) { fwrite(from, 1, found.start - from, file); fwrite(found.end, 1, last - found.end, file); }
        else fwrite(from, 1, last - from, file);
    }
    xml_escape(wanted, escaped, sizeof escaped);
    snprintf(body, sizeof body, "<value name=\"%s\"\ntype=\"%s\">", escaped, type == 4 ? "int" : type == 2 ? "expand" : "string");
    xml_escape(plain, escaped, sizeof escaped);
    fprintf(file, "%s%s</value>\n</values>\n", body, escaped);
    fclose(file);
    free(found.value); free(text);
    return rename(temporary, path) == 0 ? 0 : 5;
}

/* ---- crypt32: DPAPI for this user. The data is XORed with a keystream drawn from this user's key
 * file (~/.win32stub-dpapi.key, 32 random bytes, mode 0600, made on first use) and a fresh nonce,
 * with a keyed check value, so only this user gets it back and a changed blob is refused.
 * Blob: "DPS1" | nonce (8) | data ^ stream | check ^ stream (8). Output is freed with LocalFree. */
typedef struct { uint32_t length; uint8_t *data; } Blob;
static int user_key(uint8_t key[32]) {
    char path[PATH_MAX]; const char *home = getenv("HOME");
    snprintf(path, sizeof path, "%s/.win32stub-dpapi.key", home ? home : ".");
    int file = open(path, O_RDONLY);
    if (file < 0) {
        int random = open("/dev/urandom", O_RDONLY), made = open(path, O_WRONLY | O_CREAT | O_EXCL, 0600);
        if (random >= 0 && made >= 0 && read(random, key, 32) == 32 && write(made, key, 32) == 32) { close(random); close(made); return 1; }
        if (random >= 0) close(random);
        if (made >= 0) close(made);
        file = open(path, O_RDONLY);   /* another process made it first */
    }
    int ok = file >= 0 && read(file, key, 32) == 32;
    if (file >= 0) close(file);
    return ok;
}
static uint64_t fnv(uint64_t hash, const uint8_t *bytes, size_t n) {
    for (size_t i = 0; i < n; i++) { hash ^= bytes[i]; hash *= 0x100000001b3ULL; }
    return hash;
}
static void keystream(const uint8_t key[32], const uint8_t nonce[8], uint8_t *bytes, size_t n) {
    uint64_t state = fnv(fnv(0xcbf29ce484222325ULL, key, 32), nonce, 8), z = 0;
    for (size_t i = 0; i < n; i++) {
        if (i % 8 == 0) {   /* splitmix64 */
            z = (state += 0x9e3779b97f4a7c15ULL);
            z = (z ^ (z >> 30)) * 0xbf58476d1ce4e5b9ULL; z = (z ^ (z >> 27)) * 0x94d049bb133111ebULL; z ^= z >> 31;
        }
        bytes[i] ^= (uint8_t)(z >> (8 * (i % 8)));
    }
}
int CryptProtectData(const Blob *input, const WCHAR *description, const Blob *entropy, void *reserved, void *prompt,
                     uint32_t flags, Blob *output) {
    uint8_t key[32];
    if (!input || !output || !user_key(key)) { errno = 5; return 0; }
    uint32_t n = input->length;
    uint8_t *blob = malloc(4 + 8 + n + 8);
    memcpy(blob, "DPS1", 4);
    int random = open("/dev/urandom", O_RDONLY);
    if (random < 0 || read(random, blob + 4, 8) != 8) { if (random >= 0) close(random); free(blob); errno = 5; return 0; }
    close(random);
    uint64_t check = fnv(fnv(0xcbf29ce484222325ULL, key, 32), input->data, n);
    memcpy(blob + 12, input->data, n);
    memcpy(blob + 12 + n, &check, 8);
    keystream(key, blob + 4, blob + 12, n + 8);
    output->length = 4 + 8 + n + 8; output->data = blob;
    return 1;
}
int CryptUnprotectData(const Blob *input, WCHAR **description, const Blob *entropy, void *reserved, void *prompt,
                       uint32_t flags, Blob *output) {
    uint8_t key[32]; uint64_t check;
    if (!input || !output || !user_key(key) || input->length < 20 || memcmp(input->data, "DPS1", 4) != 0) { errno = 13; return 0; } /* ERROR_INVALID_DATA */
    uint32_t n = input->length - 20;
    uint8_t *plain = malloc(n + 8);
    memcpy(plain, input->data + 12, n + 8);
    keystream(key, input->data + 4, plain, n + 8);
    memcpy(&check, plain + n, 8);
    if (check != fnv(fnv(0xcbf29ce484222325ULL, key, 32), plain, n)) { free(plain); errno = 13; return 0; }
    output->length = n; output->data = plain;
    return 1;
}
