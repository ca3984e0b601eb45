/*
 * Stand-in for Windows (the host) under Mono: the user32, kernel32, setupapi, cfgmgr32 and
 * advapi32 entry points JallaRex calls, mapped here by JallaRex.exe.config, the answer to the
 * modem-line ioctls that a pseudo-terminal refuses, and FileShare.None between processes for
 * the *.lock files, which Mono enforces only inside one process (loaded with LD_PRELOAD).
 *
 * Its device list is the COM<n> links in the working directory that still lead to a terminal,
 * each with a USB identity. Other programs' top-level windows come from windows.txt (one a line,
 * tab-separated: process id, title, enabled, visible, minimised, x, y, width, height, class); the
 * pointer position from cursor.txt ("x y"). SendInput and posted clicks append to input.log.
 * These files live in $JALLAREX_STUB_DIR, or else in the working directory.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <termios.h>
#include <unistd.h>

typedef uint16_t wchar16;
typedef struct { int x, y; } POINT;
typedef struct { int left, top, right, bottom; } RECT;

#define WINDOW_BASE 0x1000
#define MAX_WINDOWS 64
#define MAX_PORTS 64

typedef struct {
    unsigned pid;
    char title[256], cls[64];
    int enabled, visible, iconic, x, y, w, h;
} window_t;

static window_t windows[MAX_WINDOWS];
static int window_count;
static intptr_t foreground;
static unsigned foreground_pid;
static unsigned execution_state;

static const char *stub_path(const char *name, char *buffer, size_t size) {
    const char *dir = getenv("JALLAREX_STUB_DIR");
    snprintf(buffer, size, "%s/%s", dir && *dir ? dir : ".", name);
    return buffer;
}

/* Re-read on every call, so a test or a user can change the windows while the program runs. */
static void load_windows(void) {
    char path[4096], line[1024];
    FILE *file = fopen(stub_path("windows.txt", path, sizeof path), "r");
    window_count = 0;
    if (!file) return;
    while (window_count < MAX_WINDOWS && fgets(line, sizeof line, file)) {
        window_t *w = &windows[window_count];
        char *fields[10] = { 0 };
        int count = 0;
        line[strcspn(line, "\r\n")] = 0;
        if (!*line || *line == '#') continue;
        for (char *field = line; field && count < 10; count++) {
            fields[count] = field;
            field = strchr(field, '\t');
            if (field) *field++ = 0;
        }
        memset(w, 0, sizeof *w);
        w->pid = (unsigned)strtoul(fields[0], NULL, 10);
        snprintf(w->title, sizeof w->title, "%s", fields[1] ? fields[1] : "");
        w->enabled = fields[2] ? atoi(fields[2]) : 1;
        w->visible = fields[3] ? atoi(fields[3]) : 1;
        w->iconic = fields[4] ? atoi(fields[4]) : 0;
        w->x = fields[5] ? atoi(fields[5]) : 0;
        w->y = fields[6] ? atoi(fields[6]) : 0;
        w->w = fields[7] ? atoi(fields[7]) : 400;
        w->h = fields[8] ? atoi(fields[8]) : 300;
        snprintf(w->cls, sizeof w->cls, "%s", fields[9] ? fields[9] : "Window");
        window_count++;
    }
    fclose(file);
}

static window_t *find_window(intptr_t handle) {
    load_windows();
    if (handle <= WINDOW_BASE || handle > WINDOW_BASE + window_count) return NULL;
    return &windows[handle - WINDOW_BASE - 1];
}

static void input_log(const char *format, ...) {
    char path[4096];
    FILE *file = fopen(stub_path("input.log", path, sizeof path), "a");
    if (!file) return;
    va_list args;
    va_start(args, format);
    vfprintf(file, format, args);
    va_end(args);
    fputc('\n', file);
    fclose(file);
}

static int to_utf16(const char *text, wchar16 *out, int size) {
    int n = 0;
    if (size <= 0) return 0;
    for (; text[n] && n < size - 1; n++) out[n] = (unsigned char)text[n];
    out[n] = 0;
    return n;
}

static int equals_utf16(const wchar16 *a, const char *b) {
    for (; *a && *b; a++, b++) if (*a != (unsigned char)*b) return 0;
    return *a == 0 && *b == 0;
}

