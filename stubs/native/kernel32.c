/*
 * Stand-in for the two functions of Windows' kernel32.dll that DVBLinkConfig imports, LoadLibrary
 * and FreeLibrary, as libkernel32.so (DVBLinkAddin.dll.config maps kernel32.dll to it). The import
 * returns a 32-bit handle, so a handle here is a slot of a table of dlopen handles, from 1 up.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

#define MAX_LIBRARIES 64

static void *libraries[MAX_LIBRARIES];

/* Backslashes in the path are read as slashes. Returns 0 when the library can't be loaded. */
int LoadLibrary(const char *name)
{
    char *path = strdup(name);
    for (char *c = path; *c; c++)
        if (*c == '\\')
            *c = '/';
    void *library = dlopen(path, RTLD_NOW | RTLD_GLOBAL);
    free(path);
    if (!library)
        return 0;
    for (int handle = 1; handle < MAX_LIBRARIES; handle++)
        if (!libraries[handle]) {
            libraries[handle] = library;
            return handle;
        }
    dlclose(library);
    return 0;
}

int FreeLibrary(int handle)
{
    if (handle <= 0 || handle >= MAX_LIBRARIES || !libraries[handle])
        return 0;
    dlclose(libraries[handle]);
    libraries[handle] = NULL;
    return 1;
}
