/*
 * Stand-in for the scanner driver's ISE.dll: the scanners present are the lines of the plain text
 * file that the environment variable ISE_STUB_DEVICES names. Built as libISE.so.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int SCM_InitializeScanModule(int useIHE)
{
    return 1;
}

int SCM_TerminateScanModule(void)
{
    return 1;
}

/* Hands out an array of pointers to the ANSI device names and its size. */
int SCM_GetDeviceList(char ***deviceList, uint32_t *listSize, void *window)
{
    const char *path = getenv("ISE_STUB_DEVICES");
    FILE *file = path != NULL ? fopen(path, "r") : NULL;
    char line[512];

    *deviceList = NULL;
    *listSize = 0;
    if (file == NULL) {
        return 0;
    }
    while (fgets(line, sizeof line, file) != NULL) {
        char **grown;

        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0') {
            continue;
        }
        grown = realloc(*deviceList, (*listSize + 1) * sizeof(char *));
        if (grown == NULL) {
            break;
        }
        *deviceList = grown;
        (*deviceList)[(*listSize)++] = strdup(line);
    }
    fclose(file);
    return 1;
}

int SCM_ReleaseDeviceList(char **deviceList, uint32_t listSize)
{
    uint32_t i;

    for (i = 0; i < listSize; i++) {
        free(deviceList[i]);
    }
    free(deviceList);
    return 1;
}
