/* Stand-in for the Windows system DLLs that the plug-in's own code calls (shared declarations). */
#ifndef WINAPI_STUB_H
#define WINAPI_STUB_H
#include <stdint.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;
typedef void *HANDLE;

void winapi_trace(const char *format, ...);
const char *winapi_narrow(const WCHAR *text);
#endif
