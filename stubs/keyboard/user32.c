/* Stand-in for the Windows keyboard and its hook (user32.dll): one low-level keyboard hook, the
   toggle state of Caps, Num and Scroll Lock, and PressKey, which plays a key press through the
   chain of installed hooks as Windows does, newest first. Built with gcc under the DLL's own file
   name. */
#include <stdint.h>
#include <time.h>

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x0100
#define VK_CAPITAL 20
#define VK_NUMLOCK 144
#define VK_SCROLL 145
#define MAX_HOOKS 8

typedef int (*HOOKPROC)(int nCode, int wParam, void *lParam);

typedef struct
{
    int32_t vkCode;
    int32_t scanCode;
    int32_t flags;
    int32_t time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

/* A hook's handle is its slot + 1; a higher slot is newer. */
static HOOKPROC hooks[MAX_HOOKS];
static int capsLock, numLock, scrollLock;

int SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, int dwThreadId)
{
    if (idHook != WH_KEYBOARD_LL || lpfn == 0)
        return 0;
    for (int slot = 0; slot < MAX_HOOKS; slot++)
    {
        if (hooks[slot] == 0)
        {
            hooks[slot] = lpfn;
            return slot + 1;
        }
    }
    return 0;
}

int UnhookWindowsHookEx(int hhk)
{
    if (hhk < 1 || hhk > MAX_HOOKS || hooks[hhk - 1] == 0)
        return 0;
    hooks[hhk - 1] = 0;
    return 1;
}

/* Calls the next older hook of the chain, below the slot of hhk. */
int CallNextHookEx(int hhk, int nCode, int wParam, void *lParam)
{
    for (int slot = hhk - 2; slot >= 0 && slot < MAX_HOOKS; slot--)
    {
        if (hooks[slot] != 0)
            return hooks[slot](nCode, wParam, lParam);
    }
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
    CallNextHookEx(MAX_HOOKS + 1, 0, WM_KEYDOWN, &key);
    if (state)
        *state = !*state;
}
