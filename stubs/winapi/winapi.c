/*
 * Stand-in for the Windows system DLLs that the plug-in's own code calls (user32, powrprof,
 * advapi32, kernel32, winspool.drv, shell32). Built with gcc into libuser32.so, libpowrprof.so,
 * ... which Mono loads for user32.dll etc. Each entry point appends one line with its arguments
 * to the file named by WINAPI_STUB_LOG (standard error if unset) and answers success. It never
 * touches the real machine.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "winapi.h"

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
