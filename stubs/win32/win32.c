// Stands in for Windows (user32.dll, Dwmapi.dll, shell32.dll, ole32.dll): the state of one desktop.
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define W 1920
#define H 1080
#define TASKBAR 48
#define OWN ((intptr_t)0x10010)
#define DESK ((intptr_t)0x10020)

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { POINT pt; uint32_t mouseData, flags, time; uintptr_t extra; } MSLLHOOKSTRUCT;
typedef struct { intptr_t hwnd; uint32_t message; uintptr_t wParam; intptr_t lParam; uint32_t time; POINT pt; } MSG;
typedef intptr_t (*HOOKPROC)(int, uintptr_t, intptr_t);
typedef struct { intptr_t hwnd; uint32_t pid, tid; int32_t exstyle; int full; RECT r; char cls[32], title[128]; } Win;
typedef struct { intptr_t h; int id; HOOKPROC proc; uint32_t tid; } Hook;
typedef struct { uint32_t tid, msg; uintptr_t w; intptr_t l; } Posted;

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t posted = PTHREAD_COND_INITIALIZER;
static Win own = {OWN, 0, 0, 0, 1, {0, 0, W, H}, "UnityWndClass", "DesktopShelf"};
static Win desk = {DESK, 0, 0, 0, 1, {0, 0, W, H}, "Progman", "Program Manager"};
static Win wins[64]; static int nwins;          // other programs' windows, wins[nwins-1] in front
static Hook hooks[32]; static int nhooks;
static Posted queue[256]; static int nqueue;
static intptr_t nextHandle = 0x20000, deletedTab;
static int curX = W / 2, curY = H / 2;
static unsigned char keys[256];

static uint32_t tid(void) { return (uint32_t)(uintptr_t)pthread_self(); }
static uint32_t ticks(void) { struct timespec t; clock_gettime(CLOCK_MONOTONIC, &t); return (uint32_t)(t.tv_sec * 1000 + t.tv_nsec / 1000000); }
__attribute__((constructor)) static void init(void) { own.pid = (uint32_t)getpid(); own.tid = tid(); }
#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)

static Win* find(intptr_t h) {
    if (h == OWN) return &own;
    if (h == DESK) return &desk;
    for (int i = 0; i < nwins; i++) if (wins[i].hwnd == h) return &wins[i];
    return 0;
}
static int inside(RECT r, int x, int y) { return x >= r.left && x < r.right && y >= r.top && y < r.bottom; }
static int clamp(int v, int hi) { return v < 0 ? 0 : v >= hi ? hi - 1 : v; }

// ---- screen
int GetSystemMetrics(int i) { return i == 0 ? W : i == 1 ? H : 0; }
int SystemParametersInfo(uint32_t action, uint32_t p, void* pv, uint32_t f) {
    if (action != 0x30 || !pv) return 0;
    *(RECT*)pv = (RECT){0, 0, W, H - TASKBAR};
    return 1;
}

