/*
 * Stand-in for the three Windows kernel32 functions that the launcher calls to load the scanner
 * driver's UIC module: LoadLibraryEx, GetProcAddress and FreeLibrary, on dlopen, dlsym and
 * dlclose. Built as libkernel32.so.
 */
#include <dlfcn.h>
#include <stdlib.h>
#include <string.h>

#define MAX_HANDLES 64

/* Handles that LoadLibraryEx returned and FreeLibrary has not closed yet. */
static void *loaded[MAX_HANDLES];

void *LoadLibraryEx(const char *fileName, void *file, unsigned int flags)
{
    char *path = strdup(fileName);
    void *handle;
    int i;

    for (char *p = path; *p; p++) {
        if (*p == '\\') {
            *p = '/';
        }
    }
    handle = dlopen(path, RTLD_NOW);
    free(path);
    for (i = 0; handle != NULL && i < MAX_HANDLES; i++) {
        if (loaded[i] == NULL) {
            loaded[i] = handle;
            break;
        }
    }
    return handle;
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    int i;

    for (i = 0; module != NULL && i < MAX_HANDLES; i++) {
        if (loaded[i] == module) {
            loaded[i] = NULL;
            return dlclose(module) == 0;
        }
    }
    return 0;
}
