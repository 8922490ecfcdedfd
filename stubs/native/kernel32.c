/*
 * Stand-in for the two functions of Windows' kernel32.dll that DVBLinkConfig imports, LoadLibrary
 * and FreeLibrary, as libkernel32.so (DVBLinkAddin.dll.config maps kernel32.dll to it). A handle
 * here is the dlopen handle.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

/* Backslashes in the path are read as slashes. Returns NULL when the library can't be loaded. */
void *LoadLibrary(const char *name)
{
    char *path = strdup(name);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    void *library = dlopen(path, RTLD_NOW | RTLD_GLOBAL);
    free(path);
    return library;
}

int FreeLibrary(void *handle)
{
    return handle && dlclose(handle) == 0;
}
