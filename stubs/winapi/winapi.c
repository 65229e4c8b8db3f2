/*
 * Stand-in for the Windows system DLLs that the plug-in's own code calls (user32, powrprof,
 * advapi32, kernel32, winspool.drv, shell32). Built with gcc into libuser32.so, libpowrprof.so,
 * ... which Mono loads for user32.dll etc. Each entry point appends one line with its arguments
 * to the file named by WINAPI_STUB_LOG (standard error if unset) and answers success, but for the
 * service control manager (advapi32), which keeps a table of services in the process and answers
 * Windows' errors. It never touches the real machine, but for the printer default, which it hands
 * on to CUPS.
 */
#include <ctype.h>
#include <errno.h>
#include <spawn.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/types.h>
#include <sys/wait.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

void winapi_trace(const char *format, ...)
{
    const char *path = getenv("WINAPI_STUB_LOG");
    FILE *out = path && *path ? fopen(path, "a") : stderr;
    va_list args;
    if (!out)
        out = stderr;
    va_start(args, format);
    vfprintf(out, format, args);
    va_end(args);
    fputc('\n', out);
    if (out != stderr)
        fclose(out);
    else
        fflush(out);
}

/* A UTF-16 string as ASCII for the record (other characters as '?'); one buffer per call slot. */
const char *winapi_narrow(const WCHAR *text)
{
    static char buffers[4][1024];
    static int next;
    char *buffer = buffers[next++ % 4];
    size_t i = 0;
    if (!text)
        return "(null)";
    for (; text[i] && i < sizeof buffers[0] - 1; i++)
        buffer[i] = text[i] < 128 ? (char)text[i] : '?';
    buffer[i] = 0;
    return buffer;
}

/* user32: windows. The stand-in has no windows, so no window has a thread, a class or a title. */
DWORD GetWindowThreadProcessId(HANDLE window, DWORD *processId)
{
    winapi_trace("user32 GetWindowThreadProcessId %p", window);
    if (processId)
        *processId = 0;
    return 0;
}

BOOL SetForegroundWindow(HANDLE window)
{
    winapi_trace("user32 SetForegroundWindow %p", window);
    return 1;
}

int GetClassNameW(HANDLE window, WCHAR *name, int size)
{
    winapi_trace("user32 GetClassNameW %p", window);
    if (size > 0)
        name[0] = 0;
    return 0;
}

int GetWindowTextLengthW(HANDLE window)
{
    winapi_trace("user32 GetWindowTextLengthW %p", window);
    return 0;
}

int GetWindowTextW(HANDLE window, WCHAR *text, int size)
{
    winapi_trace("user32 GetWindowTextW %p", window);
    if (size > 0)
        text[0] = 0;
    return 0;
}

/*
 * Stand-in for the Windows power, session, display and clock calls of the Computer jobs
 * (powrprof, user32, advapi32, kernel32). Each call logs one line and answers success; it fakes
 * two display devices and their current mode, and changes nothing on this machine.
 */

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

/* user32: two display devices, \\.\DISPLAY1 (the primary) and \\.\DISPLAY2, and one current mode for both. */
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
    if (device || index > 1)
        return 0;
    widen(displayDevice->deviceName, index ? "\\\\.\\DISPLAY2" : "\\\\.\\DISPLAY1", 32);
    widen(displayDevice->deviceString, "Stand-in display adapter", 128);
    displayDevice->stateFlags = index ? 0x1 : 0x1 | 0x4; /* attached to the desktop; the first is primary */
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
int32_t ChangeDisplaySettingsExW(const WCHAR *device, DEVMODEW *devMode, void *window, DWORD flags, void *parameter)
{
    winapi_trace("user32 ChangeDisplaySettingsExW device=%s size=%u fields=0x%x width=%u height=%u bits=%u frequency=%u "
                 "flags=0x%x", winapi_narrow(device), devMode->size, devMode->fields, devMode->pelsWidth, devMode->pelsHeight,
                 devMode->bitsPerPel, devMode->displayFrequency, flags);
    if (!devMode->pelsWidth || !devMode->pelsHeight || !devMode->bitsPerPel || !devMode->displayFrequency)
        return -2;
    return 0;
}

/*
 * Stand-in for user32's SendInput (Windows keyboard input): records each key event of a call (its
 * virtual-key code and whether it goes down or up) in one line and answers that every event was
 * inserted. Like Windows, it refuses a call whose cbSize is not the size of INPUT.
 */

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

/* Stand-in for the shell32 and user32 entry points that the Run step's own P/Invokes reach. */

