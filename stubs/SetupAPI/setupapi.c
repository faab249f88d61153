/* Stand-in for Windows' SetupAPI and registry (SetupAPI.dll, setupapi.dll and ADVAPI32.dll), with
 * only the calls that DSxbus/USBDeviceDetect.cs makes. The serial ports it lists are the lines of
 * the plain text file ports.txt in the working folder, one port a line: its name and a hardware
 * ID, such as "COM7 USB\VID_0483&PID_5750". No file or no line: an empty list.
 * Built by Directory.Build.targets as libSetupAPI.so, libsetupapi.so and libADVAPI32.so. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_PORTS 64
#define REG_SZ 1
#define SPDRP_DEVICEDESC 0
#define SPDRP_HARDWAREID 1
#define SPDRP_FRIENDLYNAME 12

typedef struct { char name[32]; char hardware_id[128]; } port_t;
typedef struct { int count; port_t ports[MAX_PORTS]; } device_set_t;
typedef struct { uint32_t cbSize; uint8_t class_guid[16]; uint32_t dev_inst; void *reserved; } sp_devinfo_data_t;

void *SetupDiGetClassDevs(const void *class_guid, uint32_t enumerator, void *parent, uint32_t flags)
{
    device_set_t *set = calloc(1, sizeof *set);
    FILE *file = fopen("ports.txt", "r");
    if (file) {
        while (set->count < MAX_PORTS
               && fscanf(file, "%31s %127s", set->ports[set->count].name, set->ports[set->count].hardware_id) == 2)
            set->count++;
        fclose(file);
    }
    return set;
}

int SetupDiEnumDeviceInfo(device_set_t *set, uint32_t index, sp_devinfo_data_t *data)
{
    if (index >= (uint32_t)set->count)
        return 0;
    data->dev_inst = index;
    return 1;
}

int SetupDiDestroyDeviceInfoList(device_set_t *set)
{
    free(set);
    return 1;
}

/* The registry key of a device is its port. */
void *SetupDiOpenDevRegKey(device_set_t *set, sp_devinfo_data_t *data, uint32_t scope, uint32_t profile,
                           uint32_t key_type, uint32_t access)
{
    return &set->ports[data->dev_inst];
}

int RegCloseKey(void *key)
{
    return 0;
}

/* Writes text as UTF-16LE followed by `zeros` null characters when it fits; returns the bytes needed. */
static uint32_t to_utf16(const char *text, int zeros, uint8_t *out, uint32_t size)
{
    uint32_t length = (uint32_t)strlen(text), needed = (length + zeros) * 2;
    if (out && size >= needed) {
        memset(out, 0, needed);
        for (uint32_t i = 0; i < length; i++)
            out[2 * i] = (uint8_t)text[i];
    }
    return needed;
}

int RegQueryValueExW(port_t *key, const uint16_t *value_name, int *reserved, int *type, uint8_t *data, int *size)
{
    const char *expected = "PortName";
    for (int i = 0; expected[i] || value_name[i]; i++)
        if (value_name[i] != (uint16_t)expected[i])
            return 2; /* ERROR_FILE_NOT_FOUND */
    *type = REG_SZ;
    uint32_t needed = to_utf16(key->name, 1, data, data ? (uint32_t)*size : 0);
    if (data && (uint32_t)*size < needed)
        return 234; /* ERROR_MORE_DATA */
    *size = (int)needed;
    return 0;
}

int RegQueryValueEx(port_t *key, const uint16_t *value_name, int *reserved, int *type, uint8_t *data, int *size)
{
    return RegQueryValueExW(key, value_name, reserved, type, data, size);
}

int SetupDiGetDeviceRegistryPropertyW(device_set_t *set, sp_devinfo_data_t *data, uint32_t property,
                                      uint32_t *data_type, uint8_t *buffer, uint32_t size, uint32_t *required)
{
    port_t *port = &set->ports[data->dev_inst];
    char text[200];
    int zeros = 1;
    if (property == SPDRP_FRIENDLYNAME)
        snprintf(text, sizeof text, "USB Serial Device (%s)", port->name);
    else if (property == SPDRP_DEVICEDESC)
        snprintf(text, sizeof text, "USB Serial Device");
    else if (property == SPDRP_HARDWAREID) {
        snprintf(text, sizeof text, "%s", port->hardware_id);
        zeros = 2; /* a multi-string */
    } else
        return 0;
    uint32_t needed = to_utf16(text, zeros, buffer, size);
    if (required)
        *required = needed;
    return size >= needed;
}