/* ---- kernel32 ---- */
unsigned SetThreadExecutionState(unsigned flags) {
    unsigned previous = execution_state;
    execution_state = flags;
    return previous ? previous : 0x80000000u;
}

/* ---- user32: windows of other programs ---- */
typedef int (*enum_callback)(intptr_t window, intptr_t parameter);

int EnumWindows(enum_callback callback, intptr_t parameter) {
    load_windows();
    int count = window_count;
    for (int i = 0; i < count; i++) if (!callback(WINDOW_BASE + 1 + i, parameter)) break;
    return 1;
}
int IsWindow(intptr_t h) { return find_window(h) != NULL; }
int IsWindowVisible(intptr_t h) { window_t *w = find_window(h); return w && w->visible; }
int IsWindowEnabled(intptr_t h) { window_t *w = find_window(h); return w && w->enabled; }
int IsIconic(intptr_t h) { window_t *w = find_window(h); return w && w->iconic; }
unsigned GetWindowThreadProcessId(intptr_t h, unsigned *pid) {
    window_t *w = find_window(h);
    if (pid) *pid = w ? w->pid : 0;
    return w ? 1 : 0;
}
intptr_t GetAncestor(intptr_t h, unsigned flags) { (void)flags; return h; }
/* The foreground window is gone once its line leaves windows.txt or names another process. */
intptr_t GetForegroundWindow(void) {
    window_t *w = find_window(foreground);
    return w && w->pid == foreground_pid ? foreground : 0;
}
int SetForegroundWindow(intptr_t h) {
    window_t *w = find_window(h);
    if (!w) return 0;
    foreground = h;
    foreground_pid = w->pid;
    return 1;
}
int GetWindowLong(intptr_t h, int index) { (void)h; (void)index; return 0; }
int GetWindowLongW(intptr_t h, int index) { return GetWindowLong(h, index); }
int GetWindowTextW(intptr_t h, wchar16 *text, int size) {
    window_t *w = find_window(h);
    return to_utf16(w ? w->title : "", text, size);
}
int GetWindowText(intptr_t h, wchar16 *text, int size) { return GetWindowTextW(h, text, size); }
int GetClassNameW(intptr_t h, wchar16 *text, int size) {
    window_t *w = find_window(h);
    return to_utf16(w ? w->cls : "", text, size);
}
int GetClassName(intptr_t h, wchar16 *text, int size) { return GetClassNameW(h, text, size); }
intptr_t GetDesktopWindow(void) { return 0x10; }
intptr_t GetShellWindow(void) { return 0x11; }
unsigned GetDpiForWindow(intptr_t h) { return find_window(h) ? 96 : 0; }
int SetWindowPos(intptr_t h, intptr_t after, int x, int y, int cx, int cy, unsigned flags) {
    (void)h; (void)after; (void)x; (void)y; (void)cx; (void)cy; (void)flags;
    return 1;
}

/* ---- user32: pointer and geometry ---- */
int GetCursorPos(POINT *point) {
    char path[4096];
    FILE *file = fopen(stub_path("cursor.txt", path, sizeof path), "r");
    point->x = point->y = 0;
    if (file) {
        if (fscanf(file, "%d %d", &point->x, &point->y) != 2) point->x = point->y = 0;
        fclose(file);
    }
    return 1;
}
intptr_t WindowFromPoint(POINT point) {
    load_windows();
    for (int i = 0; i < window_count; i++) {
        window_t *w = &windows[i];
        if (w->visible && !w->iconic && point.x >= w->x && point.y >= w->y && point.x < w->x + w->w && point.y < w->y + w->h)
            return WINDOW_BASE + 1 + i;
    }
    return 0x10;
}
int ScreenToClient(intptr_t h, POINT *point) {
    window_t *w = find_window(h);
    if (!w) return 0;
    point->x -= w->x;
    point->y -= w->y;
    return 1;
}
int GetClientRect(intptr_t h, RECT *rect) {
    window_t *w = find_window(h);
    if (!w) return 0;
    rect->left = rect->top = 0;
    rect->right = w->w;
    rect->bottom = w->h;
    return 1;
}
int GetWindowRect(intptr_t h, RECT *rect) {
    window_t *w = find_window(h);
    if (!w) return 0;
    rect->left = w->x;
    rect->top = w->y;
    rect->right = w->x + w->w;
    rect->bottom = w->y + w->h;
    return 1;
}

