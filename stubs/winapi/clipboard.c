/*
 * Stand-in for user32's SendInput (Windows keyboard input): records each key event of a call (its
 * virtual-key code and whether it goes down or up) in one line and answers that every event was
 * inserted. Like Windows, it refuses a call whose cbSize is not the size of INPUT.
 */
#include <stdio.h>
#include "winapi.h"

#define INPUT_KEYBOARD 1
#define KEYEVENTF_KEYUP 0x0002

typedef struct
{
    int32_t dx, dy;
    DWORD mouseData, dwFlags, time;
    uintptr_t dwExtraInfo;
} MOUSEINPUT;

typedef struct
{
    uint16_t wVk, wScan;
    DWORD dwFlags, time;
    uintptr_t dwExtraInfo;
} KEYBDINPUT;

typedef struct
{
    DWORD type;
    union
    {
        MOUSEINPUT mi;
        KEYBDINPUT ki;
    } u;
} INPUT;

DWORD SendInput(DWORD count, const INPUT *inputs, int size)
{
    char events[1024];
    int used = 0;
    DWORD i;
    if (size != (int)sizeof(INPUT))
    {
        winapi_trace("user32 SendInput %u refused: cbSize %d, not %d", count, size, (int)sizeof(INPUT));
        return 0;
    }
    events[0] = 0;
    for (i = 0; i < count && used < (int)sizeof events - 32; i++)
    {
        if (inputs[i].type == INPUT_KEYBOARD)
            used += snprintf(events + used, sizeof events - used, " 0x%02X %s", inputs[i].u.ki.wVk,
                             inputs[i].u.ki.dwFlags & KEYEVENTF_KEYUP ? "up" : "down");
        else
            used += snprintf(events + used, sizeof events - used, " type%u", inputs[i].type);
    }
    winapi_trace("user32 SendInput %u:%s", count, events);
    return count;
}
