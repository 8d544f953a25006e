/*
 * Stand-in for the scanner driver's UIC module, built as a file named UIC.dll. A device's values
 * are the lines of the LLD caddis file given to SetDeviceInformation: "id=value" for GetValue
 * (numbers) and GetString (text, handed out as UTF-16), "button=controlId,visible" for the
 * function buttons. The usage counts are appended to the file that UIC_STUB_ALM_LOG names.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_ITEMS 64

typedef struct {
    int controlId;
    int visible;
} ButtonInfo;

typedef struct {
    uint32_t countId;
    uint32_t count;
} ALMInfo;

static int valueIds[MAX_ITEMS];
static char values[MAX_ITEMS][256];
static int valueCount;
static ButtonInfo buttons[MAX_ITEMS];
static uint32_t buttonCount;
static uint16_t text[256];

/* UTF-16 to 8-bit characters; the test data is ASCII. */
static void narrow(const uint16_t *wide, char *out, size_t size)
{
    size_t i;

    for (i = 0; wide != NULL && wide[i] != 0 && i + 1 < size; i++) {
        out[i] = (char)wide[i];
    }
    out[i] = '\0';
}

signed char UIController_Initialize(void **handle)
{
    return 1;
}

signed char UIController_Terminate(void **handle)
{
    return 1;
}

signed char UIController_SetDeviceInformation(void *handle, const uint16_t *lldCaddisPath, const uint16_t *uiCaddisPath)
{
    char path[1024];
    char line[300];
    FILE *file;

    narrow(lldCaddisPath, path, sizeof path);
    file = fopen(path, "r");
    if (file == NULL) {
        return 0;
    }
    valueCount = 0;
    buttonCount = 0;
    while (fgets(line, sizeof line, file) != NULL) {
        char *value = strchr(line, '=');
        ButtonInfo button;

        line[strcspn(line, "\r\n")] = '\0';
        if (value == NULL) {
            continue;
        }
        *value++ = '\0';
        if (strcmp(line, "button") == 0) {
            if (buttonCount < MAX_ITEMS && sscanf(value, "%d,%d", &button.controlId, &button.visible) == 2) {
                buttons[buttonCount++] = button;
            }
        } else if (valueCount < MAX_ITEMS) {
            valueIds[valueCount] = atoi(line);
            snprintf(values[valueCount++], sizeof values[0], "%s", value);
        }
    }
    fclose(file);
    return 1;
}

static const char *findValue(int id)
{
    int i;

    for (i = 0; i < valueCount; i++) {
        if (valueIds[i] == id) {
            return values[i];
        }
    }
    return NULL;
}

int UIController_GetValue(void *handle, int id)
{
    const char *value = findValue(id);

    return value != NULL ? atoi(value) : 0;
}

uint16_t *UIController_GetString(void *handle, int id)
{
    const char *value = findValue(id);
    size_t i;

    if (value == NULL) {
        return NULL;
    }
    for (i = 0; value[i] != '\0' && i + 1 < sizeof text / sizeof text[0]; i++) {
        text[i] = (unsigned char)value[i];
    }
    text[i] = 0;
    return text;
}

signed char UIController_GetFunctionButtonCount(void *handle, uint32_t *listSize)
{
    *listSize = buttonCount;
    return 1;
}

signed char UIController_GetFunctionButton(void *handle, ButtonInfo *buttonInfo, uint32_t *buttonInfoSize)
{
    if (*buttonInfoSize > buttonCount) {
        *buttonInfoSize = buttonCount;
    }
    memcpy(buttonInfo, buttons, *buttonInfoSize * sizeof(ButtonInfo));
    return 1;
}

static FILE *openLog(void)
{
    const char *path = getenv("UIC_STUB_ALM_LOG");

    return path != NULL ? fopen(path, "a") : NULL;
}

signed char UIController_InitializeALM(void *handle, const uint16_t *deviceName, const uint16_t *appName, int appNameLength, const uint16_t *version)
{
    char device[256], app[256], ver[64];
    FILE *log = openLog();

    if (log == NULL) {
        return 0;
    }
    narrow(deviceName, device, sizeof device);
    narrow(appName, app, sizeof app);
    narrow(version, ver, sizeof ver);
    fprintf(log, "InitializeALM device=%s app=%s length=%d version=%s\n", device, app, appNameLength, ver);
    fclose(log);
    return 1;
}

signed char UIController_SetSULAALMCount(void *handle, const ALMInfo *countItems, int countItemsSize)
{
    FILE *log = openLog();
    int i;

    if (log == NULL) {
        return 0;
    }
    fprintf(log, "SetSULAALMCount");
    for (i = 0; i < countItemsSize; i++) {
        fprintf(log, " %u=%u", countItems[i].countId, countItems[i].count);
    }
    fprintf(log, "\n");
    fclose(log);
    return 1;
}