#define SE_ERR_NOASSOC 31

/* shell32: FindExecutable, declared without a CharSet, so Mono passes char * strings. The stand-in
   knows no file associations: it leaves the result empty and answers "no association". */
HANDLE FindExecutable(const char *file, const char *directory, char *result)
{
    winapi_trace("shell32 FindExecutable %s %s", file ? file : "(null)", directory ? directory : "(null)");
    if (result)
        result[0] = 0;
    return (HANDLE)(intptr_t)SE_ERR_NOASSOC;
}

/* user32: EnumWindows. The stand-in has no windows, so the callback is never called. */
typedef BOOL (*WNDENUMPROC)(HANDLE window, intptr_t data);

BOOL EnumWindows(WNDENUMPROC callback, intptr_t data)
{
    winapi_trace("user32 EnumWindows %p", (void *)data);
    return 1;
}

/*
 * Stand-in for winspool.drv's printer-default entry point: the name is handed on to CUPS
 * (lpadmin -d NAME), which Mono's PrinterSettings reads.
 */

extern char **environ;

/* Makes the printer the default; answers whether lpadmin succeeded. */
BOOL SetDefaultPrinterW(const WCHAR *name)
{
    char printer[1024];
    char *argv[] = { "lpadmin", "-d", printer, NULL };
    pid_t pid;
    int status;
    snprintf(printer, sizeof printer, "%s", winapi_narrow(name));
    winapi_trace("winspool SetDefaultPrinterW %s", printer);
    if (posix_spawnp(&pid, "lpadmin", NULL, NULL, argv, environ) != 0 || waitpid(pid, &status, 0) != pid)
        return 0;
    return WIFEXITED(status) && WEXITSTATUS(status) == 0;
}

/*
 * Stand-in for advapi32's service control manager: a table of services that lasts as long as the
 * process. Services are created with CreateServiceW and change state only through StartServiceW
 * and ControlService, at once (there is no program behind them). A failing call sets errno, which
 * Mono hands on as the last Windows error.
 */

#define ERROR_INVALID_HANDLE 6
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_INVALID_PARAMETER 87
#define ERROR_MORE_DATA 234
#define ERROR_INVALID_SERVICE_CONTROL 1052
#define ERROR_SERVICE_ALREADY_RUNNING 1056
#define ERROR_SERVICE_DOES_NOT_EXIST 1060
#define ERROR_SERVICE_NOT_ACTIVE 1062
#define ERROR_SERVICE_EXISTS 1073

#define SERVICE_STOPPED 1
#define SERVICE_RUNNING 4
#define SERVICE_PAUSED 7
#define SERVICE_CONTROL_STOP 1
#define SERVICE_CONTROL_PAUSE 2
#define SERVICE_CONTROL_CONTINUE 3
#define SERVICE_ACTIVE 1
#define SERVICE_INACTIVE 2
#define SERVICE_NAME_LENGTH 257

typedef struct
{
    DWORD serviceType, currentState, controlsAccepted, win32ExitCode, serviceSpecificExitCode, checkPoint, waitHint;
} SERVICE_STATUS;

typedef struct
{
    WCHAR *serviceName, *displayName;
    SERVICE_STATUS status;
} ENUM_SERVICE_STATUSW;

typedef struct
{
    int used;
    WCHAR name[SERVICE_NAME_LENGTH], displayName[SERVICE_NAME_LENGTH];
    DWORD type, startType;
    char path[1024];
    SERVICE_STATUS status;
} SCM_SERVICE;

static SCM_SERVICE services[256];
static int scm_manager;

/* Sets the Windows error and answers failure (0 or NULL). */
static BOOL scm_fail(DWORD error)
{
    errno = (int)error;
    return 0;
}

static size_t scm_length(const WCHAR *text)
{
    size_t length = 0;
    while (text[length])
        length++;
    return length;
}

/* Service names are compared without regard to (ASCII) case, as Windows does. */
static int scm_same(const WCHAR *a, const WCHAR *b)
{
    for (; *a && *b; a++, b++)
        if ((*a < 128 ? tolower(*a) : *a) != (*b < 128 ? tolower(*b) : *b))
            return 0;
    return *a == *b;
}

static SCM_SERVICE *scm_find(const WCHAR *name)
{
    size_t i;
    for (i = 0; i < sizeof services / sizeof services[0]; i++)
        if (services[i].used && scm_same(services[i].name, name))
            return &services[i];
    return NULL;
}

