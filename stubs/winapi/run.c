/* Stand-in for the shell32 and user32 entry points that the Run step's own P/Invokes reach. */
#include <stdint.h>
#include "winapi.h"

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
