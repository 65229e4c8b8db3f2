/*
 * Stand-in for the Windows power, session, display and clock calls of the Computer jobs
 * (powrprof, user32, advapi32, kernel32). Each call logs one line and answers success; it fakes
 * one display device and its current mode, and changes nothing on this machine.
 */
#include "winapi.h"

typedef uint8_t BOOLEAN;
typedef uint16_t WORD;

/* powrprof: suspend or hibernate. */
BOOLEAN SetSuspendState(BOOLEAN hibernate, BOOLEAN force, BOOLEAN wakeupEventsDisabled)
{
    winapi_trace("powrprof SetSuspendState hibernate=%d force=%d wakeupEventsDisabled=%d", hibernate, force,
                 wakeupEventsDisabled);
    return 1;
}

/* user32: the session. */
BOOL LockWorkStation(void)
{
    winapi_trace("user32 LockWorkStation");
    return 1;
}

BOOL ExitWindowsEx(DWORD flags, DWORD reason)
{
    winapi_trace("user32 ExitWindowsEx flags=0x%x reason=0x%x", flags, reason);
    return 1;
}

/* advapi32 and kernel32: the shutdown privilege, and shutdown of a named machine. */
HANDLE GetCurrentProcess(void)
{
    winapi_trace("kernel32 GetCurrentProcess");
    return (HANDLE)-1;
}

BOOL OpenProcessToken(HANDLE process, DWORD access, HANDLE *token)
{
    winapi_trace("advapi32 OpenProcessToken process=%p access=0x%x", process, access);
    *token = (HANDLE)0x70c0;
    return 1;
}

BOOL LookupPrivilegeValueW(const WCHAR *system, const WCHAR *name, int64_t *luid)
{
    winapi_trace("advapi32 LookupPrivilegeValueW system=%s name=%s", winapi_narrow(system), winapi_narrow(name));
    *luid = 19; /* the shutdown privilege's LUID on Windows */
    return 1;
}

typedef struct
{
    DWORD count;
    int64_t luid;
    DWORD attributes;
} __attribute__((packed, aligned(4))) TOKEN_PRIVILEGES1;

BOOL AdjustTokenPrivileges(HANDLE token, BOOL disableAll, TOKEN_PRIVILEGES1 *state, DWORD length, void *previous,
                           DWORD *returnLength)
{
    winapi_trace("advapi32 AdjustTokenPrivileges token=%p disableAll=%d count=%u luid=%lld attributes=0x%x", token,
                 disableAll, state->count, (long long)state->luid, state->attributes);
    return 1;
}

BOOL CloseHandle(HANDLE handle)
{
    winapi_trace("kernel32 CloseHandle %p", handle);
    return 1;
}

BOOL InitiateSystemShutdownExW(const WCHAR *machine, const WCHAR *message, DWORD timeout, BOOL force, BOOL reboot,
                               DWORD reason)
{
    winapi_trace("advapi32 InitiateSystemShutdownExW machine=%s message=%s timeout=%u force=%d reboot=%d reason=0x%x",
                 winapi_narrow(machine), winapi_narrow(message), timeout, force, reboot, reason);
    return 1;
}

/* kernel32: the wake-up timer and the clock. */
HANDLE CreateWaitableTimerW(void *attributes, BOOL manualReset, const WCHAR *name)
{
    winapi_trace("kernel32 CreateWaitableTimerW manualReset=%d name=%s", manualReset, winapi_narrow(name));
    return (HANDLE)0x70d0;
}

BOOL SetWaitableTimer(HANDLE timer, const int64_t *dueTime, int32_t period, void *routine, void *argument, BOOL resume)
{
    winapi_trace("kernel32 SetWaitableTimer timer=%p dueTime=%lld period=%d resume=%d", timer, (long long)*dueTime,
                 period, resume);
    return 1;
}

typedef struct
{
    WORD year, month, dayOfWeek, day, hour, minute, second, milliseconds;
} SYSTEMTIME;

BOOL SetSystemTime(const SYSTEMTIME *time)
{
    winapi_trace("kernel32 SetSystemTime %04u-%02u-%02uT%02u:%02u:%02u.%03uZ dayOfWeek=%u", time->year, time->month,
                 time->day, time->hour, time->minute, time->second, time->milliseconds, time->dayOfWeek);
    return 1;
}

/* user32: one display device, \\.\DISPLAY1, and its current mode. */
typedef struct
{
    DWORD size;
    WCHAR deviceName[32], deviceString[128];
    DWORD stateFlags;
    WCHAR deviceId[128], deviceKey[128];
} DISPLAY_DEVICEW;

typedef struct
{
    WCHAR deviceName[32];
    WORD specVersion, driverVersion, size, driverExtra;
    DWORD fields;
    int32_t positionX, positionY;
    DWORD displayOrientation, displayFixedOutput;
    int16_t color, duplex, yResolution, ttOption, collate;
    WCHAR formName[32];
    WORD logPixels;
    DWORD bitsPerPel, pelsWidth, pelsHeight, displayFlags, displayFrequency;
    DWORD icm[6], panningWidth, panningHeight;
} DEVMODEW;

static void widen(WCHAR *target, const char *text, int size)
{
    int i = 0;
    for (; text[i] && i < size - 1; i++)
        target[i] = (WCHAR)text[i];
    target[i] = 0;
}

BOOL EnumDisplayDevicesW(const WCHAR *device, DWORD index, DISPLAY_DEVICEW *displayDevice, DWORD flags)
{
    winapi_trace("user32 EnumDisplayDevicesW device=%s index=%u flags=0x%x", winapi_narrow(device), index, flags);
    if (device || index > 0)
        return 0;
    widen(displayDevice->deviceName, "\\\\.\\DISPLAY1", 32);
    widen(displayDevice->deviceString, "Stand-in display adapter", 128);
    displayDevice->stateFlags = 0x1 | 0x4; /* attached to the desktop, primary */
    widen(displayDevice->deviceId, "", 128);
    widen(displayDevice->deviceKey, "", 128);
    return 1;
}

BOOL EnumDisplaySettingsW(const WCHAR *device, DWORD mode, DEVMODEW *devMode)
{
    winapi_trace("user32 EnumDisplaySettingsW device=%s mode=%d size=%u", winapi_narrow(device), (int)mode,
                 devMode->size);
    if (mode != (DWORD)-1)
        return 0;
    widen(devMode->deviceName, "Stand-in display adapter", 32);
    devMode->fields = 0x40000 | 0x80000 | 0x100000 | 0x400000;
    devMode->bitsPerPel = 32;
    devMode->pelsWidth = 1920;
    devMode->pelsHeight = 1080;
    devMode->displayFrequency = 60;
    return 1;
}

/* A mode with a zero value is refused (DISP_CHANGE_BADMODE); any other is accepted and not kept. */
int32_t ChangeDisplaySettingsW(DEVMODEW *devMode, DWORD flags)
{
    winapi_trace("user32 ChangeDisplaySettingsW size=%u fields=0x%x width=%u height=%u bits=%u frequency=%u flags=0x%x",
                 devMode->size, devMode->fields, devMode->pelsWidth, devMode->pelsHeight, devMode->bitsPerPel,
                 devMode->displayFrequency, flags);
    if (!devMode->pelsWidth || !devMode->pelsHeight || !devMode->bitsPerPel || !devMode->displayFrequency)
        return -2;
    return 0;
}