/* The service a handle from OpenServiceW or CreateServiceW stands for, while it is installed. */
static SCM_SERVICE *scm_service(HANDLE handle)
{
    SCM_SERVICE *service = handle;
    if (service < services || service >= services + sizeof services / sizeof services[0] || !service->used)
        return NULL;
    return service;
}

/* The service's name for the record. */
static const char *scm_name(const SCM_SERVICE *service)
{
    return service ? winapi_narrow(service->name) : "(invalid handle)";
}

static void scm_set_state(SCM_SERVICE *service, DWORD state)
{
    service->status.currentState = state;
    service->status.controlsAccepted = state == SERVICE_STOPPED ? 0 : 3; /* stop, pause and continue */
}

static const char *scm_state_name(DWORD state)
{
    return state == SERVICE_RUNNING ? "running" : state == SERVICE_PAUSED ? "paused" : "stopped";
}

HANDLE OpenSCManagerW(const WCHAR *machine, const WCHAR *database, DWORD access)
{
    winapi_trace("advapi32 OpenSCManagerW machine=%s database=%s access=0x%x", winapi_narrow(machine),
                 winapi_narrow(database), access);
    return &scm_manager;
}

HANDLE CreateServiceW(HANDLE manager, const WCHAR *name, const WCHAR *displayName, DWORD access, DWORD type,
                      DWORD startType, DWORD errorControl, const WCHAR *path, const WCHAR *loadOrderGroup, DWORD *tagId,
                      const WCHAR *dependencies, const WCHAR *user, const WCHAR *password)
{
    SCM_SERVICE *service = NULL;
    size_t i;
    winapi_trace("advapi32 CreateServiceW name=%s display=%s type=0x%x start=%u error=%u path=%s user=%s",
                 winapi_narrow(name), winapi_narrow(displayName), type, startType, errorControl, winapi_narrow(path),
                 winapi_narrow(user));
    if (manager != &scm_manager)
        return (HANDLE)(intptr_t)scm_fail(ERROR_INVALID_HANDLE);
    if (!name || !*name || scm_length(name) >= SERVICE_NAME_LENGTH || !path || !*path
        || (displayName && scm_length(displayName) >= SERVICE_NAME_LENGTH))
        return (HANDLE)(intptr_t)scm_fail(ERROR_INVALID_PARAMETER);
    if (scm_find(name))
        return (HANDLE)(intptr_t)scm_fail(ERROR_SERVICE_EXISTS);
    for (i = 0; i < sizeof services / sizeof services[0] && !service; i++)
        if (!services[i].used)
            service = &services[i];
    if (!service)
        return (HANDLE)(intptr_t)scm_fail(ERROR_NOT_ENOUGH_MEMORY);
    memset(service, 0, sizeof *service);
    service->used = 1;
    memcpy(service->name, name, (scm_length(name) + 1) * sizeof(WCHAR));
    if (!displayName || !*displayName)
        displayName = name;
    memcpy(service->displayName, displayName, (scm_length(displayName) + 1) * sizeof(WCHAR));
    service->type = type;
    service->startType = startType;
    snprintf(service->path, sizeof service->path, "%s", winapi_narrow(path));
    service->status.serviceType = type;
    scm_set_state(service, SERVICE_STOPPED);
    return service;
}

HANDLE OpenServiceW(HANDLE manager, const WCHAR *name, DWORD access)
{
    SCM_SERVICE *service;
    winapi_trace("advapi32 OpenServiceW name=%s access=0x%x", winapi_narrow(name), access);
    if (manager != &scm_manager)
        return (HANDLE)(intptr_t)scm_fail(ERROR_INVALID_HANDLE);
    service = name ? scm_find(name) : NULL;
    if (!service)
        return (HANDLE)(intptr_t)scm_fail(ERROR_SERVICE_DOES_NOT_EXIST);
    return service;
}

BOOL DeleteService(HANDLE handle)
{
    SCM_SERVICE *service = scm_service(handle);
    winapi_trace("advapi32 DeleteService %s", scm_name(service));
    if (!service)
        return scm_fail(ERROR_INVALID_HANDLE);
    service->used = 0;
    return 1;
}

BOOL CloseServiceHandle(HANDLE handle)
{
    winapi_trace("advapi32 CloseServiceHandle %p", handle);
    return 1;
}

BOOL StartServiceW(HANDLE handle, DWORD argumentCount, const WCHAR **arguments)
{
    SCM_SERVICE *service = scm_service(handle);
    winapi_trace("advapi32 StartServiceW %s arguments=%u", scm_name(service), argumentCount);
    if (!service)
        return scm_fail(ERROR_INVALID_HANDLE);
    if (service->status.currentState != SERVICE_STOPPED)
        return scm_fail(ERROR_SERVICE_ALREADY_RUNNING);
    scm_set_state(service, SERVICE_RUNNING);
    return 1;
}

