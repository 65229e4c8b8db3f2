/*
 * Stand-in for winspool.drv's printer-default entry point: the name is handed on to CUPS
 * (lpadmin -d NAME), which Mono's PrinterSettings reads.
 */
#include <spawn.h>
#include <stdio.h>
#include <sys/types.h>
#include <sys/wait.h>
#include "winapi.h"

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
