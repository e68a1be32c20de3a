/* Stand-in for the keyboard hook calls of Windows' user32.dll, which can't be had here.
   It keeps the one hook procedure that it is given, and keybd_event calls it
   as Windows calls a low-level keyboard hook. Built into libuser32.so. */
#include <stdint.h>

#define WM_KEYDOWN 0x100
#define WM_KEYUP 0x101
#define KEYEVENTF_KEYUP 2

typedef int (*HOOKPROC)(int code, intptr_t wParam, intptr_t lParam);

typedef struct
{
    uint32_t vkCode, scanCode, flags, time;
    uintptr_t dwExtraInfo;
} KBDLLHOOKSTRUCT;

static HOOKPROC hook;

int SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hMod, int dwThreadId)
{
    hook = lpfn;
    return 1;
}

int CallNextHookEx(int hhk, int nCode, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

int UnhookWindowsHookEx(int hhk)
{
    hook = 0;
    return 1;
}

void keybd_event(uint8_t bVk, uint8_t bScan, uint32_t dwFlags, uintptr_t dwExtraInfo)
{
    KBDLLHOOKSTRUCT key = { bVk, bScan, dwFlags, 0, dwExtraInfo };
    if (hook)
        hook(0, (dwFlags & KEYEVENTF_KEYUP) ? WM_KEYUP : WM_KEYDOWN, (intptr_t)&key);
}
