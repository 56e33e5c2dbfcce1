/* Stand-in for Windows: the two kernel32 functions that GetUniqueID declares. Both read the first
   instance of Win32_OperatingSystem.txt in the current directory (Name=Value lines, as
   `wmic os get /format:list` prints them) at every call, and return 0 (FALSE) when it is missing. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    uint32_t dwOSVersionInfoSize;
    uint32_t dwMajorVersion;
    uint32_t dwMinorVersion;
    uint32_t dwBuildNumber;
    uint32_t dwPlatformId;
    char szCSDVersion[128];
    int16_t wServicePackMajor;
    int16_t wServicePackMinor;
    int16_t wSuiteMask;
    uint8_t wProductType;
    uint8_t wReserved;
} OSVERSIONINFOEX;

/* Reads the first instance into buf as "\nName=Value\nName=Value\n". */
static int readInstance(char *buf, size_t size)
{
    char line[512];
    size_t used = 1;
    FILE *file = fopen("Win32_OperatingSystem.txt", "r");
    if (file == NULL) {
        return 0;
    }
    strcpy(buf, "\n");
    while (fgets(line, sizeof line, file) != NULL) {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '\0') {
            if (used > 1) {
                break;
            }
            continue;
        }
        if (used < size) {
            used += snprintf(buf + used, size - used, "%s\n", line);
        }
    }
    fclose(file);
    return 1;
}

/* The value of name in the instance, or "" when it is not there. */
static const char *value(const char *instance, const char *name)
{
    char key[64];
    const char *found;
    snprintf(key, sizeof key, "\n%s=", name);
    found = strstr(instance, key);
    return found == NULL ? "" : found + strlen(key);
}

int GetVersionEx(OSVERSIONINFOEX *osvi)
{
    char instance[4096];
    if (!readInstance(instance, sizeof instance)) {
        return 0;
    }
    sscanf(value(instance, "Version"), "%u.%u.%u", &osvi->dwMajorVersion, &osvi->dwMinorVersion, &osvi->dwBuildNumber);
    osvi->wProductType = (uint8_t)strtoul(value(instance, "ProductType"), NULL, 10);
    osvi->wServicePackMajor = (int16_t)strtol(value(instance, "ServicePackMajorVersion"), NULL, 10);
    osvi->wServicePackMinor = (int16_t)strtol(value(instance, "ServicePackMinorVersion"), NULL, 10);
    return 1;
}

int GetProductInfo(uint32_t dwOSMajorVersion, uint32_t dwOSMinorVersion, int32_t dwSpMajorVersion,
                   int32_t dwSpMinorVersion, uint32_t *pdwReturnedProductType)
{
    char instance[4096];
    if (!readInstance(instance, sizeof instance)) {
        return 0;
    }
    *pdwReturnedProductType = (uint32_t)strtoul(value(instance, "OperatingSystemSKU"), NULL, 10);
    return 1;
}