BOOL ControlService(HANDLE handle, DWORD control, SERVICE_STATUS *status)
{
    SCM_SERVICE *service = scm_service(handle);
    DWORD state;
    winapi_trace("advapi32 ControlService %s control=%u", scm_name(service), control);
    if (!service)
        return scm_fail(ERROR_INVALID_HANDLE);
    if (control == SERVICE_CONTROL_STOP)
        state = SERVICE_STOPPED;
    else if (control == SERVICE_CONTROL_PAUSE)
        state = SERVICE_PAUSED;
    else if (control == SERVICE_CONTROL_CONTINUE)
        state = SERVICE_RUNNING;
    else
        return scm_fail(ERROR_INVALID_SERVICE_CONTROL);
    if (service->status.currentState == SERVICE_STOPPED)
        return scm_fail(ERROR_SERVICE_NOT_ACTIVE);
    scm_set_state(service, state);
    winapi_trace("advapi32 ControlService %s is %s", winapi_narrow(service->name), scm_state_name(state));
    *status = service->status;
    return 1;
}

BOOL QueryServiceStatus(HANDLE handle, SERVICE_STATUS *status)
{
    SCM_SERVICE *service = scm_service(handle);
    winapi_trace("advapi32 QueryServiceStatus %s%s%s", scm_name(service), service ? " is " : "",
                 service ? scm_state_name(service->status.currentState) : "");
    if (!service)
        return scm_fail(ERROR_INVALID_HANDLE);
    *status = service->status;
    return 1;
}

/* The services of the asked type (bits of SERVICE_WIN32 and SERVICE_DRIVER) and state, from *resume on:
   the entries first, their names at the end of the buffer; ERROR_MORE_DATA with the size the rest needs
   when not all fit. */
BOOL EnumServicesStatusW(HANDLE manager, DWORD type, DWORD state, ENUM_SERVICE_STATUSW *buffer, DWORD size,
                         DWORD *needed, DWORD *count, DWORD *resume)
{
    size_t i = resume ? *resume : 0, total = sizeof services / sizeof services[0];
    char *end = (char *)buffer + size;
    int full = 0;
    winapi_trace("advapi32 EnumServicesStatusW type=0x%x state=%u size=%u resume=%u", type, state, size, (DWORD)i);
    if (manager != &scm_manager)
        return scm_fail(ERROR_INVALID_HANDLE);
    *needed = 0;
    *count = 0;
    for (; i < total; i++)
    {
        SCM_SERVICE *service = &services[i];
        int active = service->status.currentState != SERVICE_STOPPED;
        size_t name = (scm_length(service->name) + 1) * sizeof(WCHAR);
        size_t display = (scm_length(service->displayName) + 1) * sizeof(WCHAR);
        size_t entry = sizeof(ENUM_SERVICE_STATUSW) + name + display;
        if (!service->used || !(service->type & type) || !(state & (active ? SERVICE_ACTIVE : SERVICE_INACTIVE)))
            continue;
        if (!full && (char *)(buffer + *count + 1) + name + display <= end)
        {
            ENUM_SERVICE_STATUSW *target = buffer + (*count)++;
            end -= name;
            target->serviceName = memcpy(end, service->name, name);
            end -= display;
            target->displayName = memcpy(end, service->displayName, display);
            target->status = service->status;
            if (resume)
                *resume = (DWORD)i + 1;
            continue;
        }
        full = 1;
        *needed += (DWORD)entry;
    }
    winapi_trace("advapi32 EnumServicesStatusW gave %u, %u bytes more needed", *count, *needed);
    if (full)
        return scm_fail(ERROR_MORE_DATA);
    if (resume)
        *resume = 0;
    return 1;
}

/* CreateServiceW is given no dependencies, so no service depends on another. */
BOOL EnumDependentServicesW(HANDLE handle, DWORD state, ENUM_SERVICE_STATUSW *buffer, DWORD size, DWORD *needed,
                            DWORD *count)
{
    SCM_SERVICE *service = scm_service(handle);
    winapi_trace("advapi32 EnumDependentServicesW %s state=%u", scm_name(service), state);
    if (!service)
        return scm_fail(ERROR_INVALID_HANDLE);
    *needed = 0;
    *count = 0;
    return 1;
}