/* ---- user32: window properties, kept for this process ---- */
typedef struct { intptr_t window; char name[128]; intptr_t value; } property_t;
static property_t properties[256];

static property_t *find_property(intptr_t h, const wchar16 *name) {
    for (int i = 0; i < 256; i++)
        if (properties[i].window == h && equals_utf16(name, properties[i].name)) return &properties[i];
    return NULL;
}
int SetPropW(intptr_t h, const wchar16 *name, intptr_t value) {
    if (!find_window(h)) return 0;
    property_t *p = find_property(h, name);
    for (int i = 0; !p && i < 256; i++) if (!properties[i].window) p = &properties[i];
    if (!p) return 0;
    p->window = h;
    int n = 0;
    for (; name[n] && n < 127; n++) p->name[n] = (char)name[n];
    p->name[n] = 0;
    p->value = value;
    return 1;
}
intptr_t GetPropW(intptr_t h, const wchar16 *name) {
    property_t *p = find_property(h, name);
    return p ? p->value : 0;
}
intptr_t RemovePropW(intptr_t h, const wchar16 *name) {
    property_t *p = find_property(h, name);
    intptr_t value = p ? p->value : 0;
    if (p) memset(p, 0, sizeof *p);
    return value;
}
int SetProp(intptr_t h, const wchar16 *name, intptr_t value) { return SetPropW(h, name, value); }
intptr_t GetProp(intptr_t h, const wchar16 *name) { return GetPropW(h, name); }
intptr_t RemoveProp(intptr_t h, const wchar16 *name) { return RemovePropW(h, name); }

/* ---- user32: input ---- */
short GetKeyState(int key) { (void)key; return 0; }
short GetAsyncKeyState(int key) { (void)key; return 0; }
unsigned MapVirtualKey(unsigned key, unsigned type) { (void)key; (void)type; return 0; }
unsigned MapVirtualKeyW(unsigned key, unsigned type) { return MapVirtualKey(key, type); }

/* INPUT: a 4-byte type, then the union aligned to the pointer size; keyboard: key, scan, flags. */
unsigned SendInput(unsigned count, const unsigned char *inputs, int size) {
    int data = size == 40 ? 8 : 4;
    for (unsigned i = 0; i < count; i++) {
        const unsigned char *input = inputs + (size_t)i * size;
        uint16_t key;
        uint32_t flags;
        memcpy(&key, input + data, 2);
        memcpy(&flags, input + data + 4, 4);
        input_log("key 0x%02X %s window=%ld", key, flags & 2 ? "up" : "down", (long)foreground);
    }
    return count;
}
int PostMessage(intptr_t h, unsigned message, intptr_t wparam, intptr_t lparam) {
    if (!find_window(h)) { errno = 1400; return 0; }
    input_log("post window=%ld message=0x%04X wparam=%ld x=%d y=%d", (long)h, message, (long)wparam,
        (int)(short)(lparam & 0xFFFF), (int)(short)((lparam >> 16) & 0xFFFF));
    return 1;
}
int PostMessageW(intptr_t h, unsigned message, intptr_t wparam, intptr_t lparam) { return PostMessage(h, message, wparam, lparam); }

/* ---- setupapi, cfgmgr32, advapi32: the COM<n> links as USB serial devices ---- */
typedef struct { int count; int ports[MAX_PORTS]; } device_set;

static void identity(int port, char *buffer, size_t size) {
    snprintf(buffer, size, "USB\\VID_1A86&PID_7523\\JALLAREX%d", port);
}

intptr_t SetupDiGetClassDevsW(const void *guid, intptr_t enumerator, intptr_t parent, unsigned flags) {
    (void)guid; (void)enumerator; (void)parent; (void)flags;
    device_set *set = calloc(1, sizeof *set);
    DIR *dir = opendir(".");
    struct dirent *entry;
    struct stat target;
    while (dir && (entry = readdir(dir)) && set->count < MAX_PORTS) {
        char *end;
        if (strncmp(entry->d_name, "COM", 3) || !entry->d_name[3]) continue;
        long port = strtol(entry->d_name + 3, &end, 10);
        /* A link whose rail has gone leads nowhere: the device was removed. */
        if (*end || port <= 0 || stat(entry->d_name, &target) || !S_ISCHR(target.st_mode)) continue;
        set->ports[set->count++] = (int)port;
    }
    if (dir) closedir(dir);
    return (intptr_t)set;
}
intptr_t SetupDiGetClassDevs(const void *g, intptr_t e, intptr_t p, unsigned f) { return SetupDiGetClassDevsW(g, e, p, f); }

