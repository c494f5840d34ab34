/* Stand-in for the Windows keyboard and its hook (user32.dll): one low-level keyboard hook, the
   toggle state of Caps, Num and Scroll Lock, and PressKey, which plays a key press through the
   installed hook as Windows does. Built with gcc under the DLL's own file name. */
#include <stdint.h>
#include <time.h>

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x0100
#define VK_CAPITAL 20
#define VK_NUMLOCK 144
#define VK_SCROLL 145
#define HOOK_HANDLE 1

typedef int (*HOOKPROC)(int nCode, int wParam, void *lParam);

typedef struct
{
    int32_t vkCode;
    int32_t scanCode;
    int32_t flags;
    int32_t time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

static HOOKPROC hookProc;
static int capsLock, numLock, scrollLock;

/* One low-level keyboard hook at a time; its handle is HOOK_HANDLE. */
int SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, int dwThreadId)
{
    if (idHook != WH_KEYBOARD_LL || lpfn == 0 || hookProc != 0)
        return 0;
    hookProc = lpfn;
    return HOOK_HANDLE;
}

int UnhookWindowsHookEx(int hhk)
{
    if (hhk != HOOK_HANDLE || hookProc == 0)
        return 0;
    hookProc = 0;
    return 1;
}

/* No other hook is installed. */
int CallNextHookEx(int hhk, int nCode, int wParam, void *lParam)
{
    return 0;
}

static int *toggle(int vKey)
{
    switch (vKey)
    {
    case VK_CAPITAL: return &capsLock;
    case VK_NUMLOCK: return &numLock;
    case VK_SCROLL: return &scrollLock;
    default: return 0;
    }
}

/* The low bit is the key's toggle state. */
short GetKeyState(int vKey)
{
    int *state = toggle(vKey);
    return state ? (short)*state : 0;
}

/* A key goes down: the hook sees it first, then a Lock key flips its toggle state. */
void PressKey(int vkCode, int scanCode, int flags)
{
    KBDLLHOOKSTRUCT key = { vkCode, scanCode, flags, (int32_t)clock(), 0 };
    int *state = toggle(vkCode);
    if (hookProc != 0)
        hookProc(0, WM_KEYDOWN, &key);
    if (state)
        *state = !*state;
}