// ---- input and low-level hooks
static void fire(uint32_t msg) {
    HOOKPROC procs[32]; int n = 0;
    LOCK;
    for (int i = 0; i < nhooks; i++) if (hooks[i].id == 14) procs[n++] = hooks[i].proc;
    MSLLHOOKSTRUCT s = {{curX, curY}, 0, 1, ticks(), 0};
    UNLOCK;
    for (int i = 0; i < n; i++) procs[i](0, msg, (intptr_t)&s);
}
int SetCursorPos(int x, int y) {
    LOCK; curX = clamp(x, W); curY = clamp(y, H); UNLOCK;
    fire(0x200);
    return 1;
}
int GetCursorPos(POINT* p) { LOCK; p->x = curX; p->y = curY; UNLOCK; return 1; }
void mouse_event(uint32_t flags, uint32_t dx, uint32_t dy, uint32_t data, uintptr_t extra) {
    static const uint32_t bit[] = {2, 4, 8, 0x10}, vk[] = {1, 1, 2, 2}, msg[] = {0x201, 0x202, 0x204, 0x205};
    if (flags & 1) {
        LOCK;
        if (flags & 0x8000) { curX = (int)(((int64_t)dx * W + 32768) / 65536); curY = (int)(((int64_t)dy * H + 32768) / 65536); }
        else { curX += (int32_t)dx; curY += (int32_t)dy; }
        curX = clamp(curX, W); curY = clamp(curY, H);
        UNLOCK;
        fire(0x200);
    }
    for (int i = 0; i < 4; i++) if (flags & bit[i]) {
        LOCK; keys[vk[i]] = !(i & 1); UNLOCK;
        fire(msg[i]);
    }
}
void keybd_event(uint8_t vk, uint8_t scan, uint32_t flags, uintptr_t extra) {
    if (vk >= 0x10 && vk <= 0x12) vk = 0xA0 + 2 * (vk - 0x10);   // Shift, Ctrl, Alt: the left key
    LOCK; keys[vk] = !(flags & 2); UNLOCK;
}
int16_t GetAsyncKeyState(int vk) {
    if (vk < 0 || vk > 255) return 0;
    LOCK;
    int down = vk >= 0x10 && vk <= 0x12 ? keys[0xA0 + 2 * (vk - 0x10)] | keys[0xA1 + 2 * (vk - 0x10)] : keys[vk];
    UNLOCK;
    return down ? (int16_t)0x8000 : 0;
}
intptr_t SetWindowsHookEx(int id, HOOKPROC proc, void* hmod, uint32_t thread) {
    LOCK;
    intptr_t h = 0;
    if (nhooks < 32) { h = nextHandle++; hooks[nhooks++] = (Hook){h, id, proc, tid()}; }
    UNLOCK;
    return h;
}
int UnhookWindowsHookEx(intptr_t h) {
    int ok = 0;
    LOCK;
    for (int i = 0; i < nhooks; i++) if (hooks[i].h == h) { hooks[i] = hooks[--nhooks]; ok = 1; break; }
    UNLOCK;
    return ok;
}
intptr_t CallNextHookEx(intptr_t h, int code, uintptr_t w, intptr_t l) { return 0; }

// ---- thread messages
int PostThreadMessage(uint32_t thread, uint32_t msg, uintptr_t w, intptr_t l) {
    LOCK;
    int ok = nqueue < 256;
    if (ok) { queue[nqueue++] = (Posted){thread, msg, w, l}; pthread_cond_broadcast(&posted); }
    UNLOCK;
    return ok;
}
int GetMessage(MSG* m, intptr_t hwnd, uint32_t min, uint32_t max) {
    uint32_t me = tid();
    LOCK;
    for (;;) {
        for (int i = 0; i < nqueue; i++) if (queue[i].tid == me) {
            Posted p = queue[i];
            memmove(&queue[i], &queue[i + 1], (size_t)(--nqueue - i) * sizeof(Posted));
            *m = (MSG){0, p.msg, p.w, p.l, ticks(), {curX, curY}};
            UNLOCK;
            return p.msg != 0x12;
        }
        pthread_cond_wait(&posted, &mu);
    }
}

// ---- windows
intptr_t GetActiveWindow(void) { return OWN; }
intptr_t GetDesktopWindow(void) { return DESK; }
intptr_t GetShellWindow(void) { return DESK; }
intptr_t GetParent(intptr_t h) { return 0; }
intptr_t GetForegroundWindow(void) { LOCK; intptr_t h = nwins ? wins[nwins - 1].hwnd : OWN; UNLOCK; return h; }
intptr_t WindowFromPoint(POINT p) {
    LOCK;
    intptr_t h = (own.exstyle & 0x20) ? DESK : OWN;
    for (int i = nwins - 1; i >= 0; i--) if (inside(wins[i].r, p.x, p.y)) { h = wins[i].hwnd; break; }
    UNLOCK;
    return h;
}
int32_t GetWindowLong(intptr_t h, int index) {
    LOCK; Win* w = find(h); int32_t v = w && index == -20 ? w->exstyle : 0; UNLOCK;
    return v;
}
int32_t SetWindowLong(intptr_t h, int index, int32_t value) {
    LOCK;
    Win* w = find(h); int32_t old = 0;
    if (w && index == -20) { old = w->exstyle; w->exstyle = value; }
    UNLOCK;
    return old;
}
uint32_t GetWindowThreadProcessId(intptr_t h, uint32_t* pid) {
    LOCK; Win* w = find(h); uint32_t p = w ? w->pid : 0, t = w ? w->tid : 0; UNLOCK;
    if (pid) *pid = p;
    return t;
}
static int copyName(intptr_t h, int title, char* buf, int max) {
    LOCK;
    Win* w = find(h); int n = 0;
    if (w && buf && max > 0) {
        const char* s = title ? w->title : w->cls;
        n = (int)strlen(s); if (n > max - 1) n = max - 1;
        memcpy(buf, s, (size_t)n); buf[n] = 0;
    }
    UNLOCK;
    return n;
}
int GetClassName(intptr_t h, char* buf, int max) { return copyName(h, 0, buf, max); }
int GetWindowText(intptr_t h, char* buf, int max) { return copyName(h, 1, buf, max); }
int GetWindowRect(intptr_t h, RECT* r) {
    LOCK; Win* w = find(h); if (w) *r = w->r; UNLOCK;
    return w != 0;
}