typedef struct { uint32_t size; unsigned char guid[16]; uint32_t instance; intptr_t reserved; } device_info;

int SetupDiEnumDeviceInfo(intptr_t handle, unsigned index, device_info *info) {
    device_set *set = (device_set *)handle;
    if (index >= (unsigned)set->count) { errno = 259; return 0; }
    info->instance = (uint32_t)set->ports[index];
    return 1;
}
int SetupDiGetDeviceInstanceIdW(intptr_t handle, device_info *info, wchar16 *value, int size, int *required) {
    (void)handle;
    char text[128];
    identity((int)info->instance, text, sizeof text);
    if (required) *required = (int)strlen(text) + 1;
    to_utf16(text, value, size);
    return 1;
}
int SetupDiGetDeviceInstanceId(intptr_t h, device_info *i, wchar16 *v, int s, int *r) { return SetupDiGetDeviceInstanceIdW(h, i, v, s, r); }
int SetupDiDestroyDeviceInfoList(intptr_t handle) { free((void *)handle); return 1; }
intptr_t SetupDiOpenDevRegKey(intptr_t handle, device_info *info, unsigned scope, unsigned profile, unsigned type, unsigned access) {
    (void)handle; (void)scope; (void)profile; (void)type; (void)access;
    return (intptr_t)info->instance;
}
int RegQueryValueExW(intptr_t key, const wchar16 *name, intptr_t reserved, unsigned *type, wchar16 *data, unsigned *size) {
    (void)reserved;
    char text[32];
    if (!equals_utf16(name, "PortName")) return 2;
    snprintf(text, sizeof text, "COM%ld", (long)key);
    if (type) *type = 1;
    to_utf16(text, data, (int)(*size / 2));
    *size = (unsigned)(strlen(text) + 1) * 2;
    return 0;
}
int RegQueryValueEx(intptr_t k, const wchar16 *n, intptr_t r, unsigned *t, wchar16 *d, unsigned *s) { return RegQueryValueExW(k, n, r, t, d, s); }
int RegCloseKey(intptr_t key) { (void)key; return 0; }
int CM_Get_Parent(unsigned *parent, unsigned child, unsigned flags) { (void)child; (void)flags; *parent = 0; return 13; }
int CM_Get_Device_IDW(unsigned device, wchar16 *id, int size, unsigned flags) {
    (void)flags;
    char text[128];
    identity((int)device, text, sizeof text);
    to_utf16(text, id, size);
    return 0;
}
int CM_Get_Device_ID(unsigned d, wchar16 *i, int s, unsigned f) { return CM_Get_Device_IDW(d, i, s, f); }

/* ---- the serial driver: modem lines on a pseudo-terminal ---- */
int ioctl(int fd, unsigned long request, ...) {
    static int (*real)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (!real) real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC) {
        struct stat info;
        /* Unix98 pseudo-terminal slaves have majors 136 to 143. */
        if (!fstat(fd, &info) && S_ISCHR(info.st_mode) && major(info.st_rdev) >= 136 && major(info.st_rdev) <= 143) {
            if (request == TIOCMGET && argument) *(int *)argument = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
            return 0;
        }
    }
    return real(fd, request, argument);
}

/* ---- FileShare.None between processes: a *.lock file open elsewhere is a sharing violation ---- */
static int share_none(int fd, const char *path) {
    size_t length = strlen(path);
    if (fd >= 0 && length >= 5 && !strcmp(path + length - 5, ".lock") && flock(fd, LOCK_EX | LOCK_NB)) {
        close(fd);
        errno = EAGAIN;
        return -1;
    }
    return fd;
}
/* On 64-bit glibc open64 is open. */
int open(const char *path, int flags, ...) {
    static int (*real)(const char *, int, ...);
    va_list args;
    va_start(args, flags);
    mode_t mode = flags & (O_CREAT | O_TMPFILE) ? va_arg(args, mode_t) : 0;
    va_end(args);
    if (!real) real = (int (*)(const char *, int, ...))dlsym(RTLD_NEXT, "open");
    return share_none(real(path, flags, mode), path);
}
int open64(const char *path, int flags, ...) __attribute__((alias("open")));