// ---- stand-in only: other programs' windows
intptr_t StandIn_OpenWindow(uint32_t pid, const char* title, int fullscreen) {
    LOCK;
    intptr_t h = 0;
    if (nwins < 64) {
        Win* w = &wins[nwins++];
        *w = (Win){nextHandle++, pid, pid, 0, fullscreen != 0, fullscreen ? (RECT){0, 0, W, H} : (RECT){200, 150, 1000, 750}, "Window", ""};
        strncpy(w->title, title ? title : "", sizeof w->title - 1);
        h = w->hwnd;
    }
    UNLOCK;
    return h;
}
void StandIn_CloseWindow(void) { LOCK; if (nwins) nwins--; UNLOCK; }
intptr_t StandIn_DeletedTab(void) { LOCK; intptr_t h = deletedTab; UNLOCK; return h; }

// ---- Dwmapi, shell32
int32_t DwmExtendFrameIntoClientArea(intptr_t h, void* margins) { return 0; }
int32_t SHQueryUserNotificationState(int32_t* state) {
    LOCK; *state = nwins && wins[nwins - 1].full ? 2 : 5; UNLOCK;
    return 0;
}

// ---- ole32: the taskbar list object (CLSID_TaskbarList)
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
static const GUID clsidTaskbarList = {0x56FDF344, 0xFD6D, 0x11d0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}};
static const GUID iids[] = {
    {0, 0, 0, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}},                                              // IUnknown
    {0x56FDF342, 0xFD6D, 0x11d0, {0x95, 0x8A, 0x00, 0x60, 0x97, 0xC9, 0xA0, 0x90}},         // ITaskbarList
    {0x602D4995, 0xB13A, 0x429b, {0xA6, 0x6E, 0x19, 0x35, 0xE4, 0x4F, 0x43, 0x17}},         // ITaskbarList2
    {0xea1afb91, 0x9e28, 0x4b86, {0x90, 0xe9, 0x9e, 0x9f, 0x8a, 0x5e, 0xef, 0xaf}}};        // ITaskbarList3
typedef struct { void** vtbl; } ComObject;
static int32_t queryInterface(ComObject* self, const GUID* iid, void** out) {
    for (int i = 0; i < 4; i++) if (!memcmp(iid, &iids[i], sizeof(GUID))) { *out = self; return 0; }
    *out = 0;
    return (int32_t)0x80004002;   // E_NOINTERFACE
}
static uint32_t addRef(ComObject* self) { return 2; }
static uint32_t release(ComObject* self) { return 1; }
static int32_t ok(ComObject* self) { return 0; }
// As on Windows, the list does nothing until HrInit has been called.
static int taskbarInited;
static int32_t hrInit(ComObject* self) { LOCK; taskbarInited = 1; UNLOCK; return 0; }
static int32_t deleteTab(ComObject* self, intptr_t h) {
    LOCK; int inited = taskbarInited; if (inited) deletedTab = h; UNLOCK;
    return inited ? 0 : (int32_t)0x80004005;   // E_FAIL
}
// IUnknown, then HrInit, AddTab, DeleteTab, ActivateTab, SetActiveAlt, MarkFullscreenWindow, SetProgressValue, SetProgressState
static void* taskbarVtbl[] = {queryInterface, addRef, release, hrInit, ok, deleteTab, ok, ok, ok, ok, ok};
static ComObject taskbarList = {taskbarVtbl};

int32_t CoCreateInstance(const GUID* clsid, void* outer, uint32_t ctx, const GUID* iid, void** out) {
    if (memcmp(clsid, &clsidTaskbarList, sizeof(GUID))) { *out = 0; return (int32_t)0x80040154; }  // REGDB_E_CLASSNOTREG
    return queryInterface(&taskbarList, iid, out);
}
